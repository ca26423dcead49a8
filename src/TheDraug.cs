using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TheDraug : Room
{
    #region Editor-Configurable Fields

    [SerializeField]
    private bool hasLanded;
    [SerializeField]
    private bool timeHasPassed;
    [SerializeField]
    private bool inRace;

    [SerializeField]
    private Draug draug;
    [SerializeField]
    private SeaWater seaWater;
    [SerializeField]
    private BurlyObject fog; // The fog in front of everything
    [SerializeField]
    private Collider2D[] raceZones; // How the race lanes are determined

    // Background Objects
    [SerializeField]
    private Prop startObjects; // Water, clouds & debris at the beginning of the race
    [SerializeField]
    private Prop cliffStart; // Start of the cliff face at the beginning of the race
    [SerializeField]
    private Prop cliffsLoop_01; // First looping cliff face image
    [SerializeField]
    private Prop cliffsLoop_02; // Second looping cliff face image
    [SerializeField]
    private BurlyObject[] cliffObjects; // Objects in the cliff face image
    [SerializeField]
    private BurlyObject mountain; // The Mountain object
    [SerializeField]
    private BurlyObject loopOneFill; // corresponds to the first cliff loop
    [SerializeField]
    private BurlyObject loopTwoFill; // corresponds to the second cliff loop
    [SerializeField]
    private Prop cliffsEnd; // Cliff face at the end of the race

    // Audio
    [SerializeField]
    private AudioClip sfxOpenSeaAmbience;
    [SerializeField]
    private AudioClip sfxBarrelsSplash;
    [SerializeField]
    private AudioClip sfxBarrelRoll;
    [SerializeField]
    private AudioClip sfxSnoring;
    [SerializeField]
    private AudioClip sfxWakeUp;
    [SerializeField]
    private AudioClip mxSwimming;
    [SerializeField]
    private AudioClip mxDraugReveal;
    [SerializeField]
    private AudioClip mxDraugConversation;
    [SerializeField]
    private AudioClip mxRaceIntroAndLoop;
    [SerializeField]
    private AudioClip mxRaceLoop;
    [SerializeField]
    private AudioClip mxRaceLose;
    [SerializeField]
    private AudioClip mxRaceWin;

    #endregion

    #region Private Fields

    private BoxCollider2D[] burlyColliders; // Collider that tells if we're touching a burly man
    private Collider2D draugCollider; // Collider that tells if we're touching Draug
    private TouchListener draugTouch; // Touch events for Draug
    private TouchListener hastyTouch;
    private TouchListener braveTouch;
    private TouchListener steadyTouch;

    private const float burlyXPadAmount = 20f; // amount to pad the burlyColliders when moving it in the time passage

    private Actor[] brothersBeard; // Actor array of burly men
    private Actor steadyBeard; // Center burly man
    private Actor braveBeard; // Right burly man
    private Actor hastyBeard; // Left burly man
    private bool[] burlyMenInLead = new bool[3]; // Holds if burlyMan is in lead {steady, brave, hasty}
    private bool allPaddling; // if all the burly men are walking
    private bool floatingWithCurrent; // If set true, player is nearly driven toward The Draug
    private bool hasPreviouslyVisitedDraug; // Used to determine parts of the intro skipped, changes speeches
    private bool haveStartedPaddling; // Used to track when the burly men can begin to paddle the barrel

    private float cameraCloseSizePercentage = 0.25f; // Percentage of the normal camera size that Burly Men's ortho size is set to

    private bool raceActive; // Determines if the race is going on
    private IEnumerator ieMoveMountains; // Holds MoveMountains coroutine
    private IEnumerator ieScrollBackground; // Holds ScrollBackground coroutine
    private IEnumerator ieStartMenPaddling; // Holds StartMenPaddling coroutine

    private bool facingLeft; // If burlyMen are facing left (changes when they should start paddling)
    private IEnumerator ieTurnLeft; // Holds TurnLeft coroutine
    private IEnumerator ieTurnRight; // Holds TurnRight coroutine

    private bool raceIntroMusicFinished; // Determines if the race intro music has played out
    private IEnumerator ieWatchRaceIntroMusic; // Holds WatchRaceIntroMusic corotuine

    private int currentZone; // Places the burly man is within on the track
    private int previousZone; // Track position the moved burlyman swam from
    private Vector2 normalBurlyColliderOffset; // The burlyMan Collider's normal offset
    private Vector3 normalBurlyColliderSize; // The burlyMan Collider's normal size

    private readonly float[] movementRange = new float[] { -10, 10 };
    private readonly Vector2 raceBurlyColliderOffset = new Vector2(5f, 50f); // The burlyMan Collider's race offset
    private readonly Vector3 raceBurlyColliderSize = new Vector3(370, 448, 1f); // The burlyMan Collider's race size

    private readonly Vector2[] burlyMenHighWaypoints = new Vector2[] // High waypoints above the screen to skyfall from
    {
        new Vector2(15.125f, 250),   // center
        new Vector2(-92.375f, 309),  // left
        new Vector2(92.625f, 335)    // right
    };

    private readonly Vector2[] burlyUnderwaterWaypoints = new Vector2[] // Underwater waypoints for them to swim to before floating up
    {
        new Vector2(15.125f, -275),   // center
        new Vector2(-92.375f, -275),  // left
        new Vector2(92.625f, -275)    // right
    };

    private readonly Vector2[] burlyFloatingWaypoints = new Vector2[] // Waypoints for the burly men before the time passage
    {
        new Vector2(15.125f, -259),   // center
        new Vector2(-92.375f, -259),  // left
        new Vector2(92.625f, -259)    // right
    };

    private readonly Vector2[] burlyTimePassageFloatingWaypoints = new Vector2[] // Burly men waypoints after time passage, floating
    {
        new Vector2(6.375f, -259),   // center
        new Vector2(-94.875f, -259),  // left
        new Vector2(95.125f, -259)    // right
    };

    private readonly Vector2[] burlyDraugWaypoints = new Vector2[] // Waypoints for  burlyMen in close vicinity to the Draug
    {
        new Vector2(6.375f, -259),    // center
        new Vector2(157.31f, -259),   // left
        new Vector2(95.125f, -259)    // right
    };

    private readonly Vector2[] burlyRaceStartWaypoints = new Vector2[] // burly race waypoints
    {
        new Vector2(15f, -259),       // steady
        new Vector2(154f, -259),      // brave
        new Vector2(423f, -259)       // hasty
    };

    private readonly Vector2[] burlyLoseWaypoints = new Vector2[] // Losing waypoints
    {
        new Vector2(97f, -259),      // steady
        new Vector2(175f, -259),     // brave
        new Vector2(233f, -259)      // hasty
    };

    private readonly Vector2[] burlyWinConversationWaypoints = new Vector2[] // Winning waypoints for speeches
    {
        new Vector2(267f, -259),     // steady
        new Vector2(346f, -259),     // brave
        new Vector2(500.5f, -259)     // hasty
    };

    private readonly Vector2[] burlyWinEndWaypoints = new Vector2[] // Winning end waypoint for men to move to
    {
        new Vector2(1243.25f, -259), // steady
        new Vector2(1303f, -259),    // brave
        new Vector2(1379.5f, -259)   // hasty
    };

    private readonly Vector2[] burlyMaelstromWaypoints = new Vector2[] // Waypoints for burly men (3) after Draug race
    {
        new Vector2(-272.5f, -269.5f),   // left
        new Vector2(-33.5f, -269.5f),    // center
        new Vector2(272.5f, -269.5f)     // right
    };

    private Vector2 draugConversationWaypoint; // Draug's waypoint before the first race
    private Vector2 draugOffscreenWaypoint; // Draug's waypoint for offscreen
    private Vector2 draugLoseWaypoint; // Draug's waypoint lose waypoint in the race
    private Vector2 draugLoseConversationWaypoint; // Draug's waypoint lose waypoint for conversation after the race
    private Vector2 draugWinWaypoint; // Draug's waypoint lose waypoint in the race

    private Vector2 steadyTiredFloatingWaypoint = new Vector2(-14.875f, -259); // Waypoint when steady gets tired after time passage
    private Vector2 steadyBeardRearWaypoint = new Vector2(-96f, -259); // farthest rear waypoint for Burly Man at race start
    private Vector2 braveBeardRearWaypoint = new Vector2(-61f, -259); // middle rear waypoint for Burly Man at race start
    private Vector2 hastyBeardRearWaypoint = new Vector2(-1f, -259); // closest rear waypoint for Burly Man at race start
    private Vector2 hastyBeardLeadWaypoint = new Vector2(423, -259); // the lead hasty beard waypoint at race start
    private Vector2 burlyManOffscreenWaypoint = new Vector2(-196f, -259); // burlyman's waypoint for offscreen

    private Vector2 cameraSkyfallWaypoint = new Vector2(0, -192); // The camera's waypoint during skyfall
    private Vector2 cameraDraugConversationWaypoint = new Vector2(155f, -192); // The camera's waypoint during the Draug reveal
    private Vector2 cameraRaceStartWaypoint = new Vector2(233f, -192); // The camera's waypoint at the race start
    private Vector2 cameraWinWaypoint = new Vector2(381f, -192); // The camera's waypoint after the race
    private Vector2 maskHighWaypoint = new Vector2(0f, 1536f); // The mask's waypoint during high time skip

    // The bounds of Burly Men's visibility
    private float camLeftBound;
    private float camRightBound;

    private float draugXOffset; // The difference in X position between draug->gameObject and draug->collider

    private float originalBGCloudsY; // The original y position of the background clouds
    private float originalFGCloudsY; // The original y position of the foreground clouds

    #endregion

    #region Monobehaviors

    protected override void Start()
    {
        base.Start();

        // Burly Men setup
        brothersBeard = burlyMen.BrothersBeard;
        steadyBeard = burlyMen.SteadyBeard;
        braveBeard = burlyMen.BraveBeard;
        hastyBeard = burlyMen.HastyBeard;

        // Draug setup
        draugCollider = draug.ObjectCollider;
        draugTouch = draug.GetComponent<TouchListener>();

        // Create burlyMan Collider array
        burlyColliders = new BoxCollider2D[]
        {
            steadyBeard.GetComponent<BoxCollider2D>(),
            braveBeard.GetComponent<BoxCollider2D>(),
            hastyBeard.GetComponent<BoxCollider2D>()
        };

        // Save child collider's original offset and size
        normalBurlyColliderOffset = burlyColliders[0].offset;
        normalBurlyColliderSize = burlyColliders[0].size;

        // Precompute coroutines if we'll load the room into a state where they're needed
        ieTurnRight = TurnRight();
        ieTurnLeft = TurnLeft();

        // Set all burly men's speeds based on settings
        burlyMen.MoveSpeed = camera.MoveSpeed * cameraCloseSizePercentage;
        burlyMen.ShowBarrels(true);
        burlyMen.SetFootsteps(footsteps);

        // Make Draug's speed be consistent with the burly men
        draug.MoveSpeed = burlyMen.MoveSpeed;

        // Set up calculated waypoints
        draugXOffset = draugCollider.bounds.center.x - draug.X;
        // Every Draug waypoint shares draug.Y from scene load, so he only ever moves horizontally.
        draugConversationWaypoint = new Vector2(183, draug.Y);
        draugOffscreenWaypoint = new Vector2(-296f, draugConversationWaypoint.y);
        draugLoseWaypoint = new Vector2(83f, draugConversationWaypoint.y);
        draugLoseConversationWaypoint = new Vector2(373f, draugConversationWaypoint.y);
        draugWinWaypoint = new Vector2(264f, draugConversationWaypoint.y);

        // Deactivate props that will be activated as gameplay requires
        cliffsEnd.Disable();

        // Normalize camera
        camera.OrthographicSize *= cameraCloseSizePercentage;
    }

    #endregion

    #region Getters & Setters

    protected override void OnEnter()
    {
        base.OnEnter();

        if (burlyEngine.TestBuild)
        {
            DebugOptions();
        }

        // Either race outcome counts as a previous visit, and that switches to the shorter repeat
        // dialogue sets.
        if ((bool)stateMan.VisitedPaths["lostDraugRace"] || (bool)stateMan.VisitedPaths["wonDraugRace"])
        {
            hasPreviouslyVisitedDraug = true;
        }

        // Ambience is skipped when coming from WhaleHatch.
        if (stateMan.PreviousRoom != "WhaleHatch")
        {
            mxMan.Play(sfxOpenSeaAmbience, true);
        }

        // Resuming in the race skips every intro state. Otherwise hasLanded and timeHasPassed
        // choose between skyfall, landed and drifting, in that order.
        if ((bool)roomState["inRace"])
        {
            StartAtRace();
        }
        else
        {
            burlyMask.PlaceCameraAtWaypoint("Barrels at Sea");

            // Break out of normal limits
            camera.SetBounds(roomLeftBound * cameraCloseSizePercentage, roomRightBound * cameraCloseSizePercentage);

            // Mask Setup
            burlyMask.controllingBurlyMen = false;
            burlyMask.returnToCurrentWaypoint = true;

            // Get our major states from a pretty variable container <3
            if (!(bool)roomState["hasLanded"])
            {
                fog.LocalYScale = 0.4f;
                StartCoroutine(Scene_Skyfall());
            }
            else if (!(bool)roomState["timeHasPassed"])
            {
                fog.LocalYScale = 0.4f;
                StartAtLanded();
            }
            else
            {
                StartAtDrifting();
            }
        }
    }

    protected override void OnExit()
    {
        base.OnExit();

        DisableTouchEvents();

        // Empties whichever clip is current, so race or dialogue music doesn't carry into the next
        // room.
        mxMan.EmptyChannel(CurrAudioClip);
    }

    private void OnTouch_Draug(TouchInfo touch)
    {
        switch (touch.Phase)
        {
            case TouchPhase.Began:
                // The zone is captured before the drag starts, so ZoneDefense can compare where
                // Draug came from with where he is dropped.
                previousZone = GetActorZone(draugCollider);

                // Stop Paddling
                draug.StopPaddling();

                // Swim where the other burly man was, zone the race if needed
                StartCoroutine(FloatToWaypoint(draug, draugOffscreenWaypoint, SwimBackOnscreen(draug, draugCollider, draugLoseWaypoint)));
                break;

            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                // CancelMove stops the float offscreen, so the collider's current position is what
                // ZoneDefense reads.
                draug.CancelMove();
                draug.Paddle();

                // Zone the race if needed
                ZoneDefense(draug, draugCollider);
                break;
        }
    }

    private void OnTouch_SteadyBeard(TouchInfo touch)
    {
        // Collider indices are fixed in Start as 0 = steady, 1 = brave, 2 = hasty. Every index
        // into burlyColliders relies on that order.
        OnTouch_BurlyMan(touch.Phase, steadyBeard, burlyColliders[0], steadyBeardRearWaypoint);
    }

    private void OnTouch_BraveBeard(TouchInfo touch)
    {
        OnTouch_BurlyMan(touch.Phase, braveBeard, burlyColliders[1], braveBeardRearWaypoint);
    }

    private void OnTouch_HastyBeard(TouchInfo touch)
    {
        OnTouch_BurlyMan(touch.Phase, hastyBeard, burlyColliders[2], hastyBeardRearWaypoint);
    }

    private void OnTouch_BurlyMan(TouchPhase phase, Actor actor, Collider2D collider, Vector2 rearWaypoint)
    {
        switch (phase)
        {
            case TouchPhase.Began:
                // previousZone is shared by every racer. Only one touch is expected at a time,
                // since touches take focus.
                previousZone = GetActorZone(collider);

                // Stop swimming
                StartCoroutine(Swim(actor, false));

                // Float offscreen, then swim back
                StartCoroutine(FloatToWaypoint(actor, burlyManOffscreenWaypoint, SwimBackOnscreen(actor, collider, rearWaypoint)));
                break;

            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                // Dropping cancels the float toward burlyManOffscreenWaypoint, so the zone is
                // taken from where the player let go.
                actor.CancelMove();

                // Start swimming
                StartCoroutine(Swim(actor, true));

                // Zone the race if needed
                ZoneDefense(actor, collider);
                break;
        }
    }

    // gets zone of player
    private int GetActorZone(Collider2D collider)
    {
        for (int i = 0; i < raceZones.Length; ++i)
        {
            if (raceZones[i].OverlapPoint(collider.bounds.center))
            {
                return i;
            }
        }
        return 0;
    }

    // Moves actor offscreen, then swims where other actor was if needed, ending with a player-controlled actor
    private IEnumerator SwimBackOnscreen(Actor actor, Collider2D collider, Vector2 rearWaypoint, bool releaseFocus = true)
    {
        // Release focus
        if (releaseFocus)
            inputMan.ReleaseFocus();

        // Swim in place
        StartCoroutine(Swim(actor, true));

        // Zone the race or swim where other actor was if needed
        ZoneDefense(actor, collider);

        yield return null;
    }

    #endregion

    #region Internal Helper Functions

    private void DebugOptions()
    {
        // The inspector flags only ever set state to true. Unticking one doesn't clear a state
        // saved earlier.
        if (hasLanded)
        {
            roomState["hasLanded"] = true;
        }

        if (timeHasPassed)
        {
            roomState["timeHasPassed"] = true;
        }

        if (inRace)
        {
            roomState["inRace"] = true;
        }
    }

    private void SendAnalyticsEvent(bool lostRace = false)
    {
        analyticsEventData = new Dictionary<string, object>
        {
            { "lostRaceThisCycle", lostRace },
            { "wonRaceThisCycle", !lostRace },
            { "previouslyLostDraugRace", stateMan.GetValue("VisitedPaths", "lostDraugRace") },
            { "previouslyWonDraugRace", stateMan.GetValue("VisitedPaths", "wonDraugRace") },
        };

        stateMan.AnalyticsEvent("finishedDraugRace", analyticsEventData);
    }

    // Makes the burly men touchable for the race
    private void EnableTouchEvents()
    {
        for (int i = 0; i < 3; i++)
        {
            burlyColliders[i].isTrigger = true;
            burlyColliders[i].offset = raceBurlyColliderOffset;
            burlyColliders[i].size = raceBurlyColliderSize;
            brothersBeard[i].Layer = 0;
        }

        draugTouch.OnTouch = new TouchListener.TouchEvent(OnTouch_Draug);
        draugTouch.focusWhenTouched = true;

        steadyTouch = steadyBeard.gameObject.AddComponent<TouchListener>();
        steadyTouch.OnTouch = new TouchListener.TouchEvent(OnTouch_SteadyBeard);
        steadyTouch.focusWhenTouched = true;

        braveTouch = braveBeard.gameObject.AddComponent<TouchListener>();
        braveTouch.OnTouch = new TouchListener.TouchEvent(OnTouch_BraveBeard);
        braveTouch.focusWhenTouched = true;

        hastyTouch = hastyBeard.gameObject.AddComponent<TouchListener>();
        hastyTouch.OnTouch = new TouchListener.TouchEvent(OnTouch_HastyBeard);
        hastyTouch.focusWhenTouched = true;
    }

    // Restores the burly men's colliders and removes the race touch events
    private void DisableTouchEvents()
    {
        for (int i = 0; i < 3; i++)
        {
            burlyColliders[i].isTrigger = false;
            burlyColliders[i].offset = normalBurlyColliderOffset;
            burlyColliders[i].size = normalBurlyColliderSize;
            brothersBeard[i].Layer = 9;
        }

        // Draug's listener is disabled here and never re-enabled in this class, so a second
        // race in the same load would need it turned back on.
        draugTouch.enabled = false;

        // The null checks allow calls before the race has ever started, as OnExit does.
        if (hastyTouch != null)
        {
            Destroy(hastyTouch);
        }

        if (braveTouch != null)
        {
            Destroy(braveTouch);
        }

        if (steadyTouch != null)
        {
            Destroy(steadyTouch);
        }
    }

    #endregion

    #region MX

    private void StartMusic()
    {
        mxMan.Play(mxSwimming, true);
    }


    #endregion

    #region DX

    protected override IEnumerator EnterNarrative()
    {
        // The water transition is started but not awaited. It runs in parallel with the base
        // narrative fade.
        StartCoroutine(seaWater.TransitionToDXState(defaultFadeTime));
        yield return StartCoroutine(base.EnterNarrative());
    }

    protected override IEnumerator ExitNarrative()
    {
        StartCoroutine(seaWater.TransitionToNormalState(defaultFadeTime));
        yield return StartCoroutine(base.ExitNarrative());
    }
    #endregion

    #region Scenes

    private IEnumerator ExitToCredits()
    {
        StartCoroutine(mxMan.FadeOut());
        yield return StartCoroutine(burlyMask.FadeInFullScreenColor());
        stateMan.LoadAndActivateRoom("Credits");
    }

    /// <summary>
    /// Brings the player to a simulated water landing </summary>
    private void StartAtLanded()
    {
        // SetPositions moves only the brothers, so Draug is left where the scene placed him.
        burlyMen.SetPositions(burlyFloatingWaypoints); // exclude Draug!
        steadyBeard.FaceDirection(Actor.Facing.Left);

        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true));
        StartCoroutine(SwimForABit());
    }

    private void StartAtDrifting()
    {
        mountain.Disable();

        burlyMen.SetPositions(burlyTimePassageFloatingWaypoints);
        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true));
        braveBeard.SetAnimatorBool("IsSleeping", true);

        StartCoroutine(BobWhileSleeping());
        braveBeard.PlayAudioClip(sfxSnoring, true);

        floatingWithCurrent = true;

        StartCoroutine(PlayerLook());
    }

    private IEnumerator BobWhileSleeping()
    {
        // we want bob the sleeping up and down once per some amount of seconds. We save the y position
        // and reset his y position when we're no longer sleeping
        float originalY = braveBeard.Y;
        while (braveBeard.GetAnimatorBool("IsSleeping"))
        {
            yield return null;
            yield return null;
            braveBeard.Y += 0.3f;

            yield return null;
            yield return null;
            braveBeard.Y += 0.3f;

            yield return null;
            yield return null;
            braveBeard.Y += 0.15f;

            yield return null;
            yield return null;
            braveBeard.Y -= 0.3f;

            yield return null;
            yield return null;
            braveBeard.Y -= 0.45f;

            yield return null;
            yield return null;
            braveBeard.Y -= 0.15f;

            yield return null;
            yield return null;
            braveBeard.Y -= 0.15f;

            yield return null;
            yield return null;
            braveBeard.Y += 0.3f;
        }

        braveBeard.Y = originalY; // reset position
    }

    private void StartAtRace()
    {
        // Resuming in the race places the camera, Draug and the brothers directly at their
        // race-start spots, with no intro.
        camera.ignoreBounds = true;
        camera.Position2D = cameraRaceStartWaypoint;
        burlyMask.SetToMax();
        burlyMask.canDrag = false;

        // Draug
        draug.Flip();
        draug.Position2D = draugConversationWaypoint;

        // Burly men
        burlyMen.SetAnimatorBool("InWater", true, true);
        burlyMen.UpdateAnimator();
        burlyMen.UpdateAnimator();
        steadyBeard.Position2D = burlyRaceStartWaypoints[0];
        braveBeard.Position2D = burlyRaceStartWaypoints[1];
        // Hasty starts at the lead waypoint, as he would after Scene_DraugReveal. The mxRaceLoop
        // clip is played directly because there is no intro clip to wait on.
        hastyBeard.Position2D = hastyBeardLeadWaypoint;

        mxMan.Play(mxRaceLoop, true);
        StartCoroutine(Scene_TheRace());
    }

    private IEnumerator Scene_Skyfall()
    {
        burlyMask.Position2D = maskHighWaypoint;
        burlyMask.Rotation = new Vector3(0, 0, -90);

        // Max out the left mask wings
        burlyMask.MaskLeft.SetToMax();

        // Set burly men high
        burlyMen.SetPositions(burlyMenHighWaypoints);
        steadyBeard.FaceDirection(Actor.Facing.Left);

        // Skyfall
        StartCoroutine(burlyMask.MoveTo(Vector2.zero, 1.125f));
        StartCoroutine(burlyMask.MaskLeft.ShrinkTo(Vector2.zero, 1.125f));

        yield return new WaitForSeconds(0.5f);

        // The staggered durations of 0.625, 0.75 and 0.875 s make the barrels hit the water one
        // after another from centre to right.
        StartCoroutine(steadyBeard.MoveTo(burlyUnderwaterWaypoints[0], 0.625f, burlyCurves.EaseIn));
        StartCoroutine(braveBeard.MoveTo(burlyUnderwaterWaypoints[1], 0.75f, burlyCurves.EaseIn));
        StartCoroutine(hastyBeard.MoveTo(burlyUnderwaterWaypoints[2], 0.875f, burlyCurves.EaseIn));

        yield return StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f, false));

        yield return new WaitForSeconds(0.2667f);

        // Play Barrels splash SFX
        steadyBeard.PlayAudioClip(sfxBarrelsSplash, false);

        // Line up the barrels, begin floating in water
        yield return StartCoroutine(steadyBeard.WaitForMoveToFinish());

        StartCoroutine(steadyBeard.MoveTo(burlyFloatingWaypoints[0], 0.25f));

        yield return new WaitForSeconds(0.125f);

        StartCoroutine(braveBeard.MoveTo(burlyFloatingWaypoints[1], 0.25f));

        yield return new WaitForSeconds(0.125f);

        yield return StartCoroutine(hastyBeard.MoveTo(burlyFloatingWaypoints[2], 0.25f));

        yield return new WaitForSeconds(0.3f);

        // Revert mask rotation
        burlyMask.Rotation = Vector3.zero;
        // Landing is saved before swimming starts, so re-entering resumes at StartAtLanded rather
        // than replaying the skyfall.
        roomState["hasLanded"] = true;

        StartCoroutine(SwimForABit());
    }

    private IEnumerator Scene_TimePassage()
    {
        inputMan.DisableInput();

        // Mask Setup
        StartCoroutine(burlyMask.PanCameraTo("Barrels at Sea", false));

        // Dialogue
        string[] timePassageDX;

        // Determine DX based on if the player has previously visited the room or not
        if (hasPreviouslyVisitedDraug)
            timePassageDX = new string[] { "TMPR_0001", "TMPR_0002", "TMPR_0003" };
        else
            timePassageDX = new string[] { "TIME_0001", "TIME_0002", "TIME_0003" };

        // Time Passage
        StartCoroutine(mxMan.FadeOut(mxSwimming, 3f));
        // Mountain movement stops before the narrative, and mountain is disabled once the mask
        // hides. Drifting re-entry disables it directly too.
        if (ieMoveMountains != null)
        {
            StopCoroutine(ieMoveMountains);
            ieMoveMountains = null;
        }

        StartCoroutine(burlyMen.FaceRight());

        yield return StartCoroutine(EnterNarrative());
        burlyMask.Hide();
        mountain.Disable();
        fog.LocalYScale = 1;

        StartCoroutine(dxMan.Say(timePassageDX[0]));
        yield return new WaitForSeconds(1);

        steadyBeard.SetAnimatorBool("Walk", false, true);
        StartCoroutine(steadyBeard.MoveTo(steadyTiredFloatingWaypoint, 1.8667f, burlyCurves.EaseInOut));

        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        braveBeard.SetAnimatorBool("Walk", false, true);

        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        hastyBeard.SetAnimatorBool("Walk", false, true);

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        // Hasty is slowed to a quarter speed for the drift. Once time has passed, he is given
        // steady's speed again.
        hastyBeard.MoveSpeed *= 0.25f;
        yield return StartCoroutine(hastyBeard.WalkTo(new Vector2(hastyBeard.X + 30.25f, hastyBeard.Y), burlyCurves.EaseInOut));

        StartCoroutine(hastyBeard.MoveTo(burlyTimePassageFloatingWaypoints[2], 8f, burlyCurves.EaseInOut));

        yield return new WaitForSeconds(1);

        // Start bobbing in the waves slowly
        braveBeard.SetAnimatorBool("IsSleeping", true);
        StartCoroutine(BobWhileSleeping());
        yield return new WaitForSeconds(1);

        StartCoroutine(dxMan.Say(timePassageDX[1]));

        yield return StartCoroutine(dxMan.WaitForPause());

        // Snoring loop
        braveBeard.PlayAudioClip(sfxSnoring, true);

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        // Move steady beard to overtake brave
        StartCoroutine(steadyBeard.MoveTo(burlyTimePassageFloatingWaypoints[0], 4f, burlyCurves.EaseInOut));

        StartCoroutine(dxMan.Say(timePassageDX[2], true));

        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        StartCoroutine(braveBeard.MoveTo(burlyTimePassageFloatingWaypoints[1], 3f, burlyCurves.EaseInOut));

        yield return StartCoroutine(dxMan.WaitForLineToFinish());

        // Wait for the burly men to settle
        while (burlyMen.IsMoving)
        {
            yield return null;
        }

        burlyMask.Show();

        yield return StartCoroutine(ExitNarrative());

        // Done with time passage
        floatingWithCurrent = true;
        hastyBeard.MoveSpeed = steadyBeard.MoveSpeed;
        // timeHasPassed is set only after the narrative exits, so quitting midway replays the
        // whole time passage.
        roomState["timeHasPassed"] = true;
        StartCoroutine(PlayerLook());
    }

    private IEnumerator Scene_DraugReveal()
    {
        inputMan.DisableInput();

        // Dialogue
        string[] draugRevealDX;
        if (hasPreviouslyVisitedDraug)
        {
            draugRevealDX = new string[7];
            {
                draugRevealDX[0] = "DRRP_0001";
                // The placeholder keeps indices 2 to 6 matching the first-visit array. Index 1 is
                // said only on a first visit.
                draugRevealDX[1] = "Unused"; // so the array is the same size as in the not-revisited scenario
                draugRevealDX[2] = "DRRP_0002";
                draugRevealDX[3] = "DRRP_0003";
                draugRevealDX[4] = "DRRP_0004";
                draugRevealDX[5] = "DRRP_0005";
                draugRevealDX[6] = "DRRP_0006";
            }
        }
        else
        {
            draugRevealDX = new string[13];
            {
                draugRevealDX[0] = "DRAG_0001";
                draugRevealDX[1] = "DRAG_0002";
                draugRevealDX[2] = "DRAG_0003";
                draugRevealDX[3] = "DRAG_0004";
                draugRevealDX[4] = "DRAG_0005";
                draugRevealDX[5] = "DRAG_0006";
                draugRevealDX[6] = "DRAG_0007";
                draugRevealDX[7] = "DRAG_0008";
                draugRevealDX[8] = "DRAG_0009";
                draugRevealDX[9] = "DRAG_0010";
                draugRevealDX[10] = "DRAG_0011";
                draugRevealDX[11] = "DRAG_0012";
                draugRevealDX[12] = "DRAG_0013";
            }
        }

        // Pan to Draug
        burlyMask.canDrag = false;
        burlyMask.controllingCamera = false;
        burlyMask.ExpandToMax();

        camera.ignoreBounds = true;
        StartCoroutine(camera.PanAndZoomTo(new Vector2(550.5f, 0f), camera.NormalZoomSize, 8.0f, burlyCurves.EaseInOut));

        // The narrative fade starts when the pan has defaultFadeTime left, so the two overlap
        // instead of running one after the other.
        while (camera.RemainingTime > defaultFadeTime) { yield return null; }

        yield return StartCoroutine(EnterNarrative());
        burlyMask.Hide();

        yield return StartCoroutine(dxMan.Say(draugRevealDX[0]));

        // Wake him up
        braveBeard.SetAnimatorBool("IsSleeping", false);
        braveBeard.PlayAudioClip(sfxWakeUp, false);
        steadyBeard.PlayAudioClip(sfxBarrelRoll, false);
        yield return new WaitForSeconds(.2f);

        if (!hasPreviouslyVisitedDraug)
            StartCoroutine(dxMan.Say(draugRevealDX[1]));

        yield return StartCoroutine(braveBeard.RotateBy(-90f, 0.5f));
        yield return StartCoroutine(braveBeard.RotateBy(-180f, 0.75f));
        yield return StartCoroutine(braveBeard.RotateBy(-120f, 0.5f));
        yield return StartCoroutine(braveBeard.RotateBy(60f, 0.5f));
        yield return StartCoroutine(braveBeard.RotateBy(-45f, 0.5f));
        yield return StartCoroutine(braveBeard.RotateBy(15f, 0.25f));

        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        yield return new WaitForSeconds(.2f);

        // Have braveBeard start to walk towards DraugWaypoint
        if (hasPreviouslyVisitedDraug)
        {
            // Grab difference between waypoint definitions and current positions to be used as deltas
            float draugDeltaX = draug.X - draugConversationWaypoint.x;

            // Shift all actors by the delta
            steadyBeard.X -= draugDeltaX;
            braveBeard.X -= draugDeltaX;
            hastyBeard.X -= draugDeltaX;
            draug.X = draugConversationWaypoint.x;
            camera.X -= draugDeltaX;
            cliffsLoop_01.X -= draugDeltaX;
            cliffsLoop_02.X -= draugDeltaX;


            StartCoroutine(braveBeard.WalkTo(burlyDraugWaypoints[1]));

            // Waits until brave has fully passed hasty before the others follow.
            while (braveBeard.LeftBound.x < hastyBeard.RightBound.x)
            {
                yield return null;
            }

            // Have HastyBeard move forward
            yield return new WaitForSeconds(1);

            StartCoroutine(hastyBeard.WalkTo(burlyTimePassageFloatingWaypoints[2]));

            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            StartCoroutine(steadyBeard.WalkTo(burlyTimePassageFloatingWaypoints[0]));

            // Zoom out the camera while simultaneously panning to Draug
            StartCoroutine(camera.PanAndZoomTo(cameraDraugConversationWaypoint, camera.OrthographicSize * cameraCloseSizePercentage, 9f, burlyCurves.EaseInOut));

            // Time the reveal to come out at a specific time in brave's breaststroke
            float draugRevealLength = draug.GetAnimationLength("Draug-Reveal");
            // Music starts when brave's remaining walk equals the reveal length plus 6.1333 s.
            // After the 2.1333 s wait, the reveal ends about 4 s before brave arrives.
            while (braveBeard.RemainingTime > (draugRevealLength + 6f + 0.1333f))
            {
                yield return null;
            }

            mxMan.Play(mxDraugReveal, false);
            yield return new WaitForSeconds(2.1333f);
            yield return StartCoroutine(draug.Reveal());

            // Draug turns his boat
            draug.SetAnimatorTrigger("TurnBoat");
            StartCoroutine(dxMan.Say(draugRevealDX[2]));

            yield return new WaitForSeconds(3.5f);
            mxMan.Play(mxDraugConversation, true);

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
        }
        else
        {
            // Have the actor walk toward the boat
            StartCoroutine(braveBeard.WalkTo(new Vector2(157.31f, braveBeard.Y)));

            // Time the reveal to come out at a specific time in brave's breaststroke
            float draugRevealLength = draug.GetAnimationLength("Draug-Reveal");
            // In the first-visit timing, music leads the reveal by 2.1333 s and the reveal starts
            // when it will end just as brave's walk does.
            while (braveBeard.RemainingTime > (draugRevealLength + 2f + 0.1333f))
            {
                yield return null;
            }
            mxMan.Play(mxDraugReveal, false);

            while (braveBeard.RemainingTime > draugRevealLength)
            {
                yield return null;
            }
            yield return StartCoroutine(draug.Reveal());

            yield return new WaitForSeconds(1.25f);
            draug.SetAnimatorBool("Paddle", true);
            StartCoroutine(draug.MoveTo(draugConversationWaypoint, 12f, burlyCurves.EaseInOut));
            StartCoroutine(dxMan.Say(draugRevealDX[2]));

            yield return StartCoroutine(dxMan.WaitForCompleteLine());
            mxMan.Play(mxDraugConversation, true);
            StartCoroutine(camera.PanAndZoomTo(cameraDraugConversationWaypoint, camera.OrthographicSize * cameraCloseSizePercentage, 9f, burlyCurves.EaseInOut));

            yield return new WaitForSeconds(camera.MoveTime * 0.5f);
            dxMan.Clear();

            // Paddling stops with 6 s of the 12 s glide left, and the turn starts at 1.4333 s
            // left, so the turn animation finishes as the boat stops.
            while (draug.RemainingTime > 6f)
            {
                yield return null;
            }

            draug.SetAnimatorBool("Paddle", false);

            while (draug.RemainingTime > 1.4333f)
            {
                yield return null;
            }

            // Draug turns his boat
            draug.SetAnimatorTrigger("TurnBoat");
            yield return StartCoroutine(camera.WaitForMoveToFinish());
        }

        // Say the rest of the lines
        yield return StartCoroutine(dxMan.Say(draugRevealDX[3]));
        yield return StartCoroutine(dxMan.Say(draugRevealDX[4]));

        // Segment for first-time players to learn rules
        if (!hasPreviouslyVisitedDraug)
        {
            StartCoroutine(dxMan.Say("DRAG_0006"));

            yield return StartCoroutine(dxMan.WaitForCompleteLine());

            yield return StartCoroutine(draug.CoSigh(true));

            yield return StartCoroutine(dxMan.WaitForLineToFinish());

            yield return StartCoroutine(draug.ReturnFromSigh());

            yield return StartCoroutine(dxMan.Say("DRAG_0007"));
            yield return StartCoroutine(dxMan.Say("DRAG_0008"));
            StartCoroutine(dxMan.Say("DRAG_0009"));

            yield return StartCoroutine(dxMan.WaitForCompleteLine());

            yield return StartCoroutine(draug.CoSigh(false));

            yield return StartCoroutine(dxMan.WaitForLineToFinish());

            yield return StartCoroutine(draug.ReturnFromSigh());

            yield return StartCoroutine(dxMan.Say("DRAG_0010"));
            yield return StartCoroutine(dxMan.Say("DRAG_0011"));
            yield return StartCoroutine(dxMan.Say("DRAG_0012"));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say(draugRevealDX[5]));
        }

        // Set up the boys for the race
        yield return StartCoroutine(dxMan.Say(draugRevealDX[draugRevealDX.Length - 1], true));
        burlyMask.Show();

        // Hasty beard swims to the lead
        StartCoroutine(Swim(hastyBeard));

        StartCoroutine(hastyBeard.MoveTo(hastyBeardLeadWaypoint, 3f, burlyCurves.EaseIn));

        StartCoroutine(mxMan.FadeOut(mxDraugConversation, 1.15f));

        yield return new WaitForSeconds(1.5f);

        mxMan.Play(mxRaceIntroAndLoop, false);

        ieWatchRaceIntroMusic = WatchRaceIntroMusic();
        StartCoroutine(ieWatchRaceIntroMusic);

        // The race-intro watcher is started before the remaining awaits, so timing the music
        // hand-off doesn't depend on how long the cutscene takes.
        yield return StartCoroutine(draug.Take());
        yield return new WaitForSeconds(.5f);

        StartCoroutine(draug.TurnRight());

        // The pan to race start is timed to hasty's remaining swim, so the camera arrives as he
        // reaches the lead.
        StartCoroutine(camera.PanTo(cameraRaceStartWaypoint, hastyBeard.RemainingTime));
        while (camera.RemainingTime > defaultFadeTime) { yield return null; }

        // We have reached the race
        yield return StartCoroutine(ExitNarrative());
        // Draug's reveal clip is cleared only after the narrative exits, once the race music is
        // already running.
        mxMan.EmptyChannel(mxDraugReveal);

        StartCoroutine(Scene_TheRace());
    }

    // The Race: Burly Men & Draug
    private IEnumerator Scene_TheRace()
    {
        // Setup
        EnableTouchEvents();
        raceActive = true;
        roomState["inRace"] = true;

        // Scroll from start to race
        ieScrollBackground = ScrollBackground();
        StartCoroutine(ieScrollBackground);

        // Active burly men and draug are moving
        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true));
        // UpdateAnimator is called twice here as well, matching StartAtRace.
        burlyMen.UpdateAnimator();
        burlyMen.UpdateAnimator();

        draug.Paddle();

        inputMan.EnableInput();

        // Race logic
        while (raceActive)
        {
            RandomlyMoveRacers();
            yield return null;
        }

        // Reached one frame after EndRace clears raceActive.
        DisableTouchEvents();
    }

    private IEnumerator Scene_Losers(Actor losingBurlyMan)
    {
        inputMan.DisableInput();

        // Crossfade Music
        if (ieWatchRaceIntroMusic != null && !raceIntroMusicFinished)
        {
            StopCoroutine(ieWatchRaceIntroMusic);
            ieWatchRaceIntroMusic = null;
            mxMan.EmptyChannel(mxRaceLoop);

            StartCoroutine(mxMan.CrossFade(mxRaceIntroAndLoop, mxRaceLose, mxMan.DefaultVolume, false, 0.5f));
        }
        else
        {
            StartCoroutine(mxMan.CrossFade(mxRaceLoop, mxRaceLose, mxMan.DefaultVolume, false, 0.5f));
        }

        StartCoroutine(EndRace());

        // Dialogue
        string[] draugLosersDX;
        // The first loss plays six lines. Repeat losses play four, with the sigh placed
        // differently.
        if ((bool)stateMan.VisitedPaths["lostDraugRace"])
        {
            draugLosersDX = new string[]
            {
                    "DLRP_0001",
                    "DLRP_0002",
                    "DLRP_0003",
                    "DLRP_0004",
            };
        }
        else
        {
            draugLosersDX = new string[]
            {
                    "DRLO_0001",
                    "DRLO_0002",
                    "DRLO_0003",
                    "DRLO_0004",
                    "DRLO_0005",
                    "DRLO_0006",
            };
        }

        // sink the men
        float normalBurlyMoveSpeed = burlyMen.MoveSpeed;
        // Slowing the brothers also lengthens ComputeMoveTime for the lose moves. The speed is
        // restored once the narrative opens.
        burlyMen.MoveSpeed *= .4f; // slow the burly men down

        for (int i = 0; i < 3; i++)
        {
            StartCoroutine(brothersBeard[i].MoveTo(burlyLoseWaypoints[i],
                brothersBeard[i].ComputeMoveTime(burlyLoseWaypoints[i]),
                burlyCurves.EaseInOut));
        }

        // Draug
        StartCoroutine(draug.MoveTo(draugWinWaypoint, cliffsEnd.MoveTime, burlyCurves.EaseInOut));

        // When we have 5 seconds remaining in the race, stop all actors
        while (draug.RemainingTime > 5f)
        {
            yield return null;
        }

        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false));

        while (draug.RemainingTime > 3f)
        {
            yield return null;
        }

        draug.StopPaddling();

        while (draug.IsMoving)
        {
            yield return null;
        }

        yield return new WaitForSeconds(.5f);

        // flip the boys
        draug.Flip();
        yield return StartCoroutine(draug.WaitForAnimationToFinish("TurnLeft"));
        StartCoroutine(burlyMen.FaceRight(false));

        yield return new WaitForSeconds(1.25f);

        // Enter Narrative
        yield return StartCoroutine(EnterNarrative());
        burlyMask.Hide();
        burlyMen.MoveSpeed = normalBurlyMoveSpeed;

        // Determine DX based on if the player has previously lost the race or not
        if ((bool)stateMan.VisitedPaths["lostDraugRace"])
        {
            // Initial DX lines before the segue to the skippable Draug sigh
            StartCoroutine(dxMan.Say(draugLosersDX[0]));

            yield return StartCoroutine(draug.CoSigh(true));

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            yield return StartCoroutine(draug.ReturnFromSigh());

        }
        else
        {
            yield return StartCoroutine(dxMan.Say(draugLosersDX[0]));
        }

        yield return StartCoroutine(dxMan.Say(draugLosersDX[1]));

        if ((bool)stateMan.VisitedPaths["lostDraugRace"])
        {
            draug.Flip();
            yield return StartCoroutine(dxMan.Say(draugLosersDX[2]));
        }
        else
        {
            yield return StartCoroutine(dxMan.Say(draugLosersDX[2]));
            yield return StartCoroutine(dxMan.Say(draugLosersDX[3]));
            StartCoroutine(dxMan.Say(draugLosersDX[4]));

            yield return StartCoroutine(draug.CoSigh(true));

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
        }

        yield return StartCoroutine(burlyMask.FadeInFullScreenColor());

        // The last line is said over the full-screen fade for both branches.
        yield return StartCoroutine(dxMan.Say(draugLosersDX[draugLosersDX.Length - 1], false, true));

        yield return new WaitForSeconds(1);

        mxMan.EmptyChannel(mxRaceLose);
        mxMan.EmptyChannel(mxRaceLoop);
        mxMan.EmptyChannel(mxRaceIntroAndLoop);

        SendAnalyticsEvent(true);
        // VisitedPaths is updated only after analytics, so the event reports the state from before
        // this run.
        stateMan.VisitedPaths["lostDraugRace"] = true;
        stateMan.VisitedScenes["TheDraug"] = true;

        // Festival builds end at the credits. Otherwise a loss leads to Wisps Cave and a win to
        // The Maelstrom.
        if (burlyEngine.FestivalSubmission)
        {
            yield return StartCoroutine(ExitToCredits());
        }
        else
        {
            stateMan.LoadAndActivateRoom("Wisps Cave");
        }
    }

    private IEnumerator Scene_Winners()
    {
        inputMan.DisableInput();
        draug.StopPaddling();

        // Crossfade Music
        if (ieWatchRaceIntroMusic != null && !raceIntroMusicFinished)
        {
            StopCoroutine(ieWatchRaceIntroMusic);
            ieWatchRaceIntroMusic = null;
            mxMan.EmptyChannel(mxRaceLoop);

            StartCoroutine(mxMan.CrossFade(mxRaceIntroAndLoop, mxRaceWin, mxMan.DefaultVolume, false, 0.5f));
        }
        else
        {
            StartCoroutine(mxMan.CrossFade(mxRaceLoop, mxRaceWin, mxMan.DefaultVolume, false, 0.5f));
        }

        StartCoroutine(EndRace());

        // sink the men
        float normalBurlyMoveSpeed = burlyMen.MoveSpeed;
        burlyMen.MoveSpeed *= .4f; // slow the burly men down

        for (int i = 0; i < 3; i++)
        {
            StartCoroutine(brothersBeard[i].MoveTo(burlyWinConversationWaypoints[i],
                brothersBeard[i].ComputeMoveTime(burlyWinConversationWaypoints[i]),
                burlyCurves.EaseInOut));
        }

        // Draug
        StartCoroutine(draug.MoveTo(draugLoseConversationWaypoint, cliffsEnd.MoveTime, burlyCurves.EaseInOut));
        // The brothers get 2 s at race speed, then stop paddling staggered while they glide to
        // their conversation spots.
        yield return new WaitForSeconds(2f);

        StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.1333f, false));

        // camera follow draug until he's entirely offscreen
        while (draug.LeftBound.x < camLeftBound)
        {
            yield return null;
        }
        // The pan is timed to Draug's remaining move, so he is offscreen as it finishes.
        StartCoroutine(burlyMask.PanCameraTo(cameraWinWaypoint, draug.RemainingTime)); // offset the pan left to make room for barrels
        while (camera.RemainingTime > defaultFadeTime)
        {
            yield return null;
        }

        if ((bool)stateMan.VisitedPaths["wonDraugRace"])
        {
            // No need to face the burly men right
            burlyMen.MoveSpeed = normalBurlyMoveSpeed;

            draug.Flip();
            yield return StartCoroutine(EnterNarrative());
            burlyMask.Hide();

            StartCoroutine(dxMan.Say("DWRP_0001", true));

            // Move them further down the screen
            StartCoroutine(hastyBeard.WalkTo(burlyWinEndWaypoints[2], burlyCurves.EaseInOut));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

            StartCoroutine(braveBeard.WalkTo(burlyWinEndWaypoints[1], burlyCurves.EaseInOut));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

            StartCoroutine(steadyBeard.WalkTo(burlyWinEndWaypoints[0], burlyCurves.EaseInOut));

            // Follow the steady beard and stop at the right spot
            StartCoroutine(camera.PanTo(new Vector2(burlyWinEndWaypoints[1].x - (burlyMaelstromWaypoints[1].x / 4f), camera.Y), steadyBeard.MoveTime, burlyCurves.EaseInOut));

            yield return new WaitForSeconds(2.5f);

            draug.DropPaddle();

            yield return StartCoroutine(camera.WaitForMoveToFinish());
            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            yield return new WaitForSeconds(1);
        }
        else
        {
            // Turn the burly men to face draug, the conditions here are specific to how this cycle plays
            burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
            burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right);
            burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
            burlyMen.MoveSpeed = normalBurlyMoveSpeed;

            // Draug drops his paddle
            draug.Flip();
            draug.DropPaddle();
            yield return StartCoroutine(draug.WaitForAnimationToFinish("Draug-PaddleDrop"));

            yield return StartCoroutine(EnterNarrative());
            burlyMask.Hide();

            yield return StartCoroutine(dxMan.Say("DRWI_0001"));

            // Do sulking animation
            draug.Sulk();

            yield return StartCoroutine(dxMan.Say("DRWI_0002"));
            yield return StartCoroutine(dxMan.Say("DRWI_0003"));
            StartCoroutine(dxMan.Say("DRWI_0004", true));

            yield return StartCoroutine(dxMan.WaitForPause());
            StartCoroutine(hastyBeard.WalkTo(burlyWinEndWaypoints[2], burlyCurves.EaseInOut));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

            yield return StartCoroutine(dxMan.WaitForLineToFinish());
            StartCoroutine(braveBeard.WalkTo(burlyWinEndWaypoints[1], burlyCurves.EaseInOut));
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

            StartCoroutine(steadyBeard.WalkTo(burlyWinEndWaypoints[0], burlyCurves.EaseInOut));

            // Follow the steady beard and stop at the right spot
            yield return StartCoroutine(camera.PanTo(new Vector2(burlyWinEndWaypoints[1].x - (burlyMaelstromWaypoints[1].x / 4f), camera.Y), steadyBeard.MoveTime, burlyCurves.EaseInOut));

            yield return new WaitForSeconds(1f);
        }

        // PartialReset is set before the room change, so it can act on the brothers when The
        // Maelstrom loads.
        burlyMen.PartialReset = true;

        mxMan.EmptyChannel(mxRaceWin);
        mxMan.EmptyChannel(mxRaceLoop);
        mxMan.EmptyChannel(mxRaceIntroAndLoop);

        SendAnalyticsEvent();
        stateMan.VisitedPaths["wonDraugRace"] = true;
        stateMan.VisitedScenes["TheDraug"] = true;

        if (burlyEngine.FestivalSubmission)
        {
            yield return StartCoroutine(ExitToCredits());
        }
        else
        {
            stateMan.LoadAndActivateRoom("The Maelstrom");
        }
    }

    #endregion

    #region Debug Methods

    /// <summary>
    /// Resolves the race after a racer is dropped. All three brothers ahead of Draug's collider
    /// means a win, all three behind means a loss. Otherwise the dropped actor floats to the centre
    /// of its zone and the racers it passed are pushed up one zone each.
    /// </summary>
    private void ZoneDefense(Actor actor, Collider2D collider)
    {
        if (BurlyMenInLead())
        {
            StartCoroutine(Scene_Winners());
        }
        else if (DraugInLead())
        {
            StartCoroutine(Scene_Losers(actor));
        }
        else
        {
            // Zones are read from raceZones order, so index 0 must be the rearmost lane and higher
            // indices further ahead. GetActorZone returns 0 when no zone contains the collider
            // centre, so an actor outside every zone counts as rearmost.
            currentZone = GetActorZone(collider);

            // Move the opposite side up an area if needed
            if (actor == draug)
            {
                // If Draug is the only actor who moves, bump him up one
                if (currentZone == 0) { currentZone = 1; }

                // Float back to the race
                StartCoroutine(FloatToWaypoint(actor, raceZones[currentZone].bounds.center.x - draugXOffset + Random.Range(movementRange[0], movementRange[1])));
            }
            else
            {
                // Keep the last zone if Draug is right behind it
                if (previousZone == 3 && GetActorZone(draugCollider) == 2)
                {
                    currentZone = previousZone;
                }
                // Otherwise, push up whoever holds this zone
                else if (currentZone == previousZone && previousZone < 3)
                {
                    for (int i = 0; i < burlyColliders.Length; i++)
                    {
                        if (burlyColliders[i] != collider)
                        {
                            if (GetActorZone(burlyColliders[i]) == currentZone)
                            {
                                // Only previousZone changes here, not currentZone. That widens the
                                // range of the push-up loop by one lane.
                                previousZone++;
                                break;
                            }
                        }
                    }
                }

                // Float back to the race
                StartCoroutine(FloatToWaypoint(actor, raceZones[currentZone].bounds.center.x + Random.Range(movementRange[0], movementRange[1])));
            }

            // Move other actors up+ if needed
            for (int i = currentZone; i < previousZone; ++i)
            {
                if ((actor != steadyBeard) && (GetActorZone(burlyColliders[0]) == i))
                {
                    StartCoroutine(FloatToWaypoint(steadyBeard, raceZones[i + 1].bounds.center.x + Random.Range(movementRange[0], movementRange[1])));
                }
                else if ((actor != braveBeard) && (GetActorZone(burlyColliders[1]) == i))
                {
                    StartCoroutine(FloatToWaypoint(braveBeard, raceZones[i + 1].bounds.center.x + Random.Range(movementRange[0], movementRange[1])));
                }
                else if ((actor != hastyBeard) && (GetActorZone(burlyColliders[2]) == i))
                {
                    StartCoroutine(FloatToWaypoint(hastyBeard, raceZones[i + 1].bounds.center.x + Random.Range(movementRange[0], movementRange[1])));
                }
                else if ((actor != draug) && (GetActorZone(draugCollider) == i))
                {
                    StartCoroutine(FloatToWaypoint(draug, raceZones[i + 1].bounds.center.x - draugXOffset + Random.Range(movementRange[0], movementRange[1])));
                }
            }
        }
    }

    private bool BurlyMenInLead()
    {
        for (int i = 0; i < 3; i++)
        {
            // A brother is "in lead" only when his collider's right edge is past Draug's right
            // edge. Equal edges count as behind.
            if (burlyColliders[i].bounds.max.x > draugCollider.bounds.max.x)
            {
                burlyMenInLead[i] = true;
            }
            else
            {
                burlyMenInLead[i] = false;
            }
        }

        if (burlyMenInLead[0] && burlyMenInLead[1] && burlyMenInLead[2])
        {
            return true;
        }

        return false;
    }

    private bool DraugInLead()
    {
        // This reads the flags BurlyMenInLead just filled, so it must be called after it.
        // ZoneDefense keeps that order through its if / else-if.
        if (!burlyMenInLead[0] && !burlyMenInLead[1] && !burlyMenInLead[2])
        {
            return true;
        }

        return false;
    }

    private void RandomlyMoveRacers()
    {
        // Random.Range with ints excludes the upper bound, so this is a 1-in-60 chance each frame.
        // That is roughly one nudge per second at 60 fps.
        if (Random.Range(1, 61) == 1)
        {
            Actor randomActor = GetRandomActor();
            if (randomActor != null)
            {
                float newXPos;

                if (randomActor == steadyBeard)
                {
                    // Nudges only jitter a racer within ±10 of its current zone centre. They never
                    // change the order, so only player drags can decide the race.
                    newXPos = raceZones[GetActorZone(burlyColliders[0])].bounds.center.x + Random.Range(movementRange[0], movementRange[1]);
                }
                else if (randomActor == braveBeard)
                {
                    newXPos = raceZones[GetActorZone(burlyColliders[1])].bounds.center.x + Random.Range(movementRange[0], movementRange[1]);
                }
                else if (randomActor == hastyBeard)
                {
                    newXPos = raceZones[GetActorZone(burlyColliders[2])].bounds.center.x + Random.Range(movementRange[0], movementRange[1]);
                }
                else
                {
                    newXPos = raceZones[GetActorZone(draugCollider)].bounds.center.x - draugXOffset + Random.Range(movementRange[0], movementRange[1]);
                }

                StartCoroutine(randomActor.MoveTo(new Vector2(newXPos, randomActor.Y), 2f, burlyCurves.EaseIn));
            }
        }
    }

    private Actor GetRandomActor()
    {
        List<Actor> actorsToMove = new List<Actor>();

        for (int i = 0; i < 3; i++)
        {
            // Actors already moving, whether dragged, floating or nudged, are skipped so a random
            // nudge never overrides a move in progress. Returns null when all four are busy.
            if (!brothersBeard[i].IsMoving)
            {
                actorsToMove.Add(brothersBeard[i]);
            }
        }

        if (!draug.IsMoving)
            actorsToMove.Add(draug);

        if (actorsToMove.Count > 0)
            return actorsToMove[Random.Range(0, actorsToMove.Count)];
        else
            return null;
    }

    #endregion

    #region Coroutines

    ////////////////////////////////////////////////
    // Intro Related

    // Lets the player look around and paddle until it's time for the time passage
    private IEnumerator SwimForABit()
    {
        StartMusic();

        ieMoveMountains = MoveMountains();
        StartCoroutine(ieMoveMountains);
        StartCoroutine(PlayerLook());

        // Wait for the burly men to start paddling
        while (!haveStartedPaddling)
        {
            yield return null;
        }

        // Paddle right for a while
        float elapsedTime = 0f;
        // The 12 s only count while the brothers face right, so time spent looking left doesn't
        // move the time passage closer.
        while (elapsedTime < 12f)
        {
            if (burlyMen.FacingRight)
            {
                elapsedTime += DeltaTime;
            }
            yield return null;
        }

        // The time passage starts only when the brothers face right.
        while (!burlyMen.FacingRight)
        {
            yield return null;
        }

        StartCoroutine(Scene_TimePassage());
    }

    // Moves the mountain while the burly men paddle right
    private IEnumerator MoveMountains()
    {
        while (true)
        {
            if (!facingLeft && haveStartedPaddling)
            {
                // Moves the mountain left at 60 units per second for parallax, and only once
                // paddling has started and while facing right.
                mountain.X -= 60f * Time.deltaTime;

                // The cursor spins only while the right mask wing is being dragged near its
                // maximum.
                if (inputMan.InputActive && inputMan.IsBeingTouched && !camera.IsMoving && burlyMask.MaskRight.NearMax && burlyMask.TouchedMask == burlyMask.MaskRight)
                {
                    BurlyCursor.Rotate(camera.MoveSpeed * Time.deltaTime);
                }
            }
            yield return null;
        }
    }

    private IEnumerator StartMenPaddling()
    {
        // Set first so PlayerLook doesn't start a second paddling coroutine on the next frame.
        haveStartedPaddling = true;

        hastyBeard.SetAnimatorBool("Walk", true);
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        steadyBeard.FaceDirection(Actor.Facing.Right);
        steadyBeard.SetAnimatorBool("Walk", true);
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        braveBeard.SetAnimatorBool("Walk", true);
        // allPaddling marks a full stagger. After it is set, TurnLeft no longer stops this
        // coroutine.
        allPaddling = true;
    }

    // Turns the burly men and triggers scenes as the player looks around
    private IEnumerator PlayerLook()
    {
        inputMan.EnableInput();

        // Keeps polling while the pause menu is open, even with input disabled, so pausing doesn't
        // end the look loop.
        while (inputMan.InputActive || PauseMenu.Active)
        {
            if (camera.IsMoving)
            {
                // A left turn needs a left pan that has passed the skyfall X. The right turn fires
                // on any right pan while the brothers face left.
                if (!facingLeft && camera.MoveDirection == Vector2.left && camera.X < cameraSkyfallWaypoint.x)
                {
                    if (ieTurnLeft == null)
                    {
                        ieTurnLeft = TurnLeft();
                    }
                    // The stored handle is restarted every frame of a matching pan. A finished
                    // enumerator does nothing when restarted, so only the first start takes
                    // effect.
                    StartCoroutine(ieTurnLeft);
                }
                else if (facingLeft && camera.MoveDirection == Vector2.right)
                {
                    if (ieTurnRight == null)
                    {
                        ieTurnRight = TurnRight();
                    }
                    StartCoroutine(ieTurnRight);
                }
                else if (!floatingWithCurrent && !haveStartedPaddling && !facingLeft && camera.X > cameraSkyfallWaypoint.x)
                {
                    ieStartMenPaddling = StartMenPaddling();
                    StartCoroutine(ieStartMenPaddling);
                }
            }
            else if (floatingWithCurrent && camera.AtRightBound)
            {
                StartCoroutine(Scene_DraugReveal());
            }

            yield return null;
        }
    }

    private IEnumerator TurnLeft()
    {
        // Stopping a half-finished paddling start lets PlayerLook begin a fresh one after turning
        // back.
        if (!allPaddling && ieStartMenPaddling != null)
        {
            StopCoroutine(ieStartMenPaddling);
            ieStartMenPaddling = null;
        }

        if (ieTurnRight != null)
        {
            StopCoroutine(ieTurnRight);
            ieTurnRight = null;
        }

        facingLeft = true;

        // After the time passage brave is asleep, so he is left out of the turn.
        if (!(bool)roomState["timeHasPassed"])
        {
            braveBeard.FaceDirection(Actor.Facing.Left);
            braveBeard.SetAnimatorBool("Walk", false, true);
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
        }

        steadyBeard.FaceDirection(Actor.Facing.Left);
        steadyBeard.SetAnimatorBool("Walk", false, true);
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        hastyBeard.FaceDirection(Actor.Facing.Left);
        hastyBeard.SetAnimatorBool("Walk", false, true);
    }

    private IEnumerator TurnRight()
    {
        if (ieTurnLeft != null)
        {
            StopCoroutine(ieTurnLeft);
            ieTurnLeft = null;
        }

        facingLeft = false;

        hastyBeard.FaceDirection(Actor.Facing.Right);
        // Turning right resumes paddling only before the time passage. After it the brothers drift
        // with the current and stay still.
        if (haveStartedPaddling && !(bool)roomState["timeHasPassed"])
        {
            hastyBeard.SetAnimatorBool("Walk", true, true);
        }
        yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

        steadyBeard.FaceDirection(Actor.Facing.Right);
        if (haveStartedPaddling && !(bool)roomState["timeHasPassed"])
        {
            steadyBeard.SetAnimatorBool("Walk", true, true);
        }

        if (!(bool)roomState["timeHasPassed"])
        {
            yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

            braveBeard.FaceDirection(Actor.Facing.Right);
            if (haveStartedPaddling)
            {
                braveBeard.SetAnimatorBool("Walk", true, true);
            }
        }
    }

    ////////////////////////////////////////////////
    // Race Related

    // Loops the two cliff images past the camera while the race is going on
    private IEnumerator ScrollBackground()
    {
        bool firstLoop = true;
        cliffsLoop_02.Enable();

        float distanceBetweenLoops = cliffsLoop_02.X - cliffsLoop_01.X;
        Vector2 loopTwoDestPosition = new Vector2(camera.X, cliffsLoop_02.Y);
        Vector2 loopOneDestPosition = new Vector2(loopTwoDestPosition.x - distanceBetweenLoops, cliffsLoop_01.Y);

        while (raceActive)
        {
            // Both loops move at twice the camera speed, so the cliffs scroll past faster than the
            // camera would pan. Loop two's move is the one awaited. Loop one has the same distance
            // and speed, so both finish together.
            StartCoroutine(cliffsLoop_01.MoveTo(loopOneDestPosition, Vector2.Distance(cliffsLoop_01.Position2D, loopOneDestPosition) / (2f * camera.MoveSpeed)));
            yield return StartCoroutine(cliffsLoop_02.MoveTo(loopTwoDestPosition, Vector2.Distance(cliffsLoop_02.Position2D, loopTwoDestPosition) / (2f * camera.MoveSpeed)));

            // The start objects are offscreen after the first loop
            if (firstLoop)
            {
                firstLoop = false;
                startObjects.Disable();
            }

            // Move the first loop behind the second and swap them
            cliffsLoop_01.X = cliffsLoop_02.X + distanceBetweenLoops;
            Prop cliffsLoopSwap = cliffsLoop_02;
            cliffsLoop_02 = cliffsLoop_01;
            cliffsLoop_01 = cliffsLoopSwap;

            // The destination is re-read from camera.X each pass so the loop keeps up if the
            // camera has moved.
            loopTwoDestPosition.x = camera.X;
            loopOneDestPosition.x = loopTwoDestPosition.x - distanceBetweenLoops;
        }
    }

    /// <summary>
    /// Only flips the Walk animator flag. It is a coroutine so it can be started alongside other
    /// moves, and it finishes in one frame.
    /// </summary>
    private IEnumerator Swim(Actor actor, bool startOrStop = true)
    {
        actor.SetAnimatorBool("Walk", startOrStop);
        yield return null;
    }

    private IEnumerator FloatToWaypoint(Actor actor, float newX)
    {
        // Overloads that take only an X keep the actor's current Y. Every race move is horizontal.
        yield return StartCoroutine(FloatToWaypoint(actor, new Vector2(newX, actor.Y), null));
    }

    private IEnumerator FloatToWaypoint(Actor actor, float newX, IEnumerator OnComplete)
    {
        yield return StartCoroutine(FloatToWaypoint(actor, new Vector2(newX, actor.Y), OnComplete));
    }

    private IEnumerator FloatToWaypoint(Actor actor, Vector2 waypoint, IEnumerator OnComplete)
    {
        // Duration is distance divided by speed, so moves are constant-speed regardless of length.
        // Brothers use 75% speed. For example, 150 units at speed 100 takes 2 s as Draug and 2 s /
        // 0.75 ≈ 2.67 s as a brother.
        if (actor == draug)
        {
            yield return StartCoroutine(actor.MoveTo(waypoint, Vector2.Distance(actor.Position2D, waypoint) / actor.MoveSpeed, OnComplete, burlyCurves.EaseIn));
        }
        else
        {
            // The burly men float a bit slower
            yield return StartCoroutine(actor.MoveTo(waypoint, Vector2.Distance(actor.Position2D, waypoint) / (actor.MoveSpeed * 0.75f), OnComplete, burlyCurves.EaseIn));
        }
    }

    ////////////////////////////////////////////////
    // Lose Scene Related
    private IEnumerator EndRace()
    {
        // Clearing raceActive first ends Scene_TheRace's loop and RandomlyMoveRacers before the
        // end-of-race moves start. Scene_TheRace then calls DisableTouchEvents on its next frame.
        raceActive = false;

        // Stop background scrolling
        if (ieScrollBackground != null)
        {
            StopCoroutine(ieScrollBackground);
            ieScrollBackground = null;
        }

        // Create outside ground loop until drifting
        BurlyObject farRightCliff = FurthestRightCliff();
        cliffsEnd.Enable();
        cliffsEnd.X = farRightCliff.RightBound.x;

        BurlyObject cliffFill = loopOneFill;
        if (loopTwoFill.X < loopOneFill.X)
        {
            cliffFill = loopTwoFill;
        }
        // Sets the fill's scale to the world-space span from its left edge to the far cliff's
        // right edge, divided by 100. For example, a span of 350 units gives a scale of 3.5. The
        // divisor assumes a 100-wide source sprite, as the inline note says.
        cliffFill.LocalXScale = (farRightCliff.RightBound.x - cliffFill.LeftBound.x) / 100f; // divide by the pixels per PPM

        // Calculate the distance required to move each image and ease it, then send this animation
        float distanceToEase = cliffsEnd.X + 550.0f - (camLeftBound + ((camRightBound - camLeftBound) / 3.0f));
        // Duration comes from the camera speed, so the ease-out starts near that speed before the
        // EaseOut curve slows it.
        float easeOutTime = distanceToEase / camera.MoveSpeed;

        StartCoroutine(cliffsEnd.MoveTo(new Vector2(cliffsEnd.X - distanceToEase, cliffsEnd.Y), easeOutTime, burlyCurves.EaseOut));
        StartCoroutine(cliffsLoop_01.MoveTo(new Vector2(cliffsLoop_01.X - distanceToEase, cliffsLoop_01.Y), easeOutTime, burlyCurves.EaseOut));
        // All three images get the same distance and time so they stay aligned. Only the last move
        // is awaited.
        yield return StartCoroutine(cliffsLoop_02.MoveTo(new Vector2(cliffsLoop_02.X - distanceToEase, cliffsLoop_02.Y), easeOutTime, burlyCurves.EaseOut));
    }

    // Determines the farthest right cliff image
    private BurlyObject FurthestRightCliff()
    {
        // Determines the two edges the camera's sight
        camLeftBound = camera.MainCamera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.MainCamera.nearClipPlane)).x;
        camRightBound = camera.MainCamera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.MainCamera.nearClipPlane)).x;

        List<BurlyObject> visableCliffs = new List<BurlyObject>();

        for (int i = 0; i < cliffObjects.Length; i++)
        {
            // check whether the camera can see the cliff face
            if (cliffObjects[i].RightBound.x > camLeftBound &&
                cliffObjects[i].LeftBound.x < camRightBound)
            {
                visableCliffs.Add(cliffObjects[i]);
            }
            else
            {
                // Cliff objects outside the view are hidden because the scrolling loops won't
                // bring them back.
                cliffObjects[i].Hide(); // turn off the cliff face
            }
        }

        // If we've found at least one cliff face
        int rightmostCliff = 0; // right-most cliff turned on
        if (visableCliffs.Count > 0)
        {
            for (int i = 1; i < visableCliffs.Count; i++)
            {
                if (visableCliffs[i].X > visableCliffs[rightmostCliff].X)
                {
                    rightmostCliff = i;
                }
            }

            // Set the last cliff loop to this loops position
            return visableCliffs[rightmostCliff];
        }

        // No cliffs were visable, must be all the way to the front
        return cliffObjects[0];
    }

    ////////////////////////////////////////////////
    // Shared Coroutines

    // The intro to the game has multiple music streams layered on top of one another,
    // wait until the final one finishes to move into the race loop - this coroutine handles that
    private IEnumerator WatchRaceIntroMusic()
    {
        // A null channel means the intro-and-loop clip isn't playing, so the race loop starts at
        // once.
        AudioSource raceIntroMusicChannel = mxMan.GetChannel(mxRaceIntroAndLoop); // Get Intro + Loop channel

        // If the intro channel is playing, wait for it to reach its end
        if (raceIntroMusicChannel != null)
        {
            float timeRemaining;
            do
            {
                yield return null;
                timeRemaining = mxRaceIntroAndLoop.length - raceIntroMusicChannel.time; // determine the remaining time left in the clip
            }
            // While the remaining time is after the loop point, keep yielding
            while (timeRemaining > 4 * DeltaTime);

            // Queue up the next piece of music
            mxMan.PlayScheduled(mxRaceLoop, (float)AudioSettings.dspTime + timeRemaining, true);
            yield return new WaitForSeconds(timeRemaining);
        }
        // Otherwise, the intro isn't currently playing
        else
        {
            mxMan.Play(mxRaceLoop, true);
        }

        // Scene_Winners and Scene_Losers read this flag to decide which clip to crossfade from.
        // Before it is set they stop this watcher and fade from the intro clip.
        raceIntroMusicFinished = true;
        yield return null;
    }

    #endregion
}
