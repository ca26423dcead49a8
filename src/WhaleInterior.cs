/*
 * Runs the room inside the whale: it wires touch handlers, restores saved progress when the room
 * is entered, watches the camera and mask every frame, and plays the scripted scenes with the
 * nymphs, the fire and the barrels. Progress lives in roomState under "movedBurlyMen",
 * "talkedToNymphs", "pickedUpBarrels" and "discussedBarrels", plus some keys in
 * stateMan.VisitedPaths, and every branch below reads these flags. OnEnter picks one of three
 * entry paths from the previous room's name. Most scenes disable input while they run and enable
 * it again at the end, and Update does nothing while input is off. The room is left by two routes:
 * touching the hatch loads "Whale Hatch", and finishing the wait scene with the nymphs loads
 * "Troll Island".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WhaleInterior : Room
{
	/// <summary>
	/// Test-build toggles read by DebugOptions; they can only force the matching roomState flags to
	/// true, never to false.
	/// </summary>
	[SerializeField] private bool talkedToNymphs;
	[SerializeField] private bool pickedUpBarrels;
	/// <summary>
	/// Handed once to burlyMen.SetWalkPath in Start.
	/// </summary>
	[SerializeField] private Vector2[] walkPathPoints;
	[SerializeField] private Nymph leftBackNymph;
	[SerializeField] private Nymph rightBackNymph;
	[SerializeField] private Nymph frontNymph;
	/// <summary>
	/// Only element 0 gets a touch handler and can be moved; RandomlyFlipCod treats the whole array
	/// alike.
	/// </summary>
	[SerializeField] private Cod[] foregroundCod;
	/// <summary>
	/// The two X limits for the foreground cod: RandomizeCodStartPositions offsets from x, and
	/// MoveForegroundCod swims toward x or y depending on the sign of the cod's scale.
	/// </summary>
	[SerializeField] private Vector2 foregroundCodXBoundaries;
	[SerializeField] private Cod[] backgroundCod;
	[SerializeField] private Vector2 backgroundCodXBoundaries;
	[SerializeField] private Prop water;
	[SerializeField] private BurlyGroup waterDrops;
	[SerializeField] private Boat boat;
	[SerializeField] private Barrels barrels;
	[SerializeField] private GameObject barrelReturn;
	[SerializeField] private Fire fire;
	[SerializeField] private Hatch hatch;
	[SerializeField] private Prop floorOverlay;
	[SerializeField] private Prop maskBlink;
	[SerializeField] private Color normalWaterColor;
	[SerializeField] private Color narrativeWaterColor;
	[SerializeField] private AudioClip sfxWhaleAmbience;
	[SerializeField] private AudioClip mxWhaleAttack;
	[SerializeField] private AudioClip mxSetSailForAdventure_Full;
	[SerializeField] private AudioClip mxWhaleInterior;
	[SerializeField] private AudioClip mxWhaleHatch;
	[SerializeField] private AudioClip sfxTorch;
	/// <summary>
	/// Looping torch sound on HastyBeard. AddTorchAudio creates it, or OnEnter finds it on his
	/// children after a return from the hatch; while it is null, Update treats the men as not yet
	/// carrying the torch.
	/// </summary>
	private AudioSource torch;
	/// <summary>
	/// Multiplies camera.NormalZoomSize for the close view in Scene_WaitNarrative; the mask is
	/// scaled by the same factor so it stays matched to the zoom.
	/// </summary>
	private float camCloseSizeMultiplier = 2.154f;
	/// <summary>
	/// With codMaxXModifier, bounds the random X offset (from -150 to 150) added to each cod's
	/// start position.
	/// </summary>
	private float codMinXModifier = -150f;
	private float codMaxXModifier = 150f;
	/// <summary>
	/// Read by index through currentWaitDX: entries 0 to 5 are spoken in order. The first-run set's
	/// last two entries are also spoken by ID during the closing blinks.
	/// </summary>
	private string[] waitNarrativeDX = new string[] {"WAIT_0001", "WAIT_0002", "WAIT_0003", "WAIT_0004", "WAIT_0005", "WAIT_0006", "WAIT_0007", "WAIT_0008"};
	private string[] waitReplayNarrativeDX = new string[] {"WARP_0001", "WARP_0002", "WARP_0003", "WARP_0004", "WARP_0005", "WARP_0006"};
	/// <summary>
	/// Blocks a second hatch walk while one is in progress; StopApproachingHatch clears it.
	/// </summary>
	private bool approachingHatch;
	/// <summary>
	/// Remembers which way Update last turned the men, so each FaceLeft or FaceRight starts only
	/// once per change and not on every frame.
	/// </summary>
	private bool facingLeft;
	/// <summary>
	/// Set once by FaceLight and never cleared here, so that turn plays at most once per room
	/// instance.
	/// </summary>
	private bool facingLight;
	/// <summary>
	/// True from the start of Scene_WaitNarrative until ExitWaitNarrative. While it is set, fire
	/// and nymph taps are ignored and Update only watches for the player pulling the mask to the
	/// edge.
	/// </summary>
	private bool inNymphWaitNarrative;
	private bool maskTouch;
	/// <summary>
	/// Three slots at y -350 placed symmetrically around x 0. The men walk to them when opening the
	/// hatch and are placed on them when they come back from it.
	/// </summary>
	private Vector2[] burlyHatchWaypoints = new Vector2[] {new Vector2(-232.704f, -350f), new Vector2(232.704f, -350f), new Vector2(0f, -350f)};
	/// <summary>
	/// Holds the scene chosen by the latest nymph tap, so it can be handed to MoveToWaypoint and
	/// run once the men reach the fire.
	/// </summary>
	private IEnumerator coroutineToCall;
	/// <summary>
	/// Handle to the running wait scene, kept so ExitWaitNarrative can stop it partway.
	/// </summary>
	private IEnumerator ieSceneWaitNarrative;
	/// <summary>
	/// Handle to a pending delayed sway, kept so StopSwayingNymphs can cancel it before it fires.
	/// </summary>
	private IEnumerator ieStartSwayingAfterBeat;
	private MaskHalf maskLeft;
	private MaskHalf maskRight;
	private string[] currentWaitDX;
	/// <summary>
	/// Filled in Start as half of the fire's local Y, because it depends on where the fire sits in
	/// the scene.
	/// </summary>
	private Vector2 firePoofMaskPosition;
	private Vector2 firePoofMaskScale = new Vector2(0.25f, 0.25f);
	/// <summary>
	/// Where the men stand on a first arrival, before they have walked to the fire.
	/// </summary>
	private Vector2[] initialBurlyWaypoints = new Vector2[] {
		new Vector2(617f, -241f),
		new Vector2(998f, -162f),
		new Vector2(1236f, -344f)
	};
	/// <summary>
	/// Mask position held during the wait scene's close-up.
	/// </summary>
	private Vector2 maskHighWaypoint = new Vector2(0f, 263f);
	
	// Initialization
	protected override void Start()
	{
		// burlyMask, burlyMen, camera and the managers used from here on are not declared in this
		// class; base.Start runs before any of them is touched.
		base.Start();
		
		// Variables: Listeners
		barrels.GetComponent<TouchListener>().OnTouch = OnTouch_Barrels;
		barrelReturn.GetComponent<TouchListener>().OnTouch = OnTouch_BarrelReturn;
		fire.GetComponent<TouchListener>().OnTouch = OnTouch_Fire;
		foregroundCod[0].GetComponent<TouchListener>().OnTouch = OnTouch_ForegroundCod;
		frontNymph.GetComponent<TouchListener>().OnTouch = OnTouch_Nymphs;
		leftBackNymph.GetComponent<TouchListener>().OnTouch = OnTouch_Nymphs;
		rightBackNymph.GetComponent<TouchListener>().OnTouch = OnTouch_Nymphs;
		hatch.GetComponent<TouchListener>().OnTouch = OnTouch_Hatch;
		
		// Non-hashables
		firePoofMaskPosition = new Vector2(0f, fire.LocalY * 0.5f);
		
		// Functions
		RandomizeCodStartPositions();
		
		// System
		maskLeft = burlyMask.MaskLeft;
		maskRight = burlyMask.MaskRight;
		
		// Burly Men
		burlyMen.MoveSpeed = camera.MoveSpeed;
		burlyMen.SetWalkPath(walkPathPoints);
		burlyMen.SetFootsteps(footsteps);
	}

	// These functions happen when the room is entered
	protected override void OnEnter()
	{
		base.OnEnter();
		
		// Debug
		if (burlyEngine.TestBuild)
		{
			// Runs before the roomState reads below, so forced flags affect this entry.
			DebugOptions();
		}

		// These casts need the key to exist in roomState with a bool value.
		if ((bool)roomState["talkedToNymphs"]) // made it through the story
		{
			GiveHastyBeardTorch();

			// Returning from the hatch, the men were kept across the load by EnterHatch, so the
			// torch source already exists and is looked up instead of added a second time.
			if (stateMan.PreviousRoom != "WhaleHatch")
			{
				AddTorchAudio();
			}
			else
			{
				AudioSource[] audioSources = burlyMen.HastyBeard.GetComponentsInChildren<AudioSource>();
				
				// Takes the first child source playing sfxTorch; if none matches, torch stays
				// null.
				for (int i = 0; i < audioSources.Length; i++)
				{
					if (audioSources[i].clip == sfxTorch)
					{
						torch = audioSources[i];
						break;
					}
				}
			}
			
			burlyMask.DisableWaypointSnapping();
		}
		else // haven't met nymphs yet
		{
			// Before the nymphs are met, dragging the mask doesn't walk the men; ApproachFire
			// turns this on only while it moves them.
			burlyMask.controllingBurlyMen = false;	
		}
		
		if ((bool)roomState["pickedUpBarrels"])
		{
			barrels.Hide();
			burlyMen.ShowBarrels();
		}
		
		if (!stateMan.FirstAdventure)
		{
			// On later adventures the walk to the fire is treated as already done, so Update uses
			// its second branch and nymph taps work straight away.
			roomState["movedBurlyMen"] = true;
		}
		
		// Never ends on its own; it keeps rocking the water for as long as this component runs
		// coroutines.
		StartCoroutine(SwayWater());
		
		// Transition
		if (stateMan.PreviousRoom == "FishingVillage") // just pulled in
		{
			// Each entry path sets up positions and audio and turns input back on itself.
			StartCoroutine(Scene_WhaleIntro());
		}
		else if (stateMan.PreviousRoom == "WhaleHatch") // came from hatch
		{
			EnterFromHatch();
		}
		else // revisiting from main menu
		{
			EnterFromMainMenu();
		}
	}
	
	// These functions happen every frame
	protected override void Update()
	{
		base.Update();
		
		// So we don't hit any NullReferenceExceptions when the player is moving really fast (usually due to chudding)
		if (inputMan.InputActive)
		{	
		    // First branch: the men have neither met the nymphs nor got a torch. The later
		    // branches run only once that is no longer true.
		    if (torch == null && !(bool)roomState["talkedToNymphs"])
			{
				if (!(bool)roomState["movedBurlyMen"])
				{
					// The right man's world position goes to screen space through the main camera,
					// then into world space through the UI camera, because the mask halves are
					// tested in the UI camera's space. Once he shows inside the left half, he and
					// the centre man turn toward the light.
					if (!facingLight && maskLeft.ContainsPoint(uiCamera.Camera.ScreenToWorldPoint(camera.MainCamera.WorldToScreenPoint(burlyMen.RightBurlyMan.Position)))) {
						StartCoroutine(FaceLight()); 
					}

					else if (maskLeft.NearMax)
					{
						// Fires when the left half is at its limit and the camera has moved past
						// the fire waypoint by that limit. For example, with Fire at x -1000 and
						// MaxPosition.x -300 it fires at camera.X -1300 or less. ApproachFire sets
						// movedBurlyMen and turns input off, so it is not restarted on later
						// frames.
						if (camera.X <= burlyMask.CameraWaypoints["Fire"].x + maskLeft.MaxPosition.x)
						{
							StartCoroutine(ApproachFire());
						}
					}
				}
				else
				{
					if (maskLeft.NearMax)
					{
						// After the first approach, pulling the mask to the left edge turns the
						// men left, and letting it go turns them right again.
						if (!facingLeft)
						{
							facingLeft = true;
							StartCoroutine(burlyMen.FaceLeft(true, false));
						}
						
						if (camera.X <= burlyMask.CameraWaypoints["Fire"].x + maskLeft.MaxPosition.x)
						{
							// MoveToFire turns input off, and Update is gated on input, so this
							// starts only once per pull.
							StartCoroutine(MoveToFire());					
						}
					}
					else if (facingLeft)
					{
						facingLeft = false;
						StartCoroutine(burlyMen.FaceRight(true, false));
					}
				}
			}
		    else if (inNymphWaitNarrative)
		    {
		    	// if the player is just about to hit the edge, return camera and burly men to normal
		    	if (maskLeft.NearMax) {
		    		// Pulling the mask to the edge during the wait scene is how the player leaves
		    		// it.
		    		StartCoroutine(ExitWaitNarrative());
		    	}
		    }
		    else if (camera.MoveDirection == Vector2.left)
			{
				if (burlyMask.IsSnapping)
				{
					// Snap to Barrels when respective burly men reach the Fire
					if (camera.X + maskRight.MaxPosition.x < burlyMask.CameraWaypoints["Fire"].x
						&& camera.X + 1.5f * maskLeft.MaxPosition.x >= burlyMask.CameraWaypoints["Barrels"].x)
					{
						burlyMask.DisableWaypointSnapping();
						
						// Only when the finger is up and the men are still heading to a point are
						// they redirected to the mask's centre, with the camera panning to follow
						// them.
						if (!inputMan.IsBeingTouched && burlyMen.MovingToPoint)
						{
							StartCoroutine(burlyMen.WalkTo(burlyMask.MaskLeft.CenterPoint.x, burlyMask.randomizeBurlyMen, true, true));
							StartCoroutine(burlyMask.PanCameraTo(burlyMask.MaskLeft.CenterPoint, true));
						}
					}
				}
				else
				{
					if (camera.X + 1.5f * maskLeft.MaxPosition.x < burlyMask.CameraWaypoints["Barrels"].x)
					{
						burlyMask.EnableWaypointSnapping();
					}
				}
			}
			else if (camera.MoveDirection == Vector2.right)
			{
				if (burlyMask.IsSnapping)
				{
					// Snap to Fire when respective burly men reach the Barrels
					if (camera.X + maskLeft.MaxPosition.x > burlyMask.CameraWaypoints["Barrels"].x
						&& camera.X + 1.5f * maskRight.MaxPosition.x <= burlyMask.CameraWaypoints["Fire"].x)
					{
						burlyMask.DisableWaypointSnapping();
						
						if (!inputMan.IsBeingTouched && burlyMen.MovingToPoint)
						{
							StartCoroutine(burlyMen.WalkTo(burlyMask.MaskRight.CenterPoint.x, burlyMask.randomizeBurlyMen, true, true));
							StartCoroutine(burlyMask.PanCameraTo(burlyMask.MaskRight.CenterPoint, true));
						}
					}
				}
				else
				{
					if (camera.X + 1.5f * maskRight.MaxPosition.x > burlyMask.CameraWaypoints["Fire"].x)
					{
						burlyMask.EnableWaypointSnapping();
					}
				}
			}
		}
	}
	
	// This function happens when the room is exited
	protected override void OnExit()
	{
		base.OnExit();
		
		// Release system overrides
		if (!burlyMask.IsVisible)
		{
			burlyMask.Show();
		}
	}
	
	/* Touch */
	
	// Barrels
	private void OnTouch_Barrels(TouchInfo touch)
	{
		// Before the barrels can be picked up, their narrative must have played once; a first tap
		// plays it instead.
		if (!(bool)roomState["pickedUpBarrels"])
		{
			if ((bool)roomState["discussedBarrels"])
			{
				if (!burlyMask.AtWaypoint("Barrels"))
				{
					// Snapping is on only while MoveToWaypoint starts. PickUpBarrels is handed
					// over as the step to run on arrival, and snapping is turned off again right
					// after the call returns.
					burlyMask.EnableWaypointSnapping();
					barrels.PlayAnimation("Barrels-Bob");
					StartCoroutine(burlyMask.MoveToWaypoint("Barrels", PickUpBarrels()));
					burlyMask.DisableWaypointSnapping();
				}
				else
				{
					StartCoroutine(PickUpBarrels());
				}
			}
			else
			{
				StartCoroutine(Scene_BarrelNarrative());
			}
		}
	}
	
	// Barrels (return)
	private void OnTouch_BarrelReturn(TouchInfo touch)
	{
		// Only does anything while the men are carrying the barrels; DropBarrels runs at the
		// barrels waypoint, walking there first if needed.
		if ((bool)roomState["pickedUpBarrels"])
		{
			if (!burlyMask.AtWaypoint("Barrels"))
			{
				burlyMask.EnableWaypointSnapping();
				StartCoroutine(burlyMask.MoveToWaypoint("Barrels", DropBarrels()));
				burlyMask.DisableWaypointSnapping();
			}
			else
			{
				StartCoroutine(DropBarrels());
			}
		}
	}
	
	// Fire
	private void OnTouch_Fire(TouchInfo touch)
	{
		// Ignored while the fire is already reacting and during the wait scene.
		if (!fire.BeingTouched && !inNymphWaitNarrative)
		{
			// Before the nymphs are met, the fire answers only with the men at its waypoint, and
			// the mask takes part in the poof; after that, any tap gives a plain poof.
			if (burlyMask.AtWaypoint("Fire") || (bool)roomState["talkedToNymphs"])
			{
				if (!(bool)roomState["talkedToNymphs"])
				{
					StartCoroutine(ScaleMaskDuringFirePoof());
				}
				else
				{
					StartCoroutine(fire.Poof());
				}
			}
		}
	}

	// Foreground Cod
	private void OnTouch_ForegroundCod(TouchInfo touch)
	{
		// A tap while IsBobbing is false does nothing.
		if (foregroundCod[0].IsBobbing)
		{
			StartCoroutine(MoveForegroundCod(foregroundCod[0]));
		}
	}

	// Nymphs
	private void OnTouch_Nymphs(TouchInfo touch)
	{
		// Nymph taps need the men to have reached the fire once.
		if ((bool)roomState["movedBurlyMen"] && !inNymphWaitNarrative)
		{
			// if first time seeing nymphs
			if (!(bool)roomState["talkedToNymphs"]) // first time meeting nymphs
			{
				if (stateMan.FirstAdventure)
				{
					coroutineToCall = Scene_NymphsIntroNarrative();
				}
				else
				{
					coroutineToCall = Scene_NymphsIntroReplayNarrative();
				}
			}
			else
			{
				if ((bool)roomState["pickedUpBarrels"])
				{
					// Have they met the nymphs already?
					if (!(bool)stateMan.VisitedPaths["talkedToNymphsAboutBarrels"])
					{
						coroutineToCall = Scene_BarrelNymphNarrative();
					}
					else
					{
						coroutineToCall = Scene_BarrelNymphNarrativeReprise();
					}
				}
				else
				{
					coroutineToCall = StartWaitNarrative();
				}
			}
			
			// Have the men move to the fire before it.
			if (!burlyMask.AtWaypoint("Fire"))
			{
				StartCoroutine(burlyMask.MoveToWaypoint("Fire", coroutineToCall));
			}
			else
			{
				StartCoroutine(coroutineToCall);
			}
		}
	}
	
	// Hatch
	private void OnTouch_Hatch(TouchInfo touch)
	{
		// Only after the nymphs are met, with the hatch closed and no approach already running.
		if (!hatch.IsOpen && (bool)roomState["talkedToNymphs"] && !approachingHatch)
		{
			approachingHatch = true;
			StartCoroutine(hatch.Open());
			// The men walk to the three hatch slots while the camera pans to the origin. WalkTo is
			// given EnterHatch and StopApproachingHatch as its two coroutines.
			StartCoroutine(burlyMen.WalkTo(burlyHatchWaypoints, EnterHatch(), StopApproachingHatch(), false, true, false));
			StartCoroutine(burlyMask.PanCameraTo(Vector2.zero, true));
		}
	}

	// Debug
	private void DebugOptions()
	{
		if (talkedToNymphs)
		{
			// movedBurlyMen is forced along with talkedToNymphs, because the nymph and Update
			// paths expect that state once the nymphs are met.
			roomState["movedBurlyMen"] = talkedToNymphs;
			roomState["talkedToNymphs"] = talkedToNymphs;
		}
		
		if (pickedUpBarrels)
		{
			roomState["pickedUpBarrels"] = pickedUpBarrels;
		}
	}
	
	/* Events */
	
	// Analytics
	private void SendAnalyticsEvent()
	{
		// Collects the barrel and exit flags from this room, from stateMan.VisitedPaths and from
		// the WhaleHatch room state, and sends them as "exitedWhale". Only the end of the wait
		// scene calls this.
		analyticsEventData = new Dictionary<string, object>()
		{
			{"discussedBarrels", roomState["discussedBarrels"]},
			{"pickedUpBarrels", roomState["pickedUpBarrels"]},
			{"talkedToNymphsAboutBarrels", stateMan.VisitedPaths["talkedToNymphsAboutBarrels"]},
			{"discussedExitWithBarrels", stateMan.GetValue("WhaleHatch", "discussedExitWithBarrels")},
			{"discussedExitWithoutBarrels", stateMan.GetValue("WhaleHatch", "discussedExitWithoutBarrels")},
			{"hatchWithBarrels", stateMan.GetValue("VisitedPaths", "hatchWithBarrels")},
			{"hatchNoBarrels", stateMan.GetValue("VisitedPaths", "hatchNoBarrels")}
		};
		
		stateMan.AnalyticsEvent("exitedWhale", analyticsEventData);
	}
	
	// Narrative
	protected override IEnumerator EnterNarrative()
	{
		// Water and drops fade out alongside the base transition; only the base coroutine is
		// awaited.
		StartCoroutine(water.FadeOut(defaultFadeTime));
		StartCoroutine(waterDrops.FadeOut(defaultFadeTime));
		yield return StartCoroutine(base.EnterNarrative());
	}
	
	protected override IEnumerator ExitNarrative()
	{
		// Undoes EnterNarrative: water and drops fade back in while the base exit runs.
		StartCoroutine(water.FadeIn(0.5f, defaultFadeTime));
		StartCoroutine(waterDrops.FadeIn(defaultFadeTime));
		yield return StartCoroutine(base.ExitNarrative());
	}
	
	// Fire
	private IEnumerator FaceLight()
	{
		// Set first so the next frame's Update doesn't start this again. The right man turns at
		// once and the centre man after the stagger from PauseBetweenBurlyMen.
		facingLight = true;
		burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Right);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.7333f));
		burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right);
	}
	
	// Linger
	private IEnumerator SwayWater()
	{
		float swayExtent = 0.25f; // water's max rotation for both sway directions
		float maxSway = swayExtent * 2.0f; // the max possible sway of water
		float minSwayTime = 2f;
		float maxSwayTime = 3f;
		
		// randomize initial water position
		float swayAmount = Random.Range(-swayExtent, swayExtent);
		water.LocalRotation2D = swayAmount;
		
		while (true)
		{
			// randomize how far it can swing in the other direction
			if (swayAmount >= 0f)
			{
				swayAmount = Random.Range(-swayAmount, -maxSway);
			}
			else
			{
				swayAmount = Random.Range(-swayAmount, maxSway);
			}
			
			float swayTime = Random.Range(minSwayTime, maxSwayTime);

			// Each swing takes 2 to 3 seconds and is awaited before the next is chosen.
			yield return StartCoroutine(water.RotateBy(swayAmount, swayTime, burlyCurves.EaseInOut));
		}
	}
	
	private IEnumerator MoveToFire()
	{
		// Input stays off for the whole move, which also stops Update from starting this again
		// mid-walk.
		inputMan.DisableInput();
		facingLeft = false;
		StartCoroutine(burlyMen.FaceRight(true, false));
		yield return StartCoroutine(burlyMask.MoveToWaypoint("Fire"));
		inputMan.EnableInput();
	}
	
	// Randomize Cod Positions
	private void RandomizeCodStartPositions()
	{
		// For example, with foregroundCodXBoundaries.x at -800 the foreground cod starts somewhere
		// in [-550, -250]. The second background cod is centred on x 0. This needs at least one
		// foreground cod and two background cod.
		foregroundCod[0].X = (0.5f * foregroundCodXBoundaries.x) + Random.Range(codMinXModifier, codMaxXModifier);
		RandomlyFlipCod(foregroundCod);
		backgroundCod[0].X = (0.75f * backgroundCodXBoundaries.x) + Random.Range(codMinXModifier, codMaxXModifier);
		backgroundCod[1].X = Random.Range(codMinXModifier, codMaxXModifier);
		RandomlyFlipCod(backgroundCod);
	}
	
	private void RandomlyFlipCod(Cod[] codGroup)
	{
		for (int i = 0; i < codGroup.Length; i++)
		{
			// The int overload of Random.Range excludes its maximum, so this yields 0 or 1 and
			// each cod flips with even odds.
			if (Random.Range(0, 2) == 1) // randomly flip some of them
			{
				codGroup[i].Flip();
			}
		}
	}
	
	// Move the Foreground Cod
	private IEnumerator MoveForegroundCod(Cod cod)
	{
		// randomly flip the cod if its x position is inside of its bounds
		if (((cod.LocalScale.x < 0f) && (cod.X > (foregroundCodXBoundaries.y - cod.StrokeDistance))) || ((cod.LocalScale.x > 0f) && (cod.X < (foregroundCodXBoundaries.x + cod.StrokeDistance)))) // currently facing left AND at right edge OR currently facing right AND at left edge
		{
			cod.Flip();
		}
		
		Vector2 destPosition;
			
		// move the cod towards the edge it's facing
		if (cod.LocalScale.x < 0f) // facing left
		{
			destPosition = new Vector2(foregroundCodXBoundaries.y, cod.Y);
		}
		else // facing right
		{
			destPosition = new Vector2(foregroundCodXBoundaries.x, cod.Y);
		}
		
		yield return StartCoroutine(cod.ScurryTo(destPosition));
	}
	
	// Hasty beard torch
	private void GiveHastyBeardTorch()
	{
		// Fixes the marching order with Hasty first and stops the mask from randomizing it; that
		// same flag is passed to the WalkTo calls in Update.
		burlyMen.HastyBeard.SetAnimatorBool("HasTorch", true);
		burlyMen.SetBurlyOrder(BurlyMen.Order.HastyBraveSteady);
		burlyMask.randomizeBurlyMen = false;
	}

	// Hasty beard torch audio
	private void AddTorchAudio()
	{
		// Each call adds a new AudioSource to HastyBeard. It is registered with sfxMan so
		// DestroyTorch can unregister it.
		torch = burlyMen.HastyBeard.gameObject.AddComponent<AudioSource>();
		sfxMan.RegisterChannel(torch);
		
		torch.clip = sfxTorch;
		torch.playOnAwake = true;
		torch.loop = true;
		torch.volume = 0.2f;
		// No doppler shift, linear fade to silence at 1365.5 units, and a spatial blend of 0.75,
		// so the sound is mostly positional. Play is called explicitly because the component is
		// added at runtime.
		torch.dopplerLevel = 0f;
		torch.maxDistance = 1365.5f;
		torch.rolloffMode = AudioRolloffMode.Linear;
		torch.spatialBlend = 0.75f;
		torch.Play();
	}
	
	// Hasty beard torch audio removal
	private void DestroyTorch()
	{
		// Unregistered before the component is destroyed. The torch also comes off Hasty's
		// animator.
		sfxMan.RemoveChannel(torch);
		Destroy(torch);
		burlyMen.HastyBeard.SetAnimatorBool("HasTorch", false, false);
	}

	// Mask effects
	private IEnumerator ScaleMaskDuringFirePoof()
	{
		// Input is off for the whole effect. The mask shrinks to a quarter over the fire while the
		// screen fills with the mask colour and the inner masks fade, then it returns to the
		// origin at full scale while the colour clears and the inner masks settle at 0.25.
		inputMan.DisableInput();

		// make sure mask is small
		if (!burlyMask.AtMin)
		{
			burlyMask.SetToMin();
		}

		StartCoroutine(fire.Poof());
		StartCoroutine(burlyMask.FadeInFullScreenColor(burlyMask.MaskColor, 0.6f));
		StartCoroutine(maskLeft.InnerMask.FadeOut(0.6f));
		StartCoroutine(maskRight.InnerMask.FadeOut(0.6f));
		yield return StartCoroutine(burlyMask.MoveAndScaleTo(firePoofMaskPosition, firePoofMaskScale, 0.3f));
		StartCoroutine(burlyMask.FadeOutFullScreenColor(0.4f));
		StartCoroutine(maskLeft.InnerMask.FadeTo(0.25f, 0.4f));
		StartCoroutine(maskRight.InnerMask.FadeTo(0.25f, 0.4f));
		yield return StartCoroutine(burlyMask.MoveAndScaleTo(Vector2.zero, Vector2.one, 0.4f));
		inputMan.EnableInput();
	}

	// Stop Approaching Hatch
	private IEnumerator StopApproachingHatch()
	{	
		// The guard clears right away. The hatch closes only after its opening animation, started
		// by the tap, has finished.
		approachingHatch = false;
		
		// wait for the hatch to be fully open before closing
		while (hatch.IsAnimating)
		{
			yield return null;
		}
		
		StartCoroutine(hatch.Close());
		yield return null;
	}
	
	// Barrels
	private IEnumerator PickUpBarrels()
	{
		// The guard makes repeated calls harmless.
		if (!(bool)roomState["pickedUpBarrels"])
		{
			barrels.PlayPickUpSound();
			barrels.Hide();
			burlyMen.ShowBarrels();
			roomState["pickedUpBarrels"] = true;
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Skipped when nothing is carried, so a repeated tap can't play the drop a second time.
	/// </summary>
	private IEnumerator DropBarrels()
	{
		if ((bool)roomState["pickedUpBarrels"])
		{
			barrels.PlayDropSound();
			barrels.Show();
			barrels.PlayAnimation("Barrels-PutBack");
			burlyMen.HideBarrels();
			roomState["pickedUpBarrels"] = false;
		}
		
		yield return null;
	}
	
	// Dialogue
	private IEnumerator ApproachFire()
	{
		inputMan.DisableInput();
		// Set before the walk so Update's first-approach check can never fire again.
		roomState["movedBurlyMen"] = true;
		burlyMask.controllingBurlyMen = true;
		burlyMask.snapBurlyMenToWaypoints = true;
		// The mask drives the men and snaps them to the fire slots, in Hasty-Steady-Brave order,
		// only for this walk.
		yield return StartCoroutine(burlyMask.MoveToWaypoint("Fire", BurlyMen.Order.HastySteadyBrave));
		burlyMask.controllingBurlyMen = false;
		burlyMask.snapBurlyMenToWaypoints = false;
		inputMan.EnableInput();
	}
	
	// Enter Hatch
	private IEnumerator EnterHatch()
	{
		inputMan.DisableInput();
		// Waits for the camera pan and the hatch sound started by OnTouch_Hatch before loading.
		yield return StartCoroutine(camera.WaitForMoveToFinish());
		
		while (hatch.IsPlayingAudio)
		{
			yield return null;
		}
		
		// The men are kept across the load, so Hasty's torch source comes through the hatch with him.
		DontDestroyOnLoad(burlyMen.gameObject);
		stateMan.LoadAndActivateRoom("Whale Hatch");
	}
	
	// Enter (Main Menu)
	private void EnterFromMainMenu()
	{
		if ((bool)roomState["movedBurlyMen"])
		{
			// On this path torch is already set whenever OnEnter gave Hasty the torch, meaning the
			// nymphs were met. Otherwise later adventures hand it over here.
			PositionMenAroundFire();
			
			if (torch != null) // came from hatch
			{
				StartCoroutine(burlyMen.HastyBeard.FadeInSound(torch, 2f));
			}
			else if (stateMan.NumAdventures > 1)
			{
				GiveHastyBeardTorch();
				AddTorchAudio();
				StartCoroutine(burlyMen.HastyBeard.FadeInSound(torch, 2f));
			}
		}
		else
		{
			PlaceMenAtArrivalPositions();
		}
		
		// Play Audio
		StartCoroutine(mxMan.FadeIn(mxWhaleInterior, mxMan.DefaultVolume, defaultFadeTime, true));
		mxMan.Play(mxWhaleHatch, 0f, true);
		StartCoroutine(fire.FadeInSound(defaultFadeTime));
		StartCoroutine(mxMan.FadeIn(sfxWhaleAmbience, 0.25f, defaultFadeTime, true));
		
		burlyMask.EnableWaypointSnapping();
		inputMan.EnableInput();
	}
	
	// Enter From Hatch
	private void EnterFromHatch()
	{
		// Camera and men are placed where the hatch walk left them: the camera at the origin and
		// the men on the hatch slots. The hatch starts open and then closes.
		camera.Position2D = Vector2.zero;
		burlyMen.SetPositions(burlyHatchWaypoints, false, false);
		hatch.OpenState();
		fire.PlayAudio();
		StartCoroutine(hatch.Close());
		
		inputMan.EnableInput();
	}
	
	// Wait Narrative
	private IEnumerator StartWaitNarrative()
	{
		// The handle is kept so ExitWaitNarrative can stop the scene. This wrapper finishes after
		// one frame, so MoveToWaypoint doesn't wait for the scene itself.
		ieSceneWaitNarrative = Scene_WaitNarrative();
		StartCoroutine(ieSceneWaitNarrative);
		yield return null;
	}
	
	private IEnumerator ExitWaitNarrative()
	{
		// Undoes the setup done by Scene_WaitNarrative, in roughly reverse order: dialogue fades,
		// the nymphs resume swaying, the blink mask goes away and the water, cod and inner masks
		// fade back.
		inputMan.DisableInput();
		burlyMask.StopMovementPrompt();
		
		if (ieSceneWaitNarrative != null)
		{
			StopCoroutine(ieSceneWaitNarrative);
			ieSceneWaitNarrative = null;
		}
		
		inNymphWaitNarrative = false;
		StartCoroutine(dxMan.FadeDX());
		StartSwaying();
		maskBlink.Disable();
		StartCoroutine(water.FadeIn(0.5f, defaultFadeTime));
		StartCoroutine(waterDrops.FadeIn(defaultFadeTime));
		StartCoroutine(floorOverlay.FadeOut(defaultFadeTime));
		StartCoroutine(foregroundCod[0].FadeIn(defaultFadeTime));
		StartCoroutine(backgroundCod[0].FadeIn(defaultFadeTime));
		StartCoroutine(backgroundCod[1].FadeIn(defaultFadeTime));
		StartCoroutine(maskLeft.InnerMask.FadeTo(0.25f, defaultFadeTime));
		StartCoroutine(maskRight.InnerMask.FadeTo(0.25f, defaultFadeTime));
		
		// Pan back to fire
		Vector2 destPoint = new Vector2(burlyMask.CameraWaypoints["Fire"].x + (1.25f * maskLeft.MaxPosition.x), 0f);
		burlyMen.WalkOnPath = true;
		StartCoroutine(burlyMen.WalkTo(destPoint.x, false, true, false));
		StartCoroutine(camera.PanAndZoomTo(destPoint, camera.NormalZoomSize, burlyMen.MoveTime));
		// The men walk, the camera pans back to normal zoom over burlyMen.MoveTime, and the mask
		// returns to the origin at full scale. Only the mask move is awaited, then the walk.
		yield return StartCoroutine(burlyMask.MoveAndScaleTo(Vector2.zero, Vector2.one, camera.MoveTime, true));
		
		// Wait for the burly men to finish walking.
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

		// Var resets
		frontNymph.EnableCollider();
		leftBackNymph.EnableCollider();
		rightBackNymph.EnableCollider();
		fire.EnableCollider();
		dxMan.InitialVisibleCharacters = 0;
		dxMan.ScriptedAdvance = false;
		dxMan.ManualAdvance = false;
		dxMan.WillShowIcon = true;
		
		// Give back control over the character
		burlyMask.controllingBurlyMen = true;
		burlyMask.controllingCamera = true;
		
		inputMan.EnableInput();
	}
	
	private IEnumerator WaitForNonMaskTap()
	{
		// wait for touch end
		while ((inputMan.InputPhase != TouchPhase.Ended) || burlyMask.CapturedTouch)
		{
			yield return null;
		}
		
		dxMan.Clear();
	}
	
	// Nymph Sway
	private void SwayNymphs()
	{
		leftBackNymph.Sway();
		rightBackNymph.Sway();
		frontNymph.Sway();
	}
	
	private void StartSwaying()
	{
		// The handle is kept so StopSwayingNymphs can cancel the delayed start.
		ieStartSwayingAfterBeat = StartSwayingAfterBeat();
		StartCoroutine(ieStartSwayingAfterBeat);
	}
	
	private IEnumerator StartSwayingAfterBeat()
	{
		// wait until they're all in rest mode
		while (!leftBackNymph.IsAnimatorState("Rest")
			   || !rightBackNymph.IsAnimatorState("Rest")
			   || !frontNymph.IsAnimatorState("Rest"))
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(0.75f); // sway just a little after they get to rest mode
		SwayNymphs();
	}
	
	private IEnumerator StopSwayingNymphs()
	{
		// Cancelling the pending start first stops a delayed SwayNymphs from firing after the stop
		// below.
		if (ieStartSwayingAfterBeat != null)
		{
			StopCoroutine(ieStartSwayingAfterBeat);
			ieStartSwayingAfterBeat = null;
		}
		
		StartCoroutine(leftBackNymph.StopSwaying());
		StartCoroutine(rightBackNymph.StopSwaying());
		StartCoroutine(frontNymph.StopSwaying());
		
		// wait until they're all the way back on screen and in rest mode before continuing
		while (!leftBackNymph.IsAnimatorState("Rest")
			   || !rightBackNymph.IsAnimatorState("Rest")
			   || !frontNymph.IsAnimatorState("Rest"))
		{
			yield return null;
		}
	}
	
	// Burly Men
	private void PlaceMenAtArrivalPositions()
	{
		// WalkOnPath is off only while the arrival positions are set and the facings assigned,
		// then turned back on: the left man faces right, the other two face left.
		burlyMen.WalkOnPath = false;
		burlyMen.SetPositions(initialBurlyWaypoints, false, false);
		burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
		burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left);
		burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
		burlyMen.WalkOnPath = true;
	}
	
	private void PositionMenAroundFire()
	{
		burlyMen.HastyBeard.Position2D = burlyMask.BurlyWaypoints["Fire"][2];
		// SteadyBeard takes slot 0 or 1 at random, BraveBeard the other, and HastyBeard always
		// takes slot 2.
		int randomInt = Random.Range(0, 2);
		// For example, randomInt 1 puts Steady on slot 1 and Brave on slot 0.
		burlyMen.SteadyBeard.Position2D = burlyMask.BurlyWaypoints["Fire"][randomInt];
		
		if (randomInt == 1)
		{
			burlyMen.BraveBeard.Position2D = burlyMask.BurlyWaypoints["Fire"][0];
		}
		else
		{
			burlyMen.BraveBeard.Position2D = burlyMask.BurlyWaypoints["Fire"][1];
		}
	}

	/* Narrative Scenarios */

	// Whale Intro
	private IEnumerator Scene_WhaleIntro()
	{
		// The screen is filled with colour before anything moves, so the placement below happens
		// out of sight.
		burlyMask.FillScreenWithColor();
		burlyMen.Enable();
		fire.PauseSound();
		StartCoroutine(mxMan.FadeIn(sfxWhaleAmbience, 0.25f, 4f, true));
		
		// The track left playing from the previous room fades out over 4 seconds: the attack music
		// on a first adventure, the sailing music otherwise.
		if (stateMan.FirstAdventure)
		{
			StartCoroutine(mxMan.FadeOut(mxWhaleAttack, 4f, true, true));
		}
		else
		{
			StartCoroutine(mxMan.FadeOut(mxSetSailForAdventure_Full, 4f, true, true));
		}
		
		// First time
		if (stateMan.FirstAdventure)
		{
			PlaceMenAtArrivalPositions();
			yield return StartCoroutine(dxMan.SayScene("Whale Intro"));
		}
		else // replay
		{
			PositionMenAroundFire();
			
			// From the second adventure on, the nymph intro is skipped outright: Hasty gets the
			// torch and talkedToNymphs is set here.
			if (stateMan.NumAdventures > 1)
			{
				GiveHastyBeardTorch();
				AddTorchAudio();
				StartCoroutine(burlyMen.HastyBeard.FadeInSound(torch, 4f));
				burlyMask.controllingBurlyMen = true;
				roomState["talkedToNymphs"] = true;
			}
		}
		
		StartCoroutine(fire.FadeInSound(4f));
		StartCoroutine(mxMan.FadeIn(mxWhaleInterior, 4f, true));
		mxMan.Play(mxWhaleHatch, 0f, true);
		
		// The reveal fades over 2 seconds, and only then do snapping and input return.
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(2f));
		burlyMask.EnableWaypointSnapping();
		inputMan.EnableInput();
		
		yield return new WaitForSeconds(2f);
		// At least 4 seconds (2 of fade plus 2 of wait) have passed since the 4-second fade-out
		// above started.
		mxMan.EmptyChannel(mxWhaleAttack);
	}
	
	// Nymphs Introduction (First Time Meeting)
	private IEnumerator Scene_NymphsIntroNarrative()
	{
		inputMan.DisableInput();

		yield return StartCoroutine(EnterNarrative());
		// Not awaited, so the camera rises while the nymphs stop swaying.
		StartCoroutine(camera.PanTo(new Vector2(camera.X, 146.5f))); // last # is nymph offset to center them on cam
		yield return StartCoroutine(StopSwayingNymphs());
		
		yield return StartCoroutine(rightBackNymph.TurnLeft());
		yield return StartCoroutine(dxMan.Say("NYMP_0001"));
		yield return StartCoroutine(rightBackNymph.TurnRight());
		yield return StartCoroutine(dxMan.Say("NYMP_0002"));
		yield return StartCoroutine(dxMan.Say("NYMP_0003"));
		// A line is started without waiting, animation waits for the line's pause, and
		// WaitForLineToFinish brings both back in step. The same pattern is used below to time
		// gestures and nods.
		StartCoroutine(dxMan.Say("NYMP_0004"));
		yield return StartCoroutine(dxMan.WaitForPause());
		yield return StartCoroutine(frontNymph.Turn());
		StartCoroutine(frontNymph.DoubleNod());
		yield return StartCoroutine(leftBackNymph.DoubleNod());
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(dxMan.Say("NYMP_0005"));
		yield return StartCoroutine(dxMan.Say("NYMP_0006"));
		StartCoroutine(dxMan.Say("NYMP_0007"));
		yield return StartCoroutine(dxMan.WaitForPause());
		StartCoroutine(frontNymph.GestureExtend());
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		StartCoroutine(frontNymph.GestureRetract());
		
		yield return StartCoroutine(dxMan.Say("NYMP_0008"));
		yield return StartCoroutine(frontNymph.TurnLeft());
		yield return StartCoroutine(dxMan.Say("NYMP_0009"));
		yield return StartCoroutine(frontNymph.TurnRight());
		yield return StartCoroutine(dxMan.Say("NYMP_0010"));
		StartCoroutine(dxMan.Say("NYMP_0011"));
		StartCoroutine(leftBackNymph.Nod());
		yield return new WaitForSeconds(0.1f);
		StartCoroutine(frontNymph.Nod());
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(rightBackNymph.Nod());
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(dxMan.Say("NYMP_0012"));
		SwayNymphs();
		
		yield return StartCoroutine(dxMan.Say("NYMP_0013"));
		StartCoroutine(StopSwayingNymphs());
		StartCoroutine(dxMan.Say("NYMP_0014", true));
		// Hasty steps out by (+275, +113), takes the torch, then walks back to fire slot 2, the
		// same slot PositionMenAroundFire gives him.
		yield return StartCoroutine(burlyMen.HastyBeard.WalkTo(new Vector2(burlyMen.HastyBeard.X + 275f, burlyMen.HastyBeard.Y + 113f)));
		yield return new WaitForSeconds(0.1f);
		GiveHastyBeardTorch();
		AddTorchAudio();
		yield return StartCoroutine(burlyMen.HastyBeard.WalkTo(burlyMask.BurlyWaypoints["Fire"][2], burlyMen.HastyBeard.FaceRight(true)));
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(camera.PanTo(new Vector2(camera.X, 0f)));
		
		yield return StartCoroutine(ExitNarrative());
		StartSwaying();
		// Flags are set only once the scene has finished, so later taps choose the barrel or wait
		// scenes.
		roomState["talkedToNymphs"] = true;
		burlyMask.controllingBurlyMen = true;
		burlyMask.EnableWaypointSnapping();
		inputMan.EnableInput();
	}
	
	// Nymphs Introduction Replay - When player has already met nymphs once before
	private IEnumerator Scene_NymphsIntroReplayNarrative()
	{
		inputMan.DisableInput();

		yield return StartCoroutine(EnterNarrative());
		StartCoroutine(camera.PanTo(new Vector2(camera.X, 146.5f))); // last # is nymph offset to center them on cam
		yield return StartCoroutine(StopSwayingNymphs());
		
		yield return StartCoroutine(rightBackNymph.TurnLeft());
		yield return StartCoroutine(dxMan.Say("NYRP_0001"));
		yield return StartCoroutine(rightBackNymph.TurnRight());
		yield return StartCoroutine(dxMan.Say("NYRP_0002"));
		StartCoroutine(dxMan.Say("NYRP_0003"));
		yield return StartCoroutine(dxMan.WaitForPause());
		yield return StartCoroutine(frontNymph.Turn());
		StartCoroutine(frontNymph.DoubleNod());
		yield return StartCoroutine(leftBackNymph.DoubleNod());
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(rightBackNymph.TurnLeft());
		yield return StartCoroutine(dxMan.Say("NYRP_0004", true));
		StartCoroutine(rightBackNymph.TurnRight());

		// The torch hand-over is skipped when Hasty already has one, as on the later-adventure
		// intro path.
		if (torch == null)
		{
			yield return StartCoroutine(burlyMen.HastyBeard.WalkTo(new Vector2(burlyMen.HastyBeard.X + 275f, burlyMen.HastyBeard.Y + 113f)));
			yield return new WaitForSeconds(0.1f);
			GiveHastyBeardTorch();
			AddTorchAudio();
			yield return StartCoroutine(burlyMen.HastyBeard.WalkTo(burlyMask.BurlyWaypoints["Fire"][2], burlyMen.HastyBeard.FaceRight(true)));
		}
		
		yield return StartCoroutine(camera.PanTo(new Vector2(camera.X, 0f)));
		
		yield return StartCoroutine(ExitNarrative());
		StartSwaying();
		roomState["talkedToNymphs"] = true;
		burlyMask.controllingBurlyMen = true;
		burlyMask.EnableWaypointSnapping();
		inputMan.EnableInput();
	}
	
	// Nymphs - Wait Narrative
	private IEnumerator Scene_WaitNarrative()
	{
		inputMan.DisableInput();
		// The mask stops driving the men and the camera until ExitWaitNarrative gives control
		// back.
		burlyMask.controllingBurlyMen = false;
		burlyMask.controllingCamera = false;

		// Disable nymph colliders so taps on them are ignored
		frontNymph.DisableCollider();
		leftBackNymph.DisableCollider();
		rightBackNymph.DisableCollider();
		fire.DisableCollider();
		
		// Raised only after the colliders are off, so no nymph or fire tap can slip in.
		inNymphWaitNarrative = true;
		
		// Ensure mask is small
		if (!burlyMask.AtMin)
		{
			yield return StartCoroutine(burlyMask.CoContractToMin());
		}
		
		Vector2 cameraWaitNarrativeWaypoint = new Vector2(camera.X, -671f);
		// The camera drops to y -671 and zooms to 2.154 times its normal size over 1.333 seconds.
		// The fades below are timed with camera.MoveTime, read after this pan starts.
		StartCoroutine(camera.PanAndZoomTo(cameraWaitNarrativeWaypoint, camCloseSizeMultiplier * camera.NormalZoomSize, 1.333f));
			
		// Water, foreground stuff
		StartCoroutine(water.FadeOut(camera.MoveTime));
		StartCoroutine(waterDrops.FadeOut(camera.MoveTime));
		StartCoroutine(floorOverlay.FadeIn(camera.MoveTime));
		StartCoroutine(foregroundCod[0].FadeOut(camera.MoveTime));
		StartCoroutine(backgroundCod[0].FadeOut(camera.MoveTime));
		StartCoroutine(backgroundCod[1].FadeOut(camera.MoveTime));
		StartCoroutine(maskLeft.InnerMask.FadeOut(camera.MoveTime));
		StartCoroutine(maskRight.InnerMask.FadeOut(camera.MoveTime));
		StartCoroutine(burlyMask.ScaleToMatchCameraZoom(camCloseSizeMultiplier * camera.NormalZoomSize, camera.MoveTime));
		StartCoroutine(burlyMen.FaceRight(true, true));
		
		// Ensure mask is centered
		yield return StartCoroutine(burlyMask.MoveTo(maskHighWaypoint, camera.MoveTime, false));
		
		// Stop nymph swaying
		yield return StartCoroutine(StopSwayingNymphs());
		
		// Nymphs
		// Check if already finished troll dream
		if ((bool)stateMan.VisitedPaths["outwittedTroll"] || (bool)stateMan.VisitedPaths["tossedByTroll"])
		{
			currentWaitDX = waitReplayNarrativeDX;
		}
		else // first time waiting w/nymphs
		{
			currentWaitDX = waitNarrativeDX;
		}
			
		// Start revealing text
		yield return StartCoroutine(dxMan.Say(currentWaitDX[0]));
			
		// Nymph 1
		yield return StartCoroutine(leftBackNymph.TurnLeft());
		yield return StartCoroutine(dxMan.Say(currentWaitDX[1]));
		StartCoroutine(leftBackNymph.TurnRight());
		yield return StartCoroutine(dxMan.Say(currentWaitDX[2]));
		yield return null;

		// Start short countdown
		dxMan.ScriptedAdvance = true;
		dxMan.WillShowIcon = false;
		burlyMask.StartMovementPrompt(2.75f);

		inputMan.EnableInput();
			
		// Format the Nymphy text
		StartCoroutine(dxMan.Say(currentWaitDX[3]));
		yield return StartCoroutine(dxMan.WaitForCompleteLine());
		
		// Wait for movement tutorial to end
		yield return new WaitForSeconds(2f);
		dxMan.ManualAdvance = true;
		yield return null;
		
		// Special DX for English
		if (burlyEngine.SystemLanguage == SystemLanguage.English)
		{
			dxMan.InitialVisibleCharacters = 57;
			StartCoroutine(dxMan.Say(currentWaitDX[4]));
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			yield return new WaitForSeconds(2f);
			dxMan.ManualAdvance = true;
			yield return null;
			StartCoroutine(dxMan.Say(currentWaitDX[5]));
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			yield return new WaitForSeconds(2f);
			dxMan.InitialVisibleCharacters = 0;
		}
		else
		{
			StartCoroutine(dxMan.Say(currentWaitDX[4]));
			dxMan.ScriptedAdvance = true;
			dxMan.ManualAdvance = true;
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			yield return new WaitForSeconds(2f);
			dxMan.ManualAdvance = true;
			yield return null;
			StartCoroutine(dxMan.Say(currentWaitDX[5]));
			dxMan.ScriptedAdvance = true;
			dxMan.ManualAdvance = true;
			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			yield return new WaitForSeconds(2f);
		}

		// Give back control over the character
		inputMan.DisableInput();
		dxMan.ScriptedAdvance = false;
		dxMan.ManualAdvance = false;
		dxMan.WillShowIcon = true;
		
		dxMan.Clear();
		burlyMask.StopTutorial();
		yield return StartCoroutine(burlyMask.CoContractToMin());

		// Override the mask scale a bit to ensure the eyes actually close in the blink.
		maskBlink.Enable();
		burlyMask.LocalScale = new Vector3(0.5f, 0.5f, burlyMask.LocalScale.z);
		
		// This compares array references, which tells the first-run set apart from the replay set.
		// Only the first run speaks its last two lines between blinks.
		if (currentWaitDX == waitNarrativeDX)
		{
			yield return StartCoroutine(maskBlink.CoPlayAnimation("Mask-Blink_01"));
			yield return StartCoroutine(dxMan.Say("WAIT_0007"));
			yield return StartCoroutine(maskBlink.CoPlayAnimation("Mask-Blink_01-Slow"));
			yield return StartCoroutine(dxMan.Say("WAIT_0008"));
			yield return StartCoroutine(maskBlink.CoPlayAnimation("Mask-Blink_02"));
		}
		else // replay
		{
			yield return StartCoroutine(maskBlink.CoPlayAnimation("Mask-Blink_01-Slow_Replay"));
			yield return new WaitForSeconds(1f);
			yield return StartCoroutine(maskBlink.CoPlayAnimation("Mask-Blink_02"));
		}
		
		// Audio
		StartCoroutine(burlyMen.HastyBeard.FadeOutSound(torch, 2.5f, false));
		StartCoroutine(fire.FadeOutSound(2.5f, false));
		StartCoroutine(mxMan.FadeOut(sfxWhaleAmbience, 2.5f, true, true));
		yield return StartCoroutine(mxMan.FadeOut(mxWhaleInterior, 2.5f, true, true));
		mxMan.EmptyChannel(mxWhaleHatch);
		
		// Cleanup
		DestroyTorch();
		
		SendAnalyticsEvent();
		
		// Switch to troll island
		stateMan.VisitedPaths["waitedWithNymphs"] = true;
		stateMan.VisitedScenes["Whale"] = true;
		stateMan.LoadAndActivateRoom("Troll Island");
	}
	
	// Barrels
	private IEnumerator Scene_BarrelNarrative()
	{
		inputMan.DisableInput();
		camera.ignoreBounds = true;
		
		// The barrels play their animation before the men are moved.
		yield return StartCoroutine(barrels.CoPlayAnimation(false));
		
		if (!burlyMask.AtWaypoint("Barrels"))
		{
			burlyMask.EnableWaypointSnapping();
			yield return StartCoroutine(burlyMask.MoveToWaypoint("Barrels"));
			// Also waits for the men, since the camera move can finish first.
			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		}

		burlyMen.HastyBeard.FaceDirection(Actor.Facing.Right);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
		
		if (!burlyMask.AtMin)
		{
			yield return StartCoroutine(burlyMask.CoContractToMin());
		}
		
		StartCoroutine(waterDrops.FadeOut(defaultFadeTime));
		StartCoroutine(maskLeft.InnerMask.FadeOut(defaultFadeTime));
		StartCoroutine(maskRight.InnerMask.FadeOut(defaultFadeTime));
		// The water is recoloured here instead of faded out. Calling base.EnterNarrative directly
		// skips this class's override, which would fade the water out.
		StartCoroutine(water.TransitionToColor(narrativeWaterColor, defaultFadeTime));
		
		yield return StartCoroutine(base.EnterNarrative());
		
		// Full narrative on a first adventure or if never discussed, the alt replay if the draug
		// race was run either way, otherwise the plain replay.
		if (stateMan.FirstAdventure || !(bool)stateMan.VisitedPaths["discussedBarrels"])
		{
			yield return StartCoroutine(dxMan.SayScene("Barrel Narrative"));
		}
		else if ((bool)stateMan.VisitedPaths["lostDraugRace"] || (bool)stateMan.VisitedPaths["wonDraugRace"])
		{
			yield return StartCoroutine(dxMan.SayScene("Barrel Narrative Alt Replay"));
		}
		else
		{
			yield return StartCoroutine(dxMan.SayScene("Barrel Narrative Replay"));
		}

		// Both flags are set: the room flag unlocks pickup in OnTouch_Barrels, and the global one
		// makes later adventures use the replay lines.
		roomState["discussedBarrels"] = true;
		stateMan.VisitedPaths["discussedBarrels"] = true;
		
		StartCoroutine(waterDrops.FadeIn(defaultFadeTime));
		StartCoroutine(maskLeft.InnerMask.FadeTo(0.25f, defaultFadeTime));
		StartCoroutine(maskRight.InnerMask.FadeTo(0.25f, defaultFadeTime));
		StartCoroutine(water.TransitionToColor(normalWaterColor, defaultFadeTime));
		
		yield return StartCoroutine(base.ExitNarrative());
		inputMan.EnableInput();
	}

	// Nymphs - Barrel Conversation Story
	private IEnumerator Scene_BarrelNymphNarrative()
	{
		inputMan.DisableInput();

		yield return StartCoroutine(EnterNarrative());
		StartCoroutine(camera.PanTo(new Vector2(camera.X, 146.5f))); // last # is nymph offset to center them on cam
		yield return StartCoroutine(StopSwayingNymphs());
		yield return StartCoroutine(rightBackNymph.TurnLeft());
		StartCoroutine(dxMan.Say("BANY_0001"));
		yield return StartCoroutine(dxMan.WaitForPause());
		yield return StartCoroutine(rightBackNymph.Duck());
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(dxMan.Say("BANY_0002"));
		yield return StartCoroutine(frontNymph.TurnLeft());
		yield return StartCoroutine(dxMan.Say("BANY_0003"));
		yield return StartCoroutine(frontNymph.TurnRight());
		yield return StartCoroutine(dxMan.Say("BANY_0004", true));
		yield return StartCoroutine(camera.PanTo(new Vector2(camera.X, 0f)));
		
		yield return StartCoroutine(ExitNarrative());
		StartSwaying();
		// Recorded only after the scene, so later taps with barrels get the reprise.
		stateMan.VisitedPaths["talkedToNymphsAboutBarrels"] = true;
		inputMan.EnableInput();
	}

	// Nymphs - Barrel Conversation Story Reprise
	private IEnumerator Scene_BarrelNymphNarrativeReprise()
	{
		inputMan.DisableInput();

		yield return StartCoroutine(EnterNarrative());
		StartCoroutine(camera.PanTo(new Vector2(camera.X, 146.5f))); // last # is nymph offset to center them on cam
		yield return StartCoroutine(StopSwayingNymphs());
		yield return StartCoroutine(rightBackNymph.TurnLeft());
		// The whole reprise is one dialogue scene, with the right-back nymph turning before and
		// after it.
		yield return StartCoroutine(dxMan.SayScene("Barrel Nymph Reprise"));
		yield return StartCoroutine(rightBackNymph.TurnRight());
		yield return StartCoroutine(camera.PanTo(new Vector2(camera.X, 0f)));
		
		yield return StartCoroutine(ExitNarrative());
		StartSwaying();
		inputMan.EnableInput();
	}
}
