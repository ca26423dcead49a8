/*
 * Runs the fishing village room: the map intro on a first visit, free walking along the
 * waterfront, visits to the four interiors and the musician, and the boat departure that ends in
 * the whale attack. Start builds the seabirds and sets the scenery by adventure state, and OnEnter
 * picks an entry path from the previous room. Update then drives camera zoom and boat visibility
 * from the camera's x position while input is active. Touch handlers set the approach flags, start
 * walks and open doors, and the long Scene_ coroutines take over input until they finish, save
 * state or load the next room.
 */
using UnityEngine;
using System.Collections;

public class FishingVillage : Room {
	#region Persisted Debug Variables
	/// <summary>
	/// Debug toggles read only by DebugOptions in test builds; each one is written into saved state
	/// only when it is true.
	/// </summary>
	[SerializeField] private bool didMapNarrative = false;
	[SerializeField] private bool talkedToOldBeard = false;
	/// <summary>
	/// Count of seabirds InstantiateSeabirds creates; it is also the divisor for their spacing and
	/// the size of both seabird arrays.
	/// </summary>
	[SerializeField] private int numSeabirds = 0;
	[SerializeField] private float seabirdZ;
	[SerializeField] private float seabirdScale;
	/// <summary>
	/// Its bounds are cached in Start and the collider is then disabled, so it serves only as an
	/// area drawn in the editor.
	/// </summary>
	[SerializeField] private BoxCollider2D seabirdBoundsCollider;
	#endregion
	#region Gameobject Subscriptions
	/// <summary>
	/// OnEnter replaces bottle, map and texDXGradient with fresh instances before the map narrative
	/// uses them.
	/// </summary>
	[SerializeField] private Bottle bottle;
	[SerializeField] private Map map;
	[SerializeField] private Boat boat;
	[SerializeField] private SeaWater dockWaves;
	[SerializeField] private GameObject texDXGradient;
	[SerializeField] private Prop codRack;
	[SerializeField] private Prop musician;
	[SerializeField] private Door bakeryDoor;
	[SerializeField] private Door blacksmitheryDoor;
	[SerializeField] private ShedDoor chickenShedDoor;
	[SerializeField] private Door coffeeShopDoor;
	[SerializeField] private Seabird seabirdPrefab;
	/// <summary>
	/// Start replaces seagullFlock and whale with scene instances when the departure scenery is
	/// shown; Scene_WhaleAttack works on those instances.
	/// </summary>
	[SerializeField] private Prop seagullFlock;
	[SerializeField] private Prop whale;
	[SerializeField] private SeaWater water;
	[SerializeField] private Prop sun;
	[SerializeField] private GameObject fgCloudsArrival;
	[SerializeField] private GameObject fgCloudsDeparture;
	[SerializeField] private GameObject bgCloudsDeparture;
	#endregion
	#region Audio
	[SerializeField] private AudioClip sfxVillageAmbience;
	[SerializeField] private AudioClip mxBottle;
	[SerializeField] private AudioClip mxMapNarrative;
	[SerializeField] private AudioClip mxMapToVillage;
	[SerializeField] private AudioClip mxFishingVillage;
	[SerializeField] private AudioClip mxFlute;
	[SerializeField] private AudioClip mxRorbu;
	[SerializeField] private AudioClip mxSetSailForAdventure;
	[SerializeField] private AudioClip mxSetSailForAdventure_Full;
	[SerializeField] private AudioClip mxWhaleAttack;
	#endregion
	#region Room Waypoints
	/// <summary>
	/// Fraction of the camera's normal zoom size used for the close view; it also scales the burly
	/// men's walking speed in Start and the camera's move speed in Update.
	/// </summary>
	private float camCloseSizePercentage = 0.4f;
	private Vector2 camBoatCheckPosition = new Vector2(  79f, -256f);
	private Vector2 camNarrativePosition = new Vector2(-1810f, -459.5f);
	private Vector2 camWidePosition		 = new Vector2(   0f,    0f);
	private Vector2 camClosePosition	 = new Vector2( 221f, -121f);
	
	private float camDepartureSizePercentage = 1.63f;
	
	private float camMusicianSizePercentage = 0.375f;
	/// <summary>
	/// Set in Start from camClosePosition.y, so the wide musician view keeps the normal walking
	/// height.
	/// </summary>
	private Vector2 camMusicianPositionWide;
	private Vector2 camMusicianPositionCloseHigh = new Vector2(1098f, -192f);
	private Vector2 camMusicianPositionCloseLow = new Vector2(1098f, -144f);
	
	private float camDockApproachSizePercentage = 0.53f;
	private Vector2 dockLowerWaypoint = new Vector2(221f, -364f);
	private Vector2 dockUpperWaypoint = new Vector2(221f, -200.4f);
	/// <summary>
	/// Each burly man's final spot at the top of the dock, picked by his BurlyOrder entry.
	/// </summary>
	private Vector2[] startingUpperDockWaypoints = new Vector2[] {
		new Vector2(165.5f, -200.4f),
		new Vector2(221f, -200.4f),
		new Vector2(280.7f, -200.4f)
	};
	/// <summary>
	/// Spots at the foot of the dock, also picked by BurlyOrder; entry 2 is where HastyBeard always
	/// walks.
	/// </summary>
	private Vector2[] lowerDockWaypoints = new Vector2[] {
		new Vector2(175.5f, -364f),
		new Vector2(117.9f, -364f),
		new Vector2(233.1f, -364f)
	};
	private Vector2[] burlyMusicianWaypoints = new Vector2[] {
		new Vector2(1100f, -200.4f),
		new Vector2(1139.75f, -197.4f),
		new Vector2(1174.25f, -200.4f)
	};
	/// <summary>
	/// Matched by index with boatDepartureCameraWaypoints: the camera pans to entry i while the
	/// boat sails to entry i.
	/// </summary>
	private Vector2[] boatDepartureWaypoints = new Vector2[] {
		new Vector2(1625f, -313f),
		new Vector2(3250f, -130.75f),
		new Vector2(4000f, -130.75f)
	};
	private Vector2[] boatDepartureCameraWaypoints = new Vector2[] {
		new Vector2(1625f, 0f),
		new Vector2(3250f, 0f),
		new Vector2(4640f, 0f)
	};
	#endregion
	/*Private Variables*/
	#region Whale Arrival Zone Boundaries
	private float zoneCenter = 221f;
	
