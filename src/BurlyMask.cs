using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BurlyWaypoints;

/// <summary>
/// The screen mask the player drags. Dragging a half opens the view that way; let go far enough
/// and the Burly Men walk to the room's next waypoint on that side, with the camera following.
/// It also keeps the room's waypoints, the mask's colour and the full screen colour fill.
/// </summary>
public class BurlyMask : Prop {

	public enum MaskType { Circle, Cave }
	public enum Direction { None, Left, Right }
	public delegate void MaskEvent();

	[SerializeField] private MaskShape[] shapes; // One shape per MaskType
	[SerializeField] private Prop fullScreenFill; // Covers the whole screen in one colour
	[SerializeField] private RoomWaypoints roomWaypoints; // The room's waypoints, left to right
	[SerializeField] private float sideMoveDistance = 0.25f; // Part of the screen a drag must cover to move the men

	// Interaction options the rooms set; ResetInteractionOptions puts them back
	public bool canDrag, controllingBurlyMen, controllingCamera, randomizeBurlyMen, processTouchButDisableDrag;
	public bool waypointMoveMenBeforeTouchEnded, peekPastBounds, returnToCurrentWaypoint, restOnTouchEnded;
	public bool moveMenWhenPrimaryAtMax, snapBurlyMenToWaypoints, allowTouchOutsideOfMask, alwaysGrowUntouchedMask;
	public bool alwaysMoveOnDrag, disableLeftDrag;
	public MaskEvent additionalTouchEvent; // Runs each frame of a touch the mask has captured

	private static BurlyMask burlyMask;
	private BurlyCamera camera;
	private BurlyMen burlyMen;
	private InputMan inputMan;
	private UICamera uiCamera;
	private MaskHalf maskLeft;
	private MaskHalf maskRight;
	private MaskHalf touchedMask;
	private List<MaskEvent> sideSwitchEvents = new List<MaskEvent>();
	private Dictionary<string, Vector2[]> burlyWaypoints = new Dictionary<string, Vector2[]>();
	private Dictionary<string, Vector2> cameraWaypoints = new Dictionary<string, Vector2>();
	private string[] waypointNames = new string[0];
	private Vector2[] cameraWaypointsByIndex = new Vector2[0];
	private IEnumerator ieWaypointMove;
	private IEnumerator ieMovementPrompt;
	private Color maskColor;
	private Color initialMaskColor;
	private Direction dragDirection;
	private Direction lastSide;
	private string tutorialKey; // Setting marked once the player has dragged
	private float dragDistance; // This frame's drag along X, in UI units
	private float totalDrag; // The whole touch's drag along X
	private float lastTouchX;
	private float menWalkY = float.NaN; // Height the men walk at when dragged, if set
	private int currentWaypoint;
	private bool capturedTouch;
	private bool isSnapping;

	public static BurlyMask Manager { get { return burlyMask; } }
	public MaskHalf MaskLeft { get { return maskLeft; } }
	public MaskHalf MaskRight { get { return maskRight; } }
	public MaskHalf TouchedMask { get { return touchedMask; } }
	public bool CapturedTouch { get { return capturedTouch; } }
	public float DragDistance { get { return dragDistance; } }
	public Direction DragDirection { get { return dragDirection; } }
	public Dictionary<string, Vector2[]> BurlyWaypoints { get { return burlyWaypoints; } }
	public Dictionary<string, Vector2> CameraWaypoints { get { return cameraWaypoints; } }
	public List<MaskEvent> SideSwitchEvents { get { return sideSwitchEvents; } }
	public Color MaskColor { get { return maskColor; } }
	public Color InitialMaskColor { get { return initialMaskColor; } }
	public bool AtMin { get { return maskLeft.AtStart && maskRight.AtStart; } }
	public bool IsSnapping { get { return isSnapping; } }

	protected override void Awake() {
		base.Awake();
		burlyMask = this;
		ResetInteractionOptions();
		SetShape(MaskType.Circle);
		initialMaskColor = maskColor = maskLeft.RendererColor;
		InitializeWaypoints(roomWaypoints);
	}

