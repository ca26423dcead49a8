using System;
using System.IO;
using System.Text.RegularExpressions;
using Steamworks;
using Xunit;

/// <summary>Job 7: achievements in a Steam build, through the Steam stand-in.</summary>
public class SteamTests {
	[Fact]
	public void AnAchievementWhosePathIsRecordedUnlocksOnceAndAFailedStoreIsRetried() {
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try {
			string dir = Path.Combine(AppContext.BaseDirectory, "Scenes");
			File.WriteAllText(Path.Combine(dir, "SteamBuild.json"), File.ReadAllText(Path.Combine(dir, "Engine.json")).Replace("\"steamBuild\": false", "\"steamBuild\": true"));
			using (Play play = new Play(engine: "SteamBuild")) {
				play.Do("wait 1");
				Assert.DoesNotContain("achievement unlocked", output.ToString());
				SteamUserStats.NextStoreResult = EResult.k_EResultFail;
				Play.State.HasVisitedPath("wonDraugRace");
				play.Do("wait 1");
			}
		} finally {
			Console.SetOut(console);
		}
		Assert.Single(Regex.Matches(output.ToString(), "achievement unlocked: TheLongWay"));
		Assert.Single(Regex.Matches(output.ToString(), "achievement unlocked"));
	}
}
