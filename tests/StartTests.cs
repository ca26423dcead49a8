using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start, save and restore, the debug keys, and touch.</summary>
public class StartTests {
	[Fact]
	public void StartBootsTheEngineSetsTheLanguageAndLoadsTheMainMenu() {
		using (new Play()) {
			Assert.Equal("Main Menu", Play.Scene);
			Assert.True(BurlyEngine.Manager.HasSetLanguage);
			Assert.Equal("EN", BurlyEngine.Manager.LanguageCode);
			Assert.Equal("MainMenu", Play.State.CurrentRoom);
			Assert.True(BurlyEngine.Manager.DebugManager == null); // not a test build
			Assert.NotNull(GameObject.Find("BurlyEngine/stateMan"));
		}
	}

	[Fact]
	public void SaveIsWrittenOnQuitAndRestoredOnTheNextStart() {
		using (Play play = new Play()) {
			Play.State.HasVisitedPath("wonDraugRace");
			play.Restart();
			Assert.True((bool)Play.State.VisitedPaths["wonDraugRace"]);
			Play.State.ResetGame(true);
			play.Restart();
			Assert.False((bool)Play.State.VisitedPaths["wonDraugRace"]);
			Assert.True(Play.State.HasSetLanguage); // a fresh save keeps the language
		}
	}

	[Fact]
	public void SaveIsWrittenOnItsIntervalWithoutQuitting() {
		using (Play play = new Play()) {
			Play.State.HasVisitedPath("tamedKraken");
			play.Do("wait 31");
			Player.Reset(); // the game stops without quitting
			Start.Boot("Main Menu");
			Assert.True((bool)Play.State.VisitedPaths["tamedKraken"]);
		}
	}

	[Fact]
	public void AnUnreadableSaveLeavesTheGameToStartFresh() {
		using (Play play = new Play()) {
			Player.Reset(); // the game stops
			File.WriteAllBytes(Path.Combine(play.SaveFolder, "burlySave.burly"), new byte[] { 0, 1, 0, 0 }); // a save cut short
			Start.Boot("Main Menu");
			Assert.Equal("Main Menu", Play.Scene);
			Assert.True(Play.State.FirstAdventure);
		}
	}

	[Fact]
	public void AdventuresPastTheTwelveBooksOnTheShelfStillComplete() {
		using (Play play = new Play()) {
			for (int i = 1; i <= 12; i++) Play.State.ShelfBooks["Book" + i + "Code"] = "code" + i;
			Play.State.GameSettings["numAdventures"] = 12;
			for (int i = 0; i < 2; i++) { // two more adventures, each a different way
				Play.State.VisitedScenes["TheDraug"] = true;
				Play.State.VisitedScenes["SjoormBelow"] = i == 1;
				Play.State.AdventureComplete();
			}
			Assert.Equal(14, Play.State.NumAdventures);
			Assert.Equal("code12", Play.State.ShelfBooks["Book12Code"]);
		}
	}

	[Fact]
	public void DebugKeysChangeTimeSoundAndReloadTheRoomInATestBuild() {
		using (Play play = new Play(engine: Play.EngineWith("testBuild"))) {
			play.Do("key F");
			Assert.Equal(1.1f, Time.timeScale, 3);
			play.Do("key D");
			Assert.Equal(1f, Time.timeScale);
			play.Do("key M", "key O");
			Assert.True(MXMan.Manager.IsMuted);
			Assert.True(SFXMan.Manager.IsMuted);
			play.Do("key M");
			Assert.False(MXMan.Manager.IsMuted);
			play.Do("key P");
			Assert.Equal(0f, Time.timeScale);
			play.Do("key P");
			Assert.Equal(1f, Time.timeScale);
			for (int i = 0; i < 10; i++) play.Do("key S"); // slowed down step by step until it stops
			Assert.Equal(0f, Time.timeScale);
			play.Do("key P");
			Assert.Equal(0.1f, Time.timeScale, 3); // resumes at the last speed it ran at
			GameObject room = GameObject.Find("room_MainMenu");
			play.Do("key X", "wait 3");
			Assert.NotSame(room, GameObject.Find("room_MainMenu"));
			Assert.Equal("Main Menu", Play.Scene);
			play.Do("key W", "wait 3");
			Assert.Equal("Warp Zone", Play.Scene);
		}
	}

	[Fact]
	public void TapReachesTheListenerUnderItOnlyWhileInputIsEnabled() {
		using (Play play = new Play()) {
			GameObject button = new GameObject("button");
			button.transform.position = new Vector3(300, 200, 0);
			button.transform.localScale = new Vector3(100, 100, 1);
			int taps = 0;
			button.AddComponent<TouchListener>().OnTouch = touch => taps++;
			play.Do("tap button");
			Assert.Equal(1, taps);
			BurlyEngine.Manager.InputManager.DisableInput();
			play.Do("tap button");
			Assert.Equal(1, taps);
			// The software cursor follows the pointer's moves while input is on
			BurlyEngine.Manager.InputManager.EnableInput();
			BurlyCursor cursor = Object.FindObjectOfType<BurlyCursor>();
			float x = cursor.X;
			Vector3 mouse = Input.mousePosition;
			play.Do(System.FormattableString.Invariant($"drag {mouse.x} {mouse.y} {mouse.x - 200} {mouse.y}"));
			Assert.Equal(x - 200 * 1536f / 1080, cursor.X, 1); // a pixel is 1536 / 1080 units of the UI camera's view
			BurlyCursor.disableSoftwareCursor = true; // a platform that uses its own pointer frees it
			play.Do("wait 0.1");
			Assert.Equal(CursorLockMode.None, Cursor.lockState);
		}
	}
}