	/// <summary>
	/// Within zoneCenter ± innerZoneExtent the camera holds the dock zoom; between that and ±
	/// outerZoneExtent it blends toward the close zoom.
	/// </summary>
	private float innerZoneExtent = 300f;
	private float innerZoneLeftBound;
	private float innerZoneRightBound;
	
	private float outerZoneExtent = 850f;
	private float outerZoneLeftBound;
	private float outerZoneRightBound;
	#endregion
	#region Whale Arrivel Variables
	/// <summary>
	/// Width of the blend band on either side, 550 units with the values above; Update divides by
	/// it to get a 0..1 fraction.
	/// </summary>
	private float innerToOuterDistance;
	private float closeSize;
	private float wideSize;
	private float sizeChange;
	/// <summary>
	/// 1 at the inner zone edge and 0 at the outer edge, set each frame while the camera is in the
	/// blend band.
	/// </summary>
	private float pctTraveled;
	#endregion
	#region Map Narrative Variables
	/// <summary>
	/// Set by WatchBottleMusic once the bottle music has handed over to the map narrative music;
	/// Scene_MapNarrative reads it to choose which clip to crossfade from.
	/// </summary>
	private bool bottleMusicFinished = false;
	private System.Collections.IEnumerator coWatchBottleMusic;
	#endregion
	#region Boat Check Narrative Variables
	private Seabird[] seabirds;
	private Bounds seabirdBounds;
	private float[] seabirdXPositions;
	/// <summary>
	/// Boat z saved before the map narrative moves it onto layer 5, restored when the boat returns
	/// to the world.
	/// </summary>
	private float originalBoatZ;
	private float originalDockWavesZ;
	#endregion
	#region Talk to Old Beard Variables
	private bool hasTalkedToOldBeard = false;
	/// <summary>
	/// Water z saved while a musician narrative moves the water next to the dialogue overlay,
	/// restored by ExitMusicianNarrative.
	/// </summary>
	private float originalWaterZ;
	private Vector2 originalCameraPos;
	#endregion
	#region Interactions
	/// <summary>
	/// Guards so repeated taps don't start a second walk; they are cleared by StopApproachingDoor,
	/// StopApproachingMusician or EnterMusicianNarrative.
	/// </summary>
	private bool approachingDoor = false;
	private bool approachingMusician = false;
	
	private Vector2 originalDockColliderOffset;
	private Vector2 originalDockColliderSize;
	private Vector2 shortDockColliderSize;
	
	/// <summary>
	/// Door currently walked to; EnterRorbu reads it when the walk ends to know which room to load.
	/// </summary>
	private Door targetDoor;
	#endregion
	
	
	/*Properties*/
	private float CloseZoomSize { get { return camera.NormalZoomSize * camCloseSizePercentage; } }
	
	/*Unity Callbacks*/
	protected override void Start() {
		base.Start();
		// Built here because a field initializer can't refer to another instance field.
		camMusicianPositionWide = new Vector2(1098f, camClosePosition.y);
		
		// The bounds are read before disabling because Unity reports empty bounds for a disabled
		// collider.
		seabirdBounds = seabirdBoundsCollider.bounds;
		seabirdBoundsCollider.enabled = false;
		
		// Needs seabirdBounds from the line above to place and limit the birds.
		InstantiateSeabirds();
		if (burlyEngine.TestBuild) { DebugOptions(); }
		
		// Read once here; OnTouch_Boat and Scene_MusicianNarrative use this cached value rather
		// than asking state again.
		hasTalkedToOldBeard = (bool) stateMan.GetValue("CoffeeShop", "talkedToOldBeard");
		// Departure scenery (flock, whale, raised sun, departure clouds) appears once Old Beard
		// has been talked to or on any later adventure; otherwise only the arrival clouds remain.
		if (hasTalkedToOldBeard || !stateMan.FirstAdventure) {
			seagullFlock = Instantiate(seagullFlock);
			whale = Instantiate(whale);
			
			sun.Y += 120f;
			
			fgCloudsArrival.SetActive(false);
		} else {
			fgCloudsDeparture.SetActive(false);
			bgCloudsDeparture.SetActive(false);
		}
		
		// With center 221, inner extent 300 and outer extent 850 this gives an inner zone of
		// -79..521 and an outer zone of -629..1071.
		innerToOuterDistance = outerZoneExtent - innerZoneExtent;
		innerZoneLeftBound = zoneCenter - innerZoneExtent;
		innerZoneRightBound = zoneCenter + innerZoneExtent;
		outerZoneLeftBound = zoneCenter - outerZoneExtent;
		outerZoneRightBound = zoneCenter + outerZoneExtent;
		
		// Each tappable object routes its TouchListener to a handler here; the door handlers all
		// go through OnTouch_Door.
		boat.GetComponent<TouchListener>().OnTouch = OnTouch_Boat;
		bakeryDoor.GetComponent<TouchListener>().OnTouch = OnTouch_BakeryDoor;
		blacksmitheryDoor.GetComponent<TouchListener>().OnTouch = OnTouch_BlacksmitheryDoor;
		chickenShedDoor.GetComponent<TouchListener>().OnTouch = OnTouch_ChickenShedDoor;
		coffeeShopDoor.GetComponent<TouchListener>().OnTouch = OnTouch_CoffeeShopDoor;
		codRack.GetComponent<TouchListener>().OnTouch = OnTouch_CodRack;
		musician.GetComponent<TouchListener>().OnTouch = OnTouch_Musician;
		
		// Walking speed is scaled by the same fraction as the close zoom, so walkers and the close
		// camera move at the same scaled rate.
		burlyMen.MoveSpeed = camera.MoveSpeed * camCloseSizePercentage;
		burlyMen.SetFootsteps(footsteps);
		
		burlyMask.peekPastBounds = true;
	}
	
