using UnityEngine;
using System.Collections;

/// <summary>
/// The adventure map: it unrolls into view and rolls back up, each with its animation and sound.
/// </summary>
public class Map : Prop {

	[SerializeField] private AudioClip sfxUnroll;
	[SerializeField] private AudioClip sfxRollUp;

	// Shows a hidden map as it unrolls
	public IEnumerator Unroll() {
		Show();
		PlayAudioClip(sfxUnroll);
		yield return StartCoroutine(CoPlayAnimation("Map-Unroll", false));
	}

	public IEnumerator RollUp() {
		PlayAudioClip(sfxRollUp);
		yield return StartCoroutine(CoPlayAnimation("Map-RollUp", false));
	}
}
