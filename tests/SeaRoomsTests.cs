using System;
using UnityEngine;
using Xunit;

/// <summary>The Draug and The Kraken.</summary>
public class SeaRoomsTests {
	[Fact]
	public void DraugHeldBackUntilTheBrothersLeadWinsTheRaceAndGoesToTheMaelstrom() {
		using (Play play = new Play("The Draug")) {
			Func<string, bool> room = key => (bool)Play.State.GetRoomState("room_TheDraug")[key];
			play.Do("wait 5", "drag 1400 540 1900 540"); // looking right, the brothers paddle off
			play.Until(() => room("timeHasPassed"));
			play.Do("wait 2", "drag 1400 540 1900 540"); // drifting to the right, they find the Draug
			play.Until(() => room("inRace") && BurlyEngine.Manager.InputManager.InputActive);
			play.Do("wait 5"); // the racers settle into their lanes, the Draug ahead of all but Hasty
			play.Do("hold room_TheDraug/draug 5");
			play.Until(() => Play.Scene != "The Draug");
			Assert.True((bool)Play.State.VisitedPaths["wonDraugRace"]);
			Assert.False((bool)Play.State.VisitedPaths["lostDraugRace"]);
			Assert.True((bool)Play.State.VisitedScenes["TheDraug"]);
			Assert.Equal("The Maelstrom", Play.Scene);
		}
	}

	[Fact]
	public void KrakenHeldDownByEachTentacleInTurnIsTamedAndGoesToTheUdrost() {
		using (Play play = new Play("The Kraken")) {
			Kraken kraken = UnityEngine.Object.FindObjectOfType<Kraken>();
			InputMan input = BurlyEngine.Manager.InputManager;
			play.Until(() => input.InputActive);
			play.Do("drag 1400 540 1600 540", "wait 3", "drag 1900 540 100 540");
			float left = kraken.LeftTentacle.X, right = kraken.RightTentacle.X;
			Func<Tentacle, bool> slapping = tentacle => input.InputActive && tentacle.GetComponent<BoxCollider2D>().enabled && !tentacle.IsBeingHeld;
			for (int i = 0; i < 2; i++) { // a finger held on a slapping tentacle keeps it down
				for (int frame = 0; frame < 6000 && !slapping(kraken.LeftTentacle) && !slapping(kraken.RightTentacle); frame++) {
					play.Do("wait 0.0166667");
					if (frame % 30 == 0 && DXMan.Manager.DisplayingLine) play.Do("key Space");
				}
				play.Do("hold room_TheKraken/kraken/" + (slapping(kraken.LeftTentacle) ? "leftTentacle" : "rightTentacle") + " 1.2");
			}
			play.Until(() => play.Printed("KRT2_0001") > 0);
			Assert.Equal(left + 75, kraken.LeftTentacle.X, 1); // both tentacles were dragged in to be tied
			Assert.Equal(right - 75, kraken.RightTentacle.X, 1);
			play.Until(() => Play.Scene != "The Kraken");
			Assert.True((bool)Play.State.VisitedPaths["tamedKraken"]);
			Assert.Equal("The Udrost", Play.Scene);
		}
	}

	[Fact]
	public void KrakenThatGrabsABrotherThreeTimesSubmergesThemAndGoesToTheSeals() {
		using (Play play = new Play("The Kraken")) {
			Kraken kraken = UnityEngine.Object.FindObjectOfType<Kraken>();
			InputMan input = BurlyEngine.Manager.InputManager;
			play.Until(() => input.InputActive);
			play.Do("drag 1400 540 1600 540", "wait 3"); // a look right, then one far left while the kraken surfaces
			play.Do("drag 1900 540 100 540");
			for (int i = 0; i < 3; i++) { // each time a tentacle holds a brother up, a touch frees him
				Func<Tentacle, bool> holding = tentacle => tentacle.GetComponent<CircleCollider2D>().enabled;
				play.Until(() => input.InputActive && (holding(kraken.LeftTentacle) || holding(kraken.RightTentacle)));
				play.Do("tap room_TheKraken/kraken/" + (holding(kraken.LeftTentacle) ? "leftTentacle" : "rightTentacle"));
			}
			play.Until(() => Play.Scene != "The Kraken");
			Assert.True((bool)Play.State.VisitedPaths["submergedByKraken"]);
			Assert.False((bool)Play.State.VisitedPaths["tamedKraken"]);
			Assert.True((bool)Play.State.VisitedScenes["TheKraken"]);
			Assert.Equal("The Seals", Play.Scene);
		}
	}
}