	protected override void OnEnter() {
		base.OnEnter();
		
		// Coming back from an interior or from Credits starts at the close zoom with the men at
		// the top of the dock and the village music fading back in.
		if (stateMan.PreviousRoom != null &&
		   (stateMan.PreviousRoom == "Bakery" || stateMan.PreviousRoom == "Blacksmithery" ||
		    stateMan.PreviousRoom == "ChickenShed" || stateMan.PreviousRoom == "CoffeeShop" ||
		    stateMan.PreviousRoom == "Credits")) {
			boat.SetSailsDown();
			// Only y is set here; each EnterFrom method then sets x to its door.
			camera.OrthographicSize = CloseZoomSize;
			camera.Y = camClosePosition.y;
			burlyMen.Y = dockUpperWaypoint.y;
			
			if (stateMan.PreviousRoom == "Credits") {
				StartMusic();
			}
			
			// Crossfades from the interior music to the village theme, while the line after jumps
			// the musician's audio to the flute channel's playback time so the two stay in step.
			StartCoroutine(mxMan.CrossFade(mxRorbu, mxFishingVillage, mxMan.DefaultVolume, true, 4f, false));
			StartCoroutine(musician.FadeInSound(4f));
			musician.AudioSource.time = mxMan.GetChannel(mxFlute).time;
			audio.Play();
			mxMan.Play(sfxVillageAmbience, 0.3f, true, true);
			
			if (stateMan.PreviousRoom == "Bakery") {
				EnterFromBakery();
			} else if (stateMan.PreviousRoom == "Blacksmithery") {
				EnterFromBlacksmithery();
			} else if (stateMan.PreviousRoom == "ChickenShed") {
				EnterFromChickenShed();
			} else if (stateMan.PreviousRoom == "CoffeeShop") {
				EnterFromCoffeeShop();
			} else if (stateMan.PreviousRoom == "Credits") {
				StartCoroutine(EnterFromCredits());
			}
		} else if (stateMan.FirstAdventure && !(bool) roomState["didMapNarrative"]) {
			bottle = Instantiate(bottle);
			map = Instantiate(map);
			texDXGradient = Instantiate(texDXGradient);
			StartCoroutine(Scene_MapNarrative());
		} else {
			boat.SetSailsDown();
			camera.OrthographicSize = camera.NormalZoomSize * camDockApproachSizePercentage;
			camera.Position2D = camClosePosition;
			burlyMen.Position2D = dockUpperWaypoint;
			StartCoroutine(mxMan.FadeIn(sfxVillageAmbience, 0.3f, defaultFadeTime, true));
			StartMusic();
			EnterFromMainMenu();
		}
	}
	
	protected override void Update() {
		base.Update();
		// The zone zoom runs only when the player can move and no scripted zoom is running, so it
		// can't fight scene camera moves.
		if (!camera.IsZooming && inputMan.InputActive) {
			closeSize = camera.NormalZoomSize * camCloseSizePercentage;
			wideSize = camera.NormalZoomSize * camDockApproachSizePercentage;
			
			// In the inner zone the boat is shown and the zoom is held at the dock-approach size.
			if (camera.X > innerZoneLeftBound && camera.X < innerZoneRightBound) {
				if (!boat.IsVisible) { boat.Show(); }
				if (!Mathf.Approximately(camera.OrthographicSize, wideSize)) { camera.MainCamera.orthographicSize = wideSize; }
			} else if (camera.X > outerZoneLeftBound && camera.X < outerZoneRightBound) {
				if (!boat.IsVisible) { boat.Show(); }
				// Example: camera at x = 800 gives (850 - 579) / 550 ≈ 0.49, so the size is close
				// + 0.49 × (wide − close), about 0.464 of the normal size with the default
				// percentages.
				pctTraveled = (outerZoneExtent - Mathf.Abs(zoneCenter - camera.X)) / innerToOuterDistance;
				sizeChange = wideSize - closeSize;
				
				camera.MainCamera.orthographicSize = closeSize + sizeChange * pctTraveled;
			} else {
				// Outside both zones the boat is hidden and the close zoom is kept.
				if (boat.IsVisible) { boat.Hide(); }
				if (!Mathf.Approximately(camera.OrthographicSize, closeSize)) { camera.MainCamera.orthographicSize = closeSize; }
			}
			
			// closeSize / NormalZoomSize equals camCloseSizePercentage, so this is a constant 0.4
			// of the standard speed whatever the current zoom.
			camera.MoveSpeed = camera.StandardMoveSpeed * (closeSize / camera.NormalZoomSize);
		}
	}
	
	protected override void OnExit() {
		base.OnExit();
		// Undoes the reduced speed set by Update so other rooms start at the standard camera
		// speed.
		camera.MoveSpeed = camera.StandardMoveSpeed;
	}
	
