/*
 * Runs this room's cutscenes and the waterfall puzzle. OnEnter either plays Scene_UdrostIntro or
 * rebuilds the end-of-intro state directly, and both paths finish by starting WaterfallControl.
 * WaterfallControl turns mask drags into waterfall movement until the falls are open. It then
 * starts Scene_FossegrimReveal if roomState["raftRevealed"] is unset, or Scene_FossegrimRedux
 * otherwise. The reveal sets that flag, shows the raft and restarts WaterfallControl. Touching the
 * raft runs Scene_TheRaft, while opening the falls a second time sinks the Udrost, and both
 * endings move on to "Sjoorm Encounter" with different flags. hasPreviouslyVisitedUdrost, set in
 * OnEnter, picks the dialogue branch in each scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TheUdrost : Room {

    // Inspector Variables
    [SerializeField]
    private bool introComplete = false;
    [SerializeField]
    private bool raftRevealed = false;
    [SerializeField]
    private Color introSilhouetteColor;
    [SerializeField]
    private Prop depthGradient;
    [SerializeField]
    private KrakenUdrost kraken;
    [SerializeField]
    private Udrost udrost;
    [SerializeField]
    private Waterfall waterfall;
    [SerializeField]
    private Prop largeWaterDrops;
    [SerializeField]
    private Prop smallWaterDrops;
    [SerializeField]
    private Fossegrim fossegrim;
    [SerializeField]
    private Prop raft;
    [SerializeField]
    private SeaWater water;
    [SerializeField]
    private SeaWater narrativeWater;
    [SerializeField]
    private Color waveSinkColor;
    [SerializeField]
    private Prop sun;
    [SerializeField]
    private Prop udrostCave;
    [SerializeField]
    private Prop underwaterOverlayFG;
    [SerializeField]
    private Prop underwaterOverlayBG;
    [SerializeField]
    private Prop sky;
    [SerializeField]
    private Color nightSkyColor;
    [SerializeField]
    private AudioClip sfxAwkwardCough;
    [SerializeField]
    private AudioClip sfxRaftBob;
    [SerializeField]
    private AudioClip[] sfxRaftFootsteps;
    [SerializeField]
    private AudioClip sfxRumble;
    [SerializeField]
    private AudioClip sfxOpenSeaAmbience;
    [SerializeField]
    private AudioClip sfxOpenSeaNightAmbience;
    [SerializeField]
    private AudioClip sfxUnderwaterAmbience;
    [SerializeField]
    private AudioClip[] sfxRaftPaddling;
    [SerializeField]
    private AudioClip mxKrakenOutro;
    [SerializeField]
    private AudioClip mxWaterfall;
    [SerializeField]
    private AudioClip mxGiftReveal;
    [SerializeField]
    private AudioClip mxGiftRevealConversation;
    [SerializeField]
    private AudioClip mxAngry;
    [SerializeField]
    private AudioClip mxNight;
    [SerializeField]
    private AudioClip mxUnderwater;

    //Local Variables
    private Actor steadyBeard;
    private Actor braveBeard;
    private Actor hastyBeard;
    private bool hasPreviouslyVisitedUdrost;
    /// <summary>
    /// Set in Start to a quarter of the default music volume. WaterfallControl raises the waterfall
    /// music from this level up to the default as the falls open.
    /// </summary>
    private float waterfallMXVolume;

    //Waypoints
    private float cameraCloseScale = 1f/4f;
    private Vector2 cameraUdrostWaterfallWaypoint = new Vector2(455.5f, -307f);
    private Vector2 cameraUdrostSinkWaypoint = new Vector2(455.5f, 0f);
    /// <summary>
    /// X is written relative to 768 and Y is -2280 + 1837.6 = -442.4, so the first entry is (175,
    /// -442.4). SetPositions assigns these to the three burly men.
    /// </summary>
    private Vector2[] burlyMenUdrostExteriorWaypoints = new Vector2[] { new Vector2(768f - 593f, -2280 + 1837.6f), new Vector2(768f - 682.75f, -2280 + 1837.6f), new Vector2(768f + 73, -2280 + 1837.6f) };
    private Vector2[] burlyMenUdrostWaterfallWaypoints = new Vector2[] { new Vector2(768f - 381, -2280 + 1837.6f), new Vector2(768f - 448, -2280 + 1837.6f), new Vector2(768f - 176, -2280 + 1837.6f) };
    /// <summary>
    /// Differs from the previous array only in its third entry, 524.65 instead of 592. Every raft
    /// boarding in HopOntoRaft starts by walking to this entry, which is also where hastyBeard
    /// stands once the raft is revealed.
    /// </summary>
    private Vector2[] burlyMenUdrostWaterfallRaftWaypoints = new Vector2[] { new Vector2(768f - 381, -2280 + 1837.6f), new Vector2(768f - 448, -2280 + 1837.6f), new Vector2(768f - 243.35f, -2280 + 1837.6f) };
    /// <summary>
    /// Local coordinates inside the raft, used after HopOntoRaft parents the actors to it. Index 0
    /// is steadyBeard's slot, 1 is braveBeard's and 2 is hastyBeard's, and index 1 is also the
    /// landing spot for everyone.
    /// </summary>
    private Vector2[] burlyMenRaftWaypoints = new Vector2[] { new Vector2(-26, 207), new Vector2(-347, 207), new Vector2(214, 207) };
    /// <summary>
    /// World point where actors leave the rock, (555, -415). HopOntoRaft converts it to UI space.
    /// </summary>
    private Vector2 burlyRaftJumpWaypoint = new Vector2(555, -2280 + 1865);

    /// <summary>
    /// base.Start runs first so that the inherited burlyMen, burlyMask and managers are ready
    /// before they are configured here.
    /// </summary>
    protected override void Start() {
        base.Start();

        // Each raft touch starts Scene_TheRaft. That scene disables input as its first step.
        raft.GetComponent<TouchListener>().OnTouch = OnTouch_Raft;
        waterfallMXVolume = mxMan.DefaultVolume * 0.25f;

        // The waterfall and raft start invisible, and narrativeWater stays off until the sinking
        // scene swaps it in for water.
        waterfall.Alpha = 0f;
        fossegrim.Enable();
        raft.Alpha = 0f;
        narrativeWater.Disable();

        steadyBeard = burlyMen.SteadyBeard;
        braveBeard = burlyMen.BraveBeard;
        hastyBeard = burlyMen.HastyBeard;

        burlyMen.SetAnimatorBool("IsSilhouette", true);
        // Cuts the group's walking speed to 15%. HopOntoRaft divides by 0.15 to recover the
        // original speed for actors on the raft.
        burlyMen.MoveSpeed *= 0.15f;

        // The mask neither steers the burly men nor the camera here. WaterfallControl reads its
        // touch and drag data itself.
        burlyMask.controllingBurlyMen = false;
        burlyMask.controllingCamera = false;
        burlyMask.processTouchButDisableDrag = true;
    }

    protected override void OnEnter() {
        base.OnEnter();

        // Runs before roomState is read, so in test builds the inspector flags can force the
        // shortcut branch below.
        if (burlyEngine.TestBuild) {
            DebugOptions();
        }

        // A visit to either ending counts as a return visit. This switches to the UDIR/FRRP
        // dialogue and skips the first-visit kraken sequence.
        if ((bool)stateMan.VisitedPaths["udrostRaft"] || (bool)stateMan.VisitedPaths["udrostSink"]) {
            hasPreviouslyVisitedUdrost = true;
        }
        
        if (!(bool)roomState["introComplete"]) {
            StartCoroutine(Scene_UdrostIntro());
        }
        else {
            //DEBUG SHORTCUT
            sun.Disable();
            kraken.Disable();
            udrost.Disable();
            water.Disable();
            depthGradient.Hide();
            waterfall.Alpha = 1f;
            fossegrim.Enable();
            udrostCave.Enable();
            waterfall.PlayWaterfallSound();
            // With the raft already revealed, hastyBeard starts at the raft edge (the third raft
            // waypoint) instead of the plain waterfall spot.
            if ((bool)roomState["raftRevealed"]) { // DEBUG
                raft.Alpha = 1f;
                dxOverlay.Z = 550;
                burlyMen.SetPositions(burlyMenUdrostWaterfallRaftWaypoints);
            }
            else {
                burlyMen.SetPositions(burlyMenUdrostWaterfallWaypoints);
            }
            dxOverlay.SetColor(introSilhouetteColor);
            dxOverlay.Alpha = 0f;
            dxOverlay.Z = 550;
            hastyBeard.FaceDirection(Actor.Facing.Left);
            burlyMen.SetColor(maskColor);
            camera.Position2D = cameraUdrostWaterfallWaypoint;
            // Multiplies whatever size the camera has on entry, giving the same zoom that the
            // intro reaches through PanAndZoomTo.
            camera.OrthographicSize *= cameraCloseScale; 
            inputMan.SetLayerMaskToDefaultPlusUI();
            mxMan.Play(mxWaterfall, waterfallMXVolume, true, true);
            // The waterfall music and WaterfallControl are started here just as at the end of the
            // intro, so both paths lead into the same puzzle.
            StartCoroutine(WaterfallControl());
        }
    }

    /// <summary>
    /// HopOntoRaft reparents actors to the raft at 0.6 scale. This moves any such actor back under
    /// burlyMen and resets its scale to 1.
    /// </summary>
    protected override void OnExit() {
        base.OnExit();
        if (steadyBeard.Parent != burlyMen.Transform) {
            steadyBeard.SetParent(burlyMen.Transform);
            steadyBeard.LocalScale2D = Vector2.one;
        }
        if (braveBeard.Parent != burlyMen.Transform) {
            braveBeard.SetParent(burlyMen.Transform);
            braveBeard.LocalScale2D = Vector2.one;
        }
        if (hastyBeard.Parent != burlyMen.Transform) {
            hastyBeard.SetParent(burlyMen.Transform);
            hastyBeard.LocalScale2D = Vector2.one;
        }

        // Undoes the layer 5 that HopOntoRaft gives actors on the raft.
        burlyMen.Layer = 9;
        inputMan.SetLayerMaskToDefault();
    }

    private void OnTouch_Raft(TouchInfo touch) {
        StartCoroutine(Scene_TheRaft());
    }

    private void DebugOptions() {
        if (introComplete) {
            roomState["introComplete"] = introComplete;
        }
        if (raftRevealed) {
            roomState["raftRevealed"] = raftRevealed;
        }
    }

    /// <summary>
    /// Builds the event before the callers set VisitedPaths, so the "previously" entries still hold
    /// the values from earlier cycles. The sink flag is always the negation of tookRaft.
    /// </summary>
    private void SendAnalyticsEvent(bool tookRaft = false) {
        analyticsEventData = new Dictionary<string, object> {
                { "leftWithRaftThisCycle", tookRaft },
                { "sankUnderwaterThisCycle", !tookRaft },
                { "previouslyLeftWithRaft", stateMan.GetValue("VisitedPaths", "udrostRaft")},
                { "previouslySankUnderwater", stateMan.GetValue("VisitedPaths", "udrostSink")}
            };
        stateMan.AnalyticsEvent("finishedTheUdrost", analyticsEventData);
    }

    // Called by Room Base
    void StartMusic() {
    }

    // Called by Room Base
    protected override IEnumerator EnterNarrative() {
        yield return StartCoroutine(base.EnterNarrative());
    }

    // Called by Room Base
    protected override IEnumerator ExitNarrative() {
        yield return StartCoroutine(base.ExitNarrative());
    }

    /// <summary>
    /// Polls once per frame until the waterfall reports open. The music volume follows PctOpen even
    /// on frames when input is inactive.
    /// </summary>
    private IEnumerator WaterfallControl() {
        AudioSource waterfallChannel = mxMan.GetChannel(mxWaterfall);
        MaskHalf leftMask = burlyMask.MaskLeft;
        MaskHalf rightMask = burlyMask.MaskRight;

        bool waterfallCapturedTouch = false;
        bool leftSideHasMovedOut = false;
        bool rightSideHasMovedOut = false;

        // Turns input back on, which also ends the DisableInput of any scene that restarts this
        // coroutine.
        inputMan.EnableInput();

        while (!waterfall.IsOpen) {
            if (inputMan.InputActive) {
                if (burlyMask.CapturedTouch) {
                    if (!waterfallCapturedTouch) {
                        // A touch counts for the waterfall only if it began on one of the two mask
                        // halves.
                        if (burlyMask.TouchedMask == leftMask || burlyMask.TouchedMask == rightMask)
                        {
                            waterfallCapturedTouch = true;
                        }
                    }
                    // Once one side has moved outward, every later drag follows that side's sign
                    // until release. Example: on the right half, a drag of +8 sets
                    // rightSideHasMovedOut and calls MoveBy(-8, false), and a following drag of -3
                    // then calls MoveBy(3, false).
                    if (waterfallCapturedTouch && inputMan.InputPhase == TouchPhase.Moved) {
                        if (leftSideHasMovedOut) {
                            waterfall.MoveBy(burlyMask.DragDistance);
                        }
                        else if (rightSideHasMovedOut) {
                            waterfall.MoveBy(-burlyMask.DragDistance, false);
                        }
                        else if (burlyMask.DragDistance < 0) {
                            if (burlyMask.TouchedMask == leftMask) {
                                leftSideHasMovedOut = true;
                                waterfall.MoveBy(burlyMask.DragDistance);
                            }
                            else if (burlyMask.TouchedMask == rightMask) {
                                waterfall.MoveBy(-burlyMask.DragDistance, false);
                            }
                        }
                        else if (burlyMask.DragDistance > 0) {
                            if (burlyMask.TouchedMask == rightMask) {
                                rightSideHasMovedOut = true;
                                waterfall.MoveBy(-burlyMask.DragDistance, false);
                            }
                            else if (burlyMask.TouchedMask == leftMask) {
                                waterfall.MoveBy(burlyMask.DragDistance);
                            }
                        }
                    }
                }
                else if (waterfallCapturedTouch || inputMan.InputPhase == TouchPhase.Ended) {
                    waterfallCapturedTouch = false;
                    leftSideHasMovedOut = false;
                    rightSideHasMovedOut = false;
                    StartCoroutine(waterfall.CloseFalls());
                }
            }
            // Mathf.Lerp clamps PctOpen to 0..1. For example, 0.5 gives 0.25 + 0.5 × 0.75 = 0.625
            // of the default volume.
            waterfallChannel.volume = Mathf.Lerp(waterfallMXVolume, mxMan.DefaultVolume, waterfall.PctOpen);
            yield return null;
        }
        // The first full opening runs the reveal. Any opening after roomState["raftRevealed"] has
        // been set runs the sinking scene instead.
        if (!(bool)roomState["raftRevealed"]) {
            StartCoroutine(Scene_FossegrimReveal());
        }
        else {
            StartCoroutine(Scene_FossegrimRedux());
        }
    }

    /// <summary>
    /// Moves an actor from the world onto the raft, which is drawn in UI space. index selects the
    /// actor's raft slot, and index 1 is the last to board.
    /// </summary>
    private IEnumerator HopOntoRaft(Actor actor, int index) {
        yield return StartCoroutine(actor.WalkTo(burlyMenUdrostWaterfallRaftWaypoints[2]));
        actor.SetAnimatorBool("InWater", true);
        actor.SetAnimatorBool("Walk", true);
        // The leap takes 1/15 s. The walk animation stays on while the InWater state is set for
        // the jump.
        yield return StartCoroutine(actor.MoveTo(burlyRaftJumpWaypoint, 1f / 15f, false));
        actor.Layer = 5;
        actor.SetParent(raft, false);
        actor.LocalScale2D = new Vector2(0.6f, 0.6f);
        // World point to screen point with the main camera, then to world with the UI camera, so
        // the actor keeps its on-screen place after reparenting.
        actor.Position2D = uiCamera.Camera.ScreenToWorldPoint(camera.MainCamera.WorldToScreenPoint(burlyRaftJumpWaypoint));
        actor.LocalZ = -10f;
        // Undoes the 15% scaling from Start and applies 60% to match the 0.6 scale. Example: an
        // original speed of 100 gives 15 for the group and 60 for this actor.
        actor.MoveSpeed = burlyMen.MoveSpeed / 0.15f * 0.60f;

        yield return StartCoroutine(actor.MoveToLocal(burlyMenRaftWaypoints[1], 0.1f));
        StartCoroutine(BobRaftWhenActorBoards(index == 1));
        actor.SetAnimatorBool("InWater", false);
        actor.SetFootsteps(sfxRaftFootsteps);
        if (index != 1) {
            actor.SetAnimatorBool("Walk", true);
            StartCoroutine(actor.MoveToLocal(
                burlyMenRaftWaypoints[index], Vector2.Distance(actor.LocalPosition2D, burlyMenRaftWaypoints[index]) / actor.MoveSpeed));
            yield return StartCoroutine(actor.TransitionToColor(introSilhouetteColor, actor.MoveTime));
            actor.Rest();
        }
        else {
            actor.Rest();
        }
    }

    /// <summary>
    /// Each boarding sinks the raft 12 and raises it 2, a net drop of 10. The final bob skips the
    /// rise, so three bobs that don't overlap leave the raft 32 lower.
    /// </summary>
    private IEnumerator BobRaftWhenActorBoards(bool finalBob = false) {
        yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y - 12f), 0.1f, burlyCurves.EaseOut));
        if (!finalBob) {
            yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y + 2f), 0.1f, burlyCurves.EaseIn));
        }
    }

    /// <summary>
    /// The mask moves in UI space, so each frame its position is mapped to main-camera world space.
    /// The loop ends when the mask stops, and Scene_TheRaft also stops it.
    /// </summary>
    private IEnumerator MoveWaterfallWithMask() {
        while (burlyMask.IsMoving) {
            waterfall.Position2D = camera.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(burlyMask.Position));
            yield return null;
        }
    }

    /// <summary>
    /// Prepares the exterior shot with the overlay opaque and the mask hidden. The raft, cave and
    /// Fossegrim stay off until the reveal.
    /// </summary>
    private IEnumerator Scene_UdrostIntro() {
        raft.Disable();
        fossegrim.Disable();
        udrostCave.Disable();
        water.SetToDXState();
        kraken.Enable();
        udrost.Enable();
        udrost.RaisedMode();
        dxOverlay.Alpha = 1f;
        burlyMask.Alpha = 0f;

        dxMan.SetColor(maskColor);
        burlyMen.SetPositions(burlyMenUdrostExteriorWaypoints);
        braveBeard.Position2D = new Vector2(741.5f, 14f);
        burlyMen.SetColor(introSilhouetteColor);
        mxMan.Play(mxKrakenOutro, false);

        sun.Enable();
        // Starts the sun half its height above a Y equal to the camera's orthographic size, then
        // moves it over 10 s while the opening lines play.
        sun.Y = camera.OrthographicSize + sun.Height * 0.5f;
        StartCoroutine(sun.MoveTo(new Vector2(455.5f, 192f), 10f, burlyCurves.EaseInOut));
        // Arriving from any room other than TheKraken starts the open-sea ambience here.
        if (stateMan.PreviousRoom != "TheKraken") {
            StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.4f, defaultFadeTime, true));
        }

        if (hasPreviouslyVisitedUdrost) {
            yield return StartCoroutine(dxMan.Say("UDIR_0001", false, true));
            yield return StartCoroutine(dxMan.Say("UDIR_0002", false, true));
        }
        else {
            yield return StartCoroutine(dxMan.Say("UDIN_0001", false, true));
            yield return StartCoroutine(dxMan.Say("UDIN_0002", false, true));
        }

        // Waits out the full 10 s sun move even if the lines finished earlier.
        while (sun.IsMoving) {
            yield return null;
        }
        yield return StartCoroutine(sun.FadeOut());
        yield return new WaitForSeconds(0.2f);


        if (hasPreviouslyVisitedUdrost) {
            kraken.Hide();
            burlyMen.SetPositions(burlyMenUdrostExteriorWaypoints);
            hastyBeard.FaceDirection(Actor.Facing.Left, false);
            // camera.X jumps to udrost.X below, so shifting the sun by the same offset keeps it in
            // the same place on screen.
            sun.X += udrost.X - camera.X;
        }
        else {
            // First visit: only braveBeard stays visible, in front, and the Udrost is disabled so
            // that it can appear while the kraken dives.
            steadyBeard.Hide();
            hastyBeard.Hide();
            braveBeard.Z = 50f;
            udrost.Disable();
        }
        camera.X = udrost.X;

        // Halved here, then doubled back through FadeSoundTo when the men walk to the waterfall.
        waterfall.Volume *= 0.5f;
        if (hasPreviouslyVisitedUdrost) {
            kraken.PlaySwimmingSound();
            StartCoroutine(kraken.FadeOutSound(5f, true));
        }
        StartCoroutine(waterfall.FadeInSound(defaultFadeTime));
        yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));


        if (!hasPreviouslyVisitedUdrost) {
            yield return StartCoroutine(dxMan.Say("UDIN_0003"));

            // Jumping onto the rock
            Vector2[] jumpPath = new Vector2[] { new Vector2(796, 41), new Vector2(831.5f, burlyMenUdrostExteriorWaypoints[1].y)};
            braveBeard.CancelIdle();
            braveBeard.SetAnimatorBool("InWater", true, false);
            braveBeard.SetAnimatorBool("Walk", true);
            // Animator speed 0 freezes the jump pose during the two scripted moves, and speed is
            // set back to 1 on landing.
            braveBeard.SetAnimatorSpeedMultiplier(0f);
            kraken.PlayJumpingOffSound();
            yield return StartCoroutine(braveBeard.MoveTo(jumpPath[0], 1f / 6f, false));
            braveBeard.LocalZ = 100;
            yield return StartCoroutine(braveBeard.MoveTo(jumpPath[1], 0.5f, false));
            braveBeard.SetAnimatorBool("InWater", false, false);
            braveBeard.SetAnimatorBool("Walk", false);
            braveBeard.SetAnimatorSpeedMultiplier(1f);
            burlyMen.SetPositions(burlyMenUdrostExteriorWaypoints);
            burlyMen.Z = initialBurlyPosition.z;
            steadyBeard.Show();
            steadyBeard.LocalZ = 200f;
            hastyBeard.Show();
            hastyBeard.LocalZ = 0f;
            StartCoroutine(burlyMen.FaceDirection(Actor.Facing.Right, false));
            hastyBeard.FaceDirection(Actor.Facing.Left, false);

            // The Kraken shall obey!
            kraken.OpenEyes();

            yield return new WaitForSeconds(0.3f);
            kraken.PlaySwimmingSound();
            yield return StartCoroutine(kraken.MoveTo(new Vector2(kraken.X, kraken.Y + 60f), 1f, false));
            kraken.FaceCamera();
            yield return new WaitForSeconds(1f);
            kraken.StopSound();
            StartCoroutine(dxMan.Say("UDIN_0004"));
            yield return new WaitForSeconds(0.75f);
            kraken.Salute();
            yield return new WaitForSeconds(1.5f);
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        // If the kraken music has already stopped, its channel is just emptied; otherwise it fades
        // out over 4 s.
        if(mxMan.IsPlayingClip(mxKrakenOutro)) {
            StartCoroutine(mxMan.FadeOut(mxKrakenOutro, 4f, true, true));
        } else {
            mxMan.EmptyChannel(mxKrakenOutro);
        }

        // For first time visits, raise the udrost
        if (!hasPreviouslyVisitedUdrost) {
            kraken.PlaySwimmingSound();
            float krakenStartY = kraken.Y;
            StartCoroutine(kraken.MoveTo(new Vector2(kraken.X, -1950f), 4f / 3f));
            StartCoroutine(kraken.FadeOutSound(kraken.MoveTime, false));

            // The Udrost is enabled once the kraken has dropped 40 units on its 4/3 s dive to Y
            // -1950, so the Udrost rises as the kraken sinks.
            while (kraken.Y > krakenStartY - 40f) {
                yield return null;
            }

            udrost.Enable();

            while (kraken.IsMoving) {
                yield return null;
            }

            yield return new WaitForSeconds(7f / 6f);
            kraken.Disable();
        }

        // Fades in to half of the reduced level, which is 1/8 of the default volume, over 7 s.
        StartCoroutine(mxMan.FadeIn(mxWaterfall, waterfallMXVolume * 0.5f, 7f, true));

        // Ends at once if the kraken music channel was emptied above.
        while (mxMan.IsPlayingClip(mxKrakenOutro)) {
            yield return null;
        }

        if (hasPreviouslyVisitedUdrost) {
            yield return StartCoroutine(dxMan.Say("UDIR_0003", true));
        }
        else {
            yield return new WaitForSeconds(2f);
            yield return StartCoroutine(dxMan.Say("UDIN_0005", true));
        }

        // Prepare for the reveal
        udrost.LowerWaterfall.Z = 50f;
        
        // The walk, colour change, ambience fade, duck, sound fade and camera pan all use
        // burlyMen.MoveTime, so they run together. The zoom target is the current size × 1/4.
        StartCoroutine(burlyMen.WalkTo(burlyMenUdrostWaterfallWaypoints, true));
        StartCoroutine(burlyMen.TransitionToColor(maskColor, burlyMen.MoveTime));
        StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, burlyMen.MoveTime, true, true));
        StartCoroutine(mxMan.Duck(mxWaterfall, waterfallMXVolume, burlyMen.MoveTime));
        StartCoroutine(waterfall.FadeSoundTo(waterfall.Volume * 2f, burlyMen.MoveTime));
        yield return StartCoroutine(camera.PanAndZoomTo(cameraUdrostWaterfallWaypoint, camera.OrthographicSize * cameraCloseScale, burlyMen.MoveTime));
        while (burlyMen.IsMoving) {
            yield return null;
        }
        hastyBeard.FaceDirection(Actor.Facing.Left, true);
        StartCoroutine(depthGradient.FadeOut(defaultFadeTime));
        StartCoroutine(udrost.LowerWaterfall.FadeOut(defaultFadeTime));
        StartCoroutine(waterfall.FadeIn(defaultFadeTime));
        yield return StartCoroutine(burlyMask.FadeIn(defaultFadeTime));


        // Play the Reveal
        if (hasPreviouslyVisitedUdrost) {
            kraken.Disable();
        }
        dxMan.SetColor(textColor);
        udrost.LowerWaterfall.Alpha = 1f;
        udrost.LowerWaterfall.LocalZ = 50f;
        udrost.Disable();
        depthGradient.Hide();
        fossegrim.Enable();
        udrostCave.Enable();
        StartCoroutine(WaterfallControl());
    }

    /// <summary>
    /// Input stays off for the whole scene, and WaterfallControl turns it back on at the end. The
    /// falls are forced open and faded out under the silhouette overlay.
    /// </summary>
    private IEnumerator Scene_FossegrimReveal() {
        inputMan.DisableInput();
        waterfall.SetToOpen();
        dxOverlay.SetColor(introSilhouetteColor);
        dxOverlay.Alpha = 0f;
        dxOverlay.Z = 550;
        StartCoroutine(waterfall.FadeOut(defaultFadeTime));
        StartCoroutine(largeWaterDrops.FadeOut(defaultFadeTime));
        StartCoroutine(smallWaterDrops.FadeOut(defaultFadeTime));
        StartCoroutine(burlyMask.TransitionMaskColor(introSilhouetteColor, defaultFadeTime));
        yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));

        // Reveal
        if (hasPreviouslyVisitedUdrost) {
            fossegrim.RaiseArms(collectedFiddle: false);
            StartCoroutine(dxMan.Say("FRRP_0001", false, true));
            yield return StartCoroutine(dxMan.WaitForCompleteLine());
            StartCoroutine(mxMan.FadeOut(mxWaterfall, 0.5f));
            mxMan.Play(mxGiftReveal, false);
            fossegrim.PushArms(animate: true);
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            yield return new WaitForSeconds(1f);
        } else {
            yield return StartCoroutine(dxMan.Say("FGRV_0001", false, true));
        }

        // First Conversation
        if (hasPreviouslyVisitedUdrost) {
            fossegrim.LookDown();
            StartCoroutine(mxMan.FadeIn(mxGiftRevealConversation, 4f, true));
            StartCoroutine(dxMan.Say("FRRP_0002", false, true));
            yield return StartCoroutine(fossegrim.HideFiddle());
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            fossegrim.LowerArms();
            yield return StartCoroutine(dxMan.Say("FRRP_0003", false, true));
            StartCoroutine(dxMan.Say("FRRP_0004", true, true));
            yield return StartCoroutine(dxMan.WaitForPause());
            fossegrim.SnapFingers();
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        } else {
            yield return StartCoroutine(dxMan.Say("FGRV_0002", false, true));
            StartCoroutine(dxMan.Say("FGRV_0003", false, true));
            yield return StartCoroutine(dxMan.WaitForPause());

            StartCoroutine(mxMan.FadeOut(mxWaterfall, 0.5f));
            mxMan.Play(mxGiftReveal, false);
            fossegrim.RaiseArms(collectedFiddle: true);
            // Waits until the fiddle is actually shown before waiting for the line to finish.
            while (!fossegrim.FiddleVisible) {
                yield return null;
            }

            yield return StartCoroutine(dxMan.WaitForLineToFinish());

            yield return StartCoroutine(dxMan.Say("FGRV_0004", false, true));
               
            mxMan.Play(mxGiftReveal, false);
            StartCoroutine(dxMan.Say("FGRV_0005", false, true));

            fossegrim.PushArms(animate: false);
            yield return StartCoroutine(dxMan.WaitForCompleteLine());
            hastyBeard.PlayAudioClip(sfxAwkwardCough, false);

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            StartCoroutine(mxMan.FadeIn(mxGiftRevealConversation, 4f, true));
            yield return new WaitForSeconds(2f);
            fossegrim.LookDown();
            yield return StartCoroutine(dxMan.Say("FGRV_0006", false, true));
            StartCoroutine(dxMan.Say("FGRV_0007", false, true));
            yield return StartCoroutine(fossegrim.HideFiddle());
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            fossegrim.LowerArms();
            yield return StartCoroutine(dxMan.Say("FGRV_0008", false, true));
            StartCoroutine(dxMan.Say("FGRV_0009", true, true));
            yield return StartCoroutine(dxMan.WaitForPause());
            fossegrim.SnapFingers();
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        // Seal Waterfall
        StartCoroutine(waterfall.FadeIn(defaultFadeTime));
        StartCoroutine(largeWaterDrops.FadeIn(defaultFadeTime));
        StartCoroutine(smallWaterDrops.FadeIn(defaultFadeTime));
        StartCoroutine(waterfall.CloseFalls(defaultFadeTime));

        StartCoroutine(hastyBeard.WalkTo(burlyMenUdrostWaterfallRaftWaypoints[2]));

        raft.Enable();
        raft.PlayAudio();
        StartCoroutine(raft.FadeIn(defaultFadeTime));

        StartCoroutine(burlyMask.TransitionMaskColor(maskColor, defaultFadeTime));
        StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));
        // Crossfades back to the waterfall music at its reduced level over 2 s before the extra
        // channels are cleared.
        yield return StartCoroutine(mxMan.CrossFade(mxGiftRevealConversation, mxWaterfall, waterfallMXVolume, true, 2f));

        fossegrim.RestState();
        mxMan.EmptyChannel(mxGiftRevealConversation);
        mxMan.EmptyChannel(mxGiftReveal);
        inputMan.SetLayerMaskToDefaultPlusUI();
        // Set before WaterfallControl restarts, so the next opening of the falls runs
        // Scene_FossegrimRedux.
        roomState["raftRevealed"] = true;
        StartCoroutine(WaterfallControl());
    }

    /// <summary>
    /// Bobs the raft with a sound, then starts the three boardings spaced by PauseBetweenBurlyMen
    /// and waits only for braveBeard, who boards last.
    /// </summary>
    private IEnumerator Scene_TheRaft() {
        inputMan.DisableInput();
        
        raft.PlayAudioClip(sfxRaftBob);
        yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y - 10f), 0.35f / 1.5f, burlyCurves.EaseOut));
        yield return StartCoroutine(raft.MoveTo(new Vector2(raft.X, raft.Y + 10f), 0.35f / 1.5f, burlyCurves.EaseIn));
        yield return new WaitForSeconds(0.5f);
        hastyBeard.FaceDirection(Actor.Facing.Right, true);
        yield return new WaitForSeconds(1f / 1.5f);
        
        StartCoroutine(HopOntoRaft(hastyBeard, 2));
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        StartCoroutine(HopOntoRaft(steadyBeard, 0));
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        yield return StartCoroutine(HopOntoRaft(braveBeard, 1));

        // Everyone is on the raft, so the cave and Fossegrim are no longer shown. steadyBeard
        // switches to paddling sounds and animation.
        udrostCave.Disable();
        fossegrim.Disable();
        steadyBeard.SetFootsteps(sfxRaftPaddling);
        steadyBeard.SetAnimatorBool("HasPaddle_Raft", true);
        steadyBeard.SetAnimatorBool("IsPaddling_Raft", true);

        StartCoroutine(raft.MoveTo(new Vector2(raft.X + 50f, raft.Y - 50f), 1, burlyCurves.EaseIn));
        StartCoroutine(braveBeard.TransitionToColor(introSilhouetteColor, 1f));
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(mxMan.FadeOut(mxWaterfall, 4f, true, true));
        StartCoroutine(waterfall.FadeOutSound(4f));
        // The mask move takes 4 s. The raft move starts 0.5 s later and lasts 3.5 s, so both end
        // at the same time, and the waterfall tracker is stopped then.
        StartCoroutine(burlyMask.MoveTo(new Vector2(-2182 + 1.5f, 1.5f * 1024f), 4f));
        IEnumerator ieMoveWaterfallWithMask = MoveWaterfallWithMask();
        StartCoroutine(ieMoveWaterfallWithMask);
        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(raft.MoveTo(new Vector2(0f, -213.5f), 3.5f));
        if(ieMoveWaterfallWithMask != null) {
            StopCoroutine(ieMoveWaterfallWithMask);
            ieMoveWaterfallWithMask = null;
        }
        mxMan.Play(mxNight);

        yield return StartCoroutine(dxMan.Say("RAFT_0001", true, true));

        burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left, true);

        yield return StartCoroutine(mxMan.FadeIn(sfxOpenSeaNightAmbience, 0.4f, 2f, true));

        steadyBeard.SetAnimatorBool("IsPaddling_Raft", false);
        // LoadRoom is called here with false. The switch happens at
        // ActivateNextRoomWhenLoadComplete at the end of this scene.
        stateMan.LoadRoom("Sjoorm Encounter", false);
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(steadyBeard.WaitForAnimatorState("Rest-Paddle_Raft"));

        yield return new WaitForSeconds(0.25f);

        burlyMen.PartialReset = true;
        // Analytics are sent before udrostRaft is set, so the event still reports the earlier
        // visits.
        SendAnalyticsEvent(tookRaft: true);
        stateMan.VisitedPaths["udrostRaft"] = true;
        stateMan.VisitedScenes["TheUdrost"] = true;
        stateMan.SetValue("SjoormEncounter", "aboveRaft", true);
        yield return StartCoroutine(stateMan.ActivateNextRoomWhenLoadComplete());
    }

    /// <summary>
    /// Runs when the falls are opened after the raft was revealed. It fades out the raft with the
    /// falls, then plays the closing and sinking sequence.
    /// </summary>
    private IEnumerator Scene_FossegrimRedux() {
        inputMan.DisableInput();
        waterfall.SetToOpen();
        StartCoroutine(waterfall.FadeOut(defaultFadeTime));
        StartCoroutine(largeWaterDrops.FadeOut(defaultFadeTime));
        StartCoroutine(smallWaterDrops.FadeOut(defaultFadeTime));
        StartCoroutine(raft.FadeOut(defaultFadeTime));
        StartCoroutine(burlyMask.TransitionMaskColor(introSilhouetteColor, defaultFadeTime));
        yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));
        fossegrim.RaiseArms(collectedFiddle: false);
        StartCoroutine(dxMan.Say("FGRX_0001", false));
        yield return StartCoroutine(dxMan.WaitForPause());
        fossegrim.LookDown();
        StartCoroutine(mxMan.FadeOut(mxWaterfall, 0.5f, true, true));
        mxMan.Play(mxAngry, false);
        fossegrim.LowerArms();

        // Doors Closing
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        // A full-screen colour covers the cut while the dialogue and camera shake, the rumble
        // starts and the waterfall sound fades.
        yield return StartCoroutine(burlyMask.FadeInFullScreenColor(introSilhouetteColor, defaultFadeTime));
        StartCoroutine(dxMan.Shake(5f, camera.MoveSpeed, true));
        StartCoroutine(mxMan.FadeIn(sfxRumble, 0.5f, defaultFadeTime, true));
        StartCoroutine(waterfall.FadeOutSound(defaultFadeTime));
        yield return StartCoroutine(dxMan.Say("FGRX_0002", false, true));

        // Sink it
        camera.Position2D = cameraUdrostSinkWaypoint;
        camera.OrthographicSize = camera.NormalZoomSize;
        StartCoroutine(camera.Shake(5f, camera.MoveSpeed, true));
        raft.Disable();
        fossegrim.Disable();
        udrostCave.Disable();
        udrost.Enable();
        udrost.SinkingMode();
        water.Disable();
        narrativeWater.Enable();

        // Vignette out
        depthGradient.Show();
        depthGradient.SetColor(introSilhouetteColor);
        // The alpha is changed after depthGradient has taken the colour, so only later uses of the
        // field get 0.75.
        introSilhouetteColor.a = 0.75f;
        burlyMask.Hide();

        // The burly men are parented to the Udrost with world positions kept, so they sink with
        // it.
        burlyMen.SetParent(udrost, true);
        StartCoroutine(FadeInSound(defaultFadeTime));
        yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(defaultFadeTime));
        waterfall.Disable();

        StartCoroutine(dxMan.Say("FGRX_0003", true));

        yield return StartCoroutine(dxMan.WaitForCompleteLine());

        StartCoroutine(mxMan.FadeOut(sfxRumble, 6f, true, true));
        // The rumble fades over 6 s, while the sink takes 7 s followed by a 1 s hold before the
        // shaking stops.
        yield return StartCoroutine(udrost.Sink(7f));
        yield return new WaitForSeconds(1f);

        camera.StopShaking();
        dxMan.StopShaking();

        yield return StartCoroutine(dxMan.WaitForLineToFinish());


        // Hold the scene, now underwater!
        mxMan.Play(mxUnderwater);
        // Both overlays fade in over 2 s, the foreground only to half alpha, while the room sound
        // fades out and the underwater ambience fades in.
        underwaterOverlayFG.Enable();
        underwaterOverlayBG.Enable();
        StartCoroutine(FadeOutSound(2f, false));
        StartCoroutine(underwaterOverlayFG.FadeTo(0.5f, 2f));
        StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, 2f, true));
        yield return StartCoroutine(underwaterOverlayBG.FadeIn(2f));

        camera.StopShaking();
        dxMan.StopShaking();
        mxMan.EmptyChannel(mxAngry);

        // As in Scene_TheRaft, analytics go out before udrostSink is set. The next room is then
        // loaded and activated in one call.
        SendAnalyticsEvent(tookRaft: false);
        stateMan.VisitedPaths["udrostSink"] = true;
        stateMan.VisitedScenes["TheUdrost"] = true;
        stateMan.SetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids", true);
        stateMan.LoadAndActivateRoom("Sjoorm Encounter");
    }
}
