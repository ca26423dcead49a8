using UnityEngine;
using System.Collections;
using SVGImporter;
using static BurlyEngine;


/// <summary>
/// A hopping and pecking chicken. Every third flutter tap across all chickens lays an egg, up to
/// five per game.
/// </summary>
public class Chicken : Actor {
	private static int numEggsLayed = 0;
	/// <summary>
	/// Static, so taps on different chickens add up toward the same egg. ResetTaps clears it.
	/// </summary>
	private static int numTaps = 0;

	[SerializeField]
	private bool warpZoneChicken = false;
	[SerializeField]
	private SVGAsset hopFrame;
	[SerializeField]
	private Chick chickPrefab;
	[SerializeField]
	private AudioClip[] sfxMilling;
	[SerializeField]
	private AudioClip[] sfxHop;
	[SerializeField]
	private AudioClip[] sfxFlutter;
	[SerializeField]
	private AudioClip sfxCluck;

	public const int maxEggs = 5;
	public const float chickYOffset = 75.0f;
	public const float chickZOffset = 50.0f;
	/// The number of taps it takes to lay an egg
	const int tapsToLayEgg = 3;
	/// If this chicken is currently fluttering.
	private bool isFluttering = false;
	/// If this chicken is currently hopping.
	private bool isHopping = false;
	/// If this chicken is currently pecking.
	private bool isPecking = false;
	private IEnumerator ieHop = null;
	private IEnumerator iePeck = null;
	private InputMan inputMan;


	/// How many eggs this chicken has laid
	public static int NumEggsLayed {
		get {
			return numEggsLayed;
		}
		set {
			if (value <= maxEggs) {
				numEggsLayed = value;
			}
			else {
				numEggsLayed = maxEggs;
			}
		}
	}


	protected override void Start() {
		base.Start();
		inputMan = Manager.InputManager;

		// Random values run 1 to 100, so half of the chickens start facing the other way.
		if (Random.Range(1, 101) > 50) {
			Flip();
		}

		// Warp zone chickens get no touch handler and no idle hopping. They only move when Flutter
		// is called directly.
		if (!warpZoneChicken) {
			GetComponent<TouchListener>().OnTouch = OnTouch;
			StartCoroutine(HopStart());
		}
	}
	/// This function is called when the attached GameObject has been touched.
	private void OnTouch(TouchInfo touch) {
		if (!isFluttering) {
			StartCoroutine(Flutter());
		}
	}
	protected override void OnTriggerEnter2D(Collider2D collision) {
        //If this chicken has collided with the boundary, then flip it
	    if (collision.gameObject.tag == "Boundary") {
			isColliding = true;
            Flip();
            StartCoroutine(Hop());
        }
    }
	protected override void OnTriggerStay2D(Collider2D collision) {
    }
	protected override void OnTriggerExit2D(Collider2D collision) {
		isColliding = false;
	}


	/// Resets the number of taps
	public static void ResetTaps() {
		numTaps = 0;
	}
	/// Cancels the move and resets bools and breaks coroutines.
	public override void CancelMove() {
		base.CancelMove();

		if (isHopping) {
			if (ieHop != null) {
				StopCoroutine(ieHop);
				ieHop = null;
			}
			isHopping = false;
		}
		if (isPecking) {
			if (iePeck != null) {
				StopCoroutine(iePeck);
				iePeck = null;
			}
			isPecking = false;
		}
	}

