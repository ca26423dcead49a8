using UnityEngine;


//-------------------------------------------------------------------------------
// Sjoorm

//! An inheriting class for the laughing lady.
public class Sjoorm : Actor {

    //-------------------------------------------------------------------------------
    // Members

    [SerializeField] private AudioClip sfxLaugh;

    //-------------------------------------------------------------------------------
    // Methods

    public void Laugh() {
        // Plays one fixed clip each time; calls do not check for overlap.
        PlayAudioClip(sfxLaugh);
    }
}