	protected override void Start() {
		base.Start();
		camera = BurlyCamera.Manager;
		burlyMen = BurlyMen.Manager;
		inputMan = BurlyEngine.Manager.InputManager;
		uiCamera = UICamera.Manager;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (burlyMask == this) {
			burlyMask = null;
		}
	}

	public void ResetInteractionOptions() {
		canDrag = controllingBurlyMen = controllingCamera = randomizeBurlyMen = true;
		waypointMoveMenBeforeTouchEnded = snapBurlyMenToWaypoints = alwaysGrowUntouchedMask = true;
		processTouchButDisableDrag = peekPastBounds = returnToCurrentWaypoint = restOnTouchEnded = false;
		moveMenWhenPrimaryAtMax = allowTouchOutsideOfMask = alwaysMoveOnDrag = disableLeftDrag = false;
	}

	public void RemoveDelegates() {
		sideSwitchEvents.Clear();
		additionalTouchEvent = null;
	}

	// Only the chosen shape is shown, and its halves become the mask's halves
	public void SetShape(MaskType maskType) {
		for (int i = 0; i < shapes.Length; i++) {
			shapes[i].gameObject.SetActive(i == (int)maskType);
		}
		maskLeft = shapes[(int)maskType].MaskLeft;
		maskRight = shapes[(int)maskType].MaskRight;
	}

	#region Touch
	protected override void Update() {
		base.Update();
		if (inputMan == null || !capturedTouch && (!inputMan.InputActive || inputMan.InputPhase != TouchPhase.Began)) {
			return;
		}
		// A room that takes input away mid-touch takes the touch too, so it can move the mask and the men itself
		if (!inputMan.InputActive) {
			capturedTouch = false;
			ReleaseHalf();
			return;
		}
		float touchX = uiCamera.Camera.ScreenToWorldPoint(inputMan.InputPosition).x;
		if (inputMan.InputPhase == TouchPhase.Began) {
			BeginTouch(touchX);
		} else if (capturedTouch) {
			dragDistance = touchX - lastTouchX;
			lastTouchX = touchX;
			if (dragDistance != 0f) {
				Drag();
			}
			if (additionalTouchEvent != null) {
				additionalTouchEvent();
			}
			if (!inputMan.IsBeingTouched) {
				EndTouch();
			}
		}
	}

	private void BeginTouch(float touchX) {
		if (!canDrag && !processTouchButDisableDrag) {
			return;
		}
		Vector3 point = uiCamera.Camera.ScreenToWorldPoint(inputMan.InputPosition);
		touchedMask = maskLeft.ContainsPoint(point) ? maskLeft : maskRight.ContainsPoint(point) ? maskRight : null;
		if (touchedMask == null && allowTouchOutsideOfMask) {
			touchedMask = point.x < maskLeft.CenterPoint.x ? maskLeft : maskRight;
		}
		capturedTouch = touchedMask != null;
		lastTouchX = touchX;
		dragDistance = totalDrag = 0f;
		dragDirection = Direction.None;
		if (capturedTouch) {
			StopMovementPrompt();
		}
	}

	// The touched half follows the finger; the camera peeks that way and the men may set off
	private void Drag() {
		totalDrag += dragDistance;
		dragDirection = dragDistance < 0f ? Direction.Left : Direction.Right;
		if (!canDrag || processTouchButDisableDrag || disableLeftDrag && dragDistance < 0f) {
			return;
		}
		// The drag turning the other way tells the side switch listeners, before the half moves;
		// the room's first drag starts from the waypoint the room has put the camera at
		if (dragDirection != lastSide) {
			if (lastSide != Direction.None) {
				for (int i = 0; i < sideSwitchEvents.Count; i++) {
					sideSwitchEvents[i]();
				}
			} else if (!isSnapping) {
				ResetWaypointStatus();
			}
			lastSide = dragDirection;
		}
		touchedMask.Drag(dragDistance);
		if (tutorialKey != null) {
			StopTutorial();
		}
		if (controllingCamera && (peekPastBounds || !camera.IsMoving)) {
			float cameraX = camera.X + dragDistance * camera.ZoomScaleFactor * 0.25f;
			camera.X = peekPastBounds ? cameraX : camera.ClampX(cameraX);
		}
		bool primaryAtMax = touchedMask.NearMax;
		if (controllingBurlyMen && waypointMoveMenBeforeTouchEnded && (alwaysMoveOnDrag || primaryAtMax && (moveMenWhenPrimaryAtMax || !burlyMen.IsMoving))) {
			MoveToSide(dragDirection);
		}
	}

