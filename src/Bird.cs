using UnityEngine;
using System.Collections;

/// <summary>
/// A bird that squawks and flies from perch to perch, turning to face where it flies.
/// </summary>
public class Bird : Prop {

	[SerializeField] protected float flySpeed = 400f; // Units a second
	[SerializeField] private AudioClip sfxSquawk;

	private bool isSquawking;
	private bool isFlying;
	private bool isBeingTouched;
	private bool onMoose;

	public bool IsSquawking { get { return isSquawking; } }
	public bool IsFlying { get { return isFlying; } }
	// Set while a touch's squawk and flight run, so another touch waits for them
	public bool IsBeingTouched { get { return isBeingTouched; } }
	// Whether its perch is the moose's antler
	public bool OnMoose { get { return onMoose; } set { onMoose = value; } }

	public IEnumerator Squawk() {
		isSquawking = true;
		PlayAudioClip(sfxSquawk);
		yield return StartCoroutine(CoPlayAnimation("Bird-Squawk", false));
		PlayAnimation("Bird-Idle", false);
		isSquawking = false;
	}

	// Flies at flySpeed and perches there, or flies off and is gone when leaving
	public IEnumerator FlyTo(Vector2 destination, bool leaving = false) {
		isFlying = true;
		// Faces right while its x scale is positive
		if ((destination.x > X) != (LocalXScale > 0f) && !Mathf.Approximately(destination.x, X)) Flip();
		PlayAnimation("Bird-Fly", false);
		yield return StartCoroutine(MoveTo(destination, Vector2.Distance(Position2D, destination) / flySpeed));
		PlayAnimation("Bird-Idle", false);
		isFlying = false;
		if (leaving) Disable();
	}

	public IEnumerator SquawkAndFlyTo(Vector2 destination) {
		isBeingTouched = true;
		yield return StartCoroutine(Squawk());
		yield return StartCoroutine(FlyTo(destination));
		isBeingTouched = false;
	}
}
