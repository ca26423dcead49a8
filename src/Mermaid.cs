using UnityEngine;

using System.Collections;
using System.Collections.Generic;

//-------------------------------------------------------------------------------
// Mermaid

//! An inheriting class for diving mermaids.
public class Mermaid : Actor {
    [SerializeField] private AudioClip[] sfxMermaidAppear;
    [SerializeField] private AudioClip[] sfxMermaidDisappear;
    [SerializeField] private AudioClip[] sfxMermaidSwim;

    /// <summary>
    /// Shared by every mermaid; CoDive copies it into the dive waypoint each time, so a change
    /// takes effect on the next dive.
    /// </summary>
    private static float diveY;
    private bool     atHighWaypoint = false;
    private bool     hasRisen       = false;
    private bool     isDiving       = false;
    private IEnumerator ieDiveRise;
    private Vector2  diveWaypoint;
    private Vector2  risenWaypoint;
    private Vector2  risenHighWaypoint;

    // Accessors

    //! Static member dictating the Y position of the high diving position.
    public static float DiveY { get { return diveY; } set { diveY=value; } }

    //! Accessor for whether or not the mermaid is at the high water level.
    public bool AtHighWaypoint { get { return atHighWaypoint; } }

    //! Accessor for whether or not the mermaid has entered the scene.
    public bool HasRisen { get { return hasRisen; } }

    //! Accessor for the mermaid's water level waypoint.
    public Vector2 RisenWaypoint { get { return risenWaypoint; } }

    //! Accessor for the mermaid's high water level waypoint.
    public Vector2 RisenHighWaypoint { get { return risenHighWaypoint; } }

    //-------------------------------------------------------------------------------
    // Methods

    //! Set up the mermaid's waypoints based on her position.
    protected override void Start() {
        base.Start();
        // The water level is fixed at -537 and only X comes from the placed position, so every
        // mermaid rises to the same height.
        risenWaypoint  = new Vector2(X, -537);
        // The high waypoint sits 50 units above the water level, for example -537 becomes -487.
        risenHighWaypoint  = risenWaypoint;
        risenHighWaypoint.y += 50;

        // The dive waypoint keeps this X; its Y is overwritten with DiveY when each dive starts.
        diveWaypoint   = risenWaypoint;
        Hide(); // Mermaid starts hidden until she appears.
    }

    //! Set the mermaid in her rest pose without doing any fancy animations.
    public void SetRisen(bool risenHigh = false) {
        // Snaps to the waypoint with no animation or sound, and still sets hasRisen so a later
        // Dive behaves normally.
        if(!risenHigh) Position2D = risenWaypoint;
        else           Position2D = risenHighWaypoint;
        hasRisen = true;
        atHighWaypoint = risenHigh;
        Show();
        // Undoes the -1 Y scale that DiveComplete applies, as CoRise does.
        if (LocalYScale < 0f) LocalYScale = 1f;
    }

    //! Rise onto the stage at the default water level with a default time.
    public IEnumerator Rise(bool riseHigh = false) {
        if (!riseHigh) {
            yield return(StartCoroutine(Rise(
                Vector2.Distance(Position2D, risenWaypoint) / moveSpeed,
                false,
                true)));
        } else {
            yield return(StartCoroutine(Rise(
                Vector2.Distance(Position2D, risenHighWaypoint) / moveSpeed,
                true,
                true)));
        }
    }
    //! Rise onto the stage at the default water level.
    public IEnumerator Rise(float riseTime, bool riseHigh = false, bool playSound = true) {
        // Stops any running rise or dive first, so the two coroutines never move the mermaid at
        // the same time.
        if (ieDiveRise != null) {
            StopCoroutine(ieDiveRise);
            ieDiveRise = null;
        }

        ieDiveRise = CoRise(riseTime, riseHigh, playSound);
        yield return StartCoroutine(ieDiveRise);
        ieDiveRise = null;
    }

    //! Rise onto the stage at the default water level.
    private IEnumerator CoRise(float riseTime, bool riseHigh = false, bool playSound = true) {
        while (isDiving) yield return(null);

        // These flags are set before the move finishes, so callers see the new state while she is
        // still rising.
        hasRisen = true;
        atHighWaypoint = riseHigh;

        Show();
        // Undoes the -1 Y scale that DiveComplete applies for the underwater pass.
        if (LocalYScale < 0f) LocalYScale = 1f;
        if (playSound) PlayRandomSound(sfxMermaidAppear);
        if (!riseHigh) {
            // Mermaid is already on the screen; just move instead of rising.
            if (Mathf.Approximately(Y, risenHighWaypoint.y)) riseTime = 0.5f;
            yield return(StartCoroutine(WalkTo(risenWaypoint, riseTime)));
        } else {
            // Mermaid's high waypoint is already on the screen.
            if (Mathf.Approximately(Y, risenWaypoint.y)) riseTime = 0.5f;
            yield return(StartCoroutine(WalkTo(risenHighWaypoint, riseTime)));
        }
    }

    //! Dive underwater with a default time.
    public IEnumerator Dive() {
        // Cancels a rise in progress; a dive begun partway through a rise starts from wherever she
        // stopped.
        if (ieDiveRise != null) {
            StopCoroutine(ieDiveRise);
            ieDiveRise = null;
        }

        ieDiveRise = CoDive();
        yield return StartCoroutine(ieDiveRise);
        ieDiveRise = null;
    }
    //! Dive underwater.
    private IEnumerator CoDive() {
        hasRisen = false;
        atHighWaypoint = false;

        // Reassure the mermaid's waypoint is where it should be.
        diveWaypoint.y = diveY;
        PlayRandomSound(sfxMermaidDisappear);
        SetAnimatorTrigger("Dive");
        // Set before the wait below; only DiveComplete clears it, so the dive stalls until that is
        // called.
        isDiving = true;
        while (isDiving) yield return(null);
        yield return(StartCoroutine(WalkTo(
            diveWaypoint, 
            Vector2.Distance(Position2D, diveWaypoint) / moveSpeed,
            CoHide()))
        );
    }

    /// <summary>
    /// Clears isDiving, which releases both CoDive and any CoRise waiting for the dive to end.
    /// Flipping Y scale and dropping 30 units must happen before the walk to the dive waypoint.
    /// </summary>
    public void DiveComplete() {
        LocalYScale  = -1f;
        Y -= 30;
        isDiving = false;
        SetAnimatorBool("Walk", true, false, 0f);
    }

    public void FloatMovement(float floatAmount) {
        Y += floatAmount;
    }
}