	private void EndTouch() {
		capturedTouch = false;
		bool farEnough = Mathf.Abs(totalDrag) > sideMoveDistance * uiCamera.Width;
		if (controllingBurlyMen && (farEnough || touchedMask.NearMax) && dragDirection != Direction.None) {
			MoveToSide(dragDirection);
		} else if (returnToCurrentWaypoint && controllingCamera && cameraWaypointsByIndex.Length > 0) {
			StartCoroutine(camera.PanTo(cameraWaypointsByIndex[currentWaypoint]));
		}
		if (restOnTouchEnded && !isSnapping) {
			burlyMen.Rest();
		}
		if (alwaysGrowUntouchedMask && canDrag && !processTouchButDisableDrag) {
			StartCoroutine((touchedMask == maskLeft ? maskRight : maskLeft).GrowOverTime(defaultFadeTime));
		}
		// A view that peeked past the bounds pans back inside them on release
		float insideX = Mathf.Clamp(camera.X, camera.LeftBound.x, camera.RightBound.x);
		if (peekPastBounds && controllingCamera && insideX != camera.X) {
			StartCoroutine(camera.PanTo(new Vector2(insideX, camera.Y)));
		}
		ReleaseHalf();
		dragDirection = Direction.None;
		dragDistance = 0f;
	}

	// Resting on release also draws the view back in around the men
	private void ReleaseHalf() {
		if (restOnTouchEnded) {
			StartCoroutine(CoContractToMin());
		}
		touchedMask = null;
	}

	// Heads for the next waypoint on a side, or walks that way where the room has none
	private void MoveToSide(Direction side) {
		int next = currentWaypoint + (side == Direction.Left ? -1 : 1);
		if (snapBurlyMenToWaypoints && next >= 0 && next < waypointNames.Length) {
			if (!isSnapping) {
				StartCoroutine(MoveToWaypoint(waypointNames[next]));
			}
		} else if (!snapBurlyMenToWaypoints) {
			MaskHalf half = side == Direction.Left ? maskLeft : maskRight;
			StartCoroutine(burlyMen.WalkTo(MenAt(half.CenterPoint.x), randomizeBurlyMen, !burlyMen.IsMoving, restOnTouchEnded));
		}
	}
	#endregion

	#region Waypoints
	// Takes a set of waypoints for the room (or a part of it); the men start at the first
	public void InitializeWaypoints(RoomWaypoints newWaypoints) {
		burlyWaypoints.Clear();
		cameraWaypoints.Clear();
		waypointNames = newWaypoints != null && newWaypoints.Names != null ? newWaypoints.Names : new string[0];
		cameraWaypointsByIndex = new Vector2[waypointNames.Length];
		for (int i = 0; i < waypointNames.Length; i++) {
			burlyWaypoints[waypointNames[i]] = newWaypoints.BurlyWaypoints[i].Waypoints;
			cameraWaypoints[waypointNames[i]] = cameraWaypointsByIndex[i] = newWaypoints.CameraWaypoints[i];
		}
		currentWaypoint = 0;
	}

	public void UpdateCameraWaypoint(string waypointName, Vector2 position) { cameraWaypoints[waypointName] = position; }
	public void UpdateCameraWaypoint(int index, Vector2 position) { cameraWaypointsByIndex[index] = position; }

