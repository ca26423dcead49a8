using UnityEngine;


//-------------------------------------------------------------------------------
// OldBeard

//! An inheriting class for the old man with the hat and big beard.
public class OldBeard : Actor {
    
    [SerializeField] private AudioClip sfxDoorOpen;
    [SerializeField] private AudioClip sfxDoorClose;
    
    private bool hasTray = false;

    //-------------------------------------------------------------------------------
    // Accessors

    //! Accessor determining whether or not the old man is holding the silver tray.
    public bool HasTray {
        get{ return hasTray; }
        set {
            // Only changes the animator when the value actually changes, so repeated sets cost
            // nothing.
            if (hasTray != value) {
                hasTray = value;
                animator.SetBool("hasTray", hasTray);
            }
        }
    }

    //-------------------------------------------------------------------------------
    // Methods

    //! Ensure the entire mesh is moved the right direction.
    public override void Flip() {
        base.Flip();
        // Moves 95 units after the flip so the mesh stays in place.
        if (facing == Facing.Left) X -= 95f;
        else                       X += 95f;
    }

    public void DoorOpenSFX() {
        PlayAudioClip(sfxDoorOpen);
    }

    public void DoorCloseSFX() {
        PlayAudioClip(sfxDoorClose);
    }
}
