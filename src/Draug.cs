/*
 * Drives the Draug through its Animator: most methods set a bool or trigger and the coroutines
 * wait on the named animation or state. Paddling is a flag kept in step with the "Paddle" animator
 * bool, and it stops Flip from firing turn triggers. The sigh clip is chosen by Sigh and played
 * later by PlaySighSound. The paddle-drop AudioSource is registered with SFXMan in Start and
 * removed in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static BurlyEngine;
using SVGImporter;


public class Draug : Actor {
	[SerializeField]
	private AudioClip sfxSighMelancholy;
	[SerializeField]
	private AudioClip sfxSighDesolate;
	[SerializeField]
	private AudioSource sfxPaddleDrop;

	/// <summary>
	/// Clip picked by the latest Sigh call; unassigned until Sigh runs.
	/// </summary>
	private AudioClip sighSound;
	private bool isPaddling = false;
	private float totalPaddleTime = 0;
	IEnumerator ieStroke;


	public bool IsPaddling {
		get {
			return isPaddling;
		}
	}


	/// <summary>
	/// The Draug starts facing left, and the facing bools are set here so the Animator agrees with
	/// the facing field from the first frame.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		walkAnimatorBool = "Paddle";
		facing = Actor.Facing.Left;
		SetAnimatorBool("FacingLeft", true, false);
		SetAnimatorBool("FacingRight", false, false);
	}
	protected override void Start() {
		base.Start();
		SFXMan.Manager.RegisterChannel(sfxPaddleDrop);
	}
	protected override void OnDestroy() {
        base.OnDestroy();
		SFXMan.Manager.RemoveChannel(sfxPaddleDrop);
	}


	public void PlaySighSound() {
		PlayAudioClip(sighSound);
	}
	public void PlayMelancholySigh() {
		PlayAudioClip(sfxSighMelancholy);
	}
	public void PlayDesolateSigh() {
		PlayAudioClip(sfxSighDesolate);
	}
	public void PlayPaddleDrop() {
		sfxPaddleDrop.Play();
	}
	/// <summary>
	/// Both facing bools always change, but a turn animation is triggered only when not paddling
	/// and not in the "Rest-Silhouette" state.
	/// </summary>
	public override void Flip() {
		if (facing == Facing.Left) {
			facing = Facing.Right;
			SetAnimatorBool("FacingLeft", false, false);
			SetAnimatorBool("FacingRight", true, false);

			if (!isPaddling && !IsAnimatorState("Rest-Silhouette")) {
				SetAnimatorTrigger("TurnRight");
			}
		} else {
			facing = Facing.Left;
			SetAnimatorBool("FacingLeft", true, false);
			SetAnimatorBool("FacingRight", false, false);

			if (!isPaddling && !IsAnimatorState("Rest-Silhouette")) {
				SetAnimatorTrigger("TurnLeft");
			}
		}
	}
	public override void Rest() {
		isPaddling = false;
		if (ieStroke != null) {
			ieStroke = null;
		}
		base.Rest();
	}


	public IEnumerator Reveal() {
		SetAnimatorTrigger("Reveal");
		yield return StartCoroutine(WaitForAnimationToFinish("Reveal"));
	}
	/// <summary>
	/// If facing right it first turns left and waits for "TurnLeft" to finish, so "Take" always
	/// plays facing left.
	/// </summary>
	public IEnumerator Take() {
		if (facing == Facing.Right) {
			Flip();
			yield return StartCoroutine(WaitForAnimationToFinish("TurnLeft"));
		}
		SetAnimatorTrigger("Take");
		yield return StartCoroutine(WaitForAnimationToFinish("Take"));
	}
	public IEnumerator TurnRight() {
		// Does nothing when already facing right, so callers can await it in any state.
		if (facing == Facing.Left) {
			Flip();
			yield return StartCoroutine(WaitForAnimationToFinish("TurnRight"));
		}
	}
	public void Paddle() {
		// The guard keeps repeated calls from turning the Draug or setting the bool again.
		if (!isPaddling) {
			isPaddling = true;

			FaceDirection(Facing.Right, true);

			SetAnimatorBool("Paddle", true, false);
		}
	}
	public void StopPaddling() {
		if (isPaddling) {
			isPaddling = false;

			SetAnimatorBool("Paddle", false, false);
		}
	}
	/// <summary>
	/// The clip stored here is played only when PlaySighSound is called.
	/// </summary>
	public void Sigh(bool desolateSigh = false) {
		if (desolateSigh) {
			sighSound = sfxSighDesolate;
		}//Else, melancholy sigh
		else {
			sighSound = sfxSighMelancholy;
		}
		SetAnimatorTrigger("Sigh");
	}
	/// A Coroutine to start a sigh from the draug and return from the sigh and to rest
	public IEnumerator CoSigh(bool desolateSigh = false) {
		Sigh(desolateSigh);
		yield return StartCoroutine(WaitForAnimationToFinish("Draug-Sigh"));
	}
	/// Returns the Draug's animator back to the rest - left state
	public IEnumerator ReturnFromSigh() {
		SetAnimatorTrigger("ReturnToRest");
		// Waits on the state name "Rest - Left", which is not the same spelling as the
		// "Rest-Silhouette" state used in Flip.
		yield return StartCoroutine(WaitForAnimatorState("Rest - Left"));
	}
	/// Play the "DropPaddle" animation
	public void DropPaddle() {
		SetAnimatorTrigger("DropPaddle");
	}
	/// This function shows the Draug's dissapointment.
	public void Sulk() {
		SetAnimatorTrigger("Sulk");
	}
}
