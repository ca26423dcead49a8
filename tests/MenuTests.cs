/*
 * Drives the menus and dialogue through a Play session: Do runs scripted steps (wait seconds, tap
 * an object by hierarchy path, press a key), then each test checks the scene, saved state, time
 * scale, printed line codes or shown text. State is read through statics such as Play.State and
 * Player. Restart boots the game again in the same session, which is how the tests check what
 * survives a relaunch.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The main menu, language, the pause menu, and dialogue.</summary>
public class MenuTests {
	[Fact]
	public void NewAdventureSetsOffForTheVillageAndContinueReturnsToTheSavedRoom() {
		using (Play play = new Play()) {
			play.Do("wait 1", "tap room_MainMenu/newAdventureButton", "wait 3");
			Assert.Equal("Fishing Village", Play.Scene);
			// A room other than the village, set before the restart, makes Continue's destination
			// show that it reads the saved room rather than starting afresh.
			Play.State.GameSettings["currentRoom"] = "Bakery";
			play.Restart();
			play.Do("wait 1", "tap room_MainMenu/continueButton", "wait 3");
			Assert.Equal("Bakery", Play.Scene);
		}
	}

	[Fact]
	public void EscapePausesTimeAndResumeRestoresIt() {
		using (Play play = new Play("Fishing Village")) { // the room's mask lies under the menu
			play.Do("wait 1", "key Escape", "wait 2");
			Assert.True(PauseMenu.Active);
			Assert.Equal(0f, Time.timeScale);
			// The label holds a line code, so the check fixes which line the rate label uses, not
			// its wording.
			Assert.Equal("PAUS_0003", GameObject.Find("UI/PauseMenu/rateLabel").GetComponent<TextProp>().TextMesh.text);
			play.Do("tap UI/PauseMenu/resumeButton", "wait 2");
			Assert.False(PauseMenu.Active);
			Assert.Equal(1f, Time.timeScale);
		}
	}

	[Fact]
	public void APlugInBuildLeavesTheRateButtonOff() {
		using (Play play = new Play(engine: Play.EngineWith("plugInDigitalBuild"))) {
			play.Do("wait 1", "key Escape", "wait 2");
			Assert.False(GameObject.Find("UI/PauseMenu").transform.Find("rateButton").gameObject.activeSelf);
			Assert.Equal(0, play.Printed("PAUS_0003"));
		}
	}

	[Fact]
	public void ResetAsksFirstAndOnYesClearsTheGameAndGoesToTheMainMenu() {
		using (Play play = new Play()) {
			Play.State.GameStarted();
			Play.State.HasVisitedPath("udrostRaft");
			// No is tried first, so the same session can show that declining keeps the game before
			// Yes clears it.
			play.Do("wait 1", "key Escape", "wait 2", "tap UI/PauseMenu/resetButton", "wait 3", "tap UI/PauseMenu/noButton", "wait 2");
			Assert.True(Play.State.GameInProgress); // no keeps the game
			play.Do("tap UI/PauseMenu/resetButton", "wait 3", "tap UI/PauseMenu/yesButton", "wait 3");
			Assert.False(Play.State.GameInProgress);
			// The path's key must remain, holding false: were it removed, the lookup or the bool
			// cast would fail.
			Assert.False((bool)Play.State.VisitedPaths["udrostRaft"]);
			Assert.Equal("Main Menu", Play.Scene);
			Assert.False(PauseMenu.Active);
		}
	}

	[Fact]
	public void ExitQuitsAndSaves() {
		using (Play play = new Play()) {
			Play.State.HasVisitedPath("sealsSurface");
			File.Delete(Path.Combine(play.SaveFolder, "burlySave.burly"));
			play.Do("key Escape", "wait 2", "tap UI/PauseMenu/exitButton");
			Assert.True(Player.Quit);
			Assert.True(File.Exists(Path.Combine(play.SaveFolder, "burlySave.burly")));
		}
	}

	[Fact]
	public void FirstStartTakesTheDeviceLanguageAndAChosenOneIsKept() {
		using (Play play = new Play(language: "German")) {
			Assert.Equal("DE", BurlyEngine.Manager.LanguageCode);
			// The list is opened first, so the tap on Exit lands while the list is open.
			play.Do("key Escape", "wait 2", "tap UI/PauseMenu/languageDropdown", "tap UI/PauseMenu/exitButton");
			Assert.False(Player.Quit); // a tap outside the open list only closes it
			Assert.Null(GameObject.Find("UI/PauseMenu/languageDropdown/Item 4: Fran\u00e7ais"));
			Assert.Equal("DE", Play.State.GameSettings["currentLanguage"]);
			play.Do("tap UI/PauseMenu/languageDropdown", "tap UI/PauseMenu/languageDropdown/Item 4: Fran\u00e7ais", "tap UI/PauseMenu/resumeButton", "wait 2");
			Assert.False(PauseMenu.Active);
			Assert.Equal("FR", Play.State.GameSettings["currentLanguage"]);
			Assert.Equal("PAUS_0001", GameObject.Find("UI/PauseMenu/resumeLabel").GetComponent<TextProp>().TextMesh.text); // EN where French has no file
			// After the relaunch FR is still in use, so a chosen language outranks the device's
			// German.
			play.Restart();
			Assert.Equal("FR", BurlyEngine.Manager.LanguageCode);
		}
	}

	[Fact]
	public void DialogueTypesTheLineAndWaitsForATouch() {
		using (Play play = new Play()) {
			DXMan dx = DXMan.Manager;
			dx.LoadDXFile("PauseMenu");
			bool said = false;
			dx.StartCoroutine(Say(dx, "PAUS_0002", () => said = true));
			// Three seconds is enough to type the line, yet said stays false because Say still
			// waits for a touch.
			play.Do("wait 3");
			Assert.Equal("PAUS_0002", GameObject.Find("UI/DXMan/textMesh").GetComponent<TextMeshPro>().text);
			Assert.False(said);
			play.Do("key Space", "wait 2");
			Assert.True(said);
			dx.StartCoroutine(dx.Say("NO_SUCH_LINE")); // the code has no check: the coroutine fails, the game goes on
			play.Do("wait 1");
			Assert.IsType<System.NullReferenceException>(Assert.Single(Player.Errors));
			Player.Errors.Clear();
		}
	}

	[Fact]
	public void ALinePausesOnceAtEachStopAndEndsAtItsLastShownCharacter() {
		using (Play play = new Play()) {
			DXMan dx = DXMan.Manager;
			dx.LoadDXFile("PauseMenu");
			BurlyDX.DXLine line = new BurlyDX.DXLine();
			// The bracketed number is a pause in seconds rather than text, so only six characters,
			// A.BCDE, are ever shown.
			line.InitLine(SimpleJSON.JSON.Parse("{\"lineCode\": \"TEST_0001\", \"line\": \"A.BC[0.5]DE\", \"xZone\": \"Center\", \"yZone\": \"Top\", \"position\": 150}"));
			dx.DXSpeed = 20; // a character every other frame
			dx.StartCoroutine(dx.Say(line));
			// Six characters (0.2 s), the full stop's pause (1/6 s) and the bracketed half second
			play.Do("wait 0.95");
			// 0.2 + 0.167 + 0.5 is about 0.87 s, so 0.95 s is enough only if the full stop pauses
			// just once; a second pause would overrun it.
			Assert.True(dx.CanSetLanguage); // the line is complete and waits for a touch
			Assert.Equal(6, GameObject.Find("UI/DXMan/textMesh").GetComponent<TextMeshPro>().maxVisibleCharacters);
			play.Do("key Space", "wait 2");
		}
	}

	/// <summary>
	/// Yielding the inner coroutine runs done only once Say has finished, touch included, which is
	/// what said records.
	/// </summary>
	static System.Collections.IEnumerator Say(DXMan dx, string code, System.Action done) {
		yield return dx.StartCoroutine(dx.Say(code));
		done();
	}
}
