using System.IO;
using Steamworks;
using Xunit;

/// <summary>Job 7: achievements in a Steam build, through the Steam stand-in.</summary>
public class SteamTests {
	[Fact]
	public void AnAchievementWhosePathIsRecordedUnlocksOnceAndAFailedStoreIsRetried() {
		string dir = Path.Combine(System.AppContext.BaseDirectory, "Scenes");
		File.WriteAllText(Path.Combine(dir, "SteamBuild.json"), File.ReadAllText(Path.Combine(dir, "Engine.json")).Replace("\"steamBuild\": false", "\"steamBuild\": true"));
		using (Play play = new Play(engine: "SteamBuild")) {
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
