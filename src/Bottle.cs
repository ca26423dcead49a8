using UnityEngine;
using System.Collections;

/// <summary>
/// The bottle the map arrives in: it fades into view, loses its cork and gives up the map; the
/// credits toss it away.
/// </summary>
public class Bottle : Prop {

	[SerializeField] private AudioClip sfxUncork;
	[SerializeField] private AudioClip sfxExtractMap;

	private float bottleWidth;

	// Its width upright, before a toss spins it
	public float BottleWidth { get { return bottleWidth; } }

	protected override void Awake() {
		base.Awake();
		bottleWidth = Width;
	}

	// Fades in from clear
	public IEnumerator Reveal(float fadeTime) {
		Alpha = 0f;
		yield return StartCoroutine(FadeIn(fadeTime));
	}

	public IEnumerator Uncork() {
		PlayAudioClip(sfxUncork);
		yield return StartCoroutine(CoPlayAnimation("Bottle-Uncork", false));
	}

	public IEnumerator ExtractMap() {
		PlayAudioClip(sfxExtractMap);
		yield return StartCoroutine(CoPlayAnimation("Bottle-ExtractMap", false));
	}
}