	/*TouchListener Event Handlers*/
	private void OnTouch_BakeryDoor(TouchInfo touch) { OnTouch_Door(bakeryDoor); }
	private void OnTouch_BlacksmitheryDoor(TouchInfo touch) { OnTouch_Door(blacksmitheryDoor); }
	private void OnTouch_Boat(TouchInfo touch) {
		// The whale attack plays if Old Beard has been talked to on the first adventure, after
		// more than one adventure, or on exactly one adventure once the Whale scene was visited;
		// otherwise the boat check scene plays.
		if ((stateMan.FirstAdventure && hasTalkedToOldBeard) ||
			(stateMan.NumAdventures > 1 || (stateMan.NumAdventures == 1 && (bool) stateMan.VisitedScenes["Whale"]))) {
			StartCoroutine(Scene_WhaleAttack());
		} else {
			StartCoroutine(Scene_BoatCheckNarrative());
		}
	}
	private void OnTouch_ChickenShedDoor(TouchInfo touch) { OnTouch_Door(chickenShedDoor); }
	private void OnTouch_CodRack(TouchInfo touch) { if (!codRack.IsAnimating) { codRack.PlayAnimation(false); } }
	private void OnTouch_Musician(TouchInfo touch) {
		// The musician narrative plays the first time; later taps play the shorter reprise. Both
		// clear approachingMusician through the walk's end callback.
		if (!approachingMusician) {
			approachingMusician = true;
			if (!(bool) roomState["talkedToMusician"]) {
				StartCoroutine(burlyMen.WalkTo(burlyMusicianWaypoints, Scene_MusicianNarrative(), StopApproachingMusician()));
			} else {
				StartCoroutine(burlyMen.WalkTo(burlyMusicianWaypoints, Scene_MusicianNarrativeReprise(), StopApproachingMusician()));
			}
			// The flag is checked again because the walk, started just above, runs up to its first
			// yield at once and may already have ended the approach.
			if (approachingMusician) { StartCoroutine(burlyMask.PanCameraTo(camMusicianPositionWide)); }
		}
	}
	private void OnTouch_CoffeeShopDoor(TouchInfo touch) { OnTouch_Door(coffeeShopDoor); }
	
	void OnTouch_Door(Door newTargetDoor) {
		if (!newTargetDoor.IsOpen) {
			// Switching doors: StopApproachingDoor clears approachingDoor before its first yield,
			// so the check below passes in this same call and the new approach starts at once.
			if (approachingDoor && targetDoor != newTargetDoor) { StartCoroutine(StopApproachingDoor(targetDoor)); }
			if (!approachingDoor) {
				approachingDoor = true;
				targetDoor = newTargetDoor;
				// The walk target uses the door's x for both arguments; when the walk ends,
				// EnterRorbu loads the room, and StopApproachingDoor closes the door.
				StartCoroutine(burlyMask.MoveToPoint(targetDoor.X, targetDoor.X, EnterRorbu(), StopApproachingDoor(targetDoor)));
				if (targetDoor != chickenShedDoor) {
					StartCoroutine(targetDoor.Open());
				} else {
					StartCoroutine(chickenShedDoor.Open());
				}
			}
		}
	}
	
	/*Private Methods*/
	private void DebugOptions() {
		// Only true values are written, so unticked debug boxes never reset real progress.
		if (didMapNarrative) { roomState["didMapNarrative"] = didMapNarrative; }
		if (talkedToOldBeard) { stateMan.SetValue("CoffeeShop", "talkedToOldBeard", talkedToOldBeard); }
	}
	private void SendAnalyticsEvent() {
		// Gathers choices made here and in the other village rooms, plus values from VisitedPaths,
		// into one departure event; it is sent just before Whale Interior loads.
		analyticsEventData = new System.Collections.Generic.Dictionary<string, object> {
			{ "talkedToMusician", roomState["talkedToMusician"] },
			{ "talkedToBaker", stateMan.GetValue("Bakery", "talkedToBaker") },
			{ "talkedToBlacksmith", stateMan.GetValue("Blacksmithery", "talkedToBlacksmith") },
			{ "numEggs", stateMan.VisitedPaths["numEggs"] },
			{ "numChicks", stateMan.VisitedPaths["numChicks"] },
			{ "talkedToCow", stateMan.VisitedPaths["talkedToCow"] },
			{ "bookOneLeaningLeft", stateMan.GetValue("CoffeeShop", "bookOneLeaningLeft") },
			{ "bookTwoLeaningLeft", stateMan.GetValue("CoffeeShop", "bookTwoLeaningLeft") },
			{ "bookThreeLeaningLeft", stateMan.GetValue("CoffeeShop", "bookThreeLeaningLeft") }
		};
		stateMan.AnalyticsEvent("departedVillage", analyticsEventData);
	}
	
	/// <summary>
	/// Unity's integer Random.Range excludes its maximum, so this gives -100 to 100.
	/// </summary>
	int PositionModifier() { return Random.Range(-100, 101); }
	
	float RandomSeabirdY() { return Random.Range(seabirdBounds.min.y, seabirdBounds.max.y); }
	
	void InstantiateSeabirds() {
		// Example: bounds 1000 wide with 4 birds gives xRange 250; bird 0 sits at min + 125 +
		// 0..100, birds 1 and 2 follow 250 apart, and bird 3 sits at max − 125 − 0..100. With one
		// bird the last-position assignment overwrites the first.
		float xRange = seabirdBounds.size.x / numSeabirds;
		
		seabirdXPositions = new float[numSeabirds];
		seabirdXPositions[0] = seabirdBounds.min.x + 0.5f * xRange + Mathf.Abs(PositionModifier());
		for (int i = 1; i < numSeabirds - 1; i++) {
			seabirdXPositions[i] = seabirdXPositions[i - 1] + xRange;
		}
		seabirdXPositions[numSeabirds - 1] = seabirdBounds.max.x - 0.5f * xRange - Mathf.Abs(PositionModifier());
		
		// Only the middle birds get extra jitter of ±100; the end birds were already pushed inward
		// by an absolute offset.
		for (int i = 1; i < numSeabirds - 1; i++) {
			seabirdXPositions[i] += PositionModifier();
		}
		
		seabirds = new Seabird[numSeabirds];
		for (int i = 0; i < numSeabirds; i++) {
			if (i == 0) {
				seabirds[i] = Instantiate(seabirdPrefab, new Vector3(seabirdXPositions[i], RandomSeabirdY(), seabirdZ), Quaternion.identity);
			} else {
				// Each bird is 10 units further in z than the previous one, so they never share a
				// depth.
				seabirds[i] = Instantiate(seabirdPrefab, new Vector3(seabirdXPositions[i], RandomSeabirdY(), seabirds[i - 1].Z + 10f), Quaternion.identity);
			}
			seabirds[i].SetMovementBounds(seabirdBounds);
			seabirds[i].LocalScale = new Vector3(seabirdScale, seabirdScale, 1f);
			// Random.Range(0, 2) yields 0 or 1, so about half the birds face the other way.
			if (Random.Range(0, 2) == 1) { seabirds[i].Flip(); }
		}
	}
	
