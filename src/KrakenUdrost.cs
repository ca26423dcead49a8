using UnityEngine;
using System.Collections;

/// <summary>
/// The kraken that carries the Burly Men to the Udrost: it swims, opens its eyes, turns to the
/// camera and salutes before going back under.
/// </summary>
public class KrakenUdrost : Prop {

	[SerializeField] private KrakenEyes eyes;
	[SerializeField] private AudioClip sfxSwimming;
	[SerializeField] private AudioClip sfxJumpingOff; // A man jumping off its head onto the rock

	public void PlaySwimmingSound() { PlayAudioClip(sfxSwimming); }
	public void PlayJumpingOffSound() { PlayAudioClip(sfxJumpingOff); }

	public void OpenEyes() { StartCoroutine(eyes.Open()); }
	public void FaceCamera() { PlayAnimation("KrakenUdrost-FaceCamera", false); }
	public void Salute() { PlayAnimation("KrakenUdrost-Salute", false); }
}
