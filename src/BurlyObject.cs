using UnityEngine;
using SVGImporter;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of every scene object: reads and writes its transform, renderer colour, animation and
/// sound, and runs the timed moves, fades, colour changes, rotations and shakes the scenes call.
/// Starting one of these stops the running one of the same kind.
/// </summary>
public class BurlyObject : MonoBehaviour {

	[SerializeField] protected float defaultFadeTime = 1f; // Fade length when none is given
	[SerializeField] protected bool unscaledTime; // UI objects (the pause menu) keep time while the world is paused

	protected SVGRenderer svgRenderer;
	protected bool hasSVGRenderer;
	protected AudioSource audio;
	protected bool isMoving; // While set, Update holds the object at newPosition
	protected Vector2 newPosition; // World point the object is held at while it moves
	protected float moveTime;
	protected float remainingTime;
	protected float tempMoveSpeed = 1f;
	protected bool isFading;
	protected bool isVisible = true; // Cleared by Hide, set by Show
	private bool isEnabled = true; // Cleared by Disable, set by Enable; switching the object off otherwise keeps it
	protected bool reverseAnim; // Set by actors whose animation plays backwards

	private Renderer objectRenderer;
	private Animator animator;
	private Color ownColor = Color.white; // The colour kept by an object without a renderer
	private Transform originalParent;
	private IEnumerator onCancel;
	private string currAnim;
	private bool holdInWorld = true, isRotating, isShaking;
	private float defaultVolume, halfOriginalHeight, fadeDirection, rotationSpeed;
	private int moveId, fadeId, colorId, rotateId, shakeId; // Bumped to stop the running routine of that kind
	private Vector2 shakeOffset;

	#region Properties
	/// <summary>
	/// The object's transparency.
	/// </summary>
	public virtual float Alpha {
		get { return RendererColor.a; }
		set {
			Color color = RendererColor;
			color.a = value;
			RendererColor = color;
		}
	}
	/// <summary>
	/// The object's width.
	/// </summary>
	public virtual float Width { get { return Bounds.size.x; } }
	/// <summary>
	/// The object's height.
	/// </summary>
	public virtual float Height { get { return Bounds.size.y; } }
	/// <summary>
	/// The object's leftmost point.
	/// </summary>
	public virtual Vector3 LeftBound { get { return Bounds.min; } }
	/// <summary>
	/// The object's rightmost point.
	/// </summary>
	public virtual Vector3 RightBound { get { return Bounds.max; } }

	// World-space box of the renderer; an object without one is a point
	public Bounds Bounds { get { return objectRenderer != null ? objectRenderer.bounds : new Bounds(transform.position, Vector3.zero); } }
	public Vector3 Extents { get { return Bounds.extents; } }
	// Half the renderer's height when the object woke, before any scaling
	public float HalfOriginalHeight { get { return halfOriginalHeight; } }

	public Color RendererColor {
		get { return hasSVGRenderer ? svgRenderer.color : objectRenderer != null ? objectRenderer.material.color : ownColor; }
		set {
			if (hasSVGRenderer) svgRenderer.color = value;
			else if (objectRenderer != null) objectRenderer.material.color = value;
			else ownColor = value;
		}
	}
	public SVGAsset SVGFile {
		get { return hasSVGRenderer ? svgRenderer.vectorGraphics : null; }
		set { if (hasSVGRenderer) svgRenderer.vectorGraphics = value; }
	}
	public Sprite Sprite { get { return GetComponent<SpriteRenderer>().sprite; } set { GetComponent<SpriteRenderer>().sprite = value; } }

	public Transform Transform { get { return transform; } }
	public Transform Parent { get { return transform.parent; } }
	public int Layer { get { return gameObject.layer; } set { gameObject.layer = value; } }
	public Collider2D ObjectCollider { get { return GetComponent<Collider2D>(); } }
	public bool Enabled { get { return isEnabled; } }
	public bool IsVisible { get { return isVisible; } }
	public string Name { get { return gameObject.name; } }