	// Closes the door it is given, which stays the one approached even once another is chosen.
	IEnumerator StopApproachingDoor(Door door) {
		// The flag clears before the wait so a new door can be chosen while this one is still
		// animating.
		approachingDoor = false;
		
		while (door.IsAnimating) { yield return null; }
		if (door != chickenShedDoor) {
			StartCoroutine(door.Close());
		} else {
			StartCoroutine(chickenShedDoor.Close());
		}
		
		yield return null;
	}
	
	IEnumerator EnterRorbu() {
		inputMan.DisableInput();
		// The room loads only when both the door has finished opening and the men have stopped,
		// whichever happens last.
		while (!targetDoor.IsOpen || burlyMen.IsMoving) { yield return null; }
		stateMan.LoadAndActivateRoom(targetDoor.Destination);
		mxMan.EmptyChannel(sfxVillageAmbience);
	}
	
	IEnumerator ApproachBoat(bool setupForWhaleAttack = false) {
		StartCoroutine(WalkBurlyMenDownDock());
		burlyMask.CancelPreviousWaypointMove();
		// The whale version pulls out to the wide view at normal zoom; the boat check stays close
		// on the boat.
		if (setupForWhaleAttack) { StartCoroutine(burlyMask.PanAndZoomCameraTo(camWidePosition, camera.NormalZoomSize)); }
		else { StartCoroutine(burlyMask.PanAndZoomCameraTo(camBoatCheckPosition, camera.NormalZoomSize * camCloseSizePercentage)); }
		while (camera.IsMoving || burlyMen.IsMoving) { yield return null; }
	}
	
