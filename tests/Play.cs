using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A run of the game from the start, in its own save folder; the events are the start's.</summary>
public sealed class Play : IDisposable {
	public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "burly-test-" + Guid.NewGuid().ToString("N"));

	public Play(string scene = "Main Menu", string engine = "Engine", string language = null) {
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", language);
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

	public void Dispose() {
		Assert.Empty(Player.Errors);
		Player.Reset();
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null);
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
