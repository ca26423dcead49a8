/*
 * Runs a room where the three walkers come in through a door, the player taps tongs, a hammer, a
 * blacksmith character or the door, and a tap on the blacksmith plays one of three dialogue
 * scenes. OnEnter starts the music, an endless barrel-light flicker and the entry walk, and input
 * is enabled only after the last walker arrives. Each scene disables input, turns the group right,
 * tints the mask white, plays its lines and may set a flag in roomState before restoring the mask
 * and input. A door tap disables input, walks the group out one by one, waits for all of them and
 * then loads the door's destination. The entry and exit walks share the door-frame waypoint and a
 * z offset worked out once in Start.
 */
using UnityEngine;
using System.Collections;

public class Blacksmithery : Room
{

    [SerializeField] Prop           tongs;
    [SerializeField] Prop           hammer;
    [SerializeField] Blacksmith     blacksmith;
    [SerializeField] Prop           barrelLighting;
    [SerializeField] Door           door;
    [SerializeField] AudioClip      mxFishingVillage;
    [SerializeField] AudioClip      mxFlute;
    [SerializeField] AudioClip      mxRorbu;

    /// <summary>
    /// Set in Start to burlyMen.LocalZ minus 100. It is subtracted from a walker's LocalZ on the
    /// way in and added back on the way out, so a full round trip leaves z unchanged.
    /// </summary>
    float                   outsideBurlyZModifier;
    /// <summary>
    /// Holds the scene picked in OnTouch_Blacksmith, so the same coroutine can either be handed to
    /// MoveToWaypoint or started directly.
    /// </summary>
    IEnumerator             coroutineToCall;
    
    // Room's states
    Vector2[]   outsideBurlyWaypoints   = { new Vector2(-1804, -233),
                                            new Vector2(-1420, -233),
                                            new Vector2(-1036, -233) };
    /// <summary>
    /// Every walk in or out goes through this point first, before it branches to an inside or
    /// outside target.
    /// </summary>
    Vector2     doorFrameWaypoint       = new Vector2 (-550, -233);


// INITIALIZE ---------------------------------------------------------------------

    protected override void Start ()
    {
        base.Start();

        // The handlers are assigned with =, so each one replaces any delegate already set on that
        // listener.
        tongs.GetComponent<TouchListener>().OnTouch = OnTouch_Tongs;
        hammer.GetComponent<TouchListener>().OnTouch = OnTouch_Hammer;
        blacksmith.GetComponent<TouchListener>().OnTouch = OnTouch_Blacksmith;
        door.GetComponent<TouchListener>().OnTouch = OnTouch_Door;
        
        outsideBurlyZModifier = burlyMen.LocalZ - 100;

        // Walkers move at twice the camera's speed.
        burlyMen.MoveSpeed = camera.MoveSpeed*2;
        burlyMen.SetFootsteps(footsteps);
    }


// EVENTS -------------------------------------------------------------------------

    protected override void OnEnter ()
    {
        base.OnEnter();

        // Coming from FishingVillage, the music cross-fades from that clip to mxRorbu over 4
        // seconds. Otherwise all three clips are loaded looping, with FishingVillage and Flute at
        // volume 0, so only Rorbu is heard.
        if (stateMan.PreviousRoom == "FishingVillage")
        {
            StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxRorbu, mxMan.DefaultVolume, Loop:true, FadeTime:4, UpdateGlobalVolume:false));
        }
        else
        {
            mxMan.Load (mxFishingVillage, 0, Loop:true);
            mxMan.Load (mxFlute, 0, Loop:true);
            mxMan.Load (mxRorbu, mxMan.DefaultVolume, Loop:true);
            mxMan.Play ();
        }

        StartCoroutine(BarrelFlicker());
        StartCoroutine(EnterRoom());
    }


    protected override void OnExit ()
    {
        base.OnExit();
    }