	IEnumerator WalkBurlyMenUpDock() {
		StartCoroutine(camera.PanAndZoomTo(camClosePosition, camera.NormalZoomSize * camDockApproachSizePercentage));
		burlyMen.CancelWalk();
		
		// The men set off in order with a pause between each, each ending at the top-dock spot
		// chosen by his BurlyOrder entry; the method returns once the camera and every man have
		// stopped.
		StartCoroutine(WalkUpDock(burlyMen.RightBurlyMan, startingUpperDockWaypoints[burlyMen.BurlyOrder[0]]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(WalkUpDock(burlyMen.CenterBurlyMan, startingUpperDockWaypoints[burlyMen.BurlyOrder[1]]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(WalkUpDock(burlyMen.LeftBurlyMan, startingUpperDockWaypoints[burlyMen.BurlyOrder[2]]));
		
		while (camera.IsMoving || burlyMen.IsMoving) { yield return null; }
	}
	
	IEnumerator WalkBurlyMenDownDock() {
		burlyMen.CancelWalk();
		burlyMen.RandomizeBurlyOrder();
		for (int i = 0; i < 3; i++) {
			StartCoroutine(WalkDownDock(burlyMen.GetInCurrentOrder(i), lowerDockWaypoints[burlyMen.BurlyOrder[i]]));
			// The first two starts are staggered by a pause; after the third the method waits for
			// every walk to end.
			if (i < 2) { yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen()); }
			else { yield return StartCoroutine(burlyMen.WaitForMoveToFinish()); }
		}
	}
	
	IEnumerator WalkUpDock(Actor actor, Vector2 finalWaypoint) {
		actor.FaceDirection(Actor.Facing.Left);
		yield return StartCoroutine(actor.WalkTo(dockLowerWaypoint));
		actor.SetAnimatorBool("IsFacingAway", true);
		yield return StartCoroutine(actor.WalkTo(dockUpperWaypoint));
		actor.SetAnimatorBool("IsFacingAway", false);
		yield return StartCoroutine(actor.WalkTo(finalWaypoint));
	}
	
	IEnumerator WalkDownDock(Actor actor, Vector2 finalWaypoint) {
		yield return StartCoroutine(actor.WalkTo(dockUpperWaypoint));
		actor.FaceDirection(Actor.Facing.Left);
		// HastyBeard goes straight from the top of the dock to lower spot 2, skipping the foot
		// waypoint the others pass through.
		if (actor == burlyMen.HastyBeard) {
			yield return StartCoroutine(actor.WalkTo(lowerDockWaypoints[2]));
			actor.FaceDirection(Actor.Facing.Left);
		} else {
			yield return StartCoroutine(actor.WalkTo(dockLowerWaypoint));
			yield return StartCoroutine(actor.WalkTo(finalWaypoint));
			actor.FaceDirection(Actor.Facing.Left);
		}
	}
	
	IEnumerator StopApproachingMusician() {
		approachingMusician = false;
		yield return null;
	}
	
	IEnumerator EnterMusicianNarrative() {
		inputMan.DisableInput();
		// Cleared here as well, since the narrative begins before the walk's end callback would
		// run.
		approachingMusician = false;
		
		if (!burlyMask.AtMin) { yield return StartCoroutine(burlyMask.CoContractToMin()); }
		
		originalWaterZ = water.Z;
		// The water is placed one unit beyond the dialogue overlay's z for the duration of the
		// narrative.
		water.Z = dxOverlay.Z + 1f;
		
		StartCoroutine(burlyMen.FaceLeft());
		// Zooms to a fraction of the close size (0.375 × 0.4 of normal), then after the dialogue
		// begins drops to the lower framing.
		yield return StartCoroutine(burlyMask.PanAndZoomCameraTo(camMusicianPositionCloseHigh, camMusicianSizePercentage * CloseZoomSize));
		StartCoroutine(burlyMask.FadeOut(defaultFadeTime));
		yield return StartCoroutine(EnterNarrative());
		yield return StartCoroutine(camera.PanTo(camMusicianPositionCloseLow, 0.5f));
	}
	
	IEnumerator ExitMusicianNarrative() {
		yield return StartCoroutine(camera.PanTo(camMusicianPositionCloseHigh, 0.5f));
		StartCoroutine(burlyMask.FadeIn(defaultFadeTime));
		yield return StartCoroutine(ExitNarrative());
		// Restored only after ExitNarrative has finished, so the water keeps its narrative depth
		// while the dialogue closes.
		water.Z = originalWaterZ;
		yield return StartCoroutine(camera.PanAndZoomTo(camMusicianPositionWide, CloseZoomSize));
		// Puts the men's walk height back at the dock level after the musician walk.
		burlyMask.SetMenWalkTargetY(dockUpperWaypoint.y);
		inputMan.EnableInput();
	}
	
	void EnterFromMainMenu() {
		inputMan.EnableInput();
	}
	
	void EnterFromBakery() {
		camera.X = bakeryDoor.X;
		burlyMen.X = bakeryDoor.X;
		bakeryDoor.OpenState();
		StartCoroutine(bakeryDoor.Close());
		inputMan.EnableInput();
	}
	
	void EnterFromBlacksmithery() {
		camera.X = blacksmitheryDoor.X;
		burlyMen.X = blacksmitheryDoor.X;
		blacksmitheryDoor.OpenState();
		StartCoroutine(blacksmitheryDoor.Close());
		inputMan.EnableInput();
	}
	
	void EnterFromChickenShed() {
		camera.X = chickenShedDoor.X;
		burlyMen.X = chickenShedDoor.X;
		chickenShedDoor.OpenState();
		StartCoroutine(chickenShedDoor.Close());
		inputMan.EnableInput();
	}
	
	void EnterFromCoffeeShop() {
		camera.X = coffeeShopDoor.X;
		burlyMen.X = coffeeShopDoor.X;
		coffeeShopDoor.OpenState();
		StartCoroutine(coffeeShopDoor.Close());
		if (stateMan.PreviousRoom != "Credits") { inputMan.EnableInput(); }
	}
	
	IEnumerator EnterFromCredits() {
		camera.X = coffeeShopDoor.X;
		burlyMen.X = coffeeShopDoor.X;
		// The men face left and the screen starts filled with colour, which then fades out while
		// the ambience fades in; input returns only after the fade.
		StartCoroutine(burlyMen.FaceDirection(Actor.Facing.Left, false, false));
		burlyMask.FillScreenWithColor();
		StartCoroutine(mxMan.FadeIn(sfxVillageAmbience, 0.3f, defaultFadeTime, true));
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(defaultFadeTime));
		inputMan.EnableInput();
	}
	#region Scenes
	IEnumerator WatchBottleMusic() {
		// A missing bottle channel means the bottle music isn't playing, so the map narrative
		// music starts at once.
		AudioSource bottleMusicChannel = mxMan.GetChannel(mxBottle);
		if (bottleMusicChannel != null) {
			float timeRemaining;
			do {
				yield return null;
				timeRemaining = mxBottle.length - bottleMusicChannel.time;
			} while (timeRemaining > 4f * DeltaTime);
			
			// Scheduling on the audio DSP clock at now + remaining time starts the map music where
			// the bottle music ends, without a frame-timing gap.
			mxMan.PlayScheduled(mxMapNarrative, (float) AudioSettings.dspTime + timeRemaining, true);
			yield return new WaitForSeconds(timeRemaining);
		} else {
			mxMan.Play(mxMapNarrative, true);
		}
		
		bottleMusicFinished = true;
		yield return null;
	}
	
	void StartMusic() {
		// The flute and Rorbu tracks load at zero volume and play together with the village theme,
		// so later crossfades and the musician audio stay aligned with it.
		mxMan.Load(mxFishingVillage, mxMan.DefaultVolume, true);
		mxMan.Load(mxFlute, 0f, true);
		mxMan.Load(mxRorbu, 0f, true);
		mxMan.Play();
		musician.PlayAudio();
	}
	
	IEnumerator Scene_MapNarrative() {
		// Any entry other than from MainMenu has no bottle music to follow, so the map music plays
		// now and the flag is set.
		if (stateMan.PreviousRoom != "MainMenu") {
			mxMan.Play(mxMapNarrative, true);
			bottleMusicFinished = true;
		} else {
			coWatchBottleMusic = WatchBottleMusic();
			StartCoroutine(coWatchBottleMusic);
			// Preloads the clip that WatchBottleMusic will schedule.
			mxMan.Load(mxMapNarrative, true);
		}
		
		bottle.Disable();
		burlyMen.Disable();
		burlyMask.FillScreenWithColor();
		texDXGradient.SetActive(false);
		// During the intro the camera may leave its bounds, and the boat is moved to layer 5 at a
		// fixed spot with pale, half-transparent water and no details.
		camera.ignoreBounds = true;
		camera.Position2D = camNarrativePosition;
		originalBoatZ = boat.Z;
		boat.Layer = 5;
		boat.Position = new Vector3(0f, 146.5f, 100f);
		boat.Water.SetColor(Color.white, false);
		boat.Water.Alpha = 0.5f;
		boat.HideDetails();
		boat.Disable();
		
		yield return StartCoroutine(dxMan.Say("MAPN_0001"));
		bottle.Enable();
		yield return StartCoroutine(bottle.Reveal(1f));
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(bottle.Uncork());
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(bottle.ExtractMap());
		yield return StartCoroutine(map.Unroll());
		bottle.Disable();
		yield return new WaitForSeconds(2f);
		yield return StartCoroutine(map.MoveTo(new Vector2(map.X, -638f), 0.75f));
		yield return StartCoroutine(dxMan.Say("MAPN_0002"));
		yield return StartCoroutine(dxMan.Say("MAPN_0003"));
		yield return StartCoroutine(dxMan.Say("MAPN_0004"));
		yield return StartCoroutine(map.MoveTo(new Vector2(map.X, 0f), 0.75f));
		boat.Enable();
		yield return StartCoroutine(map.RollUp());
		map.Disable();
		yield return StartCoroutine(dxMan.Say("MAPN_0005", true, false));
		yield return new WaitForSeconds(0.4f);
		
		// If the map music never took over, the watcher and any scheduled map music are stopped
		// and the crossfade starts from the bottle music instead.
		if (bottleMusicFinished) {
			StartCoroutine(mxMan.CrossFade(mxMapNarrative, mxMapToVillage, mxMan.DefaultVolume, false, 0.5f, true));
		} else {
			if (coWatchBottleMusic != null) {
				StopCoroutine(coWatchBottleMusic);
				coWatchBottleMusic = null;
			}
			mxMan.Stop(mxMapNarrative, false);
			StartCoroutine(mxMan.CrossFade(mxBottle, mxMapToVillage, mxMan.DefaultVolume, false, 0.5f, true));
		}
		
		boat.ForceWaveAnimation();
		StartCoroutine(boat.MoveTo(new Vector2(boat.X + 100f, boat.Y), 0.5f));
		yield return new WaitForSeconds(0.1f);
		texDXGradient.SetActive(true);
		yield return StartCoroutine(dxMan.MoveTo(new Vector2(-2400f, dxMan.Y - 313f), 4f));
		texDXGradient.SetActive(false);
		dxMan.Clear();
		boat.AutoWaveAnimation();
		StartCoroutine(boat.FadeInDetails(4f));
		StartCoroutine(boat.Water.TransitionToColor(boat.DefaultWaterColor, 4f));
		StartCoroutine(burlyMask.FadeOutFullScreenColor(4f));
		StartCoroutine(mxMan.FadeIn(sfxVillageAmbience, 0.3f, 4f, true));
		StartCoroutine(boat.MoveTo(new Vector2(0f, -313f), 4f));
		StartCoroutine(camera.PanTo(new Vector2(-958f, 0f), 4f));
		yield return StartCoroutine(camera.WaitForMoveToFinish());
		// The boat was drawn by the UI camera; going through screen coordinates keeps it at the
		// same on-screen spot when it returns to layer 0 and the main camera.
		Vector3 newBoatPosition = BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(UICamera.Manager.Camera.WorldToScreenPoint(boat.Position));
		boat.Layer = 0;
		boat.Position = newBoatPosition;
		boat.Z = originalBoatZ;
		StartCoroutine(boat.MoveTo(new Vector2(30f, -313f), 4.25f, burlyCurves.EaseOutLinearStart));
		yield return StartCoroutine(camera.PanTo(camWidePosition, 4.25f, burlyCurves.EaseOutLinearStart));
		yield return new WaitForSeconds(0.7f);
		yield return StartCoroutine(boat.LowerSails());
		yield return new WaitForSeconds(0.3f);
		burlyMen.Enable();
		yield return new WaitForSeconds(0.25f);
		mxMan.EmptyChannel(mxBottle);
		mxMan.EmptyChannel(mxMapNarrative);
		mxMan.EmptyChannel(mxMapToVillage);
		StartMusic();
		yield return StartCoroutine(WalkBurlyMenUpDock());
		
		camera.ignoreBounds = false;
		// Marked done and saved only after the whole intro, so leaving midway replays it next
		// time.
		roomState["didMapNarrative"] = true;
		stateMan.SaveState();
		inputMan.EnableInput();
	}
	
	IEnumerator Scene_BoatCheckNarrative() {
		inputMan.DisableInput();
		yield return StartCoroutine(boat.RaiseSails());
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(ApproachBoat());
		
		// The water colour, boat details and dock waves fade for the dialogue and fade back after
		// it; all run alongside the narrative instead of blocking it.
		StartCoroutine(boat.Water.TransitionToColor(boat.DefaultNarrativeWaterColor, defaultFadeTime));
		StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
		StartCoroutine(dockWaves.FadeOut(defaultFadeTime, true));
		
		yield return StartCoroutine(EnterNarrative());
		
		// On the first adventure the left man turns right for the scripted scene, then turns back.
		if (stateMan.FirstAdventure) {
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);
			yield return StartCoroutine(dxMan.SayScene("Boat Check Narrative"));
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left);
		} else {
			yield return StartCoroutine(dxMan.SayScene("Boat Check Replay"));
		}
		
		StartCoroutine(boat.Water.TransitionToColor(boat.DefaultWaterColor, defaultFadeTime));
		StartCoroutine(boat.FadeInDetails(defaultFadeTime));
		StartCoroutine(dockWaves.FadeIn(defaultFadeTime));
		
		yield return StartCoroutine(ExitNarrative());
		
		// On later adventures the boat check flows straight into the departure with the boat
		// already approached, and input stays off; on the first it returns the men up the dock and
		// enables input.
		if (!stateMan.FirstAdventure) {
			 StartCoroutine(Scene_WhaleAttack(false));
			} else {
			yield return StartCoroutine(boat.LowerSails());
			yield return new WaitForSeconds(0.1f);
			yield return StartCoroutine(WalkBurlyMenUpDock());
			inputMan.EnableInput();
		}
	}
	
