using UnityEngine;
using System.Collections;

/// <summary>
/// The men's boat: its sails go up and down, its own water and details take the narrative's
/// colours, its silhouettes darken it in the storm, and the waves at its bow sail with it.
/// </summary>
public class Boat : Prop {

	private enum WaveMode { Auto, Forced, Disabled }

	[SerializeField] private Prop water; // The patch of sea drawn with the boat
	[SerializeField] private Prop details; // Rigging and trim, faded out behind a narrative
	[SerializeField] private Prop silhouette; // Dark outline against the sunset
	[SerializeField] private Prop lightningSilhouette; // Outline lit by a lightning flash
	[SerializeField] private Actor boatWaves;
	[SerializeField] private AudioSource sfxSource; // Sails and sinking; the boat's own source keeps the sailing sound
	[SerializeField] private Color defaultWaterColor = Color.white;
	[SerializeField] private Color defaultNarrativeWaterColor = new Color(1f, 1f, 1f, 0.5f);
	[SerializeField] private float moveSpeed = 175f;
	[SerializeField] private AudioClip sfxLowerSails;
	[SerializeField] private AudioClip sfxRaiseSails;
	[SerializeField] private AudioClip sfxStartSinking;
	[SerializeField] private AudioClip sfxSinking;

	private bool sailsDown;
	private WaveMode waveMode = WaveMode.Auto;
	private string wavesAnimation;

	public Prop Water { get { return water; } }
	public Actor BoatWaves { get { return boatWaves; } }
	public AudioSource SailingAudioSource { get { return audio; } }
	public Color DefaultWaterColor { get { return defaultWaterColor; } }
	public Color DefaultNarrativeWaterColor { get { return defaultNarrativeWaterColor; } }
	// Units a second, for scenes that time the boat's moves by distance
	public float MoveSpeed { get { return moveSpeed; } set { moveSpeed = value; } }

	// The bow waves sail while the boat moves (always when forced, never when disabled)
	protected override void Update() {
		base.Update();
		string anim = waveMode == WaveMode.Forced || (waveMode == WaveMode.Auto && isMoving) ? "BoatWaves-Sail" : "BoatWaves-Rest";
		if (anim != wavesAnimation) {
			wavesAnimation = anim;
			boatWaves.PlayAnimation(anim, false);
		}
	}

	#region Sails
	// Shows the sails already down, e.g. for a boat found moored
	public void SetSailsDown() {
		PlayAnimation("Boat-SailsDown", false);
		sailsDown = true;
	}

	public IEnumerator LowerSails() {
		if (!sailsDown) {
			PlaySound(sfxLowerSails);
			yield return StartCoroutine(CoPlayAnimation("Boat-LowerSails", false));
			sailsDown = true;
		}
	}

	public IEnumerator RaiseSails() {
		if (sailsDown) {
			PlaySound(sfxRaiseSails);
			yield return StartCoroutine(CoPlayAnimation("Boat-RaiseSails", false));
			sailsDown = false;
		}
	}
	#endregion

	#region Waves
	public void AutoWaveAnimation() { waveMode = WaveMode.Auto; }
	public void ForceWaveAnimation() { waveMode = WaveMode.Forced; }
	public void DisableWaveAnimation() { waveMode = WaveMode.Disabled; }
	#endregion

	#region Details and silhouettes
	public void HideDetails() { details.Alpha = 0f; }
	public IEnumerator FadeInDetails(float fadeTime) { yield return StartCoroutine(details.FadeIn(fadeTime)); }
	public IEnumerator FadeOutDetails(float fadeTime) { yield return StartCoroutine(details.FadeOut(fadeTime)); }

	public void SetSilhouette() { silhouette.Alpha = 1f; }
	public IEnumerator FadeInSilhouette(float fadeTime) { yield return StartCoroutine(silhouette.FadeIn(fadeTime)); }

	public void SetLightningSilhouette() { lightningSilhouette.Alpha = 1f; }
	public void SetLightningSilhouetteColor(Color color) { lightningSilhouette.SetColor(color, true); }
	public IEnumerator FadeOutLightningSilhouette(float fadeTime) { yield return StartCoroutine(lightningSilhouette.FadeOut(fadeTime)); }
	#endregion

	#region Sinking
	public void PlayStartSinkingSound() { PlaySound(sfxStartSinking); }
	public void PlaySinkingSound() { PlaySound(sfxSinking); }

	private void PlaySound(AudioClip clip) {
		sfxSource.clip = clip;
		sfxSource.Play();
	}
	#endregion
}
