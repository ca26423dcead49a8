/*
 * Drives a character's walking, facing, idling and animator control on top of Prop. Walk starts a
 * free-running CoWalk loop that writes newPosition each frame. Every WalkTo overload funnels into
 * the five-argument WalkTo, which cancels the current move and runs CoWalkTo; that either steps
 * through path waypoints with MoveOnPath or calls MoveTo. After SetWalkPath, y is derived from x
 * along the waypoints by EvaluateAlongPath. Triggers tagged "Boundary" record which side is
 * blocked and call Rest, which stops movement, clears the walk bool and schedules Idle unless
 * neverIdle is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Actor : Prop {
	/// <summary>
	/// The values match the sign of a horizontal direction, so Walk can compare (int)facing
	/// directly with walkDirection.x.
	/// </summary>
	public enum Facing {
		Left = -1,
		Right = 1
	}

	protected Animator animator;

	/// <summary>
	/// Units per second. Awake multiplies it by the absolute lossy x scale, so 175 at scale 0.5
	/// becomes 87.5.
	/// </summary>
	[SerializeField] protected float moveSpeed = 175;
	[SerializeField] int secondsUntilIdle = 10;
	/// <summary>
	/// While true, Idle and StartIdle do nothing, so the "Idle" animator bool is never set from
	/// here.
	/// </summary>
	[SerializeField] bool neverIdle = true;
	[SerializeField] bool ignoreCollisions = false;
	[SerializeField] AudioClip[] sfxFootsteps;

	protected Facing facing = Facing.Right;
	protected bool isColliding = false;
	protected bool isIdle = false;
	protected bool movingToPoint = false;

	/// <summary>
	/// Held so CancelMove can stop a point move that is in progress. WalkTo clears it once the move
	/// ends.
	/// </summary>
	protected IEnumerator ieWalkTo;
	/// <summary>
	/// The CoWalk loop currently running. Walk stops it before starting another.
	/// </summary>
	IEnumerator ieWalk;

	bool isCollidingLeft = false;
	bool isCollidingRight = false;
	protected string walkAnimatorBool = "Walk";
	private string speedMultiplierFloat = "SpeedMultiplier";
	Vector2 moveDirection = Vector2.zero;
	Vector2 tempWalkPosition = Vector2.zero;

	bool walkOnPath = false;
	/// <summary>
	/// Clip name to clip, filled in Awake. It stays null when there is no Animator, and
	/// GetAnimationLength then fails.
	/// </summary>
	Dictionary<string, AnimationClip> animationClips;
	int numWalkPathPoints;
	Vector2[] walkPathPoints;
	/// <summary>
	/// Reused buffer for one path move's waypoints, created on the first SetWalkPath call.
	/// </summary>
	List<Vector2> tempWalkPath;

	#region Getters / Setters
	public Facing FacingDirection {
		get { return facing; }
		set { facing = value; }
	}
	
	public bool FacingLeft {
		get { return facing == Facing.Left; }
	}
	
	public bool FacingRight {
		get { return facing == Facing.Right; }
	}
	
	public bool IsColliding {
		get { return isColliding; }
	}
	
	public bool IsCollidingLeft {
		get { return isCollidingLeft; }
	}
	
	public bool IsCollidingRight {
		get { return isCollidingRight; }
	}
	
	public bool IsIdle {
		get  { return isIdle; }
	}

	public bool MovingToPoint {
		get { return movingToPoint; }
	}
	
	public bool WalkOnPath {
		get { return walkOnPath; }
		set { walkOnPath = value; }
	}
	
	public float MoveSpeed {
		get { return moveSpeed; }
		set { 
			moveSpeed = value;
			// The setter stores the value as given, without the lossy-scale factor that Awake
			// applied.
			tempMoveSpeed = value;
		}
	}

	public Vector2 MoveDirection {
		get { return moveDirection; }
	}

	#endregion

	#region Initialization
	protected override void Awake() {
		base.Awake();
		
		animator = GetComponent<Animator>();
		
		if (animator != null) {
			// Any Animator present needs a runtimeAnimatorController here, or this line throws.
			AnimationClip[] animClips = animator.runtimeAnimatorController.animationClips;
			
			animationClips = new Dictionary<string, AnimationClip>();
			
			for (int i = 0; i < animClips.Length; i++) {
				// The indexer overwrites, so when clips share a name the last one listed wins.
				animationClips[animClips[i].name] = animClips[i];
			}
		}

		moveSpeed = moveSpeed * Mathf.Abs(LossyScale.x);
	}
	
	protected override void Start () {
		base.Start();
		// Starts the idle countdown as soon as the actor begins.
		StartIdle();
	}
	#endregion

	#region Event Handling
	protected virtual void OnTriggerEnter2D(Collider2D triggerCollider) {
		if (ignoreCollisions) {
			return;
		}

		if (triggerCollider.gameObject.tag == "Boundary") {
			isColliding = true;
			
			// A boundary whose right edge lies left of the actor's X blocks the left side. Any
			// other boundary, including one overlapping the actor's centre, blocks the right.
			if (triggerCollider.bounds.max.x < X) {
				isCollidingLeft = true;
			} else {
				isCollidingRight = true;
			}
			
			Rest();
		}
	}

	protected virtual void OnTriggerStay2D(Collider2D triggerCollider) {
		if (ignoreCollisions) {
			return;
		}

		// While still moving into the blocked side, the actor keeps being stopped. Walking away
		// from it is allowed.
		if (isMoving && triggerCollider.gameObject.tag == "Boundary") {
			if ((isCollidingLeft && facing == Facing.Left) || (isCollidingRight && facing == Facing.Right)) {
				Rest();
			}
		}
	}

	protected virtual void OnTriggerExit2D(Collider2D triggerCollider) {
		if (ignoreCollisions) {
			return;
		}
		
		if (triggerCollider.gameObject.tag == "Boundary") {
			// Leaving any boundary clears both sides, even if another boundary still overlaps.
			isColliding = false;
			isCollidingLeft = false;
			isCollidingRight = false;
		}
	}
	#endregion

	#region Public Functions

	/// <summary>
	/// Returns the actor to a neutral state. StopAllCoroutines ends every coroutine on this
	/// component, including walks, point moves and animator ramps.
	/// </summary>
	public void Reset(bool resetAnimator = true) {
		isColliding = false;
		isCollidingLeft = false;
		isCollidingRight = false;
		isIdle = false;
		
		if (resetAnimator) {
			ResetAnimator();
		}
		
		StopColorTransition();
		StopFading();
		StopShaking();
		StopRotating();
		
		Rotation = Vector3.zero;
		RendererColor = Color.white;
		
		StopAllCoroutines();
		isMoving = false;
		movingToPoint = false;
		moveDirection = Vector2.zero;

		walkOnPath = false;
		walkPathPoints = null;
	}

	/// <summary>
	/// The "TurnSide" trigger is used only when layer 0 has a "Turn-Side" state and the actor is
	/// standing with none of the listed bools set. Otherwise the flip happens at once. On the
	/// trigger path facing does not change here; it changes only when TurnSideComplete runs.
	/// </summary>
	public override void Flip() {
		if (animator != null && animator.HasState(0, Animator.StringToHash("Turn-Side")) &&
			!isMoving && !movingToPoint && !GetAnimatorBool("Walk") && !GetAnimatorBool("InWater") &&
			!GetAnimatorBool("IsSeal") && !GetAnimatorBool("IsFacingAway") && !GetAnimatorBool("HasBarrel") &&
			!GetAnimatorBool("IsSleeping") && !GetAnimatorBool("HasPaddle_Boat") && !GetAnimatorBool("HasPaddle_Raft") &&
			!GetAnimatorBool("HasPaddle_Tree") && !GetAnimatorBool("HasTorch")) {
			SetAnimatorTrigger("TurnSide");
		} else {
			TurnSideComplete();
		}
	}
	
	/// <summary>
	/// Flips the visual and toggles facing together, so the sprite and the facing field stay in
	/// step.
	/// </summary>
	public void TurnSideComplete() {
		base.Flip();
		
		if (facing == Facing.Left) facing = Facing.Right;
		else facing = Facing.Left;
	}
	
	/// <summary>
	/// Does nothing when already facing newFacing, so repeated calls never flip back.
	/// </summary>
	public void FaceDirection(Facing newFacing, bool playTurnAnimIfPossible = true) {
		if (newFacing != facing) {
			if (playTurnAnimIfPossible) {
				Flip();
			} else {
				TurnSideComplete();
			}
		}
	}
	
	/// <summary>
	/// Coroutine form so callers can yield on it; it turns, then waits one frame.
	/// </summary>
	public IEnumerator FaceRight(bool playTurnAnimIfPossible = true) {
		FaceDirection(Facing.Right, playTurnAnimIfPossible);
		yield return null;
	}
	
	public IEnumerator FaceLeft(bool playTurnAnimIfPossible = true) {
		FaceDirection(Facing.Left, playTurnAnimIfPossible);
		yield return null;
	}
	
	public void UpdateSVGRenderer() {
		if (hasSVGRenderer) {
			svgRenderer.UpdateRenderer();
		}
	}
	
	/// <summary>
	/// On a path only destPosition.x is used, and y comes from the waypoints. An active move is
	/// stopped first.
	/// </summary>
	public void SetPosition(Vector2 destPosition, bool localPosition = false) {
		if (isMoving) {
			Rest();
		}
		
		if (walkOnPath) {
			if (localPosition) {
				LocalPosition2D = EvaluateAlongPath(destPosition.x);
			} else {
				Position2D = EvaluateAlongPath(destPosition.x);
			}
		} else {
			if (localPosition) {
				LocalPosition2D = destPosition;
			} else {
				Position2D = destPosition;
			}
		}
	}
	
	/// <summary>
	/// A multiplier of -1 plays clips backwards. CoWalkTo reads reverseAnim to invert its turn
	/// decision.
	/// </summary>
	public void ReverseAnimation() {
		reverseAnim = true;
		animator.SetFloat(speedMultiplierFloat, -1);
	}
	
	public void ForwardAnimation() {
		reverseAnim = false;
		animator.SetFloat(speedMultiplierFloat, 1);
	}
	
	public void DisableAnimator() {
		if (animator != null) {
			animator.enabled = false;
		}
	}
	
	public void EnableAnimator() {
		if (animator != null) {
			animator.enabled = true;
		}
	}
	
	public void ResetAnimator() {
		// Rebind returns the animator to its default state and parameters.
		animator.Rebind();
	}
	
	public void UpdateAnimator() {
		// Steps one frame's time at vSyncCount frames per 60 Hz, e.g. 1/30 s when vSyncCount is 2;
		// with vertical sync off (0) it steps one 60 Hz frame.
		animator.Update(1.0f / (60.0f / Mathf.Max(1, QualitySettings.vSyncCount)));
	}
	
	public void SetAnimatorSpeedMultiplier(float newMultiplier) {
		animator.SetFloat(speedMultiplierFloat, newMultiplier);
	}
	
	public IEnumerator RampAnimatorFloat(string floatName, float destValue, float numSecs) {
		yield return StartCoroutine(RampAnimatorFloat(floatName, destValue, numSecs, null));
	}
	
	/// <summary>
	/// Starts from the parameter's current value and advances by DeltaTime each frame. Lerp clamps,
	/// so the last frame lands exactly on destValue. Example: ramping 0 to 1 over 2 s without a
	/// curve gives 0.25 after 0.5 s. With a curve, the loop ends only when the curve's output
	/// reaches 1.
	/// </summary>
	public IEnumerator RampAnimatorFloat(string floatName, float destValue, float numSecs, AnimationCurve animCurve) {
		float elapsedTime = 0;
		float pctComplete = 0;
		float startingValue = animator.GetFloat(floatName);
		
		while (pctComplete < 1) {
			elapsedTime += DeltaTime;
			
			if (animCurve == null) {
				pctComplete = elapsedTime / numSecs;
			} else {
				pctComplete = animCurve.Evaluate(elapsedTime / numSecs);
			}
			
			animator.SetFloat(floatName, Mathf.Lerp(startingValue, destValue, pctComplete));
			
			yield return null;
		}
	}
	
	public void SetAnimatorFloat(string floatName, float floatValue) {
		animator.SetFloat(floatName, floatValue);
	}
	
	/// <summary>
	/// Writes only when the value differs. updateImmediately therefore steps the animator only on a
	/// real change: one frame, then updateTime more when that is non-zero.
	/// </summary>
	public void SetAnimatorBool(string boolName, bool value, bool updateImmediately = false, float updateTime = 0) {
		int boolHash = Animator.StringToHash(boolName);
		
		if (animator.GetBool(boolHash) != value) {
			animator.SetBool(boolHash, value);
			
			if (updateImmediately) {
				UpdateAnimator();
				
				if (!Mathf.Approximately(updateTime, 0)) {
					animator.Update(updateTime);
				}
			}
		}
	}

	public bool GetAnimatorBool(string boolName) {
		return animator.GetBool(Animator.StringToHash(boolName));
	}
	
	public void SetAnimatorTrigger(string triggerName) {
		animator.SetTrigger(Animator.StringToHash(triggerName));
	}
	
	/// <summary>
	/// Throws KeyNotFoundException when no clip has that name.
	/// </summary>
	public float GetAnimationLength(string animName) {
		return animationClips[animName].length;
	}
	
	/// <summary>
	/// Compares short name hashes on layer 0 only.
	/// </summary>
	public bool IsAnimatorState(string stateName) {
		return (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == (Animator.StringToHash(stateName)));
	}
	
	private bool IsAnimatorState(int stateHash) {
		return (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == stateHash);
	}

	/// <summary>
	/// Polls once per frame and never finishes if layer 0 never enters the state.
	/// </summary>
	public IEnumerator WaitForAnimatorState(string stateName) {
		int stateHash = Animator.StringToHash(stateName);

		while (!IsAnimatorState(stateHash)) {
			yield return null;
		}
	}
	
	public IEnumerator WaitForAnimatorState(int stateHash) {
		while (!IsAnimatorState(stateHash)) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Waits while layer 0 stays in the state and ends on the first frame it leaves.
	/// </summary>
	public IEnumerator WaitForNextAnimatorState(string stateName) {
		int stateHash = Animator.StringToHash(stateName);
		while (IsAnimatorState(stateHash)) {
			yield return null;
		}
	}
	
	public IEnumerator WaitForNextAnimatorState(int stateHash) {
		while (IsAnimatorState(stateHash)) {
			yield return null;
		}
	}
	
	public IEnumerator WaitForAnimatorStateToFinish(string stateName) {
		yield return StartCoroutine(WaitForAnimatorStateToFinish(Animator.StringToHash(stateName)));
	}
	
	/// <summary>
	/// Ends when the state changes or its normalizedTime reaches 1; a looping state passes 1 at the
	/// end of its first cycle.
	/// </summary>
	public IEnumerator WaitForAnimatorStateToFinish(int stateHash) {
		while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == stateHash &&
		       animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Waits to enter the state first, so it works when called before the transition happens.
	/// </summary>
	public IEnumerator WaitForAnimationToFinish(string stateName) {
		int stateHash = Animator.StringToHash(stateName);
		
		if (!IsAnimatorState(stateHash)) {
			yield return StartCoroutine(WaitForAnimatorState(stateHash));
		}
		
		yield return StartCoroutine(WaitForAnimatorStateToFinish(stateHash));
	}

	/// <summary>
	/// When moving, CancelMove clears movingToPoint. When the walk bool was on, one footstep plays
	/// as the walk stops.
	/// </summary>
	public override void Rest() {
		if (isMoving) {
			CancelMove();
		} else {
			movingToPoint = false;
		}

		if (GetAnimatorBool(walkAnimatorBool)) {
			PlayFootstepSound();
			SetAnimatorBool(walkAnimatorBool, false);
		}
		
		StartIdle();
	}

	/// <summary>
	/// Acts only while isMoving. It stops the CoWalkTo coroutine. A CoWalk loop checks isMoving and
	/// movingToPoint every frame and exits when they stop holding.
	/// </summary>
	public override void CancelMove() {
		if (isMoving) {
			if (ieWalkTo != null) {
				StopCoroutine(ieWalkTo);
				ieWalkTo = null;
			}

			movingToPoint = false;
			moveDirection = Vector2.zero;
			
			base.CancelMove();
		}
	}
	
	/// <summary>
	/// Called by name through Invoke in StartIdle. It sets the animator bool only once the animator
	/// is initialized.
	/// </summary>
	public void Idle() {
		if (!neverIdle && !isIdle && !isMoving) {
			isIdle = true;
			
			if (animator != null && animator.isInitialized) {
				animator.SetBool("Idle", true);
			}
		}
	}
	
	private void StartIdle() {
		if (!neverIdle && !isIdle && !isMoving) {
			// Invoke uses the method name as a string, so renaming Idle silently breaks the
			// countdown.
			Invoke("Idle", secondsUntilIdle);
		}
	}

	/// <summary>
	/// Cancels a pending countdown and also leaves idle if it was already entered.
	/// </summary>
	public void CancelIdle() {
		CancelInvoke("Idle");
		
		if (isIdle) {
			animator.SetBool("Idle", false);
			isIdle = false;
		}
	}

	/// <summary>
	/// Keeps the array by reference. The lookups treat the first point as leftmost and the last as
	/// rightmost, so the points need ascending x. An empty array makes later lookups throw.
	/// </summary>
	public void SetWalkPath(Vector2[] newPathWaypoints) {
		walkPathPoints = newPathWaypoints;
		numWalkPathPoints = walkPathPoints.Length;
		
		if (tempWalkPath == null) {
			tempWalkPath = new List<Vector2>();
		}
		
		walkOnPath = true;
	}
	
	public void Walk(Vector2 walkDirection, bool flipIfNeeded = true) {
		Walk(walkDirection, Y, flipIfNeeded);
	}
	
	/// <summary>
	/// A turn is needed when facing differs from the x direction; for example, facing Right (1)
	/// with direction (-1, 0). While colliding, only exact Vector2.right or Vector2.left away from
	/// the blocked side starts a walk. The turn is immediate, with no turn animation.
	/// </summary>
	public void Walk(Vector2 walkDirection, float targetY, bool flipIfNeeded = true) {
		Rest();
		// A walk already running stops here, so only one loop drives newPosition.
		if (ieWalk != null) StopCoroutine(ieWalk);
		
		bool turningSides = false;
		
		if (flipIfNeeded && ((int) facing != walkDirection.x)) {
			turningSides = true;
		}
		
		if (!isColliding ||
			(isCollidingLeft && walkDirection == Vector2.right) ||
			(isCollidingRight && walkDirection == Vector2.left)) {
			
			if (turningSides) {
				TurnSideComplete();
			}
			
			ieWalk = CoWalk(walkDirection, targetY);
			StartCoroutine(ieWalk);
		}
	}
	
	/// <summary>
	/// Runs until isMoving clears or a WalkTo sets movingToPoint. Each frame x advances from the
	/// current X by speed × direction × DeltaTime, for example 175 × 1 × 0.02 = 3.5.
	/// </summary>
	IEnumerator CoWalk(Vector2 walkDirection, float targetY) {
		animator.SetBool(walkAnimatorBool, true);
		moveDirection = walkDirection;
		newPosition = Position2D;
		isMoving = true;
		
		bool movingY = false;
		Vector2 targetPoint = Vector2.zero;
		
		// Decided once at the start, so targetY is not re-checked once reached and then left.
		if (!Mathf.Approximately(newPosition.y, targetY)) {
			movingY = true;
		}
		
		while (isMoving && !movingToPoint) {
			
			// Determine next waypoint when moving along a path
			if (walkOnPath) {
				// Past either end of the path, the nearest end point is the target.
				if (X > walkPathPoints[numWalkPathPoints - 1].x) {
					targetPoint = walkPathPoints[numWalkPathPoints - 1];
				} else if (X < walkPathPoints[0].x) {
					targetPoint = walkPathPoints[0];
				} else {
					for (int i = 0; i < numWalkPathPoints; i++) {
						if (walkDirection == Vector2.right) {
							if (X < walkPathPoints[i].x) {
								targetPoint = walkPathPoints[i];
								break;
							}
						} else {
							// Walking left scans from the right end for the first point left of X.
							if (X > walkPathPoints[(numWalkPathPoints - 1) - i].x) {
								targetPoint = walkPathPoints[(numWalkPathPoints - 1) - i];
								break;
							}
						}
					}
				}

				// Duration is the time to reach the waypoint horizontally. For a waypoint 100
				// units away at speed 200, that is 0.5 s, and with DeltaTime 0.02 y closes 4% of
				// the gap this frame. When X is exactly at the waypoint the ratio is infinite and
				// Lerp clamps y to the waypoint's y.
				float duration = Mathf.Abs(targetPoint.x - X) / moveSpeed;
				newPosition.y = Mathf.Lerp(newPosition.y, targetPoint.y, DeltaTime / duration);
			} else if (movingY && !Mathf.Approximately(newPosition.y, targetY)) {
				// Off a path y moves toward targetY at the walking speed.
				newPosition.y = Mathf.MoveTowards(newPosition.y, targetY, moveSpeed * DeltaTime);
			}
			
			newPosition.x = X + (moveSpeed * moveDirection.x * DeltaTime);
			yield return null;
		}
	}

	/// <summary>
	/// Keeps the current Y. tempWalkPosition is a shared field, but Vector2 is a struct, so the
	/// call receives a copy.
	/// </summary>
	public IEnumerator WalkTo(float destX) {
		tempWalkPosition.x = destX;
		tempWalkPosition.y = Y;

		yield return StartCoroutine(WalkTo(tempWalkPosition, -1f, null, null, null));
	}
	
	public IEnumerator WalkTo(float destX, IEnumerator OnComplete) {
		tempWalkPosition.x = destX;
		tempWalkPosition.y = Y;

		yield return StartCoroutine(WalkTo(tempWalkPosition, -1f, OnComplete, null, null));
	}
	
	public IEnumerator WalkTo(float destX, AnimationCurve animCurve) {
		tempWalkPosition.x = destX;
		tempWalkPosition.y = Y;

		yield return StartCoroutine(WalkTo(tempWalkPosition, -1f, null, null, animCurve));
	}
	
	public IEnumerator WalkTo(float destX, float numSecs) {
		tempWalkPosition.x = destX;
		tempWalkPosition.y = Y;

		yield return StartCoroutine(WalkTo(tempWalkPosition, numSecs, null, null, null));
	}
	
	public IEnumerator WalkTo(float destX, float numSecs, IEnumerator OnComplete) {
		tempWalkPosition.x = destX;
		tempWalkPosition.y = Y;

		yield return StartCoroutine(WalkTo(tempWalkPosition, numSecs, OnComplete, null, null));
	}
	
	public IEnumerator WalkTo(float destX, float numSecs, AnimationCurve animCurve) {
		tempWalkPosition.x = destX;
		tempWalkPosition.y = Y;

		yield return StartCoroutine(WalkTo(tempWalkPosition, numSecs, null, null, animCurve));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition) {
		yield return StartCoroutine(WalkTo(destPosition, -1f, null, null, null));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition, AnimationCurve animCurve) {
		yield return StartCoroutine(WalkTo(destPosition, -1f, null, null, animCurve));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition, float numSecs) {
		yield return StartCoroutine(WalkTo(destPosition, numSecs, null, null, null));
	}

	public IEnumerator WalkTo(Vector2 destPosition, float numSecs, AnimationCurve animCurve) {
		yield return StartCoroutine(WalkTo(destPosition, numSecs, null, null, animCurve));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete) {
		yield return StartCoroutine(WalkTo(destPosition, numSecs, OnComplete, null, null));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, AnimationCurve animCurve) {
		yield return StartCoroutine(WalkTo(destPosition, numSecs, OnComplete, null, animCurve));
	}

	public IEnumerator WalkTo(Vector2 destPosition, IEnumerator OnComplete) {
		yield return StartCoroutine(WalkTo(destPosition, -1f, OnComplete, null, null));
	}
	
	public IEnumerator WalkTo(Vector2 destPosition, IEnumerator OnComplete, AnimationCurve animCurve) {
		yield return StartCoroutine(WalkTo(destPosition, -1f, OnComplete, null, animCurve));
	}

	public IEnumerator WalkTo(Vector2 destPosition, IEnumerator OnComplete, IEnumerator OnCancel) {
		yield return StartCoroutine(WalkTo(destPosition, -1f, OnComplete, OnCancel, null));
	}
	
	/// <summary>
	/// Every overload ends here. A numSecs of -1 means the time is computed from distance. ieWalkTo
	/// is stored so CancelMove can stop this move, then cleared when it ends.
	/// </summary>
	public IEnumerator WalkTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, IEnumerator OnCancel, AnimationCurve animCurve) {
		CancelMove();
		ieWalkTo = CoWalkTo(destPosition, numSecs, OnComplete, OnCancel, animCurve);
		yield return StartCoroutine(ieWalkTo);
		ieWalkTo = null;
	}
	
	/// <summary>
	/// Proceeds when not colliding or when the destination lies opposite the facing. It turns
	/// instantly when the direction changes in normal playback, or when it does not change while
	/// reversed. A blocked move still calls MoveComplete, with false.
	/// </summary>
	protected virtual IEnumerator CoWalkTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, IEnumerator NewOnCancel, AnimationCurve animCurve) {
		bool changeOfDirection = WillChangeDirections(destPosition);
		
		if (!isColliding || changeOfDirection) {
			CancelIdle();
			movingToPoint = true;
			
			if ((changeOfDirection && !reverseAnim) || (!changeOfDirection && reverseAnim)) {
				TurnSideComplete();
			}
			
			if (destPosition.x > X) moveDirection = Vector2.right;
			else moveDirection = Vector2.left;
			
			// Straight-line time to the destination as given, before any path projection. For
			// example, 350 units at speed 175 takes 2 s.
			if (Mathf.Approximately(numSecs, -1f)) {
				numSecs = ComputeMoveTime(destPosition);
			}
			
			animator.SetBool(walkAnimatorBool, true);
			
			// Destination position is on a walkable path
			if (walkOnPath) {
				tempWalkPath.Clear();
				Vector2 currentPosition = Position2D;
				
				// Replaces the destination's y with the path height at its x.
				destPosition = EvaluateAlongPath(destPosition.x);
				
				// Collects the waypoints strictly between the current and destination x, in travel
				// order, then appends the destination. With points at x 0, 100, 200 and 300,
				// moving right from 50 to 250 gives 100, 200, 250.
				if (moveDirection == Vector2.right) {
					for (int i = 0; i < numWalkPathPoints; i++) {
						if (walkPathPoints[i].x > currentPosition.x && walkPathPoints[i].x < destPosition.x) {
							tempWalkPath.Add(walkPathPoints[i]);
						}
					}
				} else if (moveDirection == Vector2.left) {
					for (int i = (numWalkPathPoints - 1); i >= 0; i--) {
						if (walkPathPoints[i].x < currentPosition.x && walkPathPoints[i].x > destPosition.x) {
							tempWalkPath.Add(walkPathPoints[i]);
						}
					}
				}
				
				tempWalkPath.Add(destPosition);
				
				// numSecs covers the whole path. OnComplete is handled here, while NewOnCancel and
				// animCurve are used only on the MoveTo branch.
				yield return StartCoroutine(MoveOnPath(tempWalkPath.ToArray(), numSecs));
				
				MoveComplete(OnComplete);
			} else {
				yield return StartCoroutine(MoveTo(Position, destPosition, numSecs, 0, OnComplete, NewOnCancel, animCurve));
			}
		} else {
			MoveComplete(OnComplete, false);
		}
	}

	public float ComputeMoveTime(Vector2 destPosition) {
		return (Vector2.Distance(Position, destPosition) / moveSpeed);
	}
	
	/// <summary>
	/// On a path, the comparison is against the path point at that x rather than the given y.
	/// </summary>
	public override bool AtPosition(Vector2 position) {
		if (walkOnPath) {
			return base.AtPosition(EvaluateAlongPath(position.x));
		} else {
			return base.AtPosition(position);
		}
	}

	/// <summary>
	/// Outside the path, x keeps the nearest end's y. Inside, y is interpolated on the segment
	/// containing x. Swapping point1 and point2 by X gives the same result. Example: points (0,0)
	/// and (100,20) at x 25 give pctDist 0.25, so y is 5.
	/// </summary>
	Vector2 EvaluateAlongPath(float xValue) {
		if (xValue < walkPathPoints[0].x) {
			return new Vector2(xValue, walkPathPoints[0].y);
		}
		if (xValue > walkPathPoints[walkPathPoints.Length - 1].x) {
			return new Vector2(xValue, walkPathPoints[walkPathPoints.Length - 1].y);
		}
		
		Vector2 point1 = Vector2.zero;
		Vector2 point2 = Vector2.zero;
		
		for (int i = 0; i < walkPathPoints.Length - 1; i++) {
			if (xValue >= walkPathPoints[i].x && xValue <= walkPathPoints[i + 1].x) {
				if (X > xValue) {
					point1 = walkPathPoints[i];
					point2 = walkPathPoints[i + 1];
				} else {
					point1 = walkPathPoints[i + 1];
					point2 = walkPathPoints[i];
				}
				break;
			}
		}
		
		float distToPoint2 = Mathf.Abs(point2.x - point1.x); 
		float distToDestination = Mathf.Abs(point2.x - xValue); 
		
		float pctDist = (distToPoint2 - distToDestination) / distToPoint2;
		
		return new Vector2(xValue, Mathf.Lerp(point1.y, point2.y, pctDist));
	}

	public void SetFootsteps(AudioClip[] newFootsteps) {
		sfxFootsteps = newFootsteps;
	}
	
	/// <summary>
	/// Plays one clip from sfxFootsteps through PlayRandomSound.
	/// </summary>
	public void PlayFootstepSound() {
		PlayRandomSound(sfxFootsteps);
	}

	/// <summary>
	/// True only when the destination is strictly on the side opposite the facing; an equal X
	/// returns false.
	/// </summary>
	protected bool WillChangeDirections(Vector2 destPosition) {
		if ((facing == Facing.Left && destPosition.x > X) || (facing == Facing.Right && destPosition.x < X)) {
			return true;
		}
		
		return false;
	}

	#endregion
}
