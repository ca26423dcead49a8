/*
 * A looping wave prop: Awake captures the starting pose, and Setup stores travel, optional
 * scale-up, curve, target alpha and timings relative to it. StartInPosition staggers waves by
 * index so that wave k begins k/numWaves of the way through its cycle. LifeCycle then loops
 * forever: reset, fade in, move and scale, then fade out over the move's remaining time. Setup
 * must run before StartInPosition.
 */
using UnityEngine;
using System.Collections;

public class Wave : Prop
{
	
	private bool fadeWave = true;

	/// <summary>True if this wave will fade during movement. False if it will use its destAlpha.</summary>
	public bool FadeWave
	{
		get { return fadeWave; }
		set	{
			fadeWave = value;
			// isFading comes from the base prop and is kept in step with this flag.
			isFading = value;
		}
	}
	private AnimationCurve movementCurve;

	private bool scaleWave = false;
	private Color waveColor;
	public Color WaveColor { get { return waveColor; } }
	private float fadeToAlpha;
	private float fadeInTime;
	private float fadeOutTime;
	private float waveMoveTime;
	private int numWaves;

	private Vector2 finalPosition;
	private Vector2 initialPosition;
	public Vector2 InitialPosition { get { return initialPosition; } }

	private Vector3 finalScale;
	private Vector3 initialScale;


	protected override void Awake()
	{
		base.Awake();

		waveColor = RendererColor;
		initialPosition = LocalPosition2D;
		initialScale = LocalScale;
	}

	public void Setup(Vector2 travelDistance, bool scaleUp, Vector2 scaleFactor, AnimationCurve animCurve, float destAlpha, float fadeInLength, float fadeOutLength, float newMoveTime)
	{
		finalPosition = initialPosition + travelDistance;

		if (scaleUp) {
			scaleWave = true;
			if (Mathf.Approximately(initialScale.y, 0)) {		// the first sand wave has y=0 for some reason
				// Here scaleFactor.y is used as the final y scale itself rather than as a
				// multiplier.
				finalScale = new Vector3(initialScale.x * scaleFactor.x, scaleFactor.y, initialScale.z);
			} else {
				finalScale = new Vector3(initialScale.x * scaleFactor.x, initialScale.y * scaleFactor.y, initialScale.z);
			}
		}

		movementCurve = animCurve;

		waveColor.a = destAlpha;
		fadeToAlpha = destAlpha;

		fadeInTime = fadeInLength;
		fadeOutTime = fadeOutLength;
		waveMoveTime = newMoveTime;
	}

	public void StartInPosition(int numWaves, int index)
	{
		if (index == 0) {
			StartCoroutine(LifeCycle());
		} else {
			if (fadeWave) {
				Alpha = fadeToAlpha;
			}
			// With waveMoveTime 6, numWaves 3 and index 2, the wave starts 4 s into its move. A
			// fading wave skips the fade-in, so its alpha is set at once.
			StartCoroutine(FinishLifeCycle(index * (waveMoveTime/numWaves)));
		}
	}

	public IEnumerator LifeCycle()
	{
		while (true) {
			LocalPosition2D = initialPosition;
			LocalScale = initialScale;

			if (fadeWave) {
				StartCoroutine(FadeIn(fadeToAlpha, fadeInTime));
			}

			if (scaleWave) {
				StartCoroutine(ScaleTo(finalScale, waveMoveTime));
			}

			StartCoroutine(MoveToLocal(finalPosition, waveMoveTime, movementCurve, inWorld: false));

			// remainingTime comes from the base prop's move; fading out over exactly that time
			// makes the fade end as the move does.
			while (remainingTime > fadeOutTime) {
				yield return null;
			}

			StartCoroutine(FadeOut(remainingTime));
		
			yield return StartCoroutine(WaitForMoveToFinish());
		}
	}

	private IEnumerator FinishLifeCycle(float currentLifecycleTime)
	{
		if (scaleWave) {
			StartCoroutine(ScaleTo(initialScale, finalScale, waveMoveTime, currentLifecycleTime));
		}
		StartCoroutine(MoveToLocal(initialPosition, finalPosition, waveMoveTime, currentLifecycleTime, movementCurve, inWorld: false));

		while (remainingTime > fadeOutTime) {
			yield return null;
		}

		StartCoroutine(FadeOut(remainingTime));

		yield return StartCoroutine(WaitForMoveToFinish());
		// After the partial first cycle, the wave joins the regular full loop.
		StartCoroutine(LifeCycle());
	}
}
