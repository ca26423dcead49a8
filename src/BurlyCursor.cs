#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using System.Collections;
using BurlyUI;
using SVGImporter;

// The Burlyest Cursor!
public class BurlyCursor : Prop {

	[SerializeField] private SVGAsset defaultCursor; // What's the default cursor image?
	[SerializeField] private SVGAsset mouseDownCursor; // What's the cursor image for mouse down?
	public static bool disableSoftwareCursor = false; // Should we use the actual mouse? (Needed for certain platforms)
	[SerializeField] private float normalOpacity = 0.5f; // How opaque is the cursor normally?
	private static bool willHideCursor = false; // Are we currently fading out the cursor?
	private static bool willShowCursor = false; // Are we currently fading in the cursor?
	private static bool willRotate = false; // Are we currently rotating the cursor?
	private static Vector2 cursorDeltaMovement = Vector2.zero; // The most recent change in cursor movement on the game axes
	private static Vector3 uiCursorPosition; // Where is the cursor in UI camera space?
	private static float rotationAmount; // How much should we rotate the cursor the next time we try?
	private bool hidingCursor; // Are we hiding the cursor?
	private bool isMouseDownCursor; // Are we showing the mouse down cursor?
	private BurlyCurves burlyCurves; // The animation curves
	private UICamera uiCamera; // The UI Camera
	private InputMan inputMan; // The input manager
	private float fadeInTime = 0.25f; // How long should we take to fade the cursor back in?
	private float fadeOutTime = 0.25f; // How long should we take to fade the cursor out?

	// Where is the cursor on the screen?
	public static Vector2 InputPosition { get { return uiCursorPosition; } }

	// Use for initialization
	protected override void Awake() {
		base.Awake();
	}
	protected override void Start() {
		inputMan = BurlyEngine.Manager.InputManager; // Store the input manager
		uiCamera = UICamera.Manager; // Store the UI Camera
		burlyCurves = BurlyEngine.Manager.Curves; // Store the animation curves
		
		// Cursor settings
		Alpha = 0f; // Hide the cursor (temporarily)
		#if UNITY_EDITOR
		if (EditorWindow.focusedWindow != null && EditorWindow.focusedWindow.title == "Game") { // Are we in the editor and the mouse is over the game?
		#endif
			Cursor.visible = false; // Hide the standard mouse pointer
			Cursor.lockState = CursorLockMode.Locked; // Lock the mouse pointer to the game window
			BurlyCursor.uiCursorPosition = new Vector3(0f, 0f, transform.position.z); // Set the initial UI position of the cursor to the bottom left corner
		#if UNITY_EDITOR
		}
		#endif
	}

	// Use for timed updates
	private void LateUpdate() {
		// Check for cursor movement
		if (inputMan.InputActive || (PauseMenu.Active && !PauseMenu.Fading)) {
			MoveCursor(); // Move the cursor
		}

		// Should we let the OS handle the mouse pointer?
		if (BurlyCursor.disableSoftwareCursor) { // Should we let the OS handle the pointer?
			Cursor.visible = true; // Show the standard mouse pointer
			Cursor.lockState = CursorLockMode.None; // Free the standard mouse pointer
			Alpha = 0f; // Hide the custom mouse pointer
		} else if (BurlyCursor.willHideCursor) { // Are we hiding the cursor?
			BurlyCursor.willHideCursor = false; // Don't hide the cursor again
			StartCoroutine(HideCursor()); // Hide the cursor
		} else if (BurlyCursor.willShowCursor) { // Are we showing the cursor?
			BurlyCursor.willShowCursor = false; // Don't show the cursor again
			StartCoroutine(ShowCursor()); // Show the cursor
		}
		// Are we rotating the cursor?
		if (BurlyCursor.willRotate) { // Are we rotating the cursor?
			BurlyCursor.willRotate = false; // Don't rotate the cursor again
			RotateCursor(); // Rotate the cursor
		} else if (inputMan.InputPhase == TouchPhase.Canceled || inputMan.InputPhase == TouchPhase.Ended) { // Has the touching stopped?
			if (Rotation.z != 0f) { // Is the cursor rotated at all?
				Rotation = Vector3.zero; // Return the cursor rotation to 0
			}
		}
		// Update the mouse down icon
		if (inputMan.IsBeingTouched) { // Is the player hitting anything?
			if (!isMouseDownCursor) { // Are we not already showing the mouse down cursor?
				ShowMouseDownCursor(); // Show the mouse down cursor
			}
		} else if (isMouseDownCursor) { // Is the mouse down cursor still showing?
			ShowStandardCursor(); // Show the standard mouse cursor
		}
		if (!BurlyCursor.disableSoftwareCursor) { // Is the OS not handling the pointer?
		#if UNITY_EDITOR
			if (EditorWindow.focusedWindow != null && EditorWindow.focusedWindow.title == "Game") { // Are we in the editor and the mouse is over the game?
		#endif
				Cursor.visible = false; // Hide the standard mouse pointer
				Cursor.lockState = CursorLockMode.Locked; // Lock the mouse pointer to the game window
		#if UNITY_EDITOR
			}
		#endif
		}
	}

