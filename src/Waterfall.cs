/*
 * Two mirrored waterfall halves slide apart, either dragged by MoveBy or animated by OpenFalls and
 * CloseFalls, while two looping audio channels crossfade with how open they are. Start records the
 * left half's closed position as minPosition and derives maxPosition 459 units to its left; the
 * right half is always placed at the negated position, mirrored about local x = 0. LateUpdate
 * lerps the closed sound down and the parted sound up as PctOpen rises, except while a fade
 * coroutine holds fadingWaterfallAudio. Start must run before PctOpen, MoveBy or any movement
 * method, since all of them read these positions.
 */
using System.Collections;
using static BurlyEngine;
using UnityEngine;


public class Waterfall : Prop
{
	// Serialized variables.
	[SerializeField] private Prop leftWaterfall;
	[SerializeField] private Prop rightWaterfall;
	[SerializeField] private Prop[] waterLines;

	[SerializeField] private AudioSource sfxWaterfallClosed;
	[SerializeField] private AudioSource sfxWaterfallParted;

	// Private variables.
	private BurlyCurves burlyCurves;
	private const float moveSpeed = 275f;
	private const float distanceFromOpenToClosed = 459f;

	private float waterfallVolume = 0f;
	private bool fadingWaterfallAudio = false;

	private Vector2 minPosition;
	private Vector2 maxPosition;

	private bool isOpen = false;
	public bool IsOpen { get { return isOpen; } }


	public override float Alpha
	{
		get { return leftWaterfall.Alpha; }
		set {
			leftWaterfall.Alpha = value;
			rightWaterfall.Alpha = value;
			for (int i = 0; i < waterLines.Length; i++) {
				waterLines[i].Alpha = value;
			}
		}
	}

	public float PctOpen
	{
		// Closed gives LocalX = maxPosition.x + 459, so 1 - 459/459 = 0; fully open gives LocalX =
		// maxPosition.x, so 1 - 0 = 1. No clamping happens here.
		get { return 1 - (leftWaterfall.LocalX - maxPosition.x)/distanceFromOpenToClosed; }
	}

	public float Volume
	{
		get { return sfxWaterfallClosed.volume; }
		set { 
			sfxWaterfallClosed.volume = value; 
			// waterfallVolume is the full level LateUpdate crossfades between, so this changes the
			// crossfade's ceiling too.
			waterfallVolume = value;
		}
	}


	private void Start()
	{
		burlyCurves = Manager.Curves;
		minPosition = leftWaterfall.LocalPosition2D;
		maxPosition = minPosition;
		maxPosition.x -= distanceFromOpenToClosed;

		SFXMan.Manager.RegisterChannel(sfxWaterfallClosed);
		SFXMan.Manager.RegisterChannel(sfxWaterfallParted);
	}

	private void LateUpdate()
	{
		if (!fadingWaterfallAudio && sfxWaterfallClosed.isPlaying) {
			// With waterfallVolume 0.8 and PctOpen 0.25, closed plays at 0.6 and parted at 0.2,
			// always summing to the full volume.
			sfxWaterfallClosed.volume = Mathf.Lerp(waterfallVolume, 0f, PctOpen);
			sfxWaterfallParted.volume = Mathf.Lerp(0f, waterfallVolume, PctOpen);
		}
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		SFXMan.Manager.RemoveChannel(sfxWaterfallClosed);
		SFXMan.Manager.RemoveChannel(sfxWaterfallParted);
	}


	public void PlayWaterfallSound()
	{
		SFXMan.Manager.RegisterChannel(sfxWaterfallClosed);
		SFXMan.Manager.RegisterChannel(sfxWaterfallParted);
		sfxWaterfallClosed.Play();
		sfxWaterfallParted.Play();
		// Parted starts silent, and the closed channel's current volume becomes the crossfade
		// ceiling.
		sfxWaterfallParted.volume = 0f;
		waterfallVolume = sfxWaterfallClosed.volume;
	}

	public IEnumerator FadeInSound(float fadeTime)
	{
		PlayWaterfallSound();
		fadingWaterfallAudio = true;
			// The inherited overload fades only the closed channel; the flag keeps LateUpdate from
			// overwriting its volume meanwhile.
			yield return StartCoroutine(FadeInSound(sfxWaterfallClosed, fadeTime));
		fadingWaterfallAudio = false;
	}

