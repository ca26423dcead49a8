using UnityEngine;
using System.Collections;

/// <summary>
/// A door the Burly Men walk through: it opens and closes with its animation and sound, and knows
/// the scene it leads to.
/// </summary>
public class Door : Prop {

	[SerializeField] private string destination; // Scene loaded when the men leave through this door
	[SerializeField] private AudioClip sfxOpen;
	[SerializeField] private AudioClip sfxClose;

	private bool isOpen;
	private bool isAnimating;

	public string Destination { get { return destination; } }
	public bool IsOpen { get { return isOpen; } }
	public bool IsAnimating { get { return isAnimating; } }

	// The door counts as open only once its opening has finished
	public virtual IEnumerator Open() {
		if (!isOpen && !isAnimating) {
			isAnimating = true;
			PlayAudioClip(sfxOpen);
			yield return StartCoroutine(CoPlayAnimation("Door-Open"));
			isOpen = true;
			isAnimating = false;
		}
	}

	public virtual IEnumerator Close() {
		if (isOpen && !isAnimating) {
			isAnimating = true;
			PlayAudioClip(sfxClose);
			yield return StartCoroutine(CoPlayAnimation("Door-Close"));
			isOpen = false;
			isAnimating = false;
		}
	}

	// Shows the door already open, without animating, e.g. for men arriving through it
	public virtual void OpenState() {
		PlayAnimation("Door-Opened");
		isOpen = true;
		isAnimating = false;
	}
}
