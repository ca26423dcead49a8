using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A run of the game from the start, in its own save folder; the events are the start's.</summary>
public sealed class Play : IDisposable {
	public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "burly-test-" + Guid.NewGuid().ToString("N"));
	/// <summary>What the run printed: the text shown, scenes loaded, addresses opened.</summary>
	public readonly StringWriter Output = new StringWriter();
	readonly TextWriter console = Console.Out;

	public Play(string scene = "Main Menu", string engine = "Engine", string language = null) {
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", language);
		Console.SetOut(Output);
		Boot(scene, engine);
	}

	/// <summary>Quits as the game would and starts it again on the same save.</summary>
	public void Restart(string scene = "Main Menu", string engine = "Engine") {
		Player.QuitGame();
		Boot(scene, engine);
	}

	void Boot(string scene, string engine) {
		Player.Reset();
		Start.Boot(scene, engine);
	}

	public Play Do(params string[] events) {
		foreach (string e in events) Start.Play(e);
		return this;
	}

	/// <summary>The engine settings of another build: the one with the given build flag set.</summary>
	public static string EngineWith(string buildFlag) {
		string dir = Path.Combine(AppContext.BaseDirectory, "Scenes");
		string engine = File.ReadAllText(Path.Combine(dir, "Engine.json"));
		string unset = "\"" + buildFlag + "\": false";
		engine = engine.Contains(unset) ? engine.Replace(unset, "\"" + buildFlag + "\": true") : engine.Replace("\"testBuild\": false", "\"testBuild\": false, \"" + buildFlag + "\": true");
		File.WriteAllText(Path.Combine(dir, buildFlag + ".json"), engine);
		return buildFlag;
	}

	public static string Scene { get { return SceneManager.GetActiveScene().name; } }
	public static StateMan State { get { return BurlyEngine.Manager.StateManager; } }

	/// <summary>Plays on, reading each line of dialogue through (or touching all along with another
	/// event), until the condition holds.</summary>
	public void Until(Func<bool> done, string touch = "key Space", float seconds = 300) {
		for (float t = 0; t < seconds && !done(); t += 0.5f) {
			Do("wait 0.5");
			if (DXMan.Manager.DisplayingLine || touch != "key Space") Do(touch);
		}
		Assert.True(done());
	}

	/// <summary>How many times the run printed the text.</summary>
	public int Printed(string text) {
		return System.Text.RegularExpressions.Regex.Matches(Output.ToString(), System.Text.RegularExpressions.Regex.Escape(text)).Count;
	}

	public void Dispose() {
		Console.SetOut(console);
		Assert.Empty(Player.Errors);
		Player.Reset();
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null);
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
