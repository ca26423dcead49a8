using System;
using UnityEngine;
using Xunit;

/// <summary>Troll Island and Wisps Cave.</summary>
public class IslandRoomsTests {
	static Func<bool> Room(string room, string key) {
		return () => (bool)Play.State.GetRoomState(room)[key] && BurlyEngine.Manager.InputManager.InputActive;
	}

	[Fact]
	public void TrollOutwittedByTheFallenTreeSailsToTheMermaids() {
		using (Play play = new Play("Troll Island")) {
			play.Until(Room("room_TrollIsland", "arrivedAtIsland"));
			play.Do("drag 1400 540 1900 540", "wait 12", "tap room_TrollIsland/bird"); // up the island, the bird wakes the troll
			play.Until(Room("room_TrollIsland", "awakenedTroll"));
			play.Do("drag 300 540 20 540"); // back to the boat, the troll returns
			play.Until(Room("room_TrollIsland", "trollHasReturned"));
			play.Do("tap room_TrollIsland/smallTree");
			play.Until(() => Play.Scene != "Troll Island");
			Assert.True((bool)Play.State.VisitedPaths["outwittedTroll"]);
			Assert.False((bool)Play.State.VisitedPaths["tossedByTroll"]);
			Assert.True((bool)Play.State.VisitedScenes["TrollIsland"]);
			Assert.Equal("The Mermaids", Play.Scene);
		}
	}

	[Fact]
	public void TheTrollWalksOnThroughHisFootstepsAndAManTurnedBackWalksOnlyTheNewWay() {
		using (Play play = new Play("Troll Island")) {
			play.Until(Room("room_TrollIsland", "arrivedAtIsland"));
			Troll troll = UnityEngine.Object.FindObjectOfType<Troll>();
			float x = troll.X;
			troll.StartCoroutine(troll.WalkTo(x + 300));
			play.Do("wait 0.5");
			troll.ShakeCamera(); // a footstep of his walk
			play.Do("wait 3");
			Assert.Equal(x + 300, troll.X, 1);
			Actor man = BurlyMen.Manager.BraveBeard;
			man.WalkOnPath = false;
			man.Walk(Vector2.right, man.Y - 100); // down the beach
			play.Do("wait 0.2");
			float y = man.Y;
			man.Walk(Vector2.left, y); // back along at this height
			play.Do("wait 0.3");
			Assert.True(y < -260);
			Assert.Equal(y, man.Y, 1);
		}
	}

	[Fact]
	public void WispsLeadThroughTheLeftTunnelOffTheCliffToTheSjoorm() {
		using (Play play = new Play("Wisps Cave")) {
			string room = "room_WispsCave";
			play.Until(Room(room, "introComplete"));
			play.Do("drag 1400 540 1900 540"); // into the cave, which shuts behind them
			Collider2D touchArea = GameObject.Find(room + "/wispTouchArea").GetComponent<Collider2D>();
			play.Until(() => touchArea.enabled && BurlyEngine.Manager.InputManager.InputActive);
			play.Do("tap " + room + "/wispTouchArea");
			play.Until(Room(room, "activatedWisp"));
			for (int i = 0; i < 3; i++) play.Do("drag 1400 540 1919 540", "wait 6"); // following the wisps to the tunnels, each drag from the dark right half to the edge
			play.Until(Room(room, "arrivedAtTunnel"));
			play.Do("drag 900 540 500 540"); // the wisp carried over the left tunnel
			play.Until(Room(room, "choseLeftTunnel"));
			play.Do("drag 1500 540 1900 540"); // out to the cliff's edge
			play.Until(() => Play.Scene != "Wisps Cave");
			Assert.True((bool)Play.State.VisitedPaths["wispsCliff"]);
			Assert.True((bool)Play.State.VisitedPaths["wispsCliffLast"]);
			Assert.False((bool)Play.State.VisitedPaths["wispsBackDoor"]);
			Assert.True((bool)Play.State.VisitedScenes["WispsCave"]);
			Assert.True((bool)Play.State.GetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids"));
			Assert.Equal("Sjoorm Encounter", Play.Scene);
		}
	}
}
