/*
 * Stages a three-way encounter in which a tree carrying the burly men lands at sea, the sun sets,
 * a giant jaw rises, and the player's drags on the mask decide whether the jaws open or close.
 * Start and OnEnter restore the scene from two room-state flags. The scenes then run in order:
 * intro, reveal, the JawControl input loop, and finally either the open or the close scene. Each
 * ending records the chosen path, sends an analytics event and loads the same next room with a
 * different entry flag. JawControl and JawAutonomy share jawsCapturedTouch, so automatic chomping
 * stops while the player holds the jaws.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LeviathanEncounter : Room {
    /// <summary>
    /// Inspector-only flags that DebugOptions copies into roomState in test builds, so a tester can
    /// skip straight to the reveal or the jaw puzzle.
    /// </summary>
    [SerializeField] private bool introComplete;
    [SerializeField] private bool leviathanRevealed;
    
    [SerializeField] Color sunsetSilhouetteColor;
    [SerializeField] Color sunsetMaskColor;
    [SerializeField] Color sunsetSkyColor;
    [SerializeField] Color nightSkyColor;
    [SerializeField] Prop throwingTree;
    [SerializeField] GameObject throwingTreeFG;
    [SerializeField] GameObject throwingTreeBG;
    [SerializeField] ThrowingTree throwingTreeSilhouette;
    [SerializeField] GameObject fakeBurlyMen;
    [SerializeField] LeviathanJaws jaws;
    [SerializeField] Prop narrativeJaws;
    [SerializeField] Prop underwaterOverlay;
    [SerializeField] SeaWater water;
    [SerializeField] Prop clouds;
    [SerializeField] GameObject nightClouds;
    [SerializeField] Prop sun;
    [SerializeField] GameObject moon;
    [SerializeField] GameObject stars;
    [SerializeField] Prop sky;
    
    [SerializeField] BurlyWaypoints.BurlyMenWaypoints[] treeBendWaypoints; // Order: Steady, Brave, Hasty

    [SerializeField] AudioClip sfxOpenSeaAmbience;
    [SerializeField] AudioClip sfxOpenSeaNightAmbience;
    [SerializeField] AudioClip sfxOpenSeaSjoormAmbience;
    [SerializeField] AudioClip sfxUnderwaterAmbience;
    [SerializeField] AudioClip sfxTreeFalling;
    [SerializeField] AudioClip sfxOminousSplashes;
    [SerializeField] AudioClip sfxGoingDeeperUnderwater;
    [SerializeField] AudioClip sfxLargeSplash;
    [SerializeField] AudioClip[] sfxTreePaddling;
    [SerializeField] AudioClip mxLeadIn;
    [SerializeField] AudioClip mxLeviathanRevealAndLoop;
    [SerializeField] AudioClip mxLeviathanLoop;
    [SerializeField] AudioClip mxNight;
    [SerializeField] AudioClip mxUnderwater;
    
    /// <summary>
    /// Jaw rotation in degrees that splits the tree's behaviour: from 0 up to this value the tree
    /// slides between raised and settled, and above it the tree stays settled.
    /// </summary>
    const float treeRaiseJawRotation = 8f;

    Actor braveBeard, hastyBeard, steadyBeard;

    bool hasPreviouslyVisitedLeviathan;
    /// <summary>
    /// Written by JawControl and read by JawAutonomy, so a held touch stops the random chomps and
    /// the automatic return to neutral.
    /// </summary>
    bool jawsCapturedTouch;

    /// <summary>
    /// Set only by WatchLeviathanRevealMusic; both ending scenes check it to decide which music
    /// channel to fade out.
    /// </summary>
    bool revealMusicFinished;
    System.Collections.IEnumerator ieWatchLeviathanRevealMusic;
    
    /// <summary>
    /// Created once in Start, so the reveal scene and the re-entry branch of OnEnter both start
    /// this same enumerator instance.
    /// </summary>
    System.Collections.IEnumerator ieJawControl;

    /// <summary>
    /// Start positions for the three burly men on the tree, in the order that SetPositions applies
    /// them.
    /// </summary>
    Vector2[] burlyMenTreeWaypoints = new Vector2[3] { new Vector2(421.6667f, 240.0759f),  // Left
                                                        new Vector2(-638.3333f, 240.0759f), // Right
                                                        new Vector2(-140f, 240.0759f) };    // Center 

    Vector2 sunSunsetWaypoint = new Vector2(455.5f, 192f);
    /// <summary>
    /// Derived in Start from the tree's scene position, because they depend on where the tree was
    /// placed.
    /// </summary>
    Vector2 throwingTreeRaisedWaypoint, throwingTreeBreakWaypoint;
    Vector2 throwingTreeSettledWaypoint = new Vector2(0.5f, -222.5f);

    protected override void Start () {
        
        base.Start();
        
        // The raised position is 108 units above the tree's starting Y, and the break position
        // keeps that x but drops to Y -45.
        throwingTreeRaisedWaypoint = new Vector2(throwingTree.X, throwingTree.Y + 108f);
        throwingTreeBreakWaypoint = new Vector2(throwingTreeRaisedWaypoint.x, -45f);

        underwaterOverlay.Disable();
        ieJawControl = JawControl();
        
        nightClouds.SetActive(false);
        moon.SetActive(false);
        stars.SetActive(false);

        steadyBeard = burlyMen.SteadyBeard;
        braveBeard = burlyMen.BraveBeard;
        hastyBeard = burlyMen.HastyBeard;

        // The men are parented to the tree so they follow it while it rises, settles and bends;
        // Scene_LeviathanClose undoes this before throwing them.
        burlyMen.SetParent(throwingTree);
        burlyMen.SetPositions(burlyMenTreeWaypoints, skipFacing:true);
        burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left, playTurnAnimIfPossible:false);
        burlyMen.SetAnimatorBool("IsSilhouette", true);
        steadyBeard.SetColor(sunsetSilhouetteColor);
        braveBeard.SetColor(sunsetSilhouetteColor);
        hastyBeard.SetColor(sunsetSilhouetteColor);

        burlyMen.SetFootsteps(footsteps);

        // The mask accepts touches, but it must not move the men or the camera, and dragging stays
        // off until the intro's sunset enables it.
        burlyMask.controllingBurlyMen = false;
        burlyMask.controllingCamera = false;
        burlyMask.processTouchButDisableDrag = true;

        jaws.Hide();
        
    } // End of Start function

    protected override void OnEnter() {
        
        base.OnEnter();
        if (burlyEngine.TestBuild) {
            DebugOptions();
        }

        // A visit counts if either ending was ever reached, and later scenes use this to replace
        // the first-time dialogue with shorter lines.
        if ((bool)stateMan.VisitedPaths["leviathanOpen"] || (bool)stateMan.VisitedPaths["leviathanClose"]) {
            hasPreviouslyVisitedLeviathan = true;
        }

        // The two room-state flags choose the entry point: no intro yet runs the full intro, intro
        // only runs the reveal, and both flags restore the end state at once and hand control to
        // the player.
        if (!(bool)roomState["introComplete"]) {
            StartCoroutine(Scene_LeviathanIntro());
        } else {
            // This rebuilds the after-sunset state directly, without the intro's transitions, so
            // the room looks the same as when the intro finished.
            StartCoroutine(mxMan.FadeIn(sfxOpenSeaNightAmbience, 0.3f, defaultFadeTime));
            throwingTreeSilhouette.Alpha = 1;
            throwingTreeFG.SetActive(false);
            throwingTreeBG.SetActive(false);
            fakeBurlyMen.SetActive(false);
            burlyMask.SetColor(sunsetMaskColor);
            sun.Position2D = sunSunsetWaypoint;
            sky.SetColor(sunsetSkyColor);
            
            if (!(bool)roomState["leviathanRevealed"]) {
                StartCoroutine(Scene_LeviathanReveal());
            } else {
                // On re-entry after the reveal, the caveats mask, the visible jaws and the
                // reversed men match what Scene_LeviathanReveal leaves behind.
                SetCaveMask();
                jaws.Show();
                hastyBeard.FaceDirection(Actor.Facing.Left, playTurnAnimIfPossible:false);
                burlyMen.ReverseAnimation();
                mxMan.Play(mxLeviathanLoop, true);
                StartCoroutine(ieJawControl);
            }
        }
    } // End of OnEnter function

    protected override void OnExit() {
        base.OnExit();
    } // End of OnExit function

    void DebugOptions() {
        // The flags are only ever raised here, never cleared, so unticking them in the inspector
        // does not reset saved room state.
        if (introComplete) {
            roomState["introComplete"] = true;
        }
        if (leviathanRevealed) {
            roomState["leviathanRevealed"] = true;
        }
    }

    void SendAnalyticsEvent(bool openedJaws = false) {
        // The two "ThisCycle" values are always complementary, and the "previously" values come
        // from the VisitedPaths state as it stood before the caller sets the new path.
        analyticsEventData = new Dictionary<string, object>();
        analyticsEventData.Add("openedJawsThisCycle", openedJaws);
        analyticsEventData.Add("closedJawsThisCycle", !openedJaws);
        analyticsEventData.Add("previouslyOpenedJaws", stateMan.GetValue("VisitedPaths", "leviathanOpen"));
        analyticsEventData.Add("previouslyClosedJaws", stateMan.GetValue("VisitedPaths", "leviathanClose"));
        stateMan.AnalyticsEvent("finishedLeviathanEncounter", analyticsEventData);
    }

    void StartMusic () {
    } // End of StartMusic function

    protected override IEnumerator EnterNarrative() {
        // The water transition runs alongside the base narrative entry instead of before it, so
        // both fades overlap.
        StartCoroutine(water.TransitionToDXState(defaultFadeTime));
        yield return StartCoroutine(base.EnterNarrative());
    }

    protected override IEnumerator ExitNarrative() {
        StartCoroutine(water.TransitionToNormalState(defaultFadeTime));
        yield return StartCoroutine(base.ExitNarrative());
    }

    void SetCaveMask() {
        burlyMask.SetShape(BurlyMask.MaskType.Cave);
        burlyMask.SetColor(sunsetMaskColor);
    }

    /// <summary>
    /// Keeps the tree in step with the jaws while the reveal animates and input is off; the loop
    /// ends on the first frame that input is active and the pause menu is closed, which is when
    /// JawControl takes over the same job.
    /// </summary>
    System.Collections.IEnumerator MoveTreeDuringLeviathanReveal() {
        while (!inputMan.InputActive || PauseMenu.Active) {
            // Jaws rotated past the threshold (but short of their maximum) press the tree down to
            // the settled height; the sound plays only on the frame the height actually changes.
            if ((jaws.Rotation2D > treeRaiseJawRotation) && (jaws.Rotation2D < jaws.MaxRotation)) {
                if (!Mathf.Approximately(throwingTree.Y, throwingTreeSettledWaypoint.y)) {
                    throwingTreeSilhouette.PlaySettleSound();
                    throwingTree.Y = throwingTreeSettledWaypoint.y;
                }
            } else if (Mathf.Approximately(jaws.Rotation2D, 0f)) {
                if (!Mathf.Approximately(throwingTree.Y, throwingTreeRaisedWaypoint.y)) {
                    throwingTreeSilhouette.PlayRiseSound();
                    throwingTree.Y = throwingTreeRaisedWaypoint.y;
                }
            } else if (jaws.Rotation2D > 0) {
                    if ((jaws.Rotation2D < treeRaiseJawRotation) || (Mathf.Approximately(jaws.Rotation2D, treeRaiseJawRotation))) {
                    float jawRotationPercentage = (treeRaiseJawRotation - jaws.Rotation2D)/treeRaiseJawRotation;
                    throwingTree.Y = Mathf.Lerp(throwingTreeSettledWaypoint.y, throwingTreeRaisedWaypoint.y, jawRotationPercentage);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// The main interaction loop. It turns mask drags into jaw rotation, keeps the tree and the men
    /// posed to match the jaw angle on every frame, and on the first frame the jaws reach either
    /// limit it starts the matching ending scene and stops.
    /// </summary>
    System.Collections.IEnumerator JawControl () {
        
        // Declaring local variables
        MaskHalf leftMask = burlyMask.MaskLeft;
        MaskHalf rightMask = burlyMask.MaskRight;
        bool touchOriginatedOnLeft = true;
        bool endConditionReached = false;

        // Local variable declarations done
        inputMan.EnableInput();

        // Runs for the life of this component; it only acts while input is active and no touch is
        // held.
        StartCoroutine(JawAutonomy());

        while (!endConditionReached) {
            if (inputMan.InputActive) {
                if (burlyMask.CapturedTouch) {
                    // The side is fixed when the touch is first captured. A touch that lands on
                    // neither mask half never captures the jaws.
                    if (!jawsCapturedTouch) {
                        if (burlyMask.TouchedMask == leftMask) {
                            jawsCapturedTouch = true;
                            touchOriginatedOnLeft = true;
                        } else if (burlyMask.TouchedMask == rightMask) {
                            jawsCapturedTouch = true;
                            touchOriginatedOnLeft = false;
                        }
                    }
                    // Dragging away from the side the touch started on opens the jaws, and
                    // dragging back toward it closes them. The distance is negated for leftward
                    // drags, so its sign follows the drag direction.
                    if (jawsCapturedTouch && inputMan.InputPhase == TouchPhase.Moved) {
                        if (burlyMask.DragDirection == BurlyMask.Direction.Left) {
                            if (touchOriginatedOnLeft) {
                                jaws.OpenBy(-burlyMask.DragDistance);
                            } else {
                                jaws.CloseBy(-burlyMask.DragDistance);
                            }
                        } else if (burlyMask.DragDirection == BurlyMask.Direction.Right) {
                            if (touchOriginatedOnLeft) {
                                jaws.CloseBy(burlyMask.DragDistance);
                            } else {
                                jaws.OpenBy(burlyMask.DragDistance);
                            }
                        }
                    }
                } else if (jawsCapturedTouch || (inputMan.InputPhase == TouchPhase.Ended)) {
                    jawsCapturedTouch = false;
                    StartCoroutine(jaws.RotateToNeutral());
                }
            }
            
            // AtMax leads to the close scene and AtMin leads to the open scene. Setting
            // endConditionReached makes this the last iteration, so the scene starts only once.
            if (jaws.AtMax) {
                endConditionReached = true;
                StartCoroutine(Scene_LeviathanClose());
            } else if (jaws.AtMin) {
                endConditionReached = true;
                StartCoroutine(Scene_LeviathanOpen());
            } else if ((jaws.Rotation2D > treeRaiseJawRotation) && (jaws.Rotation2D < jaws.MaxRotation)) {
                if (!Mathf.Approximately(throwingTree.Y, throwingTreeSettledWaypoint.y)) {
                    throwingTreeSilhouette.PlaySettleSound();
                    throwingTree.Y = throwingTreeSettledWaypoint.y;
                    throwingTreeSilhouette.SetFrame(0);
                    burlyMen.SetPositions(treeBendWaypoints[0].Waypoints, skipFacing:true);
                }
            } else if (Mathf.Approximately(jaws.Rotation2D, 0f)) {
                if (!Mathf.Approximately(throwingTree.Y, throwingTreeRaisedWaypoint.y)) {
                    throwingTreeSilhouette.PlayRiseSound();
                    throwingTree.Y = throwingTreeRaisedWaypoint.y;
                    throwingTreeSilhouette.SetFrame(0);
                    burlyMen.SetPositions(treeBendWaypoints[0].Waypoints, skipFacing:true);
                }
            } else {
                if ((jaws.Rotation2D > 0) 
                    && ((jaws.Rotation2D < treeRaiseJawRotation) || (Mathf.Approximately(jaws.Rotation2D, treeRaiseJawRotation)))) {
                    float jawRotationPercentage;
                    jawRotationPercentage = (treeRaiseJawRotation - jaws.Rotation2D)/treeRaiseJawRotation;
                    throwingTree.Y = Mathf.Lerp(throwingTreeSettledWaypoint.y, throwingTreeRaisedWaypoint.y, jawRotationPercentage);
                    throwingTreeSilhouette.SetFrame(0);
                    burlyMen.SetPositions(treeBendWaypoints[0].Waypoints, skipFacing:true);
                } else {
                    // Rotation on the other side of neutral is read as a wrapped angle: 360 minus
                    // the rotation gives the distance from neutral, scaled by the distance to the
                    // maximum. For example, a rotation of 350 with DistanceFromNeutralToMax 20
                    // gives 0.5.
                    float jawRotationPercentage;
                    jawRotationPercentage = (360f - jaws.Rotation2D)/jaws.DistanceFromNeutralToMax;

                    // The bend frame is rounded up. With 4 bend frames and a fraction of 0.5, the
                    // frame is ceil(2) = 2; any bend at all gives at least frame 1.
                    int newIndex = Mathf.CeilToInt(throwingTreeSilhouette.NumBendFrames * jawRotationPercentage);
                    throwingTreeSilhouette.SetFrame(newIndex);
                    
                    // Each man moves between his slot in the first and the last bend-waypoint
                    // sets, using (frame+1)/(frames+1) as the factor. In the example above that is
                    // (2+1)/(4+1) = 0.6. Waypoint indices 0, 1 and 2 belong to Steady, Brave and
                    // Hasty.
                    steadyBeard.LocalPosition2D = Vector3.Lerp(treeBendWaypoints[0].Waypoints[0], treeBendWaypoints[treeBendWaypoints.Length-1].Waypoints[0], (newIndex + 1)/((float)throwingTreeSilhouette.NumBendFrames + 1));
                    braveBeard.LocalPosition2D = Vector3.Lerp(treeBendWaypoints[0].Waypoints[1], treeBendWaypoints[treeBendWaypoints.Length-1].Waypoints[1], (newIndex + 1)/((float)throwingTreeSilhouette.NumBendFrames + 1));
                    hastyBeard.LocalPosition2D = Vector3.Lerp(treeBendWaypoints[0].Waypoints[2], treeBendWaypoints[treeBendWaypoints.Length-1].Waypoints[2], (newIndex + 1)/((float)throwingTreeSilhouette.NumBendFrames + 1));
                    // The tree sinks toward the break height by the same fraction as the jaws.
                    throwingTree.Y = Mathf.Lerp(throwingTreeRaisedWaypoint.y, throwingTreeBreakWaypoint.y, jawRotationPercentage);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Makes the idle jaws chomp on their own. It waits 1 to 1.75 seconds, chomps by 8 to 15 only
    /// if the jaws are back at neutral, and returns them to neutral unless the player grabbed them
    /// during the chomp.
    /// </summary>
    IEnumerator JawAutonomy () {
        while (true) {
            if (inputMan.InputActive && !jawsCapturedTouch) {
                yield return new WaitForSeconds(Random.Range(1f, 1.75f));
                if (Mathf.Approximately(jaws.Rotation2D, 0f)) {
                    StartCoroutine(jaws.RandomChomp(Random.Range(8f, 15f)));
                    // The wait ends as soon as a touch is captured, so the player's drag takes
                    // over in the middle of a chomp.
                    while (!jawsCapturedTouch && jaws.IsRotating) {
                        yield return null;
                    }
                    if (!jawsCapturedTouch && inputMan.InputActive) {
                        StartCoroutine(jaws.RotateToNeutral());
                    }
                }
            } else {
                // Yielding one frame while idle keeps this endless loop from blocking the frame.
                yield return null;
            }
        }
    }
    /// <summary>
    /// Hands the reveal music off to its loop without a gap. It polls until fewer than four frames
    /// of playback remain, then schedules the loop on the DSP clock for the exact end time. For
    /// example, with a 30 s clip at 29.95 s and a DeltaTime of 0.0167, 0.05 remaining is below
    /// 0.0667, so the loop is scheduled 0.05 s ahead.
    /// </summary>
    System.Collections.IEnumerator WatchLeviathanRevealMusic() {
        AudioSource revealMusicChannel = mxMan.GetChannel(mxLeviathanRevealAndLoop);
        if (revealMusicChannel != null) {
            float timeRemaining;
            do {
                yield return null;
                timeRemaining = mxLeviathanRevealAndLoop.length - revealMusicChannel.time;
            } while (timeRemaining  > 4f*DeltaTime);
            mxMan.PlayScheduled(mxLeviathanLoop, (float)AudioSettings.dspTime + timeRemaining, true);
            yield return new WaitForSeconds(timeRemaining);
        } else {
            // Just play the loop
            mxMan.Play(mxLeviathanLoop, true);
        }
        revealMusicFinished = true;
        // The reveal channel is cleared only after the scheduled loop has had time to start.
        mxMan.EmptyChannel(mxLeviathanRevealAndLoop);
        yield return null;
    }
    System.Collections.IEnumerator Scene_LeviathanIntro () {

        // Pre-Conditions
        burlyMen.Alpha = 0;
        fakeBurlyMen.SetActive(true);
        burlyMask.Position2D = new Vector2(0, 1280);
        burlyMask.Rotation = new Vector3(0, 0, -90);
        burlyMask.MaskLeft.SetToMax();

        // The ambience is started only if it is not already playing, so a sound carried over from
        // the previous room is not restarted.
        if (!mxMan.IsPlayingClip(sfxOpenSeaAmbience)) {
            StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.3f, defaultFadeTime));
        }
        StartCoroutine(FadeInSound(sfxTreeFalling));

        // Wait for seconds while Burly Man opens eyes for dramatic effect.
        yield return new WaitForSeconds(2.5f);

        StartCoroutine(burlyMask.MoveTo(Vector2.zero, 0.5f));
        StartCoroutine(burlyMask.MaskLeft.ShrinkTo(Vector2.zero, 0.5f));
        // The tree is dropped from Y 1030, lands on the settled height, dips 30 units to -252.5
        // and springs back, giving a bounce on impact.
        throwingTree.Y = 1030f;

        yield return StartCoroutine(throwingTree.MoveTo(throwingTreeSettledWaypoint, 0.5f));
        throwingTreeSilhouette.PlayLandSound();
        
        yield return StartCoroutine(throwingTree.MoveTo(new Vector2(throwingTreeSettledWaypoint.x, -252.5f), 0.2667f, burlyCurves.EaseOut));
        yield return StartCoroutine(throwingTree.MoveTo(throwingTreeSettledWaypoint, 0.4f, burlyCurves.EaseOut));

        burlyMask.Rotation = Vector3.zero;

        // Input stays off until the tree's landing sounds finish.
        while (throwingTreeSilhouette.IsPlayingAudio) {
            yield return null;
        }

        // Dragging is allowed only during the 12-second sunset and is turned off again once the
        // mask colour transition, which this method waits on, is complete.
        burlyMask.processTouchButDisableDrag = false;
        inputMan.EnableInput();

        mxMan.Play(mxLeadIn, true);

        float sunsetTime = 12f;
        AnimationCurve sunsetCurve = burlyCurves.EaseInOut;
        // Every sunset transition shares one duration and one curve, so the day ambience, the sky,
        // the sun, the fading-in men and the mask colour all finish together.
        StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, sunsetTime, true));
        StartCoroutine(mxMan.FadeIn(sfxOpenSeaNightAmbience, sunsetTime));
        
        StartCoroutine(sun.MoveTo(sunSunsetWaypoint, sunsetTime, sunsetCurve));
        StartCoroutine(sky.TransitionToColor(sunsetSkyColor, sunsetTime, sunsetCurve));
        StartCoroutine(burlyMen.SteadyBeard.FadeIn(sunsetTime, sunsetCurve));
        StartCoroutine(burlyMen.BraveBeard.FadeIn(sunsetTime, sunsetCurve));
        StartCoroutine(burlyMen.HastyBeard.FadeIn(sunsetTime, sunsetCurve));
        StartCoroutine(throwingTreeSilhouette.FadeIn(sunsetTime, sunsetCurve));
        yield return StartCoroutine(burlyMask.TransitionMaskColor(sunsetMaskColor, sunsetTime, sunsetCurve));

        inputMan.DisableInput();
        burlyMask.processTouchButDisableDrag = true;

        if (!burlyMask.AtMin) {
            yield return StartCoroutine(burlyMask.CoContractToMin());
        }

        fakeBurlyMen.SetActive(false);
        throwingTreeFG.SetActive(false);
        throwingTreeBG.SetActive(false);

        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(EnterNarrative());
        
        // Returning players hear one recap line, and first-time players hear the four-line
        // introduction. In both cases the splash sound fades out if it is still playing.
        if (hasPreviouslyVisitedLeviathan) {
            StartCoroutine(FadeInSound(sfxOminousSplashes, 1f));
            yield return StartCoroutine(dxMan.Say("LVIR_0001", true));
            
            if (IsPlayingAudio) {
                StartCoroutine(FadeOutSound(2f));
            }
        } else {
            yield return StartCoroutine(dxMan.Say("LVIN_0001"));
            StartCoroutine(FadeInSound(sfxOminousSplashes, 1f));
            yield return StartCoroutine(dxMan.Say("LVIN_0002"));
            yield return StartCoroutine(dxMan.Say("LVIN_0003"));
            if (IsPlayingAudio) {
                StartCoroutine(FadeOutSound(2f));
            }
            yield return StartCoroutine(dxMan.Say("LVIN_0004", true));
        }
        
        StartCoroutine(ExitNarrative());
        yield return StartCoroutine(mxMan.FadeOut(mxLeadIn, 2f, true));

        // The flag is set only after the whole intro has finished, so leaving the room mid-intro
        // replays it on the next entry.
        roomState["introComplete"] = true;
        StartCoroutine(Scene_LeviathanReveal());
        yield break;
    } // End of Scene_LeviathanIntro function

    /// <summary>
    /// Raises the jaws with the tree riding on them, plays a branch snag, and on a first visit
    /// narrates over a close-up jaw prop. It ends by marking the reveal done and starting the jaw
    /// puzzle.
    /// </summary>
    System.Collections.IEnumerator Scene_LeviathanReveal () {
        jaws.SetOpen();
        yield return new WaitForSeconds(2f);
        mxMan.Play(mxLeviathanRevealAndLoop, false);

        // The watcher is kept in a field so that either ending scene can stop it if the player
        // finishes before the reveal music reaches its loop.
        ieWatchLeviathanRevealMusic = WatchLeviathanRevealMusic();
        StartCoroutine(ieWatchLeviathanRevealMusic);

        jaws.Show();
        // Input is still off here, so this coroutine drives the tree for the whole reveal and
        // exits once JawControl enables input.
        StartCoroutine(MoveTreeDuringLeviathanReveal());
        yield return StartCoroutine(jaws.RotateBy(-45f, 1f, burlyCurves.EaseIn));

        jaws.PlaySnappingSound();
        hastyBeard.FaceDirection(Actor.Facing.Left, playTurnAnimIfPossible:false);
        burlyMen.ReverseAnimation();
        StartCoroutine(braveBeard.WalkTo(braveBeard.X + 70, 0.5f));
        StartCoroutine(hastyBeard.WalkTo(hastyBeard.X + 50, 0.5f));
        yield return StartCoroutine(steadyBeard.WalkTo(steadyBeard.X - 60, 0.5f));

        yield return new WaitForSeconds(0.5f);

        jaws.PlaySnaggingOnBranchSound();

        // The snag wiggle rotates by +10, -10, +5 and -5, which nets to zero; SetNeutral then
        // removes any leftover rounding.
        yield return StartCoroutine(jaws.RotateBy(10f, 0.4f));
        yield return StartCoroutine(jaws.RotateBy(-10f, 0.2f));
        yield return StartCoroutine(jaws.RotateBy(5f, 0.2667f));
        yield return StartCoroutine(jaws.RotateBy(-5f, 0.1667f));
        jaws.SetNeutral();

        // On a first visit, the water and the jaws are faded out and replaced by a narrative jaw
        // prop under the dialogue overlay, then restored afterwards.
        if (!hasPreviouslyVisitedLeviathan) {    
            StartCoroutine(water.FadeOut(defaultFadeTime));
            StartCoroutine(narrativeJaws.FadeIn(defaultFadeTime));
            
            yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));
            
            yield return StartCoroutine(dxMan.Say("LVRV_0001"));
            yield return StartCoroutine(dxMan.Say("LVRV_0002"));
            StartCoroutine(dxMan.Say("LVRV_0003", true));
            // The third line is not awaited, so Steady can glance left and back at the line's
            // pause before the code waits for the rest of it.
            yield return StartCoroutine(dxMan.WaitForPause());

            steadyBeard.FaceDirection(Actor.Facing.Left, playTurnAnimIfPossible:false);
            yield return new WaitForSeconds(2f*burlyMen.PauseBetweenBurlyMen());
            steadyBeard.FaceDirection(Actor.Facing.Right, playTurnAnimIfPossible:false);
            
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            
            SetCaveMask();
            StartCoroutine(water.FadeIn(defaultFadeTime));
            StartCoroutine(narrativeJaws.FadeOut(defaultFadeTime));
          
            yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));
        } else {
            SetCaveMask();  
        }

        roomState["leviathanRevealed"] = true;
        // This starts the shared enumerator created in Start.
        StartCoroutine(ieJawControl);

        yield break;
    } // End of Scene_LeviathanReveal function
    
    System.Collections.IEnumerator Scene_LeviathanOpen () {

        inputMan.DisableInput();
        // If the watcher is still running, the loop may already be scheduled, so it is stopped and
        // the reveal track is faded out; otherwise only the loop is playing and that is faded.
        if (ieWatchLeviathanRevealMusic != null && !revealMusicFinished) {
            StopCoroutine(ieWatchLeviathanRevealMusic);
            ieWatchLeviathanRevealMusic = null;
            mxMan.Stop(mxLeviathanLoop, true);
            StartCoroutine(mxMan.FadeOut(mxLeviathanRevealAndLoop, 1f, true));
        } else {
            StartCoroutine(mxMan.FadeOut(mxLeviathanLoop, 1f, true));
        }
        
        // The tree and the men are snapped to their upright, settled pose, whatever bend the jaws
        // left them in.
        throwingTreeSilhouette.SetFrame(0);
        burlyMen.SetPositions(treeBendWaypoints[0].Waypoints, skipFacing:true);
        throwingTree.Y = throwingTreeSettledWaypoint.y;
        
        jaws.SetForcedOpen();
        
        yield return new WaitForSeconds(1f);
        
        StartCoroutine(jaws.PlayYelpSound());
        
        StartCoroutine(mxMan.FadeOut(sfxOpenSeaNightAmbience, 3.25f, true));
        StartCoroutine(mxMan.FadeIn(sfxOpenSeaSjoormAmbience, 0.3f, 3.25f));

        yield return StartCoroutine(jaws.MoveTo(new Vector2(0f, -110f), 2f, burlyCurves.EaseIn));

        yield return new WaitForSeconds(0.5f);

        yield return StartCoroutine(EnterNarrative());

        if (hasPreviouslyVisitedLeviathan) {
            yield return StartCoroutine(dxMan.Say("LVOR_0001"));
        } else {
            yield return StartCoroutine(dxMan.Say("LVOP_0001"));
        }

        burlyMen.ForwardAnimation();
        // The men reverse the steps they took during the reveal: Brave -70, Hasty -50 and Steady
        // +60 undo +70, +50 and -60.
        StartCoroutine(braveBeard.WalkTo(braveBeard.X - 70, 1f));
        StartCoroutine(hastyBeard.WalkTo(hastyBeard.X - 50, 0.7f, hastyBeard.FaceRight(playTurnAnimIfPossible:false)));
        yield return StartCoroutine(steadyBeard.WalkTo(steadyBeard.X + 60, 0.85f));
        // Steady and Hasty then swap positions. Only Steady's walk is awaited, so the swap uses
        // wherever Hasty has reached by that moment.
        Vector2 newHastyBeardPosition = steadyBeard.Position2D;
        steadyBeard.Position2D = hastyBeard.Position2D;
        hastyBeard.Position2D = newHastyBeardPosition;

        yield return new WaitForSeconds(0.667f);

        Vector2 steadyBeardStartPos = steadyBeard.Position2D;
        yield return StartCoroutine(steadyBeard.WalkTo(new Vector2(-200f, steadyBeard.Y), 1f));
        steadyBeard.SetAnimatorTrigger("Reach");

        yield return new WaitForSeconds(0.8333f);

        // The tree changes to its paddle sprite partway through Steady's reach animation.
        throwingTreeSilhouette.SetPaddleVersion();
        
        yield return StartCoroutine(steadyBeard.WaitForAnimationToFinish("SteadyBeard-Reach_Silhouette"));

        yield return StartCoroutine(steadyBeard.WalkTo(steadyBeardStartPos, 1f));

        yield return new WaitForSeconds(0.1f);

        // From here on, Steady's footsteps use the paddling sounds and his animator uses the
        // paddle states.
        steadyBeard.SetFootsteps(sfxTreePaddling);
        steadyBeard.SetAnimatorBool("HasPaddle_Tree", true);

        mxMan.Play(mxNight, true);

        if (!hasPreviouslyVisitedLeviathan) {
            steadyBeard.SetAnimatorBool("IsPaddling_Tree", true);
            yield return StartCoroutine(dxMan.Say("LVOP_0002", true));
            steadyBeard.SetAnimatorBool("IsPaddling_Tree", false);
            yield return StartCoroutine(steadyBeard.WaitForAnimatorState("Rest-Paddle-Tree"));
        }

        // The analytics event is sent before VisitedPaths is updated, so its "previously" values
        // exclude this ending.
        SendAnalyticsEvent(openedJaws:true);
        stateMan.VisitedPaths["leviathanOpen"] = true;
        stateMan.VisitedScenes["LeviathanEncounter"] = true;
        // This entry flag tells the next room to start with the men above the tree.
        stateMan.SetValue("SjoormEncounter", "aboveTree", true);
        stateMan.LoadAndActivateRoom("Sjoorm Encounter");

        yield break;
    } // End of Scene_LeviathanOpen function

    System.Collections.IEnumerator Scene_LeviathanClose () {
        // Only the shared height of 1300 is used below, to throw each man straight up from his
        // current x.
        Vector2[] burlyMenThrownWaypoints = new Vector2[] { new Vector2(-140f, 1300f),  // Center 
                                                            new Vector2(-638.3333f, 1300f), // Right
                                                            new Vector2(421.6667f, 1300f)};    // Left

        inputMan.DisableInput();
        // The tree is forced to its last bend frame, and the men to the matching waypoint set.
        // This indexes treeBendWaypoints by NumBendFrames, so the array needs at least
        // NumBendFrames + 1 entries.
        throwingTreeSilhouette.SetFrame(throwingTreeSilhouette.NumBendFrames);
        burlyMen.SetPositions(treeBendWaypoints[throwingTreeSilhouette.NumBendFrames].Waypoints, skipFacing:true);
        if (ieWatchLeviathanRevealMusic != null && !revealMusicFinished) {
            StopCoroutine(ieWatchLeviathanRevealMusic);
            ieWatchLeviathanRevealMusic = null;
            mxMan.Stop(mxLeviathanLoop, true);
            StartCoroutine(mxMan.FadeOut(mxLeviathanRevealAndLoop, 1f, true));
        } else {
            StartCoroutine(mxMan.FadeOut(mxLeviathanLoop, 1f, true));
        }
        // The men are detached from the tree so that the break and the hiding of the tree do not
        // carry them along.
        burlyMen.ResetParent();

        StartCoroutine(steadyBeard.MoveTo(new Vector2(steadyBeard.X, burlyMenThrownWaypoints[2].y), 0.3f));
        StartCoroutine(braveBeard.MoveTo(new Vector2(braveBeard.X, burlyMenThrownWaypoints[1].y), 0.3f));
        StartCoroutine(hastyBeard.MoveTo(new Vector2(hastyBeard.X, burlyMenThrownWaypoints[0].y), 0.3f));
        
        // Waiting one frame lets the throw coroutines start before the tree breaks.
        yield return null;

        throwingTreeSilhouette.Break();

        yield return StartCoroutine(jaws.RotateToClosed(0.5f));
        
        // Once the jaws shut, the sea scene is hidden and the overlay is made fully opaque, so the
        // fall plays on a blank backdrop.
        throwingTree.Hide();
        water.Disable();
        burlyMask.Hide();
        dxOverlay.Alpha = 1f;
        
        if (hasPreviouslyVisitedLeviathan) {
            yield return new WaitForSeconds(0.5f);
            mxMan.Play(sfxGoingDeeperUnderwater, 0.75f);
            jaws.FadeLeviathanVocalizations();
            yield return new WaitForSeconds(1f);
        } else {
            StartCoroutine(dxMan.Say("LVCL_0001"));
            mxMan.Play(sfxGoingDeeperUnderwater, 0.75f);
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            jaws.FadeLeviathanVocalizations();
            yield return new WaitForSeconds(1f);
        }
        jaws.Disable();
        
        // The fall runs from Y 2200 to -2200 at 0.4 scale. Brave and Hasty start 0.1 s apart and
        // Steady last; only Steady's fall is awaited.
        Vector2[] burlyMenFallTopWaypoints = new Vector2[] {new Vector2(-185f, 2200f),
                                                            new Vector2(23.5f, 2200f),
                                                            new Vector2(185.5f, 2200f)};
        Vector2[] burlyMenFallBottomWaypoints = new Vector2[] {new Vector2(-185f, -2200f),
                                                                new Vector2(23.5f, -2200f),
                                                                new Vector2(185.5f, -2200f)};
    
        burlyMen.ForwardAnimation();
        burlyMen.LocalScale = new Vector3(0.4f, 0.4f, 1f);
        burlyMen.SetPositions(burlyMenFallTopWaypoints);
        StartCoroutine(braveBeard.MoveTo(burlyMenFallBottomWaypoints[1], 2f));
        yield return new WaitForSeconds(0.1f);
        StartCoroutine(hastyBeard.MoveTo(burlyMenFallBottomWaypoints[2], 2f));
        yield return new WaitForSeconds(0.1f);
        StartCoroutine(mxMan.FadeOut(sfxGoingDeeperUnderwater, 4.5f, true));
        yield return StartCoroutine(steadyBeard.MoveTo(burlyMenFallBottomWaypoints[0], 2f));
        burlyMen.ResetParent();
        // The men are kept alive across the room load that ends this scene.
        DontDestroyOnLoad(burlyMen);

        PlayAudioClip(sfxLargeSplash);
        underwaterOverlay.Enable();
        // The underwater overlay starts one orthographic half-height below the camera centre and
        // sweeps up to the same distance above it.
        underwaterOverlay.Y = -uiCamera.OrthographicSize;
        StartCoroutine(mxMan.FadeOut(sfxOpenSeaNightAmbience, 0.5f, true));
        yield return StartCoroutine(underwaterOverlay.MoveTo(new Vector2(0f, uiCamera.OrthographicSize), 0.5f));
        StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, 1f, true));
        
        mxMan.Play(mxUnderwater, true);
        yield return new WaitForSeconds(2.2333f);

        yield return StartCoroutine(dxMan.Say("LVCL_0002", true));

        // Analytics is sent before the visit is recorded, as in the open ending. The second flag
        // makes the next room start underwater.
        SendAnalyticsEvent(openedJaws:false);
        stateMan.VisitedPaths["leviathanClose"] = true;
        stateMan.VisitedScenes["LeviathanEncounter"] = true;
        stateMan.SetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids", true);
        stateMan.LoadAndActivateRoom("Sjoorm Encounter");
        
        yield break;
    } // End of Scene_LeviathanClose function
} // End of LeviathanEncounter
