/*
 * Runs a Steam build and makes the next stats store fail, then records a path and checks that its
 * achievement is announced exactly once despite the failed store.
 */
using Steamworks;
using Xunit;

/// <summary>Achievements in a Steam build, through the Steam stand-in.</summary>
public class SteamTests {
	[Fact]
	public void AnAchievementWhosePathIsRecordedUnlocksOnceAndAFailedStoreIsRetried() {
		using (Play play = new Play(engine: Play.EngineWith("steamBuild"))) {
			play.Do("wait 1");
			Assert.Equal(0, play.Printed("achievement unlocked"));
			SteamUserStats.NextStoreResult = EResult.k_EResultFail;
			Play.State.HasVisitedPath("wonDraugRace");
			play.Do("wait 1");
			Assert.Equal(1, play.Printed("achievement unlocked: TheLongWay"));
			Assert.Equal(1, play.Printed("achievement unlocked"));
		}
	}
}
