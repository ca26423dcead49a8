using Xunit;

/// <summary>Whale Interior and Whale Hatch, played from the start.</summary>
public class WhaleRoomsTests {
	[Fact]
	public void MenMeetTheNymphsByTheFireGoThroughTheHatchAndBackThenWaitWithThemAndWakeOnTrollIsland() {
		using (Play play = new Play("Whale Interior")) {
			// Opening the mask to the left shows the fire, and the men walk to it
			play.Do("wait 3", "drag 900 540 100 540", "wait 9");
			Assert.True((bool)Play.State.GetValue("WhaleInterior", "movedBurlyMen"));
			play.Do("tap room_WhaleInterior/frontNymph");
			play.Until(() => (bool)Play.State.GetValue("WhaleInterior", "talkedToNymphs") && BurlyEngine.Manager.InputManager.InputActive);
			Assert.Equal(1, play.Printed("[text] textMesh: NYMP_0014"));
			// Through the hatch and back, Hasty's torch comes with the men
			play.Do("drag 100 540 1800 540", "wait 6", "drag 100 540 1800 540", "wait 6", "drag 100 540 1800 540", "wait 6", "tap room_WhaleInterior/hatch");
			play.Until(() => Play.Scene == "Whale Hatch");
			play.Do("wait 8", "tap room_WhaleHatch/hatch");
			play.Until(() => Play.Scene == "Whale Interior");
			play.Do("wait 5", "drag 900 540 100 540", "wait 6", "drag 900 540 100 540", "wait 6", "tap room_WhaleInterior/leftBackNymph");
			play.Until(() => Play.Scene != "Whale Interior");
			Assert.Equal(1, play.Printed("[text] textMesh: WAIT_0008"));
			Assert.Equal("Troll Island", Play.Scene);
			Assert.Equal("WhaleInterior", Play.State.PreviousRoom);
			Assert.True((bool)Play.State.VisitedPaths["waitedWithNymphs"]);
			Assert.True((bool)Play.State.VisitedScenes["Whale"]);
		}
	}

	[Fact]
	public void BarrelsPickedUpOnAnEarlierVisitStayWithTheMen() {
		using (Play play = new Play()) {
			Play.State.SetValue("WhaleInterior", "pickedUpBarrels", true);
			Play.State.LoadAndActivateRoom("Whale Interior");
			play.Until(() => Play.Scene == "Whale Interior");
			play.Do("wait 2");
			Assert.False(UnityEngine.Object.FindObjectOfType<Barrels>().IsVisible);
		}
	}

	[Fact]
	public void WithoutBarrelsTheCordBlowsTheMenOutOfTheSpoutToTheKraken() {
		using (Play play = new Play("Whale Hatch")) {
			// Walking over to the cord brings on the talk about the way out, then the cord can be pulled
			play.Do("wait 10", "drag 1000 150 1800 150");
			play.Until(() => (bool)Play.State.GetValue("WhaleHatch", "discussedExitWithoutBarrels") && BurlyEngine.Manager.InputManager.InputActive);
			Assert.Equal(1, play.Printed("[text] textMesh: HATCH_NARRATIVE_0001"));
			play.Do("tap room_WhaleHatch/pullCord");
			play.Until(() => Play.Scene != "Whale Hatch");
			Assert.Equal("The Kraken", Play.Scene);
			Assert.Equal(1, play.Printed("[analytics] exitedHatch"));
			Assert.True((bool)Play.State.VisitedPaths["hatchNoBarrels"]);
			Assert.False((bool)Play.State.VisitedPaths["hatchWithBarrels"]);
			Assert.True((bool)Play.State.VisitedScenes["Whale"]);
		}
	}
}
