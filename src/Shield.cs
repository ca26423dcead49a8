using UnityEngine;
using System.Collections;

/// <summary>
/// The shield held over the boat against the rain: two halves, in UI units, that part as a drag
/// widens it and close back to neutral on release. Squeezed shut it collapses for good; held at
/// its widest, the touched side pushes the view along.
/// </summary>
public class Shield : Prop {

	[SerializeField] private Prop leftHalf;
	[SerializeField] private Prop rightHalf;
	[SerializeField] private RainStorm storm; // Its shield loop follows how well the boat is covered
	[SerializeField] private float maxSpread = 400f; // How far each half may move out from neutral
	[SerializeField] private float collapseSpread = 150f; // How far each half may move in before it collapses
	[SerializeField] private float moveSpeed = 300f; // Units a second when it expands or closes by itself
	[SerializeField] private AudioClip sfxCollapse;

	private MaskHalf leftMask, rightMask;
	private float leftNeutralX, rightNeutralX;
	private float spread; // How far each half is out from neutral; below zero they are in
	private int moveId; // Bumped to stop the running expand or close
	private bool isReturningToNeutral, isCollapsed;

	public Prop LeftHalf { get { return leftHalf; } }
	public Prop RightHalf { get { return rightHalf; } }
	// Outer edges along X, in UI units
	public new float LeftBound { get { return leftHalf.Bounds.min.x; } }
	public new float RightBound { get { return rightHalf.Bounds.max.x; } }
	public bool IsCollapsed { get { return isCollapsed; } }
	public bool IsReturningToNeutral { get { return isReturningToNeutral; } }
	// Closing in from wider than neutral
	public bool IsCollapsing { get { return isReturningToNeutral && spread > 0f; } }
	// Seconds a close from here to neutral takes at its own speed
	public float CloseTime { get { return Mathf.Abs(spread) / moveSpeed; } }

	protected override void Start() {
		base.Start();
		leftNeutralX = leftHalf.LocalX;
		rightNeutralX = rightHalf.LocalX;
	}

	protected override void Update() {
		base.Update();
		if (leftMask != null && !isCollapsed && spread >= maxSpread && BurlyEngine.Manager.InputManager.InputActive && BurlyMask.Manager.CapturedTouch) {
			BurlyCamera.Manager.Pan(Vector2.right * DragSign);
		}
	}

	// The mask halves whose drags move the shield
	public void Setup(MaskHalf leftMask, MaskHalf rightMask) {
		this.leftMask = leftMask;
		this.rightMask = rightMask;
	}

	// The dragged side follows the finger and the other mirrors it; stops any running expand or close
	public void MoveBy(float dragDistance) {
		if (isCollapsed) return;
		moveId++;
		isReturningToNeutral = false;
		SetSpread(spread + dragDistance * DragSign);
	}

	// Which way along X moves the touched half outward: left for the left half, right for the right
	private float DragSign {
		get {
			MaskHalf touched = BurlyMask.Manager.TouchedMask;
			return touched == leftMask ? -1f : touched == rightMask ? 1f : 0f;
		}
	}

	// Top of the half under x, in UI units
	public float GetTopBound(float x) {
		Prop half = x < (leftHalf.Bounds.max.x + rightHalf.Bounds.min.x) * 0.5f ? leftHalf : rightHalf;
		return half.Bounds.max.y;
	}

	public IEnumerator ExpandToMax() {
		yield return StartCoroutine(SpreadTo(maxSpread, (maxSpread - spread) / moveSpeed, false));
	}

	public void ReturnToNeutral() { StartCoroutine(ReturnToNeutral(CloseTime)); }

	public IEnumerator ReturnToNeutral(float returnTime) {
		yield return StartCoroutine(SpreadTo(0f, returnTime, true));
	}

	private IEnumerator SpreadTo(float destSpread, float numSecs, bool returning) {
		if (isCollapsed) yield break;
		int id = ++moveId;
		isReturningToNeutral = returning;
		float startSpread = spread;
		AnimationCurve easeOut = BurlyEngine.Manager.Curves.EaseOut;
		for (float elapsed = 0f; elapsed < numSecs; elapsed += DeltaTime) {
			SetSpread(Mathf.Lerp(startSpread, destSpread, easeOut.Evaluate(elapsed / numSecs)));
			yield return null;
			if (id != moveId) yield break;
		}
		SetSpread(destSpread);
		isReturningToNeutral = false;
	}

	private void SetSpread(float newSpread) {
		spread = Mathf.Clamp(newSpread, -collapseSpread, maxSpread);
		leftHalf.LocalX = leftNeutralX - spread;
		rightHalf.LocalX = rightNeutralX + spread;
		// All rain on the boat when collapsed, all shield from neutral out
		storm.LerpShieldLoopVolume(Mathf.Clamp01(1f + spread / collapseSpread));
		if (spread <= -collapseSpread && !isCollapsed) {
			isCollapsed = true;
			moveId++;
			isReturningToNeutral = false;
			PlayAudioClip(sfxCollapse);
		}
	}
}