	// Check whether we are alt-tabbing back, and reinitialize the cursor lock if so
	private void OnApplicationFocus(bool isFocused) {
		if (isFocused) {
			Cursor.visible = false; // Hide the standard mouse pointer
			Cursor.lockState = CursorLockMode.Locked; // Lock the mouse pointer to the game window
		}
	}
	
	// Keeps the cursor within the Camera's view
	private Vector2 CheckBounds(Vector2 position) {
		if (position.x < uiCamera.LeftBound) { // Off the left?
			position.x = uiCamera.LeftBound; // Keep horizontally in bounds on the left
		} else if (position.x > uiCamera.RightBound) { // Off the right?
			position.x = uiCamera.RightBound; // Keep horizontally in bounds on the right
		}
		if (position.y < -uiCamera.OrthographicSize) { // Off the bottom?
			position.y = -uiCamera.OrthographicSize; // Keep vertically in bounds on the bottom
		} else if (position.y > uiCamera.OrthographicSize) { // Off the top?
			position.y = uiCamera.OrthographicSize; // Keep vertically in bounds on the top
		}
		return position;
	}
	
	// Take mouse input and move the cursor based on the movement
	private void MoveCursor() {
		cursorDeltaMovement.x = Input.GetAxis("Mouse X");
		cursorDeltaMovement.y = Input.GetAxis("Mouse Y");
		this.Position2D = CheckBounds(this.Position2D + cursorDeltaMovement); // Update the cursor position
		BurlyCursor.uiCursorPosition = uiCamera.Camera.WorldToScreenPoint(this.Position2D); // Update the UI position of the cursor accordingly
	}

	// Hides the cursor on next update
	public static void Hide() {
		BurlyCursor.willHideCursor = true; // We need to hide the cursor
		BurlyCursor.willShowCursor = false; // We don't need to show the cursor
	}

	// Shows the cursor on next update
	public static void Show() {
		BurlyCursor.willShowCursor = true; // We need to show the cursor
		BurlyCursor.willHideCursor = false; // We don't need to hide the cursor
	}

	// Fade out the cursor
	private IEnumerator HideCursor() {
		if (isMouseDownCursor) {
			ShowStandardCursor(); // Show the standard mouse cursor
		}
		hidingCursor = true; // Note that we are actively hiding the cursor
		if (!Mathf.Approximately(Alpha, 0f)) { // Do we need to fade out?
			yield return StartCoroutine(FadeOut(fadeOutTime)); // Fade out mouse pointer over specified time
		}
	}

	// Fade in the cursor
	private IEnumerator ShowCursor() {
		hidingCursor = false; // Note that we are no longer hiding the cursor
		if (!Mathf.Approximately(Alpha, normalOpacity)) { // Do we need to fade in?
			yield return StartCoroutine(FadeIn(fadeInTime, burlyCurves.EaseIn)); // Fade in mouse pointer over specified time and with given curve
		}
	}
	
	// Static method for calling current instance's RotateCursor method at the appropriate timing
	public static void Rotate(float rotationChange) {
		BurlyCursor.rotationAmount = rotationChange; // What is the amount of rotation per attempt of this method?
		BurlyCursor.willRotate = true; // We need to rotate it next update
	}

	// Performs the rotation of the cursor
	private void RotateCursor() {
		RotateAmount(BurlyCursor.rotationAmount); // Rotate the cursor
	}

	// Changes the appearance of the cursor to indicate we are clicking on something
	private void ShowMouseDownCursor() {
		if (!hidingCursor && !isMouseDownCursor) { // Is the cursor not going away and it's not already the mouse down version?
			SVGFile = mouseDownCursor; // Change to the mouse down version
			isMouseDownCursor = true; // We're showing the mouse down version
		}
	}

	// Changes the appearance of the cursor to normal
	private void ShowStandardCursor() {
		if (!hidingCursor && isMouseDownCursor) { // Is the cursor not going away and it's the mouse down version?
			SVGFile = defaultCursor; // Back to the default version
			isMouseDownCursor = false; // We're no longer showing the mouse down version
		}
	}
}
