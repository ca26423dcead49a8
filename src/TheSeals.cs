/*
 * Runs an underwater room as a scripted sequence followed by a drag-controlled swim with two
 * possible endings. On a first entry, Scene_SealsIntro plays the kraken, seal and transformation
 * sequence and then hands control to SpellControlSetup. On later entries, OnEnter restores the
 * transformed seal state and calls SpellControlSetup directly. While the player swims, the mask
 * calls SpellControl for each touch, and that method spreads, tilts and re-centres the men and
 * widens the camera; meanwhile WatchCameraWhileSwimming counts hard-drag distance and sets
 * spellCanBeBroken and then willSurface. Widening the camera fully while spellCanBeBroken is set
 * starts Scene_BreakNarrative, and dragging on past that window starts Scene_SurfaceNarrative;
 * both endings undo the spell speed changes, record state and load the same next room with a
 * different flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TheSeals : Room {
    
    /// <summary>
    /// Inspector switch read only by DebugOptions, which copies it into roomState on entry in test
    /// builds so the intro can be skipped.
    /// </summary>
    [SerializeField]
    private bool introComplete;
    
    /// <summary>
    /// Shown only during the intro, where it moves toward the bottom centre of the UI camera while
    /// its sound fades out.
    /// </summary>
    [SerializeField]
    private Prop kraken;
    
    /// <summary>
    /// Two seals that swim through the intro; both are parented to the spell while it spins and are
    /// disabled once they dive away.
    /// </summary>
    [SerializeField]
    private Seal sealOne, sealTwo;
    
    /// <summary>
    /// Rotating spell prop that carries the two seals during the transformation; Start disables it,
    /// and the intro disables it again at its end.
    /// </summary>
    [SerializeField]
    private Prop spell;
    
    /// <summary>
    /// Container for the three seal props; it is only active during the cross-fades between the men
    /// and their seal forms.
    /// </summary>
    [SerializeField]
    private GameObject fakeBurlySeals;
    
    [SerializeField]
    private Prop steadySealProp, braveSealProp, hastySealProp;
    
    /// <summary>
    /// SpellControlSetup calls its Setup, the intro fades it in, and each ending fades or breaks
    /// its Spell.
    /// </summary>
    [SerializeField]
    private MaskUnderwater maskUnderwater;
    
    /// <summary>
    /// waterOverlay is tinted deeper during the transformation and then restored; surfaceLines are
    /// enabled and shimmer only during the surfacing ending.
    /// </summary>
    [SerializeField]
    private Prop waterOverlay, surfaceLines;
    
    [SerializeField]
    private BoxCollider2D[] swimZones;
    
    [SerializeField]
    private Bubbles bubbles;
    
    /// <summary>
    /// The camera darkens to darkBGColor in the intro, and WatchCameraWhileSwimming later lightens
    /// it through midBGColor to surfaceBGColor as the player drags.
    /// </summary>
    [SerializeField]
    private Color lightBGColor, surfaceBGColor, midBGColor, darkBGColor, deepWaterColor,
        darkBurlyMenColor, waterOverlayDeeperColor, menSilhouetteColor;
    
    [SerializeField]
    private AudioClip sfxUnderwaterAmbience, sfxSpellAmbience, sfxExpandedSpellAmbience, sfxTransformation, sfxSjoormUnderwaterAmbience;
    
    [SerializeField]
    private AudioClip mxDeepUnderwater, mxSealSongAndSwimmingLoop, mxSelkieSwimmingLoop, mxSpellBreak, mxSurfaceTransform, mxNight, mxUnderwater;
    
    private const int maxSegmentsMoved = 2;
    /// <summary>
    /// The three named men are cached in Start; the left, centre and right references are refreshed
    /// from burlyMen before each use because screen order depends on the current burly order.
    /// </summary>
    private Actor steadyBeard, braveBeard, hastyBeard, leftBurlyMan, centerBurlyMan, rightBurlyMan;
    /// <summary>
    /// sealsHaveMoved marks that a drag moved the men, sealSongHasFinished is set once the music
    /// hand-off is done, and spellCanBeBroken and willSurface are set in turn by
    /// WatchCameraWhileSwimming.
    /// </summary>
    private bool hasPreviouslyVisitedSeals, haveTransformedIntoSeals, sealSongHasFinished, sealsHaveMoved, spellCanBeBroken, willSurface;
    /// <summary>
    /// bobbingBrothersSeal is indexed 0 steady, 1 brave, 2 hasty, as passed to BobBurlySeal;
    /// rotatedBrothersSeal follows burlyMen.BrothersBeard and records a tilt so it is applied and
    /// undone once each.
    /// </summary>
    private bool[] bobbingBrothersSeal = new bool[3], rotatedBrothersSeal = new bool[3];
    /// <summary>
    /// brothersSealRotationAmount is the tilt target in degrees during a hard drag, cameraZoomTime
    /// is the seconds a full widen takes at CameraZoomSpeed, and upperPad and lowerPad are picked
    /// in Start.
    /// </summary>
    private float brothersSealRotationAmount = 15f, cameraZoomTime = 4f, defaultAmbienceVolume = 0.75f, cameraUpperBound, cameraLowerBound,
        centerX, lowerPad, upperPad;
    /// <summary>
    /// Handles are kept so the endings can stop the shimmer and seal-song watchers.
    /// </summary>
    private IEnumerator ieShimmerSurfaceLines, ieWatchCameraWhileSwimming, ieWatchSealSong;
    /// <summary>
    /// Camera rest point for the underwater part; the spell-centre waypoints are built from its Y.
    /// </summary>
    private Vector2 cameraUnderwaterWaypoint = new Vector2(0, -1024f);
    /// <summary>
    /// Seal positions in steady, brave, hasty order, matching the MoveTo calls in the intro and the
    /// SetPositions call on re-entry.
    /// </summary>
    private Vector2[] burlySealTransformationWaypoints = {
        new Vector2(321.5f, -1170f),
        new Vector2(0, -896f),
        new Vector2(-310.5f, -1060f),
    };
    /// <summary>
    /// The default array is only read; the working array has its X (and, in the break ending, its
    /// Y) overwritten each time the men are re-centred.
    /// </summary>
    private Vector2[] burlySpellCenterDefaultWaypoints, burlySpellCenterWaypoints;
    /// <summary>
    /// Dividing by 0.4 gives 2.5 times the normal size; for example, a normal size of 540 gives
    /// 1350.
    /// </summary>
    private float CameraWideSize { get { return camera.NormalZoomSize / 0.4f; } }
    /// <summary>
    /// Units per second that close the gap between normal and wide size in cameraZoomTime; with 540
    /// and 1350 that is (1350 - 540) / 4 = 202.5, so a full widen takes four seconds of hard drag.
    /// </summary>
    private float CameraZoomSpeed { get { return (CameraWideSize - camera.NormalZoomSize) / cameraZoomTime; } }
    
    /// <summary>
    /// Caches the men, hides the props that only appear in scripted parts, and sets the mask
    /// options used throughout the room.
    /// </summary>
    protected override void Start () {
        base.Start();
        // Built here rather than in field initializers because a C# field initializer can't read
        // the instance field cameraUnderwaterWaypoint. With its Y of -1024, the rows sit at Y
        // -1169, -895 and -1059.
        burlySpellCenterDefaultWaypoints = new Vector2[] {
            new Vector2(-314.5f, cameraUnderwaterWaypoint.y - 145f),
            new Vector2(2.5f, cameraUnderwaterWaypoint.y + 129f),
            new Vector2(325.5f, cameraUnderwaterWaypoint.y - 35f),
        };
        // A separate array with the same values, so later edits to this working copy never change
        // the defaults they are computed from.
        burlySpellCenterWaypoints = new Vector2[] {
            new Vector2(-314.5f, cameraUnderwaterWaypoint.y - 145f),
            new Vector2(2.5f, cameraUnderwaterWaypoint.y + 129f),
            new Vector2(325.5f, cameraUnderwaterWaypoint.y - 35f),
        };
        // Integer Random.Range excludes its maximum, so each pad is a whole number from 300 to
        // 400; the pads keep the spread men that far from the top and bottom of the view.
        upperPad = Random.Range(300, 401);
        lowerPad = Random.Range(300, 401);
        steadyBeard = burlyMen.SteadyBeard;
        braveBeard = burlyMen.BraveBeard;
        hastyBeard = burlyMen.HastyBeard;
        burlyMen.SetFootsteps(footsteps);
        burlyMen.KeepFromStacking = false;
        kraken.Disable();
        sealOne.Disable();
        sealTwo.Disable();
        spell.Disable();
        fakeBurlySeals.SetActive(false);
        burlyMask.Hide();
        burlyMask.disableLeftDrag = true;
        burlyMask.moveMenWhenPrimaryAtMax = true;
    }
    
    /// <summary>
    /// Chooses between playing the full intro and restoring the post-transformation state; the
    /// restore path mirrors what the intro leaves behind and then calls SpellControlSetup.
    /// </summary>
    protected override void OnEnter () {
        base.OnEnter();
        if (burlyEngine.TestBuild) DebugOptions();
        // Either earlier ending counts as a previous visit, which selects the shorter set of lines
        // and waits in the intro.
        if ((bool)stateMan.VisitedPaths["sealsSurface"] || (bool)stateMan.VisitedPaths["sealsSpellBreak"]) hasPreviouslyVisitedSeals = true;
        if (!(bool)roomState["introComplete"]) {
            StartCoroutine(Scene_SealsIntro());
        } else {
            // Applies at once the same camera colour, position, animator flags and men positions
            // that the intro's transformation ends with.
            camera.SetColor(darkBGColor);
            camera.Position2D = cameraUnderwaterWaypoint;
            StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f));
            StartCoroutine(burlyMen.SetAnimatorBoolStaggered("IsSeal", true, 0.1333f));
            burlyMen.LocalScale = Vector3.one;
            burlyMen.SetPositions(burlySealTransformationWaypoints);
            haveTransformedIntoSeals = true;
            // Starting all three staggered keeps their bobbing out of phase; see BobBurlySeal.
            StartCoroutine(BobBurlySeal(steadyBeard, 0, true));
            StartCoroutine(BobBurlySeal(braveBeard, 1, true));
            StartCoroutine(BobBurlySeal(hastyBeard, 2, true));
            mxMan.Play(sfxSpellAmbience, defaultAmbienceVolume);
            // The expanded spell ambience starts at zero volume next to the normal one, as it does
            // in the intro.
            mxMan.Play(sfxExpandedSpellAmbience, 0f);
            // The swim loop plays at once with no song hand-off, so ieWatchSealSong stays null and
            // the endings take their else branch.
            mxMan.Play(mxSelkieSwimmingLoop);
            SpellControlSetup();
        }
        if (stateMan.PreviousRoom != "TheKraken") StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, defaultFadeTime));
    }
    
    /// <summary>
    /// Restarts a man's bob whenever he is idle and no bob is running for him; BobBurlySeal clears
    /// the flag when movement ends its loop, so each man has at most one bob at a time.
    /// </summary>
    private void LateUpdate () {
        if (haveTransformedIntoSeals) {
            if (!steadyBeard.IsMoving && !bobbingBrothersSeal[0]) StartCoroutine(BobBurlySeal(steadyBeard, 0));
            if (!braveBeard.IsMoving && !bobbingBrothersSeal[1]) StartCoroutine(BobBurlySeal(braveBeard, 1));
            if (!hastyBeard.IsMoving && !bobbingBrothersSeal[2]) StartCoroutine(BobBurlySeal(hastyBeard, 2));
        }
    }
    
    protected override void OnExit () {
        base.OnExit();
        burlyMask.RemoveDelegates();
    }
    
    // For debugging purposes only
    private void DebugOptions () {
        // Only ever sets the flag to true; a false inspector value leaves roomState as it was.
        if (introComplete) roomState["introComplete"] = introComplete;
    }
    
    /// <summary>
    /// A false brokeSpell means the surfacing ending. The previous-visit values are read before
    /// either ending sets its VisitedPaths entry, so they describe earlier playthroughs.
    /// </summary>
    private void SendAnalyticsEvent (bool brokeSpell = false) {
        analyticsEventData = new Dictionary<string, object> {
            {"surfacedThisCycle", !brokeSpell},
            {"brokeSpellThisCycle", brokeSpell},
            {"previouslySurfaced", stateMan.GetValue("VisitedPaths", "sealsSurface")},
            {"previouslyBrokeSpell", stateMan.GetValue("VisitedPaths", "sealsSpellBreak")},
        };
        stateMan.AnalyticsEvent("finishedSeals", analyticsEventData);
    }
    
    private void StartMusic () {
        // N/A in this scene
    }
    
    protected override IEnumerator EnterNarrative () {
        yield return StartCoroutine(base.EnterNarrative());
    }
    
    protected override IEnumerator ExitNarrative () {
        yield return StartCoroutine(base.ExitNarrative());
    }
    
    /// <summary>
    /// Eases every man's animator speed from 1 to 0 over numSecs; with 7 seconds, for example, the
    /// value at 3.5 seconds is 1 minus EaseOut(0.5). The loop exits on the first frame past
    /// numSecs, so the last value set is the curve at a fraction just above 1.
    /// </summary>
    private IEnumerator RampDownAnimatorSpeed (float numSecs) {
        float elapsedTime = 0f;
        while (elapsedTime < numSecs) {
            elapsedTime += DeltaTime;
            burlyMen.SetAnimatorSpeedMultiplier(Mathf.Lerp(1f, 0f, burlyCurves.EaseOut.Evaluate(elapsedTime / numSecs)));
            yield return null;
        }
    }
    
    /// <summary>
    /// Enters the swim. It must run once before each ResetMenFromSpellState, because the speed cuts
    /// here and the divisions there only cancel in pairs. Input is enabled last, once the touch
    /// callback and the watcher are in place.
    /// </summary>
    private void SpellControlSetup () {
        maskUnderwater.Setup();
        camera.ignoreBounds = true;
        // Every touch event on the mask now also runs SpellControl.
        burlyMask.additionalTouchEvent = SpellControl;
        burlyMask.snapBurlyMenToWaypoints = true;
        // These cut speeds to 0.8, 0.6 and 0.4 of their values. ResetMenFromSpellState divides by
        // the same factors, so the speeds are restored.
        // burlyMen.MoveSpeed is reset to its default at the end of the break ending.
        hastyBeard.MoveSpeed *= 0.8f;
        braveBeard.MoveSpeed *= 0.6f;
        steadyBeard.MoveSpeed *= 0.4f;
        // Order used during the spell; ResetMenFromSpellState puts back SteadyBraveHasty.
        burlyMen.SetBurlyOrder(BurlyMen.Order.HastyBraveSteady);
        burlyMask.randomizeBurlyMen = false;
        // Started once per swim; it tracks hard-drag distance and sets spellCanBeBroken and then
        // willSurface.
        ieWatchCameraWhileSwimming = WatchCameraWhileSwimming();
        StartCoroutine(ieWatchCameraWhileSwimming);
        inputMan.EnableInput();
    }
    
    /// <summary>
    /// Per-touch handler. A Moved phase with the camera moving reacts to the drag, a Moved phase
    /// with the camera still re-centres, and Ended snaps back and zooms to normal. The final check
    /// runs on every call and starts the break ending once the camera reaches wide size while
    /// spellCanBeBroken is set.
    /// </summary>
    private void SpellControl () {
        if (inputMan.InputPhase == TouchPhase.Moved) {
            // Burly men can be made to sway up or down
            if (camera.IsMoving) {
                // Remembered so that release re-centres the men even if the mask is back at its
                // start.
                if (!sealsHaveMoved && burlyMen.IsMoving) sealsHaveMoved = true;
                // Hard drag to the left
                if (burlyMask.MaskLeft.AtMax && burlyMask.MaskRight.NearMax) {
                    if (burlyMen.IsMoving) {
                        // Fans the men only when all three are moving. With the camera at Y -1024,
                        // size 540, both pads 350 and zoom factor 1, the right man heads for -834,
                        // the centre for -1024 and the left for -1214, each at a quarter of his
                        // speed.
                        if (burlyMen.AllMoving) {
                            leftBurlyMan = burlyMen.LeftBurlyMan;
                            centerBurlyMan = burlyMen.CenterBurlyMan;
                            rightBurlyMan = burlyMen.RightBurlyMan;
                            cameraUpperBound = camera.Y + camera.OrthographicSize;
                            cameraLowerBound = camera.Y - camera.OrthographicSize;
                            if (rightBurlyMan.IsMoving) rightBurlyMan.NewPositionY = Mathf.MoveTowards(rightBurlyMan.NewPositionY, cameraUpperBound - (upperPad * camera.ZoomScaleFactor), 0.25f * rightBurlyMan.MoveSpeed * DeltaTime);
                            if (centerBurlyMan.IsMoving) centerBurlyMan.NewPositionY = Mathf.MoveTowards(centerBurlyMan.NewPositionY, camera.Y, 0.25f * centerBurlyMan.MoveSpeed * DeltaTime);
                            if (leftBurlyMan.IsMoving) leftBurlyMan.NewPositionY = Mathf.MoveTowards(leftBurlyMan.NewPositionY, cameraLowerBound + (lowerPad * camera.ZoomScaleFactor), 0.25f * leftBurlyMan.MoveSpeed * DeltaTime);
                        }
                        // RotateBy takes a relative angle, so target minus current tilts each man
                        // to 15 degrees whatever his angle; the flag stops this restarting every
                        // frame until MoveMenToScreenCenter clears it.
                        for (int i = 0; i < 3; ++i) {
                            if (burlyMen.BrothersBeard[i].IsMoving && !rotatedBrothersSeal[i]) {
                                rotatedBrothersSeal[i] = true;
                                StartCoroutine(burlyMen.BrothersBeard[i].RotateBy(brothersSealRotationAmount - burlyMen.BrothersBeard[i].LocalRotation2D, 1f));
                            }
                        }
                        // Once WatchCameraWhileSwimming has passed the surface distance, the next
                        // moving hard drag starts the surfacing ending, which disables input
                        // first.
                        if (willSurface) StartCoroutine(Scene_SurfaceNarrative());
                    }
                    // Break spell
                    if (spellCanBeBroken) {
                        if (camera.IsZooming) camera.CancelZoom();
                        camera.MainCamera.orthographicSize = Mathf.MoveTowards(camera.MainCamera.orthographicSize, CameraWideSize, CameraZoomSpeed * DeltaTime);
                    }
                }
            } else if (!camera.IsMoving) {
                // Move to align camera and men
                if (burlyMen.IsMoving) MoveMenToScreenCenter(camera.X);
                // With the camera stopped, the men re-centre on it and the view eases back toward
                // normal size at the same speed it widened.
                if (!Mathf.Approximately(camera.OrthographicSize, camera.NormalZoomSize)) camera.MainCamera.orthographicSize = Mathf.MoveTowards(camera.MainCamera.orthographicSize, camera.NormalZoomSize, CameraZoomSpeed * DeltaTime);
            }
        } else if (inputMan.InputPhase == TouchPhase.Ended) {
            // Re-centres only if the men moved during the drag or the right mask is off its start,
            // so a tap without movement does nothing here.
            if (sealsHaveMoved || !burlyMask.MaskRight.AtStart) {
                MoveMenToScreenCenter(burlyMask.MaskRight.CenterPoint.x, true);
                // The pan uses the left man's walk time so the camera and the men arrive together.
                StartCoroutine(burlyMask.PanCameraTo((Vector2)(burlyMask.MaskRight.CenterPoint), burlyMen.LeftBurlyMan.MoveTime));
            }
            if (!Mathf.Approximately(camera.OrthographicSize, camera.NormalZoomSize)) {
                // If a pan is running, the zoom finishes with it; otherwise the time is the size
                // gap over CameraZoomSpeed, for example (1000 - 540) / 202.5 ≈ 2.27 seconds.
                if (camera.IsMoving && camera.MoveTime > 0) StartCoroutine(camera.ZoomTo(camera.NormalZoomSize, camera.MoveTime));
                else StartCoroutine(camera.ZoomTo(camera.NormalZoomSize, (camera.OrthographicSize - camera.NormalZoomSize) / CameraZoomSpeed));
            }
        }
        // Mathf.Approximately needs the size to have reached CameraWideSize, which the MoveTowards
        // step above lands on exactly.
        if (spellCanBeBroken && Mathf.Approximately(camera.OrthographicSize, CameraWideSize)) StartCoroutine(Scene_BreakNarrative());
    }
        
    /// <summary>
    /// Puts the men back on the spell-centre formation around centerX. With centerX 1000 the X
    /// targets are 685.5, 1002.5 and 1325.5, while Y stays as built from the default rows. Walking
    /// is cancelled and restarted only when the men are not already there.
    /// </summary>
    private void MoveMenToScreenCenter (float centerX, bool forceMove = false) {
        leftBurlyMan = burlyMen.LeftBurlyMan;
        centerBurlyMan = burlyMen.CenterBurlyMan;
        rightBurlyMan = burlyMen.RightBurlyMan;
        burlySpellCenterWaypoints[0].x = burlySpellCenterDefaultWaypoints[0].x + centerX;
        burlySpellCenterWaypoints[1].x = burlySpellCenterDefaultWaypoints[1].x + centerX;
        burlySpellCenterWaypoints[2].x = burlySpellCenterDefaultWaypoints[2].x + centerX;
        if (!burlyMen.AtPositions(burlySpellCenterWaypoints)) {
            burlyMen.CancelWalk();
            StartCoroutine(leftBurlyMan.WalkTo(burlySpellCenterWaypoints[0]));
            StartCoroutine(centerBurlyMan.WalkTo(burlySpellCenterWaypoints[1]));
            StartCoroutine(rightBurlyMan.WalkTo(burlySpellCenterWaypoints[2]));
        }
        // Undoes the drag tilt by rotating each flagged man by minus his current angle over his
        // walk time, so he levels out as he arrives.
        for (int i = 0; i < 3; ++i) {
            if (rotatedBrothersSeal[i]) {
                rotatedBrothersSeal[i] = false;
                StartCoroutine(burlyMen.BrothersBeard[i].RotateBy(-burlyMen.BrothersBeard[i].LocalRotation2D, burlyMen.BrothersBeard[i].MoveTime));
            }
        }
    }
    
    /// <summary>
    /// Undoes SpellControlSetup. Calling it without that setup, or twice, would leave speeds
    /// raised; a speed of 100 divided by 0.4, for example, becomes 250.
    /// </summary>
    private void ResetMenFromSpellState () {
        hastyBeard.MoveSpeed /= 0.8f;
        braveBeard.MoveSpeed /= 0.6f;
        steadyBeard.MoveSpeed /= 0.4f;
        burlyMen.SetBurlyOrder(BurlyMen.Order.SteadyBraveHasty);
        burlyMask.randomizeBurlyMen = true;
        
    }
    
    /// <summary>
    /// Sets the multiplier back to 1 straight away and finishes after one frame.
    /// </summary>
    private IEnumerator RestoreNormalSpeedMultiplier (Actor actor) {
        actor.SetAnimatorSpeedMultiplier(1f);
        yield return null;
    }
    
    /// <summary>
    /// Waits for the seal-song clip to near its end, then schedules the selkie loop on the audio
    /// DSP clock so it starts as the song ends.
    /// </summary>
    private IEnumerator WatchSealSong () {
        AudioSource sealSongChannel = mxMan.GetChannel(mxSealSongAndSwimmingLoop);
        if (sealSongChannel != null) {
            float timeRemaining;
            do {
                yield return null;
                // The loop stops when fewer than four frames remain, about 0.067 seconds at 60
                // frames per second, which leaves time to queue PlayScheduled ahead of the
                // boundary.
                timeRemaining = mxSealSongAndSwimmingLoop.length - sealSongChannel.time;
            } while (timeRemaining > (4f * DeltaTime));
            // AudioSettings.dspTime plus the remaining time lands on the song's end, and the
            // WaitForSeconds after it holds the flag back until then.
            mxMan.PlayScheduled(mxSelkieSwimmingLoop, (float)AudioSettings.dspTime + timeRemaining);
            yield return new WaitForSeconds(timeRemaining);
        } else {
            // When no channel is returned for the song, the loop starts at once.
            mxMan.Play(mxSelkieSwimmingLoop);
        }
        // The endings read this flag to choose between fading out the song and fading out the
        // loop.
        sealSongHasFinished = true;
        yield return null;
    }
    
    /// <summary>
    /// Measures only hard-drag travel, as camera speed times frame time, so idle time and light
    /// drags add nothing. On the first leg, from 0 to 1365.5, the colour moves from the start
    /// colour to midBGColor; at 682.75 the fraction is 0.5.
    /// </summary>
    private IEnumerator WatchCameraWhileSwimming () {
        Color cameraStartColor = camera.RendererColor;
        float totalValidMovement = 0f, distanceToBigSpell = 1365.5f;
        while (totalValidMovement < distanceToBigSpell) {
            if (burlyMask.MaskLeft.AtMax && burlyMask.MaskRight.NearMax) totalValidMovement += camera.MoveSpeed * DeltaTime;
            camera.SetColor(Color.Lerp(midBGColor, cameraStartColor, (distanceToBigSpell - totalValidMovement)/(distanceToBigSpell)));
            yield return null;
        }
        // From here until 4096.5, widening the camera can break the spell.
        spellCanBeBroken = true;
        float distanceToMidScene = 4096.5f;
        while (totalValidMovement < distanceToMidScene) {
            if (burlyMask.MaskLeft.AtMax && burlyMask.MaskRight.NearMax) totalValidMovement += camera.MoveSpeed * DeltaTime;
            // Here the Lerp fraction runs from 1 at 1365.5 down to 0 at 4096.5, over the 2731
            // travelled, so the color reaches surfaceBGColor.
            camera.SetColor(Color.Lerp(surfaceBGColor, midBGColor, (distanceToMidScene - totalValidMovement)/(distanceToMidScene - distanceToBigSpell)));
            yield return null;
        }
        // Past 4096.5 the spell can no longer be broken, and the next hard drag surfaces instead.
        spellCanBeBroken = false;
        willSurface = true;
    }
    
    /// <summary>
    /// Alternates the lines' alpha between 0.5 and 1, each fade taking a random 0.35 to 0.65
    /// seconds; it ends when the lines are disabled or when the surfacing ending stops it.
    /// </summary>
    private IEnumerator ShimmerSurfaceLines () {
        while (surfaceLines.Enabled) {
            yield return StartCoroutine(surfaceLines.FadeTo(0.5f, Random.Range(0.35f, 0.65f)));
            yield return StartCoroutine(surfaceLines.FadeTo(1f, Random.Range(0.35f, 0.65f)));
        }
    }
    
    /// <summary>
    /// Bobs an idle man by one unit every two frames: down three, up four, down one, so each
    /// 16-frame cycle nets zero. IsMoving is checked only between cycles, so a cycle that has
    /// started runs to its end.
    /// </summary>
    private IEnumerator BobBurlySeal (Actor actor, int index, bool startBobStaggered = false) {
        bobbingBrothersSeal[index] = true;
        // Index 2 runs two extra down-steps and index 1 runs one, each four frames long, before
        // the shared opening steps, so the three seals start out of phase.
        if (startBobStaggered && !actor.IsMoving) {
            if (index == 2) {
                yield return null;
                yield return null;
                actor.Y -= 1f;
            }
            if (index == 2 || index == 1) {
                yield return null;
                yield return null;
                actor.Y -= 1f;
            }
            yield return null;
            yield return null;
            actor.Y -= 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y -= 1f;
        }
        while (!actor.IsMoving) {
            yield return null;
            yield return null;
            --actor.Y;
            yield return null;
            yield return null;
            --actor.Y;
            yield return null;
            yield return null;
            actor.Y -= 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y += 1f;
            yield return null;
            yield return null;
            actor.Y -= 1f;
        }
        // Cleared so that LateUpdate can start a new bob after the next move ends.
        bobbingBrothersSeal[index] = false;
    }
    
    /// <summary>
    /// Places the first seal below the men and swims it up to (0, -714.5) in one second, then turns
    /// it to face front.
    /// </summary>
    private IEnumerator MoveSealIn () {
        sealOne.Y = -850.5f;
        yield return StartCoroutine(sealOne.WalkTo(new Vector2(0, -714.5f), 1f));
        sealOne.SetAnimatorBool("FacingFront", true, true);
    }
    
    /// <summary>
    /// Input stays disabled from here until SpellControlSetup at the end. Several lines and waits
    /// depend on hasPreviouslyVisitedSeals.
    /// </summary>
    private IEnumerator Scene_SealsIntro () {
        //---------------------- Setup ----------------------------
        inputMan.DisableInput();
        maskUnderwater.Alpha = 0f;
        // Three formations in steady, brave, hasty order: the deep start, then the swim-up spots,
        // then the same spots pushed outward when the seal arrives.
        Vector2[] burlyDeepUnderwaterWaypoints = {
            new Vector2(315.5f, -1407f),
            new Vector2(-53.5f, -1473f),
            new Vector2(-315.5f, -1407f),
        };
        Vector2[] burlyUnderwaterWaypoints = {
            new Vector2(315.5f, -838f),
            new Vector2(-53.5f, -884f),
            new Vector2(-315.5f, -708f),
        };
        Vector2[] burlySealReactionWaypoints = {
            new Vector2(390.5f, -838f),
            new Vector2(-178.5f, -884f),
            new Vector2(-440.5f, -708f),
        };
        burlyMen.SetPositions(burlyDeepUnderwaterWaypoints);
        steadyBeard.FaceDirection(Actor.Facing.Left);
        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f));
        burlyMen.Hide();
        
        // --------------------- Say hi to the Kraken ---------------------
        StartCoroutine(mxMan.FadeIn(mxDeepUnderwater, 2f));
        kraken.Enable();
        kraken.PlayAudio();
        // Half the UI camera width and its negative size put the kraken's target at the bottom
        // centre of the UI view.
        StartCoroutine(kraken.MoveTo(new Vector2(uiCamera.Width * 0.5f, -uiCamera.OrthographicSize), 6f));
        yield return new WaitForSeconds(1f);
        // A half-way blend between white and darkBGColor; the dive below finishes the fade to
        // darkBGColor.
        StartCoroutine(camera.TransitionToColor(Color.Lerp(Color.white, darkBGColor, 0.5f), 6f));
        yield return new WaitForSeconds(2f);
        yield return StartCoroutine(kraken.FadeOutSound(kraken.RemainingTime));
        if (hasPreviouslyVisitedSeals) yield return StartCoroutine(dxMan.Say("SLIR_0001", false));
        else yield return StartCoroutine(dxMan.Say("SLIN_0001", false));
        
        // --------------------- Roll camera out, dive deep ---------------------
        burlyMen.Show();
        // The camera colour runs over the pan's MoveTime, and the men fade from dark to white over
        // what remains of it, so all three finish together.
        StartCoroutine(camera.PanTo(cameraUnderwaterWaypoint, 6f, burlyCurves.EaseOut));
        StartCoroutine(camera.TransitionToColor(darkBGColor, camera.MoveTime, burlyCurves.EaseOut));
        burlyMen.SetColor(darkBurlyMenColor);
        yield return StartCoroutine(burlyMen.TransitionToColor(Color.white, camera.RemainingTime, burlyCurves.EaseOut));
        
        if (!hasPreviouslyVisitedSeals) yield return StartCoroutine(dxMan.Say("SLIN_0002", false));
        yield return StartCoroutine(camera.WaitForMoveToFinish());
        
        // ---------------------- See the seals -------------------------
        yield return new WaitForSeconds(3f);
        sealOne.Enable();
        StartCoroutine(sealOne.WalkTo(new Vector2(2000f, sealOne.Y)));
        yield return new WaitForSeconds(0.5f);
        if (hasPreviouslyVisitedSeals) {
            StartCoroutine(dxMan.Say("SLIR_0002", false));
            while (sealOne.X < camera.X) yield return null;
            // On a repeat visit the men paddle at double animator speed once the seal passes the
            // camera centre, then ease back to 1 further down.
            burlyMen.SetAnimatorSpeedMultiplier(2f);
            StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true, 0.1333f, false));
        }
        else StartCoroutine(dxMan.Say("SLIN_0003", false));
        while (sealOne.LeftBound.x < steadyBeard.RightBound.x) yield return null;
        // Steady turns to follow once the seal's left edge passes his right edge.
        steadyBeard.FaceDirection(Actor.Facing.Right);
        yield return StartCoroutine(sealOne.WaitForMoveToFinish());
        if (hasPreviouslyVisitedSeals) {
            StartCoroutine(hastyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 2f, burlyCurves.EaseOut));
            StartCoroutine(braveBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 2f, burlyCurves.EaseOut));
            StartCoroutine(steadyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 2f, burlyCurves.EaseOut));
            yield return StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.1333f, false));
            yield return new WaitForSeconds(1.5f);
        }
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        // Each man is set to double speed and eased down to normal over his three-second swim to
        // his spot; PauseBetweenBurlyMen spaces out the starts.
        hastyBeard.SetAnimatorSpeedMultiplier(2f);
        StartCoroutine(hastyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 3f, burlyCurves.EaseOut));
        StartCoroutine(hastyBeard.WalkTo(burlyUnderwaterWaypoints[2], 3f, burlyCurves.EaseOut));
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        steadyBeard.FaceDirection(Actor.Facing.Left, true);
        steadyBeard.SetAnimatorSpeedMultiplier(2f);
        StartCoroutine(steadyBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 3f, burlyCurves.EaseOut));
        StartCoroutine(steadyBeard.WalkTo(burlyUnderwaterWaypoints[0], 3f, burlyCurves.EaseOut));
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        braveBeard.SetAnimatorSpeedMultiplier(2f);
        StartCoroutine(braveBeard.RampAnimatorFloat("SpeedMultiplier", 1f, 3f, burlyCurves.EaseOut));
        StartCoroutine(braveBeard.WalkTo(burlyUnderwaterWaypoints[1], 3f, burlyCurves.EaseOut));
        braveBeard.FaceDirection(Actor.Facing.Right, true);
        // Repeat visits play the line while the seal arrives. First visits wait for the line's
        // pause, hold it with PauseDX, and resume it with ResumeDX only after the men have
        // reacted.
        if (hasPreviouslyVisitedSeals) {
            yield return new WaitForSeconds(1f);
            StartCoroutine(MoveSealIn());
            while (sealOne.LeftBound.x > steadyBeard.RightBound.x + 100f) yield return null;
            StartCoroutine(dxMan.Say("SLIR_0003", false));
        } else {
            StartCoroutine(dxMan.Say("SLIN_0004", false));
            yield return StartCoroutine(dxMan.WaitForPause());
            dxMan.PauseDX(); // Hold off until burly men have reacted to seals
            StartCoroutine(MoveSealIn());
            while (sealOne.LeftBound.x > steadyBeard.RightBound.x + 100f) yield return null;
        }
        // The men recoil to the pushed-out spots in half a second each, with steady going last
        // after half the usual pause.
        hastyBeard.Rest();
        StartCoroutine(hastyBeard.MoveTo(burlySealReactionWaypoints[2], 0.5f, burlyCurves.EaseOut, false));
        braveBeard.Rest();
        StartCoroutine(braveBeard.MoveTo(burlySealReactionWaypoints[1], 0.5f, burlyCurves.EaseOut, false));
        yield return new WaitForSeconds(0.5f * burlyMen.PauseBetweenBurlyMen());
        steadyBeard.Rest();
        yield return StartCoroutine(steadyBeard.MoveTo(burlySealReactionWaypoints[0], 0.5f, burlyCurves.EaseOut, false));
        while (sealOne.IsMoving) yield return null;
        if (!hasPreviouslyVisitedSeals) dxMan.ResumeDX();
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        if (!hasPreviouslyVisitedSeals) {
            StartCoroutine(dxMan.Say("SLIN_0005", false));
            yield return StartCoroutine(dxMan.WaitForPause());
        }
        sealOne.SetAnimatorBool("Walk", true);
        // Waits for the swim animation state before moving, so the motion starts in step with it.
        yield return StartCoroutine(sealOne.WaitForAnimatorState("Seal-Swim_Front_02"));
        yield return StartCoroutine(sealOne.WalkTo(new Vector2(0, 250f), 0.667f));
        sealOne.SetAnimatorBool("FacingFront", false, true);
        
        // ----------------------- Transformation -------------------------
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        // The men drift to the transformation spots over sixteen seconds while the animator slows
        // to zero over seven.
        StartCoroutine(steadyBeard.MoveTo(burlySealTransformationWaypoints[0], 16f, burlyCurves.EaseInOut, false));
        StartCoroutine(braveBeard.MoveTo(burlySealTransformationWaypoints[1], 16f, burlyCurves.EaseInOut, false));
        StartCoroutine(hastyBeard.MoveTo(burlySealTransformationWaypoints[2], 16f, burlyCurves.EaseInOut, false));
        StartCoroutine(RampDownAnimatorSpeed(7f));
        // Saved so the overlay can return to its normal colour when the spell appears.
        Color waterOverlayDefaultColor = waterOverlay.RendererColor;
        StartCoroutine(waterOverlay.TransitionToColor(waterOverlayDeeperColor, 7f));
        if (!hasPreviouslyVisitedSeals) StartCoroutine(dxMan.Say("SLIN_0006", false));
        yield return new WaitForSeconds(7f);
        
        // -------------------- Cancel DX if applicable ---------------------
        StartCoroutine(mxMan.FadeOut(mxDeepUnderwater, 2f, true, true));
        // If a line is still showing after the seven seconds, it is faded and advanced by script
        // before the music changes; otherwise a one-second pause keeps the timing.
        if (dxMan.DisplayingLine) {
            dxMan.ScriptedAdvance = true;
            yield return StartCoroutine(dxMan.FadeDX());
            dxMan.ManualAdvance = true;
            yield return new WaitForSeconds(0.25f);
            dxMan.ScriptedAdvance = false;
        } else {
            yield return new WaitForSeconds(1f);
        }
        
        // The seal-song watcher starts with the song so it can hand over to the swim loop; the
        // endings stop it if it is still running.
        StartCoroutine(mxMan.FadeIn(mxSealSongAndSwimmingLoop, 5f, false));
        ieWatchSealSong = WatchSealSong();
        StartCoroutine(ieWatchSealSong);
        
        // -------------------------- Magic -----------------------------
        yield return new WaitForSeconds(2f);
        spell.Enable();
        // The first seal enters from the upper left, turned 270 degrees with its Y scale flipped,
        // and swims straight down; the second rises from below on the right.
        sealOne.Position = new Vector3(-707f, 227f, 100f);
        sealOne.Rotation2D = 270f;
        sealOne.LocalYScale = -1;
        StartCoroutine(sealOne.WalkTo(new Vector2(-707f, -937f)));
        sealOne.Flip();
        
        sealTwo.Enable();
        sealTwo.Position2D = new Vector2(708f, -2275f);
        yield return StartCoroutine(sealTwo.WalkTo(new Vector2(708f, -1111f)));
        
        sealOne.SetAnimatorBool("Walk", true, true);
        // Parented with world position kept, so moving and rotating the spell below carries both
        // seals with it.
        sealOne.SetParent(spell.Transform, true);
        sealOne.LocalZ = -10f;
        
        sealTwo.SetAnimatorBool("Walk", true, true);
        sealTwo.SetParent(spell.Transform, true);
        sealTwo.LocalZ = -10f;
        
        // The spell's position is saved before it moves to the origin on layer 5; the seals' later
        // Y values are corrected by this saved Y.
        Vector2 originalSpellPosition = spell.Position2D;
        spell.Layer = 5;
        spell.Position2D = Vector2.zero;
        spell.Z = waterOverlay.Z + 15f;
        spell.PlayAudio();
        // Three full turns over 16 seconds; the wait on IsRotating further down holds the seals'
        // release until the turns are done.
        StartCoroutine(spell.RotateBy(360f * 3, 16f));
        yield return new WaitForSeconds(2f);
        StartCoroutine(waterOverlay.TransitionToColor(waterOverlayDefaultColor, 2f));
        StartCoroutine(mxMan.FadeIn(sfxSpellAmbience, defaultAmbienceVolume, 2f));
        mxMan.Play(sfxExpandedSpellAmbience, 0f);
        yield return StartCoroutine(spell.FadeIn(2f));
        yield return new WaitForSeconds(5.333f);
        
        // ------------------------- Transform men ----------------------
        steadySealProp.Position2D = burlySealTransformationWaypoints[0];
        braveSealProp.Position2D = burlySealTransformationWaypoints[1];
        hastySealProp.Position2D = burlySealTransformationWaypoints[2];
        
        // Every cross-fade shares this time. Each man scales to 1.3 and fades out while his seal
        // prop fades in, the spell fades out and the underwater mask fades in. Steady's X scale is
        // negative, which mirrors him.
        float transformTime = 4f;
        PlayAudioClip(sfxTransformation);
        
        fakeBurlySeals.SetActive(true);
        
        StartCoroutine(spell.FadeOut(transformTime));
        StartCoroutine(maskUnderwater.FadeIn(transformTime));
        
        StartCoroutine(steadyBeard.ScaleTo(new Vector3(-1.3f, 1.3f, 1f), transformTime));
        StartCoroutine(steadyBeard.FadeOut(transformTime));
        StartCoroutine(steadySealProp.FadeIn(transformTime));
        
        StartCoroutine(braveBeard.ScaleTo(new Vector3(1.3f, 1.3f, 1f), transformTime));
        StartCoroutine(braveBeard.FadeOut(transformTime));
        StartCoroutine(braveSealProp.FadeIn(transformTime));
        
        StartCoroutine(hastyBeard.ScaleTo(new Vector3(1.3f, 1.3f, 1f), transformTime));
        StartCoroutine(hastyBeard.FadeOut(transformTime));
        yield return StartCoroutine(hastySealProp.FadeIn(transformTime));
        
        // ------------------ Arrange burlies as seals ------------------
        burlyMen.SetAnimatorSpeedMultiplier(1f);
        // Once the props cover them, the men switch to seal animation, return to full alpha and
        // unit scale, and snap onto the transformation spots before the props are hidden.
        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("IsSeal", true, 0.1333f));
        burlyMen.Alpha = 1f;
        burlyMen.ImmediatelyFaceDirection(Actor.Facing.Right);
        steadyBeard.LocalScale = Vector3.one;
        braveBeard.LocalScale = Vector3.one;
        hastyBeard.LocalScale = Vector3.one;
        burlyMen.LocalScale = Vector3.one;
        burlyMen.SetPositions(burlySealTransformationWaypoints);
        
        fakeBurlySeals.SetActive(false);
        haveTransformedIntoSeals = true;
        StartCoroutine(BobBurlySeal(steadyBeard, 0, true));
        StartCoroutine(BobBurlySeal(braveBeard, 1, true));
        StartCoroutine(BobBurlySeal(hastyBeard, 2, true));
        while (spell.IsRotating) yield return null;
        
        // ------------------- Get the little sealies outta here ---------------
        Vector2 sealOneFinalPosition, sealTwoFinalPosition;
        // Whichever seal is further left heads to the lower-left spot, and the other to the
        // upper-right. The Y values subtract the saved spell Y, which is added back once each seal
        // is on layer 0, so the seals end at world Y -1252.5 and -840.5.
        if (sealOne.X < sealTwo.X) {
            sealOneFinalPosition = new Vector2(-1008.5f, -1252.5f - originalSpellPosition.y);
            sealTwoFinalPosition = new Vector2(1008.5f, -840.5f - originalSpellPosition.y);
        } else {
            sealOneFinalPosition = new Vector2(1008.5f, -840.5f - originalSpellPosition.y);
            sealTwoFinalPosition = new Vector2(-1008.5f, -1252.5f - originalSpellPosition.y);
        }
        
        sealOne.ResetParent();
        sealOne.Rotation2D = 0;
        sealOne.LocalScale = Vector3.one;
        StartCoroutine(sealOne.WalkTo(sealOneFinalPosition));
        
        sealTwo.ResetParent();
        sealTwo.Rotation2D = 0;
        sealTwo.LocalScale = Vector3.one;
        StartCoroutine(sealTwo.WalkTo(sealTwoFinalPosition));
        while (sealOne.IsMoving || sealTwo.IsMoving) yield return null;
        // The two seals turn to face each other.
        if (sealOneFinalPosition.x < sealTwoFinalPosition.x) {
            sealOne.FaceDirection(Actor.Facing.Right, true);
            sealTwo.FaceDirection(Actor.Facing.Left, true);
        } else {
            sealOne.FaceDirection(Actor.Facing.Left, true);
            sealTwo.FaceDirection(Actor.Facing.Right, true);
        }
        
        sealOne.Layer = 0;
        sealOne.Y += originalSpellPosition.y;
        sealTwo.Layer = 0;
        sealTwo.Y += originalSpellPosition.y;
        // The camera drops 250 units while the mask camera moves down and the mask spell moves up
        // by the same 250 over the same time.
        StartCoroutine(camera.PanTo(new Vector2(cameraUnderwaterWaypoint.x, cameraUnderwaterWaypoint.y - 250f)));
        StartCoroutine(maskUnderwater.Camera.MoveTo(new Vector2(maskUnderwater.Camera.X, maskUnderwater.Camera.Y - 250f), camera.MoveTime, false));
        yield return StartCoroutine(maskUnderwater.Spell.MoveTo(new Vector2(maskUnderwater.Spell.X, maskUnderwater.Spell.Y + 250f), camera.MoveTime, false));
        if (hasPreviouslyVisitedSeals) yield return StartCoroutine(dxMan.Say("SLIR_0004", true));
        else {
            yield return StartCoroutine(dxMan.Say("SLIN_0007", false));
            yield return StartCoroutine(dxMan.Say("SLIN_0008", true));
        }
        
        // -------------------- Little sealies go bye bye ----------------- 
        Vector2 leftSealDiveWaypoint = new Vector2(-800, -2912f);
        Vector2 rightSealDiveWaypoint = new Vector2(800, -2500f);
        sealOne.SetAnimatorBool("Dive", true);
        sealTwo.SetAnimatorBool("Dive", true);
        // The seal on the left dives toward the deeper left point while rotating one way, and the
        // other dives toward the right point while rotating the other way. Dive is cleared when
        // the rotation ends, before they arrive.
        if (sealOneFinalPosition.x < sealTwoFinalPosition.x)  {
            StartCoroutine(sealOne.WalkTo(leftSealDiveWaypoint));
            StartCoroutine(sealOne.RotateBy(-90f, 0.333f));
            StartCoroutine(sealTwo.WalkTo(rightSealDiveWaypoint));
            StartCoroutine(sealTwo.RotateBy(90f, 0.333f));
        } else {
            StartCoroutine(sealTwo.WalkTo(leftSealDiveWaypoint));
            StartCoroutine(sealTwo.RotateBy(-90f, 0.333f));
            StartCoroutine(sealOne.WalkTo(rightSealDiveWaypoint));
            StartCoroutine(sealOne.RotateBy(90f, 0.333f));
        }
        while (sealOne.IsRotating || sealTwo.IsRotating) yield return null;
        sealOne.SetAnimatorBool("Dive", false);
        sealTwo.SetAnimatorBool("Dive", false);
        while (sealOne.IsMoving || sealTwo.IsMoving) yield return null;
        sealOne.Disable();
        sealTwo.Disable();
        spell.Disable();
        // The camera and the mask layers return to their rest points before input is handed over.
        StartCoroutine(camera.PanTo(cameraUnderwaterWaypoint));
        StartCoroutine(maskUnderwater.Camera.MoveTo(Vector2.zero, camera.MoveTime, false));
        yield return StartCoroutine(maskUnderwater.Spell.MoveTo(Vector2.zero, camera.MoveTime, false));
        SpellControlSetup();
    }
    
    /// <summary>
    /// Stops input, re-centres and levels the men, and undoes the spell state. It then swaps the
    /// men for seal props and swims all six up 1024 units while the camera rises to Y 0.
    /// </summary>
    private IEnumerator Scene_SurfaceNarrative () {
        inputMan.DisableInput();
        burlyMask.SetToMax();
        
        // ------------------- And keep swimming ... ------------------
        camera.Pan(Vector2.right);
        yield return new WaitForSeconds(2f);
        // Re-centres on the right mask centre as MoveMenToScreenCenter does and cancels the drag
        // tilt; the camera pan and the zoom back share the left man's walk time.
        burlyMen.CancelWalk();
        centerX = burlyMask.MaskRight.CenterPoint.x;
        burlySpellCenterWaypoints[0].x = burlySpellCenterDefaultWaypoints[0].x + centerX;
        burlySpellCenterWaypoints[1].x = burlySpellCenterDefaultWaypoints[1].x + centerX;
        burlySpellCenterWaypoints[2].x = burlySpellCenterDefaultWaypoints[2].x + centerX;
        StartCoroutine(burlyMen.LeftBurlyMan.WalkTo(burlySpellCenterWaypoints[0]));
        StartCoroutine(burlyMen.CenterBurlyMan.WalkTo(burlySpellCenterWaypoints[1]));
        StartCoroutine(burlyMen.RightBurlyMan.WalkTo(burlySpellCenterWaypoints[2]));
        StartCoroutine(steadyBeard.RotateBy(-steadyBeard.LocalRotation2D, steadyBeard.MoveTime));
        StartCoroutine(braveBeard.RotateBy(-braveBeard.LocalRotation2D, braveBeard.MoveTime));
        StartCoroutine(hastyBeard.RotateBy(-hastyBeard.LocalRotation2D, hastyBeard.MoveTime));
        StartCoroutine(burlyMask.PanCameraTo((Vector2) burlyMask.MaskRight.CenterPoint, burlyMen.LeftBurlyMan.MoveTime));
        yield return StartCoroutine(camera.ZoomTo(camera.NormalZoomSize, camera.MoveTime));
        
        // ------------------ ... out of the spell ----------------------
        ResetMenFromSpellState();
        // If the watcher is still waiting, the song itself is faded out; once it has handed over,
        // the song channel is emptied and the swim loop is faded instead.
        if (ieWatchSealSong != null && !sealSongHasFinished) {
            StopCoroutine(ieWatchSealSong);
            ieWatchSealSong = null;
            StartCoroutine(mxMan.FadeOut(mxSealSongAndSwimmingLoop, 3f, true, true));
        } else {
            mxMan.EmptyChannel(mxSealSongAndSwimmingLoop);
            StartCoroutine(mxMan.FadeOut(mxSelkieSwimmingLoop, 3f, true, true));
        }
        StartCoroutine(mxMan.FadeOut(sfxSpellAmbience, 3f, true, true));
        StartCoroutine(mxMan.FadeOut(sfxExpandedSpellAmbience, 3f, true, true));
        StartCoroutine(maskUnderwater.Spell.FadeOut(3f));
        // ---------------------- ... and to the surface ------------------------    
        mxMan.Play(mxSurfaceTransform, false);
        surfaceLines.Enable();
        surfaceLines.X = camera.X;
        ieShimmerSurfaceLines = ShimmerSurfaceLines();
        StartCoroutine(ieShimmerSurfaceLines);
        fakeBurlySeals.SetActive(true);
        // The props take over at the men's spots at full alpha, while the men become invisible
        // silhouettes at 0.6 scale, ready to fade back in as humans.
        steadySealProp.Alpha = 1f; braveSealProp.Alpha = 1f; hastySealProp.Alpha = 1f;
        steadySealProp.Position2D = steadyBeard.Position2D;
        braveSealProp.Position2D = braveBeard.Position2D;
        hastySealProp.Position2D = hastyBeard.Position2D;
        burlyMen.SetColor(menSilhouetteColor);
        burlyMen.Alpha = 0f;
        burlyMen.SetAnimatorBool("IsSeal", false);
        burlyMen.SetAnimatorBool("IsSilhouette", true);
        burlyMen.LocalUniformScale2D = 0.6f;
        steadyBeard.Position2D = steadySealProp.Position2D;
        steadyBeard.FaceDirection(Actor.Facing.Right, true);
        braveBeard.Position2D = braveSealProp.Position2D;
        braveBeard.FaceDirection(Actor.Facing.Left, true);
        hastyBeard.Position2D = hastySealProp.Position2D;
        hastyBeard.FaceDirection(Actor.Facing.Right, true);
        // swimTime and deltaY set the rise; a man at Y -1169, for example, ends at -145 after
        // eight seconds.
        float swimTime = 8f;
        float deltaY = 1024f;

        AnimationCurve animCurve = burlyCurves.EaseInOut;
        StartCoroutine(steadyBeard.MoveTo(new Vector2(steadyBeard.X, steadyBeard.Y + deltaY), swimTime, animCurve));
        StartCoroutine(braveBeard.MoveTo(new Vector2(braveBeard.X, braveBeard.Y + deltaY), swimTime, animCurve));
        StartCoroutine(hastyBeard.MoveTo(new Vector2(hastyBeard.X, hastyBeard.Y + deltaY), swimTime, animCurve));
        StartCoroutine(steadySealProp.MoveTo(new Vector2(steadySealProp.X, steadySealProp.Y + deltaY), swimTime, animCurve));
        StartCoroutine(braveSealProp.MoveTo(new Vector2(braveSealProp.X, braveSealProp.Y + deltaY), swimTime, animCurve));
        StartCoroutine(hastySealProp.MoveTo(new Vector2(hastySealProp.X, hastySealProp.Y + deltaY), swimTime, animCurve));
        
        StartCoroutine(camera.PanTo(new Vector2(camera.X, 0f), swimTime, animCurve));
        
        yield return new WaitForSeconds(1f);
        
        // Four seconds of cross-fade starting one second in, so it ends three seconds before the
        // swim does.
        float transformTime = swimTime - 4f;
        PlayAudioClip(sfxTransformation);

        StartCoroutine(steadyBeard.FadeIn(transformTime, animCurve));
        StartCoroutine(steadySealProp.FadeOut(transformTime, animCurve));
        
        StartCoroutine(braveBeard.FadeIn(transformTime, animCurve));
        StartCoroutine(braveSealProp.FadeOut(transformTime, animCurve));
        
        StartCoroutine(hastyBeard.FadeIn(transformTime, animCurve));
        StartCoroutine(hastySealProp.FadeOut(transformTime, animCurve));
        
        while (maskUnderwater.Spell.IsFading) yield return null;
        // Once the three-second mask spell fade ends, the overlay moves to layer 0 at the camera,
        // one Z unit beyond the surface lines.
        waterOverlay.Layer = 0;
        waterOverlay.Position2D = camera.Position2D;
        waterOverlay.Z = surfaceLines.Z + 1f;
        
        while (hastySealProp.IsFading) yield return null;
        fakeBurlySeals.SetActive(false);

        yield return new WaitForSeconds(1f);
        
        // The dialogue overlay starts as fully transparent maskColor, and the water overlay fades
        // to the same colour at half alpha.
        Color tempColor = maskColor;
        tempColor.a = 0f;
        dxOverlay.SetColor(tempColor);
        dxOverlay.X = camera.X;
        
        tempColor.a = 0.5f;
        // The shimmer is stopped before the fade-out so it can't raise the alpha again.
        StopCoroutine(ieShimmerSurfaceLines);
        StartCoroutine(surfaceLines.FadeOut(1.25f));
        StartCoroutine(waterOverlay.TransitionToColor(tempColor, 2f));
        StartCoroutine(mxMan.FadeOut(sfxUnderwaterAmbience, 2f, true, true));
        StartCoroutine(bubbles.FadeOut(2f));
        yield return StartCoroutine(dxOverlay.FadeIn(2f));
        yield return new WaitForSeconds(2f);

        // --------------- Head up to Sjoorm Encounter on surface -----------------
        burlyMen.LeftBurlyMan.X -= camera.X;
        burlyMen.CenterBurlyMan.X -= camera.X;
        burlyMen.RightBurlyMan.X -= camera.X;
        camera.X = 0f;
        dxOverlay.X = 0f;
        waterOverlay.X = 0f;
        
        burlyMen.PartialReset = true;
        mxMan.EmptyChannel(mxSurfaceTransform);
        SendAnalyticsEvent();
        stateMan.VisitedScenes["TheSeals"] = true;
        stateMan.SetValue("SjoormEncounter", "aboveRock", true);
        stateMan.LoadAndActivateRoom("Sjoorm Encounter");
    }
    
    /// <summary>
    /// Turns input off and walks the men into a fixed formation around the right mask centre,
    /// levelling them while the spell breaks, the audio switches and the camera pans and zooms out.
    /// The men then return to human form and swim up 1750 units.
    /// </summary>
    private IEnumerator Scene_BreakNarrative () {
        inputMan.DisableInput();
        burlyMen.CancelWalk();
        Vector2 centerPoint = (Vector2)burlyMask.MaskRight.CenterPoint;
        // Offsets from the mask centre; a centre of (2000, -1024), for example, gives (1531.06,
        // -651.27), (1928.03, -1014.9) and (2465.91, -428.55).
        burlySpellCenterWaypoints[0].x = centerPoint.x - 468.94f;
        burlySpellCenterWaypoints[1].x = centerPoint.x - 71.97f;
        burlySpellCenterWaypoints[2].x = centerPoint.x + 465.91f;
        burlySpellCenterWaypoints[0].y = centerPoint.y + 372.73f;
        burlySpellCenterWaypoints[1].y = centerPoint.y + 9.1f;
        burlySpellCenterWaypoints[2].y = centerPoint.y + 595.45f;
        // Walk times are 4, 3.5 and 3 seconds; the left man's time is read after his walk starts
        // and is used for every fade and for the camera move.
        StartCoroutine(burlyMen.LeftBurlyMan.WalkTo(burlySpellCenterWaypoints[0], 4f));
        StartCoroutine(burlyMen.CenterBurlyMan.WalkTo(burlySpellCenterWaypoints[1], 3.5f));
        StartCoroutine(burlyMen.RightBurlyMan.WalkTo(burlySpellCenterWaypoints[2], 3f));
        StartCoroutine(steadyBeard.RotateBy(-steadyBeard.LocalRotation2D, steadyBeard.MoveTime));
        StartCoroutine(braveBeard.RotateBy(-braveBeard.LocalRotation2D, braveBeard.MoveTime));
        StartCoroutine(hastyBeard.RotateBy(-hastyBeard.LocalRotation2D, hastyBeard.MoveTime));
        
        float leftBurlyManMoveTime = burlyMen.LeftBurlyMan.MoveTime;
        burlyMask.SetToMax();
        StartCoroutine(mxMan.FadeOut(sfxSpellAmbience, leftBurlyManMoveTime, true, true));
        StartCoroutine(mxMan.FadeOut(sfxExpandedSpellAmbience, leftBurlyManMoveTime, true, true));
        StartCoroutine(maskUnderwater.BreakSpell(leftBurlyManMoveTime, burlyCurves.EaseIn));
        StartCoroutine(mxMan.FadeOut(sfxUnderwaterAmbience, leftBurlyManMoveTime, true, true));
        StartCoroutine(mxMan.FadeIn(sfxSjoormUnderwaterAmbience, 0.4f, leftBurlyManMoveTime));
        if (ieWatchSealSong != null && !sealSongHasFinished) {
            StopCoroutine(ieWatchSealSong);
            ieWatchSealSong = null;
            StartCoroutine(mxMan.FadeOut(mxSealSongAndSwimmingLoop, 3f, true, true));
        } else {
            mxMan.EmptyChannel(mxSealSongAndSwimmingLoop);
            StartCoroutine(mxMan.FadeOut(mxSelkieSwimmingLoop, 3f, true, true));
        }
        
        // NormalZoomSize / 0.66 is about 1.52 times normal, narrower than CameraWideSize; a normal
        // size of 540, for example, gives about 818.2.
        StartCoroutine(camera.PanAndZoomTo(centerPoint, camera.NormalZoomSize / 0.66f, leftBurlyManMoveTime));
        while (burlyMen.IsMoving || camera.IsMoving) yield return null;
        // Runs only after the men and the camera stop, undoing the spell's speed cuts and order.
        ResetMenFromSpellState();
        mxMan.Play(mxSpellBreak, false);
        fakeBurlySeals.SetActive(true);
        steadySealProp.Alpha = 1f; braveSealProp.Alpha = 1f; hastySealProp.Alpha = 1f;
        steadySealProp.Position2D = steadyBeard.Position2D;
        braveSealProp.Position2D = braveBeard.Position2D;
        hastySealProp.Position2D = hastyBeard.Position2D;
        burlyMen.Alpha = 0f;
        burlyMen.SetAnimatorBool("IsSeal", false, false);
        burlyMen.SetAnimatorBool("IsSilhouette", true);
        // Unlike in the surfacing ending, the silhouettes here are tinted maskColor, and only the
        // right man is turned to face left.
        burlyMen.SetColor(maskColor);
        burlyMen.LocalUniformScale2D = 0.6f;
        steadyBeard.Position2D = steadySealProp.Position2D;
        braveBeard.Position2D = braveSealProp.Position2D;
        hastyBeard.Position2D = hastySealProp.Position2D;
        burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left, true);
        StartCoroutine(steadyBeard.FadeIn(2f));
        StartCoroutine(steadySealProp.FadeOut(2f));
        StartCoroutine(braveBeard.FadeIn(2f));
        StartCoroutine(braveSealProp.FadeOut(2f));
        StartCoroutine(hastyBeard.FadeIn(2f));
        StartCoroutine(hastySealProp.FadeOut(2f));
        // VisitedPaths.sealsSpellBreak still holds its earlier value here because it is set at the
        // end; a repeat break plays one line and skips the second line at 2.5 seconds.
        if ((bool)stateMan.VisitedPaths["sealsSpellBreak"]) StartCoroutine(dxMan.Say("BRKR_0001", true));
        else StartCoroutine(dxMan.Say("BRNA_0001", false));
        while (hastyBeard.IsFading) yield return null;
        fakeBurlySeals.SetActive(false);
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true));
        // Each man rises 1750 units in 4.5 seconds while the bubbles fade; the camera colour
        // starts turning to midBGColor at 2.5 seconds.
        StartCoroutine(steadyBeard.MoveTo(new Vector2(steadyBeard.X, steadyBeard.Y + 1750f), 4.5f, burlyCurves.EaseIn, false));
        StartCoroutine(braveBeard.MoveTo(new Vector2(braveBeard.X, braveBeard.Y + 1750f), 4.5f, burlyCurves.EaseIn, false));
        StartCoroutine(hastyBeard.MoveTo(new Vector2(hastyBeard.X, hastyBeard.Y + 1750f), 4.5f, burlyCurves.EaseIn, false));
        StartCoroutine(bubbles.FadeOut(4.5f));
        yield return new WaitForSeconds(2.5f);
        if (!(bool)stateMan.VisitedPaths["sealsSpellBreak"]) StartCoroutine(dxMan.Say("BRNA_0002", true));
        StartCoroutine(camera.TransitionToColor(midBGColor, 2f, burlyCurves.EaseIn));
        
        while (burlyMen.IsMoving) yield return null;
        burlyMen.SetAnimatorBool("Walk", false, false);
        // All the men share DefaultMoveSpeed again after the per-man divisions in
        // ResetMenFromSpellState.
        burlyMen.MoveSpeed = burlyMen.DefaultMoveSpeed;
        while (mxMan.IsPlayingClip(mxSpellBreak) || camera.IsTransitioningColor) yield return null;
        // Runs only after the spell-break clip and the colour change have finished; the underwater
        // music then starts.
        mxMan.EmptyChannel(mxSpellBreak);
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        mxMan.Play(mxUnderwater, true);
        SendAnalyticsEvent(true);
        stateMan.VisitedPaths["sealsSpellBreak"] = true;
        stateMan.VisitedScenes["TheSeals"] = true;
        // The next room is told to start below the seals through belowSeals, the counterpart of
        // aboveRock in the surfacing ending.
        stateMan.SetValue("SjoormEncounter", "belowSeals", true);
        stateMan.LoadAndActivateRoom("Sjoorm Encounter");
    }
}