	public Vector3 Position { get { return transform.position; } set { transform.position = value; } }
	public Vector2 Position2D {
		get { return transform.position; }
		set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
	}
	public float X { get { return transform.position.x; } set { Position = new Vector3(value, Y, Z); } }
	public float Y { get { return transform.position.y; } set { Position = new Vector3(X, value, Z); } }
	public float Z { get { return transform.position.z; } set { Position = new Vector3(X, Y, value); } }
	public Vector3 LocalPosition { get { return transform.localPosition; } set { transform.localPosition = value; } }
	public Vector2 LocalPosition2D {
		get { return transform.localPosition; }
		set { transform.localPosition = new Vector3(value.x, value.y, LocalZ); }
	}
	public float LocalX { get { return transform.localPosition.x; } set { LocalPosition = new Vector3(value, LocalY, LocalZ); } }
	public float LocalY { get { return transform.localPosition.y; } set { LocalPosition = new Vector3(LocalX, value, LocalZ); } }
	public float LocalZ { get { return transform.localPosition.z; } set { LocalPosition = new Vector3(LocalX, LocalY, value); } }

	public Vector3 LossyScale { get { return transform.lossyScale; } }
	public Vector3 LocalScale { get { return transform.localScale; } set { transform.localScale = value; } }
	public Vector2 LocalScale2D {
		get { return transform.localScale; }
		set { transform.localScale = new Vector3(value.x, value.y, transform.localScale.z); }
	}
	public float LocalUniformScale2D { get { return LocalXScale; } set { LocalScale2D = new Vector2(value, value); } }
	public float LocalXScale { get { return transform.localScale.x; } set { LocalScale2D = new Vector2(value, LocalYScale); } }
	public float LocalYScale { get { return transform.localScale.y; } set { LocalScale2D = new Vector2(LocalXScale, value); } }

	// Euler angles in world space; the world 2D angle is about z from 0 to 360, the local one from -180 to 180
	public Vector3 Rotation { get { return transform.eulerAngles; } set { transform.eulerAngles = value; } }
	public float Rotation2D {
		get { return transform.eulerAngles.z; }
		set { Rotation = new Vector3(Rotation.x, Rotation.y, value); }
	}
	public float LocalRotation2D {
		get { return SignedAngle(transform.localEulerAngles.z); }
		set {
			Vector3 angles = transform.localEulerAngles;
			transform.localEulerAngles = new Vector3(angles.x, angles.y, value);
		}
	}
	public bool IsRotating { get { return isRotating; } }
	// Degrees per second of the running Rotate
	public float RotationSpeed { get { return rotationSpeed; } set { rotationSpeed = value; } }

	public bool IsMoving { get { return isMoving; } }
	public float MoveTime { get { return moveTime; } }
	public float RemainingTime { get { return remainingTime; } }
	// Height the running walk is held at; a scene may steer it while the object moves
	public float NewPositionY { get { return newPosition.y; } set { newPosition.y = value; } }
	public bool IsFading { get { return isFading; } }
	public bool IsFadingIn { get { return isFading && fadeDirection > 0f; } }
	public bool IsFadingOut { get { return isFading && fadeDirection < 0f; } }
	public bool IsShaking { get { return isShaking; } }

	public bool IsAnimating { get { return Anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f; } }
	public string CurrAnim { get { return currAnim; } }
	// Seconds of the last animation played by name
	public float AnimLength {
		get {
			foreach (AnimationClip clip in Anim.runtimeAnimatorController.animationClips) {
				if (clip.name == currAnim) return clip.length;
			}
			return 0f;
		}
	}

	public AudioSource AudioSource { get { return audio; } }
	public AudioClip CurrAudioClip { get { return audio.clip; } }
	public bool IsPlayingAudio { get { return audio.isPlaying; } }
	public float Volume { get { return audio.volume; } set { audio.volume = value; } }
	// The volume the object's AudioSource woke with
	public float DefaultVolume { get { return defaultVolume; } }

	// This frame's time on the object's clock
	protected float DeltaTime { get { return unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime; } }

	// The Animator playing the object's animations, added the first time one is played if missing
	private Animator Anim {
		get {
			if (animator == null) animator = GetComponent<Animator>();
			if (animator == null) animator = gameObject.AddComponent<Animator>();
			return animator;
		}
	}
	#endregion

	#region Unity
	protected virtual void Awake() {
		objectRenderer = GetComponent<Renderer>();
		svgRenderer = objectRenderer as SVGRenderer;
		hasSVGRenderer = svgRenderer != null;
		audio = GetComponent<AudioSource>();
		if (audio == null) audio = gameObject.AddComponent<AudioSource>();
		defaultVolume = audio.volume;
		originalParent = transform.parent;
		halfOriginalHeight = Bounds.extents.y;
		newPosition = Position2D;
	}

	protected virtual void Start() { }

	protected virtual void Update() {
		if (isMoving && holdInWorld) Position2D = newPosition;
	}

	protected virtual void OnDestroy() { }
	#endregion

