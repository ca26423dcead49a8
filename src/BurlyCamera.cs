using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The room's main camera: pans and zooms within the room's bounds, tints its background and tells
/// the registered objects when the screen's resolution changes.
/// </summary>
[RequireComponent(typeof(Camera))]
public class BurlyCamera : Prop {

	public delegate void UpdateEvent();

	[SerializeField] private float standardMoveSpeed = 512f; // Pan speed in world units per second at the normal zoom
	[SerializeField] private float referenceSize = 768f; // Orthographic size the art is made for
	[SerializeField] private Vector3 leftBound; // Leftmost point the camera may go to
	[SerializeField] private Vector3 rightBound; // Rightmost point the camera may go to

	public bool ignoreBounds; // Let pans go past the room's bounds

	private static BurlyCamera burlyCamera;
	private Camera mainCamera;
	private List<UpdateEvent> updateEvents = new List<UpdateEvent>();
	private IEnumerator iePan;
	private IEnumerator ieZoom;
	private IEnumerator ieColor;
	private Vector2 moveDirection;
	private Vector2 prevPosition;
	private float moveSpeed;
	private float normalZoomSize;
	private bool isZooming;
	private bool isTransitioningColor;
	private int screenWidth;
	private int screenHeight;

	public static BurlyCamera Manager { get { return burlyCamera; } }
	public List<UpdateEvent> UpdateEvents { get { return updateEvents; } }
	public Camera MainCamera { get { return mainCamera; } }
	public float OrthographicSize { get { return mainCamera.orthographicSize; } set { mainCamera.orthographicSize = value; } }
	public float NormalZoomSize { get { return normalZoomSize; } }
	public float ZoomScaleFactor { get { return OrthographicSize / normalZoomSize; } } // How much more than normal the view shows
	public float CurrentZoomFactor { get { return normalZoomSize / OrthographicSize; } } // How much the view is magnified
	public float ScaleFactor { get { return normalZoomSize / referenceSize; } } // Normal view against the size the art is made for
	public float MoveSpeed { get { return moveSpeed; } set { moveSpeed = value; } }
	public float StandardMoveSpeed { get { return standardMoveSpeed; } }
	public float EffectiveMoveSpeed { get { return moveSpeed * ZoomScaleFactor; } } // Pan speed as seen at the current zoom
	public Vector2 MoveDirection { get { return moveDirection; } }
	public bool IsZooming { get { return isZooming; } }
	public bool IsTransitioningColor { get { return isTransitioningColor; } }
	public bool AtRightBound { get { return X >= ClampX(float.MaxValue) - 0.5f; } }
	public override Vector3 LeftBound { get { return leftBound; } }
	public override Vector3 RightBound { get { return rightBound; } }
	public Vector3 LeftViewportBound { get { return mainCamera.ScreenToWorldPoint(new Vector3(0f, Screen.height * 0.5f, 0f)); } }
	public Vector3 RightViewportBound { get { return mainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height * 0.5f, 0f)); } }
	public Color RendererColor { get { return mainCamera.backgroundColor; } }

	protected override void Awake() {
		base.Awake();
		burlyCamera = this;
		mainCamera = GetComponent<Camera>();
		normalZoomSize = mainCamera.orthographicSize;
		moveSpeed = standardMoveSpeed;
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		// The UI camera's size follows the resolution too, before anything reads it
		updateEvents.Add(UICamera.Manager.ResolutionUpdate);
		UICamera.Manager.ResolutionUpdate();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (burlyCamera == this) {
			burlyCamera = null;
		}
	}

	private void LateUpdate() {
		// Which way the view went this frame
		float deltaX = X - prevPosition.x;
		moveDirection = deltaX < 0f ? Vector2.left : deltaX > 0f ? Vector2.right : Vector2.zero;
		prevPosition = Position2D;
		if (Screen.width != screenWidth || Screen.height != screenHeight) {
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			for (int i = 0; i < updateEvents.Count; i++) {
				updateEvents[i]();
			}
		}
	}

	// Sets how far left and right the camera itself may go (a room's bounds are camera positions)
	public void SetBounds(Vector3 newLeftBound, Vector3 newRightBound) {
		leftBound = newLeftBound;
		rightBound = newRightBound;
	}

	// The nearest camera X within the bounds
	public float ClampX(float x) {
		return ignoreBounds ? x : Mathf.Clamp(x, leftBound.x, rightBound.x);
	}

	// Moves the view one frame's worth along a direction
	public void Pan(Vector2 direction) {
		Vector2 position = Position2D + direction.normalized * EffectiveMoveSpeed * DeltaTime;
		Position2D = new Vector2(ClampX(position.x), position.y);
	}

	// Pans at the camera's speed when no time is given
	public IEnumerator PanTo(Vector2 destPosition, float numSecs = -1f, AnimationCurve animCurve = null) {
		yield return StartCoroutine(PanAndZoomTo(destPosition, OrthographicSize, numSecs, animCurve));
	}

	public IEnumerator ZoomTo(float newSize, float numSecs) {
		CancelZoom();
		ieZoom = CoZoomTo(newSize, numSecs, null);
		yield return StartCoroutine(ieZoom);
	}

	public IEnumerator PanAndZoomTo(Vector2 destPosition, float newSize, float numSecs = -1f, AnimationCurve animCurve = null) {
		CancelZoom();
		if (iePan != null) {
			StopCoroutine(iePan);
		}
		destPosition.x = ClampX(destPosition.x);
		if (numSecs < 0f) {
			numSecs = Vector2.Distance(Position2D, destPosition) / EffectiveMoveSpeed;
		}
		if (!Mathf.Approximately(newSize, OrthographicSize)) {
			ieZoom = CoZoomTo(newSize, numSecs, animCurve);
			StartCoroutine(ieZoom);
		}
		iePan = CoPanTo(destPosition, numSecs, animCurve);
		yield return StartCoroutine(iePan);
	}

	public void CancelZoom() {
		if (ieZoom != null) {
			StopCoroutine(ieZoom);
			ieZoom = null;
		}
		isZooming = false;
	}

	// The camera's colour is the background it clears to
	public void SetColor(Color newColor, bool preserveAlpha = false) {
		if (ieColor != null) {
			StopCoroutine(ieColor);
			isTransitioningColor = false;
		}
		if (preserveAlpha) {
			newColor.a = mainCamera.backgroundColor.a;
		}
		mainCamera.backgroundColor = newColor;
	}

	public IEnumerator TransitionToColor(Color newColor, float numSecs, AnimationCurve animCurve = null) {
		SetColor(mainCamera.backgroundColor);
		ieColor = CoTransitionToColor(newColor, numSecs, animCurve);
		yield return StartCoroutine(ieColor);
	}

	// A point of the UI camera's world seen in this camera's world
	public Vector3 ConvertFromUIPoint(Vector3 uiPoint) {
		return mainCamera.ScreenToWorldPoint(UICamera.Manager.Camera.WorldToScreenPoint(uiPoint));
	}

	private IEnumerator CoPanTo(Vector2 destPosition, float numSecs, AnimationCurve animCurve) {
		Vector2 startPosition = Position2D;
		float elapsedTime = 0f;
		isMoving = true;
		moveTime = numSecs;
		remainingTime = numSecs;
		while (elapsedTime < numSecs) {
			elapsedTime += DeltaTime;
			remainingTime = Mathf.Max(numSecs - elapsedTime, 0f);
			newPosition = Vector2.Lerp(startPosition, destPosition, Ease(animCurve, Mathf.Clamp01(elapsedTime / numSecs)));
			Position2D = newPosition;
			yield return null;
		}
		newPosition = destPosition;
		Position2D = destPosition;
		remainingTime = 0f;
		isMoving = false;
		iePan = null;
	}

	private IEnumerator CoZoomTo(float newSize, float numSecs, AnimationCurve animCurve) {
		float startSize = OrthographicSize;
		float elapsedTime = 0f;
		isZooming = true;
		while (elapsedTime < numSecs) {
			elapsedTime += DeltaTime;
			OrthographicSize = Mathf.Lerp(startSize, newSize, Ease(animCurve, Mathf.Clamp01(elapsedTime / numSecs)));
			yield return null;
		}
		OrthographicSize = newSize;
		isZooming = false;
		ieZoom = null;
	}

	private IEnumerator CoTransitionToColor(Color newColor, float numSecs, AnimationCurve animCurve) {
		Color startColor = mainCamera.backgroundColor;
		float elapsedTime = 0f;
		isTransitioningColor = true;
		while (elapsedTime < numSecs) {
			elapsedTime += DeltaTime;
			mainCamera.backgroundColor = Color.Lerp(startColor, newColor, Ease(animCurve, Mathf.Clamp01(elapsedTime / numSecs)));
			yield return null;
		}
		mainCamera.backgroundColor = newColor;
		isTransitioningColor = false;
		ieColor = null;
	}
}
