// The start: does Unity's part when the game is launched. It builds what the first scene holds (the
// persistent engine object, set from src/Scenes/Engine.json), loads "Main Menu" or the scene named
// as its one argument, and plays the events read from standard input, one a line:
//   wait S | tap NAME | hold NAME S | drag X1 Y1 X2 Y2 | key NAME
// At the end of its input it quits as the game would, so the save is written.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Start {
	public static int Main(string[] args) {
		Boot(args.Length > 0 ? args[0] : "Main Menu");
		string line;
		while (!Player.Quit && (line = Console.ReadLine()) != null) Play(line);
		if (!Player.Quit) Player.QuitGame();
		return 0;
	}

	/// <summary>Builds the engine object and loads the first scene, as pressing Play on it would.</summary>
	public static void Boot(string scene, string engineSettings = "Engine") {
		SceneBuilder.Build("BurlyEngine", typeof(BurlyEngine), engineSettings);
		SceneManager.LoadScene(scene);
		Player.Frame();
		Player.Frame();
	}

	/// <summary>Plays one event line.</summary>
	public static void Play(string line) {
		string[] words = line.Trim().Split(' ', 2);
		string rest = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0]) {
			case "": break;
			case "wait": Player.Run(Number(rest)); break;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
				Player.Frame();
				Player.Frame();
				break;
			case "tap":
				Vector2 at = OnScreen(rest);
				Touch(at, at, 0);
				break;
			case "hold":
				int cut = rest.LastIndexOf(' ');
				Vector2 held = OnScreen(rest.Substring(0, cut));
				Touch(held, held, Mathf.RoundToInt(Number(rest.Substring(cut + 1)) / Player.FrameTime));
				break;
			case "drag":
				string[] n = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Touch(new Vector2(Number(n[0]), Number(n[1])), new Vector2(Number(n[2]), Number(n[3])), 30);
				break;
			default: throw new ArgumentException("Unknown event: " + line);
		}
	}

	/// <summary>Where the object is on screen, seen through the camera that draws it.</summary>
	static Vector2 OnScreen(string name) {
		GameObject target = GameObject.Find(name) ?? throw new ArgumentException("No object " + name);
		Camera view = target.transform.root.GetComponent<Camera>() ?? Camera.main; // UI objects are seen through the UI's camera
		return view.WorldToScreenPoint(target.transform.position);
	}

	/// <summary>Touches down at one screen point, moves to the other over the given frames, releases.</summary>
	static void Touch(Vector2 from, Vector2 to, int frames) {
		Input.SetTouch(from, TouchPhase.Began);
		Player.Frame();
		for (int i = 1; i <= frames; i++) {
			Input.SetTouch(from + (to - from) * ((float)i / frames), TouchPhase.Moved);
			Player.Frame();
		}
		Input.SetTouch(to, TouchPhase.Ended);
		Player.Frame();
		Player.Frame();
	}

	static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
}