	IEnumerator Scene_MusicianNarrative() {
		// Set before anything plays, so the reprise is used on later taps even if this scene is
		// cut short.
		roomState["talkedToMusician"] = true;
		yield return StartCoroutine(EnterMusicianNarrative());
		yield return StartCoroutine(musician.WaitForAnimationToFinish());
		StartCoroutine(musician.FadeOutSound(0.1333f, false));
		yield return StartCoroutine(musician.CoPlayAnimation("Musician-Pause", false));
		yield return new WaitForSeconds(0.5f);
		// The dialogue depends on whether this is the first adventure and whether Old Beard has
		// already been talked to.
		if (stateMan.FirstAdventure) {
			if (!hasTalkedToOldBeard) {
				yield return StartCoroutine(dxMan.SayScene("Musician Narrative"));
			} else {
				yield return StartCoroutine(dxMan.Say("MUSA_0001", true));
			}
		} else {
			yield return StartCoroutine(dxMan.Say("MUSR_0001", true));
		}
		yield return StartCoroutine(musician.CoPlayAnimation("Musician-Pause_Reverse", false));
		// The volume is reset because FadeOutSound lowered it before the pause.
		musician.Volume = musician.DefaultVolume;
		musician.PlayAnimation("Musician-Play", false);
		yield return StartCoroutine(ExitMusicianNarrative());
	}
	