// INTERACTION -------------------------------------------------------------------

    void OnTouch_Door (TouchInfo touch)
    {
        // The exit runs only while the door is closed. Because ExitRoom opens the door, repeated
        // taps during the exit do nothing.
        if (!door.IsOpen)
        {
            StartCoroutine(burlyMask.PanCameraTo("Door"));
            StartCoroutine(ExitRoom());
        }
    }


    void OnTouch_Tongs (TouchInfo touch)
    {
        // Taps that land while the animation is playing are ignored, so it is never restarted
        // midway.
        if (!tongs.IsAnimating)
        {
            tongs.PlayAnimation();
        }
    }


    void OnTouch_Hammer (TouchInfo touch)
    {
        if (!hammer.IsAnimating)
        {
            hammer.PlayAnimation();
        }
    }


    void OnTouch_Blacksmith (TouchInfo touch)
    {
        // On the first adventure, the talkedToBlacksmith flag picks between the full scene and the
        // reprise. On later runs, talkedToBlacksmithReplay picks between the replay and the
        // reprise, so each full scene plays once before the reprise takes over.
        if (stateMan.FirstAdventure)
        {
            if ((bool)roomState["talkedToBlacksmith"] == false)
            {
                coroutineToCall = Scene_BlacksmitheryNarrative();
            }
            else
            {
                coroutineToCall = Scene_BlacksmitheryNarrativeReprise();
            }
        }
        else
        {
            if ((bool)roomState["talkedToBlacksmithReplay"] == false)
            {
                coroutineToCall = Scene_BlacksmitheryReplay();
            }
            else
            {
                coroutineToCall = Scene_BlacksmitheryNarrativeReprise();
            }
        }

        // If the group is away from the blacksmith, it walks there first and the scene runs on
        // arrival; otherwise the scene starts at once.
        if (!burlyMask.AtWaypoint("Blacksmith"))
            StartCoroutine(burlyMask.MoveToWaypoint("Blacksmith", coroutineToCall));
        else
            StartCoroutine(coroutineToCall);
    }
    
    

// NARRATIVE -------------------------------------------------------------------

    protected override IEnumerator EnterNarrative ()
    {
        // The mask fade is started without waiting, so it runs alongside the base narrative entry.
        StartCoroutine(burlyMask.TransitionMaskColor(Color.white, defaultFadeTime));
        yield return StartCoroutine(base.EnterNarrative());
    }


    protected override IEnumerator ExitNarrative ()
    {
        StartCoroutine(burlyMask.TransitionMaskColor(burlyMask.InitialMaskColor, defaultFadeTime));
        yield return StartCoroutine(base.ExitNarrative());
    }
    



// MOVEMENT -------------------------------------------------------------------

    IEnumerator BarrelFlicker ()
    {
        // Alpha switches between 0 and 0.25 every 0.1 seconds, giving five flickers per second
        // until the coroutine is stopped.
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            barrelLighting.Alpha = 0;
            yield return new WaitForSeconds(0.1f);
            barrelLighting.Alpha = 0.25f;
        }
    }

    IEnumerator EnterRoom ()
    {
        // The door is shown open at once, without an animation to wait for, before anyone moves.
        door.OpenState();
        
        // Shuffle up burly order
        burlyMen.MixUpCurrentPositions();
        
        // Move burly men into room
        for (int i = 0; i < 3; i++)
        {
            // Send burly
            StartCoroutine(WalkInOutOfRoom(burlyMen.GetRightToLeft(i), burlyMen.BurlyOrder[i], false));

            // Delay between other burly men entering
            if (i < 2)
            {
                // Walkers 0 and 1 are started with a pause between them. After walker 2 starts,
                // the loop waits until every walker has stopped moving.
                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            }
            // Wait until last burly guy enters before closing door
            else
            {
                yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
            }
        }

        // The tutorial starts only after everyone has arrived, and just before input comes back.
        burlyMask.StartTutorial("playerHasDraggedRorbu");

        // Give player input
        inputMan.EnableInput();

        // Close door
        yield return new WaitForSeconds(0.25f);
        // The door closes 0.25 seconds after input is enabled, and nothing waits for it to finish.
        StartCoroutine(door.Close());
    }


    IEnumerator ExitRoom ()
    {
        // deny input
        inputMan.DisableInput();
        
        // open door
        yield return StartCoroutine(door.Open());

        // Shuffle up burly order
        burlyMen.RandomizeBurlyOrder();
        
        // Exit burly men
        for (int i = 0; i < 3; i++)
        {
            // Some burly men exit the screen as this guy stands at the door
            if (i < 2)
            {
                // The first two walkers are started without waiting on them, with a 1.25-based
                // pause between starts.
                StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
          
                // Delay between each burly exit
                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
            }
            // The last burly guy stands at the door
            else
            {
                // Only the third walk is awaited, which is why the IsMoving check below is still
                // needed.
                yield return StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
            }
        }

        // Wait 'til they're all done before changing room
        if (burlyMen.IsMoving)
        {
            // The earlier walkers may still be on their way after the third one finishes.
            yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
        }
        
        stateMan.LoadAndActivateRoom(door.Destination);
    }


    /// <summary>
    /// index comes from BurlyOrder and picks the target in both the Door waypoints and
    /// outsideBurlyWaypoints, so it must be 0 to 2.
    /// </summary>
    IEnumerator WalkInOutOfRoom (Actor actor, int index, bool exitingRoom)
    {
        // Walk to front door
        yield return StartCoroutine(actor.WalkTo(doorFrameWaypoint));
        
        // Open
        if (!exitingRoom)
        {
            // Adjust staring z to walk in front of trees over yonder
            actor.LocalZ -= outsideBurlyZModifier;

            // Walk into room
            yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Door"][index]));
        }
        // Close
        else
        {
            // Walk over behind yonder trees
            actor.LocalZ += outsideBurlyZModifier;
            // z is restored before the walker heads to its outside spot.
            yield return StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
        }
    }
    



