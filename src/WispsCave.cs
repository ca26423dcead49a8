/*
 * Runs one room as a series of staged scenes: an outside intro with a moving sun prop, a camera
 * shake as the cave-shut sound plays, an interior where the player drags mask halves to lead a
 * pair of wisps, a choice between two tunnels, and then either a cliff jump or a back-door walk,
 * both of which end by loading another room. OnEnter reads the stored roomState flags
 * (introComplete, activatedWisp, arrivedAtTunnel, choseLeftTunnel, choseRightTunnel) to pick where
 * to resume, and each scene coroutine sets its flag and then starts the next coroutine itself.
 * While wisp movement is active, WispControl runs through the mask's additionalTouchEvent and
 * SwapWisps runs on side switches. WispOnTouchEnded walks the men toward the wisp and swaps the
 * leftWisp and rightWisp references, so those two fields name roles rather than fixed objects. The
 * sparkle coroutines are kept in ieAnimateSparkles and ieMoveSparklesWithCamera so that later
 * scenes can stop them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Each override calls its Room base first (Start, OnEnter, OnExit, EnterNarrative, ExitNarrative).
/// Inherited members such as burlyMen, burlyMask, camera, inputMan, mxMan, dxMan, dxOverlay,
/// roomState and stateMan are used throughout without being declared here.
/// </summary>
public class WispsCave : Room
{
    #region Serialized Variables

    /// <summary>
    /// These five inspector flags matter only in test builds, where DebugOptions copies each one
    /// into roomState when the room is entered. That lets a tester start at a later stage.
    /// </summary>
    [SerializeField]
    private bool introComplete;

    [SerializeField]
    private bool activatedWisp;

    [SerializeField]
    private bool arrivedAtTunnel;

    [SerializeField]
    private bool choseLeftTunnel;

    [SerializeField]
    private bool choseRightTunnel;

    [SerializeField]
    private SeaWater seaWater;
    
    /// <summary>
    /// While wisp movement runs, leftWisp is the wisp in the world layer that the men follow, and
    /// rightWisp is the one parented to a mask half on the UI layer. WispOnTouchEnded swaps the two
    /// references after swapping their layers.
    /// </summary>
    [SerializeField]
    private Wisp leftWisp;

    [SerializeField]
    private Wisp rightWisp;

    /// <summary>
    /// Tint for the men inside the cave and on the cliff. Outside and at the back door they take
    /// maskColor instead, through SetExteriorSilhouette.
    /// </summary>
    [SerializeField]
    private Color interiorSilhouetteColor;

    [SerializeField]
    private GameObject entranceGroup;

    [SerializeField]
    private Prop narrativeSun;

    [SerializeField]
    private Prop caveShutSound;

    [SerializeField]
    private GameObject interiorGroup;

    [SerializeField]
    private BurlyWaypoints.RoomWaypoints interiorWaypoints;

    [SerializeField]
    private Prop sparklesInteriorGroup;

    /// <summary>
    /// SparklesAnimation plays these one or two at a time, and MoveSparklesWithCamera moves their
    /// parent group against the camera every frame.
    /// </summary>
    [SerializeField]
    private Prop[] sparklesInterior;

    [SerializeField]
    private Prop wispTouchArea;

    [SerializeField]
    private Prop wispTunnelNarrative;

    [SerializeField]
    private Prop tunnelsOutline;

    [SerializeField]
    private BurlyObject leftTunnel;

    [SerializeField]
    private BurlyObject rightTunnel;

    [SerializeField]
    private GameObject cliffGroup;

    [SerializeField]
    private BurlyWaypoints.RoomWaypoints cliffWaypoints;

    [SerializeField]
    private Prop sparklesCliffGroup;

    [SerializeField]
    private Prop[] sparklesCliff;

    [SerializeField]
    private GameObject cliffBG;

    [SerializeField]
    private Prop cliffNarrative;

    [SerializeField]
    private Prop wispNarrative;

    [SerializeField]
    private SeaWater nightWater;

    [SerializeField]
    private Prop underwaterBG;

    [SerializeField]
    private BurlyObject underwaterBacking;

    /// <summary>
    /// EnterCliffScene and WispsLeadMenUnderwater index elements 0, 1 and 2, so this array needs at
    /// least three entries.
    /// </summary>
    [SerializeField]
    private Wisp[] underwaterWisps;

    [SerializeField]
    private GameObject backDoorGroup;

    [SerializeField]
    private GameObject backDoorInteriorObjects;

    [SerializeField]
    private BurlyWaypoints.RoomWaypoints backDoorInteriorWaypoints;

    [SerializeField]
    private Prop doorFrameLighting;

    [SerializeField]
    private Prop doorDarkBG;

    [SerializeField]
    private Prop waterBG;

    [SerializeField]
    private Prop backDoorClouds;

    [SerializeField]
    private Prop fog;

    [SerializeField]
    private Prop mountains;

    [SerializeField]
    private BurlyObject moon;

    [SerializeField]
    private Prop moonShading;

    [SerializeField]
    private Prop stars;

    [SerializeField]
    private AudioClip sfxOpenSeaAmbience;

    [SerializeField]
    private AudioClip sfxOpenSeaSjoormAmbience;

    [SerializeField]
    private AudioClip sfxWispsCaveAmbience;

    [SerializeField]
    private AudioClip sfxUnderwaterAmbience;

    [SerializeField]
    private AudioClip sfxMournfulSigh;

    /// <summary>
    /// Scene_LeftTunnel indexes elements 0, 1 and 2, so at least three clips are needed.
    /// </summary>
    [SerializeField]
    private AudioClip[] sfxSplash;

    [SerializeField]
    private AudioClip mxDraugOutro;

    [SerializeField]
    private AudioClip mxFollowingtheWisps;

    [SerializeField]
    private AudioClip mxNight;

    [SerializeField]
    private AudioClip mxUnderwater;

    #endregion

    #region Non-Serialized Variables

    #region Movement Speeds

    /// <summary>
    /// Camera speed. Start gives the men twice this (600), and EnterCliffScene scales their speed
    /// by 0.4 for the small-scale cliff view, so 600 becomes 240.
    /// </summary>
    private float moveSpeed = 300f;
    /// <summary>
    /// WalkInOutOfTunnelRoom subtracts this from a man's local Z when he goes in through a door and
    /// adds it back when he comes out, so the two paths must stay paired. Because EnterCliffScene
    /// and EnterBackDoorInterior set burlyMen.Z to 710, going in leaves each man at a local Z 610
    /// lower.
    /// </summary>
    private float outsideBurlyZModifier = 610f;

    #endregion

    #region Waypoints

    /// <summary>
    /// Door position at the back door, with the same x and y at which EnterBackDoorInterior places
    /// rightWisp. Every walk through that door passes this point first.
    /// </summary>
    private Vector2 backDoorWaypoint = new Vector2(-1500.5f, -435f);
    /// <summary>
    /// Camera target for the cave close-up in Scene_WispsReveal. MatchMaskToCameraShake subtracts
    /// its x, so the mask moves only by the shake offset around this point.
    /// </summary>
    private Vector2 cameraCaveCloseWaypoint = new Vector2(550.5f, 0f);
    /// <summary>
    /// This waypoint changes during play. Scene_TunnelDiscovery lowers y by 150 and later restores
    /// it, and TunnelChoice overwrites x with rightTunnel.X. WatchForTunnelApproach and
    /// StartAtTunnelChoice then read whatever x was last stored.
    /// </summary>
    private Vector2 cameraInteriorTunnelWaypoint = new Vector2(1101f, 0f);
    private Vector2 cliffDoorWaypoint = new Vector2(-550f, 490.4f);

    /// <summary>
    /// Scratch array that WispOnTouchEnded refills before each call to burlyMen.WalkTo. Its three
    /// entries are formation slots, and the y values are rewritten each time.
    /// </summary>
    private Vector2[] burlyWispClusterWaypoints = new Vector2[3];
    /// <summary>
    /// Three spots where the men gather in front of a tunnel, used after a choice in TunnelChoice
    /// and when returning in ReEnterTunnelChoice. The right set is the left set shifted 750 to the
    /// right (201.5 becomes 951.5).
    /// </summary>
    private Vector2[] burlyLeftTunnelWaypoints = new Vector2[]
    {
        new Vector2(201.5f, -246f),
        new Vector2(551.5f, -266f),
        new Vector2(1251.5f, -246f)
    };
    private Vector2[] burlyRightTunnelWaypoints = new Vector2[]
    {
        new Vector2(951.5f, -246f),
        new Vector2(1301.5f, -266f),
        new Vector2(2001.5f, -246f)
    };
    /// <summary>
    /// Standing spots outside the cliff door, indexed by a man's BurlyOrder slot. EnterCliffScene
    /// starts the men here, and the exit path of WalkInOutOfTunnelRoom walks them back here.
    /// </summary>
    private Vector2[] burlyOutsideCliffWaypoints = new Vector2[]
    {
        new Vector2(-1154f, 490.4f),
        new Vector2(-1000f, 490.4f),
        new Vector2(-847f, 490.4f)
    };
    /// <summary>
    /// The same role for the back door. The entries are 384 apart, and their y of -435 matches
    /// backDoorWaypoint.
    /// </summary>
    private Vector2[] burlyOutsideBackDoorWaypoints = new Vector2[]
    {
        new Vector2(-2884f, -435f),
        new Vector2(-2500f, -435f),
        new Vector2(-2116f, -435f)
    };

    /// <summary>
    /// The interior always uses interiorLeftBound as its left camera limit. The right limit is
    /// either zero, before the tunnel area opens or after the camera backs away from it, or
    /// interiorRightBoundTwo.
    /// </summary>
    private Vector3 interiorLeftBound = new Vector3(-1101f, 0f, 0f);
    private Vector3 interiorRightBoundTwo = new Vector3(1101f, 0f, 0f);

    #endregion

    #region Bool Flags

    /// <summary>
    /// Set in OnEnter when either ending has been reached before. It selects the alternative intro
    /// lines and skips the first-time lines in the reveal.
    /// </summary>
    private bool hasPreviouslyVisitedWisps;
    /// <summary>
    /// Set by WispOnTouchEnded when the cliff cluster would start left of x = -600. When it is set,
    /// the men all turn left instead of taking the usual facing.
    /// </summary>
    private bool stoppedAtDoor;
    /// <summary>
    /// True between StartWispMovement and StopWispMovement. StopWispMovement does nothing while it
    /// is false. WispOnTouchEnded skips re-facing the men and re-enabling input once movement has
    /// stopped.
    /// </summary>
    private bool wispMovementActive;

    #endregion

    #region Misc. Variables

    private float translateAmount;

    /// <summary>
    /// Kept so that TunnelChoice and Scene_LeftTunnel can stop the running sparkle loops by
    /// reference. Each scene setup replaces them with fresh enumerators before starting them.
    /// </summary>
    private IEnumerator ieAnimateSparkles;
    private IEnumerator ieMoveSparklesWithCamera;
    /// <summary>
    /// StartWispMovement copies these from burlyMask. WispControl, SwapWisps, WispOnTouchEnded and
    /// MoveWispToUILayer read them, so they hold values only after that call.
    /// </summary>
    private MaskHalf maskLeft;
    private MaskHalf maskRight;
    private Transform maskLeftTransform;
    private Transform maskRightTransform;
    private Vector2 newWispPosition;
    private Wisp swapWisp;

    #endregion

    #endregion

    protected override void Start()
    {
        base.Start();

        // OnTouch_Wisp is bound once here, but the collider stays off until Scene_WispsReveal
        // turns it on.
        wispTouchArea.GetComponent<TouchListener>().OnTouch = OnTouch_Wisp;
        wispTouchArea.DisableCollider();

        // All four scene groups start hidden. OnEnter and the scene coroutines activate whichever
        // one applies.
        entranceGroup.SetActive(false);
        
        interiorGroup.SetActive(false);

        cliffGroup.SetActive(false);

        backDoorGroup.SetActive(false);

        camera.MoveSpeed = moveSpeed;
        // The men move at twice the camera speed: 600 against 300.
        burlyMen.MoveSpeed = 2f * moveSpeed;
        burlyMen.SetFootsteps(footsteps);
        burlyMen.SetAnimatorBool("IsSilhouette", true, true);
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        // This runs before any roomState read below, so inspector flags take effect on this same
        // entry.
        if (burlyEngine.TestBuild)
        {
            DebugOptions();
        }

        // Reaching either ending counts as a previous visit.
        if ((bool)stateMan.VisitedPaths["wispsCliff"] || (bool)stateMan.VisitedPaths["wispsBackDoor"])
        {
            hasPreviouslyVisitedWisps = true;
        }

        // Resume point, chosen in order of progress: intro not done, then wisp not yet touched,
        // then inside the cave.
        if (!(bool)roomState["introComplete"])
        {
            entranceGroup.SetActive(true);

            burlyMen.SetPositions(burlyMask.BurlyWaypoints["Left"]);
            burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left, true);

            SetExteriorSilhouette();

            StartCoroutine(Scene_WispsIntro());
        }
        else if (!(bool)roomState["activatedWisp"])
        {
            // Intro already seen: skip the narration and wait again for the men to walk toward the
            // cave.
            burlyMask.waypointMoveMenBeforeTouchEnded = false;

            entranceGroup.SetActive(true);

            narrativeSun.Disable();

            burlyMen.SetPositions(burlyMask.BurlyWaypoints["Left"]);
            burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left, true);

            SetExteriorSilhouette();

            StartCoroutine(WatchForMoveIntoCave());
        }
        else
        {
            // Past the wisp activation, so the entrance and close-up scenes are skipped. The mask
            // is set up with the same shape, colour and waypoint setting that Scene_WispsReveal
            // applies.
            burlyMask.SetShape(BurlyMask.MaskType.Circle);
            burlyMask.SetColor(maskColor);
            burlyMask.waypointMoveMenBeforeTouchEnded = false;
            burlyMask.restOnTouchEnded = true;
            burlyMask.alwaysGrowUntouchedMask = false;

            dxOverlay.SetColor(maskColor);
            dxOverlay.Alpha = 0f;
            caveShutSound.Disable();

            StartCoroutine(mxMan.FadeIn(sfxWispsCaveAmbience, defaultFadeTime, true));
            StartCoroutine(mxMan.FadeIn(mxFollowingtheWisps, 2f, true));
            
            SetInteriorSilhouette();

            // The tunnel flags are tested left before right, so if both are stored the cliff scene
            // wins. If arrivedAtTunnel is set but neither tunnel is chosen, play resumes at the
            // choice itself.
            if (!(bool)roomState["arrivedAtTunnel"])
            {
                StartAtInterior();
            }
            else if ((bool)roomState["choseLeftTunnel"])
            {
                StartCoroutine(EnterCliffScene());
            }
            else if ((bool)roomState["choseRightTunnel"])
            {
                StartCoroutine(EnterBackDoorInterior());
            }
            else
            {
                StartCoroutine(StartAtTunnelChoice());
            }
        }
    }

    protected override void OnExit()
    {
        base.OnExit();

        // Detaches WispControl and SwapWisps from the mask so they stop running once the room is
        // left. The call does nothing if movement had already stopped.
        StopWispMovement();
    }

    /// <summary>
    /// While the back-door group is showing, a touch leads the men back to the tunnels. Otherwise
    /// it starts RevealWisp once: the collider is turned off first, and a right wisp that is
    /// already appearing or active ignores the touch.
    /// </summary>
    private void OnTouch_Wisp(TouchInfo touch)
    {
        if (backDoorGroup.activeSelf)
        {
            StartCoroutine(ExitBackDoorToTunnel());
        }
        else if (!rightWisp.IsAppearing && !rightWisp.IsActive)
        {
            wispTouchArea.DisableCollider();
            StartCoroutine(RevealWisp());
        }
    }

    #region Debug Options

    /// <summary>
    /// Only true values are written, so a flag already stored as true is never cleared from here.
    /// </summary>
    private void DebugOptions()
    {
        if (introComplete)
        {
            roomState["introComplete"] = introComplete;
        }

        if (activatedWisp)
        {
            roomState["activatedWisp"] = activatedWisp;
        }

        if (arrivedAtTunnel)
        {
            roomState["arrivedAtTunnel"] = arrivedAtTunnel;
        }

        if (choseLeftTunnel)
        {
            roomState["choseLeftTunnel"] = choseLeftTunnel;
        }

        if (choseRightTunnel)
        {
            roomState["choseRightTunnel"] = choseRightTunnel;
        }
    }

    #endregion

    #region Analytic Events

    /// <summary>
    /// Reports which exit was taken this time (backDoor true means the right tunnel) together with
    /// the stored VisitedPaths values. Both callers send this before they set those flags, so the
    /// two "previously" entries reflect state from before this run.
    /// </summary>
    private void SendAnalyticsEvent(bool backDoor = false)
    {
        analyticsEventData = new Dictionary<string, object>();
        analyticsEventData.Add("cliffThisCycle", !backDoor);
        analyticsEventData.Add("backDoorTunnelThisCycle", backDoor);
        analyticsEventData.Add("previouslyCliff", stateMan.GetValue("VisitedPaths", "wispsCliff"));
        analyticsEventData.Add("previouslyBackDoor", stateMan.GetValue("VisitedPaths", "wispsBackDoor"));
        stateMan.AnalyticsEvent("finishedWispsCave", analyticsEventData);
    }

    #endregion

    private void StartMusic()
    {

    }

    #region Narratives

    protected override IEnumerator EnterNarrative()
    {
        yield return StartCoroutine(base.EnterNarrative());
    }

    protected override IEnumerator ExitNarrative()
    {
        yield return StartCoroutine(base.ExitNarrative());
    }

    #endregion

    #region Setup Scene

    /// <summary>
    /// Colours all three men with maskColor. Used outside the cave, at the back door and when
    /// returning to the tunnels.
    /// </summary>
    private void SetExteriorSilhouette()
    {
        burlyMen.SteadyBeard.SetColor(maskColor);
        burlyMen.BraveBeard.SetColor(maskColor);
        burlyMen.HastyBeard.SetColor(maskColor);
    }

    private void SetInteriorSilhouette()
    {
        burlyMen.SteadyBeard.SetColor(interiorSilhouetteColor);
        burlyMen.BraveBeard.SetColor(interiorSilhouetteColor);
        burlyMen.HastyBeard.SetColor(interiorSilhouetteColor);
    }

    /// <summary>
    /// Shared setup for resuming inside the cave. It loads the interior waypoints and makes
    /// leftWisp active and rightWisp inactive before StartWispMovement places them.
    /// </summary>
    private void SetupInterior()
    {
        burlyMask.InitializeWaypoints(interiorWaypoints);

        leftWisp.ActiveState();
        rightWisp.InactiveState();

        interiorGroup.SetActive(true);

        // Every interior sparkle is hidden before the animation loop starts playing them.
        for (int i = 0; i < sparklesInterior.Length; i++)
        {
            sparklesInterior[i].Hide();
        }

        seaWater.Disable();

        // Fresh enumerators are stored so that TunnelChoice can later stop exactly these running
        // loops.
        ieAnimateSparkles = SparklesAnimation(sparklesInterior);
        ieMoveSparklesWithCamera = MoveSparklesWithCamera(sparklesInteriorGroup);

        StartCoroutine(ieAnimateSparkles);
        StartCoroutine(ieMoveSparklesWithCamera);
    }

    /// <summary>
    /// Resume point before the tunnels. The right camera bound is zero here, so
    /// WatchForTunnelApproach can detect the camera reaching x = 0 and open the tunnel area.
    /// </summary>
    private void StartAtInterior()
    {
        SetupInterior();

        burlyMen.SetPositions(burlyMask.BurlyWaypoints["Left"]);
        burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left, true);

        camera.Position2D = burlyMask.CameraWaypoints["Left"];
        camera.SetBounds(interiorLeftBound, Vector3.zero);
        
        StartWispMovement();

        StartCoroutine(WatchForTunnelApproach());

        inputMan.EnableInput();
    }

    private IEnumerator StartAtTunnelChoice()
    {
        SetupInterior();

        burlyMen.SetPositions(burlyMask.BurlyWaypoints["Center"]);

        // Starts directly at the tunnel view with the wider right bound already in place.
        camera.Position2D = cameraInteriorTunnelWaypoint;
        camera.SetBounds(interiorLeftBound, interiorRightBoundTwo);

        StartWispMovement();

        // Two frames pass before TunnelChoice reads the mask halves' MaxPosition and camera.X.
        yield return null;
        yield return null;

        StartCoroutine(TunnelChoice());
    }

    #endregion

    #region Wisps

    /// <summary>
    /// Lets the player set the men walking, with a fixed HastyBraveSteady order and waypoint moves
    /// allowed before the touch ends. The moment they move, those settings are reverted and the
    /// reveal scene starts.
    /// </summary>
    private IEnumerator WatchForMoveIntoCave()
    {
        burlyMask.randomizeBurlyMen = false;
        burlyMask.waypointMoveMenBeforeTouchEnded = true;
        burlyMask.moveMenWhenPrimaryAtMax = true;

        burlyMen.SetBurlyOrder(BurlyMen.Order.HastyBraveSteady);

        if (!mxMan.IsPlayingClip(sfxOpenSeaAmbience))
        {
            StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, defaultFadeTime, true));
        }

        inputMan.EnableInput();

        // Wait until the burly men have started moving.
        while (!burlyMen.IsMoving)
        {
            yield return null;
        }

        burlyMask.randomizeBurlyMen = true;
        burlyMask.waypointMoveMenBeforeTouchEnded = false;
        burlyMask.moveMenWhenPrimaryAtMax = false;

        StartCoroutine(Scene_WispsReveal());
    }

    /// <summary>
    /// Reveals the first wisp and hands control to the player. The overlay starts fading as soon as
    /// the wisp's centre aura starts fading, not when the whole appear animation ends.
    /// </summary>
    private IEnumerator RevealWisp()
    {
        inputMan.DisableInput();

        StartCoroutine(leftWisp.Appear());
        while (!leftWisp.CenterAura.IsFading)
        {
            yield return null;
        }

        StartCoroutine(dxOverlay.FadeOut(0.2f));
        mxMan.Play(mxFollowingtheWisps, true);

        yield return StartCoroutine(leftWisp.WaitForAnimationToFinish());

        yield return new WaitForSeconds(0.1f);

        // The right man turns left and the left man turns right, half a pause apart.
        burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left, true);

        yield return new WaitForSeconds(0.5f * burlyMen.PauseBetweenBurlyMen());

        burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right, true);

        ieAnimateSparkles = SparklesAnimation(sparklesInterior);
        ieMoveSparklesWithCamera = MoveSparklesWithCamera(sparklesInteriorGroup);

        StartCoroutine(ieAnimateSparkles);
        StartCoroutine(ieMoveSparklesWithCamera);

        // Wisp movement and the tunnel watcher start before activatedWisp is stored, and input
        // comes back only after both are running.
        StartWispMovement();

        StartCoroutine(WatchForTunnelApproach());

        burlyMask.restOnTouchEnded = true;
        burlyMask.canDrag = true;

        // Set only at the end, so leaving earlier replays the approach and reveal through
        // OnEnter's second branch.
        roomState["activatedWisp"] = true;

        inputMan.EnableInput();
    }

    /// <summary>
    /// Converts the wisp's position from UI-camera space to main-camera world space through screen
    /// coordinates. The conversion happens before the wisp is re-parented, then the wisp goes to
    /// Unity's Default layer (0) at Z 1.
    /// </summary>
    private void MoveWispToDefaultLayer(Wisp wisp)
    {
        newWispPosition = camera.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(wisp.Position));

        if (wisp.Layer != 0)
        {
            wisp.ResetParent(true);
            wisp.Layer = 0;
        }

        wisp.Z = 1f;
        wisp.Position2D = newWispPosition;
    }

    /// <summary>
    /// Parents the wisp to the right mask half on Unity's UI layer (5) and centres it on that half
    /// at Z 200. The null-parent test also catches a wisp that is on layer 5 but detached.
    /// </summary>
    private void MoveWispToUILayer(Wisp wisp)
    {
        if (wisp.Layer != 5 || wisp.Parent == null)
        {
            wisp.SetParent(maskRightTransform);
            wisp.Layer = 5;
        }

        wisp.Position2D = maskRight.Position2D;
        wisp.Z = 200f;
    }

    /// <summary>
    /// Side-switch handler. When a drag toward one side starts on that side's mask half, rightWisp
    /// is re-parented to that half so it follows the dragged mask. Nothing changes if it is already
    /// there.
    /// </summary>
    private void SwapWisps()
    {
        if (burlyMask.DragDirection == BurlyMask.Direction.Left &&
            burlyMask.TouchedMask == maskLeft &&
            rightWisp.Parent != maskLeftTransform)
        {
            rightWisp.SetParent(maskLeftTransform);
        }
        else if (burlyMask.DragDirection == BurlyMask.Direction.Right &&
                 burlyMask.TouchedMask == maskRight &&
                 rightWisp.Parent != maskRightTransform)
        {
            rightWisp.SetParent(maskRightTransform);
        }
    }

    #endregion
    
    #region Sparkles

    /// <summary>
    /// Loops until stopped, setting the group to the negative of the camera's x and y every frame.
    /// For example, a camera at (300, -50) puts the sparkles at (-300, 50).
    /// </summary>
    private IEnumerator MoveSparklesWithCamera(Prop sparkles)
    {
        while (true)
        {
            sparkles.X = -camera.X;
            sparkles.Y = -camera.Y;

            yield return null;
        }
    }

    /// <summary>
    /// Endless loop over the group. At each index a coin flip either fires this sparkle and the
    /// next with short random gaps (0.1 to 0.5 s, then 0.1 to 0.2 s) and skips past the pair, or
    /// plays this one alone and waits for it to finish. The last index is never paired, so i + 1
    /// stays in range. With four sparkles, flips of 1 then 0 play 0 and 1 as a pair, 2 alone, and 3
    /// alone without a flip.
    /// </summary>
    private IEnumerator SparklesAnimation(Prop[] sparklesGroup)
    {
        while (true)
        {
            for (int i = 0; i < sparklesGroup.Length; i++)
            {
                if (i < sparklesGroup.Length - 1 && Random.Range(0, 2) == 1)
                {
                    sparklesGroup[i].PlayAnimation(false);
                    yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));

                    i++;

                    sparklesGroup[i].PlayAnimation(false);
                    yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
                }
                else
                {
                    yield return StartCoroutine(sparklesGroup[i].CoPlayAnimation(false));
                }
            }

            // Yielding here keeps an empty group from looping without ever yielding.
            yield return null;
        }
    }
    
    #endregion

    #region Scene-Specific Functions

    #region Interior

    /// <summary>
    /// Opens the tunnel area once the camera reaches x = 0. It then recentres on 0 and waits for
    /// the next camera move. A move left closes the area again and repeats the wait, and a move
    /// right starts Scene_TunnelDiscovery.
    /// </summary>
    private IEnumerator WatchForTunnelApproach()
    {
        bool movingToTunnelChoice = false;

        while (!movingToTunnelChoice)
        {
            // Waits while the ceiling of camera.X is below zero. Because of the ceiling, an x of
            // -0.4 already counts as arrived.
            while (Mathf.Ceil(camera.X) < 0f && !Mathf.Approximately(Mathf.Ceil(camera.X), 0f))
            {
                yield return null;
            }

            // Both the "Right" name and index 2 are updated, the same pair that TunnelChoice
            // updates later.
            burlyMask.UpdateCameraWaypoint("Right", cameraInteriorTunnelWaypoint);
            burlyMask.UpdateCameraWaypoint(2, cameraInteriorTunnelWaypoint);

            camera.SetBounds(interiorLeftBound, interiorRightBoundTwo);

            StartCoroutine(camera.PanTo(Vector2.zero));

            // Holds while camera.X stays within (-1, 0]. The first move out of that range decides
            // the branch below.
            while (Mathf.Approximately(Mathf.Ceil(camera.X), 0f))
            {
                yield return null;
            }
            
            if (camera.X < 0f)
            {
                burlyMask.UpdateCameraWaypoint("Right", Vector2.zero);
                burlyMask.UpdateCameraWaypoint(2, Vector2.zero);

                camera.SetBounds(interiorLeftBound, Vector3.zero);
            }
            else
            {
                movingToTunnelChoice = true;
                StartCoroutine(Scene_TunnelDiscovery());
            }

            yield return null;
        }
    }

    /// <summary>
    /// The man walks to the tunnel and, over his MoveTime, changes colour to maskColor while
    /// PassThroughWisp watches for contact with the wisp.
    /// </summary>
    private IEnumerator WalkIntoTunnel(Actor actor, Vector2 tunnelWaypoint, Wisp wisp)
    {
        StartCoroutine(actor.WalkTo(tunnelWaypoint));
        StartCoroutine(PassThroughWisp(actor, wisp));

        yield return StartCoroutine(actor.TransitionToColor(maskColor, actor.MoveTime));
    }

    /// <summary>
    /// Polls each frame until the man's shape contains the wisp's screen-converted position, then
    /// blinks the wisp out and back in over about 0.27 s in total.
    /// </summary>
    private IEnumerator PassThroughWisp(Actor actor, Wisp wisp)
    {
        while (!actor.ContainsPoint(camera.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(wisp.Position))))
        {
            yield return null;
        }

        yield return StartCoroutine(wisp.FadeOut(0.1333f));
        yield return StartCoroutine(wisp.FadeIn(0.1333f));
    }

    #endregion

    #region Cliff

    /// <summary>
    /// Cliff side of the left tunnel. It swaps groups and waypoints, shows the first wisp over a
    /// black overlay, then walks the men in through the cliff door.
    /// </summary>
    private IEnumerator EnterCliffScene()
    {
        interiorGroup.SetActive(false);
        cliffGroup.SetActive(true);

        for (int i = 0; i < sparklesCliff.Length; i++)
        {
            sparklesCliff[i].Hide();
        }

        burlyMask.InitializeWaypoints(cliffWaypoints);
        burlyMask.controllingCamera = true;
        burlyMask.controllingBurlyMen = true;

        camera.Position2D = burlyMask.CameraWaypoints["Left"];
        // Horizontal limits of ±550.5 at the current camera y, so the camera only pans sideways
        // here.
        camera.SetBounds(new Vector3(-550.5f, camera.Y, 0f), new Vector3(550.5f, camera.Y, 0f));

        // The men are drawn at 40% scale and move at 40% speed.
        burlyMen.LocalScale = new Vector3(0.4f, 0.4f, 1f);
        burlyMen.MoveSpeed *= 0.4f;

        burlyMen.SetPositions(burlyOutsideCliffWaypoints);
        burlyMen.Z = 710f;

        SetInteriorSilhouette();

        dxOverlay.Alpha = 1f;
        seaWater.Disable();

        cliffNarrative.Alpha = 0f;
        wispNarrative.Alpha = 0f;

        underwaterBG.Hide();
        // The underwater wisps stay inactive until WispsLeadMenUnderwater shows them.
        underwaterWisps[0].InactiveState();
        underwaterWisps[1].InactiveState();
        underwaterWisps[2].InactiveState();

        // TunnelChoice stops wisp movement before starting this scene, and a fresh entry from
        // OnEnter has not started it yet, so this check restarts it.
        if (!wispMovementActive)
        {
            StartWispMovement();
        }

        leftWisp.Position2D = camera.Position2D;
        StartCoroutine(leftWisp.Appear());
        while (!leftWisp.CenterAura.IsFading)
        {
            yield return null;
        }

        StartCoroutine(dxOverlay.FadeOut(0.2f));
        yield return StartCoroutine(leftWisp.WaitForAnimationToFinish());

        ieAnimateSparkles = SparklesAnimation(sparklesCliff);
        ieMoveSparklesWithCamera = MoveSparklesWithCamera(sparklesCliffGroup);

        StartCoroutine(ieAnimateSparkles);
        StartCoroutine(ieMoveSparklesWithCamera);

        yield return StartCoroutine(WalkIntoTunnelRoom());

        inputMan.EnableInput();
        // Scene_LeftTunnel starts once the camera passes a quarter of the right bound, about 137.6
        // with the 550.5 limit set above.
        while (camera.X < camera.RightBound.x * 0.25f)
        {
            yield return null;
        }

        StartCoroutine(Scene_LeftTunnel());
    }

    #endregion

    #region Back Door

    /// <summary>
    /// Waits for the first camera move after input returns, then darkens the doorway and dims its
    /// frame lighting while rightWisp diminishes.
    /// </summary>
    private IEnumerator WatchForRightMovement()
    {
        while (!camera.IsMoving)
        {
            yield return null;
        }

        StartCoroutine(doorDarkBG.FadeTo(0.75f, 1f));
        StartCoroutine(doorFrameLighting.FadeTo(0.25f, 1f));
        
        yield return StartCoroutine(rightWisp.Diminish());
    }

    /// <summary>
    /// Back-door side of the right tunnel. It uses a cave-shaped mask with room-wide camera bounds
    /// and puts the sea water back.
    /// </summary>
    private IEnumerator EnterBackDoorInterior()
    {
        interiorGroup.SetActive(false);
        backDoorGroup.SetActive(true);
        backDoorInteriorObjects.SetActive(true);

        burlyMask.SideSwitchEvents.Remove(SwapWisps);

        burlyMask.SetShape(BurlyMask.MaskType.Cave);
        burlyMask.SetColor(maskColor);
        burlyMask.InitializeWaypoints(backDoorInteriorWaypoints);
        burlyMask.controllingCamera = true;
        burlyMask.controllingBurlyMen = true;
        burlyMask.waypointMoveMenBeforeTouchEnded = true;

        camera.Position2D = burlyMask.CameraWaypoints["Left"];
        camera.SetBounds(roomLeftBound, roomRightBound);

        burlyMen.SetPositions(burlyOutsideBackDoorWaypoints);
        burlyMen.Z = 710f;

        SetExteriorSilhouette();

        dxOverlay.Alpha = 1f;
        seaWater.Enable();
        waterBG.Alpha = 1f;

        // Wisp dragging stops here, and rightWisp becomes a free world object at the door, at
        // depth 930.
        StopWispMovement();
        leftWisp.InactiveState();

        rightWisp.Layer = 0;
        rightWisp.ResetParent(true);
        rightWisp.Position = new Vector3(-1500.5f, -435f, 930f);

        doorFrameLighting.Alpha = 0f;

        StartCoroutine(mxMan.CrossFade(sfxWispsCaveAmbience, sfxOpenSeaSjoormAmbience, 0.3f, true));
        StartCoroutine(doorFrameLighting.FadeIn(0.3f));
        StartCoroutine(rightWisp.Appear());
        while (!rightWisp.CenterAura.IsFading)
        {
            yield return null;
        }

        StartCoroutine(dxOverlay.FadeOut(0.2f));

        yield return StartCoroutine(rightWisp.WaitForAnimationToFinish());

        rightWisp.RightAura.Hide();

        yield return StartCoroutine(WalkIntoTunnelRoom(false));

        StartCoroutine(WatchForRightMovement());

        inputMan.EnableInput();
        // Scene_RightTunnel starts once the camera passes half of the right camera waypoint's x.
        while (camera.X < burlyMask.CameraWaypoints["Right"].x * 0.5f)
        {
            yield return null;
        }

        StartCoroutine(Scene_RightTunnel());
    }

    /// <summary>
    /// Runs on a touch while the back-door group is active. The mask moves back to the left
    /// waypoint while the doorway brightens and the wisp reappears. After the men walk back out,
    /// the door light fades and the wisp leaves, and after one second the tunnel choice reopens
    /// from the right tunnel.
    /// </summary>
    private IEnumerator ExitBackDoorToTunnel()
    {
        inputMan.DisableInput();

        StartCoroutine(burlyMask.MoveToWaypoint("Left"));
        
        StartCoroutine(doorDarkBG.FadeOut(0.2667f));
        StartCoroutine(doorFrameLighting.FadeIn(0.2667f));
        yield return StartCoroutine(rightWisp.Appear());
        yield return StartCoroutine(burlyMask.WaitForMoveToFinish());
        yield return StartCoroutine(WalkOutOfTunnelRoom(false));
        StartCoroutine(doorFrameLighting.FadeOut(0.3f));
        yield return StartCoroutine(rightWisp.Disappear(false));
        yield return new WaitForSeconds(1f);
        StartCoroutine(ReEnterTunnelChoice(false));
    }

    #endregion

    #region Tunnel

    /// <summary>
    /// Starts the three men through the door from right to left, each a scaled pause after the
    /// previous one. Only the third start waits for all movement to finish. BurlyOrder[i] gives
    /// each man's index into the destination arrays.
    /// </summary>
    private IEnumerator WalkIntoTunnelRoom(bool leftTunnel = true)
    {
        for (int i = 0; i < 3; i++)
        {
            StartCoroutine(WalkInOutOfTunnelRoom(burlyMen.GetRightToLeft(i), burlyMen.BurlyOrder[i], false, leftTunnel));

            if (i < 2)
            {
                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
            }
            else
            {
                yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
            }
        }
    }

    /// <summary>
    /// The order is shuffled first, so each man's new BurlyOrder slot decides which outside spot he
    /// takes. The third walk is awaited in full before a final wait for anyone still moving.
    /// </summary>
    public IEnumerator WalkOutOfTunnelRoom(bool leftTunnel = true)
    {
        inputMan.DisableInput();
        burlyMen.RandomizeBurlyOrder();

        for (int i = 0; i < 3; i++)
        {
            if (i < 2)
            {
                StartCoroutine(WalkInOutOfTunnelRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true, leftTunnel));

                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
            }
            else
            {
                yield return StartCoroutine(WalkInOutOfTunnelRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true, leftTunnel));
            }
        }

        yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
    }

    /// <summary>
    /// Every walk passes the door waypoint first, then shifts depth by outsideBurlyZModifier. Going
    /// in, the man continues to his slot in the "Left" formation; coming out, he continues to his
    /// outside spot. Both are indexed by index.
    /// </summary>
    private IEnumerator WalkInOutOfTunnelRoom(Actor actor, int index, bool exitingRoom, bool leftTunnel)
    {
        if (leftTunnel)
        {
            yield return StartCoroutine(actor.WalkTo(cliffDoorWaypoint));
        }
        else
        {
            yield return StartCoroutine(actor.WalkTo(backDoorWaypoint));
        }

        if (!exitingRoom)
        {
            actor.LocalZ -= outsideBurlyZModifier;

            // Only at the back door does the man at index 1 get the extra FaceLeft(true) argument
            // on his inner walk.
            if (leftTunnel || index != 1)
            {
                yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Left"][index]));
            }
            else
            {
                yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Left"][index], actor.FaceLeft(true)));
            }
        }
        else
        {
            actor.LocalZ += outsideBurlyZModifier;

            if (leftTunnel)
            {
                yield return StartCoroutine(actor.WalkTo(burlyOutsideCliffWaypoints[index]));
            }
            else
            {
                yield return StartCoroutine(actor.WalkTo(burlyOutsideBackDoorWaypoints[index]));
            }
        }
    }

    #endregion

    #region Misc.

    /// <summary>
    /// Rebuilds the interior after leaving through a tunnel door and restarts the sparkles. All
    /// three men are stacked at one tunnel mouth (y 10) with the camera at the third interior
    /// camera waypoint, then walk to that tunnel's gathering spots before the choice reopens.
    /// </summary>
    private IEnumerator ReEnterTunnelChoice(bool returningFromLeftTunnel = true)
    {
        SetExteriorSilhouette();

        burlyMask.InitializeWaypoints(interiorWaypoints);

        interiorGroup.SetActive(true);

        for (int i = 0; i < sparklesInterior.Length; i++)
        {
            sparklesInterior[i].Hide();
        }

        ieAnimateSparkles = SparklesAnimation(sparklesInterior);
        ieMoveSparklesWithCamera = MoveSparklesWithCamera(sparklesInteriorGroup);

        StartCoroutine(ieAnimateSparkles);
        StartCoroutine(ieMoveSparklesWithCamera);

        backDoorGroup.SetActive(false);
        seaWater.Disable();

        Vector2 tunnelWaypoint = new Vector2(0f, 10f);
        Vector2[] tunnelWaypoints;

        if (returningFromLeftTunnel)
        {
            tunnelWaypoint.x = leftTunnel.X;
            tunnelWaypoints = burlyLeftTunnelWaypoints;
        }
        else
        {
            tunnelWaypoint.x = rightTunnel.X;
            tunnelWaypoints = burlyRightTunnelWaypoints;
        }

        camera.Position2D = interiorWaypoints.CameraWaypoints[2];
        burlyMen.SteadyBeard.Position2D = tunnelWaypoint;
        burlyMen.BraveBeard.Position2D = tunnelWaypoint;
        burlyMen.HastyBeard.Position2D = tunnelWaypoint;

        // rightWisp is awaited as it reappears, followed by a quarter-second pause, before the men
        // walk out of the tunnel mouth.
        yield return StartCoroutine(rightWisp.Appear());
        yield return new WaitForSeconds(0.25f);

        yield return StartCoroutine(burlyMen.WalkTo(tunnelWaypoints, true, true, false));

        StartCoroutine(TunnelChoice());
    }

    /// <summary>
    /// Shows the three underwater wisps one second apart, each starting its trail. Only the third
    /// trail is awaited, so the call ends when that one finishes, two seconds after the first
    /// started plus the third trail's own length.
    /// </summary>
    private IEnumerator WispsLeadMenUnderwater()
    {
        for (int i = 0; i < 3; i++)
        {
            underwaterWisps[i].Show();

            if (i < 2)
            {
                StartCoroutine(underwaterWisps[i].UnderwaterTrail());

                yield return new WaitForSeconds(1f);
            }
            else
            {
                yield return StartCoroutine(underwaterWisps[i].UnderwaterTrail());
            }
        }
    }

    /// <summary>
    /// Hooks wisp control into the mask: SwapWisps runs on side switches and WispControl on each
    /// touch update. It copies both mask halves, then places leftWisp in the world and rightWisp on
    /// the right mask half. EnterCliffScene and TunnelChoice call it only while wispMovementActive
    /// is false.
    /// </summary>
    private void StartWispMovement()
    {
        wispMovementActive = true;

        burlyMask.SideSwitchEvents.Add(SwapWisps);

        burlyMask.additionalTouchEvent = WispControl;

        maskLeft = burlyMask.MaskLeft;
        maskRight = burlyMask.MaskRight;
        maskLeftTransform = maskLeft.Transform;
        maskRightTransform = maskRight.Transform;

        MoveWispToDefaultLayer(leftWisp);
        MoveWispToUILayer(rightWisp);
    }

    private void StopWispMovement()
    {
        if (wispMovementActive)
        {
            wispMovementActive = false;

            burlyMask.additionalTouchEvent = null;

            burlyMask.SideSwitchEvents.Remove(SwapWisps);
        }
    }

    /// <summary>
    /// Runs as the mask's additionalTouchEvent. When a touch ends, one of four outcomes applies. If
    /// the camera is moving toward a side whose mask centre already lines up with leftWisp
    /// (compared after ceiling), the men walk to leftWisp without a swap. Any other camera movement
    /// makes the men walk to the released mask and the wisps swap. A still camera that is not over
    /// leftWisp pans there and the men follow without a swap. Otherwise a visible rightWisp fades
    /// out.
    /// </summary>
    private void WispControl()
    {
        if (inputMan.InputPhase == TouchPhase.Ended)
        {
            if ((camera.IsMoving && camera.MoveDirection == Vector2.left && Mathf.Approximately(Mathf.Ceil(maskLeft.CenterPoint.x), Mathf.Ceil(leftWisp.X)))
                || (camera.IsMoving && camera.MoveDirection == Vector2.right && Mathf.Approximately(Mathf.Ceil(maskRight.CenterPoint.x), Mathf.Ceil(leftWisp.X))))
            {
                StartCoroutine(WispOnTouchEnded(false));
            }
            else if (camera.IsMoving)
            {
                StartCoroutine(WispOnTouchEnded());
            }
            else if (!camera.IsMoving && !Mathf.Approximately(camera.X, leftWisp.X))
            {
                StartCoroutine(burlyMask.PanCameraTo(leftWisp.X, false));
                StartCoroutine(WispOnTouchEnded(false));
            }
            else if (rightWisp.Alpha > 0f)
            {
                StartCoroutine(rightWisp.FadeOut());
            }
            
            return;
        }
        else if (burlyMask.CapturedTouch && burlyMask.DragDirection != BurlyMask.Direction.None)
        {
            // A fade already running is stopped so that it does not override the drag-driven
            // alpha.
            if (rightWisp.IsFading)
            {
                rightWisp.StopFading();
            }

            if (maskLeft.IsBeingDragged)
            {
                rightWisp.Alpha = Mathf.Lerp(0f, 0.5f, (maskLeft.X + 100f) / (maskLeft.MaxPosition.x + 100f));
            }
            else if (maskRight.IsBeingDragged)
            {
                rightWisp.Alpha = Mathf.Lerp(0f, 0.5f, (maskRight.X - 100f) / (maskRight.MaxPosition.x - 100f));
            }
        }
    }

    /// <summary>
    /// Walks the men toward the wisp they are being led to, optionally swaps the two wisps, turns
    /// the men, and then returns input. It ends without re-enabling input if wisp movement stopped
    /// in the meantime.
    /// </summary>
    private IEnumerator WispOnTouchEnded(bool swapWispState = true)
    {
        inputMan.DisableInput();

        stoppedAtDoor = false;

        // Before the tunnels, the men keep their "Left" formation shifted by the target's distance
        // from the left camera waypoint, so a target 300 to the right of it moves every slot 300
        // to the right. If the rightmost slot would pass the "Center" formation, the "Center"
        // formation is used instead.
        if (!(bool)roomState["arrivedAtTunnel"])
        {
            if (!swapWispState)
            {
                translateAmount = leftWisp.X - burlyMask.CameraWaypoints["Left"].x;
            }
            else if (camera.MoveDirection == Vector2.left)
            {
                translateAmount = maskLeft.CenterPoint.x - burlyMask.CameraWaypoints["Left"].x;
            }
            else
            {
                translateAmount = maskRight.CenterPoint.x - burlyMask.CameraWaypoints["Left"].x;
            }

            burlyWispClusterWaypoints[0].x = burlyMask.BurlyWaypoints["Left"][0].x + translateAmount;
            burlyWispClusterWaypoints[0].y = burlyMask.BurlyWaypoints["Left"][0].y;
            burlyWispClusterWaypoints[1].x = burlyMask.BurlyWaypoints["Left"][1].x + translateAmount;
            burlyWispClusterWaypoints[1].y = burlyMask.BurlyWaypoints["Left"][1].y;
            burlyWispClusterWaypoints[2].x = burlyMask.BurlyWaypoints["Left"][2].x + translateAmount;
            burlyWispClusterWaypoints[2].y = burlyMask.BurlyWaypoints["Left"][2].y;

            if (burlyWispClusterWaypoints[2].x > burlyMask.BurlyWaypoints["Center"][2].x)
            {
                burlyWispClusterWaypoints[0] = burlyMask.BurlyWaypoints["Center"][0];
                burlyWispClusterWaypoints[1] = burlyMask.BurlyWaypoints["Center"][1];
                burlyWispClusterWaypoints[2] = burlyMask.BurlyWaypoints["Center"][2];
            }

            burlyMen.Rest();
            StartCoroutine(burlyMen.WalkTo(burlyWispClusterWaypoints, burlyMask.randomizeBurlyMen, true, false));
        }
        else if ((bool)roomState["choseLeftTunnel"])
        {
            // On the cliff, the slots sit at -290, -150 and +150 from the target.
            if (!swapWispState)
            {
                burlyWispClusterWaypoints[0].x = leftWisp.X - 290f;
                burlyWispClusterWaypoints[1].x = leftWisp.X - 150f;
                burlyWispClusterWaypoints[2].x = leftWisp.X + 150f;
            }
            else if (camera.MoveDirection == Vector2.left)
            {
                burlyWispClusterWaypoints[0].x = maskLeft.CenterPoint.x - 290f;
                burlyWispClusterWaypoints[1].x = maskLeft.CenterPoint.x - 150f;
                burlyWispClusterWaypoints[2].x = maskLeft.CenterPoint.x + 150f;
            }
            else
            {
                burlyWispClusterWaypoints[0].x = maskRight.CenterPoint.x - 290f;
                burlyWispClusterWaypoints[1].x = maskRight.CenterPoint.x - 150f;
                burlyWispClusterWaypoints[2].x = maskRight.CenterPoint.x + 150f;
            }

            // If the first slot would lie left of -600, it moves 440 to the right and the others
            // follow at the minimum spacing. For example, a target of -400 gives -690, which
            // becomes -250.
            if (burlyWispClusterWaypoints[0].x < -600f)
            {
                burlyWispClusterWaypoints[0].x += 440f;
                burlyWispClusterWaypoints[1] = burlyWispClusterWaypoints[0] + new Vector2(burlyMen.MinDistanceBetweenActors, 0f);
                burlyWispClusterWaypoints[2] = burlyWispClusterWaypoints[1] + new Vector2(burlyMen.MinDistanceBetweenActors, 0f);

                stoppedAtDoor = true;
            }

            burlyWispClusterWaypoints[0].y = burlyMask.BurlyWaypoints["Left"][0].y;
            burlyWispClusterWaypoints[1].y = burlyMask.BurlyWaypoints["Left"][1].y;
            burlyWispClusterWaypoints[2].y = burlyMask.BurlyWaypoints["Left"][2].y;

            burlyMen.Rest();
            StartCoroutine(burlyMen.WalkTo(burlyWispClusterWaypoints, burlyMask.randomizeBurlyMen, true, false));
        }

        // The current wisp disappears and the other one appears. The loop waits until the new one
        // reports active.
        if (swapWispState)
        {
            StartCoroutine(leftWisp.Disappear(true));
            StartCoroutine(rightWisp.Appear(true));

            while (!rightWisp.IsActive)
            {
                yield return null;
            }
        }

        while (burlyMen.IsMoving)
        {
            yield return null;
        }

        if (wispMovementActive)
        {
            if (!(bool)roomState["arrivedAtTunnel"] || (bool)roomState["choseLeftTunnel"])
            {
                // At the door all three men turn left. Otherwise the left and centre men face
                // right and the right man faces left, with one pause after each turn actually
                // made.
                if (stoppedAtDoor)
                {
                    if (!burlyMen.LeftBurlyMan.FacingLeft)
                    {
                        burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left, true);

                        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
                    }

                    if (!burlyMen.CenterBurlyMan.FacingLeft)
                    {
                        burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left, true);

                        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
                    }

                    if (!burlyMen.RightBurlyMan.FacingLeft)
                    {
                        burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left, true);
                    }
                }
                else
                {
                    if (!burlyMen.LeftBurlyMan.FacingRight)
                    {
                        burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right, true);

                        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
                    }

                    if (!burlyMen.CenterBurlyMan.FacingRight)
                    {
                        burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right, true);

                        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
                    }

                    if (!burlyMen.RightBurlyMan.FacingLeft)
                    {
                        burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left, true);
                    }
                }
            }
        }

        // The camera and mask must both be still before the layer swap below.
        while (camera.IsMoving || burlyMask.IsMoving)
        {
            yield return null;
        }

        // Layers are swapped first and then the references, so leftWisp again names the
        // world-layer wisp the men follow and rightWisp names the one on the mask.
        if (swapWispState)
        {
            MoveWispToUILayer(leftWisp);
            MoveWispToDefaultLayer(rightWisp);

            swapWisp = leftWisp;
            leftWisp = rightWisp;
            rightWisp = swapWisp;
        }

        if (wispMovementActive)
        {
            inputMan.EnableInput();
        }

        yield break;
    }

    #endregion

    #endregion

    #region Narrative Functions

    #region Cliff

    /// <summary>
    /// Walks to the edge, then follows jumpPath over 1.5 s with the walk pose frozen by a zero
    /// animator speed. A splash plays only when a clip is given, and the animator speed returns to
    /// 1 at the end.
    /// </summary>
    private IEnumerator JumpOffCliff(Actor actor, Vector2 jumpWaypoint, Vector2[] jumpPath, AudioClip splashSound)
    {
        yield return StartCoroutine(actor.WalkTo(jumpWaypoint));

        actor.SetAnimatorBool("InWater", true);
        actor.SetAnimatorBool("Walk", true);
        actor.SetAnimatorSpeedMultiplier(0f);

        yield return StartCoroutine(actor.MoveOnPath(jumpPath, 1.5f));

        if (splashSound != null)
        {
            actor.PlayAudioClip(splashSound);
        }

        actor.SetAnimatorBool("Walk", false);
        actor.SetAnimatorSpeedMultiplier(1f);
    }

    #endregion

    #endregion

    #region Co-Routines

    #region Scene 1: Wisps Intro

    private IEnumerator Scene_WispsIntro()
    {
        inputMan.DisableInput();

        // The mask is invisible and the overlay fully opaque while the narration plays.
        burlyMask.SetColor(Color.white);
        burlyMask.Alpha = 0f;

        dxOverlay.Alpha = 1f;
        dxMan.SetColor(maskColor);

        // The sun starts half its height above the top edge and slides to its resting spot over 30
        // s while the lines play.
        narrativeSun.Y = camera.OrthographicSize + narrativeSun.Extents.y;

        if (!mxMan.IsPlayingClip(sfxOpenSeaAmbience))
        {
            StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, defaultFadeTime, true));
        }

        StartCoroutine(narrativeSun.MoveTo(new Vector2(455.5f, 192f), 30f, burlyCurves.EaseOut, false));

        // Returning players hear the alternative set of lines with a sigh. In both sets the music
        // cue starts after the first line.
        if (hasPreviouslyVisitedWisps)
        {
            yield return StartCoroutine(dxMan.Say("WPIR_0001"));

            mxMan.Play(mxDraugOutro);

            yield return StartCoroutine(dxMan.Say("WPIR_0002"));
            yield return StartCoroutine(dxMan.Say("WPIR_0003"));

            PlayAudioClip(sfxMournfulSigh);

            yield return StartCoroutine(dxMan.Say("WPIR_0004"));
            yield return StartCoroutine(dxMan.Say("WPIR_0005", true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("WSPI_0001"));

            mxMan.Play(mxDraugOutro);

            yield return StartCoroutine(dxMan.Say("WSPI_0002"));
            yield return StartCoroutine(dxMan.Say("WSPI_0003"));
            yield return StartCoroutine(dxMan.Say("WSPI_0004"));
            yield return StartCoroutine(dxMan.Say("WSPI_0005"));
            yield return StartCoroutine(dxMan.Say("WSPI_0006", true));
        }

        yield return StartCoroutine(narrativeSun.WaitForMoveToFinish());
        StartCoroutine(narrativeSun.FadeOut(1f));

        yield return new WaitForSeconds(0.5f);

        dxMan.SetColor(Color.white);
        burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left, true);
        burlyMask.Alpha = 1f;
        StartCoroutine(burlyMask.TransitionMaskColor(maskColor, 1f));

        yield return StartCoroutine(dxOverlay.FadeOut(1f));

        narrativeSun.Disable();

        // If the music is still playing it fades out over 4 s; if not, its channel is cleared.
        if (mxMan.IsPlayingClip(mxDraugOutro))
        {
            StartCoroutine(mxMan.FadeOut(mxDraugOutro, 4f, true, true));
        }
        else
        {
            mxMan.EmptyChannel(mxDraugOutro);
        }

        roomState["introComplete"] = true;

        StartCoroutine(WatchForMoveIntoCave());
    }

    #endregion

    #region Scene 2: Wisps Reveal

    /// <summary>
    /// While the camera shakes, the mask is offset by the camera's displacement from the close-up
    /// point, then reset to zero. For example, a camera at (560.5, 4) puts the mask at (-10, -4).
    /// </summary>
    private IEnumerator MatchMaskToCameraShake()
    {
        while (camera.IsShaking)
        {
            burlyMask.X = -(camera.X - cameraCaveCloseWaypoint.x);
            burlyMask.Y = -camera.Y;

            yield return null;
        }

        burlyMask.Position2D = Vector2.zero;
    }
    
    /// <summary>
    /// Plays the cave close-up and the switch to the interior. Input stays off until the wisp touch
    /// area is enabled at the end.
    /// </summary>
    private IEnumerator Scene_WispsReveal()
    {
        inputMan.DisableInput();

        // The pan and the full mask expansion run together, and only the expansion is awaited.
        StartCoroutine(camera.PanTo(cameraCaveCloseWaypoint));
        
        yield return StartCoroutine(burlyMask.CoExpandToMax());

        StartCoroutine(camera.Shake(10f, camera.MoveSpeed));
        StartCoroutine(MatchMaskToCameraShake());

        caveShutSound.PlayAudio();

        burlyMen.Rest();

        yield return new WaitForSeconds(1.0f);

        burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left, true);

        yield return new WaitForSeconds(0.8333f);
        
        // The outside ambience fade (0.3667 s) matches the wait that follows, and the shake stops
        // right after it.
        StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, 0.3667f, true, true));

        yield return new WaitForSeconds(0.3667f);

        camera.StopShaking();

        dxOverlay.SetColor(maskColor);
        
        burlyMen.Rest();
        seaWater.Disable();

        yield return new WaitForSeconds(3f);

        // Switches to the interior while the overlay still hides the view, using the same mask
        // setup that OnEnter applies when resuming past this point.
        burlyMask.InitializeWaypoints(interiorWaypoints);
        burlyMask.SetShape(BurlyMask.MaskType.Circle);
        burlyMask.SetColor(maskColor);
        burlyMask.waypointMoveMenBeforeTouchEnded = false;

        camera.Position2D = burlyMask.CameraWaypoints["Left"];
        burlyMen.SetPositions(burlyMask.BurlyWaypoints["Left"]);
        SetInteriorSilhouette();

        entranceGroup.SetActive(false);

        interiorGroup.SetActive(true);

        for (int i = 0; i < sparklesInterior.Length; i++)
        {
            sparklesInterior[i].Hide();
        }

        StartCoroutine(mxMan.FadeIn(sfxWispsCaveAmbience, 4f, true));

        // First-time players hear two lines. The wisp starts fading in at the dialogue's pause,
        // and the line is awaited in full only afterwards.
        if (!hasPreviouslyVisitedWisps)
        {
            yield return StartCoroutine(dxMan.Say("WSPR_0001"));
            StartCoroutine(dxMan.Say("WSPR_0002", true));

            yield return StartCoroutine(dxMan.WaitForPause());
        }

        leftWisp.PlayAppearToDotSound();

        yield return StartCoroutine(leftWisp.FadeTo(0.5f, 2f));
        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        caveShutSound.Disable();

        // OnTouch_Wisp can fire only from now on. Dragging stays off until RevealWisp turns it on.
        wispTouchArea.EnableCollider();

        burlyMask.canDrag = false;

        inputMan.EnableInput();
    }

    #endregion

    #region Scene 3: Tunnel Discovery

    /// <summary>
    /// A quick flash: the overlay rises to 0.75 and fades back out, 0.15 s each way.
    /// </summary>
    private IEnumerator TunnelDiscoveryOverlayFade()
    {
        yield return StartCoroutine(dxOverlay.FadeTo(0.75f, 0.15f));
        yield return StartCoroutine(dxOverlay.FadeOut(0.15f));
    }

    /// <summary>
    /// Shows the tunnels once the camera moves past the interior centre. Wisp dragging stops, the
    /// wisps swap roles visually, and the camera pans to the tunnel waypoint.
    /// </summary>
    private IEnumerator Scene_TunnelDiscovery()
    {
        inputMan.DisableInput();

        StopWispMovement();

        StartCoroutine(rightWisp.Appear(true));
        StartCoroutine(leftWisp.Disappear());

        StartCoroutine(burlyMask.PanCameraTo("Right", false));
        StartCoroutine(TunnelDiscoveryOverlayFade());

        while (rightWisp.IsAnimating)
        {
            yield return null;
        }

        // rightWisp is dragged with the mask until the right half starts shrinking.
        rightWisp.Drag(false);

        while (!maskRight.IsShrinking)
        {
            yield return null;
        }
        
        rightWisp.EndDrag();
        
        yield return StartCoroutine(camera.WaitForMoveToFinish());

        // The tunnel camera target is lowered by 150 for the narrative view and restored further
        // down. The two changes must stay paired because the field is used again later.
        cameraInteriorTunnelWaypoint.y -= 150f;

        StartCoroutine(rightWisp.FadeOutAll(defaultFadeTime));

        for (int i = 0; i < sparklesInterior.Length; i++)
        {
            StartCoroutine(sparklesInterior[i].FadeOut(defaultFadeTime));
        }

        StartCoroutine(wispTunnelNarrative.FadeIn(defaultFadeTime));
        StartCoroutine(tunnelsOutline.FadeIn(defaultFadeTime));

        yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));

        yield return StartCoroutine(camera.PanTo(cameraInteriorTunnelWaypoint));

        // The "Last" flags, set when an ending finishes, select a single line after the matching
        // tunnel. Otherwise three lines play.
        if ((bool)stateMan.VisitedPaths["wispsCliffLast"])
        {
            yield return StartCoroutine(dxMan.Say("TDLR_0001", true));
        }
        else if ((bool)stateMan.VisitedPaths["wispsBackDoorLast"])
        {
            yield return StartCoroutine(dxMan.Say("TDRR_0001", true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("TUND_0001"));
            yield return StartCoroutine(dxMan.Say("TUND_0002"));
            yield return StartCoroutine(dxMan.Say("TUND_0003", true));
        }

        cameraInteriorTunnelWaypoint.y += 150f;

        yield return StartCoroutine(camera.PanTo(cameraInteriorTunnelWaypoint));

        StartCoroutine(rightWisp.FadeInAll(defaultFadeTime));

        for (int i = 0; i < sparklesInterior.Length; i++)
        {
            StartCoroutine(sparklesInterior[i].FadeIn(defaultFadeTime));
        }

        StartCoroutine(wispTunnelNarrative.FadeOut(defaultFadeTime));
        StartCoroutine(tunnelsOutline.FadeOut(defaultFadeTime));

        yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));

        StartCoroutine(TunnelChoice());
    }

    #endregion

    #region Tunnel Choice 

    /// <summary>
    /// Lets the player drop the led wisp on one of the two tunnels, then walks the men into the
    /// chosen one and starts that tunnel's scene.
    /// </summary>
    private IEnumerator TunnelChoice()
    {
        // Set at the start, so leaving during the choice resumes through StartAtTunnelChoice.
        roomState["arrivedAtTunnel"] = true;

        burlyMask.controllingCamera = false;
        burlyMask.controllingBurlyMen = false;
        burlyMask.restOnTouchEnded = false;
        camera.ignoreBounds = true;  // Camera should not stop at the END of tunnels.

        // The mask limits are saved here and restored once a choice is made. Meanwhile each half
        // can reach exactly its tunnel's x relative to the camera: with the camera at 1101 and a
        // tunnel at 600, the left maximum becomes -501.
        float originalMaskLeftMaxX = burlyMask.MaskLeft.MaxPosition.x;
        float originalMaskRightMaxX = burlyMask.MaskRight.MaxPosition.x;

        burlyMask.MaskLeft.UpdateMaxPosition(leftTunnel.X - camera.X);
        burlyMask.MaskRight.UpdateMaxPosition(rightTunnel.X - camera.X);

        cameraInteriorTunnelWaypoint.x = rightTunnel.X;

        burlyMask.UpdateCameraWaypoint("Right", cameraInteriorTunnelWaypoint);
        burlyMask.UpdateCameraWaypoint(2, cameraInteriorTunnelWaypoint);

        if (!wispMovementActive)
        {
            StartWispMovement();

            rightWisp.InactiveState();
            leftWisp.ActiveState();
            leftWisp.Position2D = camera.Position2D;
        }

        inputMan.EnableInput();

        bool selectionMade = false;
        bool leftTunnelChosen = true;
        
        // On each touch end, rightWisp's position is converted to world space and tested against
        // the tunnels, left first. A release anywhere else waits for the next touch end.
        while (!selectionMade)
        {
            while (inputMan.InputPhase != TouchPhase.Ended)
            {
                yield return null;
            }

            Vector2 wispPosition = camera.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(rightWisp.Position));

            if (leftTunnel.ContainsPoint(wispPosition))
            {
                selectionMade = true;
            }
            else if (rightTunnel.ContainsPoint(wispPosition))
            {
                selectionMade = true;
                leftTunnelChosen = false;
            }
            else
            {
                yield return null;
            }
        }

        inputMan.DisableInput();

        StopWispMovement();

        StartCoroutine(leftWisp.Disappear(true));
        StartCoroutine(rightWisp.Appear(true));

        burlyMask.MaskLeft.UpdateMaxPosition(originalMaskLeftMaxX);
        burlyMask.MaskRight.UpdateMaxPosition(originalMaskRightMaxX);

        // Walk target for the tunnel mouth: y 10, with x set to the chosen tunnel below.
        Vector2 tunnelWaypoint = new Vector2(0f, 10f);
        IEnumerator ieNextScene;

        if (leftTunnelChosen)
        {
            tunnelWaypoint.x = leftTunnel.X;
            ieNextScene = EnterCliffScene();

            StartCoroutine(burlyMen.WalkTo(burlyLeftTunnelWaypoints, true, true, false));

            roomState["choseLeftTunnel"] = true;
        }
        else
        {
            tunnelWaypoint.x = rightTunnel.X;
            ieNextScene = EnterBackDoorInterior();

            StartCoroutine(burlyMen.WalkTo(burlyRightTunnelWaypoints, true, true, false));

            roomState["choseRightTunnel"] = true;
        }

        StartCoroutine(burlyMask.PanCameraTo(tunnelWaypoint.x, true));
        
        yield return StartCoroutine(dxOverlay.FadeTo(0.75f, 0.15f));
        yield return StartCoroutine(dxOverlay.FadeOut(0.15f));

        yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

        burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left, true);

        yield return new WaitForSeconds(0.25f);

        yield return StartCoroutine(burlyMask.WaitForMaskMove());

        // Each man in BurlyOrder walks into the tunnel 1.75 pauses after the previous one, passing
        // through rightWisp on the way.
        for (int i = 0; i < 3; i++)
        {
            StartCoroutine(WalkIntoTunnel(burlyMen.BrothersBeard[burlyMen.BurlyOrder[i]], tunnelWaypoint, rightWisp));

            if (i < 2)
            {
                yield return new WaitForSeconds(1.75f * burlyMen.PauseBetweenBurlyMen());
            }
        }

        yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

        StartCoroutine(rightWisp.Disappear());

        for (int i = 0; i < sparklesInterior.Length; i++)
        {
            StartCoroutine(sparklesInterior[i].FadeOut(0.1667f));
        }

        yield return StartCoroutine(dxOverlay.FadeIn(0.1667f));

        yield return StartCoroutine(rightWisp.WaitForAnimationToFinish());
        yield return new WaitForSeconds(1f);

        // Both sparkle loops are stopped by reference and their fields cleared.
        StopCoroutine(ieAnimateSparkles);
        StopCoroutine(ieMoveSparklesWithCamera);

        ieAnimateSparkles = null;
        ieMoveSparklesWithCamera = null;

        burlyMask.restOnTouchEnded = true;
        // The next scene sets its own bounds, which hold again from here.
        camera.ignoreBounds = false;

        // The next scene was created above but starts only now, after the fade to black.
        StartCoroutine(ieNextScene);
    }

    #endregion

    #region Scene 4: Left Tunnel

    private IEnumerator Scene_LeftTunnel()
    {
        StopWispMovement();
        inputMan.DisableInput();

        // Entries 0, 1 and 2 belong to SteadyBeard, BraveBeard and HastyBeard. Each gets the
        // "Right" formation slot matching that man's current place from the left, so if HastyBeard
        // is leftmost, entry 2 gets slot 0.
        Vector2[] arrangedCliffWaypoints = new Vector2[3];

        for (int i = 0; i < 3; i++)
        {
            if (burlyMen.GetLeftToRight(i) == burlyMen.SteadyBeard)
            {
                arrangedCliffWaypoints[0] = burlyMask.BurlyWaypoints["Right"][i];
            }
            else if (burlyMen.GetLeftToRight(i) == burlyMen.BraveBeard)
            {
                arrangedCliffWaypoints[1] = burlyMask.BurlyWaypoints["Right"][i];
            }
            else if (burlyMen.GetLeftToRight(i) == burlyMen.HastyBeard)
            {
                arrangedCliffWaypoints[2] = burlyMask.BurlyWaypoints["Right"][i];
            }
        }

        burlyMen.Rest();
        StartCoroutine(burlyMen.WalkTo(arrangedCliffWaypoints, burlyMen.ReverseCurrBurlyOrder(), !burlyMen.IsMoving, false));

        yield return StartCoroutine(burlyMask.PanCameraTo("Right", true));

        if (!burlyMen.FacingRight)
        {
            yield return StartCoroutine(burlyMen.FaceRight(true));
        }

        yield return new WaitForSeconds(1f);

        // Whichever wisp is active moves onto the mask for its float-down animation.
        if (leftWisp.IsActive)
        {
            MoveWispToUILayer(leftWisp);
            leftWisp.PlayFloatDownAnimation();
        }
        else
        {
            MoveWispToUILayer(rightWisp);
            rightWisp.PlayFloatDownAnimation();
        }

        // The camera drops 507 over 3 s.
        yield return StartCoroutine(camera.PanTo(new Vector2(camera.X, camera.Y - 507f), 3f));

        dxOverlay.Z = nightWater.Z - 2f;

        // cliffNarrative moves to the UI layer with its position converted through screen space,
        // so it keeps the same spot on screen while the overlay fades in. It is converted back
        // further down.
        Vector3 newCliffNarrativePosition = uiCamera.Camera.ScreenToWorldPoint(camera.MainCamera.WorldToScreenPoint(cliffNarrative.Position));
        float originalCliffNarrativeZ = cliffNarrative.Z;
        cliffNarrative.Layer = 5;
        cliffNarrative.Position = newCliffNarrativePosition;
        cliffNarrative.Z = 1f;

        if (leftWisp.IsActive)
        {
            MoveWispToDefaultLayer(leftWisp);
            StartCoroutine(leftWisp.FadeOutAll(defaultFadeTime));
        }   
        else
        {
            MoveWispToDefaultLayer(rightWisp);
            StartCoroutine(rightWisp.FadeOutAll(defaultFadeTime));
        }

        for (int i = 0; i < sparklesCliff.Length; i++)
        {
            StartCoroutine(sparklesCliff[i].FadeOut(defaultFadeTime));
        }

        StartCoroutine(cliffNarrative.FadeIn(defaultFadeTime));
        StartCoroutine(wispNarrative.FadeIn(defaultFadeTime));

        yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));

        StopCoroutine(ieAnimateSparkles);
        StopCoroutine(ieMoveSparklesWithCamera);

        ieAnimateSparkles = null;
        ieMoveSparklesWithCamera = null;
        
        leftWisp.ResetParent(true);
        leftWisp.Disable();

        rightWisp.ResetParent(true);
        rightWisp.Disable();

        nightWater.Disable();

        newCliffNarrativePosition = camera.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(cliffNarrative.Position));
        cliffNarrative.Layer = 0;
        cliffNarrative.Position = newCliffNarrativePosition;
        cliffNarrative.Z = originalCliffNarrativeZ;

        burlyMask.Hide();

        if ((bool)stateMan.VisitedPaths["wispsCliff"])
        {
            yield return StartCoroutine(dxMan.Say("LTRP_0001", true));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say("LFTN_0001"));
        }

        Vector2 jumpWaypoint = burlyMask.BurlyWaypoints["Right"][2];
        Vector2[] jumpPath = new Vector2[]
        {
            new Vector2(650f, 550f),
            new Vector2(1000f, -1100f)
        };

        // The men jump right to left from the same point. The first two splash with clips 0 and 1;
        // the third has none, and clip 2 plays later as the underwater view slides in.
        for (int i = 0; i < 3; i++)
        {
            Actor currMan = burlyMen.GetRightToLeft(i);

            if (i == 2)
            {
                StartCoroutine(JumpOffCliff(currMan, jumpWaypoint, jumpPath, null));
            }
            else
            {
                StartCoroutine(JumpOffCliff(currMan, jumpWaypoint, jumpPath, sfxSplash[i]));
            }

            yield return new WaitForSeconds(currMan.MoveTime);

            if (i < 2)
            {
                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            }
            else
            {
                yield return new WaitForSeconds(2f * burlyMen.PauseBetweenBurlyMen());
                yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
            }
        }

        yield return StartCoroutine(wispNarrative.FadeOut(0.5f));

        // The underwater view starts half the backing's height below the bottom edge and slides to
        // the origin in 0.5 s.
        underwaterBG.Y = -camera.OrthographicSize - (underwaterBacking.Height * 0.5f);
        underwaterBG.Show();

        PlayAudioClip(sfxSplash[2]);
        StartCoroutine(mxMan.FadeOut(sfxWispsCaveAmbience, 0.5f, true, true));

        yield return StartCoroutine(underwaterBG.MoveTo(Vector2.zero, 0.5f));

        StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, 1f, true));

        dxOverlay.Disable();
        cliffBG.SetActive(false);
        cliffNarrative.Disable();

        underwaterBacking.Z = dxOverlay.Z + 100f;

        // Only on a first visit do the extra line and the underwater wisp trails play before the
        // silhouettes are turned off.
        if (!(bool)stateMan.VisitedPaths["wispsCliff"])
        {
            yield return new WaitForSeconds(2.5f);

            StartCoroutine(dxMan.Say("LFTN_0002"));

            yield return StartCoroutine(WispsLeadMenUnderwater());
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        burlyMen.SetAnimatorBool("IsSilhouette", false);

        if (!(bool)stateMan.VisitedPaths["wispsCliff"])
        {
            yield return StartCoroutine(dxMan.Say("LFTN_0003", true));

            yield return StartCoroutine(mxMan.CrossFade(mxFollowingtheWisps, mxUnderwater, mxMan.DefaultVolume, true, 4f));
        }
        else
        {
            yield return StartCoroutine(mxMan.CrossFade(mxFollowingtheWisps, mxUnderwater, mxMan.DefaultVolume, true, 4f));
        }

        mxMan.EmptyChannel(mxFollowingtheWisps);

        SendAnalyticsEvent();

        stateMan.VisitedPaths["wispsCliff"] = true;

        // The "Last" flags are kept exclusive: this ending is marked true and the other false,
        // which Scene_TunnelDiscovery reads on the next visit.
        stateMan.VisitedPaths["wispsCliffLast"] = true;
        stateMan.VisitedPaths["wispsBackDoorLast"] = false;

        stateMan.VisitedScenes["WispsCave"] = true;

        // Sets a value in the next room's state before loading it.
        stateMan.SetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids", true);
        stateMan.LoadAndActivateRoom("Sjoorm Encounter");
    }

    #endregion

    #region Scene 5: Right Tunnel

    private IEnumerator Scene_RightTunnel()
    {
        inputMan.DisableInput();

        Vector2[] burlyEndOfBackDoorNarrativeWaypoints = new Vector2[]
        {
            new Vector2(-604f, -435f),
            new Vector2(-174f, -435f),
            new Vector2(   206f, -435f)
        };
        // Zoom target: the right camera waypoint's x at y -566.5, with a view size 2.154 times the
        // current one.
        Vector2 backDoorNarrativeWaypoint = new Vector2(burlyMask.CameraWaypoints["Right"].x, -566.5f);
        float backDoorNarrativeMultiplier = 2.154f;

        Vector2[] arrangedBackDoorWaypoints = new Vector2[3];

        // The same name-to-slot mapping as in Scene_LeftTunnel.
        for (int i = 0; i < 3; i++)
        {
            if (burlyMen.GetLeftToRight(i) == burlyMen.SteadyBeard)
            {
                arrangedBackDoorWaypoints[0] = burlyMask.BurlyWaypoints["Right"][i];
            }
            else if (burlyMen.GetLeftToRight(i) == burlyMen.BraveBeard)
            {
                arrangedBackDoorWaypoints[1] = burlyMask.BurlyWaypoints["Right"][i];
            }
            else if (burlyMen.GetLeftToRight(i) == burlyMen.HastyBeard)
            {
                arrangedBackDoorWaypoints[2] = burlyMask.BurlyWaypoints["Right"][i];
            }
        }

        burlyMen.Rest();
        StartCoroutine(burlyMen.WalkTo(arrangedBackDoorWaypoints, burlyMen.ReverseCurrBurlyOrder(), !burlyMen.IsMoving, false));

        yield return StartCoroutine(burlyMask.PanCameraTo("Right", true));

        yield return new WaitForSeconds(0.5f);

        if (!burlyMen.LeftBurlyMan.FacingRight)
        {
            burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right, true);

            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        }

        if (!burlyMen.CenterBurlyMan.FacingLeft)
        {
            burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left, true);
        }

        // The mask contracts to its minimum before the music fades and a four-second pause
        // follows.
        if (!burlyMask.AtMin)
        {
            yield return StartCoroutine(burlyMask.CoContractToMin());
        }

        StartCoroutine(mxMan.FadeOut(mxFollowingtheWisps, 3f, true, true));
        
        yield return new WaitForSeconds(4f);

        // First visit only: the camera zooms out while clouds, moon shading, stars, fog and sea
        // water fade out and the mountains drop to half alpha, all over the camera's MoveTime. The
        // mask follows the same move and zoom.
        if (!(bool)stateMan.VisitedPaths["wispsBackDoor"])
        {
            StartCoroutine(camera.PanAndZoomTo(backDoorNarrativeWaypoint, backDoorNarrativeMultiplier * camera.OrthographicSize, 1.333f));
            StartCoroutine(backDoorClouds.FadeOut(camera.MoveTime));
            StartCoroutine(moonShading.FadeOut(camera.MoveTime));
            StartCoroutine(stars.FadeOut(camera.MoveTime));
            StartCoroutine(fog.FadeOut(camera.MoveTime));
            StartCoroutine(mountains.FadeTo(0.5f, camera.MoveTime));
            StartCoroutine(seaWater.FadeOut(camera.MoveTime, false));

            yield return StartCoroutine(burlyMask.MatchCameraMoveAndZoom(backDoorNarrativeMultiplier * camera.OrthographicSize, backDoorNarrativeWaypoint, (camera.MoveTime)));

            yield return StartCoroutine(dxMan.Say("RGTN_0001"));
            yield return StartCoroutine(dxMan.Say("RGTN_0002", true));
        }

        // The men walk to their final spots before the overlay fades to black.
        yield return StartCoroutine(burlyMen.WalkTo(burlyEndOfBackDoorNarrativeWaypoints, true, true, false));

        yield return StartCoroutine(dxOverlay.FadeIn(defaultFadeTime));

        SendAnalyticsEvent(true);

        stateMan.VisitedPaths["wispsBackDoor"] = true;

        // The "Last" flags are kept exclusive, as on the cliff path.
        stateMan.VisitedPaths["wispsBackDoorLast"] = true;
        stateMan.VisitedPaths["wispsCliffLast"] = false;

        stateMan.VisitedScenes["WispsCave"] = true;

        stateMan.SetValue("SjoormEncounter", "aboveRowboat", true);
        stateMan.LoadAndActivateRoom("Sjoorm Encounter");
    }

    #endregion

    #endregion
}
