using UnityEngine;
using Xunit;

/// <summary>Job 1 (start), job 3 (save and restore), job 8 (debug keys), job 10 (touch).</summary>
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
		}
	}
}