	IEnumerator Scene_MusicianNarrativeReprise() {
		yield return StartCoroutine(EnterMusicianNarrative());
		yield return StartCoroutine(dxMan.Say("MURP_0001", true));
		yield return StartCoroutine(ExitMusicianNarrative());
	}
	
	/// <summary>
	/// approachBoat false is used when Scene_BoatCheckNarrative has already walked the men down and
	/// raised the sails; then only the camera is pulled to the wide view.
	/// </summary>
	IEnumerator Scene_WhaleAttack(bool approachBoat = true) {
		inputMan.DisableInput();
		camera.ignoreBounds = true;
		
		seagullFlock.Enable();
		if (approachBoat) {
			yield return StartCoroutine(boat.RaiseSails());
			yield return new WaitForSeconds(0.1f);
			yield return StartCoroutine(ApproachBoat(true));
			yield return new WaitForSeconds(0.3f);
			burlyMen.Disable();
			yield return new WaitForSeconds(0.1f);
		} else {
			StartCoroutine(camera.PanAndZoomTo(camWidePosition, camera.NormalZoomSize));
			yield return new WaitForSeconds(0.3f);
			burlyMen.Disable();
			yield return new WaitForSeconds(0.1f);
			while (camera.IsMoving) { yield return null; }
		}
		
		musician.StopSound();
		if (stateMan.FirstAdventure) {
			StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxSetSailForAdventure, mxMan.DefaultVolume, false, 1f, true));
		} else {
			StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxSetSailForAdventure_Full, mxMan.DefaultVolume, false, 1f, true));
		}
		
		yield return new WaitForSeconds(0.5f);
		// Each of the three legs below takes segmentTime seconds; later adventures use the shorter
		// value.
		float segmentTime = 6f;
		if (!stateMan.FirstAdventure) { segmentTime = 5.2000003f; }
		// Camera and boat move together on each leg, and only the boat's move is awaited; the
		// second leg also zooms out to 1.63 × the normal size.
		StartCoroutine(camera.PanTo(boatDepartureCameraWaypoints[0], segmentTime));
		yield return StartCoroutine(boat.MoveTo(boatDepartureWaypoints[0], segmentTime));
		StartCoroutine(camera.PanAndZoomTo(boatDepartureCameraWaypoints[1], camDepartureSizePercentage * camera.NormalZoomSize, segmentTime));
		yield return StartCoroutine(boat.MoveTo(boatDepartureWaypoints[1], segmentTime));
		StartCoroutine(camera.PanTo(boatDepartureCameraWaypoints[2], segmentTime));
		yield return StartCoroutine(boat.MoveTo(boatDepartureWaypoints[2], segmentTime));
		
		// The first adventure adds a dialogue scene on the open sea before the whale appears.
		if (stateMan.FirstAdventure) {
			StartCoroutine(boat.Water.FadeOut(defaultFadeTime));
			StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
			yield return StartCoroutine(EnterNarrative());
			yield return StartCoroutine(camera.PanTo(new Vector2(camera.X, -257f)));
			yield return StartCoroutine(dxMan.SayScene("The Birds"));
			boat.DisableWaveAnimation();
			StartCoroutine(boat.MoveTo(new Vector2(boat.X + 50f, boat.Y), 2.9f));
			StartCoroutine(boat.Water.FadeIn(1f, defaultFadeTime));
			StartCoroutine(boat.FadeInDetails(defaultFadeTime));
			yield return StartCoroutine(ExitNarrative());
		}
		
		// The flock and boat are set to the same z of 800 as the whale animation begins.
		seagullFlock.Z = 800f;
		boat.Z = 800f;
		boat.Water.Disable();
		whale.PlayAnimation("Whale-Attack", false);
		yield return new WaitForSeconds(0.4f);
		if (stateMan.FirstAdventure) {
			mxMan.Play(mxWhaleAttack, false);
		}
		yield return new WaitForSeconds(1.5f);
		boat.DisableWaveAnimation();
		StartCoroutine(boat.MoveTo(new Vector2(boat.X - 75f, boat.Y), 2.8f));
		yield return new WaitForSeconds(2.5f);
		// A fast pan and zoom ending in a full-screen colour flash closes the attack.
		StartCoroutine(camera.PanAndZoomTo(new Vector2(4140f, camera.Y), camera.NormalZoomSize, 0.3f));
		yield return new WaitForSeconds(0.2333f);
		StartCoroutine(seagullFlock.FadeOutSound(0.0667f, false));
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor(new Color(0.5f, 0.431f, 0.349f), 0.0667f));
		camera.ignoreBounds = false;
		yield return StartCoroutine(mxMan.FadeOut(sfxVillageAmbience, 2f, true, true));
		mxMan.EmptyChannel(mxFishingVillage);
		mxMan.EmptyChannel(mxRorbu);
		mxMan.EmptyChannel(mxFlute);
		mxMan.EmptyChannel(mxSetSailForAdventure);
		// The room change waits until the whale has finished playing its audio.
		while (whale.IsPlayingAudio) { yield return null; }
		SendAnalyticsEvent();
		stateMan.LoadAndActivateRoom("Whale Interior");
	}
	#endregion
}
