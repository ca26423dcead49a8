/*
 * Runs the troll island room as a chain of scripted coroutine scenes, each ending by starting or
 * enabling the next step. Arrival plays the intro, then touching the bird while the camera is in
 * the middle zoom zone reveals the troll, and panning back left past a set x makes the troll
 * return. After the return, touching the boat leads to the tree toss and the "Leviathan Encounter"
 * room, and touching the small tree leads to the boat escape and "The Mermaids". Three roomState
 * flags record how far the room has got, and OnEnter reads them to rebuild the matching stage.
 * Scene coroutines share the inherited camera, group, mask, music and dialogue objects, and most
 * of them hold input off until they finish.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Derives from Room. Members such as camera, burlyMen, burlyMask, mxMan, dxMan, stateMan,
/// roomState, dxOverlay and defaultFadeTime are not declared here, so they come from that base
/// class.
/// </summary>
public class TrollIsland : Room
{
    /// <summary>
    /// Start gives this one value to both the camera and the burly group, so the pan and the walk
    /// keep the same pace.
    /// </summary>
    [SerializeField]
    private float moveSpeed = 120;
    /// <summary>
    /// Sets the close zoom to three fifths of the camera's normal orthographic size; for example, a
    /// normal size of 500 gives a close size of 300.
    /// </summary>
    private float camCloseSizePercentage = 3f / 5f;
    /// <summary>
    /// WatchForTrollReturn keeps looping while camera.X is greater than this, so the return scene
    /// starts once the camera has panned left to x = -149 or past it.
    /// </summary>
    private float camStartTrollReturnX = -149;
    /// <summary>
    /// These three inspector flags are read only by DebugOptions in test builds, which copies them
    /// into roomState before OnEnter branches on those flags.
    /// </summary>
    [SerializeField]
    private bool arrivedAtIsland;
    [SerializeField]
    private bool awakenedTroll;
    [SerializeField]
    private bool trollHasReturned;
    /// <summary>
    /// Index 0 supplies the ground y for every on-beach waypoint array and the left edge of the
    /// zoom zones, and index 2 is the point the men reach before leaving the path at the reveal, so
    /// the array needs at least three entries.
    /// </summary>
    [SerializeField]
    private Vector2[] walkPathPoints;

    //OTHER
    [SerializeField]
    private Prop whiteOverlay;
    [SerializeField]
    private Prop beachOutlineShort;
    [SerializeField]
    private Prop beachOutlineLong;
    [SerializeField]
    private BurlyGroup maskWhaleMaw;
    [SerializeField]
    private Prop whaleMawTop;
    [SerializeField]
    private Prop openSeaAmbience;
    [SerializeField]
    private SeaWater seaWater;
    [SerializeField]
    private Boat boat;
    [SerializeField]
    private Bird bird;
    [SerializeField]
    private Prop islandForeground;
    [SerializeField]
    private Prop islandMidground;
    /// <summary>
    /// Shown until the reveal, then deactivated as the animated troll is enabled in its place.
    /// </summary>
    [SerializeField]
    private GameObject trollPreReveal;
    [SerializeField]
    private Prop[] trollMasks;
    [SerializeField]
    private Troll troll;
    [SerializeField]
    private Prop fistAndTree;
    [SerializeField]
    private GameObject fistClosed;
    [SerializeField]
    private Prop fistOpen;
    [SerializeField]
    private Prop smallTree;
    [SerializeField]
    private Prop treeOutlines;
    [SerializeField]
    private Prop menOnTree;
    [SerializeField]
    private Prop treeTossGroup;
    [SerializeField]
    private GameObject clouds;
    /// <summary>
    /// Deactivated at the start of both endings so nothing stays held at the left edge.
    /// </summary>
    [SerializeField]
    private GameObject boundLeft;
    /// <summary>
    /// The Vector3 initializer is converted to Vector2, so its Z is dropped. The intro moves the
    /// boat here while it is on layer 5, then snaps it to boatLandfallWaypoint once the fade ends.
    /// </summary>
    private Vector2 boatUILandfallWaypoint = new Vector3(-264.5f, -131);
    /// <summary>
    /// Captured from the boat's scene position in Start, before the intro moves the boat anywhere.
    /// </summary>
    private Vector2 boatLandfallWaypoint;
    /// <summary>
    /// Indexed by man: 0 is steadyBeard, 1 is braveBeard and 2 is whichever man is left, as picked
    /// in WalkSingleManToTrollReveal.
    /// </summary>
    private Vector2[] burlyTrollRevealWaypoints = new Vector2[]
    {
        new Vector2(534, 184),
        new Vector2(419, 184),
        new Vector2(363, 83.925f)
    };
    /// <summary>
    /// Same indexing as the reveal points: 0 is steadyBeard, 1 is braveBeard and 2 is hastyBeard.
    /// </summary>
    private Vector2[] burlyTrollConversationWaypoints = new Vector2[]
    {
        new Vector2(878, 184),
        new Vector2(514, 184),
        new Vector2(752, 113.925f)
    };
    /// <summary>
    /// During the reveal, steadyBeard walks to entry 0 and hastyBeard to entry 2, and OnEnter
    /// passes the whole array to SetPositions to restore the post-conversation layout.
    /// </summary>
    private Vector2[] burlyTrollConversationEndWaypoints = new Vector2[]
    {
        new Vector2(850, 184),
        new Vector2(535, 184),
        new Vector2(612, 114)
    };
    /// <summary>
    /// Filled in Start, because its y comes from the serialized walkPathPoints and a C# field
    /// initializer cannot read another instance field.
    /// </summary>
    private Vector2[] burlyTrollReturnCloseWaypoints;
    /// <summary>
    /// Camera targets for each stage. camTrollReturnWaypoint also serves as both the minimum and
    /// the maximum bound once the troll is back, which pins the camera there.
    /// </summary>
    private Vector2 camIntroWaypoint = new Vector2(-3000, -512);
    private Vector2 camLandfallWaypoint = new Vector2(-951, 0);
    private Vector2 camTrollRevealWaypoint = new Vector2(301, 256);
    private Vector2 camTrollConversationWaypoint = new Vector2(299, 662);
    private Vector2 camTrollConversationEndWaypoint = new Vector2(691, 512);
    private Vector2 camTrollReturnWaypoint = new Vector2(-700, 0);
    private Vector2 camTrollReturnConversationWaypoint = new Vector2(-700, 384);
    private Vector2 trollReturnWaypoint = new Vector2(-162.5f, 91.5f);
    private Vector2 trollWatchingBoatSailAwayWaypoint = new Vector2(1223.5f, 391.5f);
    /// <summary>
    /// Set in Start from the troll's scene y, so the troll leaves the scene horizontally.
    /// </summary>
    private Vector2 trollOffscreenWaypoint;
    private Vector3 boatIntroWaypoint = new Vector3(-1500, 135, 120);

    [SerializeField]
    private AudioClip sfxRumble;
    [SerializeField]
    private AudioClip sfxTrollIslandAmbience;
    [SerializeField]
    private AudioClip sfxOpenSeaAmbience;
    [SerializeField]
    private AudioClip sfxBoatTossCut;
    [SerializeField]
    private AudioClip mxIslandExploration;
    [SerializeField]
    private AudioClip mxTrollReveal;
    [SerializeField]
    private AudioClip mxTrollDialogueLoop;
    [SerializeField]
    private AudioClip mxTrollTheme;
    [SerializeField]
    private AudioClip mxHappy;
    [SerializeField]
    private AudioClip mxSad;
    [SerializeField]
    private AudioClip mxTreeToss;
    [SerializeField]
    private AudioClip mxBoatEscape;

    /// <summary>
    /// Cached from burlyMen in Start, so scenes can direct each man by role whatever his current
    /// slot in the group.
    /// </summary>
    private Actor braveBeard;
    private Actor hastyBeard;
    private Actor steadyBeard;
    /// <summary>
    /// Written only by ZoomTowardSittingTroll, and true only while camera.X is at least -300 and
    /// less than 600. OnTouch_Bird ignores touches otherwise.
    /// </summary>
    private bool canTouchBird;
    /// <summary>
    /// Set in OnEnter when either ending has been seen in an earlier cycle. It selects the shorter
    /// repeat dialogue in the intro and the reveal.
    /// </summary>
    private bool hasPreviouslyVisitedTroll;
    /// <summary>
    /// Set by WalkMenToTrollReveal and checked before each man starts walking and before he leaves
    /// the path.
    /// </summary>
    private bool walkingMenToTrollReveal;
    /// <summary>
    /// Written by WatchForTrollReturn and reapplied by Scene_TrollReturn, so the camera starts that
    /// scene at the height the watch left it.
    /// </summary>
    private float lastCameraY;
    /// <summary>
    /// Set in Start and again by PushBoatAndWaterBack. The intro and RestoreBoatAndWaterZ both
    /// write it back to the boat.
    /// </summary>
    private float originalBoatZ;
    private float originalSeaWaterZ;
    /// <summary>
    /// Keeps the handle of the endless zoom loop, because Scene_TrollReveal has to stop that exact
    /// coroutine before it moves the camera itself.
    /// </summary>
    private IEnumerator ieZoomTowardSittingTroll;

    protected override void Start()
    {
        base.Start();

        // Bird touches are wired later, in ZoomTowardSittingTroll, so the bird does nothing until
        // that zoom loop is running.
        boat.GetComponent<TouchListener>().OnTouch = OnTouch_Boat;
        smallTree.GetComponent<TouchListener>().OnTouch = OnTouch_SmallTree;

        // The fist-and-tree prop stays off until Scene_TrollReturn enables it for the fist drop.
        fistAndTree.Disable();
        burlyTrollReturnCloseWaypoints = new Vector2[]
        {
            new Vector2(-874, walkPathPoints[0].y),
            new Vector2(-943, walkPathPoints[0].y),
            new Vector2(-1044, walkPathPoints[0].y),
        };
        boatLandfallWaypoint = boat.Position;
        originalBoatZ = boat.Z;
        // Needs troll.Y, so it can only be computed at runtime.
        trollOffscreenWaypoint = new Vector2(-2500, troll.Y);

        camera.MoveSpeed = moveSpeed;
        braveBeard = burlyMen.BraveBeard;
        hastyBeard = burlyMen.HastyBeard;
        steadyBeard = burlyMen.SteadyBeard;

        burlyMen.MoveSpeed = moveSpeed;
        burlyMen.SetWalkPath(walkPathPoints);
        burlyMen.SetFootsteps(footsteps);
        // Lets the mask move the men when its primary side is at its limit and look past the room
        // bounds, per these flag names.
        burlyMask.moveMenWhenPrimaryAtMax = true;
        burlyMask.peekPastBounds = true;
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        // Runs before any roomState read below, so the debug flags can put the room into a later
        // stage.
        if (burlyEngine.TestBuild)
        {
            DebugOptions();
        }

        // Both global path flags are unboxed straight to bool. Once either ending has been
        // reached, the scenes use their repeat dialogue.
        if ((bool)stateMan.VisitedPaths["outwittedTroll"] || (bool)stateMan.VisitedPaths["tossedByTroll"])
        {
            hasPreviouslyVisitedTroll = true;
        }

        if (stateMan.PreviousRoom == "WhaleInterior")
        {
            bool sceneDancesWithNymphsHaveBeenViewed = (bool)stateMan.VisitedPaths["waitedWithNymphs"];
        }
        
        // Restores one of three stages from the flags. Arrived only: back at the landing, with the
        // zoom watcher running. Awakened but no return: at the end of the conversation, with the
        // return watcher running. Returned: locked at the return view, waiting for the player's
        // choice.
        if ((bool)roomState["arrivedAtIsland"])
        {
            maskWhaleMaw.Disable();
            whiteOverlay.Disable();
            boat.SetSailsDown();

            mxMan.Play(sfxTrollIslandAmbience, 0.75f, true, true);
            openSeaAmbience.Disable();

            // The intro already ran, so the camera jumps straight to the landing spot. The zoom
            // loop is restarted, since it is what enables bird touches.
            if (!(bool)roomState["awakenedTroll"])
            {
                camera.Position2D = camLandfallWaypoint;
                ieZoomTowardSittingTroll = ZoomTowardSittingTroll();
                StartCoroutine(ieZoomTowardSittingTroll);
                StartMusic();
            }
            else
            {
                // The troll is standing and flipped, the pre-reveal art is off and the bird is
                // disabled, so the reveal cannot be triggered again.
                trollPreReveal.SetActive(false);
                bird.Disable();
                troll.Enable();
                troll.SetStanding();
                troll.Flip();
                dxOverlay.Z = 600;

                // Mirrors the end of Scene_TrollReveal. The troll stays hidden until
                // Scene_TrollReturn shows it again.
                if (!(bool)roomState["trollHasReturned"])
                {
                    camera.Position2D = camTrollConversationEndWaypoint;
                    burlyMen.SetPositions(burlyTrollConversationEndWaypoints);
                    troll.Hide();
                    StartMusic();
                    StartCoroutine(WatchForTrollReturn());
                }
                else
                {
                    // Mirrors the end of Scene_TrollReturn: camera bounds pinned to one point, the
                    // group out of the mask's control, and the small tree enabled for the escape
                    // choice.
                    burlyMen.SetPositions(burlyTrollReturnCloseWaypoints);
                    camera.Position2D = camTrollReturnWaypoint;
                    troll.Position2D = trollReturnWaypoint;
                    troll.Z = 100;
                    mxMan.Play(mxTrollTheme, true);
                    smallTree.Enable();
                    burlyMask.controllingBurlyMen = false;
                    camera.SetBounds(camTrollReturnWaypoint, camTrollReturnWaypoint);
                    StartCoroutine(MenDeliberateOverChoice());
                }
            }

            // Every restored stage hands control back here. The intro path enables input itself at
            // the end of Scene_TrollIntro.
            inputMan.EnableInput();
        }
        else
        {
            StartCoroutine(Scene_TrollIntro());
        }
    }

    protected override void OnExit()
    {
        base.OnExit();
    }

    /// <summary>
    /// After the return, the boat starts the tree toss. Before the troll wakes, it replays the boat
    /// narration. Between the awakening and the return, a touch does nothing.
    /// </summary>
    private void OnTouch_Boat(TouchInfo touch)
    {
        if ((bool)roomState["trollHasReturned"])
        {
            StartCoroutine(Scene_TreeToss());
        }
        else if (!(bool)roomState["awakenedTroll"])
        {
            StartCoroutine(Scene_BoatCheckNarrative());
        }
    }

    private void OnTouch_SmallTree(TouchInfo touch)
    {
        StartCoroutine(Scene_BoatEscape());
    }

    /// <summary>
    /// The listener is attached by ZoomTowardSittingTroll, and canTouchBird limits the reveal to
    /// the middle zoom zone.
    /// </summary>
    private void OnTouch_Bird(TouchInfo touch)
    {
        if (canTouchBird)
        {
            StartCoroutine(Scene_TrollReveal());
        }
    }

    /// <summary>
    /// Only ever sets flags to true, so the inspector toggles can skip ahead but cannot clear saved
    /// progress.
    /// </summary>
    private void DebugOptions()
    {
        if (arrivedAtIsland)
        {
            roomState["arrivedAtIsland"] = true;
        }

        if (awakenedTroll)
        {
            roomState["awakenedTroll"] = true;
        }

        if (trollHasReturned)
        {
            roomState["trollHasReturned"] = true;
        }
    }

    /// <summary>
    /// The two "ThisCycle" entries are always opposites. Both callers run this before writing the
    /// matching VisitedPaths flag, so the "previously" entries show only earlier cycles.
    /// </summary>
    private void SendAnalyticsEvent(bool outwittedTroll = false)
    {
        analyticsEventData = new System.Collections.Generic.Dictionary<string, object>
        {
            { "outwittedTrollThisCycle", outwittedTroll },
            { "tossedByTrollThisCycle", !outwittedTroll },
            { "previouslyOutwittedTroll", stateMan.GetValue("VisitedPaths", "outwittedTroll") },
            { "previouslyTossedByTroll", stateMan.GetValue("VisitedPaths", "tossedByTroll") },
        };
        stateMan.AnalyticsEvent("finishedTrollIsland", analyticsEventData);
    }

    private void StartMusic()
    {
        mxMan.Play(mxIslandExploration, true);
    }

    private void PlayTrollThemes()
    {
        mxMan.Play(mxTrollTheme, true);
        mxMan.Play(mxHappy, 0, true, true);
    }

    /// <summary>
    /// Shifts the water and boat depth before the base narrative entry runs. The mask fade-out is
    /// started but not awaited, so it runs alongside the base coroutine.
    /// </summary>
    protected override IEnumerator EnterNarrative()
    {
        PushBoatAndWaterBack();
        StartCoroutine(burlyMask.FadeOut(defaultFadeTime));
        yield return StartCoroutine(base.EnterNarrative());
    }

    /// <summary>
    /// Z is restored only after the base exit finishes, so the depth change from EnterNarrative
    /// holds for the whole exit.
    /// </summary>
    protected override IEnumerator ExitNarrative()
    {
        StartCoroutine(burlyMask.FadeIn(defaultFadeTime));
        yield return StartCoroutine(base.ExitNarrative());
        RestoreBoatAndWaterZ();
    }

    /// <summary>
    /// Maps the camera x to a zoom and a height every frame. Left of the zones the view is wide at
    /// y 0. Through the inner left zone it eases to close and up to y 256. In the middle it stays
    /// close and the bird can be touched. Through the right zone it eases back toward wide. The
    /// loop never ends by itself; Scene_TrollReveal stops it with the stored handle.
    /// </summary>
    private IEnumerator ZoomTowardSittingTroll()
    {
        bird.GetComponent<TouchListener>().OnTouch = OnTouch_Bird;

        float zoomZoneLeftBound = walkPathPoints[0].x;
        float zoomZoneCenterLeftBound = -300;
        float zoomZoneCenterRightBound = 600;
        float zoomZoneRightBound = roomRightBound.x;
        // Example: with a left bound of -1300 the width is 1000, and a camera at x = -800 gives
        // pctTraveled 1 - 500/1000 = 0.5, so the size is halfway between wide and close and y is
        // 128.
        float zoomLeftZoneWidth = zoomZoneCenterLeftBound - zoomZoneLeftBound;
        // Example: with roomRightBound.x at 1600 the width is 1000, and x = 1100 gives pctTraveled
        // 0.5, halfway from close back to wide. Mathf.Lerp clamps t, so an x past the bound still
        // yields the wide size.
        float zoomRightZoneWidth = zoomZoneRightBound - zoomZoneCenterRightBound;

        while (true)
        {
            // Recomputed every frame, so a change to NormalZoomSize takes effect at once.
            float closeSize = camera.NormalZoomSize * camCloseSizePercentage;
            float wideSize = camera.NormalZoomSize;

            if (camera.X < zoomZoneLeftBound)
            {
                // Out of range. Stay normal.
                canTouchBird = false;
                // The Approximately guards skip rewriting values that already match, so the loop
                // leaves the camera alone while it sits in a settled zone.
                if (!Mathf.Approximately(camera.OrthographicSize, wideSize))
                {
                    camera.MainCamera.orthographicSize = wideSize;
                }
                if (!Mathf.Approximately(camera.Y, 0))
                {
                    camera.Y = 0;
                }
            }
            else
            {
                if (camera.X < zoomZoneCenterLeftBound)
                {
                    // Inner Left range. Zoom and tilt down from wide to close.
                    canTouchBird = false;
                    float pctTraveled = 1 - (zoomZoneCenterLeftBound - camera.X) / zoomLeftZoneWidth;
                    camera.MainCamera.orthographicSize = Mathf.Lerp(wideSize, closeSize, pctTraveled);
                    camera.Y = Mathf.Lerp(0, camTrollRevealWaypoint.y, pctTraveled);
                }
                else
                {
                    // Inner Mid and Right ranges. Stay close.
                    if (camera.X < zoomZoneCenterRightBound)
                    {
                        // Middle range. Close and Big.
                        canTouchBird = true;
                        if (!Mathf.Approximately(camera.OrthographicSize, closeSize))
                        {
                            camera.MainCamera.orthographicSize = closeSize;
                        }
                        if (!Mathf.Approximately(camera.Y, camTrollRevealWaypoint.y))
                        {
                            camera.Y = camTrollRevealWaypoint.y;
                        }
                    }
                    else
                    {
                        // Right range. Close and Big. Bird can't be touched.
                        // Show the area past the island, so bias the camera left
                        // and zoom towards wide during this range.
                        canTouchBird = false;
                        float pctTraveled = (camera.X - zoomZoneCenterRightBound) / zoomRightZoneWidth;
                        camera.MainCamera.orthographicSize = Mathf.Lerp(closeSize, wideSize, pctTraveled);
                        if (!Mathf.Approximately(camera.Y, camTrollRevealWaypoint.y))
                        {
                            camera.Y = camTrollRevealWaypoint.y;
                        }
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Stops the group walk and shuffles the order, then starts each man's walk one pause apart. It
    /// does not wait for the walks, so it ends after the third pause, and Scene_TrollReveal waits
    /// on burlyMen.IsMoving.
    /// </summary>
    private IEnumerator WalkMenToTrollReveal()
    {
        walkingMenToTrollReveal = true;
        burlyMask.controllingBurlyMen = false;
        burlyMen.CancelWalk();
        burlyMen.RandomizeBurlyOrder();

        for (int i = 0; i < 3; i++)
        {
            if (walkingMenToTrollReveal)
            {
                StartCoroutine(WalkSingleManToTrollReveal(burlyMen.GetInCurrentOrder(i)));
                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            }
        }
    }

    /// <summary>
    /// A man still left of path point 2 first walks there on the path. Each man then leaves the
    /// path and walks to his own reveal point, facing right.
    /// </summary>
    private IEnumerator WalkSingleManToTrollReveal(Actor burlyMan)
    {
        if (burlyMan.X < walkPathPoints[2].x)
        {
            yield return StartCoroutine(burlyMan.WalkTo(walkPathPoints[2]));
        }

        if (walkingMenToTrollReveal)
        {
            burlyMan.WalkOnPath = false;
            if (burlyMan == steadyBeard)
            {
                yield return StartCoroutine(burlyMan.WalkTo(burlyTrollRevealWaypoints[0], burlyMan.FaceRight(true)));
            }
            else if (burlyMan == braveBeard)
            {
                if (inputMan.InputActive)
                {
                    yield return StartCoroutine(burlyMan.WalkTo(burlyTrollRevealWaypoints[1], burlyMan.FaceRight(true)));
                }
                else
                {
                    yield return StartCoroutine(burlyMan.WalkTo(burlyTrollRevealWaypoints[1], burlyMan.FaceRight(true)));
                }
            }
            else
            {
                yield return StartCoroutine(burlyMan.WalkTo(burlyTrollRevealWaypoints[2], burlyMan.FaceRight(true)));
            }
        }
    }

    /// <summary>
    /// Lowers the camera as the player pans left. totalDistance is 691 - (-700) = 1391, and y runs
    /// from 512 at x 691 to 0 at x -700. For example, x = -4.5 gives t = 0.5 and y 256. At the exit
    /// threshold x = -149, t is 840/1391 ≈ 0.604, so y is about 203.
    /// </summary>
    private IEnumerator WatchForTrollReturn()
    {
        float totalDistance = camTrollConversationEndWaypoint.x - camTrollReturnWaypoint.x;
        lastCameraY = camTrollConversationEndWaypoint.y;

        while (camera.X > camStartTrollReturnX)
        {
            // Y changes only while the camera is moving left of the conversation point. Otherwise
            // the last value is held and written again each frame.
            if (camera.IsMoving && camera.X < camTrollConversationEndWaypoint.x)
            {
                lastCameraY = Mathf.Lerp(camTrollConversationEndWaypoint.y, 0, (camTrollConversationEndWaypoint.x - camera.X) / totalDistance);
            }
            camera.Y = lastCameraY;
            yield return null;
        }

        StartCoroutine(Scene_TrollReturn());
    }

    /// <summary>
    /// Lets a scene stop the line at its next pause marker; the caller later calls ResumeDX to
    /// continue it.
    /// </summary>
    private IEnumerator SetDXToScriptedOnPause()
    {
        yield return StartCoroutine(dxMan.WaitForPause());
        dxMan.PauseDX();
    }

    /// <summary>
    /// Polls each frame until the troll's left edge reaches the tree's right edge, then mutes the
    /// tree and plays its fall-left animation.
    /// </summary>
    private IEnumerator WatchForTreeCollision()
    {
        while (troll.LeftBound.x > smallTree.RightBound.x)
        {
            yield return null;
        }
        
        smallTree.Volume = 0;
        smallTree.PlayAnimation("prop_smalltree-fallleft", false);
    }

    /// <summary>
    /// Saves the current depths before overwriting them, so each call should be paired with
    /// RestoreBoatAndWaterZ. A second call before restoring would record the already shifted values
    /// as the originals.
    /// </summary>
    private void PushBoatAndWaterBack()
    {
        originalSeaWaterZ = seaWater.Z;
        originalBoatZ = boat.Z;
        // Places the water one unit past the overlay's Z and the boat 35 units past the water.
        seaWater.Z = dxOverlay.Z + 1;
        boat.Z = seaWater.Z + 35;
    }

    private void RestoreBoatAndWaterZ()
    {
        seaWater.Z = originalSeaWaterZ;
        boat.Z = originalBoatZ;
    }

    //SCENES
    private IEnumerator Scene_TrollIntro()
    {
        burlyMen.Disable();
        // The intro waypoint lies far outside the room, so bounds stay off until the landing is
        // finished.
        camera.ignoreBounds = true;
        camera.Position2D = camIntroWaypoint;
        dxMan.SetColor(Color.white);
        dxMan.ScriptedAdvance = true;
        dxMan.WillShowIcon = false;

        yield return StartCoroutine(dxMan.Say("TROL_0001", false));
        yield return new WaitForSeconds(2.5f);

        burlyMask.FillScreenWithColor();
        burlyMask.Hide();
        // Layer 5 is Unity's default UI layer, and the boat stays on it while the full-screen
        // colour fills the view. It returns to layer 0 after the fade.
        boat.Layer = 5;
        boat.LocalScale = Vector3.one;
        boat.Position = boatIntroWaypoint;
        boat.Water.SetColor(boat.DefaultNarrativeWaterColor, false);
        boat.HideDetails();
        boat.ForceWaveAnimation();

        if (burlyEngine.FestivalBuild || burlyEngine.FestivalSubmission)
        {
            StartCoroutine(mxMan.FadeIn(CurrAudioClip, Volume, 3, true));
        }
        else
        {
            StartCoroutine(openSeaAmbience.FadeInSound(3));
        }

        StartCoroutine(whaleMawTop.RotateTo(25, 6));

        yield return new WaitForSeconds(3);
        dxMan.Reset();
        yield return StartCoroutine(boat.MoveTo(new Vector2(0, boatIntroWaypoint.y), 3, false));

        StartCoroutine(maskWhaleMaw.MoveTo(new Vector2(-1550, 0), 4, false));
        yield return new WaitForSeconds(1);

        // Festival builds stop after the maw opens: the sailing sound fades, the white overlay
        // fades in, and the credits room loads.
        if (burlyEngine.FestivalBuild || burlyEngine.FestivalSubmission)
        {
            StartCoroutine(FadeOutSound(boat.SailingAudioSource, 3, true));
            yield return StartCoroutine(whiteOverlay.FadeIn(3));
            stateMan.LoadAndActivateRoom("Credits");
        }
        else
        {
            yield return StartCoroutine(maskWhaleMaw.TransitionToColor(Color.white, 3));
            maskWhaleMaw.Disable();

            boat.Z = 100;
            burlyMask.Show();
            dxMan.SetColor(textColor);

            // A returning player gets one line, and a first visit gets two.
            if (hasPreviouslyVisitedTroll)
            {
                yield return StartCoroutine(dxMan.Say("TRRP_0002", true));
            }
            else
            {
                yield return StartCoroutine(dxMan.Say("TROL_0002", false));
                yield return StartCoroutine(dxMan.Say("TROL_0003", true));
            }

            StartCoroutine(mxMan.FadeIn(mxIslandExploration, 0.1f, true));

            // Every transition below shares this nine-second length and starts together. Only the
            // mask fade is awaited, and it acts as the clock for the rest.
            float fadeInTime = 9;
            StartCoroutine(openSeaAmbience.FadeOutSound(fadeInTime, false));

            StartCoroutine(mxMan.FadeIn(sfxTrollIslandAmbience, 0.75f, fadeInTime, true));
            StartCoroutine(boat.FadeInDetails(fadeInTime));
            StartCoroutine(boat.Water.TransitionToColor(boat.DefaultWaterColor, fadeInTime));
            StartCoroutine(boat.MoveTo(boatUILandfallWaypoint, fadeInTime, false));
            boat.AutoWaveAnimation();
            StartCoroutine(camera.PanTo(camLandfallWaypoint, fadeInTime));

            yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(fadeInTime));

            openSeaAmbience.Disable();
            boat.Layer = 0;
            // With the view no longer covered, the boat snaps from the UI-layer landing point back
            // to its captured scene position and depth.
            boat.Position = boatLandfallWaypoint;
            boat.Z = originalBoatZ;
            boat.Water.Alpha = 0;

            yield return new WaitForSeconds(0.7f);

            yield return StartCoroutine(boat.LowerSails());

            yield return new WaitForSeconds(0.3f);
            burlyMen.Enable();
            camera.ignoreBounds = false;

            // Starting the zoom loop here also attaches the bird's touch listener, which opens the
            // path to the reveal.
            ieZoomTowardSittingTroll = ZoomTowardSittingTroll();
            StartCoroutine(ieZoomTowardSittingTroll);

            roomState["arrivedAtIsland"] = true;
            inputMan.EnableInput();
        }
    }

    /// <summary>
    /// Replays the boat narration before the troll wakes. The men walk back to their start, face
    /// left, and the scene switches to its dialogue look for one line before everything is put
    /// back.
    /// </summary>
    private IEnumerator Scene_BoatCheckNarrative()
    {
        inputMan.DisableInput();
        
        yield return StartCoroutine(boat.RaiseSails());
        
        yield return new WaitForSeconds(0.1f);
        
        StartCoroutine(burlyMen.WalkTo(initialBurlyPosition, true, true, false));
        StartCoroutine(burlyMask.PanCameraTo(camLandfallWaypoint, true));
        
        // Waits for the camera pan and the group walk, which run in parallel and can finish in
        // either order.
        while (camera.IsMoving || burlyMen.IsMoving)
        {
            yield return null;
        }
        
        yield return StartCoroutine(burlyMen.FaceLeft(true, true));
        
        StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
        StartCoroutine(beachOutlineShort.FadeIn(defaultFadeTime));

        StartCoroutine(seaWater.TransitionToDXState(defaultFadeTime));
        // The overlay depth is raised to 600 only for this narration and restored once the overlay
        // has faded out.
        float originalDXOverlayZ = dxOverlay.Z;
        dxOverlay.Z = 600;
        yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));

        StartCoroutine(dxMan.Say("TRBC_0001", true));

        // Which men turn right depends on hastyBeard's slot. If he is on the left, that man turns
        // at the start of the line. If he is in the centre, the left man turns at the pause. If he
        // is on the right, the centre and then the left man turn, one pause apart.
        if (burlyMen.LeftBurlyMan == hastyBeard)
        {
            burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
        }

        yield return StartCoroutine(dxMan.WaitForPause());

        if (burlyMen.CenterBurlyMan == hastyBeard)
        {
            burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
        }
        else if (burlyMen.RightBurlyMan == hastyBeard)
        {
            burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right);
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
        }

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        StartCoroutine(boat.FadeInDetails(defaultFadeTime));
        StartCoroutine(beachOutlineShort.FadeOut(defaultFadeTime));

        StartCoroutine(seaWater.TransitionToNormalState(defaultFadeTime));
        yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));
        dxOverlay.Z = originalDXOverlayZ;

        yield return StartCoroutine(boat.LowerSails());

        yield return new WaitForSeconds(0.1f);
        inputMan.EnableInput();
    }

    /// <summary>
    /// Holds y at the reveal height while the camera pans there, and ends as soon as the camera
    /// stops.
    /// </summary>
    private IEnumerator MaintainCameraY()
    {
        while (camera.IsMoving)
        {
            camera.Y = camTrollRevealWaypoint.y;
            yield return null;
        }
    }

    /// <summary>
    /// The reveal: the bird flies off, the island rumbles, the troll stands, and the men hold a
    /// first-time or repeat conversation with it before it walks off to the left.
    /// </summary>
    private IEnumerator Scene_TrollReveal()
    {
        inputMan.DisableInput();

        // Both clips are loaded before the reveal so they can start on cue later.
        mxMan.Load(mxTrollDialogueLoop, true);
        mxMan.Load(mxTrollTheme, true);
        
        // The zoom loop would otherwise keep rewriting the camera size and y during the pan. The
        // handle is cleared afterwards so it is only stopped once.
        if (ieZoomTowardSittingTroll != null)
        {
            StopCoroutine(ieZoomTowardSittingTroll);
            ieZoomTowardSittingTroll = null;
        }

        StartCoroutine(bird.Squawk());

        StartCoroutine(WalkMenToTrollReveal());
        StartCoroutine(burlyMask.PanCameraTo(camTrollRevealWaypoint, false));
        StartCoroutine(MaintainCameraY());

        yield return new WaitForSeconds(0.2f);

        StartCoroutine(bird.FlyTo(new Vector2(963, 605), true));

        StartCoroutine(mxMan.FadeOut(mxIslandExploration, 2f, false, false));
        
        yield return new WaitForSeconds(1.25f);

        StartCoroutine(camera.Shake(5, camera.MoveSpeed));
        StartCoroutine(FadeInSound(sfxRumble, 1.5f));

        // WalkMenToTrollReveal does not wait for the walks, so the scene waits here until every
        // man has stopped.
        while (burlyMen.IsMoving)
        {
            yield return null;
        }

        if (!burlyMen.FacingRight)
        {
            yield return StartCoroutine(burlyMen.FaceRight(true, true));
        }

        yield return new WaitForSeconds(1);
        yield return StartCoroutine(burlyMen.FaceLeft(true, true));

        // Hide Mask and Reveal the Troll
        trollPreReveal.SetActive(false);
        troll.Enable();
        troll.StandUp();
        mxMan.Play(mxTrollReveal, false);

        // Zoom / Tilt in camera for Burly Group conversation
        StartCoroutine(camera.PanAndZoomTo(camTrollConversationWaypoint, camera.NormalZoomSize, 2));

        StartCoroutine(treeOutlines.FadeIn(defaultFadeTime));
        StartCoroutine(islandForeground.FadeOut(defaultFadeTime));
        // Saved so the midground can be faded back to its own colour when the conversation ends.
        Color originalMidgroundColor = islandMidground.RendererColor;
        StartCoroutine(islandMidground.TransitionToColor(Color.white, defaultFadeTime));
        for (int i = 0; i < trollMasks.Length; i++)
        {
            StartCoroutine(trollMasks[i].TransitionToColor(Color.white, defaultFadeTime));
        }

        StartCoroutine(EnterNarrative());

        // Temporarily slow Burly Men to better sync to the music.
        float originalMoveSpeed = steadyBeard.MoveSpeed;
        steadyBeard.ReverseAnimation();
        steadyBeard.MoveSpeed *= 0.75f;
        hastyBeard.ReverseAnimation();
        hastyBeard.MoveSpeed *= 0.75f;
        braveBeard.ReverseAnimation();
        braveBeard.MoveSpeed *= 0.75f;

        StartCoroutine(steadyBeard.WalkTo(new Vector2(steadyBeard.X + 64, steadyBeard.Y)));

        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        StartCoroutine(hastyBeard.WalkTo(new Vector2(hastyBeard.X + 64, hastyBeard.Y + 30)));

        yield return new WaitForSeconds(1.5f);

        StartCoroutine(braveBeard.WalkTo(new Vector2(braveBeard.X + 30, braveBeard.Y)));

        StartCoroutine(FadeOutSound(2.5f, true));

        // Later steps wait until the troll's animator reaches its stand state.
        yield return StartCoroutine(troll.WaitForNextAnimatorState("Troll-Stand"));

        if (hasPreviouslyVisitedTroll)
        {
            StartCoroutine(steadyBeard.WalkTo(burlyTrollConversationWaypoints[0]));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            StartCoroutine(hastyBeard.WalkTo(burlyTrollConversationWaypoints[2]));
        }
        else
        {
            StartCoroutine(steadyBeard.WalkTo(new Vector2(steadyBeard.X + 32, steadyBeard.Y)));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            StartCoroutine(hastyBeard.WalkTo(new Vector2(hastyBeard.X + 32, hastyBeard.Y)));
        }

        camera.StopShaking();

        if (hasPreviouslyVisitedTroll)
        {
            yield return new WaitForSeconds(1.9f);
        }
        else
        {
            yield return new WaitForSeconds(1.5f);
            StartCoroutine(steadyBeard.WalkTo(burlyTrollConversationWaypoints[0]));
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(hastyBeard.WalkTo(burlyTrollConversationWaypoints[2]));
            yield return new WaitForSeconds(0.2f);
        }

        // The midground is hidden outright during the conversation and shown again when the troll
        // leaves.
        islandMidground.Alpha = 0;
        StartCoroutine(mxMan.FadeOut(mxTrollReveal, 2, true, true));

        if (hasPreviouslyVisitedTroll)
        {
            StartCoroutine(braveBeard.WalkTo(burlyTrollConversationWaypoints[1]));
            
            yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

            mxMan.Play(mxHappy, true);
            yield return StartCoroutine(dxMan.Say("TRVR_0001", false));
        }
        else
        {
            mxMan.Play(mxTrollDialogueLoop, true);
            mxMan.Play(mxTrollTheme, 0, true, true);
            StartCoroutine(dxMan.Say("TRRV_0001", false));
            StartCoroutine(braveBeard.WalkTo(burlyTrollConversationWaypoints[1]));
            
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        if (hasPreviouslyVisitedTroll)
        {
            troll.HappyDance();
            yield return StartCoroutine(dxMan.Say("TRVR_0002", false));
            troll.Rest();
            troll.NormalEye();
        }
        else
        {
            StartCoroutine(dxMan.Say("TRRV_0002", false));
            yield return StartCoroutine(SetDXToScriptedOnPause());

            while (burlyMen.IsMoving)
            {
                yield return null;
            }

            dxMan.ResumeDX();
            
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        if (!hasPreviouslyVisitedTroll)
        {
            StartCoroutine(dxMan.Say("TRRV_0003", false));
            yield return StartCoroutine(dxMan.WaitForPause());
            troll.Talk();
            yield return StartCoroutine(dxMan.WaitForCompleteLine());
            
            yield return StartCoroutine(mxMan.CrossFade(mxTrollDialogueLoop, mxTrollTheme,
                                                        mxMan.DefaultVolume, true, 2, true));
            mxMan.EmptyChannel(mxTrollDialogueLoop);

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        if (hasPreviouslyVisitedTroll)
        {
            StartCoroutine(dxMan.Say("TRVR_0003", false));
        }
        else
        {
            StartCoroutine(dxMan.Say("TRRV_0004", false));
            yield return StartCoroutine(dxMan.WaitForPause());
        }

        // hastyBeard goes back to forward animation and full speed before stepping 70 units left,
        // and steadyBeard follows two pauses later.
        hastyBeard.ForwardAnimation();
        hastyBeard.MoveSpeed = originalMoveSpeed;
        StartCoroutine(hastyBeard.WalkTo(hastyBeard.X - 70));

        yield return new WaitForSeconds(2 * burlyMen.PauseBetweenBurlyMen());
        
        steadyBeard.ForwardAnimation();
        steadyBeard.MoveSpeed = originalMoveSpeed;
        StartCoroutine(steadyBeard.WalkTo(burlyTrollConversationEndWaypoints[0]));
        
        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        while (burlyMen.IsMoving)
        {
            yield return null;
        }

        if (hasPreviouslyVisitedTroll)
        {
            troll.HappyDance();
            yield return StartCoroutine(dxMan.Say("TRVR_0004", false));
        }
        else
        {
            troll.Talk();
            troll.HappyEye();
            yield return StartCoroutine(dxMan.Say("TRRV_0005", false));
            troll.NormalEye();
            yield return StartCoroutine(dxMan.Say("TRRV_0006", false));
        }

        if (hasPreviouslyVisitedTroll)
        {
            StartCoroutine(dxMan.Say("TRVR_0005", false));
        }
        else
        {
            StartCoroutine(dxMan.Say("TRRV_0007", false));
        }

        StartCoroutine(hastyBeard.WalkTo(burlyTrollConversationEndWaypoints[2]));
        yield return StartCoroutine(dxMan.WaitForPause());

        StartCoroutine(troll.WalkTo(trollOffscreenWaypoint));

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        if (hasPreviouslyVisitedTroll)
        {
            StartCoroutine(mxMan.FadeOut(mxHappy, 3, true, false));
        }
        else
        {
            StartCoroutine(mxMan.FadeOut(mxTrollTheme, 3, true, false));
        }

        yield return new WaitForSeconds(0.2667f);

        // Waits until the troll reaches x -1650 on its way to -2500, then ramps down its shake and
        // sound over the rest of its move.
        while (troll.X > -1650)
        {
            yield return null;
        }

        StartCoroutine(troll.RampDownShakeAmount(troll.RemainingTime));
        StartCoroutine(troll.FadeOutSound(troll.RemainingTime, false));

        // Repeat visits wait for the happy music to finish fading, and first visits play one more
        // line instead.
        if (hasPreviouslyVisitedTroll)
        {
            while (mxMan.IsPlayingClip(mxHappy))
            {
                yield return null;
            }
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("TRRV_0008", true));
        }

        yield return StartCoroutine(troll.WaitForMoveToFinish());
        troll.Hide();

        if (hasPreviouslyVisitedTroll)
        {
            troll.NormalEye();
        }

        StartCoroutine(mxMan.FadeIn(mxIslandExploration, 2, true));
        StartCoroutine(camera.PanTo(camTrollConversationEndWaypoint, defaultFadeTime));
        StartCoroutine(treeOutlines.FadeOut(defaultFadeTime));
        StartCoroutine(islandForeground.FadeIn(defaultFadeTime));
        islandMidground.Alpha = 1;
        StartCoroutine(islandMidground.TransitionToColor(originalMidgroundColor, defaultFadeTime));

        // The scenery is restored in parallel with this awaited exit. The flag is set only
        // afterwards, so leaving earlier restores the pre-awakening stage.
        yield return StartCoroutine(ExitNarrative());

        dxOverlay.Z = 600;
        roomState["awakenedTroll"] = true;

        braveBeard.ForwardAnimation();
        braveBeard.MoveSpeed = originalMoveSpeed;
        // Hands the men back to path walking and mask control so the player can pan left, which
        // the return watcher depends on.
        burlyMen.WalkOnPath = true;
        burlyMask.controllingBurlyMen = true;
        ResetVolume();
        StartCoroutine(WatchForTrollReturn());
        inputMan.EnableInput();
    }

    /// <summary>
    /// The troll comes back. The men walk to the left beach, the troll runs in while the dialogue
    /// look is on, a fist dropped under a full-screen fill plants the tree, and a white cut sets up
    /// the final choice.
    /// </summary>
    private IEnumerator Scene_TrollReturn()
    {
        inputMan.DisableInput();
        mxMan.Load(mxHappy, true);
        mxMan.Load(mxTrollTheme, true);
        
        // Built here because it needs walkPathPoints[0].y, and only this scene uses it.
        Vector2[] burlyTrollReturnStartWaypoints = new Vector2[]
        {
            new Vector2(-599, walkPathPoints[0].y),
            new Vector2(-678, walkPathPoints[0].y),
            new Vector2(-798, walkPathPoints[0].y),
        };

        burlyMen.WalkOnPath = false;
        StartCoroutine(burlyMen.WalkTo(burlyTrollReturnStartWaypoints, true, true, false));

        // Carries on from the height WatchForTrollReturn last applied, so y does not jump when the
        // pan begins.
        camera.Y = lastCameraY;
        StartCoroutine(burlyMask.PanCameraTo(camTrollReturnWaypoint, true));

        // Waits until the pan has at most 1.75 seconds left before starting the music fade and the
        // troll's run.
        while (camera.RemainingTime > 1.75f)
        {
            yield return null;
        }

        StartCoroutine(mxMan.FadeOut(mxIslandExploration, 2, true, true));

        // The troll starts 1000 units right of its return spot with its run animation on. It is
        // placed at the return spot itself only after the white cut.
        troll.Position2D = new Vector2(trollReturnWaypoint.x + 1000, trollReturnWaypoint.y);
        troll.SetAnimatorBool("Run", true);
        StartCoroutine(seaWater.TransitionToDXState(defaultFadeTime));
        StartCoroutine(beachOutlineLong.FadeIn(defaultFadeTime));
        StartCoroutine(burlyMask.FadeOut(defaultFadeTime));
        StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));

        yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
        StartCoroutine(burlyMen.FaceRight(true, true));

        mxMan.Play(mxHappy, true);
        mxMan.Play(mxTrollTheme, 0, true, true);

        yield return StartCoroutine(dxMan.Say("TRRT_0001", false));

        troll.SetAnimatorBool("Run", false);
        
        yield return StartCoroutine(burlyMask.FadeInFullScreenColor(defaultFadeTime));


        StartCoroutine(dxMan.Say("TRRT_0002", false));

        fistAndTree.Enable();
        // Saves the open fist's position before its parent group moves, so the open fist can ease
        // back to that same spot after the group drops to y 263.
        Vector2 fistStartPoint = fistOpen.Position2D;
        yield return StartCoroutine(fistAndTree.MoveTo(new Vector2(fistAndTree.X, 263), 2, burlyCurves.EaseOut, false));
        // The closed fist is swapped for the open one at the bottom of the drop, together with the
        // prop's sound.
        fistClosed.SetActive(false);
        fistOpen.Enable();
        fistAndTree.PlayAudio();
        yield return new WaitForSeconds(0.667f);

        yield return StartCoroutine(fistOpen.MoveTo(fistStartPoint, 1, burlyCurves.EaseIn, false));

        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        
        // The white overlay hides the jump while the men, troll, tree and camera are moved into
        // place.
        whiteOverlay.Enable();
        yield return StartCoroutine(whiteOverlay.FadeIn());

        burlyMen.SetPositions(burlyTrollReturnCloseWaypoints);
        troll.Show();
        troll.Z = 100;
        troll.Position2D = trollReturnWaypoint;

        fistAndTree.Disable();
        smallTree.Enable();
        burlyMask.DisableFullScreenFill();
        camera.Position2D = camTrollReturnConversationWaypoint;

        yield return StartCoroutine(whiteOverlay.FadeOut());
        whiteOverlay.Disable();

        StartCoroutine(dxMan.Say("TRRT_0003", true));

        yield return StartCoroutine(dxMan.WaitForPause());
        troll.HappyEye();

        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        troll.NormalEye();

        StartCoroutine(camera.PanTo(camTrollReturnWaypoint, defaultFadeTime));
        StartCoroutine(beachOutlineLong.FadeOut(defaultFadeTime));
        StartCoroutine(seaWater.TransitionToNormalState(defaultFadeTime));
        StartCoroutine(burlyMask.FadeIn(defaultFadeTime));
        StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));
        yield return StartCoroutine(mxMan.CrossFade(mxHappy, mxTrollTheme, mxMan.DefaultVolume, true, 2, true));

        // The flag is set only after the crossfade finishes. From here the boat starts the tree
        // toss and the small tree starts the escape.
        roomState["trollHasReturned"] = true;
        burlyMen.WalkOnPath = true;
        burlyMask.controllingBurlyMen = false;
        // Using the same point as both minimum and maximum pins the camera while the player
        // chooses.
        camera.SetBounds(camTrollReturnWaypoint, camTrollReturnWaypoint);
        StartCoroutine(MenDeliberateOverChoice());
    }

    /// <summary>
    /// Enables input and has hastyBeard look left and right until a touch handler turns input off.
    /// The check runs once per left-right cycle, so a cycle already under way still finishes its
    /// second turn.
    /// </summary>
    private IEnumerator MenDeliberateOverChoice()
    {
        inputMan.EnableInput();

        while (inputMan.InputActive)
        {
            StartCoroutine(hastyBeard.FaceLeft(true));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(4.5f));
            StartCoroutine(hastyBeard.FaceRight(true));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(4.5f));
        }
    }

    // troll return, tossed by troll branch
    private IEnumerator Scene_TreeToss()
    {
        inputMan.DisableInput();
        bool hasPreviouslyBeenTossed = (bool)stateMan.VisitedPaths["tossedByTroll"];
        boundLeft.SetActive(false);

        Vector2 trollCollisionWaypoint = new Vector2(-547.5f, trollReturnWaypoint.y);
        troll.Z = 50;

        // Slot references are captured now because the men are repositioned later, and these two
        // must stay the same actors throughout.
        Actor centerBurlyMan = burlyMen.CenterBurlyMan;
        Actor rightBurlyMan = burlyMen.RightBurlyMan;

        mxMan.Stop(mxTrollTheme, false);
        mxMan.EmptyChannel(mxTrollTheme);
        mxMan.Play(sfxBoatTossCut, 0.5f, false, true);
        
        yield return StartCoroutine(boat.RaiseSails());

        troll.Startled();
        centerBurlyMan.FaceDirection(Actor.Facing.Left);
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        rightBurlyMan.FaceDirection(Actor.Facing.Left);

        yield return new WaitForSeconds(0.1333f);

        StartCoroutine(troll.WalkTo(trollCollisionWaypoint));
        // Started alongside the troll's walk so the tree falls at the moment the troll reaches it.
        StartCoroutine(WatchForTreeCollision());

        yield return new WaitForSeconds(0.2f);

        centerBurlyMan.FaceDirection(Actor.Facing.Right, false);

        yield return new WaitForSeconds(0.5f * burlyMen.PauseBetweenBurlyMen());

        rightBurlyMan.FaceDirection(Actor.Facing.Right, false);

        // Facing right while walking left with reversed animation makes the men back away from the
        // approaching troll.
        centerBurlyMan.ReverseAnimation();
        centerBurlyMan.Walk(Vector2.left, false);

        yield return new WaitForSeconds(0.5f * burlyMen.PauseBetweenBurlyMen());

        burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right, false);

        rightBurlyMan.ReverseAnimation();
        rightBurlyMan.Walk(Vector2.left, false);

        // The cut comes only when the troll arrives, and everything below is rearranged while the
        // full-screen fill covers the view.
        yield return StartCoroutine(troll.WaitForMoveToFinish());

        burlyMask.FillScreenWithColor(textColor);
        burlyMen.Rest(true);
        mxMan.Pause(sfxTrollIslandAmbience);
        dxMan.SetColor(Color.white);
        dxOverlay.Alpha = 1;

        troll.Flip();
        troll.X = -1399.5f;
        centerBurlyMan.ForwardAnimation();
        rightBurlyMan.ForwardAnimation();

        Vector2[] burlyTreeTossConversationWaypoints = new Vector2[]
        {
            new Vector2(-596, walkPathPoints[0].y),
            new Vector2(-485, walkPathPoints[0].y),
            new Vector2(-676, walkPathPoints[0].y),
        };

        burlyMen.WalkOnPath = false;
        burlyMen.SetPositions(burlyTreeTossConversationWaypoints);
        StartCoroutine(burlyMen.FaceLeft(false, true));
        // This shift is never undone in this scene, since the scene ends by loading another room.
        PushBoatAndWaterBack();

        yield return new WaitForSeconds(2.5f);

        camera.Position2D = new Vector2(-950, camTrollReturnConversationWaypoint.y);

        if (hasPreviouslyBeenTossed)
        {
            yield return StartCoroutine(dxMan.Say("TRTR_0001", false));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("TRTT_0001", false));
        }

        yield return new WaitForSeconds(0.4f);
        mxMan.Play(mxHappy, true);

        // The mask shrinks to 1% of its scale and then grows to 2.5 over 1.25 seconds while its
        // colour shifts, opening the view from the centre.
        burlyMask.LocalScale *= 0.01f;
        burlyMask.DisableFullScreenFill();
        burlyMask.SetColor(textColor);
        StartCoroutine(burlyMask.TransitionMaskColor(Color.white, 0.9667f, false));
        StartCoroutine(mxMan.FadeIn(sfxTrollIslandAmbience, 0.75f, 1.25f, true));
        yield return StartCoroutine(burlyMask.ScaleTo(Vector3.one * 2.5f, 1.25f));
        dxMan.SetColor(textColor);

        StartCoroutine(mxMan.FadeOut(sfxBoatTossCut, 2, true, true));

        if (hasPreviouslyBeenTossed)
        {
            yield return StartCoroutine(dxMan.Say("TRTR_0002", false));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("TRTT_0002", false));
        }

        // Branch if the player has been tossed by the troll before
        if (hasPreviouslyBeenTossed)
        {
            troll.Talk();
            StartCoroutine(dxMan.Say("TRTR_0003", false));

            yield return StartCoroutine(dxMan.WaitForPause());
            troll.HappyEye();

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            troll.NormalEye();
            yield return StartCoroutine(dxMan.Say("TRTR_0004", false));
            troll.HappyDance();
            yield return StartCoroutine(dxMan.Say("TRTR_0005", false));
        }
        else
        {
            troll.Talk();
            troll.HappyEye();
            yield return StartCoroutine(dxMan.Say("TRTT_0003", false));
            troll.NormalEye();
            yield return StartCoroutine(dxMan.Say("TRTT_0004", false));

            burlyMen.HastyBeard.Flip();
            StartCoroutine(dxMan.Say("TRTT_0005", false));

            yield return StartCoroutine(dxMan.WaitForPause());
            troll.HappyDance();
            yield return new WaitForSeconds(0.1333f);
            burlyMen.HastyBeard.Flip();

            yield return StartCoroutine(dxMan.WaitForLineToFinish());

            StartCoroutine(dxMan.Say("TRTT_0006", false));
            yield return StartCoroutine(dxMan.WaitForPause());
            troll.Rest();
            troll.NormalEye();

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            mxMan.Play(mxSad, false);
            mxMan.Stop(mxHappy, false);
            StartCoroutine(dxMan.Say("TRTT_0007", false));

            yield return StartCoroutine(dxMan.WaitForPause());
            troll.Slump();

            yield return StartCoroutine(dxMan.WaitForLineToFinish());

            StartCoroutine(dxMan.Say("TRTT_0008", false));
            yield return StartCoroutine(dxMan.WaitForPause());
            troll.SetStanding();
            mxMan.Play(mxHappy, true);
            burlyMen.HastyBeard.Flip();

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            yield return StartCoroutine(dxMan.Say("TRTT_0009", false));
            StartCoroutine(dxMan.Say("TRTT_0010", false));
            burlyMen.HastyBeard.Flip();

            yield return StartCoroutine(dxMan.WaitForPause());

            troll.HappyDance();
            // menOnTree is enabled but hidden so its sound starts first. After 0.2667 seconds the
            // men and tree are disabled as it is shown.
            menOnTree.Enable();
            menOnTree.Hide();
            menOnTree.PlayAudio();

            yield return new WaitForSeconds(0.2667f);
            burlyMen.Disable();
            smallTree.Disable();
            menOnTree.Show();

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        burlyMask.SetColor(Color.white);
        StartCoroutine(mxMan.FadeOut(mxHappy, 1, true, true));

        yield return StartCoroutine(burlyMask.FadeInFullScreenColor());

        burlyMask.MaskLeft.Alpha = 0;
        burlyMask.MaskRight.Alpha = 0;
        burlyMask.LocalScale = Vector3.one;

        // Repeat tosses skip that shown swap, so the same change is made here under the white
        // fill.
        if (hasPreviouslyBeenTossed)
        {
            menOnTree.Enable();
            burlyMen.Disable();
            smallTree.Disable();
        }

        troll.Rest();

        yield return new WaitForSeconds(0.15f);

        if (hasPreviouslyBeenTossed)
        {
            yield return StartCoroutine(dxMan.Say("TRTR_0006", true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("TRTT_0011", false));
        }

        mxMan.Play(mxTreeToss, false);

        yield return new WaitForSeconds(1.2f);
        treeTossGroup.Enable();
        yield return StartCoroutine(treeTossGroup.CoPlayAnimation(false));
        // Analytics runs before the path flag is written, so "previously" still means earlier
        // cycles.
        SendAnalyticsEvent(false);
        stateMan.VisitedPaths["tossedByTroll"] = true;
        stateMan.VisitedScenes["TrollIsland"] = true;

        whiteOverlay.Enable();
        StartCoroutine(FadeOutSound(1, false));
        yield return StartCoroutine(whiteOverlay.FadeIn(1));
        yield return StartCoroutine(mxMan.WaitForClipToFinish(mxTreeToss));
        yield return new WaitForSeconds(1.5f);

        // Only first-time tosses clear the white overlay and tree animation for one more line.
        // Repeat tosses go straight to the ambience switch.
        if (!hasPreviouslyBeenTossed)
        {
            whiteOverlay.Disable();
            treeTossGroup.Disable();
            yield return StartCoroutine(dxMan.Say("TRTT_0012", true));
        }
        
        StartCoroutine(mxMan.FadeOut(sfxTrollIslandAmbience, 1, true, true));
        yield return StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.3f, 1, true));
        mxMan.EmptyChannel(mxSad);
        mxMan.EmptyChannel(mxTreeToss);
        
        stateMan.LoadAndActivateRoom("Leviathan Encounter");
    }

    /// <summary>
    /// The ending where the men outwit the troll. The small tree falls, the troll slumps and
    /// leaves, the men go off left, and the boat sails right with the camera following before the
    /// next room loads.
    /// </summary>
    private IEnumerator Scene_BoatEscape()
    {
        inputMan.DisableInput();
        
        bool hasPreviouslyOutwittedTroll = (bool)stateMan.VisitedPaths["outwittedTroll"];

        mxMan.Stop(mxTrollTheme, false);
        mxMan.Stop(mxIslandExploration, false);
        mxMan.Stop(mxHappy, false);
        mxMan.EmptyChannel(mxTrollTheme);
        
        yield return StartCoroutine(smallTree.CoPlayAnimation("prop_smalltree-fallright", false));
        StartCoroutine(burlyMen.FaceRight(true, true));

        // Waits for the tree's fall sound to finish, not just its animation, before the sad music
        // starts.
        while (smallTree.IsPlayingAudio)
        {
            yield return null;
        }

        mxMan.Play(mxSad, false);
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(camera.PanTo(camTrollReturnConversationWaypoint, defaultFadeTime));
        StartCoroutine(seaWater.TransitionToDXState(defaultFadeTime));
        StartCoroutine(beachOutlineLong.FadeIn(defaultFadeTime));
        StartCoroutine(burlyMask.FadeOut(defaultFadeTime));
        yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));
        
        troll.Slump();
        if (hasPreviouslyOutwittedTroll)
        {
            yield return StartCoroutine(dxMan.Say("TRBR_0001", false));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("TRBE_0001", false));
        }

        if (!hasPreviouslyOutwittedTroll)
        {
            StartCoroutine(dxMan.Say("TRBE_0002", false));

            yield return StartCoroutine(dxMan.WaitForPause());
            troll.SetStanding();
            mxMan.Play(mxHappy, true);
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }
        
        // The repeat branch sends the troll 250 units right, then flips it and later sends it 1300
        // further. The first-time branch sends it 1400 right in one walk.
        if (hasPreviouslyOutwittedTroll)
        {
            troll.NormalEyeState();
            troll.SetStanding();
            mxMan.Play(mxHappy, true);
            StartCoroutine(dxMan.Say("TRBR_0002", false));
            
            yield return StartCoroutine(dxMan.WaitForPause());
            yield return StartCoroutine(troll.WalkTo(new Vector2(troll.X + 250, troll.Y)));
            
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            troll.Flip();
            yield return StartCoroutine(dxMan.Say("TRBR_0003", false));
        }
        else
        {
            StartCoroutine(dxMan.Say("TRBE_0003", false));

            yield return StartCoroutine(troll.CoTalk());
            
            yield return new WaitForSeconds(0.2667f);
            yield return StartCoroutine(troll.WalkTo(new Vector2(troll.X + 1400, troll.Y)));
            
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        if (hasPreviouslyOutwittedTroll)
        {
            StartCoroutine(dxMan.Say("TRBR_0004", false));
            yield return StartCoroutine(dxMan.WaitForPause());

            StartCoroutine(mxMan.FadeOut(mxHappy, 6, true, true));
            yield return StartCoroutine(troll.WalkTo(new Vector2(troll.X + 1300, troll.Y)));
        }
        else
        {
            StartCoroutine(dxMan.Say("TRBE_0004", false));

            yield return StartCoroutine(mxMan.FadeOut(mxHappy, 2, true, true));
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        boundLeft.SetActive(false);
        hastyBeard.FaceDirection(Actor.Facing.Left);

        if (hasPreviouslyOutwittedTroll)
        {
            yield return StartCoroutine(dxMan.Say("TRBR_0005", true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("TRBE_0005", true));
        }
        
        StartCoroutine(hastyBeard.WalkTo(new Vector2(hastyBeard.X - 100, hastyBeard.Y)));
        StartCoroutine(camera.PanTo(camTrollReturnWaypoint, defaultFadeTime));
        StartCoroutine(seaWater.TransitionToNormalState(defaultFadeTime));
        StartCoroutine(beachOutlineLong.FadeOut(defaultFadeTime));
        StartCoroutine(burlyMask.FadeIn(defaultFadeTime));
        yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));
        // The men leave one after another, but only steadyBeard's walk is awaited before all three
        // are disabled.
        StartCoroutine(braveBeard.WalkTo(new Vector2(braveBeard.X - 100, braveBeard.Y)));

        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        
        yield return StartCoroutine(steadyBeard.WalkTo(new Vector2(steadyBeard.X - 100, steadyBeard.Y)));
        
        yield return new WaitForSeconds(0.2f);
        burlyMen.Disable();

        yield return new WaitForSeconds(0.3f);
        troll.Position2D = trollWatchingBoatSailAwayWaypoint;
        mxMan.Play(mxBoatEscape, false);
        yield return StartCoroutine(boat.RaiseSails());
        
        // Only x changes, so the boat sails straight right to x 3950 over 14 seconds.
        Vector2 boatSceneTransitionWaypoint = new Vector2(3950, boat.Y);
        StartCoroutine(boat.MoveTo(boatSceneTransitionWaypoint, 14, false));
        
        // The camera waits until the boat has passed its centre, then leaves the room bounds and
        // pans to the same x over the boat's remaining time, so both arrive together.
        while (boat.X < camera.X)
        {
            yield return null;
        }

        camera.ignoreBounds = true;
        StartCoroutine(camera.PanTo(new Vector2(boatSceneTransitionWaypoint.x, camera.Y), boat.RemainingTime));
        
        // Waits until the boat's left edge is past the troll, then the troll slumps and the island
        // ambience gives way to the open sea.
        while (boat.LeftBound.x < troll.X)
        {
            yield return null;
        }
        
        troll.Slump();
        clouds.SetActive(false);
        boat.ForceWaveAnimation();
        StartCoroutine(mxMan.FadeOut(sfxTrollIslandAmbience, 1, true, true));
        StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.3f, 1, true));

        while (camera.IsMoving)
        {
            yield return null;
        }
        
        mxMan.EmptyChannel(mxSad);
        mxMan.EmptyChannel(mxBoatEscape);
        // Analytics runs before the path flag is written, so "previously outwitted" still means
        // earlier cycles.
        SendAnalyticsEvent(true);
        stateMan.VisitedPaths["outwittedTroll"] = true;
        stateMan.VisitedScenes["TrollIsland"] = true;
        stateMan.LoadAndActivateRoom("The Mermaids");
    }
}
