using UnityEngine;
using System.Collections;

/// <summary>
/// The blacksmith at his anvil: he hammers strike after strike until a scene holds him at rest,
/// turns him to the tongs, or lets him carry on.
/// </summary>
public class Blacksmith : Prop {

	[SerializeField] private AudioClip sfxHammer;
	[SerializeField] private AudioClip sfxGrunt;

	private bool isHammering; // Set while strikes follow one another
	private bool isStriking; // Set while one strike plays

	protected override void Start() {
		base.Start();
		ContinueAnim();
	}

	// Lets the strike under way finish, then holds him at his rest frame
	public IEnumerator PauseAtRestFrame() {
		isHammering = false;
		while (isStriking) yield return null;
		PlayAnimation("Blacksmith-Rest", false);
	}

	// Turns to face the tongs on his left
	public IEnumerator TurnLeft() {
		yield return StartCoroutine(CoPlayAnimation("Blacksmith-TurnLeft", false));
	}

	public void PlayGrunt() { PlayAudioClip(sfxGrunt); }

	// Back to hammering; a strike still playing simply goes on to the next
	public void ContinueAnim() {
		if (isHammering) return;
		isHammering = true;
		if (!isStriking) StartCoroutine(Hammer());
	}

	private IEnumerator Hammer() {
		while (isHammering) {
			isStriking = true;
			PlayAudioClip(sfxHammer);
			yield return StartCoroutine(CoPlayAnimation("Blacksmith-Hammer", false));
			isStriking = false;
		}
	}
}
