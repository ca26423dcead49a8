using UnityEngine;

/// <summary>
/// The first room. A new adventure sets off for the Fishing Village; with a game in progress the
/// player can continue, through the pause menu, into the room that was saved.
/// </summary>
public class MainMenu : Room {

	[SerializeField] private Prop newAdventureButton; // Starts the adventure in the Fishing Village
	[SerializeField] private Prop continueButton; // Returns to the saved room, shown only while a game is in progress

	protected override void Start() {
		base.Start();
		newAdventureButton.GetComponent<TouchListener>().OnTouch = OnTouch_NewAdventure;
		continueButton.GetComponent<TouchListener>().OnTouch = OnTouch_Continue;
	}

	protected override void OnEnter() {
		base.OnEnter();
		if (!stateMan.GameInProgress) {
			continueButton.Disable();
		}
		inputMan.EnableInput();
	}

	void OnTouch_NewAdventure(TouchInfo touch) {
		inputMan.DisableInput();
		stateMan.LoadAndActivateRoom("Fishing Village");
	}

	void OnTouch_Continue(TouchInfo touch) {
		inputMan.DisableInput();
		PauseMenu.RestoringSavedGame = true;
		PauseMenu.Manager.ReturnToSavedRoom();
	}
}