	#region Visibility
	public void Enable() { isEnabled = true; gameObject.SetActive(true); }
	public void Disable() { isEnabled = false; gameObject.SetActive(false); }

	// Hiding takes every renderer under the object, so what is parented to it hides with it
	public void Hide() { SetVisible(false); }
	public void Show() { SetVisible(true); }
	// Hides as a coroutine, e.g. to finish a walk with
	public IEnumerator CoHide() {
		Hide();
		yield break;
	}

	private void SetVisible(bool visible) {
		isVisible = visible;
		foreach (Renderer child in GetComponentsInChildren<Renderer>(true)) child.enabled = visible;
	}

	public void EnableCollider() { SetColliderEnabled(true); }
	public void DisableCollider() { SetColliderEnabled(false); }

	private void SetColliderEnabled(bool enabled) {
		Collider2D objectCollider = ObjectCollider;
		if (objectCollider != null) objectCollider.enabled = enabled;
	}

	// Whether a world point lies within the object's box, ignoring depth
	public bool ContainsPoint(Vector3 point) {
		Bounds bounds = Bounds;
		return point.x >= bounds.min.x && point.x <= bounds.max.x && point.y >= bounds.min.y && point.y <= bounds.max.y;
	}

	public void SetParent(Transform newParent, bool worldPositionStays = true) { transform.SetParent(newParent, worldPositionStays); }
	public void SetParent(BurlyObject newParent, bool worldPositionStays = true) { SetParent(newParent.transform, worldPositionStays); }
	// Back to the parent the object woke under
	public void ResetParent(bool worldPositionStays = true) { SetParent(originalParent, worldPositionStays); }
	#endregion

	#region Colour and fading
	public virtual void SetColor(Color newColor, bool preserveAlpha = false) {
		if (preserveAlpha) newColor.a = Alpha;
		RendererColor = newColor;
	}

	public IEnumerator TransitionToColor(Color newColor, float transitionTime, AnimationCurve animCurve = null) {
		int id = ++colorId;
		Color startColor = RendererColor;
		float elapsedTime = 0f;
		while (id == colorId) {
			float pctComplete = PctComplete(elapsedTime, transitionTime);
			SetColor(Color.Lerp(startColor, newColor, Ease(animCurve, pctComplete)));
			if (pctComplete >= 1f) break;
			yield return null;
			elapsedTime += DeltaTime;
		}
	}

	public void StopColorTransition() { colorId++; }

	public virtual IEnumerator FadeIn() { yield return StartCoroutine(FadeIn(defaultFadeTime)); }
	public virtual IEnumerator FadeIn(float fadeTime) { yield return StartCoroutine(FadeIn(fadeTime, null)); }
	public virtual IEnumerator FadeIn(float fadeTime, AnimationCurve animCurve) { yield return StartCoroutine(FadeTo(1f, fadeTime, animCurve)); }
	// Fades in only as far as destAlpha
	public IEnumerator FadeIn(float destAlpha, float fadeTime) { yield return StartCoroutine(FadeTo(destAlpha, fadeTime)); }

	public virtual IEnumerator FadeOut() { yield return StartCoroutine(FadeOut(defaultFadeTime)); }
	public virtual IEnumerator FadeOut(float fadeTime) { yield return StartCoroutine(FadeTo(0f, fadeTime)); }
	public IEnumerator FadeOut(float fadeTime, AnimationCurve animCurve) { yield return StartCoroutine(FadeTo(0f, fadeTime, animCurve)); }

	public IEnumerator FadeTo(float destAlpha, float fadeTime, AnimationCurve animCurve = null) {
		int id = ++fadeId;
		float startAlpha = Alpha;
		fadeDirection = destAlpha - startAlpha;
		isFading = true;
		float elapsedTime = 0f;
		while (id == fadeId) {
			float pctComplete = PctComplete(elapsedTime, fadeTime);
			Alpha = startAlpha + (destAlpha - startAlpha) * Ease(animCurve, pctComplete);
			if (pctComplete >= 1f) break;
			yield return null;
			elapsedTime += DeltaTime;
		}
		if (id == fadeId) isFading = false;
	}

	public void StopFading() {
		fadeId++;
		isFading = false;
	}
	#endregion