	public void EnableWaypointSnapping() { snapBurlyMenToWaypoints = true; }
	public void DisableWaypointSnapping() { snapBurlyMenToWaypoints = false; }

	// The men count as at a waypoint once they have stopped there
	public bool AtWaypoint(string waypointName) {
		return WaypointIndex(waypointName) == currentWaypoint && !isSnapping && !burlyMen.IsMoving;
	}

	// The waypoint nearest the camera becomes the current one
	public void ResetWaypointStatus() {
		CancelPreviousWaypointMove();
		for (int i = 0; i < cameraWaypointsByIndex.Length; i++) {
			if (Mathf.Abs(cameraWaypointsByIndex[i].x - camera.X) < Mathf.Abs(cameraWaypointsByIndex[currentWaypoint].x - camera.X)) {
				currentWaypoint = i;
			}
		}
	}

	public void CancelPreviousWaypointMove() {
		if (ieWaypointMove != null) {
			StopCoroutine(ieWaypointMove);
			ieWaypointMove = null;
		}
		isSnapping = false;
	}

	// The men walk to the waypoint while the camera pans there; OnArrive runs once both are there
	public IEnumerator MoveToWaypoint(string waypointName, IEnumerator OnArrive = null) {
		yield return StartCoroutine(MoveToWaypoint(waypointName, randomizeBurlyMen, OnArrive));
	}

	// The men take the waypoint's places in the given order
	public IEnumerator MoveToWaypoint(string waypointName, BurlyMen.Order order, IEnumerator OnArrive = null) {
		burlyMen.SetBurlyOrder(order);
		yield return StartCoroutine(MoveToWaypoint(waypointName, true, OnArrive));
	}

	private IEnumerator MoveToWaypoint(string waypointName, bool inBurlyOrder, IEnumerator OnArrive) {
		CancelPreviousWaypointMove();
		currentWaypoint = WaypointIndex(waypointName);
		ieWaypointMove = CoMoveToWaypoint(waypointName, inBurlyOrder, OnArrive);
		yield return StartCoroutine(ieWaypointMove);
	}

	private IEnumerator CoMoveToWaypoint(string waypointName, bool inBurlyOrder, IEnumerator OnArrive) {
		isSnapping = true;
		if (controllingCamera) {
			StartCoroutine(camera.PanTo(cameraWaypointsByIndex[currentWaypoint]));
		}
		yield return StartCoroutine(burlyMen.WalkTo(burlyWaypoints[waypointName], inBurlyOrder, !burlyMen.IsMoving, false));
		yield return StartCoroutine(camera.WaitForMoveToFinish());
		isSnapping = false;
		ieWaypointMove = null;
		if (OnArrive != null) {
			yield return StartCoroutine(OnArrive);
		}
	}

	// The men walk to an x while the camera pans to another
	public IEnumerator MoveToPoint(float burlyX, float cameraX, IEnumerator OnComplete = null, IEnumerator OnCancel = null) {
		CancelPreviousWaypointMove();
		StartCoroutine(camera.PanTo(new Vector2(cameraX, camera.Y)));
		yield return StartCoroutine(burlyMen.WalkTo(MenAt(burlyX), OnComplete, OnCancel, randomizeBurlyMen));
	}

	public void SetMenWalkTargetY(float y) { menWalkY = y; }

	// The brothers' places around an x, spaced left to right, at the set walk height
	private Vector2[] MenAt(float x) {
		Vector2[] places = new Vector2[3];
		for (int i = 0; i < 3; i++) {
			Actor man = burlyMen.BrothersBeard[i];
			places[i] = new Vector2(x + (burlyMen.GetLeftToRight(1) == man ? 0 : burlyMen.GetLeftToRight(0) == man ? -1 : 1) * burlyMen.MinDistanceBetweenActors, float.IsNaN(menWalkY) ? man.Y : menWalkY);
		}
		return places;
	}

	private int WaypointIndex(string waypointName) {
		int index = System.Array.IndexOf(waypointNames, waypointName);
		return index < 0 ? currentWaypoint : index;
	}
	#endregion

