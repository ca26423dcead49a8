using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Chicken shed room: places chickens at random, restores saved eggs and chicks, handles the cow
/// scene and saves shed state.
/// </summary>
public class ChickenShed : Room
{

    [SerializeField] Chicken        chickenPrefab;
    [SerializeField] Chick          chickPrefab;
    [SerializeField] Cow            cow;
    [SerializeField] Prop           hayBales;
    [SerializeField] ShedDoor       door;
    [SerializeField] AudioClip      mxFishingVillage;
    [SerializeField] AudioClip      mxFlute;
    [SerializeField] AudioClip      mxRorbu;



    // Room params
    Actor       braveBeard;
    /// <summary>
    /// One chicken per x zone; entries can be null, so the narrative loops check each one.
    /// </summary>
    Chicken[]   chickens;
    float       xModifierMin                = -100;
    float       xModifierMax                = 100;
    float       outsideBurlyZModifier;
    
    // Room's states
    List<Chicken>       alreadyLayedChickens;
    /// <summary>
    /// Start positions for the five chickens; InstantiateChickens empties this list as it uses
    /// them.
    /// </summary>
    List<float>         chickenXZones           = new List<float>() {
                                                    -985,       // Left chicken cage
                                                    -655,       // Right chicken cage
                                                    -325,       // Drink chicken cage
                                                     5,         // Wheelbarrow
                                                    325 };      // Assorted junk
    /// <summary>
    /// The zones in the order the chickens were placed in them.
    /// </summary>
    List<float>         chickXZones;                            // Used to match up chicks & chickens to render at start
    /// <summary>
    /// Filled in placement order, so index i matches chickens[i].
    /// </summary>
    List<Vector3>       chickenPositions    = new List<Vector3>();
    
    Vector2[]           outsideBurlyWaypoints = { new Vector2(-1884, -233),
                                                  new Vector2(-1500, -233),
                                                  new Vector2(-1116, -233) };
    Vector2             doorFrameWaypoint = new Vector2 (-550, -233);
    Vector2             braveBeardCowWaypoint = new Vector2 (449, 0);


// INITIALIZE ---------------------------------------------------------------------

    protected override void Start ()
    {
        base.Start();
        
        // Casts throw if VisitedPaths lacks these keys or holds other types.
        Chick.NumEggs = (int)stateMan.VisitedPaths["numEggs"];
        Chick.NumChicks = (int)stateMan.VisitedPaths["numChicks"];
        Chick.EggPositions = ((BurlyVector3[])stateMan.VisitedPaths["eggPositions"]).ToVector3Array();
        // Each egg or chick counts as a laid egg, e.g. 2 eggs and 1 chick give 3.
        Chicken.NumEggsLayed = Chick.NumEggs + Chick.NumChicks;
        
        InstantiateChickens();
        
        if (Chick.NumEggs > 0)
        {
            InstantiateEggs();
        }

        if (Chick.NumChicks > 0)
        {
            InstantiateChicks();
        }

        cow.GetComponent<TouchListener>().OnTouch = OnTouch_Cow;
        door.GetComponent<TouchListener>().OnTouch = OnTouch_Door;

        // Companion dragging is off in this room.
        burlyMask.canDrag = false;

        outsideBurlyZModifier = burlyMen.LocalZ - 100;
        
        braveBeard = burlyMen.BraveBeard;
        
        // The cow waypoint takes its y from the first door waypoint, so Brave Beard walks on the
        // same line as the others.
        braveBeardCowWaypoint.y = burlyMask.BurlyWaypoints["Door"][0].y;
        
        burlyMen.MoveSpeed = camera.MoveSpeed*2;
        burlyMen.SetFootsteps(footsteps);
    }


// EVENTS -------------------------------------------------------------------------

    protected override void OnEnter ()
    {
        base.OnEnter();

        // Mask out any tutorial flickering
        burlyMask.SetToMax();
        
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

        StartCoroutine(EnterRoom());
    }


    protected override void OnExit ()
    {
        base.OnExit();
        // Saved on both exit and OnSaveState, so state is current whichever comes first.
        SaveShedState();
    }


// INHERITED EVENTS -------------------------------------------------------------------

    void OnSaveState ()
    {
        SaveShedState();
    }


// INTERACTION -------------------------------------------------------------------

    void OnTouch_Door (TouchInfo touch)
    {
        if (!door.IsOpen)
        {
            StartCoroutine(ExitRoom());
        }
    }


