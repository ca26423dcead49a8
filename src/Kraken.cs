/*
 * Builds the Kraken from separate props (mouth, eyes, inner and outer tentacles, tied tentacles,
 * shading) and moves them together for each scripted beat. The grab and slap queries pass through
 * to the two inner Tentacle objects. Eye actions pass through to KrakenEyes. HighWaypoint has to
 * be set before SetToRisen or Rise, because both move the body to it. The wake-up AudioSource is
 * registered with SFXMan for the Kraken's lifetime, and its clip is shared between PlayAngrySound
 * and the right-tentacle raise.
 */
using UnityEngine;
using System.Collections;
using static BurlyEngine;


public class Kraken : Actor {
	[SerializeField]
	private Prop mouth;
	[SerializeField]
	private KrakenEyes eyes;
	[SerializeField]
	private Tentacle leftTentacle;
	[SerializeField]
	private Tentacle rightTentacle;
	[SerializeField]
	private Prop farLeftTentacle;
	[SerializeField]
	private Prop farRightTentacle;
	[SerializeField]
	private Prop tiedTentacles;
	[SerializeField]
	private Prop shading;
	[SerializeField]
	private GameObject introShading;
	[SerializeField]
	private GameObject shadingMask;
	[SerializeField]
	private AudioSource sfxWakeUp;
	[SerializeField]
	private AudioClip sfxTyingTentacles;
	[SerializeField]
	private AudioClip sfxKrakenSwimming;
	[SerializeField]
	private AudioClip sfxKrakenSad;
	[SerializeField]
	private AudioClip sfxKrakenAngry;
	[SerializeField]
	private AudioClip sfxKrakenGrabAll;
	[SerializeField]
	private AudioClip sfxKrakenDescend;

	/// <summary>
	/// Risen position used by SetToRisen and as the target of Rise.
	/// </summary>
	private Vector2 highWaypoint;
	/// <summary>
	/// Where the shading sits before any rise. SetToRisen puts it back here, since Rise moves it.
	/// </summary>
	private Vector3 shadingStartPosition;


	/// <summary>
	/// True if either inner tentacle reports a grab. The side-specific properties below read one
	/// tentacle each.
	/// </summary>
	public bool HasGrabbed {
		get {
			return leftTentacle.HasGrabbed || rightTentacle.HasGrabbed;
		}
	}
	public bool HasGrabbedLeft {
		get {
			return leftTentacle.HasGrabbed;
		}
	}
	public bool HasGrabbedRight {
		get {
			return rightTentacle.HasGrabbed;
		}
	}
	public bool IsBeingHeldLeft {
		get {
			return leftTentacle.IsBeingHeld;
		}
	}
	public bool IsBeingHeldRight {
		get {
			return rightTentacle.IsBeingHeld;
		}
	}
	public bool IsSlapping {
		get {
			return leftTentacle.IsSlapping || rightTentacle.IsSlapping;
		}
	}
	public bool IsSlappingLeft {
		get {
			return leftTentacle.IsSlapping;
		}
	}
	public bool IsSlappingRight {
		get {
			return rightTentacle.IsSlapping;
		}
	}
	public KrakenEyes Eyes {
		get {
			return eyes;
		}
	}
	public Tentacle LeftTentacle {
		get {
			return leftTentacle;
		}
    }
	public Tentacle RightTentacle {
		get {
			return rightTentacle;
		}
    }
	public Vector2 HighWaypoint {
		get {
			return highWaypoint;
		}
		set {
			highWaypoint = value;
		}
	}


	protected override void Awake() {
		base.Awake();
		// Recorded before anything moves the shading, so it is the true start position.
		shadingStartPosition = shading.Position;
		HideFace();
		tiedTentacles.Disable();
		shadingMask.SetActive(false);
	}
	protected override void Start() {
		base.Start();
		shading.Hide();
		SFXMan.Manager.RegisterChannel(sfxWakeUp);
	}
	protected override void OnDestroy() {
		base.OnDestroy();
		SFXMan.Manager.RemoveChannel(sfxWakeUp);
	}