	private IEnumerator HopStart() {
		// A random delay of up to 0.2 s so that chickens in the same scene don't hop in lockstep.
		yield return new WaitForSeconds(Random.Range(0.0f, 0.2f));
		StartCoroutine(Hop());
	}
	/// Tells this chicken to hop.
	private IEnumerator Hop() {
		CancelMove();

		ieHop = CoHop();
		yield return StartCoroutine(ieHop);
		ieHop = null;
	}
	/// A private Coroutine that forever hops while not Flutter and until it randomly decides to peck
	private IEnumerator CoHop() {
		isHopping = true;
		while (isHopping) {
			if (!IsPlayingAudio && Random.Range(0, 4) == 1) {
				PlayRandomSound(sfxHop);
			}
			PlayAnimation("Chicken-Hop", false);

			// Like Chick.CoHop, these loops wait for the next arrival at hopFrame so the 5-unit
			// step lines up with that frame.
			while (IsAnimating && SVGFile == hopFrame) {
				yield return null;
			}
			while (IsAnimating && SVGFile != hopFrame) {
				yield return null;
			}
			//Move Right or Left
			X += 5 * (int)facing;

			yield return StartCoroutine(WaitForAnimationToFinish());

			//If this chicken isn't colliding witht the boundaries and collision is within 10%, then flip this chicken's direction
			if (!isColliding && Random.Range(0, 101) <= 10) {
				Flip();
			}
			if (Random.Range(0, 101) > 90) {
				// Clearing isHopping ends this loop after Peck starts. Peck then restarts Hop when
				// it is done.
				isHopping = false;
				StartCoroutine(Peck());
            }
        }
    }
	/// Tells this chicken to peck.
	private IEnumerator Peck() {
		iePeck = CoPeck();
		yield return StartCoroutine(iePeck);
		iePeck = null;
	}
	/// A private Coroutine that pecks and then starts Hop()
	private IEnumerator CoPeck() {
		isPecking = true;
		if (!IsPlayingAudio) {
			PlayRandomSound(sfxMilling);
		}
		yield return StartCoroutine(CoPlayAnimation("Chicken-Peck", false));

		isPecking = false;
		StartCoroutine(Hop());
	}


	/// This function is called when this chicken has been tapped.
	public IEnumerator Flutter() {
		CancelMove();
		isFluttering = true;
		PlayAudioClip(sfxCluck);
		PlayAnimation("Chicken-Flutter_01", false);


		if (!warpZoneChicken) {
			while (inputMan.InputPhase == TouchPhase.Began ||
					inputMan.InputPhase == TouchPhase.Moved ||
					PauseMenu.Active) {
				yield return null;
			}
		}

		// Taps only count while fewer than 5 eggs have been laid, and the counter resets when an
		// egg is laid.
		if (!warpZoneChicken && numEggsLayed < maxEggs) {
			numTaps++;
			if (numTaps == tapsToLayEgg) {
				LayEgg();
				numTaps = 0;
			}
		}

		PlayRandomSound(sfxFlutter);
		PlayAnimation("Chicken-Flutter_02", false);

		float hopAmount = 20 * (int)facing;
		// Converts the animation length to frames at 30 per second. Each step waits one such
		// frame, so the hops keep to the animation at any frame rate.
		int numFrames = (int)(AnimLength * 30.0f);
		for (int i = 1; i <= numFrames; i++) {
			// Jumps 20 units on frames 9, 13, 17, 21 and 25, so a full flutter moves 100 units if
			// the animation runs at least 25 frames.
			if (i == 9 || i == 13 || i == 17 || i == 21 || i == 25) {
				Position = new Vector3(X + hopAmount, Y, Z);
			}
			yield return new WaitForSeconds(1f / 30f);
		}


		if (!warpZoneChicken) {
			StartCoroutine(Hop());
		}
		isFluttering = false;
	}
	/// This Chicken lays an egg and instantiates it
	private void LayEgg() {
	    numEggsLayed++;

		// The egg is placed below and in front of the chicken. Its position is also stored in
		// Chick.EggPositions at index NumEggs before the count goes up.
		Vector3 eggPosition = new Vector3(X, Y - chickYOffset, Z - chickZOffset);
	    Chick.EggPositions[Chick.NumEggs] = eggPosition;
	    Chick.NumEggs++;

		// The new Chick keeps playDropSound from the prefab, so it plays the drop sound in its
		// Start.
		Instantiate(chickPrefab, eggPosition, Quaternion.identity);
    }
}
