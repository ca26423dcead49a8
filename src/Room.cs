using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The base of every room: gathers the managers, loads the room's state and DX file, and tells
/// StateMan it is the current room, which then sends it OnEnter (and OnExit when it is left).
/// </summary>
public class Room : Prop {

	[SerializeField] protected AudioClip[] footsteps; // The Burly Men's footsteps in this room
	[SerializeField] protected Prop dxOverlay; // Shade behind the dialogue text
	[SerializeField] protected Color maskColor = Color.white; // The room's mask colour
	[SerializeField] protected Color textColor = Color.white; // The room's dialogue colour

	protected BurlyEngine burlyEngine;
	protected BurlyCurves burlyCurves;
	protected StateMan stateMan;
	protected InputMan inputMan;
	protected DXMan dxMan;
	protected MXMan mxMan;
	protected SFXMan sfxMan;
	protected UICamera uiCamera;
	protected BurlyCamera camera;
	protected BurlyMask burlyMask;
	protected BurlyMen burlyMen;
	protected Dictionary<string, object> roomState; // This room's saved values, kept by StateMan
	protected Dictionary<string, object> analyticsEventData; // Filled by the room for StateMan.AnalyticsEvent
	// Where things stood when the room started
	protected Vector3 initialCameraPosition;
	protected Vector3 initialBurlyPosition;
	protected Vector3 initialBurlyScale;
	protected Vector3 roomLeftBound;
	protected Vector3 roomRightBound;

	protected override void Start() {
		base.Start();
		burlyEngine = BurlyEngine.Manager;
		burlyCurves = burlyEngine.Curves;
		stateMan = burlyEngine.StateManager;
		inputMan = burlyEngine.InputManager;
		dxMan = DXMan.Manager;
		mxMan = MXMan.Manager;
		sfxMan = SFXMan.Manager;
		uiCamera = UICamera.Manager;
		camera = BurlyCamera.Manager;
		burlyMask = BurlyMask.Manager;
		burlyMen = BurlyMen.Manager;
		roomState = stateMan.GetRoomState(gameObject.name);
		// Rooms without a camera of their own or the Burly Men (e.g. the Warp Zone) skip these
		if (camera != null) {
			initialCameraPosition = camera.Position;
			roomLeftBound = camera.LeftBound;
			roomRightBound = camera.RightBound;
		}
		if (burlyMen != null) {
			initialBurlyPosition = burlyMen.Position;
			initialBurlyScale = burlyMen.LocalScale;
		}
		// The room's lines are in DX_<room>_<language>, e.g. DX_Bakery_EN for room_Bakery
		if (dxMan != null) {
			dxMan.LoadDXFile(gameObject.name.Remove(0, 5));
		}
		// StateMan runs the handover, so it saves and sends OnEnter once the room has settled
		stateMan.StartCoroutine(stateMan.SetCurrentRoom(gameObject));
	}

	// Sent by StateMan once this is the current room; input stays off until the room lets the player in
	protected virtual void OnEnter() {
		inputMan.DisableInput();
		// The scene's parallax layers follow the camera from here on
		BurlyParallax parallax = FindObjectOfType<BurlyParallax>();
		if (parallax != null) {
			parallax.StartParallax();
		}
	}

	// Sent by StateMan before the next room is activated; the next room sees this one as the previous
	protected virtual void OnExit() {
		stateMan.SetPreviousRoom(gameObject.name);
	}

	// Dialogue begins: the mask closes in on the men while the text takes the screen
	protected virtual IEnumerator EnterNarrative() {
		yield return StartCoroutine(burlyMask.CoContractToMin());
	}

	// Dialogue ends: the mask opens again
	protected virtual IEnumerator ExitNarrative() {
		yield return StartCoroutine(burlyMask.CoExpandToMax());
	}
}
