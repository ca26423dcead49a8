using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SVGImporter;
using static BurlyEngine;


/// <summary>
/// A tappable egg that hatches into a chick which hops until it hits a boundary or is tapped. Every
/// live instance sits in the static Chicks list, so the list is shared across scenes until
/// OnDestroy removes it.
/// </summary>
public class Chick : Actor {
	private static List<Chick> chicks = new List<Chick>();
	private static int numChicks = 0;
	private static int numEggs = 0;
	//The positions or the eggs
	private static Vector3[] eggPositions = new Vector3[5];


	[SerializeField]
	private SVGAsset hopFrameFive;
	[SerializeField]
	private AudioClip sfxEggDrop;
	[SerializeField]
	private AudioClip sfxHatch;
	[SerializeField]
	private AudioClip[] sfxHop;
	[SerializeField]
	private AudioClip[] sfxJump;

	public bool playDropSound = true;
	/// The number of taps it takes to hatch this itemEgg into a Chick.
	private int tapsToHatch = 1;
	/// If this Chick is still an egg or has already hatched
	private bool hasHatched = false;
	private bool isHopping = false;
	private bool isJumping = false;
	private bool isWiggling = false;
	private IEnumerator ieHop = null;
	private InputMan inputMan;
	private int numHops = 0;
	private int numTaps = 0;


	public static List<Chick> Chicks {
		get {
			return chicks;
		}
	}
	public static int NumChicks {
		get {
			return numChicks;
		}
		set {
			// Values above 5 clamp to 5, and negatives are stored as given.
			if (value <= 5) {
				numChicks = value;
			}
			else {
				numChicks = 5;
			}
		}
	}
	public static int NumEggs {
		get {
			return numEggs;
		}
		set {
			if (value <= 5) {
				numEggs = value;
			}
			else {
				numEggs = 5;
			}
		}
	}
	public static Vector3[] EggPositions {
		get {
			return eggPositions;
		}
		set {
			eggPositions = value;
		}
	}
	/// Returns status of if this chick has hatched or still an itemEgg.
	public bool HasHatched {
		get {
			return hasHatched;
		}
	}


	protected override void Start() {
		inputMan = Manager.InputManager;
		chicks.Add(this);
		GetComponent<TouchListener>().OnTouch = OnTouch;

		if (playDropSound) {
			PlayAudioClip(sfxEggDrop);
		}

		// Values run 1 to 100, so this flips half of the spawned eggs at random.
		if (Random.Range(1, 101) > 50) {
			Flip();
		}
	}
	//This function is called when the attached itemEgg has been touched. Wiggle It!
	private void OnTouch(TouchInfo touch) {
		// Taps that arrive during a wiggle or a jump are dropped, so a quick double tap counts
		// once toward hatching.
		if (!isWiggling && !isJumping) {
			if (!hasHatched) {
				StartCoroutine(WiggleEgg());
            }
			else {
				StartCoroutine(Jump());
			}
        }
    }
	protected override void OnTriggerEnter2D(Collider2D collision) {
        //If this chick has collided with the boundary, then flip it
		if (collision.gameObject.tag == "Boundary") {
			isColliding = true;
            Flip();
			StartCoroutine(Hop());
		}
	}
	protected override void OnTriggerExit2D(Collider2D collision) {
		isColliding = false;
	}
	protected override void OnDestroy() {
        base.OnDestroy();
		chicks.Remove(this);
	}


	/// Sets the itemEgg to be already hatched. Used for the Warp Zone.
	public void SetHatched() {
		hasHatched = true;
		playDropSound = false;
		StartCoroutine(Hop());
		SampleAnim();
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
		isWiggling = false;
	}

	//This funct plays the Chick-Egg animation when its been tapped.
	private IEnumerator WiggleEgg() {
		isWiggling = true;
		numTaps++;
		yield return StartCoroutine(CoPlayAnimation("Chick-Egg_Wiggle", false));

		// Equality, not >=, so each chick hatches once. With tapsToHatch = 1 the first wiggle
		// hatches it, and later taps go to Jump because hasHatched is set.
		if (numTaps == tapsToHatch) {
			yield return StartCoroutine(HatchChick());
		}
		isWiggling = false;
	}
	//This function turns the itemEgg into a chick! Or hatch!
	private IEnumerator HatchChick() {
		yield return new WaitForSeconds(0.5f);

		PlayAudioClip(sfxHatch);

        yield return StartCoroutine(CoPlayAnimation("Chick-Egg_Hatch", false));

        // Set only after the hatch animation ends, so taps during the hatch still count as wiggles
        // and not jumps.
        hasHatched = true;
        StartCoroutine(Hop());

        //Do Actor count thing
        numEggs--;
	    numChicks++;
    }

	private IEnumerator Hop() {
		// Stops any running hop first so that two CoHop loops never move the same chick at once.
		CancelMove();

		ieHop = CoHop();
		yield return StartCoroutine(ieHop);
	}
	/// A private Coroutine that forever jumps unless stopped from another thread
	private IEnumerator CoHop() {
		isHopping = true;
		while (isHopping) {
			if (!audio.isPlaying && Random.Range(0, 3) == 1) {
				PlayRandomSound(sfxHop);
			}
			PlayAnimation("Chick-Hop", false);

			// Waits until the animation leaves hopFrameFive, then until it comes back to it. The
			// 3-unit step lands on that frame rather than at the start of the hop.
			while (IsAnimating && SVGFile == hopFrameFive) {
				yield return null;
			}
			while (IsAnimating && SVGFile != hopFrameFive) {
				yield return null;
			}
			// Facing is cast to int as a sign, so each hop moves 3 units in the facing direction.
			X += 3 * (int)facing;

			yield return StartCoroutine(WaitForAnimationToFinish());

			// After every third hop (numHops 0, 1, 2) the chick rests for one second.
			if (numHops == 2) {
				yield return new WaitForSeconds(1);
				numHops = 0;
			}
			else {
				numHops++;
			}

			//If this chick isn't colliding witht the boundaries and collision is within 10%, then flip this chick's direction
			if (!isColliding && Random.Range(1, 101) <= 10) {
                Flip();
            }
        }
    }

	/// Plays an animation and jumps when its been tapped
	private IEnumerator Jump() {
		CancelMove();
		isJumping = true;
		PlayRandomSound(sfxHop);


		PlayAnimation("Chick-Jump_01", false);
		// Holds the first jump pose while the finger is still down or the pause menu is open, and
		// finishes the jump on release.
		while (inputMan.InputPhase == TouchPhase.Began ||
				inputMan.InputPhase == TouchPhase.Moved ||
				PauseMenu.Active) {
			yield return null;
		}
		PlayRandomSound(sfxJump);
		yield return StartCoroutine(CoPlayAnimation("Chick-Jump_02", false));

		StartCoroutine(Hop());
		// Cleared after Hop starts, because Hop's CancelMove does not touch isJumping, and taps
		// stay blocked until this point.
		isJumping = false;
	}
}
