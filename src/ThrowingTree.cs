using UnityEngine;
using SVGImporter;

/// <summary>
/// The uprooted tree the Burly Men float on, drawn in frames: it bends as the jaws close on it,
/// breaks, or loses a branch to become a paddle. It sounds as it lands, rises and settles.
/// </summary>
public class ThrowingTree : Prop {

	[SerializeField] private SVGAsset[] bendFrames; // Unbent first, most bent last
	[SerializeField] private SVGAsset paddleFrame; // The tree once a branch is taken for a paddle
	[SerializeField] private SVGAsset brokenFrame;
	[SerializeField] private AudioClip sfxLand;
	[SerializeField] private AudioClip sfxRise;
	[SerializeField] private AudioClip sfxSettle;
	[SerializeField] private AudioClip sfxBreak;

	// Frames past the unbent one
	public int NumBendFrames { get { return bendFrames.Length - 1; } }

	public void SetFrame(int index) { SVGFile = bendFrames[Mathf.Clamp(index, 0, NumBendFrames)]; }
	public void SetPaddleVersion() { SVGFile = paddleFrame; }

	public void Break() {
		SVGFile = brokenFrame;
		PlayAudioClip(sfxBreak);
	}

	public void PlayLandSound() { PlayAudioClip(sfxLand); }
	public void PlayRiseSound() { PlayAudioClip(sfxRise); }
	public void PlaySettleSound() { PlayAudioClip(sfxSettle); }
}
