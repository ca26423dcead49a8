using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 12 to 15: the Coffee Shop, the Bakery, the Blacksmithery and the Chicken Shed, each booted as the start boots it.</summary>
public class ShopRoomsTests {
	static void Talk(Play play, int lines) {
		for (int i = 0; i < lines; i++) play.Do("key Space", "wait 3");
	}

	[Fact]
	public void CoffeeShopFirstVisitTalksWithTheOldBeardAndLeavesByTheDoor() {
		using (Play play = new Play("Coffee Shop")) {
			// Dragging the mask right takes the men to the counter, where the old beard turns to them
			play.Do("wait 10", "drag 1500 540 1900 540", "wait 5", "tap room_CoffeeShop/oldBeard", "wait 10");
			Talk(play, 40);
			Assert.Equal(1, play.Printed("CAFE_0013"));
			Assert.True((bool)Play.State.GetValue("CoffeeShop", "talkedToOldBeard"));
			play.Do("drag 400 540 20 540", "wait 6", "tap room_CoffeeShop/door", "wait 15");
			Assert.Equal("Fishing Village", Play.Scene);
			Assert.Equal("CoffeeShop", Play.State.PreviousRoom);
		}
	}

	[Fact]
	public void BakerTalksOnceThenGivesTheRepriseAndTheDoorLeads() {
		using (Play play = new Play("Bakery")) {
			play.Do("wait 10", "tap room_Bakery/baker", "wait 8");
			Talk(play, 6);
			Assert.Equal(1, play.Printed("BAKE_0005"));
			Assert.True((bool)Play.State.GetValue("Bakery", "talkedToBaker"));
			play.Do("tap room_Bakery/baker", "wait 6");
			Talk(play, 1);
			Assert.Equal(1, play.Printed("BKRP_0001"));
			play.Do("tap room_Bakery/door", "wait 15");
			Assert.Equal("Fishing Village", Play.Scene);
		}
	}

	[Fact]
	public void ShortDragLeavesTheMenAtTheDoorAndAQuarterOfTheWidthTakesThemToTheBaker() {
		using (Play play = new Play("Bakery")) {
			play.Do("wait 10", "drag 400 540 700 540", "wait 6");
			Assert.True(BurlyMask.Manager.AtWaypoint("Door"));
			play.Do("drag 100 540 600 540", "wait 6");
			Assert.True(BurlyMask.Manager.AtWaypoint("Baker"));
		}
	}

	[Fact]
	public void BlacksmithTalksOnceThenGivesTheRepriseAndTheDoorLeads() {
		using (Play play = new Play("Blacksmithery")) {
			play.Do("wait 10", "tap room_Blacksmithery/blacksmith", "wait 8");
			Talk(play, 6);
			Assert.Equal(1, play.Printed("BLAK_0005"));
			Assert.True((bool)Play.State.GetValue("Blacksmithery", "talkedToBlacksmith"));
			play.Do("tap room_Blacksmithery/blacksmith", "wait 6");
			Talk(play, 1);
			Assert.Equal(1, play.Printed("BLRP_0001"));
			play.Do("tap room_Blacksmithery/door", "wait 15");
			Assert.Equal("Fishing Village", Play.Scene);
		}
	}

	[Fact]
	public void ChickenShedCowTalksOnceAndTheEggsStayForTheNextVisit() {
		using (Play play = new Play("Chicken Shed")) {
			play.Do("wait 10", "tap room_ChickenShed/cow", "wait 6");
			Talk(play, 1);
			Assert.True((bool)Play.State.VisitedPaths["talkedToCow"]);
			// Three flutters lay an egg below the chicken
			string chicken = Object.FindObjectsOfType<Chicken>().First().name;
			play.Do("tap " + chicken, "wait 1", "tap " + chicken, "wait 1", "tap " + chicken, "wait 1");
			Vector3 egg = Object.FindObjectsOfType<Chick>().Single().Position;
			play.Do("tap room_ChickenShed/door", "wait 15");
			Assert.Equal("Fishing Village", Play.Scene);
			Assert.Equal(1, Play.State.VisitedPaths["numEggs"]);
			Assert.Equal(egg, (Vector3)((BurlyVector3[])Play.State.VisitedPaths["eggPositions"])[0]);
			play.Restart("Chicken Shed");
			play.Do("wait 2");
			Assert.Equal(egg, Object.FindObjectsOfType<Chick>().Single().Position);
		}
	}
}
