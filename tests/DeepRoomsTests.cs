using UnityEngine;
using Xunit;

/// <summary>Leviathan Encounter, The Udrost and The Maelstrom, each played from its start to Sjoorm Encounter (the Leviathan's on to the forest).</summary>
public class DeepRoomsTests {
	static bool Visited(string path) { return (bool)Play.State.VisitedPaths[path]; }
	static bool SjoormStart(string key) { return (bool)Play.State.GetValue("SjoormEncounter", key); }

	[Fact]
	public void LeviathanJawsDraggedShutThrowTheMenUnderwater() {
		using (Play play = new Play("Leviathan Encounter")) {
			var room = Play.State.GetRoomState("room_LeviathanEncounter");
			play.Until(() => (bool)room["leviathanRevealed"]);
			play.Do("wait 1", "drag 300 500 1300 500"); // from the left half rightward: the jaws close on the tree
			play.Until(() => Play.Scene == "Sjoorm Encounter");
			Assert.True(Visited("leviathanClose"));
			Assert.False(Visited("leviathanOpen"));
			Assert.True((bool)Play.State.VisitedScenes["LeviathanEncounter"]);
			Assert.True(SjoormStart("belowWispsUdrostLeviathanMermaids"));
			Assert.Equal(1, play.Printed("LVCL_0002"));
			play.Until(() => SjoormStart("arrivedAtForest")); // the men kept from the jaws swim up to the forest
			Assert.True(Visited("sjoormBelow"));
		}
	}

	[Fact]
	public void UdrostRaftTakenAfterTheFossegrimOpensTheFalls() {
		using (Play play = new Play("The Udrost")) {
			var room = Play.State.GetRoomState("room_TheUdrost");
			play.Until(() => BurlyEngine.Manager.InputManager.InputActive);
			play.Do("wait 1", "drag 800 500 300 500", "wait 3"); // too short a pull on the left half leaves the falls shut
			Assert.False(Object.FindObjectOfType<Waterfall>().IsOpen);
			play.Do("drag 1100 500 1919 500"); // the right half, still at rest, pulled to the edge parts the falls
			play.Until(() => (bool)room["raftRevealed"]);
			play.Do("wait 1", "tap room_TheUdrost/raft");
			play.Until(() => Play.Scene == "Sjoorm Encounter");
			Assert.True(Visited("udrostRaft"));
			Assert.True((bool)Play.State.VisitedScenes["TheUdrost"]);
			Assert.True(SjoormStart("aboveRaft"));
			Assert.Equal(1, play.Printed("RAFT_0001"));
		}
	}

	[Fact]
	public void MaelstromSqueezedShutLiftsTheBarrels() {
		using (Play play = new Play("The Maelstrom")) {
			play.Do("wait 5", "drag 1400 500 1900 500"); // looking right sets the men paddling
			GameObject maelstrom = GameObject.Find("room_TheMaelstrom/maelstrom");
			play.Until(() => maelstrom.activeInHierarchy && BurlyEngine.Manager.InputManager.InputActive);
			play.Do("wait 0.5", "drag 300 500 0 500"); // from the left half leftward: the halves close in
			play.Until(() => Play.Scene == "Sjoorm Encounter");
			Assert.True(Visited("maelstromCollapse"));
			Assert.True(Visited("maelstromCollapseLast"));
			Assert.False(Visited("maelstromExpand"));
			Assert.True(SjoormStart("aboveBarrelsFromMaelstrom"));
			Assert.Equal(1, play.Printed("MACL_0001"));
		}
	}
}
