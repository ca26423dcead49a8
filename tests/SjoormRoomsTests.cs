using UnityEngine;
using Xunit;

/// <summary>Sjoorm Encounter, joined as The Mermaids' barrels ending joins it, to the Coffee Shop and the book.</summary>
public class SjoormRoomsTests {
	[Fact]
	public void AboveOnTheBarrelsMeetsSjoormReachesTheForestAndTheShopGivesTheBook() {
		using (Play play = new Play()) {
			Play.State.SetValue("SjoormEncounter", "aboveBarrels", true);
			Play.State.LoadAndActivateRoom("Sjoorm Encounter");
			play.Until(() => Play.Scene == "Sjoorm Encounter" && BurlyEngine.Manager.InputManager.InputActive);
			play.Do("wait 1", "drag 1600 540 1900 540"); // a look to the right sets the men paddling into the fog
			play.Until(() => (bool)Play.State.GetValue("SjoormEncounter", "arrivedAtForest"));
			Assert.Equal(1f, GameObject.Find("room_SjoormEncounter/fogBG_BottomFill").transform.localScale.x); // the fog below keeps its width
			Assert.Equal(1, play.Printed("SJAB_0008"));
			Assert.True((bool)Play.State.VisitedPaths["sjoormAbove"]);
			Assert.True((bool)Play.State.VisitedScenes["SjoormAbove"]);
			Assert.False((bool)Play.State.VisitedPaths["sjoormBelow"]);
			play.Do("wait 1", "tap room_SjoormEncounter/coffeeShopDoor");
			play.Until(() => Play.Scene == "Coffee Shop");
			Assert.True((bool)Play.State.VisitedScenes["TheForest"]);
			play.Do("wait 15");
			for (int i = 0; i < 6; i++) play.Do("drag 400 540 20 540"); // looking back at the counter starts the ending
			play.Until(() => Play.Scene == "Credits", "drag 960 900 960 900"); // touches roll the map out and read the lines
			string code = (string)Play.State.GameSettings["adventureCode"];
			Assert.NotEqual("", code);
			Assert.Equal(code, Play.State.GetValue("ShelfBooks", "Book1Code"));
			Assert.Equal("SjoormAbove", Play.State.GetValue("ShelfBooks", "Book1BranchThree"));
		}
	}
}