	public IEnumerator FadeSoundTo(float destVolume, float fadeTime)
	{
		fadingWaterfallAudio = true;
			float startingVolume = sfxWaterfallClosed.volume;
			float elapsedTime = 0f;
			float pctTransition = 0f;

			while (pctTransition < 1) {
				elapsedTime += DeltaTime;
				pctTransition = elapsedTime / fadeTime;

				// Only the closed channel fades here; Lerp clamps pctTransition, so the final
				// frame lands exactly on destVolume even if elapsed time overshoots.
				sfxWaterfallClosed.volume = Mathf.Lerp(startingVolume, destVolume, pctTransition);

				yield return null;
			}

			waterfallVolume = destVolume;
		fadingWaterfallAudio = false;
	}

	public IEnumerator FadeOutSound(float fadeTime)
	{
		// The flag is not cleared at the end, so LateUpdate leaves both volumes alone until
		// another fade method resets it.
		fadingWaterfallAudio = true;
			StartCoroutine(FadeOutSound(sfxWaterfallClosed, fadeTime, false));
			yield return StartCoroutine(FadeOutSound(sfxWaterfallParted, fadeTime, false));
	}

	public void Hide()
	{
		leftWaterfall.Hide();
		rightWaterfall.Hide();
	}

	public void Show()
	{
		leftWaterfall.Show();
		rightWaterfall.Show();
	}

	public void MoveBy(float dragAmount, bool touchOriginatedOnLeft = true)
	{
		dragAmount *= 0.4f;		// force feedback on dragging the waterfalls, makes dragging feel "heavier"

		// Cancelling any running open or close animation keeps MoveToLocal from fighting the drag.
		leftWaterfall.CancelMove();
		rightWaterfall.CancelMove();

		leftWaterfall.LocalX += dragAmount;
		rightWaterfall.LocalX -= dragAmount;

		// Opening moves the left half toward negative x; past maxPosition it snaps fully open,
		// past minPosition fully closed, and any position between counts as not open.
		if (leftWaterfall.LocalX < maxPosition.x) {
			SetToOpen();
		} else if (leftWaterfall.LocalX > minPosition.x) {
			SetToClosed();
		} else {
			isOpen = false;
		}

		// Swivel the cursor if it's between these points.
		if (!isOpen && !Mathf.Approximately(leftWaterfall.LocalX, minPosition.x)) {
			if (touchOriginatedOnLeft) {
				BurlyCursor.Rotate(dragAmount);
			} else {
				BurlyCursor.Rotate(-dragAmount);
			}
		}
	}

	public void SetToOpen()
	{
		leftWaterfall.LocalPosition2D = maxPosition;
		rightWaterfall.LocalPosition2D = -maxPosition;
		isOpen = true;
	}

	public void SetToClosed()
	{
		leftWaterfall.LocalPosition2D = minPosition;
		rightWaterfall.LocalPosition2D = -minPosition;
		isOpen = false;
	}

	/// <summary>Open the waterfalls.</summary>
	public IEnumerator OpenFalls()
	{
		// Time scales with remaining distance at 275 units per second: from fully closed, 459 /
		// 275 gives about 1.67 s. Both halves share that time, so they finish together.
		float openTime = Vector2.Distance(leftWaterfall.LocalPosition2D, maxPosition)/moveSpeed;
		StartCoroutine(leftWaterfall.MoveToLocal(maxPosition, openTime, burlyCurves.EaseOut, inWorld: false));
		yield return StartCoroutine(rightWaterfall.MoveToLocal(-maxPosition, openTime, burlyCurves.EaseOut, inWorld: false));

		isOpen = true;
	}

	/// <summary>Close the waterfalls.</summary>
	public IEnumerator CloseFalls()
	{
		yield return StartCoroutine(CloseFalls(Vector2.Distance(leftWaterfall.LocalPosition2D, minPosition)/moveSpeed));	
	}

	/// <summary>Close the waterfalls in closeTime seconds.</summary>
	public IEnumerator CloseFalls(float closeTime)
	{
		StartCoroutine(leftWaterfall.MoveToLocal(minPosition, closeTime, burlyCurves.EaseOut, inWorld: false));
		yield return StartCoroutine(rightWaterfall.MoveToLocal(-minPosition, closeTime, burlyCurves.EaseOut, inWorld: false));

		isOpen = false;
	}
}