	#region Moving
	public IEnumerator MoveTo(Vector2 destPosition, float numSecs, AnimationCurve animCurve = null, bool restOnArrival = true) {
		yield return StartCoroutine(MoveTo(Position2D, destPosition, numSecs, 0f, null, null, animCurve, restOnArrival));
	}
	public IEnumerator MoveTo(Vector2 destPosition, float numSecs, bool restOnArrival) {
		yield return StartCoroutine(MoveTo(destPosition, numSecs, null, restOnArrival));
	}
	public IEnumerator MoveTo(Vector2 destPosition, float numSecs, IEnumerator OnComplete, AnimationCurve animCurve = null) {
		yield return StartCoroutine(MoveTo(Position2D, destPosition, numSecs, 0f, OnComplete, null, animCurve));
	}

	/// <summary>
	/// Moves in world space from startPosition to destPosition over numSecs, starting elapsedTime
	/// in. On arrival it rests (an actor stops walking) unless told not to and starts OnComplete;
	/// CancelMove starts OnCancel instead.
	/// </summary>
	public IEnumerator MoveTo(Vector2 startPosition, Vector2 destPosition, float numSecs, float elapsedTime, IEnumerator OnComplete, IEnumerator OnCancel, AnimationCurve animCurve, bool restOnArrival = true) {
		yield return StartCoroutine(Move(startPosition, destPosition, null, false, true, numSecs, elapsedTime, OnComplete, OnCancel, animCurve, restOnArrival));
	}