// SCENES ------------------------------------------------------------------------------------------------

    IEnumerator Scene_BlacksmitheryNarrative ()
    {
        inputMan.DisableInput();

        string[] blacksmitheryNarrativeDX;

        // CoffeeShop's talkedToOldBeard flag picks which dialogue set is used. Both sets hold five
        // lines, used as indexes 0 to 4 below.
        if ((bool)stateMan.GetValue("CoffeeShop", "talkedToOldBeard") == true)
        {
            blacksmitheryNarrativeDX = new string[] { "BLAT_0001", "BLAT_0002", "BLAT_0003", "BLAT_0004", "BLAT_0005" };
        }
        else
        {
            blacksmitheryNarrativeDX = new string[] { "BLAK_0001", "BLAK_0002", "BLAK_0003", "BLAK_0004", "BLAK_0005" };
        }


        if (!burlyMen.FacingRight)
        {
            yield return StartCoroutine(burlyMen.FaceRight(calledFromProp:true));
        }

        yield return StartCoroutine(EnterNarrative());
        
        // Pause blacksmith
        yield return StartCoroutine(blacksmith.PauseAtRestFrame());
        
        // Say first line, and turn to face tongs
        StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[0]));
        // The first line plays while the blacksmith turns, and the scene then waits for that line
        // to end.
        yield return StartCoroutine(blacksmith.TurnLeft());
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        
        // Say second and third lines
        yield return StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[1]));
        yield return StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[2]));

        // Say fourth line
        yield return StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[3]));

        // Pause blacksmith
        yield return StartCoroutine(blacksmith.PauseAtRestFrame());

        // Make angry noise
        StartCoroutine(dxMan.Say(blacksmitheryNarrativeDX[4]));
        // For the fifth line, the scene waits for a pause inside it, then 0.25 seconds, plays the
        // grunt, and waits for the line to finish.
        yield return StartCoroutine(dxMan.WaitForPause());

        yield return new WaitForSeconds(0.25f);
        blacksmith.PlayGrunt();
        
        yield return StartCoroutine(dxMan.WaitForLineToFinish());
        
        // Record blacksmith played narrative
        roomState["talkedToBlacksmith"] = true;

        // Continue blacksmith's animation
        blacksmith.ContinueAnim();
        
        
        // The flag is set before the narrative fades out, so a tap after this scene gets the
        // reprise.
        yield return StartCoroutine(ExitNarrative());

        // Be free
        inputMan.EnableInput();
    }
    
    
    IEnumerator Scene_BlacksmitheryNarrativeReprise ()
    {
        inputMan.DisableInput();

        if (!burlyMen.FacingRight)
        {
            yield return StartCoroutine(burlyMen.FaceRight(calledFromProp:true));
        }
        
        yield return StartCoroutine(EnterNarrative());

        // The reprise sets no flag, so it repeats on every later tap.
        yield return StartCoroutine(dxMan.Say("BLRP_0001"));

        yield return StartCoroutine(ExitNarrative());

        inputMan.EnableInput();
    }



    // Have blacksmith turn to the tongs and say "BLKR_0001"
    IEnumerator Scene_BlacksmitheryReplay ()
    {
        inputMan.DisableInput();
        
        if (!burlyMen.FacingRight)
        {
            yield return StartCoroutine(burlyMen.FaceRight(calledFromProp:true));
        }
        
        yield return StartCoroutine(EnterNarrative());


///         Pause blacksmith
        yield return StartCoroutine(blacksmith.PauseAtRestFrame());

///         Turn blacksmith to face tongs
        yield return StartCoroutine(blacksmith.TurnLeft());
        
        // Here the turn is awaited before the line starts, unlike the first scene. The replay flag
        // is set once the line ends.
        yield return StartCoroutine(dxMan.Say("BLKR_0001"));
        
        // Record blacksmith played narrative
        roomState["talkedToBlacksmithReplay"] = true;

        yield return StartCoroutine(ExitNarrative());

        inputMan.EnableInput();
    }
}
