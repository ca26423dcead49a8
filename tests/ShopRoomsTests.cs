/*
 * Boots each shop room as the start would and plays it with scripted input: taps open
 * conversations, Space presses advance them, drags walk the men between waypoints, and doors lead
 * back to the village. The checks count printed line codes and read flags stored per room through
 * Play.State. They also compare chicken, chick and egg positions after waits long enough for walks
 * and animations to end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The Coffee Shop, the Bakery, the Blacksmithery and the Chicken Shed, each booted as the start boots it.</summary>
public class ShopRoomsTests {
	/// <summary>
	/// One Space per line, then three seconds for the next line to type out before it is touched.
	/// </summary>
	static void Talk(Play play, int lines) {
		for (int i = 0; i < lines; i++) play.Do("key Space", "wait 3");
	}

	[Fact]
	public void CoffeeShopFirstVisitTalksWithTheOldBeardAndLeavesByTheDoor() {
		using (Play play = new Play("Coffee Shop")) {
			// Dragging the mask right takes the men to the counter, where the old beard turns to them
			play.Do("wait 10", "drag 1500 540 1900 540", "wait 5", "tap room_CoffeeShop/oldBeard", "wait 10");
			Talk(play, 40);
			// One print despite forty presses shows the talk reached this line once and did not
			// start over.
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
			// This drag spans 300 pixels and the next one 500; only the longer one is meant to
			// reach the baker.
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
	public void AFlutterHopsWithItsAnimationAndHatchedChicksStandByTheirChickens() {
		using (Play play = new Play()) {
			// Set before the room loads, so the shed is built with five chicks.
			Play.State.VisitedPaths["numChicks"] = 5;
			Play.State.LoadAndActivateRoom("Chicken Shed");
			play.Until(() => Play.Scene == "Chicken Shed");
			// Five x-centres 330 apart; zone maps a position to the nearest one, so 340 gives 325
			// and -700 gives -655.
			float[] zones = { -985, -655, -325, 5, 325 };
			System.Func<float, float> zone = x => zones.OrderBy(z => Mathf.Abs(z - x)).First();
			Chicken[] chickens = Object.FindObjectsOfType<Chicken>();
			foreach (Chick chick in Object.FindObjectsOfType<Chick>()) {
				Chicken chicken = chickens.Single(c => c.Z - 50 == chick.Z); // each chick stands in front of its chicken
				Assert.Equal(zone(chicken.X), zone(chick.X));
			}
			play.Do("wait 5", "tap " + chickens[0].name);
			float x = chickens[0].X;
			play.Do("wait 0.2");
			Assert.Equal(x, chickens[0].X); // the first hop is on the flutter's ninth frame at 30 a second
			// The 1 below is decimal places: xUnit rounds both values to one decimal before
			// comparing them.
			play.Do("wait 1");
			Assert.Equal(100, Mathf.Abs(chickens[0].X - x), 1); // five hops of 20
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
			// Single fails unless the three flutters left exactly one.
			Vector3 egg = Object.FindObjectsOfType<Chick>().Single().Position;
			play.Do("tap room_ChickenShed/door", "wait 15");
			Assert.Equal("Fishing Village", Play.Scene);
			Assert.Equal(1, Play.State.VisitedPaths["numEggs"]);
			// Stored positions are BurlyVector3, cast back to Vector3 so they can equal the
			// position read before leaving.
			Assert.Equal(egg, (Vector3)((BurlyVector3[])Play.State.VisitedPaths["eggPositions"])[0]);
			// Restarting straight into the shed shows the egg is rebuilt at its saved spot.
			play.Restart("Chicken Shed");
			play.Do("wait 2");
			Assert.Equal(egg, Object.FindObjectsOfType<Chick>().Single().Position);
		}
	}
}
