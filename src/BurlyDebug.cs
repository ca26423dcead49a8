using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class BurlyDebug : MonoBehaviour {

	[SerializeField]
	private float timeChangeIncrement = 0.1f; // What is the increment of changes for speeding up and slowing down?
	private bool isPaused; // Is the game paused?
	private float newTimeScale = 1f; // Stores the potential new time scale that we're testing for being over max or min
	/// <summary>
	/// minTimeScale is never assigned, so it stays 0 and pausing means a time scale of 0.
	/// </summary>
	private float slowTimeScale; // What is the time scale we should use for "slowed" speeds?
	private float fastTimeScale; // What is the time scale we should use for "fast" speeds?
	private float minTimeScale; // What is the minimum time scale?
	private float maxTimeScale = 7f; // What is the maximum time scale?
	private InputMan inputMan;
	private SFXMan sfxMan;
	private StateMan stateMan;

	// Called when the object is initialized
	private void Awake() {
		// With min 0 this gives 0.5; it runs in Awake because the halfway points depend only on
		// the fixed limits.
		slowTimeScale = Mathf.Lerp(minTimeScale, 1f, 0.5f); // Sets the time scale to be between the minimum and normal values
		// With max 7 this gives 4.
		fastTimeScale = Mathf.Lerp(1f, maxTimeScale, 0.5f); // Sets the time scale to be between the normall and maximum values
	}

	// Use for initialization
	private void Start() {
		// Store the components
		inputMan = BurlyEngine.Manager.InputManager;
		stateMan = BurlyEngine.Manager.StateManager;
		sfxMan = SFXMan.Manager;
	}
	
	// Handle any key up events manually
	void Update () {
		//a: Updates antialiasing level
		if (Input.GetKeyUp(KeyCode.A)) {
			UpdateAntialiasing();
		}
		//b: Reload broken room
		else if (Input.GetKeyUp(KeyCode.B)) {
			StartCoroutine(LoadRoom(stateMan.PreviousRoom));
		}
		//d: Fix the time scale
		else if (Input.GetKeyUp(KeyCode.D)) {
			RestoreNormalTime();
		}
		//f: Speed up game
		else if (Input.GetKeyUp(KeyCode.F)) {
			SpeedUp();
		}
		//g: Slow down game
		else if (Input.GetKeyUp(KeyCode.G)) {
			SetToSlowSpeed();
		}
		//h: Fast-forward game
		else if (Input.GetKeyUp(KeyCode.H)) {
			SetToFastSpeed();
		}
		//m: Mute MX
		else if (Input.GetKeyUp(KeyCode.M)) {
			if (!MXMan.Manager.IsMuted) {
				MXMan.Manager.Mute();
			} else {
				MXMan.Manager.UnMute();
			}
		}
		//o: Mute SFX
		else if (Input.GetKeyUp(KeyCode.O)) {
			if (!sfxMan.IsMuted) {
				sfxMan.Mute();
			} else {
				sfxMan.UnMute();
			}
		}
		//p: Pause game
		else if (Input.GetKeyUp(KeyCode.P)) {
			if (!isPaused) {
				PauseGame();
			} else {
				ResumeGame();
			}
		}
		//r: Restart game
		else if (Input.GetKeyUp(KeyCode.R)) {
			RestartGame();
		}
		//s: Slow down game
		else if (Input.GetKeyUp(KeyCode.S)) {
			SlowDown();
		}
		//w: Warp zone
		else if (Input.GetKeyUp(KeyCode.W)) {
			ClearMXMan();
			StartCoroutine(LoadRoom("Warp Zone"));
		}
		//x: Reset room
		else if (Input.GetKeyUp(KeyCode.X)) {
			ResetRoomVariables();
			StartCoroutine(LoadRoom(SceneManager.GetActiveScene().name));
		}
		//z: Reset room variables
		else if (Input.GetKeyUp(KeyCode.Z)) {
			ResetRoomVariables();
		}
	}

	// Check if we can increment the antialiasing level
	private void UpdateAntialiasing() {
		// Steps through 0, 2, 4, 8 and then wraps back to 0.
		if (QualitySettings.antiAliasing == 0) {
			QualitySettings.antiAliasing = 2;
		} else if (QualitySettings.antiAliasing == 8) { // Have we reached the limit?
			QualitySettings.antiAliasing = 0;
		} else {
			QualitySettings.antiAliasing *= 2;
		}
	}

	// Pause the game and all audio managed by BurlyEngine and their children components
	private void PauseGame() {
		if (!Mathf.Approximately(Time.timeScale, minTimeScale)) { // Is time not stopped already?
			Time.timeScale = minTimeScale;
		}
		// Pause each of the singleton audio components
		MXMan.Manager.Pause();
		SFXMan.Manager.Pause();
		// Bookkeeping!
		isPaused = true;
	}

	// Resume the game and all audio managed by BurlyEngine and their children components
	private void ResumeGame() {
		// Restores the last chosen speed rather than 1, so a slowed or fast speed survives a
		// pause.
		Time.timeScale = newTimeScale; // Set the time scale based on potential new value in case we weren't using standard speed when we got paused
		// Resume each of the singleton audio components
		MXMan.Manager.UnPause();
		SFXMan.Manager.UnPause();
		// Bookkeeping!
		isPaused = false;
	}

	// Warps the player to the warp zone no matter wherever they are
	public IEnumerator EnterWarpZone() {
			yield return StartCoroutine(LoadRoom("Warp Zone")); // Load the warp zone
	}

	// The most fundamental way to load a room
	private IEnumerator LoadRoom(string roomName) {
		inputMan.DisableInput(); // Temporarily... disable input
		Debug.Log("Loading " + roomName); // What scene are we going to?
		if (PauseMenu.Active) { // Was the player browsing the pause menu?
			while (PauseMenu.Fading) { // Wait until any fading finishes
				yield return null; // Wait a frame
			}
			// Fading out the pause menu takes the place of RestoreNormalTime on this path.
			yield return StartCoroutine(PauseMenu.Manager.FadeOutPauseMenu(false, false)); // Fade out the Pause Menu
		} else {
			RestoreNormalTime(); // Ensure that the time scale is backed to normal
		}
		// Not waited on, so the dialogue fade runs alongside the mask fade.
		StartCoroutine(DXMan.Manager.FadeDX()); // Fade out DX lines
		// The screen is covered before the music is cleared and the scene is swapped, so the
		// switch is hidden.
		yield return StartCoroutine(BurlyMask.Manager.FadeInFullScreenColor()); // Fade in the level loading mask first
		ClearMXMan(); // Empty out the MXMan
		stateMan.CallOnExit(); // Runs StateMan's 'OnExit' event for any listeners to it, such as the tutorial system to clear out its added MXObjects
		stateMan.SetPreviousRoom(null);
		Debug.Log("Loading scene " + roomName + "!");
		SceneManager.LoadScene(roomName); // Load the new scene!
	}
	
	// Resets the variables in the room back to their normal values
	private void ResetRoomVariables() {
		stateMan.ResetRoom(stateMan.CurrentRoom);
	}
		
	// Reset as much as possible about the world as if the player just booted up the game for the first time
	private void RestartGame() {
		RestoreNormalTime(); // Reset the time scale
		stateMan.ResetGame(true); // Clear some selective states that wouldn't get reset properly any other way
		StartCoroutine(LoadRoom("Main Menu")); // Reload the Main Menu
	}
	
	private void SetToSlowSpeed() {
		newTimeScale = slowTimeScale; // Update the internal time scale
		Time.timeScale = newTimeScale; // Set to the predetermined "slowed" time scale
	}

	private void SetToFastSpeed() {
		newTimeScale = fastTimeScale; // Update the internal time scale
		Time.timeScale = newTimeScale; // Set to the predetermined "fast" time scale
	}

	private void SpeedUp() {
		if (!Mathf.Approximately(Time.timeScale, maxTimeScale)) { // Is the game not yet at maximum speed?
			// newTimeScale keeps going up even when Time.timeScale is clipped, so it can end above
			// the maximum.
			newTimeScale += timeChangeIncrement; // See what the new time is going to be if we increment it
			if (newTimeScale <= maxTimeScale) { // Are we not going to go over the max time scale?
				Time.timeScale = newTimeScale; // Okay, speed HER UP
			} else {
				Time.timeScale = maxTimeScale; // Clip it to the max size
			}
			// Any speed change clears the paused flag, but audio paused by PauseGame is not
			// resumed here.
			if (isPaused) { // Was the game paused?
				isPaused = false; // We out!
			}
		}
	}

	private void SlowDown() {
		// Does nothing while paused, so repeated presses cannot push newTimeScale lower.
		if (!isPaused) { // Is the game not paused?
			newTimeScale -= timeChangeIncrement; // See what the new time is going to be if we decrement it
			// Reaching or passing the minimum pauses the game instead, e.g. from 0.1 a single step
			// reaches 0 and pauses; resuming then goes back to 0.1.
			if (newTimeScale > minTimeScale) { // Are we not going to go under the min time scale?
				Time.timeScale = newTimeScale; // Okay, slow it down
			} else { // Oops, the time is under the minimum
				newTimeScale += timeChangeIncrement; // Resume at the last speed above the minimum
				PauseGame();
			}
		}
	}

	// Resets the Time scale value back to normal
	private void RestoreNormalTime() {
		if (isPaused) { // Was the game paused with the pause key?
			ResumeGame(); // Resume the paused audio too
		}
		if (!Mathf.Approximately(Time.timeScale, 1f)) {
			Time.timeScale = 1f;
		}
		newTimeScale = 1f;
	}

	// Clear the MXMan channels for a fresh loading, if there is anything persisting in any of its channels
	private void ClearMXMan() {
		if (MXMan.Manager != null) {
			MXMan.Manager.EmptyAllChannels();
		}
	}
}
