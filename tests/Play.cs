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

	public static string Scene { get { return SceneManager.GetActiveScene().name; } }
	public static StateMan State { get { return BurlyEngine.Manager.StateManager; } }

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
