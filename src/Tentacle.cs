using UnityEngine;

using System.Collections;
using System.Collections.Generic;

//-------------------------------------------------------------------------------
// Tentacle

//! A class controlling a single player-character Kraken tentacle.
public class Tentacle : Actor {

    //-------------------------------------------------------------------------------
    // Members

    [SerializeField] private bool       isLeftTentacle;
    [SerializeField] private AudioClip[]sfxSlap;
    [SerializeField] private AudioClip[]sfxWithdraw;
    [SerializeField] private AudioClip[]sfxGrab;
    [SerializeField] private AudioClip  sfxRelease;
    [SerializeField] private AudioSource sfxManFallingOnKraken;

    private TouchListener   touchListener;
    private BoxCollider2D   slapCollider;
    private CircleCollider2D    grabCollider;

    private Actor       grabbedMan;
    private bool        grabbingAll             = false;
    private bool        hasGrabbed              = false;
    private bool        isBeingHeld             = false;
    private bool        isBraveHold             = false;
    private bool        isSlapping              = false;
    private bool        waitToWithdraw          = false;
    private IEnumerator ieSlap;
    private string      grabbedName;
    private Vector2     dropPosition;
    private Vector2     landPosition;

    //-------------------------------------------------------------------------------
    // Accessors

    /// Accessor for the men who get grabbed by the tentacle.
    public Actor GrabbedMan { get { return grabbedMan; } }

    /// Accessor for if a man has been grabbed alive by this tentacle.
    public bool HasGrabbed { get { return hasGrabbed; } }

    /// Accessor for if the tentacle is currently being held.
    public bool IsBeingHeld { get { return isBeingHeld; } }

    /// Accessor for if the tentacle is currently slapping.
    public bool IsSlapping { get { return isSlapping; } }

    /// Accessor for determining if the tentacle is hesitating withdraw to finish this slap.
    public bool WaitToWithdraw {
        get { return waitToWithdraw; }
        set { waitToWithdraw = value; }
    }

    /// Accessor for this tentacle's touch listener component.
    public TouchListener TouchListenerComponent { get { return touchListener; } }

    //-------------------------------------------------------------------------------
    // Unity Methods

    protected override void Awake() {
        base.Awake();
        slapCollider = GetComponent<BoxCollider2D>();
        grabCollider = GetComponent<CircleCollider2D>();
        touchListener = GetComponent<TouchListener>();

        // Both colliders start disabled; slapping and grabbing turn them on only while those
        // actions run.
        slapCollider.enabled = false;
        grabCollider.enabled = false;

    }

    protected override void Start() {
        base.Start();
        // The channel registered here is removed in OnDestroy; keep the two calls paired.
        SFXMan.Manager.RegisterChannel(sfxManFallingOnKraken);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        SFXMan.Manager.RemoveChannel(sfxManFallingOnKraken);
    }

    //-------------------------------------------------------------------------------
    // Custom Methods

    public void PlaySlapSound() {
        PlayRandomSound(sfxSlap);
    }

    public void PlayWithdrawSound() {
        PlayRandomSound(sfxWithdraw);
    }

    public void PlayGrabSound() {
        // Stays silent during the final grab of everyone.
        if (!grabbingAll) {
            PlayRandomSound(sfxGrab);
        }
    }

    public void PlayReleaseSound() {
        PlayAudioClip(sfxRelease);
    }

    //! Raise into the picture, awaiting the scene to start.
    public IEnumerator Raise() {
        SetAnimatorTrigger("Raise");
        yield return(StartCoroutine(WaitForAnimationToFinish("Kraken-Tentacle-Raise")));
    }

    //! Slap the ship with an unfortunate man in it.
    public IEnumerator Slap() {
        // Does nothing while a man is held or grabbed, and waits one frame before returning.
        if (!hasGrabbed && !isBeingHeld) { // Will be false if man has been grabbed.
            // Stops an earlier slap so a new one begins from the start.
            if (ieSlap != null) {
                StopCoroutine(ieSlap);
                ieSlap = null;
            }

            ieSlap = CoSlap();
            yield return(StartCoroutine(ieSlap));
            ieSlap = null;
        }
        else yield return(null);
    }

    //! Slap the ship with an unfortunate man in it.
    private IEnumerator CoSlap() {
        isSlapping = true;
        // Setting hasGrabbed to false here means a new slap forgets any earlier grab.
        hasGrabbed = false;
        slapCollider.enabled = true;
        touchListener.focusWhenTouched = true;
        SetAnimatorTrigger("Slap");
        yield return(StartCoroutine(WaitForAnimationToFinish("Kraken-Tentacle-Slap_01a")));

        // Wait for a desired amount of time to withdraw
        yield return(new WaitForSeconds(0.5f));
        // Wait for if the player is going to grab the dude
        while(waitToWithdraw) yield return(null);

        // If not, withdraw from this slap.
        slapCollider.enabled = false;
        // The collider and touch focus stay on only through the slap and the waitToWithdraw
        // period.
        touchListener.focusWhenTouched = false;
        SetAnimatorTrigger("FinishSlap");
        yield return(StartCoroutine(WaitForAnimationToFinish("Kraken-Tentacle-Slap_01b")));
        isSlapping = false;
    }

