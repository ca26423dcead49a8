using Xunit;

/// <summary>The Mermaids and The Seals, each played from its start to Sjoorm Encounter.</summary>
public class UnderwaterRoomsTests {
	[Fact]
	public void MermaidsShieldHeldWideSailsToTheLastMermaidAndTheMenDive() {
		using (Play play = new Play("The Mermaids")) {
			play.Do("wait 30", "key Space", "wait 12", "key Space", "wait 3", "key Space", "wait 20"); // the storm and the mermaids rise
			for (int i = 0; i < 6; i++) play.Do("drag 1520 540 1919 540"); // the shield widened to the right pushes the view on
			play.Until(() => Play.Scene == "Sjoorm Encounter");
			Assert.True((bool)Play.State.VisitedPaths["mermaidsDive"]);
			Assert.False((bool)Play.State.VisitedPaths["mermaidsBoatSink"]);
			Assert.True((bool)Play.State.VisitedScenes["TheMermaids"]);
			Assert.True((bool)Play.State.GetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids"));
		}
	}

	[Fact]
	public void SealsViewWidenedWhileSwimmingBreaksTheSpell() {
		using (Play play = new Play("The Seals")) {
			for (int i = 0; i < 10; i++) play.Do("wait 10", "key Space"); // the kraken, the seals and the men made seals
			play.Do("wait 15", "drag 1300 540 1900 540", "wait 2"); // the mask opens
			for (int i = 0; i < 13; i++) play.Do("drag 1600 540 1900 540"); // swimming on, held open, the view widens
			play.Until(() => play.Printed("BRNA_0001") > 0, "wait 0.1");
			BurlyMen men = BurlyMen.Manager; // out of the spell, each man has his own speed back
			Assert.Equal(new[] { 175f, 175f, 175f }, new[] { men.SteadyBeard.MoveSpeed, men.BraveBeard.MoveSpeed, men.HastyBeard.MoveSpeed });
			play.Until(() => Play.Scene == "Sjoorm Encounter");
			Assert.True((bool)Play.State.VisitedPaths["sealsSpellBreak"]);
			Assert.True((bool)Play.State.VisitedScenes["TheSeals"]);
			Assert.True((bool)Play.State.GetValue("SjoormEncounter", "belowSeals"));
		}
	}
}
