using UnityEngine;
using System.Collections;
using static BurlyEngine;


/// <summary>
/// Eye animator wrapper. State names such as "KrakenEyes-OpenState" must match the Animator
/// exactly.
/// </summary>
public class KrakenEyes : Actor {
	protected override void Awake() {
		base.Awake();
	}


	/// Opens the kraken's eyes
	public IEnumerator Open() {
		SetAnimatorTrigger("Open");
		yield return StartCoroutine(WaitForAnimationToFinish("KrakenEyes-Open"));
    }
	/// Closes the kraken's eyes
	public IEnumerator Close(bool fastClose = false) {
		if (fastClose) {
			SetAnimatorTrigger("CloseFast");
		} else {
			SetAnimatorTrigger("Close");
		}

		// The sad state has its own blink, so the eyes are not recentered in that case.
		if (IsAnimatorState("KrakenEyes-SadState")) {
			yield return StartCoroutine(WaitForAnimationToFinish("KrakenEyes-SadBlink"));
		} else {
			// If the eyes are looking left or right, they are centered before the close animation
			// is waited on. The close trigger is already set before this.
			if (!IsAnimatorState("KrakenEyes-OpenState")) {
				yield return StartCoroutine(CenterEyes());
			}
			
			if (fastClose) {
				yield return StartCoroutine(WaitForAnimationToFinish("KrakenEyes-Close_Fast"));
			} else {
				yield return StartCoroutine(WaitForAnimationToFinish("KrakenEyes-Close"));
			}
		}
	}
	/// Play the trigger that sets the eyes to their open state
	public void SetOpenState() {
		SetAnimatorTrigger("SetOpenState");
	}
	/// Centers the kraken's eyes
	public IEnumerator CenterEyes() {
		LookCenter();
		yield return StartCoroutine(WaitForAnimatorState("KrakenEyes-OpenState"));
	}
	/// Starts the kraken's sad eyes
	public IEnumerator Sad() {
		// Sad can start from the closed or open state. Any look state is centered first.
		if (!IsAnimatorState("KrakenEyes-ClosedState") && !IsAnimatorState("KrakenEyes-OpenState")) {
			yield return StartCoroutine(CenterEyes());
		}
		SetAnimatorTrigger("Sad");
		yield return StartCoroutine(WaitForAnimationToFinish("KrakenEyes-Sad"));
	}
	/// Starts the kraken's angry eyes
	public IEnumerator Angry() {
		SetAnimatorTrigger("Angry");
		yield return StartCoroutine(WaitForAnimationToFinish("KrakenEyes-Angry"));
	}
	/// Looks to the left
	public void LookLeft() {
		SetAnimatorTrigger("LookLeft");
	}
	/// Looks to the center
	public void LookCenter() {
		SetAnimatorTrigger("LookCenter");
	}
	/// Looks to the right
	public void LookRight() {
		SetAnimatorTrigger("LookRight");
	}
}