    void OnTouch_Cow (TouchInfo touch)
    {
        if ((bool)stateMan.VisitedPaths["talkedToCow"] == false)
        {
            StartCoroutine(Scene_CowNarrative());
        }
        else
        {
            cow.Flick();
        }
    }


// SAVE -------------------------------------------------------------------------------

    void SaveShedState ()
    {
        stateMan.VisitedPaths["numChicks"] = Chick.NumChicks;
        stateMan.VisitedPaths["numEggs"] = Chick.NumEggs;
        stateMan.VisitedPaths["eggPositions"] = Chick.EggPositions.ToBurlyVector3Array();
    }
    

// INSTANTIATE ------------------------------------------------------------------------

    void InstantiateChickens ()
    {
        // Filled as the zones are picked below, so each entry matches chickenPositions.
        chickXZones = new List<float>();
        
        int chickenCount = chickenXZones.Count;
        chickens = new Chicken[chickenCount];
        
        // Front-row chickens start at z 60 and back-row ones at 500; each added chicken raises its
        // row's z by 10 so no two share a depth.
        float chickenFrontBackZ = 60;
        float chickenBackFrontZ = 500;


///     Randomly distribute chickens throughout room
        for (int i = 0; i < chickenCount; i++)
        {
            // Pick a random chicken placement and remove from pool so it's not re-used
            int chickenXZoneSelected = Random.Range(0, chickenXZones.Count);
            float chickenXZoneValue = chickenXZones[chickenXZoneSelected];
            chickXZones.Add(chickenXZoneValue);
            // Removing the pick means each zone holds exactly one chicken.
            chickenXZones.RemoveAt(chickenXZoneSelected);

            // "Instantiate" one chicken for each zone so all zones appear to have a chicken
            // 50% chance chicken is "placed" in front of trees
            if (Random.Range(0,2) == 0)
            {
                // X jitters within plus or minus 100 of the zone; for example, zone -655 gives
                // -755 to -555, since Random.Range with floats can return the upper bound.
                chickens[i] = Instantiate(chickenPrefab, new Vector3(chickenXZoneValue + Random.Range(xModifierMin, xModifierMax), -569, chickenFrontBackZ), Quaternion.identity);
                
                chickenFrontBackZ += 10;
            }
            // 50% chance chicken is "placed" behind the wheelbarrow
            else
            {
                chickens[i] = Instantiate(chickenPrefab, new Vector3(chickenXZoneValue + Random.Range(xModifierMin, xModifierMax), -534, chickenBackFrontZ), Quaternion.identity);
                
                chickenBackFrontZ += 10;
            }
            
            chickenPositions.Add(chickens[i].Position);
        }
    }


    // Eggs drop back onto ground where they were laid, chicks wander around
    // Cross-reference chicken positions so chicks are placed above a chicken
    void InstantiateEggs ()
    {
        // EggPositions must hold at least NumEggs entries.
        for (int i = 0; i < Chick.NumEggs; i++)
        {
            // "Instantiate" the drop using position saved in current save point
            // only show drop animation without SFX
            Chick currentChick = Instantiate(chickPrefab, Chick.EggPositions[i], Quaternion.identity);
            currentChick.playDropSound = false;
        }
    }


    void InstantiateChicks ()
    {
        for (int i = 0; i < Chick.NumChicks; i++)
        {
            // Select a random matching chicken position pair and remove from pool so it's not re-used
            int chickSelection = Random.Range(0, chickenPositions.Count);
            Vector3 chickPosition = chickenPositions[chickSelection];
            chickenPositions.RemoveAt(chickSelection);
            
            // Adjust using same x-zone as chicken's
            float chickXModifier = chickXZones[chickSelection] + Random.Range(xModifierMin, xModifierMax);
            chickXZones.RemoveAt(chickSelection);
            
            // "Instantiate" hatched chicks
            Chick currentChick = Instantiate(chickPrefab, new Vector3(chickXModifier, chickPosition.y - Chicken.chickYOffset, chickPosition.z - Chicken.chickZOffset), Quaternion.identity);
            currentChick.SetHatched();
        }
    }
    

// NARRATIVE -------------------------------------------------------------------

    protected override IEnumerator EnterNarrative ()
    {
        // Silence chickens
        for (int i = 0; i < chickens.Length; i++)
        {
            if (chickens[i] != null)
            {
                StartCoroutine(chickens[i].FadeOutSound(defaultFadeTime));
            }
        }
    
        // Silence chicks
        for (int i = 0; i < Chick.Chicks.Count; i++)
        {
            if (Chick.Chicks[i] != null)
            {
                StartCoroutine(Chick.Chicks[i].FadeOutSound(defaultFadeTime));
            }
        }
        
        // Fade out room
        StartCoroutine(burlyMask.FadeOut(defaultFadeTime));

        // Fade in hay bales
        StartCoroutine(hayBales.FadeIn(defaultFadeTime));
        
        yield return StartCoroutine(base.EnterNarrative());
    }