	public IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, AnimationCurve animCurve = null, bool restOnArrival = true, bool inWorld = true) {
		yield return StartCoroutine(MoveToLocal(LocalPosition2D, destPosition, numSecs, 0f, animCurve, inWorld, restOnArrival));
	}
	public IEnumerator MoveToLocal(Vector2 destPosition, float numSecs, bool restOnArrival) {
		yield return StartCoroutine(MoveToLocal(destPosition, numSecs, null, restOnArrival));
	}

	/// <summary>
	/// Moves in the parent's space. inWorld false lets a moving parent carry the object along,
	/// instead of Update holding it at a world point between steps.
	/// </summary>
	public IEnumerator MoveToLocal(Vector2 startPosition, Vector2 destPosition, float numSecs, float elapsedTime, AnimationCurve animCurve = null, bool inWorld = true, bool restOnArrival = true) {
		yield return StartCoroutine(Move(startPosition, destPosition, null, true, inWorld, numSecs, elapsedTime, null, null, animCurve, restOnArrival));
	}

	// Walks the points in order at one speed, so each leg takes its share of numSecs by length
	public IEnumerator MoveOnPath(Vector2[] pathPoints, float numSecs) {
		List<Vector2> points = new List<Vector2> { Position2D };
		points.AddRange(pathPoints);
		yield return StartCoroutine(Move(Position2D, Position2D, points, false, true, numSecs, 0f, null, null, null, false));
	}

	public IEnumerator WaitForMoveToFinish() {
		while (isMoving) yield return null;
	}

	public virtual bool AtPosition(Vector2 position) { return Vector2.Distance(Position2D, position) < 0.1f; }
	public bool AtXPosition(float x) { return Mathf.Abs(X - x) < 0.1f; }

	// Ends a move: clears the moving state, rests if asked and starts OnComplete without waiting
	protected void MoveComplete(IEnumerator OnComplete, bool rest = true) {
		isMoving = false;
		remainingTime = 0f;
		if (rest) Rest();
		if (OnComplete != null) StartCoroutine(OnComplete);
	}

	public virtual void Rest() {
		if (isMoving) CancelMove();
	}

	public virtual void CancelMove() {
		moveId++;
		isMoving = false;
		holdInWorld = true;
		remainingTime = 0f;
		IEnumerator cancelled = onCancel;
		onCancel = null;
		if (cancelled != null) StartCoroutine(cancelled);
	}

	// One move at a time: a new one replaces the running one, whose OnCancel is dropped. It goes
	// straight from startPosition to destPosition, or along pathPoints when given
	private IEnumerator Move(Vector2 startPosition, Vector2 destPosition, List<Vector2> pathPoints, bool local, bool inWorld, float numSecs, float elapsedTime, IEnumerator OnComplete, IEnumerator OnCancel, AnimationCurve animCurve, bool restOnArrival) {
		int id = ++moveId;
		onCancel = OnCancel;
		holdInWorld = inWorld;
		moveTime = numSecs;
		isMoving = true;
		while (id == moveId) {
			float pctComplete = PctComplete(elapsedTime, numSecs);
			remainingTime = numSecs * (1f - pctComplete);
			Vector2 point = pathPoints != null ? PointOnPath(pathPoints, pctComplete) : startPosition + (destPosition - startPosition) * Ease(animCurve, pctComplete);
			if (local) LocalPosition2D = point;
			else Position2D = point;
			newPosition = Position2D;
			if (pctComplete >= 1f) break;
			yield return null;
			elapsedTime += DeltaTime;
		}
		if (id == moveId) {
			onCancel = null;
			holdInWorld = true;
			MoveComplete(OnComplete, restOnArrival);
		}
	}

	private static Vector2 PointOnPath(List<Vector2> points, float pct) {
		float length = 0f;
		for (int i = 1; i < points.Count; i++) length += Vector2.Distance(points[i - 1], points[i]);
		float distance = pct * length;
		for (int i = 1; i < points.Count; i++) {
			float leg = Vector2.Distance(points[i - 1], points[i]);
			if (distance <= leg && leg > 0f) return points[i - 1] + (points[i] - points[i - 1]) * (distance / leg);
			distance -= leg;
		}
		return points[points.Count - 1];
	}
	#endregion

	#region Scaling, rotating and shaking
	public IEnumerator ScaleTo(Vector3 destScale, float numSecs, AnimationCurve animCurve = null) {
		yield return StartCoroutine(ScaleTo(LocalScale, destScale, numSecs, 0f, animCurve));
	}
	public IEnumerator ScaleTo(Vector3 startScale, Vector3 destScale, float numSecs, float elapsedTime, AnimationCurve animCurve = null) {
		while (true) {
			float pctComplete = PctComplete(elapsedTime, numSecs);
			LocalScale = startScale + (destScale - startScale) * Ease(animCurve, pctComplete);
			if (pctComplete >= 1f) break;
			yield return null;
			elapsedTime += DeltaTime;
		}
	}

	// Mirrors the object left to right
	public virtual void Flip() { LocalXScale = -LocalXScale; }

	// Turns the long way when asked, e.g. from 0 to 360 is a full turn
	public IEnumerator RotateTo(float destRotation, float numSecs) {
		yield return StartCoroutine(RotateBy(destRotation - LocalRotation2D, numSecs));
	}

	public IEnumerator RotateBy(float rotationAmount, float numSecs, AnimationCurve animCurve = null) {
		int id = ++rotateId;
		float startRotation = LocalRotation2D;
		isRotating = true;
		float elapsedTime = 0f;
		while (id == rotateId) {
			float pctComplete = PctComplete(elapsedTime, numSecs);
			LocalRotation2D = startRotation + rotationAmount * Ease(animCurve, pctComplete);
			if (pctComplete >= 1f) break;
			yield return null;
			elapsedTime += DeltaTime;
		}
		if (id == rotateId) isRotating = false;
	}

	// Spins until StopRotating at rotationSpeed degrees a second; right is clockwise
	public IEnumerator Rotate(Vector2 direction, float rotationSpeed) {
		int id = ++rotateId;
		this.rotationSpeed = rotationSpeed;
		isRotating = true;
		while (id == rotateId) {
			LocalRotation2D -= direction.x * this.rotationSpeed * DeltaTime;
			yield return null;
		}
	}

	public void RotateAmount(float rotationAmount) { transform.Rotate(0f, 0f, rotationAmount); }

	public void StopRotating() {
		rotateId++;
		isRotating = false;
	}

	// Jitters around where the object is, heading at shakeSpeed toward random offsets of up to
	// shakeAmount, until StopShaking
	public IEnumerator Shake(float shakeAmount, float shakeSpeed, bool horizontalOnly = false) {
		int id = ++shakeId;
		isShaking = true;
		Vector2 target = shakeOffset;
		while (id == shakeId) {
			if (shakeOffset == target) {
				target = new Vector2(Random.Range(-shakeAmount, shakeAmount), horizontalOnly ? 0f : Random.Range(-shakeAmount, shakeAmount));
			}
			Vector2 offset = Vector2.MoveTowards(shakeOffset, target, shakeSpeed * DeltaTime);
			Position2D += offset - shakeOffset;
			shakeOffset = offset;
			yield return null;
		}
	}

	// Stops at once and takes back the shake's offset
	public void StopShaking() {
		shakeId++;
		isShaking = false;
		Position2D -= shakeOffset;
		shakeOffset = Vector2.zero;
	}
	#endregion

	#region Animation
	// Plays a state of the object's Animator, with the object's own sound if asked
	public void PlayAnimation(string animName, bool playAudio = true) {
		currAnim = animName;
		Anim.Play(animName);
		if (playAudio) PlayAudio();
	}

	// Replays the last state played, or from the start of the default one when none was
	public void PlayAnimation(bool playAudio = true) {
		if (currAnim == null) Anim.Rebind();
		else Anim.Play(currAnim);
		if (playAudio) PlayAudio();
	}

	public IEnumerator CoPlayAnimation(string animName, bool playAudio = true) {
		PlayAnimation(animName, playAudio);
		yield return StartCoroutine(WaitForAnimationToFinish());
	}

	public IEnumerator CoPlayAnimation(bool playAudio = true) {
		PlayAnimation(playAudio);
		yield return StartCoroutine(WaitForAnimationToFinish());
	}

	public IEnumerator WaitForAnimationToFinish() {
		while (IsAnimating) yield return null;
	}

	// Shows the current frame now rather than at the next update
	public void SampleAnim() { Anim.Update(0f); }
	#endregion

	#region Sound
	public void PlayAudio() { audio.Play(); }

	public void PlayAudioClip(AudioClip clip, bool loop = false) {
		audio.clip = clip;
		audio.loop = loop;
		audio.Play();
	}

	public void PlayRandomSound(AudioClip[] clips) {
		if (clips.Length > 0) PlayAudioClip(clips[Random.Range(0, clips.Length)]);
	}

	public void StopSound() { audio.Stop(); }
	public void ResetVolume() { audio.volume = defaultVolume; }

	public IEnumerator WaitForSoundToFinish() {
		while (audio.isPlaying) yield return null;
	}

	public IEnumerator FadeInSound() { yield return StartCoroutine(FadeInSound(defaultFadeTime)); }
	public IEnumerator FadeInSound(float fadeTime) { yield return StartCoroutine(FadeInSound(audio, fadeTime)); }
	public IEnumerator FadeInSound(AudioClip clip) { yield return StartCoroutine(FadeInSound(clip, defaultFadeTime)); }

	// Switches the object's own source to clip and fades it in from silence
	public IEnumerator FadeInSound(AudioClip clip, float fadeTime, bool loop = false) {
		audio.Stop();
		audio.clip = clip;
		audio.loop = loop;
		yield return StartCoroutine(FadeInSound(audio, fadeTime));
	}

	// Starts the source silent if it is not playing and brings it up to its full volume, which
	// for the object's own source is the volume it woke with
	public IEnumerator FadeInSound(AudioSource source, float fadeTime) {
		float destVolume = source == audio ? defaultVolume : 1f;
		if (!source.isPlaying) {
			source.volume = 0f;
			source.Play();
		}
		yield return StartCoroutine(FadeSoundTo(source, destVolume, fadeTime));
	}

	public IEnumerator FadeOutSound(float fadeTime, bool stop = true) { yield return StartCoroutine(FadeOutSound(audio, fadeTime, stop)); }

	// Without stop the source keeps playing silently, so raising its volume brings it back
	public IEnumerator FadeOutSound(AudioSource source, float fadeTime, bool stop = true) {
		yield return StartCoroutine(FadeSoundTo(source, 0f, fadeTime));
		if (stop) source.Stop();
	}

	// Moves the source's volume from where it is to destVolume over fadeTime
	private IEnumerator FadeSoundTo(AudioSource source, float destVolume, float fadeTime) {
		float startVolume = source.volume;
		float elapsedTime = 0f;
		while (true) {
			float pctComplete = PctComplete(elapsedTime, fadeTime);
			source.volume = Mathf.Lerp(startVolume, destVolume, pctComplete);
			if (pctComplete >= 1f) break;
			yield return null;
			elapsedTime += DeltaTime;
		}
	}
	#endregion

	#region Helpers
	// The fraction of numSecs that elapsedTime has reached, from 0 to 1; at once 1 when numSecs is none
	private static float PctComplete(float elapsedTime, float numSecs) { return numSecs > 0f ? Mathf.Clamp01(elapsedTime / numSecs) : 1f; }

	protected static float Ease(AnimationCurve animCurve, float pct) { return animCurve != null ? animCurve.Evaluate(pct) : pct; }

	private static float SignedAngle(float angle) { return angle > 180f ? angle - 360f : angle; }
	#endregion
}

/// <summary>
/// An object that keeps the directions it listens in; a prop listens downward, for gravity.
/// </summary>
public class Informant : BurlyObject {
	protected List<Vector3> directionsToListenTo = new List<Vector3>(); // Directions it listens in, e.g. down for gravity
}

/// <summary>
/// The reacting half of a prop, beside its Informant; every prop carries one.
/// </summary>
public class ObjectReactor : MonoBehaviour { }
