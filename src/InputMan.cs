using UnityEngine;

/// <summary>
/// Reads touches, the mouse and the keys each frame, keeps the current phase and position, and hands
/// each touch to the TouchListener of the object under it while input is enabled.
/// </summary>
public class InputMan : MonoBehaviour {

	private const int uiLayerMask = 1 << 5; // Unity's UI layer
	[SerializeField] private int defaultLayerMask = ~(1 << 2 | uiLayerMask); // Everything but Ignore Raycast and UI

	private Camera inputCamera; // Camera that turns screen points into world points; the main camera unless set
	private TouchListener focus; // Listener that keeps the touch until it ends or lets it go
	private TouchPhase inputPhase = TouchPhase.Canceled; // Canceled also stands for "nothing touching"
	private Vector3 inputPosition; // Screen position of the touch or the mouse
	private bool inputActive; // Do touches reach the listeners?
	private bool keyInputActive; // Do the space and return keys count as a touch?
	private bool touchFromKey; // Is the current touch a key press rather than a pointer?
	private bool wasTouching; // Was something touching in the frame before?
	private int raycastLayerMask;

	public Camera InputCamera { get { return inputCamera != null ? inputCamera : Camera.main; } set { inputCamera = value; } }
	public TouchPhase InputPhase { get { return inputPhase; } }
	public Vector3 InputPosition { get { return inputPosition; } }
	public bool InputActive { get { return inputActive; } }
	public bool IsBeingTouched { get { return inputPhase == TouchPhase.Began || inputPhase == TouchPhase.Moved; } }
	public int DefaultLayerMask { get { return defaultLayerMask; } }
	public int UILayerMask { get { return uiLayerMask; } }
	public int RaycastLayerMask { get { return raycastLayerMask; } }

	private void Awake() {
		raycastLayerMask = defaultLayerMask;
	}

	public void EnableInput() { inputActive = true; }
	public void DisableInput() { inputActive = false; }
	public void EnableKeyInput() { keyInputActive = true; }
	public void ReleaseFocus() { focus = null; }
	public void SetLayerMask(int newLayerMask) { raycastLayerMask = newLayerMask; }
	public void SetLayerMaskToDefault() { raycastLayerMask = defaultLayerMask; }
	public void SetLayerMaskToDefaultPlusUI() { raycastLayerMask = defaultLayerMask | uiLayerMask; }

	private void Update() {
		// The phase is kept even while input is disabled, so dialogue can still be advanced by touch
		ReadInput();
		if (touchFromKey) {
			return;
		}
		if (inputPhase == TouchPhase.Began) {
			Vector3 worldPosition = InputCamera.ScreenToWorldPoint(inputPosition);
			Collider2D hit = Physics2D.Raycast(worldPosition, Vector2.zero, Mathf.Infinity, raycastLayerMask).collider;
			TouchListener listener = hit != null ? hit.GetComponent<TouchListener>() : null;
			focus = null;
			if (inputActive && listener != null) {
				if (listener.focusWhenTouched) {
					focus = listener;
				}
				listener.Touch(new TouchInfo(inputPhase, hit.gameObject));
			}
		} else if (focus != null && (wasTouching || IsBeingTouched)) {
			// A focused listener follows the touch wherever it goes until it is released
			TouchListener listener = focus;
			if (!IsBeingTouched) {
				focus = null;
			}
			if (inputActive) {
				listener.Touch(new TouchInfo(inputPhase, listener.gameObject));
			}
		}
	}

	// Turns this frame's touch, mouse button or key into one phase
	private void ReadInput() {
		wasTouching = IsBeingTouched;
		TouchPhase phase = TouchPhase.Canceled;
		touchFromKey = false;
		if (Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			inputPosition = touch.position;
			phase = touch.phase == TouchPhase.Stationary ? TouchPhase.Moved : touch.phase;
		} else {
			inputPosition = Input.mousePosition;
			if (Input.GetMouseButtonDown(0)) {
				phase = TouchPhase.Began;
			} else if (Input.GetMouseButtonUp(0)) {
				phase = TouchPhase.Ended;
			} else if (Input.GetMouseButton(0)) {
				phase = TouchPhase.Moved;
			} else if (keyInputActive) {
				touchFromKey = true;
				if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)) {
					phase = TouchPhase.Began;
				} else if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return)) {
					phase = TouchPhase.Ended;
				} else if (Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return)) {
					phase = TouchPhase.Moved;
				}
			}
		}
		// A hold that nobody saw begin begins now; a touch that vanished without ending is canceled
		if (phase == TouchPhase.Moved && !wasTouching) {
			phase = TouchPhase.Began;
		}
		inputPhase = phase;
	}
}
