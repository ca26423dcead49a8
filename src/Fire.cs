using UnityEngine;
using System.Collections;

/// <summary>
/// A crackling fire. Its own sound is the crackle; a tap makes it poof, a burst of flame with its
/// own sound on a second channel so the crackle carries on.
/// </summary>
public class Fire : Prop {

	[SerializeField] private AudioSource poofSource;
	[SerializeField] private AudioClip sfxPoof;

	private bool beingTouched; // Set while a poof plays

	public bool BeingTouched { get { return beingTouched; } }

	public IEnumerator Poof() {
		beingTouched = true;
		poofSource.clip = sfxPoof;
		poofSource.Play();
		yield return StartCoroutine(CoPlayAnimation("Fire-Poof", false));
		PlayAnimation("Fire-Burn", false);
		beingTouched = false;
	}

	// Holds the crackle where it is; FadeInSound starts it again
	public void PauseSound() { audio.Pause(); }
}