    //! Grab a man from the water and raising them into the air to be slapped.
    public IEnumerator Grab(Actor burlyMan, string burlyName, bool finalGrab = false) {
        grabbingAll = finalGrab;
        hasGrabbed = true;
        isSlapping = false;
        
        grabbedMan = burlyMan;
        grabbedName = burlyName;
        // A grab can come mid-slap; the Slap trigger is set only if the slap animation is not
        // already playing.
        if (!IsAnimatorState("Kraken-Tentacle-Slap_01a")) SetAnimatorTrigger("Slap");
        SetAnimatorTrigger("Grab" + grabbedName);
        yield return(StartCoroutine(WaitForAnimationToFinish("Kraken-Tentacle-Grab-" + grabbedName)));
        // The grab collider turns on only after the grab animation ends, and Release turns it off
        // again.
        grabCollider.enabled = true;
    }

    //!Wait for the grabbing animation to finish
    public IEnumerator WaitForGrabToFinish() {
        if (hasGrabbed) {
            yield return(StartCoroutine(WaitForAnimationToFinish("Kraken-Tentacle-Grab-" + grabbedName)));
        } else yield return(null);
    }

    public void HideGrabbedMan() {
        // The grabbed man is hidden and turned toward the side he later drops on: right for the
        // left tentacle.
        grabbedMan.Hide();
        if (isLeftTentacle) grabbedMan.FaceDirection(Facing.Right, true);
        else                grabbedMan.FaceDirection(Facing.Left, true);
    }

    //! Release their grasp on the mans.
    public IEnumerator Release(Vector2 droppedWaypoint, Vector2 landWaypoint) {
        grabCollider.enabled = false;
        dropPosition = droppedWaypoint;
        landPosition = landWaypoint;
        SetAnimatorTrigger("Release" + grabbedName);
        SetAnimatorTrigger("Withdraw");
        yield return(StartCoroutine(WaitForAnimationToFinish("Kraken-Tentacle-Recoil-" + grabbedName)));
        // hasGrabbed stays true until the recoil ends, so Slap and Hold keep refusing to start
        // until then.
        hasGrabbed = false;
    }

    public void DropGrabbedMan() {
        StartCoroutine(CoDropGrabbedMan());
    }

    private IEnumerator CoDropGrabbedMan() {
        // Uses the positions stored by Release, so Release must be called before this.
        grabbedMan.Position2D = dropPosition;
        grabbedMan.SetAnimatorBool("InWater", true, true);
        grabbedMan.Show();
        yield return(StartCoroutine(grabbedMan.MoveTo(landPosition, 0.25f)));
        grabbedMan.SetAnimatorBool("InWater", false, true);
        sfxManFallingOnKraken.Play();
        // Two steps of 1/15 second each lift the man 10 units and set him back down, a small
        // bounce after he lands.
        yield return(StartCoroutine(
            grabbedMan.MoveTo(new Vector2(
                landPosition.x, landPosition.y + 10), 1f / 15f)));
        yield return(StartCoroutine(
            grabbedMan.MoveTo(landPosition, 1f / 15f)));
    }

    //! Hold onto a hefty man
    public IEnumerator Hold(bool braveHold = true) {
        if (!hasGrabbed) {
            // A hold during a slap cancels it and resets every flag that CoSlap would otherwise
            // reset at the end.
            if (isSlapping) {                
                if (ieSlap != null) {
                    StopCoroutine(ieSlap);
                    ieSlap = null;
                }


                isSlapping = false;
                slapCollider.enabled = false;
                touchListener.focusWhenTouched = false;
                waitToWithdraw = false;

            }
            isBeingHeld = true;
            isBraveHold = braveHold;
            if (braveHold) {
                SetAnimatorTrigger("BraveHold");
                yield return(StartCoroutine(WaitForAnimatorState("Kraken-Tentacle-BraveHold")));
            } else {
                SetAnimatorTrigger("MenHold");
                yield return(StartCoroutine(WaitForAnimatorState("Kraken-Tentacle-MenHold")));
            }
        }
        else yield return(null);
    }

    public IEnumerator ReleaseHold() {
        SetAnimatorTrigger("ReleaseHold");
        // Waits on the animation of the hold that was started.
        yield return(StartCoroutine(WaitForAnimationToFinish(isBraveHold ? "Kraken-Tentacle-BraveHold" : "Kraken-Tentacle-MenHold")));
        isBeingHeld = false;
    }
}