	#region Camera
	// Pans to a waypoint, a point or an x (at the camera's speed unless a time is given);
	// panBackToBurly returns to the men's waypoint once they stand still
	public IEnumerator PanCameraTo(string waypointName, bool panBackToBurly = true) {
		yield return StartCoroutine(PanCameraTo(cameraWaypoints[waypointName], -1f, panBackToBurly));
	}

	public IEnumerator PanCameraTo(Vector2 position, bool panBackToBurly) {
		yield return StartCoroutine(PanCameraTo(position, -1f, panBackToBurly));
	}

	public IEnumerator PanCameraTo(float x, bool panBackToBurly) {
		yield return StartCoroutine(PanCameraTo(new Vector2(x, camera.Y), -1f, panBackToBurly));
	}

	public IEnumerator PanCameraTo(float x, float numSecs = -1f) {
		yield return StartCoroutine(PanCameraTo(new Vector2(x, camera.Y), numSecs, false));
	}

	public IEnumerator PanCameraTo(Vector2 position, float numSecs = -1f, bool panBackToBurly = false) {
		yield return StartCoroutine(camera.PanTo(position, numSecs));
		if (panBackToBurly && cameraWaypointsByIndex.Length > 0) {
			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			yield return StartCoroutine(camera.PanTo(cameraWaypointsByIndex[currentWaypoint]));
		}
	}

	public void PlaceCameraAtWaypoint(string waypointName) {
		currentWaypoint = WaypointIndex(waypointName);
		camera.Position2D = cameraWaypoints[waypointName];
	}

	public IEnumerator PanAndZoomCameraTo(Vector2 position, float size) {
		yield return StartCoroutine(MatchCameraMoveAndZoom(size, position, Vector2.Distance(camera.Position2D, position) / camera.EffectiveMoveSpeed));
	}

	// The camera moves and zooms while the mask scales with it, so the view keeps its framing
	public IEnumerator MatchCameraMoveAndZoom(float size, Vector2 position, float numSecs) {
		StartCoroutine(ScaleToMatchCameraZoom(size, numSecs));
		yield return StartCoroutine(camera.PanAndZoomTo(position, size, numSecs));
	}

	public IEnumerator MoveAndScaleTo(Vector2 position, Vector2 scale, float numSecs, bool restOnArrival = false) {
		StartCoroutine(ScaleTo(new Vector3(scale.x, scale.y, LocalScale.z), numSecs));
		yield return StartCoroutine(MoveTo(position, numSecs, restOnArrival));
	}

	public IEnumerator ScaleToMatchCameraZoom(float size, float numSecs) {
		yield return StartCoroutine(ScaleTo(Vector3.one * (camera.NormalZoomSize / size), numSecs));
	}
	#endregion

	#region Mask extents
	public bool ContainsPoint(Vector3 screenPoint) {
		Vector3 point = uiCamera.Camera.ScreenToWorldPoint(screenPoint);
		return maskLeft.ContainsPoint(point) || maskRight.ContainsPoint(point);
	}

	public void SetToMax() { maskLeft.SetToMax(); maskRight.SetToMax(); }
	public void SetToMin() { maskLeft.SetToMin(); maskRight.SetToMin(); }
	public void CancelMaskMove() { maskLeft.CancelMove(); maskRight.CancelMove(); }
	public void ExpandToMax() { StartCoroutine(CoExpandToMax()); }

	public IEnumerator CoExpandToMax() {
		StartCoroutine(maskLeft.GrowOverTime(defaultFadeTime));
		yield return StartCoroutine(maskRight.GrowOverTime(defaultFadeTime));
	}

	public IEnumerator CoContractToMin() {
		StartCoroutine(maskLeft.ShrinkTo(new Vector2(maskLeft.MinPosition.x, maskLeft.Y), defaultFadeTime));
		yield return StartCoroutine(maskRight.ShrinkTo(new Vector2(maskRight.MinPosition.x, maskRight.Y), defaultFadeTime));
	}