    protected override IEnumerator ExitNarrative ()
    {
        // Unsilence chickens
        for (int i = 0; i < chickens.Length; i++)
        {
            if (chickens[i] != null)
            {
                StartCoroutine(chickens[i].FadeInSound(defaultFadeTime));
            }
        }

        // Unsilence chicks
        for (int i = 0; i < Chick.Chicks.Count; i++)
        {
            if (Chick.Chicks[i] != null)
            {
                StartCoroutine(Chick.Chicks[i].FadeInSound(defaultFadeTime));
            }
        }

        // Fade in room
        StartCoroutine(burlyMask.FadeIn(defaultFadeTime));
        
        // Fade out hay bales
        StartCoroutine(hayBales.FadeOut(defaultFadeTime));

        yield return StartCoroutine(base.ExitNarrative());
    }
    



// MOVEMENT -------------------------------------------------------------------

    IEnumerator EnterRoom ()
    {
        // Show open shed door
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
                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
            }
            // Wait until last burly guy enters before closing door
            else
            {
                yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
            }
        }

        // Give player input
        inputMan.EnableInput();
        
        // Close door
        yield return new WaitForSeconds(0.25f);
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
                StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
          
                // Delay between each burly exit
                yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
            }
            // The last burly guy stands at the door
            else
            {
                yield return StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
            }
        }

        // Wait 'til they're all done before changing room
        if (burlyMen.IsMoving)
        {
            yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
        }
        
        stateMan.LoadAndActivateRoom(door.Destination);
    }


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

            // Face outward, back where they came from
            if (index == 0)
            {
                actor.FaceDirection(Actor.Facing.Right);
            }
            else if (index == 2)
            {
                actor.FaceDirection(Actor.Facing.Left);
            }
        }
        // Close
        else
        {
            // Walk over behind yonder trees
            actor.LocalZ += outsideBurlyZModifier;
            yield return StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
        }
    }
    

// SCENES ------------------------------------------------------------------------------------------------

    // Flick cow, have braveBeard walk to cow while the narrative plays, then step back
    IEnumerator Scene_CowNarrative ()
    {
        inputMan.DisableInput();
        

        // Flick cow
        cow.Flick();

        // Increment some time for the cow to moo
        yield return new WaitForSeconds(0.667f);


///     Enter narrative

        StartCoroutine(EnterNarrative());        
        
        
///     Mask beards all the way out (cow masks hind legs)
        Vector3 initialBraveBeardPosition = braveBeard.Position;
        float initialSteadyBeardZ = burlyMen.SteadyBeard.Z;
        float initialHastyBeardZ = burlyMen.HastyBeard.Z;

        // All three go just in front of the hay bales so they show over the faded room; Brave
        // Beard sits one step nearer than the other two.
        braveBeard.Z = hayBales.Z - 5;
        burlyMen.SteadyBeard.Z = hayBales.Z - 4;
        burlyMen.HastyBeard.Z = hayBales.Z - 4;
        
        
///     Bravebeard walk to cow
        yield return StartCoroutine(braveBeard.WalkTo(braveBeardCowWaypoint));
        
        
///     Say the cow scene, wait for it to end

        if ((bool)stateMan.GetValue("CoffeeShop", "talkedToOldBeard") || stateMan.FirstAdventure == false)
        {
            yield return StartCoroutine(dxMan.SayScene("Cow Alt Narrative"));
        }
        else
        {
            yield return StartCoroutine(dxMan.SayScene("Cow Narrative"));
        }
        

///     Record event
        stateMan.VisitedPaths["talkedToCow"] = true;
        
        
///     Have bravebeard step back away from cow

        StartCoroutine(braveBeard.WalkTo(initialBraveBeardPosition));


        yield return StartCoroutine(ExitNarrative());
        
///     Reset all Z value
///     Wait for bravebeard to step away from cow before unmasking
        yield return StartCoroutine(braveBeard.WaitForMoveToFinish());

        braveBeard.Z = initialBraveBeardPosition.z;
        burlyMen.SteadyBeard.Z = initialSteadyBeardZ;
        burlyMen.HastyBeard.Z = initialHastyBeardZ;

        inputMan.EnableInput();
    }
}
