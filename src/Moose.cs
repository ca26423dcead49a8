/*
 * Moose prop with chew and toss sounds, plus a head-toss animation that waits for audio to finish
 * before returning to the chew loop.
 */
using UnityEngine;
using System.Collections;

public class Moose : Prop
{
    // inspector
    [SerializeField] private AudioClip[] sfxMooseChew;
    [SerializeField] private AudioClip sfxMooseToss;

    // flags
    private bool isTossing;

    // public properties
    public bool IsTossing {
        get {
            return isTossing;
        }
    }

    // public interface
    public void PlayChewSound() {
        PlayRandomSound(sfxMooseChew);
    }

    public void PlayTossSound() {
        PlayAudioClip(sfxMooseToss, false);
    }

    /// <summary>
    /// IsTossing stays true through the animation and any remaining audio, and clears only after
    /// chewing resumes.
    /// </summary>
    public IEnumerator TossHead() {
        isTossing = true;
        yield return StartCoroutine(CoPlayAnimation("Moose-Toss", false));
        while (IsPlayingAudio) {
            yield return null;
        }
        PlayAnimation("Moose-Chew", false);
        isTossing = false;
    }
}