	public void PlayAngrySound() {
		// Replaces the wake-up source's clip, so any later RaiseTentacle on the right also plays
		// the angry clip.
		sfxWakeUp.clip = sfxKrakenAngry;
		sfxWakeUp.Play();
	}
	public void PlayGrabAllSound() {
		PlayAudioClip(sfxKrakenGrabAll);
	}
	public void PlayDescendSound() {
		PlayAudioClip(sfxKrakenDescend);
	}
	public void PlaySadSound() {
		PlayAudioClip(sfxKrakenSad);
	}
	public void PlaySwimmingSound() {
		PlayAudioClip(sfxKrakenSwimming);
	}


	/// The kraken's position before it has an intro
	public void SetToRisen() {
		// Jumps straight to the risen pose with no motion: it hides the intro shading and the mask
		// and puts the shading back at its start.
		Position2D = highWaypoint;
		introShading.SetActive(false);
		shading.Show();
		shading.Position = shadingStartPosition;
		shadingMask.SetActive(false);

		ShowFace();
	}
	/// Rises from the bottom, revealing shading as it risks
	public IEnumerator Rise(float riseTime) {
		ShowFace();
		introShading.SetActive(false);
		shadingMask.SetActive(true);
		shading.Show();

		// Moves the shading's local Y down by the distance the body climbs. For example, from Y
		// -400 to a waypoint at 100 the body rises 500 and the shading's local Y falls 500. Both
		// moves use riseTime, so only the body's move is awaited.
		StartCoroutine(shading.MoveToLocal(new Vector2(shading.LocalX, shading.LocalY - (highWaypoint.y - Y)), riseTime, false));

		yield return StartCoroutine(MoveTo(highWaypoint, riseTime, false));
		// The mask is shown only while rising.
		shadingMask.SetActive(false);
	}