	public IEnumerator WaitForMaskMove() {
		while (maskLeft.IsMoving || maskRight.IsMoving) {
			yield return null;
		}
	}
	#endregion

	#region Colour
	// keepAsMaskColor makes the colour the one MaskColor reports
	public void SetColor(Color newColor, bool preserveAlpha = false, bool keepAsMaskColor = true) {
		maskLeft.SetColor(newColor, preserveAlpha);
		maskRight.SetColor(newColor, preserveAlpha);
		if (keepAsMaskColor) {
			maskColor = newColor;
		}
	}

	public IEnumerator TransitionMaskColor(Color newColor, float numSecs, bool keepAsMaskColor = true) {
		yield return StartCoroutine(TransitionMaskColor(newColor, numSecs, null, keepAsMaskColor));
	}

	public IEnumerator TransitionMaskColor(Color newColor, float numSecs, AnimationCurve animCurve, bool keepAsMaskColor = true) {
		if (keepAsMaskColor) {
			maskColor = newColor;
		}
		StartCoroutine(maskLeft.TransitionToColor(newColor, numSecs, animCurve));
		yield return StartCoroutine(maskRight.TransitionToColor(newColor, numSecs, animCurve));
	}

	public void FillScreenWithColor() { FillScreenWithColor(maskColor); }

	public void FillScreenWithColor(Color color) {
		fullScreenFill.Enable();
		fullScreenFill.SetColor(color, false);
		fullScreenFill.Alpha = 1f;
	}

	public void DisableFullScreenFill() { fullScreenFill.Disable(); }

	public IEnumerator FadeInFullScreenColor() { yield return StartCoroutine(FadeInFullScreenColor(maskColor, defaultFadeTime)); }
	public IEnumerator FadeInFullScreenColor(float numSecs) { yield return StartCoroutine(FadeInFullScreenColor(maskColor, numSecs)); }

	public IEnumerator FadeInFullScreenColor(Color color, float numSecs = -1f) {
		FillScreenWithColor(color);
		fullScreenFill.Alpha = 0f;
		yield return StartCoroutine(fullScreenFill.FadeIn(numSecs < 0f ? defaultFadeTime : numSecs));
	}

	public IEnumerator FadeOutFullScreenColor(float numSecs = -1f) {
		yield return StartCoroutine(fullScreenFill.FadeOut(numSecs < 0f ? defaultFadeTime : numSecs));
		fullScreenFill.Disable();
	}
	#endregion

	#region Prompts
	// Until the player first drags, the mask nudges to show it can be dragged; the setting then records the drag
	public void StartTutorial(string settingsKey) {
		if (!(bool)BurlyEngine.Manager.StateManager.GameSettings[settingsKey]) {
			tutorialKey = settingsKey;
			StartMovementPrompt(defaultFadeTime);
		}
	}

	public void StopTutorial() {
		if (tutorialKey != null) {
			BurlyEngine.Manager.StateManager.GameSettings[tutorialKey] = true;
			tutorialKey = null;
		}
		StopMovementPrompt();
	}

	// After the delay the right half nudges inward and back, over and over, until the player drags
	public void StartMovementPrompt(float delay) {
		StopMovementPrompt();
		ieMovementPrompt = MovementPrompt(delay);
		StartCoroutine(ieMovementPrompt);
	}

	public void StopMovementPrompt() {
		if (ieMovementPrompt != null) {
			StopCoroutine(ieMovementPrompt);
			ieMovementPrompt = null;
		}
	}

	private IEnumerator MovementPrompt(float delay) {
		yield return new WaitForSeconds(delay);
		while (true) {
			float maxX = maskRight.MaxPosition.x;
			yield return StartCoroutine(maskRight.ShrinkTo(new Vector2(Mathf.Lerp(maxX, maskRight.MinPosition.x, 0.2f), maskRight.Y), 0.5f));
			yield return StartCoroutine(maskRight.GrowOverTime(0.5f));
			yield return new WaitForSeconds(delay);
		}
	}
	#endregion
}
