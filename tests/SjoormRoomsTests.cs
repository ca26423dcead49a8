using System;
using UnityEngine;
using Xunit;

/// <summary>Job 27: Sjoorm Encounter, joined as The Mermaids' barrels ending joins it, to the Coffee Shop and the book.</summary>
public class SjoormRoomsTests {
	/// <summary>Plays on, reading each line of dialogue through, until the condition holds.</summary>
	static void Until(Play play, Func<bool> done, string touch = "key Space", float seconds = 300) {
		for (float t = 0; t < seconds && !done(); t += 0.5f) {
			play.Do("wait 0.5");
			if (DXMan.Manager.DisplayingLine || touch != "key Space") play.Do(touch);
		}
		Assert.True(done());
	}

	[Fact]
	public void AboveOnTheBarrelsMeetsSjoormReachesTheForestAndTheShopGivesTheBook() {
		using (Play play = new Play()) {
			Play.State.SetValue("SjoormEncounter", "aboveBarrels", true);
			Play.State.LoadAndActivateRoom("Sjoorm Encounter");
			Until(play, () => Play.Scene == "Sjoorm Encounter" && BurlyEngine.Manager.InputManager.InputActive);
			play.Do("wait 1", "drag 1600 540 1900 540"); // a look to the right sets the men paddling into the fog
			Until(play, () => (bool)Play.State.GetValue("SjoormEncounter", "arrivedAtForest"));
			Assert.Equal(1, play.Printed("SJAB_0008"));
			Assert.True((bool)Play.State.VisitedPaths["sjoormAbove"]);
			Assert.True((bool)Play.State.VisitedScenes["SjoormAbove"]);
			Assert.False((bool)Play.State.VisitedPaths["sjoormBelow"]);
			play.Do("wait 1", "tap room_SjoormEncounter/coffeeShopDoor");
			Until(play, () => Play.Scene == "Coffee Shop");
			Assert.True((bool)Play.State.VisitedScenes["TheForest"]);
			play.Do("wait 15");
			for (int i = 0; i < 6; i++) play.Do("drag 400 540 20 540"); // looking back at the counter starts the ending
			Until(play, () => Play.Scene == "Credits", "drag 960 900 960 900"); // touches roll the map out and read the lines
			string code = (string)Play.State.GameSettings["adventureCode"];
			Assert.NotEqual("", code);
			Assert.Equal(code, Play.State.GetValue("ShelfBooks", "Book1Code"));
			Assert.Equal("SjoormAbove", Play.State.GetValue("ShelfBooks", "Book1BranchThree"));
		}
	}
}