	/// Hides the Kraken's mouth and eyes
	public void HideFace() {
		mouth.Disable();
		eyes.Disable();
	}
	/// Shows the Kraken's mouth and eyes
	public void ShowFace() {
		mouth.Enable();
		eyes.Enable();
	}
	/// Open the Kraken's eyes
	public IEnumerator OpenEyes() {
		yield return StartCoroutine(eyes.Open());
	}
	/// Closes the Kraken's eyes
	public IEnumerator CloseEyes(bool fastClose = false) {
		yield return StartCoroutine(eyes.Close(fastClose));
	}
	/// Centers the Kraken's eyes
	public IEnumerator CenterEyes() {
		yield return StartCoroutine(eyes.CenterEyes());
	}
	/// Sets the Kraken's eyes to sad
	public IEnumerator SadEyes() {
		yield return StartCoroutine(eyes.Sad());
	}
	/// Sets the Kraken's eyes to angry
	public IEnumerator AngryEyes() {
		yield return StartCoroutine(eyes.Angry());
	}
	/// Tells the Kraken to look center
	public void LookCenter() {
		eyes.LookCenter();
	}
	/// Sets the eyes to the open state
	public void SetEyesOpen() {
		eyes.SetOpenState();
	}
	/// Moves the Kraken's elements to the right
	public IEnumerator TurnRight(float turnTime) {
		// Outer and tied tentacles shift 50 units and the face shifts 150, all over turnTime. Only
		// the eyes' move is awaited, since every move shares the same duration.
		StartCoroutine(farLeftTentacle.MoveTo(new Vector2(farLeftTentacle.X + 50, farLeftTentacle.Y), turnTime, false));
		StartCoroutine(tiedTentacles.MoveTo(new Vector2(tiedTentacles.X + 50, tiedTentacles.Y), turnTime, false));
		StartCoroutine(farRightTentacle.MoveTo(new Vector2(farRightTentacle.X + 50, farRightTentacle.Y), turnTime, false));
		StartCoroutine(mouth.MoveTo(new Vector2(mouth.X + 150, mouth.Y), turnTime, false));
		yield return StartCoroutine(eyes.MoveTo(new Vector2(eyes.X + 150, eyes.Y), turnTime, false));
	}
	/// Ties the Kraken's two inner-most tentacles together
	public void TieTentacles() {
		PlayAudioClip(sfxTyingTentacles);
		// Swaps the two inner tentacles for the single tied prop; HasGrabbed and the slap queries
		// still read the disabled inner tentacles.
		tiedTentacles.Enable();
		leftTentacle.Disable();
		rightTentacle.Disable();
	}
	/// Wiggles the kraken's tied tentacles
	public IEnumerator TugTentacles() {
		// Moves +10, -15, then +5, so the tied tentacles end where they started after about 0.33
		// seconds.
		yield return StartCoroutine(tiedTentacles.MoveTo(new Vector2(tiedTentacles.X + 10, tiedTentacles.Y), 0.1333f, false));
		yield return StartCoroutine(tiedTentacles.MoveTo(new Vector2(tiedTentacles.X - 15, tiedTentacles.Y), 0.1333f, false));
		yield return StartCoroutine(tiedTentacles.MoveTo(new Vector2(tiedTentacles.X + 5, tiedTentacles.Y), 0.0667f, false));
	}
	/// Raises the Kraken's tentacle
	public IEnumerator RaiseTentacle(bool raiseRightTentacle = true) {
		if (raiseRightTentacle) {
			// Plays whatever clip the wake-up source holds at that moment. Only the right tentacle
			// plays it.
			sfxWakeUp.Play();
			yield return StartCoroutine(rightTentacle.Raise());
		} else {
			yield return StartCoroutine(leftTentacle.Raise());
		}
	}
	/// Tells one of the kraken's tentacles to grab something
	public IEnumerator Grab(Actor burlyMan, string burlyName, bool grabWithLeftTentacle = false, bool finalGrab = false) {
		// The eyes glance toward the grabbing side except on the final grab. With no flag set, the
		// right tentacle grabs.
		if (grabWithLeftTentacle) {
			if (!finalGrab) {
				eyes.LookLeft();
			}
			yield return StartCoroutine(leftTentacle.Grab(burlyMan, burlyName, finalGrab));
		} else {
			if (!finalGrab) {
				eyes.LookRight();				
			}
			yield return StartCoroutine(rightTentacle.Grab(burlyMan, burlyName, finalGrab));
		}
	}

	/// Grabs the Brave Beard
	public IEnumerator FarRightGrab(Actor braveBeard) {
		farRightTentacle.PlayAnimation(false);
		// The Brave Beard is hidden 0.267 seconds into the far-right tentacle's animation, then
		// the rest of the animation plays out.
		yield return new WaitForSeconds(0.267f);
		braveBeard.Hide();
		yield return StartCoroutine(farRightTentacle.WaitForAnimationToFinish());
	}


	/// Waits for the Kraken's most recently used tentacle to finish grabbing
	public IEnumerator WaitForGrabToFinish() {
		// The left tentacle is checked first, so if both have grabbed only the left is awaited. If
		// neither has, it yields a single frame.
		if (leftTentacle.HasGrabbed) {
			yield return StartCoroutine(leftTentacle.WaitForGrabToFinish());
		} else if (rightTentacle.HasGrabbed) {
			yield return StartCoroutine(rightTentacle.WaitForGrabToFinish());
		} else {
			yield return null;
		}
	}
	/// Raises and slaps with the left tentacle
	public IEnumerator SlapLeftTentacle() {
        // The eyes turn toward the tentacle before the slap starts.
        eyes.LookLeft();
        yield return StartCoroutine(leftTentacle.Slap());
    }
	/// Raises and slaps with the right tentacle
	public IEnumerator SlapRightTentacle() {
        eyes.LookRight();
        yield return StartCoroutine(rightTentacle.Slap());
    }
}
