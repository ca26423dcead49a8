using UnityEngine;
using System.Collections;

/// <summary>
/// The spirit behind the waterfall, who raises his arms, holds out his fiddle, takes it back and
/// snaps his fingers to close the falls.
/// </summary>
public class Fossegrim : Prop {

	[SerializeField] private Prop fiddle;
	[SerializeField] private float fiddleFadeTime = 1f;
	[SerializeField] private AudioClip sfxSnap;

	public bool FiddleVisible { get { return fiddle.IsVisible; } }

	protected override void Awake() {
		base.Awake();
		fiddle.Hide();
	}

	// With collectedFiddle the fiddle shows in his hands once the arms are up
	public void RaiseArms(bool collectedFiddle) { StartCoroutine(PlayAndShowFiddle("Fossegrim-RaiseArms", collectedFiddle)); }

	// Holds the fiddle out, pushing it forward when animated or straight in the pose otherwise
	public void PushArms(bool animate) {
		if (animate) {
			StartCoroutine(PlayAndShowFiddle("Fossegrim-PushArms", true));
		} else {
			PlayAnimation("Fossegrim-ArmsPushed", false);
			ShowFiddle();
		}
	}

	public void LookDown() { PlayAnimation("Fossegrim-LookDown", false); }
	public void LowerArms() { PlayAnimation("Fossegrim-LowerArms", false); }

	public void SnapFingers() {
		PlayAnimation("Fossegrim-SnapFingers", false);
		PlayAudioClip(sfxSnap);
	}

	public IEnumerator HideFiddle() {
		if (fiddle.IsVisible) {
			yield return StartCoroutine(fiddle.FadeOut(fiddleFadeTime));
			fiddle.Hide();
		}
	}

	// Back to standing still with empty hands
	public void RestState() {
		PlayAnimation("Fossegrim-Rest", false);
		fiddle.Hide();
	}

	private IEnumerator PlayAndShowFiddle(string animName, bool showFiddle) {
		yield return StartCoroutine(CoPlayAnimation(animName, false));
		if (showFiddle) ShowFiddle();
	}

	private void ShowFiddle() {
		fiddle.Alpha = 1f;
		fiddle.Show();
	}
}
