using UnityEngine;
using System.Collections;

/// <summary>
/// The leviathan's jaws, turned about their hinge: turning up opens them, turning down closes
/// them on the tree. The player pries them between the widest open (min) and shut far enough to
/// break the tree (max); idle, they chomp and come back to neutral.
/// </summary>
public class LeviathanJaws : Prop {

	[SerializeField] private float openAngle = 45f; // Wide open, as they first appear and when forced
	[SerializeField] private float distanceFromNeutralToMin = 20f; // Widest the player can pry them
	[SerializeField] private float distanceFromNeutralToMax = 40f; // Shut on the tree far enough to break it
	[SerializeField] private float closedAngle = 60f; // Fully shut
	[SerializeField] private float degreesPerDragUnit = 0.1f;
	[SerializeField] private float neutralSpeed = 60f; // Degrees a second back to neutral
	[SerializeField] private float chompTime = 0.6f;
	[SerializeField] private float vocalizationFadeTime = 2f;
	[SerializeField] private AudioClip sfxSnapping;
	[SerializeField] private AudioClip sfxSnaggingOnBranch;
	[SerializeField] private AudioClip sfxClosing; // The roar as they shut
	[SerializeField] private AudioClip[] sfxYelps;

	// Opens by the amount and snaps back
	private static readonly AnimationCurve chompCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.75f, 1f), new Keyframe(1f, 0f));

	// The angle of max as the transform reads it, from 0 to 360
	public float MaxRotation { get { return 360f - distanceFromNeutralToMax; } }
	public float DistanceFromNeutralToMax { get { return distanceFromNeutralToMax; } }
	public bool AtMax { get { return LocalRotation2D <= -distanceFromNeutralToMax + 0.01f; } }
	public bool AtMin { get { return LocalRotation2D >= distanceFromNeutralToMin - 0.01f; } }

	// A drag pries them within the player's range and stops any running turn
	public void OpenBy(float dragAmount) { TurnBy(dragAmount * degreesPerDragUnit); }
	public void CloseBy(float dragAmount) { TurnBy(-dragAmount * degreesPerDragUnit); }

	private void TurnBy(float degrees) {
		StopRotating();
		LocalRotation2D = Mathf.Clamp(LocalRotation2D + degrees, -distanceFromNeutralToMax, distanceFromNeutralToMin);
	}

	public void SetOpen() { SetAngle(openAngle); }
	public void SetForcedOpen() { SetAngle(openAngle); }
	public void SetNeutral() { SetAngle(0f); }

	private void SetAngle(float angle) {
		StopRotating();
		LocalRotation2D = angle;
	}

	public IEnumerator RotateToNeutral() {
		yield return StartCoroutine(RotateTo(0f, Mathf.Abs(LocalRotation2D) / neutralSpeed));
	}

	public IEnumerator RotateToClosed(float closeTime) {
		PlayAudioClip(sfxClosing);
		yield return StartCoroutine(RotateTo(-closedAngle, closeTime));
	}

	// Opens by chompAmount and snaps shut again, unless a drag takes over
	public IEnumerator RandomChomp(float chompAmount) {
		float startRotation = LocalRotation2D;
		yield return StartCoroutine(RotateBy(chompAmount, chompTime, chompCurve));
		if (Mathf.Abs(LocalRotation2D - startRotation) < 0.01f) PlaySnappingSound();
	}

	public void PlaySnappingSound() { PlayAudioClip(sfxSnapping); }
	public void PlaySnaggingOnBranchSound() { PlayAudioClip(sfxSnaggingOnBranch); }

	public IEnumerator PlayYelpSound() {
		PlayRandomSound(sfxYelps);
		yield return StartCoroutine(WaitForSoundToFinish());
	}

	public void FadeLeviathanVocalizations() { StartCoroutine(FadeOutSound(vocalizationFadeTime)); }
}
