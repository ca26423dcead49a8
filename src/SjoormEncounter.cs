using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SVGImporter;

/// <summary>
/// Uses members not declared here, such as roomState, stateMan, burlyMen, burlyMask, camera, mxMan,
/// dxMan and inputMan, which come through Room. Every roomState key read here is cast straight to
/// bool, so each must already hold a bool value.
/// </summary>
public class SjoormEncounter : Room
{
	// Debug options
	[SerializeField]
	private bool atOceanFloor;

	// The below scene entering conditions, in order of precedence:
	[SerializeField]
	private bool belowWispsUdrostLeviathanMermaids;
	/// <summary>
	/// DebugOptions reads these inspector flags only in a test build entered with no previous room.
	/// It copies just the first true one, below flags before above flags, into roomState under the
	/// same key.
	/// </summary>
	[SerializeField]
	private bool belowMaelstrom;
	[SerializeField]
	private bool belowSeals;

	// The above scene entering conditions, in order of precedence:
	[SerializeField]
	private bool aboveBarrels;
	[SerializeField]
	private bool aboveBarrelsFromMaelstrom;
	[SerializeField]
	private bool aboveRaft;
	[SerializeField]
	private bool aboveRock;
	[SerializeField]
	private bool aboveRowboat;
	[SerializeField]
	private bool aboveTree;
	/// <summary>
	/// Start also reads this flag: in a test build it stops the men from being switched to
	/// silhouettes.
	/// </summary>
	[SerializeField]
	private bool arrivedAtForest;


	// Silhouettes swapping
	[SerializeField]
	private SVGAsset[] silhouetteKeys;
	/// <summary>
	/// Parallel to silhouetteKeys: GetMatchingSilhouette returns the entry at the index whose key
	/// matches, so this array needs at least as many entries as the keys.
	/// </summary>
	[SerializeField]
	private SVGAsset[] silhouetteValues;


	// Sjoorm Encounter
	[SerializeField]
	private Sjoorm sjoorm;// Sjoorm revealed

	// Above Water Scene
	[SerializeField]
	private GameObject aboveWaterObjects;

	// Water + sunlight
	[SerializeField]
	private SeaWater water;

	// Entire foreground water assembly
	[SerializeField]
	private Prop fgWater;

	// Isolating SeaWater's ability to blur Sjoorm into the background as she swims away
	[SerializeField]
	private SeaWater sjoormWater;

	// Prop for the depth gradient to accompany SeaWater as it fades in/out
	[SerializeField]
	private Prop depthGradient;

	// Fog BG
	[SerializeField]
	private Prop waterBG;

	// Above Barrels
	[SerializeField]
	private Actor fakeBarrelSteadyBeard;
	[SerializeField]
	private Actor fakeBarrelBraveBeard;
	[SerializeField]
	private Actor fakeBarrelHastyBeard;

	// Barrels Leaving maelstrom and transition to open sea
	[SerializeField]
	private Prop barrelsGroup;
	/// <summary>
	/// Its touch listener is set only in the barrels landing; after that, touches play its bob
	/// animation.
	/// </summary>
	[SerializeField]
	private Barrels barrels;// Boat with narrative dx

	[SerializeField]
	private SeaWater narrativeWater;

	// Sunlight soft edges at the top of the screen to match the water edges visually
	[SerializeField]
	private Prop waterOverlay;


	// Above Rock
	// SVG asset sources for the full Swim Animation
	[SerializeField]
	private SVGAsset swimFrameEleven;
	/// <summary>
	/// ActorCelebration watches the actor's current frame for these three assets and raises or
	/// lowers the actor in step with the stroke.
	/// </summary>
	[SerializeField]
	private SVGAsset swimFrameThirteen;
	[SerializeField]
	private SVGAsset swimFrameFifteen;

	// Sitting down in dialogue
	[SerializeField]
	private BurlyObject sittingHastyBeard;

	// Mask of the rock
	[SerializeField]
	private Prop rockMask;

	// Prop whose mask is the rock and is the parent of the sitting burly man
	[SerializeField]
	private BurlyObject rock;

	// Above Raft
	[SerializeField]
	private Prop fogFG_02_Top;// top of fog covering eyes

	[SerializeField]
	private Prop fogFG_02_Bottom;

	[SerializeField]
	private Prop fogFG_01;// fog covering mouth

	[SerializeField]
	private Prop raft;// raft group

	[SerializeField]
	private Prop raftNarrative;// Man reading a book with no response


	// Above Rowboat
	[SerializeField]
	private Actor fakeSteadyBeard;
	[SerializeField]
	private Actor fakeBraveBeard;
	[SerializeField]
	private Actor fakeHastyBeard;


	// Above Tree
	[SerializeField]
	private Prop tree;
	[SerializeField]
	private Actor fakeTreeSteadyBeard;
	[SerializeField]
	private Actor fakeTreeBraveBeard;
	[SerializeField]
	private Actor fakeTreeHastyBeard;
	[SerializeField]
	private ThrowingTree treeSilhouette;

	// Fog BG
	[SerializeField]
	private Prop fogBG;

	// Fills in the space underneath fog so that the UDrost Bridge doesn't show through
	[SerializeField]
	private Prop fogBG_BottomFill;

	// Clouds group
	[SerializeField]
	private Prop cloudsGroup;

	// Clouds layers
	[SerializeField]
	private Prop[] cloudsLayers;

	// True Clouds
	[SerializeField]
	private Prop cloudsAboveBarrels;

	// True Clouds
	[SerializeField]
	private Prop cloudsAboveBarrelsMaelstrom;

	// True Clouds
	[SerializeField]
	private Prop cloudsAboveRaft;

	// True Clouds
	[SerializeField]
	private Prop cloudsAboveRock;

	// True Clouds
	[SerializeField]
	private Prop cloudsAboveRowboat;

	// True Clouds
	[SerializeField]
	private Prop cloudsAboveTree;

	[SerializeField]
	private Prop fogMountains;// True mountains for parallax

	[SerializeField]
	private Prop mountains;

	[SerializeField]
	private Prop[] mountainsLayers;

	[SerializeField]
	private Prop mountainsRock;// Mountains close to the sludge


	// Stars group
	[SerializeField]
	private Prop stars;

	// Stars extension
	[SerializeField]
	private Prop starsExtension;

	// MoonGroup
	[SerializeField]
	private Prop moon;

	// Above Rowboat
	[SerializeField]
	private Prop backDoorExteriorObjects;
	/// <summary>
	/// BurlyWaypoints[0] holds the starting spots and BurlyWaypoints[1] the spots at the water's
	/// edge. The third of those is also where each man leaves the bank in JumpIntoRowboat.
	/// CameraWaypoints[1] is the pan target while the men walk there.
	/// </summary>
	[SerializeField]
	private BurlyWaypoints.RoomWaypoints backDoorExteriorWaypoints;
	/// <summary>
	/// Starting tint for the men in the rock and rowboat stages, later blended to maskColor.
	/// </summary>
	[SerializeField]
	private Color interiorSilhouetteColor;

	// Rowboat
	[SerializeField]
	private Prop rowboat;

	// Boat Paddle
	[SerializeField]
	private BoatPaddle boatPaddle;
	[SerializeField]
	private Actor fakeBoatSteadyBeard;
	[SerializeField]
	private Actor fakeBoatBraveBeard;
	[SerializeField]
	private Actor fakeBoatHastyBeard;

	// Rope tying boat to land
	[SerializeField]
	private Prop rope;


	// Above bg color used in Above Barrels, Above Raft, Above Rock, and Above Tree
	[SerializeField]
	private Color cameraAboveBGColor;

	/// <summary>
	/// Mask tint the fog sequence fades to before the fog closes over the view and the mask goes
	/// white.
	/// </summary>
	[SerializeField]
	private Color maskFogColor;

	// Silhouette color used in Above Barrels, Above Raft, and Above Tree
	[SerializeField]
	private Color menRaftSilhouetteColor;



	// Below Water Scene
	[SerializeField]
	private GameObject belowWaterObjects;// object group containing all local objects underneath the surface

	// Bubbles
	[SerializeField]
	private Bubbles bubbles;

	// Overlay for water
	[SerializeField]
	private Prop belowWaterOverlay;// Full screen overlay of Udrost lights sinking down to nothing and producing scattered effect

	// Group holding all the subparts of the surface lines
	[SerializeField]
	private BurlyObject surfaceLinesGroup;

	// Surface Lines for when you're in the ocean before entering the fog (belowSeals)
	[SerializeField]
	private Prop[] surfaceLinesLayers;

	// Cod white
	[SerializeField]
	private Cod codLeft;

	// Cod red
	[SerializeField]
	private Cod codRight;

	// Fish school
	[SerializeField]
	private Prop fishSchool;

	// Cod dark
	[SerializeField]
	private Cod[] darkCod;

	// Narwhal
	[SerializeField]
	private Actor narwhal;

	// Jellyfish
	[SerializeField]
	private Jellyfish[] jellyfish;


	// Container for all above and below water objects
	[SerializeField]
	private GameObject creatureObjects;


	// Glow
	[SerializeField]
	private Prop glow;

	// Water colors
	[SerializeField]
	private Color cameraBGLightColor;
	/// <summary>
	/// The below scene starts on the light colour, or on this mid colour when coming from the
	/// seals, and shifts to mid and then dark as the camera descends.
	/// </summary>
	[SerializeField]
	private Color cameraBGMidColor;
	[SerializeField]
	private Color cameraBGDarkColor;



	// Ocean Floor Scene
	[SerializeField]
	private GameObject oceanFloorObjects;


	// Container for fake burly men
	[SerializeField]
	private GameObject fakeBurlyMen;
	[SerializeField]
	private Actor fakeFloorSteadyBeard;
	[SerializeField]
	private Actor fakeFloorBraveBeard;
	[SerializeField]
	private Actor fakeFloorHastyBeard;

	// SeaWater
	[SerializeField]
	private SeaWater surfaceWater;

	// SeaWater
	[SerializeField]
	private Prop surfaceWater_Water;

	// Surface Objects
	[SerializeField]
	private Prop[] surfaceObjects;

	// White
	[SerializeField]
	private Prop whiteFill;



	// The Forest Scene
	[SerializeField]
	private GameObject forestObjects;


	// Container for all beach objects to show/hide after white screen for Ocean floor entry
	[SerializeField]
	private GameObject beachPlantsGroup;

	// Camera bounds for the forest
	[SerializeField]
	private BoxCollider2D forestBounds;

	// Ambience for Beach
	[SerializeField]
	private Prop forestAmbience;

	// Fog for Forest scene
	[SerializeField]
	private Prop forestFog_Top;// Fog top half

	[SerializeField]
	private Prop forestFog_Bottom;


	// Main foreground fog for depth
	[SerializeField]
	private GameObject forestMainFog;

	// Water with sunlight effect for beach
	[SerializeField]
	private SeaWater forestWater;

	// Beach depth gradient to sell depth effect
	[SerializeField]
	private Prop forestDepthGradient;

	// Beach imagery
	[SerializeField]
	private Prop forestBeach;

	// White fade over beach imagery prop
	[SerializeField]
	private Prop forestBeachWhite;

	// Sand Extension
	[SerializeField]
	private Prop sandExtension;

	// Beach Mountains
	[SerializeField]
	private Prop forestMountains;

	[SerializeField]
	private GameObject boundLeft;

	/// <summary>
	/// Switched off while the men are moved onto the beach, and switched on once the landing is
	/// complete.
	/// </summary>
	[SerializeField]
	private GameObject boundRight;

	// Door to Rorbu coffee shop
	[SerializeField]
	private Door coffeeShopDoor;

	// Puffin voice/chatter
	[SerializeField]
	private Prop puffinChatter;

	// All puffins and their container
	[SerializeField]
	private GameObject puffinGroup;

	[SerializeField]
	private Bird[] puffins;

	/// <summary>
	/// ForestSetup overwrites the first entries with each puffin's starting position and puts the
	/// remaining entries into openPuffinDestinations as free landing spots.
	/// </summary>
	[SerializeField]
	private Vector2[] puffinDestinations;

	// All birds and their container
	[SerializeField]
	private Bird[] birds;

	/// <summary>
	/// Same layout as puffinDestinations, feeding openBirdDestinations.
	/// </summary>
	[SerializeField]
	private Vector2[] birdDestinations;

	[SerializeField]
	private Moose moose;

	// Forest clouds
	[SerializeField]
	private Prop forestClouds;

	// Sun
	[SerializeField]
	private Prop sun;


	// Sound Effects
	[SerializeField]
	private AudioClip[] sfxRaftPaddling;

	[SerializeField]
	private AudioClip[] beachFootsteps;

	[SerializeField]
	private AudioClip[] swimmingFootsteps;

	[SerializeField]
	private AudioClip sfxMenSplashingHappily;

	[SerializeField]
	private AudioClip sfxAmbienceOpenSeaStandard;

	[SerializeField]
	private AudioClip sfxFogAmbience;

	[SerializeField]
	private AudioClip sfxSjoormUnderwaterAmbience;

	[SerializeField]
	private AudioClip sfxBeachAmbience;


	// Music
	[SerializeField]
	private AudioClip mxNight;

	[SerializeField]
	private AudioClip mxUnderwater;

	[SerializeField]
	private AudioClip mxSjoormRevealAndThemeLoop;

	[SerializeField]
	private AudioClip mxSjoormThemeLoop;

	[SerializeField]
	private AudioClip mxTheForestIntro;

	[SerializeField]
	private AudioClip mxTheForestLoop;


	// Condiitons
	private const int clicksToTriggerMooseLanding = 3;

	/// <summary>
	/// Cached from burlyMen in Start, together with their frame animators, for the sync code and
	/// the staged moves.
	/// </summary>
	private Actor steadyBeard;
	private Actor braveBeard;
	private Actor hastyBeard;

	/// <summary>
	/// Set as a side effect of BirdOnMoose to the bird at the antler, or to null when none is
	/// there; OnTouch_Moose reads it right after that call.
	/// </summary>
	private Bird mooseBird = null;

	/// <summary>
	/// Becomes true only when StartMenPaddling runs to its end; TurnLeft uses it to decide whether
	/// that coroutine still needs stopping.
	/// </summary>
	private bool allPaddling = false;
	/// <summary>
	/// Set by the rope touch; Scene_AboveRowboat polls it before casting off.
	/// </summary>
	private bool castOffRope = false;
	/// <summary>
	/// Once set, MoveMountains stops wrapping the mountain and cloud strips but keeps scrolling
	/// them, so the last mountain can drift out of the mask.
	/// </summary>
	private bool endingMountainMovement = false;
	/// <summary>
	/// Ends the PlayerLook loop when the fog sequence begins, and is cleared again once the
	/// scripted camera move takes over.
	/// </summary>
	private bool enteringFog = false;
	private bool facingLeft = false;
	/// <summary>
	/// Gates scenery scrolling in MoveMountains and the restart of strokes in TurnRight.
	/// Scene_SjoormAbove waits for it before it counts the time to the fog.
	/// </summary>
	private bool haveStartedPaddling = false;
	private bool oceanFloorScene = false;
	/// <summary>
	/// Makes SyncFakeMenToRealMen pass each copied frame through GetMatchingSilhouette.
	/// </summary>
	private bool silhouetteFakeMen = false;
	/// <summary>
	/// Set by WatchSjoormRevealMusic once the theme loop has taken over; the route endings check it
	/// to choose which clip to fade out.
	/// </summary>
	private bool sjoormRevealMusicHasFinished = false;
	private bool syncFakeMenToRealMen = false;

	/// <summary>
	/// Chosen by FurthestRightMountain when the conveyor ends; EndMountainMovement waits for it to
	/// leave the mask.
	/// </summary>
	private Prop furthestRightMountain;

	/// <summary>
	/// Handles for coroutines that other coroutines stop with StopCoroutine. Each is set back to
	/// null after stopping, so the next start creates a fresh enumerator.
	/// </summary>
	private IEnumerator ieEndMountainMovement = null;
	private IEnumerator ieMoveMountains = null;
	private IEnumerator ieRotateCursor = null;
	private IEnumerator ieStartMenPaddling = null;
	private IEnumerator ieTurnLeft = null;
	private IEnumerator ieTurnRight = null;
	private IEnumerator ieWatchSjoormRevealMusic = null;

	/// <summary>
	/// Scratch values reused by GetRandomOpenDestination.
	/// </summary>
	private int tempIndex;
	private int numBirdClicks;

	/// <summary>
	/// Multiplier for the wide shot: the camera zooms out to this many times its normal size, and
	/// the sjoorm is scaled by the same amount.
	/// </summary>
	private float cameraWideScaleFactor = 4f;

	// should have 6, 3 per Y position, but we use one less since the puffin is already there
	private List<Vector2> openBirdDestinations = new List<Vector2>();
	/// <summary>
	/// Free landing spots. Each flight takes one out and puts the flyer's old spot back, so the
	/// pool keeps its size.
	/// </summary>
	private List<Vector2> openPuffinDestinations = new List<Vector2>();

	private Prop clouds;

	private SVGFrameAnimator steadySVGAnimator;
	private SVGFrameAnimator braveSVGAnimator;
	private SVGFrameAnimator hastySVGAnimator;

	/// <summary>
	/// A bird for which AtPosition of this point holds counts as on the moose; flights that leave
	/// it do not return this point to the free pool.
	/// </summary>
	private Vector2 mooseAntlerWaypoint = new Vector2(-5353f, 1113f);
	/// <summary>
	/// Filled in by ForestSetup from the shop door's X.
	/// </summary>
	private Vector2 bottomOfStepsWaypoint;
	private Vector2 doorFrameWaypoint;
	private Vector2 hastyBeardStandWaypoint = new Vector2(264.5f, -68f);
	private Vector2 rockJumpAirWaypoint = new Vector2(450f, 0f);
	private Vector2 rockJumpWaterWaypoint = new Vector2(857f, -750f);
	private Vector2 rorbuInteriorWaypoint;
	private Vector2 tempDestination;

	/// <summary>
	/// Entry points for the men, indexed steady, brave, hasty by the scenes that move them.
	/// Scene_SjoormBelow shifts their Y values in place, which is why Scene_OceanFloor rebuilds the
	/// array.
	/// </summary>
	private Vector2[] burlyEnterWaypoints = new Vector2[3] {new Vector2(-64.21f, 1200f),
															new Vector2(-329.5f, 1440f),
															new Vector2(328.58f, 1581f)};

	/// <summary>
	/// Start points off to the right for the walk onto the beach after the rock route.
	/// </summary>
	private Vector2[] burlyBeachRightWaypoints = new Vector2[3] {new Vector2(2118.6f, 360.4f),
																new Vector2(1965f, 360.4f),
																new Vector2(1811.4f, 360.4f)};

	/// <summary>
	/// First stop of WalkOntoBeach; its Y also sets the foot of the shop steps.
	/// </summary>
	private Vector2 burlyBeachDryLandWaypoint = new Vector2(832.4f, 586f);

	/// <summary>
	/// Final beach spots, used by every route into the forest and by StartAtForest.
	/// </summary>
	private Vector2[] burlyBeachWaypoints = new Vector2[3] {new Vector2(81.6f, 586f),
															new Vector2(-72f, 586f),
															new Vector2(-225.6f, 586f)};

	/// <summary>
	/// Arc points: each jump lifts to the first point and lands at the second with the pose frozen.
	/// </summary>
	private Vector2 burlyRaftJumpWaypoint = new Vector2(275f, 647f);
	private Vector2 burlyRaftLandWaypoint = new Vector2(200f, 586f);
	private Vector2 burlyRowboatJumpWaypoint = new Vector2(-400f, 130f);

	/// <summary>
	/// Seats in the rowboat. Every man lands on the centre seat first and, except the brave man,
	/// walks on to his own seat.
	/// </summary>
	private Vector2[] burlyRowboatPositions = new Vector2[3] {new Vector2(-9f, -106f),
															new Vector2(-239f, -106f),
															new Vector2(261f, -106f)};

	/// <summary>
	/// Set to the left man's position just before the men leave the vehicle, so each man walks to
	/// that spot before jumping.
	/// </summary>
	private Vector2 burlyRaftLeftWaypoint;
	/// <summary>
	/// Camera position on the beach, shared by StartAtForest, the cut from the ocean floor and the
	/// above-water landing.
	/// </summary>
	private Vector2 cameraBeachWaypoint = new Vector2(390f, 712f);

	/// <summary>
	/// Walk path from the sea floor to the surface. The first point's X triggers the camera pan,
	/// and the second point is the walk target.
	/// </summary>
	private Vector2[] burlyPathToSurface = new Vector2[2] {new Vector2(-2275.5f, -967.5f),
															new Vector2(4096.5f, 770f)};

	/// <summary>
	/// Built in Scene_AboveRock relative to the camera's boarding position; BoardRock uses its
	/// third entry as the point where swimming ends.
	/// </summary>
	private Vector2[] burlyRockBoardWaypoints;


	/// <summary>
	/// Runs base setup first, hides the vehicles and the forest so each scene enables only what it
	/// uses, and caches the three men and their animators for the sync code.
	/// </summary>
	protected override void Start ()
	{
		base.Start();

		forestObjects.SetActive(false);
		raft.Disable();
		tree.Disable();
		rowboat.Disable();
		bubbles.Disable();

		steadyBeard = burlyMen.SteadyBeard;
		braveBeard = burlyMen.BraveBeard;
		hastyBeard = burlyMen.HastyBeard;

		steadySVGAnimator = steadyBeard.GetComponent<SVGFrameAnimator>();
		braveSVGAnimator = braveBeard.GetComponent<SVGFrameAnimator>();
		hastySVGAnimator = hastyBeard.GetComponent<SVGFrameAnimator>();

		// Unless the forest was already reached, the men begin as mask-coloured silhouettes. In a
		// test build, the inspector arrivedAtForest flag also skips this.
		if(!(bool)roomState["arrivedAtForest"])
		{
			if(!burlyEngine.TestBuild || !arrivedAtForest)
			{
				burlyMen.SetAnimatorBool("IsSilhouette", true, true);
				burlyMen.SetColor(maskColor);
			}
		}
	}

	/// <summary>
	/// Picks one route, in a fixed order. An earlier forest arrival wins. Next, a finished below
	/// encounter that never reached the forest resumes at the ocean floor. Otherwise the below or
	/// above scene plays from the start.
	/// </summary>
	protected override void OnEnter ()
	{
		base.OnEnter();

		// Runs before the route checks, so the inspector's debug choice is already in roomState
		// when they read it.
		if(burlyEngine.TestBuild && stateMan.PreviousRoom == null)
			DebugOptions();

		// && binds tighter than ||, so the second test is (below visited and forest not reached)
		// or (test build and atOceanFloor).
		if((bool)roomState["arrivedAtForest"])
			StartAtForest();
		else if((bool)stateMan.VisitedScenes["SjoormBelow"] && !(bool)roomState["arrivedAtForest"] || burlyEngine.TestBuild && atOceanFloor)
			StartCoroutine(Scene_OceanFloor());
		else
		{
			// Hidden here; only the fog sequence fades it in.
			sjoormWater.Alpha = 0f;

			if(stateMan.PreviousRoom == null || stateMan.PreviousRoom == "MainMenu")// immediately play night music if in floating boat since music actually starts at 0.5 seconds, only playing udrost music for below or mid-level waters
			{
				if((bool)roomState["belowWispsUdrostLeviathanMermaids"] || (bool)roomState["belowMaelstrom"] || (bool)roomState["belowSeals"])
					mxMan.Play(mxUnderwater, true);
				else if(!(bool)roomState["aboveRock"] && !(bool)roomState["aboveRowboat"])
					mxMan.Play(mxNight, true);
			}

			// Any of the three below flags selects the descent. Otherwise the above voyage plays,
			// and Scene_SjoormAbove chooses the vehicle itself.
			if((bool)roomState["belowWispsUdrostLeviathanMermaids"] || (bool)roomState["belowMaelstrom"] || (bool)roomState["belowSeals"])
				StartCoroutine(Scene_SjoormBelow());
			else
				StartCoroutine(Scene_SjoormAbove());
		}
	}

	protected override void OnExit ()
	{
		base.OnExit();
		// Removes the ResolutionUpdate hook that ForestSetup or Scene_OceanFloor registered, so
		// the camera stops calling into this room after it is left.
		camera.UpdateEvents.Remove(ResolutionUpdate);
	}

	/// <summary>
	/// LateUpdate runs after every Update, so the copy picks up the positions the men reached this
	/// frame.
	/// </summary>
	private void LateUpdate()
	{
		if(syncFakeMenToRealMen)
			SyncFakeMenToRealMen();
	}

	// Ensure silhouettes sync up visually
	private void SyncFakeMenToRealMen()
	{
		if(fakeSteadyBeard.IsVisible)
		{
			// The forced update makes SVGFile hold this frame's asset before it is copied.
			steadySVGAnimator.ForceUpdate();
			
			if(silhouetteFakeMen)
				fakeSteadyBeard.SVGFile = GetMatchingSilhouette(steadyBeard.SVGFile);
			else
				fakeSteadyBeard.SVGFile = steadyBeard.SVGFile;
			
			fakeSteadyBeard.Position = steadyBeard.Position;

			if(oceanFloorScene || (bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
				fakeSteadyBeard.LocalScale = steadyBeard.LossyScale;
		}
		
		braveSVGAnimator.ForceUpdate();

		if(silhouetteFakeMen)
			fakeBraveBeard.SVGFile = GetMatchingSilhouette(braveBeard.SVGFile);
		else
			fakeBraveBeard.SVGFile = braveBeard.SVGFile;
		
		fakeBraveBeard.Position = braveBeard.Position;
		
		hastySVGAnimator.ForceUpdate();
		
		if(silhouetteFakeMen)
			fakeHastyBeard.SVGFile = GetMatchingSilhouette(hastyBeard.SVGFile);
		else
			fakeHastyBeard.SVGFile = hastyBeard.SVGFile;
		
		fakeHastyBeard.Position = hastyBeard.Position;

		if(oceanFloorScene || (bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
		{
			fakeBraveBeard.LocalScale = braveBeard.LossyScale;
			fakeHastyBeard.LocalScale = hastyBeard.LossyScale;
		}

		// This fixes z-sorting bugs with overlapping men
		fakeSteadyBeard.Z = steadyBeard.Z - 5f;
		fakeBraveBeard.Z = braveBeard.Z - 5f;
		fakeHastyBeard.Z = hastyBeard.Z - 5f;
	}

	// Match method to ensure men switch silhouettes on time
	private SVGAsset GetMatchingSilhouette(SVGAsset svgAsset)
	{
		// Linear search by reference. A frame with no matching key is returned unchanged, so
		// unmapped frames show in full.
		for(int i=0; i<silhouetteKeys.Length; i++)
		{
			if(silhouetteKeys[i] == svgAsset)
				return silhouetteValues[i];
		}

		return svgAsset;
	}

	// If touching animation, do poke
	private void OnTouch_Barrels(TouchInfo touch)
	{
		// Ignores touches while the bob is playing, so the animation is not restarted midway.
		if(!barrels.IsAnimating)
			barrels.PlayAnimation("Barrels-Bob");
	}

	private void OnTouch_Rope(TouchInfo touch)
	{
		// Only sets the flag. The rope's collider is enabled once the men are aboard, so this
		// cannot fire earlier.
		castOffRope = true;
	}

	private void OnTouch_CoffeeShopDoor(TouchInfo touch)
	{
		// Each touch starts the walk-in; EnterCoffeeShop disables input on its first step.
		StartCoroutine(EnterCoffeeShop());
	}

	// If touching and the moose isn't already tossing, do animation. If a bird is on the moose, releases it.
	private void OnTouch_Moose(TouchInfo touch)
	{
		// A toss is not restarted while one is running, and each new toss also sends a bird off
		// the antler.
		if(!moose.IsTossing)
		{
			StartCoroutine(moose.TossHead());

			// BirdOnMoose fills mooseBird, and birdOnMoose: true keeps the antler point out of the
			// free pool. The pool still balances because that bird's old spot was added when it
			// flew to the antler.
			if(BirdOnMoose())
				StartCoroutine(mooseBird.FlyTo(GetRandomOpenDestination(openBirdDestinations, mooseBird.Position2D, birdOnMoose: true)));
		}
	}

	// If touching a puffin, do squawk. If puffin is flying, only gets one at a time.
	private void OnTouch_Puffin(TouchInfo touch)
	{
		// Finds the touched puffin by GameObject and skips one already being touched. With ints,
		// Random.Range(0, 2) returns 0 or 1, so an idle puffin only squawks half the time and
		// otherwise flies to a free spot. A puffin that is already squawking always takes the
		// flight branch, and one in flight is ignored.
		for(int i=0; i<puffins.Length; i++)
		{
			if(touch.TouchedObject == puffins[i].gameObject && !puffins[i].IsBeingTouched)
			{
				// Puffin has 50% chance to just squawk on click
				if(!puffins[i].IsSquawking && !puffins[i].IsFlying && Random.Range(0, 2) == 1)
					StartCoroutine(puffins[i].Squawk());
				else if(!puffins[i].IsFlying)// Puffin has a 50% of finding a place new place to land
					StartCoroutine(puffins[i].SquawkAndFlyTo(GetRandomOpenDestination(openPuffinDestinations, puffins[i].Position2D)));

				// Stops after the first match, so one touch drives one puffin.
				break;
			}
		}
	}

	// If touching a bird, do squawk. This adds a hidden mechanic - if using mouse, player should click on one bird three times or one bird at the antler. Else, bird flies to random position after squawk
	private void OnTouch_Bird(TouchInfo touch)
	{
		// Clicks are counted in one field shared by all birds, and clicks on the bird at the
		// antler do not count. Example: clicks on two different birds send each to a free spot and
		// leave the count at 2. The next click on any bird not at the antler resets the count and,
		// if the moose is still and the antler free, sends that bird to the antler.
		for(int i=0; i<birds.Length; i++)
		{
			if(touch.TouchedObject == birds[i].gameObject)
			{
				if(!birds[i].IsFlying && !birds[i].IsMoving)
				{
					if(!birds[i].AtPosition(mooseAntlerWaypoint))
						numBirdClicks++;

					if(numBirdClicks == clicksToTriggerMooseLanding)
					{
						numBirdClicks = 0;

						// The bird's current spot goes into the pool before it leaves, because the
						// antler point was never taken from the pool.
						if(!moose.IsTossing && !BirdOnMoose())// Player gets the bird on top of the moose
						{
							openBirdDestinations.Add(birds[i].Position2D);
							StartCoroutine(birds[i].SquawkAndFlyTo(mooseAntlerWaypoint));
							birds[i].OnMoose = true;
						}
						else// Moose is tossing, so the player can give it another chance to look at the bird
						{
							// The antler is taken or the moose is tossing, so this bird just swaps
							// into a free spot.
							birds[i].OnMoose = false;
							StartCoroutine(birds[i].SquawkAndFlyTo(GetRandomOpenDestination(openBirdDestinations, birds[i].Position2D)));
						}
					}
					else// Bird is back to flying to a random place due to not enough clicks
					{
						// When the clicked bird is at the antler, its antler point is kept out of
						// the pool.
						birds[i].OnMoose = false;
						StartCoroutine(birds[i].SquawkAndFlyTo(GetRandomOpenDestination(openBirdDestinations,
																						birds[i].Position2D,
																						birdOnMoose: birds[i].AtPosition(mooseAntlerWaypoint))));
					}
				}

				break;
			}
		}
	}

	/// <summary>
	/// Picks a free spot uniformly at random, removes it, and adds currPosition in its place unless
	/// the flyer is leaving the antler. Example: pool [A, B, C], bird at Q, index 1 → returns B and
	/// leaves [A, C, Q]. The list must not be empty: Random.Range(0, 0) returns 0, and indexing an
	/// empty list throws.
	/// </summary>
	private Vector2 GetRandomOpenDestination(List<Vector2> openDestinations, Vector2 currPosition, bool birdOnMoose = false)
	{
		tempIndex = Random.Range(0, openDestinations.Count);
		tempDestination = openDestinations[tempIndex];
		openDestinations.RemoveAt(tempIndex);

		if(!birdOnMoose)
			openDestinations.Add(currPosition);

		return tempDestination;
	}

	// Method called to check if any birds are currently on the moose
	private bool BirdOnMoose()
	{
		// Returns on the first bird at the antler and records it in mooseBird; when there is none,
		// mooseBird is cleared.
		for(int i=0; i<birds.Length; i++)
		{
			if(birds[i].AtPosition(mooseAntlerWaypoint))
			{
				mooseBird = birds[i];
				return true;
			}
		}

		mooseBird = null;
		return false;
	}

	/// <summary>
	/// Three legs, each waiting for the one before. First the man walks to the foot of the steps,
	/// then he turns to face away and climbs to the door frame. Last, with a new Z and the default
	/// footsteps, he walks to the interior point.
	/// </summary>
	private IEnumerator WalkManIntoShop(Actor actor)
	{
		yield return StartCoroutine(actor.WalkTo(bottomOfStepsWaypoint));
		
		actor.FaceDirection(Actor.Facing.Right);
		actor.SetAnimatorBool("IsFacingAway", true, false, 0f);
		
		yield return StartCoroutine(actor.WalkTo(doorFrameWaypoint));

		actor.Z = 945f;
		actor.SetFootsteps(footsteps);
		
		yield return StartCoroutine(actor.WalkTo(rorbuInteriorWaypoint));
	}

	// Pans to the door, opens it and walks the men inside
	private IEnumerator EnterCoffeeShop()
	{
		// Input stays off for the rest of the room, since the method ends by loading the next
		// room.
		inputMan.DisableInput();

		// The pan runs alongside the door opening; only the door is waited for.
		StartCoroutine(burlyMask.PanCameraTo(coffeeShopDoor.X));

		yield return StartCoroutine(coffeeShopDoor.Open());

		// The loop fades out over 4 s while the intro channel is emptied at once.
		StartCoroutine(mxMan.FadeOut(mxTheForestLoop, 4f, true, true));
		mxMan.EmptyChannel(mxTheForestIntro);

		burlyMen.RandomizeBurlyOrder();
		
		// The first two men are started and staggered by a pause; only the third walk is waited
		// for. The IsMoving check below catches the first two if they are still walking.
		for(int i=0; i<3; i++)
		{
			if(i < 2)
			{
				StartCoroutine(WalkManIntoShop(burlyMen.GetInCurrentOrder(i)));
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			}
			else
				yield return StartCoroutine(WalkManIntoShop(burlyMen.GetInCurrentOrder(i)));
		}

		if(burlyMen.IsMoving)
			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		
		while(mxMan.IsPlayingClip(mxTheForestLoop)) yield return null;

		// Sent once the loop has stopped and before the room switch; the visited flag is set here,
		// not on arrival at the beach.
		SendForestAnalyticsEvent();
		stateMan.VisitedScenes["TheForest"] = true;
		
		stateMan.LoadAndActivateRoom("Coffee Shop");
	}

	private void DebugOptions()
	{
		// Else-if chain: only the first true inspector flag is written, matching the precedence
		// noted on the fields.
		if(belowWispsUdrostLeviathanMermaids)
			roomState["belowWispsUdrostLeviathanMermaids"] = true;
		else if(belowMaelstrom)
			roomState["belowMaelstrom"] = true;
		else if(belowSeals)
			roomState["belowSeals"] = true;
		else if(aboveBarrels)
			roomState["aboveBarrels"] = true;
		else if(aboveBarrelsFromMaelstrom)
			roomState["aboveBarrelsFromMaelstrom"] = true;
		else if(aboveRaft)
			roomState["aboveRaft"] = true;
		else if(aboveRock)
			roomState["aboveRock"] = true;
		else if(aboveRowboat)
			roomState["aboveRowboat"] = true;
		else if(aboveTree)
			roomState["aboveTree"] = true;
		else if(arrivedAtForest)
			roomState["arrivedAtForest"] = true;
	}

	/// <summary>
	/// The "previously" values are read before the caller marks this path visited, so they describe
	/// earlier runs only.
	/// </summary>
	private void SendAnalyticsEvent(bool aboveEncounter = false)
	{
		analyticsEventData = new Dictionary<string, object>
		{
			{"sjoormAboveThisCycle", aboveEncounter},
			{"sjoormBelowThisCycle", !aboveEncounter},
			{"previouslySjoormAbove", stateMan.GetValue("VisitedPaths", "sjoormAbove")},
			{"previouslySjoormBelow", stateMan.GetValue("VisitedPaths", "sjoormBelow")}
		};
		
		stateMan.AnalyticsEvent("finishedSjoormEncounter", analyticsEventData);
	}

	private void SendForestAnalyticsEvent()
	{
		analyticsEventData = new Dictionary<string, object>
		{
			{"forestComplete", true}
		};
		
		stateMan.AnalyticsEvent("finishedTheForest", analyticsEventData);
	}

	private void StartMusic()
	{
	}

	protected override IEnumerator EnterNarrative()
	{
		yield return StartCoroutine(base.EnterNarrative());
	}

	protected override IEnumerator ExitNarrative()
	{
		yield return StartCoroutine(base.ExitNarrative());
	}

	/// <summary>
	/// The walk is started without waiting. Once the actor's right bound reaches x −965 the tint to
	/// maskColor begins, and the method returns when the walk ends. If the actor is already past
	/// that line, the tint starts at once.
	/// </summary>
	private IEnumerator WalkManOutBackDoor(Actor actor, Vector2 destPosition)
	{
		StartCoroutine(actor.WalkTo(destPosition));

		while(actor.RightBound.x < -965f)
			yield return null;
		
		StartCoroutine(actor.TransitionToColor(maskColor, 0.5f));
		
		while(actor.IsMoving)// Walk ending after so they're off-screen
			yield return null;
	}

	// If this boat scene, set everyone to walk backwards (makes the cut between boats look more seamless) and turn right function starts
	private IEnumerator StartMenPaddling()
	{
		// The flag is set before the first yield, which runs inside StartCoroutine, so PlayerLook
		// does not start a second copy next frame. Each vehicle turns the men right in its own
		// order. In the barrels stages Walk is the swimming stroke, and on the rock only two men
		// turn.
		haveStartedPaddling = true;

		if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
		{
			hastyBeard.FaceDirection(Actor.Facing.Right);
			hastyBeard.SetAnimatorBool("Walk", true);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			steadyBeard.FaceDirection(Actor.Facing.Right);
			steadyBeard.SetAnimatorBool("Walk", true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			braveBeard.FaceDirection(Actor.Facing.Right);
			braveBeard.SetAnimatorBool("Walk", true);
		}
		else if((bool)roomState["aboveRaft"])
		{
			steadyBeard.SetAnimatorBool("IsPaddling_Raft", true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			hastyBeard.FaceDirection(Actor.Facing.Right);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			braveBeard.FaceDirection(Actor.Facing.Right);
		}
		else if((bool)roomState["aboveRowboat"])
		{
			steadyBeard.SetAnimatorBool("IsPaddling_Boat", true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			hastyBeard.FaceDirection(Actor.Facing.Right);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			braveBeard.FaceDirection(Actor.Facing.Right);
		}
		else if((bool)roomState["aboveTree"])
		{
			steadyBeard.SetAnimatorBool("IsPaddling_Tree", true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			hastyBeard.FaceDirection(Actor.Facing.Right);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			braveBeard.FaceDirection(Actor.Facing.Right);
		}
		else if((bool)roomState["aboveRock"])
		{
			steadyBeard.FaceDirection(Actor.Facing.Right);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			braveBeard.FaceDirection(Actor.Facing.Right);
		}
		else
		{
			hastyBeard.FaceDirection(Actor.Facing.Right);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			steadyBeard.FaceDirection(Actor.Facing.Right);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			braveBeard.FaceDirection(Actor.Facing.Right);
		}

		// Not reached when TurnLeft stops this coroutine partway, which leaves allPaddling false.
		allPaddling = true;
	}

	private IEnumerator TurnLeft()
	{
		// Stops an unfinished StartMenPaddling, so it cannot turn men right after this left turn,
		// and stops a running TurnRight for the same reason.
		if(!allPaddling && ieStartMenPaddling != null)
		{
			StopCoroutine(ieStartMenPaddling);
			ieStartMenPaddling = null;
		}

		if(ieTurnRight != null)
		{
			StopCoroutine(ieTurnRight);
			ieTurnRight = null;
		}

		// Set on the first step, before any wait, so PlayerLook's left-turn branch fires once per
		// turn.
		facingLeft = true;
		
		// Barrels men turn and stop stroking in the reverse of the order StartMenPaddling used. On
		// the vehicles the left man turns first, then the steady man stops paddling and the right
		// man turns. On the rock, only the centre man follows the left man.
		if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
		{
			braveBeard.FaceDirection(Actor.Facing.Left);
			braveBeard.SetAnimatorBool("Walk", false, true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			steadyBeard.FaceDirection(Actor.Facing.Left);
			steadyBeard.SetAnimatorBool("Walk", false, true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			hastyBeard.FaceDirection(Actor.Facing.Left);
			hastyBeard.SetAnimatorBool("Walk", false, true);
		}
		else
		{
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			if((bool)roomState["aboveRock"])
				burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left);
			else if((bool)roomState["aboveRaft"])
			{
				steadyBeard.SetAnimatorBool("IsPaddling_Raft", false, true);
				
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				
				burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
			}
			else if((bool)roomState["aboveRowboat"])
			{
				steadyBeard.SetAnimatorBool("IsPaddling_Boat", false, true);
				
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				
				burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
			}
			else if((bool)roomState["aboveTree"])
			{
				steadyBeard.SetAnimatorBool("IsPaddling_Tree", false, true);
				
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				
				burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
			}
			else
				burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
		}
	}

	// If this boat scene, camera turns right makes guys resume paddling if they had started
	private IEnumerator TurnRight()
	{
		// Mirror of TurnLeft: cancels a running TurnLeft and clears facingLeft at once. Strokes
		// restart only if paddling had already begun, so an early look right only turns heads.
		if(ieTurnLeft != null)
		{
			StopCoroutine(ieTurnLeft);
			ieTurnLeft = null;
		}

		facingLeft = false;

		if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
		{
			hastyBeard.FaceDirection(Actor.Facing.Right);
			
			if(haveStartedPaddling)
				hastyBeard.SetAnimatorBool("Walk", true, true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			steadyBeard.FaceDirection(Actor.Facing.Right);
			
			if(haveStartedPaddling)
				steadyBeard.SetAnimatorBool("Walk", true, true);
			
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			
			braveBeard.FaceDirection(Actor.Facing.Right);
			
			if(haveStartedPaddling)
				braveBeard.SetAnimatorBool("Walk", true, true);
		}
		else
		{
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			if(haveStartedPaddling)
			{
				if((bool)roomState["aboveRaft"])
					steadyBeard.SetAnimatorBool("IsPaddling_Raft", true, true);
				else if((bool)roomState["aboveRock"])// Man on the rock may be sitting in eyes-closed contemplation that should not be disturbed
					burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right);
				else if((bool)roomState["aboveRowboat"])
					steadyBeard.SetAnimatorBool("IsPaddling_Boat", true, true);
				else if((bool)roomState["aboveTree"])
					steadyBeard.SetAnimatorBool("IsPaddling_Tree", true, true);
				
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			}

			burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Right);
		}
	}

	// Use same V Scene Player Look function but with fading in of fog and drifting of mountains during last bit of camera movement
	private IEnumerator PlayerLook()
	{
		// Runs each frame while the camera moves. Dragging left past the starting X turns the men
		// left, and any move right while they face left turns them back. The first move right of
		// the start, while they face right, starts paddling. The loop ends once enteringFog is
		// set, or when input goes off outside the pause menu.
		inputMan.EnableInput();

		while(!enteringFog && (inputMan.InputActive || PauseMenu.Active))
		{
			if(camera.IsMoving)
			{
				// ieTurnLeft is reused only while it is set; TurnRight clears it, so a later left
				// turn makes a fresh enumerator.
				if(!facingLeft && camera.MoveDirection == Vector2.left && camera.X < initialCameraPosition.x)
				{
					if(ieTurnLeft == null)
						ieTurnLeft = TurnLeft();

					StartCoroutine(ieTurnLeft);
				}
				else if(facingLeft && camera.MoveDirection == Vector2.right)
				{
					if(ieTurnRight == null)
						ieTurnRight = TurnRight();

					StartCoroutine(ieTurnRight);
				}
				else if(!haveStartedPaddling && !facingLeft && camera.X > initialCameraPosition.x)
				{
					// Creates a new StartMenPaddling, but haveStartedPaddling is set on its first
					// step, so this branch runs once.
					ieStartMenPaddling = StartMenPaddling();
					StartCoroutine(ieStartMenPaddling);
				}
			}

			yield return null;
		}
	}

	// Scale fog images to make up for scaled up camera
	private IEnumerator ScaleFog(bool zoomIn = false)
	{
		// On every frame of a zoom, keeps the fog's vertical scale equal to the camera's zoom
		// factor. It also grows or shrinks the bottom fill with the move's progress t = (MoveTime
		// − RemainingTime) / MoveTime. Example: MoveTime 6 and RemainingTime 1.5 give t 0.75, so
		// the fill is 3.84 when zooming in and 1.28 when zooming out. If the camera is not moving
		// when this starts, it goes straight to the end values.
		while(camera.IsMoving)
		{
			float zoomScaleFactor = camera.ZoomScaleFactor;
			
			fogFG_01.LocalYScale = zoomScaleFactor;
			fogFG_02_Top.LocalYScale = zoomScaleFactor;
			fogFG_02_Bottom.LocalYScale = zoomScaleFactor;

			if(zoomIn)
			fogBG_BottomFill.LocalYScale = Mathf.Lerp(0f, 5.12f, (camera.MoveTime - camera.RemainingTime) / camera.MoveTime);
			else
			fogBG_BottomFill.LocalYScale = Mathf.Lerp(5.12f, 0f, (camera.MoveTime - camera.RemainingTime) / camera.MoveTime);

			fogBG.LocalYScale = zoomScaleFactor;
			// fogBG sits on top of the fill, so the two stay joined while the fill changes height.
			fogBG.Y = fogBG_BottomFill.Y + fogBG_BottomFill.Height;

			yield return null;
		}
		
		// After the move the values snap to their ends. When zoomed out the fill has zero height,
		// so fogBG takes the fill's own Y.
		float finalZoomScaleFactor = camera.ZoomScaleFactor;
		
		fogFG_01.LocalYScale = finalZoomScaleFactor;
		fogFG_02_Top.LocalYScale = finalZoomScaleFactor;
		fogFG_02_Bottom.LocalYScale = finalZoomScaleFactor;

		fogBG.LocalYScale = finalZoomScaleFactor;
		
		if(zoomIn)
		{
			fogBG_BottomFill.LocalYScale = 5.12f;
			fogBG.Y = fogBG_BottomFill.Y + fogBG_BottomFill.Height;
		}
		else
		{
			fogBG_BottomFill.LocalYScale = 0f;
			fogBG.Y = fogBG_BottomFill.Y;
		}
	}

	/// <summary>
	/// Passed to MoveTo as the step to run on arrival at the sea floor: ends the stroke and the
	/// swimming pose.
	/// </summary>
	private IEnumerator StopWalk(Actor actor)
	{
		actor.SetAnimatorBool("Walk", false);
		actor.SetAnimatorBool("InWater", false, true);

		yield return null;
	}

	private IEnumerator WatchSjoormRevealMusic()
	{
		// Hands the reveal clip over to the theme loop without a gap. It polls once per frame
		// until the reveal clip has less than four frames' time left, schedules the loop on the
		// audio DSP clock for that moment, waits it out and sets the flag. Example: clip length
		// 60, channel time 59.95 and DeltaTime 0.0167 give 0.05 < 0.067, so the loop starts 0.05 s
		// later. With no channel for the reveal clip, the loop plays at once.
		AudioSource sjoormRevealChannel = mxMan.GetChannel(mxSjoormRevealAndThemeLoop);

		if(sjoormRevealChannel != null)
		{
			float timeRemaining;
			
			// The do-while yields first, so the channel time is read after at least one frame of
			// playback.
			do
			{
				yield return null;
				
				timeRemaining = mxSjoormRevealAndThemeLoop.length - sjoormRevealChannel.time;
			}
			while(timeRemaining > 4f * DeltaTime);
			
			mxMan.PlayScheduled(mxSjoormThemeLoop, (float)AudioSettings.dspTime + timeRemaining, true);
			
			yield return new WaitForSeconds(timeRemaining);
		}
		else
			mxMan.Play(mxSjoormThemeLoop, true);
		
		// Callers that stop this coroutine early still see the flag false, and so fade the reveal
		// clip rather than the loop.
		sjoormRevealMusicHasFinished = true;
		
		yield return null;
	}

	private IEnumerator BoardRock(Actor actor, Vector2 destPosition)
	{
		// Swims to the shared boarding point, then switches to walking on land for the last leg.
		// On arrival the hasty man is swapped for a sitting prop, which the zoom-in later
		// reverses.
		yield return StartCoroutine(actor.WalkTo(burlyRockBoardWaypoints[2]));

		actor.SetAnimatorBool("InWater", false, true);
		actor.SetFootsteps(footsteps);
		
		yield return StartCoroutine(actor.WalkTo(destPosition));

		if(actor == hastyBeard)
		{
			hastyBeard.Hide();
			sittingHastyBeard.Enable();
		}
		else if(actor == steadyBeard)
			actor.FaceDirection(Actor.Facing.Left);
	}

	// If you quit and return and had arrived at forest, start at forest
	private void StartAtForest()
	{
		// Jumps straight to the beach state that the arrival sequences end in: fog at half alpha,
		// men at beach scale 0.4 with beach footsteps, and no transition replayed.
		burlyMask.SetColor(Color.white, false, false);

		camera.Position2D = cameraBeachWaypoint;

		burlyMen.LocalUniformScale2D = 0.4f;
		burlyMen.SetPositions(burlyBeachWaypoints, false, false);
		burlyMen.Z = 651f;
		burlyMen.SetFootsteps(beachFootsteps);
		
		belowWaterObjects.SetActive(false);
		aboveWaterObjects.SetActive(false);
		dxOverlay.Disable();

		forestObjects.SetActive(true);

		forestFog_Bottom.Alpha = 0.5f;
		forestFog_Top.Alpha = 0.5f;
		
		// ForestSetup runs before input is enabled, so the animals and the door respond from the
		// first touch.
		ForestSetup();
		StartCoroutine(StartForestMusic());
		StartCoroutine(mxMan.FadeIn(sfxBeachAmbience, 0.3f, defaultFadeTime));
		
		puffinChatter.PlayAudio();
		forestAmbience.PlayAudio();

		inputMan.EnableInput();
	}

	/// <summary>
	/// Wires the beach touch handlers and builds the free-spot pools. Entry i of each destination
	/// array becomes animal i's current spot, and entries past the last animal join the pool.
	/// Example: 5 puffin destinations and 3 puffins put entries 3 and 4 in the pool. The pools are
	/// appended to and never cleared here, so this runs once per entry to the beach.
	/// </summary>
	private void ForestSetup()
	{
		// Set memory of animal destinations
		for(int i=0; i<puffinDestinations.Length; i++)
		{
			if(i < puffins.Length)
			{
				puffinDestinations[i] = puffins[i].Position2D;
				puffins[i].GetComponent<TouchListener>().OnTouch = OnTouch_Puffin;
			}
			else// Will be used as a destination by another puffin later
				openPuffinDestinations.Add(puffinDestinations[i]);
		}

		for(int i=0; i<birdDestinations.Length; i++)
		{
			if(i < birds.Length)
			{
				birdDestinations[i] = birds[i].Position2D;
				birds[i].GetComponent<TouchListener>().OnTouch = OnTouch_Bird;
			}
			else// Will be used as a destination by another bird later
				openBirdDestinations.Add(birdDestinations[i]);
		}

		// Set listeners
		coffeeShopDoor.GetComponent<TouchListener>().OnTouch = OnTouch_CoffeeShopDoor;
		moose.GetComponent<TouchListener>().OnTouch = OnTouch_Moose;

		// Set camera waypoints
		bottomOfStepsWaypoint = new Vector2(coffeeShopDoor.X, burlyBeachDryLandWaypoint.y);
		// The walk into the shop climbs at the door's X from dry-land height up to y 792, then
		// steps 141.5 to the right to the interior point.
		doorFrameWaypoint = new Vector2(coffeeShopDoor.X, 792f);
		rorbuInteriorWaypoint = new Vector2(doorFrameWaypoint.x + 141.5f, doorFrameWaypoint.y);
		
		// Touch settings
		burlyMask.ResetInteractionOptions();
		// The mask is set to steer the men toward the touch, accept touches outside itself and
		// move on every drag, then hidden.
		burlyMask.controllingBurlyMen = true;
		burlyMask.allowTouchOutsideOfMask = true;
		burlyMask.alwaysMoveOnDrag = true;
		burlyMask.Hide();

		// Applied now and registered once; the Contains check stops a second registration when
		// Scene_OceanFloor has already added it.
		ResolutionUpdate();

		// The men move at the same 0.75 × standard speed as the camera, so they keep pace with the
		// view.
		camera.MoveSpeed = camera.StandardMoveSpeed * 0.75f;
		if(!camera.UpdateEvents.Contains(ResolutionUpdate))
			camera.UpdateEvents.Add(ResolutionUpdate);

		// Bounds are read from the collider before its object is switched off; the collider only
		// supplies these numbers.
		camera.SetBounds(forestBounds.bounds.min, forestBounds.bounds.max);
		forestBounds.gameObject.SetActive(false);
		
		camera.ignoreBounds = false;
		burlyMen.MoveSpeed = camera.MoveSpeed;
	}

	// Method called to reset the camera when returning into this scene
	private void ResolutionUpdate()
	{
		// Sets the orthographic size, half the view height in world units, to 768; it is kept on
		// camera.UpdateEvents while the beach or the ocean floor is in use.
		camera.MainCamera.orthographicSize = 768f;
	}

	private IEnumerator JumpOffRock(Actor actor)
	{
		yield return StartCoroutine(actor.WalkTo(hastyBeardStandWaypoint));
		
		// InWater and Walk turned on with a speed multiplier of 0 freeze a swim pose for the jump.
		// The man moves 0.2 s up to the air point and 0.5 s down into the water, and is then
		// hidden.
		actor.SetAnimatorBool("InWater", true);
		
		actor.SetAnimatorBool("Walk", true, true);
		actor.SetAnimatorSpeedMultiplier(0f);
		yield return StartCoroutine(actor.MoveTo(rockJumpAirWaypoint, 0.2f));
		
		yield return StartCoroutine(actor.MoveTo(rockJumpWaterWaypoint, 0.5f));
		
		actor.Hide();
	}

	private IEnumerator WalkOntoBeach(Actor actor, Vector2 destPosition)
	{
		yield return StartCoroutine(actor.WalkTo(burlyBeachDryLandWaypoint));
		yield return StartCoroutine(actor.WalkTo(destPosition));
	}

	// Jump off the vehicle onto the beach
	private IEnumerator JumpOffRaft(Actor actor, Vector2 destPosition)
	{
		// Men other than steady are facing away, so they turn to the front and then to their left
		// side, waiting for each turn animation before walking.
		if(actor != steadyBeard)
		{
			actor.SetAnimatorBool("IsFacingAway", false);
			
			yield return StartCoroutine(actor.WaitForAnimationToFinish("Turn-Front"));
			actor.FaceDirection(Actor.Facing.Left);
			
			yield return StartCoroutine(actor.WaitForAnimationToFinish("Turn-Side"));
		}

		// Every man first walks to the left man's spot, so all three jump from the same edge.
		yield return StartCoroutine(actor.WalkTo(burlyRaftLeftWaypoint));
		
		actor.SetAnimatorBool("InWater", true);
		
		actor.SetAnimatorBool("Walk", true, true);
		// Frozen pose for the hop, 0.0667 s up and 0.1 s down; the animator is then reset so
		// normal walking resumes.
		actor.SetAnimatorSpeedMultiplier(0f);
		actor.FaceDirection(Actor.Facing.Left);
		yield return StartCoroutine(actor.MoveTo(burlyRaftJumpWaypoint, 0.0667f));
		
		yield return StartCoroutine(actor.MoveTo(burlyRaftLandWaypoint, 0.1f));
		
		actor.ResetAnimator();
		yield return StartCoroutine(actor.WalkTo(destPosition));
	}

	// Jump up into the Rowboat
	private IEnumerator JumpIntoRowboat(Actor actor , Vector2 destPosition)
	{
		// All three leave the bank from the same point and land on the centre seat. The brave man
		// stays there; the others walk to their own seats once the pose is unfrozen.
		yield return StartCoroutine(actor.WalkTo(backDoorExteriorWaypoints.BurlyWaypoints[1].Waypoints[2]));
		
		actor.SetAnimatorBool("InWater", true);
		
		actor.SetAnimatorBool("Walk", true, true);
		actor.SetAnimatorSpeedMultiplier(0f);
		actor.FaceDirection(Actor.Facing.Right);
		yield return StartCoroutine(actor.MoveTo(burlyRowboatJumpWaypoint, 0.1f));
		
		yield return StartCoroutine(actor.MoveTo(burlyRowboatPositions[1], 0.1f));
		
		actor.SetAnimatorBool("InWater", false);
		actor.SetAnimatorBool("Walk", false, true);
		actor.SetAnimatorSpeedMultiplier(1f);

		if(actor != burlyMen.BraveBeard)
			yield return StartCoroutine(actor.WalkTo(destPosition));
	}

	// Gives level of life to each line
	private IEnumerator ShimmerLine(Prop line)
	{
		// A coin flip picks the phase: one scheme starts from the current alpha toward 0.5, and
		// the other jumps to 0.5 and rises first. Each fade lasts a random 0.35–0.65 s, so the
		// lines drift out of step. surfaceLinesGroup.Enabled is checked only between full cycles.
		if(Random.Range(0, 2) == 0)
		{
			// Fading scheme 1
			while(surfaceLinesGroup.Enabled)
			{
				yield return StartCoroutine(line.FadeTo(0.5f, UnityEngine.Random.Range(0.35f, 0.65f)));
				yield return StartCoroutine(line.FadeTo(1f, UnityEngine.Random.Range(0.35f, 0.65f)));
			}
		}
		else
		{
			// Fading scheme 2
			line.Alpha = 0.5f;
			while(surfaceLinesGroup.Enabled)
			{
				yield return StartCoroutine(line.FadeTo(1f, UnityEngine.Random.Range(0.35f, 0.65f)));
				yield return StartCoroutine(line.FadeTo(0.5f, UnityEngine.Random.Range(0.35f, 0.65f)));
			}
		}
	}

	// Method to start after some time since boat cut
	private IEnumerator StartForestMusic()
	{
		// The loop starts fading in 7.5 s after the intro begins, over 4 s, whatever the intro's
		// length.
		mxMan.Play(mxTheForestIntro, false);
		yield return new WaitForSeconds(7.5f);
		StartCoroutine(mxMan.FadeIn(mxTheForestLoop, 4f, true));
	}

	// While the mask is held at its right edge and the camera is still, rotate the cursor
	private IEnumerator RotateCursorDuringMountainMovement()
	{
		while(inputMan.InputActive)
		{
			// Rotates the cursor only while a touch holds the right mask edge at its limit and the
			// camera is still, at the camera's move speed per second.
			if(inputMan.IsBeingTouched && !camera.IsMoving && burlyMask.MaskRight.NearMax && burlyMask.TouchedMask == burlyMask.MaskRight)
				BurlyCursor.Rotate(camera.MoveSpeed * Time.deltaTime);

			yield return null;
		}

		// Cleared when input turns off, so MoveMountains can start a new watcher later.
		ieRotateCursor = null;
	}

	private IEnumerator MoveMountains()
	{
		// Widths used to wrap the layers around as they leave the screen to the left
		float mountainsHalfWidth = (mountainsLayers[4].RightBound.x - mountainsLayers[0].LeftBound.x) * 0.5f;
		// Strip widths span from layer 0's left edge to layer 4's right edge, so both arrays need
		// at least five layers.
		float cloudsHalfWidth = (cloudsLayers[4].RightBound.x - cloudsLayers[0].LeftBound.x) * 0.5f;


		// Move mountains and clouds indefinitely while the men are paddling and facing right
		while(true)
		{
			if(!facingLeft && haveStartedPaddling)
			{
				if(!endingMountainMovement)
				{
					float cameraLeftBound = camera.LeftViewportBound.x;

					// Unflipped, layer 4 is the rightmost layer; flipped, layer 0 is. Once that
					// layer's right edge is left of the view, the group is mirrored and placed
					// half a strip width past the right edge, so it comes back in from the right.
					// Example: scale +1, layer 4's right edge at −2100 and the view's left edge at
					// −1000 → scale becomes −1 and the group jumps right.
					if(mountains.LocalXScale > 0f && mountainsLayers[4].RightBound.x < cameraLeftBound || mountains.LocalXScale < 0f && mountainsLayers[0].RightBound.x < cameraLeftBound)
					{
						mountains.LocalXScale *= -1f;
						mountains.X = camera.RightViewportBound.x + mountainsHalfWidth;
					}

					if(cloudsGroup.LocalXScale > 0f && cloudsLayers[4].RightBound.x < cameraLeftBound || cloudsGroup.LocalXScale < 0f && cloudsLayers[0].RightBound.x < cameraLeftBound)
					{
						cloudsGroup.LocalXScale *= -1f;
						cloudsGroup.X = camera.RightViewportBound.x + cloudsHalfWidth;
					}
				}

				// Mountains scroll at 100 units/s and clouds at 65, which gives parallax;
				// scrolling only runs while the men paddle and face right.
				mountains.X -= 100f * Time.deltaTime;
				cloudsGroup.X -= 65f * Time.deltaTime;

				// One rotation watch at a time; it ends when input goes off and is started again here.
				if(ieRotateCursor == null)
				{
					ieRotateCursor = RotateCursorDuringMountainMovement();
					StartCoroutine(ieRotateCursor);
				}
			}

			yield return null;
		}
	}

	// End mountains conveyer belt and slow camera to moose
	private IEnumerator EndMountainMovement()
	{
		// Stops the wrap, picks the rightmost mountain in view, and waits until its left edge,
		// right edge and centre are all outside the mask. It then stops MoveMountains and disables
		// the mountains; Scene_SjoormAbove waits for that disable.
		endingMountainMovement = true;
		furthestRightMountain = FurthestRightMountain();

		while
		(
			burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(furthestRightMountain.LeftBound)) ||
			burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(furthestRightMountain.RightBound)) ||
			burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(furthestRightMountain.Position))
		)
			yield return null;

		if(ieMoveMountains != null)
		{
			StopCoroutine(ieMoveMountains);
			ieMoveMountains = null;
		}

		mountains.Disable();
	}

	// Finds the mountain that would be most at risk of having a left-side gap once the screen zooms out
	private Prop FurthestRightMountain()
	{
		// Keeps each layer with its left edge, right edge or centre inside the mask and hides the
		// rest, then returns the kept layer with the largest X.
		List<Prop> touchedMountains = new List<Prop>();

		for(int i=0; i<mountainsLayers.Length; i++)
		{
			if
			(
				burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(mountainsLayers[i].LeftBound)) ||
				burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(mountainsLayers[i].RightBound)) ||
				burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(mountainsLayers[i].Position))
			)
			{
				touchedMountains.Add(mountainsLayers[i]);
			}
			else
				mountainsLayers[i].Hide();
		}

		int furthestMountainIndex = 0;

		if(touchedMountains.Count > 0)
		{
			for(int i=1; i<touchedMountains.Count; i++)
			{
				if(touchedMountains[i].X > touchedMountains[furthestMountainIndex].X)
					furthestMountainIndex = i;
			}

			return touchedMountains[furthestMountainIndex];
		}

		return mountainsLayers[0];// fallback when no mountain is in view
	}

	private IEnumerator BobSjoorm()
	{
		// Each half cycle is 16 steps of 1.5 units, one step every two frames, so the sjoorm goes
		// 24 units up over 32 frames and 24 back down. IsMoving is checked only after a full
		// cycle, so the sjoorm is back at its start height when it leaves.
		float bobAmount = 1.5f;

		while(!sjoorm.IsMoving)
		{
			for(int i=0; i<16; i++)
			{
				yield return null;
				yield return null;
				sjoorm.Y += bobAmount;
			}

			for(int i=0; i<16; i++)
			{
				yield return null;
				yield return null;
				sjoorm.Y -= bobAmount;
			}
		}
	}

	/// <summary>
	/// Runs while the actor's Walk bool stays on: raise 10 on frame eleven, lower 5 on frames
	/// thirteen and fifteen, net zero per stroke. The caller ends it by clearing Walk; the saved Y
	/// is then restored and the audio unmuted. Rotation is left for the caller to reset.
	/// </summary>
	private IEnumerator ActorCelebration(Actor actor)
	{
		float actorY = actor.Y;

		actor.AudioSource.mute = true;
		actor.SetAnimatorBool("Walk", true);
		
		// The tilt follows the facing: +15 degrees when facing right, −15 when facing left.
		if(actor.FacingDirection == Actor.Facing.Right)
			actor.Rotation2D = 15f;
		else
			actor.Rotation2D = -15f;

		while(actor.GetAnimatorBool("Walk"))
		{
			while(actor.SVGFile != swimFrameEleven)
			{
				if(actor.GetAnimatorBool("Walk"))
					yield return null;
				else
					break;
			}
			
			if(actor.GetAnimatorBool("Walk"))
				actor.Y += 10f;
			else
				break;
			
			
			while(actor.SVGFile != swimFrameThirteen)
			{
				if(actor.GetAnimatorBool("Walk"))
					yield return null;
				else
					break;
			}
			
			if(actor.GetAnimatorBool("Walk"))
				actor.Y -= 5f;
			else
				break;
			
			
			while(actor.SVGFile != swimFrameFifteen)
			{
				if(actor.GetAnimatorBool("Walk"))
					yield return null;
				else
					break;
			}
			
			if(actor.GetAnimatorBool("Walk"))
				actor.Y -= 5f;
			else
				break;
		}

		actor.Y = actorY;
		actor.AudioSource.mute = false;
	}

	// Rock scene above
	private IEnumerator Scene_AboveRock()
	{
		// Rock route: the camera starts under water to the left of the rock and rises to the
		// surface. A short celebration and dialogue follow, then the men board the rock.
		moon.Position2D = new Vector2(-756.37f, 306f);
		mountainsRock.Enable();
		mountains.Disable();
		clouds = cloudsAboveRock;
		clouds.Enable();
		rock.Enable();

		Vector2 cameraBoardRockWaypoint = new Vector2(-693f, 0f);
		// The camera starts 1269 left of the boarding point, at −693 − 1269 = −1962; the surface
		// points are offsets from that X.
		float cameraStartX = cameraBoardRockWaypoint.x - 1269f;
		camera.X = cameraStartX;

		float cameraUnderwaterY = -1536f;
		camera.Y = cameraUnderwaterY;

		Vector2[] burlySurfaceWaypoints = new Vector2[3] {new Vector2(cameraStartX - 313.5f, -327.5f),
															new Vector2(cameraStartX + 15.5f, -327.5f),
															new Vector2(cameraStartX + 264.5f, -327.5f)};

		burlyRockBoardWaypoints = new Vector2[3] {new Vector2(cameraBoardRockWaypoint.x - 313.5f, -327.5f),
													new Vector2(cameraBoardRockWaypoint.x + 15.5f, -327.5f),
													new Vector2(cameraBoardRockWaypoint.x + 264.5f, -327.5f)};

		Vector2[] burlyRockWaypoints = new Vector2[3] {new Vector2(-201.5f, -8.4f),
														new Vector2(18.5f, -8.4f),
														new Vector2(206.5f, -120f)};

		burlyMen.MoveSpeed = 0.75f * camera.MoveSpeed;

		burlyMen.SetColor(interiorSilhouetteColor);
		burlyMen.SetFootsteps(swimmingFootsteps);
		// Unless the men arrive from the seals, they are placed at the surface points and then
		// pushed down so they can rise into view. Example for steady: −327.5 + 0.25 × (−1536) −
		// 780.5 = −1492.
		if(stateMan.PreviousRoom != "TheSeals")
		{
			burlyMen.SetPositions(burlySurfaceWaypoints, false, false);
			burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Left, false);
			steadyBeard.Y += (0.25f * cameraUnderwaterY) - 780.5f;
			braveBeard.Y += (0.25f * cameraUnderwaterY) - 625.5f;
			hastyBeard.Y += (0.25f * cameraUnderwaterY) - 893.5f;
			StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f));
		}
		else
		{
			// Arriving from the seals, the men keep their current layout, shifted by the camera's
			// start offset.
			steadyBeard.X += cameraStartX;
			braveBeard.X += cameraStartX;
			hastyBeard.X += cameraStartX;

			steadyBeard.Y += cameraUnderwaterY;
			braveBeard.Y += cameraUnderwaterY;
			hastyBeard.Y += cameraUnderwaterY;
		}

		dxOverlay.SetColor(maskColor, false);
		dxOverlay.X = camera.X;

		depthGradient.Alpha = 0f;
		water.Alpha = 0f;

		narrativeWater.Enable();
		narrativeWater.Alpha = 0f;
		narrativeWater.X = camera.X;

		burlyMask.Hide();

		waterOverlay.Enable();
		waterOverlay.X = camera.X;

		// The camera rises to the surface in 2.75 s, while the men take 3 s each, staggered by
		// half the usual pause.
		camera.ignoreBounds = true;
		StartCoroutine(camera.PanTo(new Vector2(camera.X, 0f), 2.75f, burlyCurves.EaseInOut));

		StartCoroutine(mxMan.FadeIn(sfxAmbienceOpenSeaStandard, camera.MoveTime));

		StartCoroutine(narrativeWater.FadeIn(camera.MoveTime));

		StartCoroutine(braveBeard.MoveTo(burlySurfaceWaypoints[1], 3f, burlyCurves.EaseIn));
		yield return new WaitForSeconds(0.5f * burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(steadyBeard.MoveTo(burlySurfaceWaypoints[0], 3f, burlyCurves.EaseIn));
		yield return new WaitForSeconds(0.5f * burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(hastyBeard.MoveTo(burlySurfaceWaypoints[2], 3f, burlyCurves.EaseIn));

		while(camera.IsMoving)
			yield return null;

		if((bool)stateMan.VisitedPaths["sealsSurface"])// This scene was played with Hasty Beard before the end of the Seals - cut right to the end narrative
		{
			braveBeard.FaceDirection(Actor.Facing.Right, false);

			yield return StartCoroutine(dxMan.Say("SURP_0001", true));
		}
		else
		{
			StartCoroutine(dxMan.Say("SUNA_0001"));

			yield return StartCoroutine(dxMan.WaitForPause());

			// The order is randomised once for the start of the celebration and again for its end.
			burlyMen.RandomizeBurlyOrder();

			PlayAudioClip(sfxMenSplashingHappily, false);
			StartCoroutine(ActorCelebration(burlyMen.GetInCurrentOrder(0)));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.1f));
			StartCoroutine(ActorCelebration(burlyMen.GetInCurrentOrder(1)));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			StartCoroutine(ActorCelebration(burlyMen.GetInCurrentOrder(2)));
			yield return new WaitForSeconds(2.25f);

			burlyMen.RandomizeBurlyOrder();

			burlyMen.GetInCurrentOrder(0).SetAnimatorBool("Walk", false);
			burlyMen.GetInCurrentOrder(0).Rotation2D = 0f;
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			burlyMen.GetInCurrentOrder(1).SetAnimatorBool("Walk", false);
			burlyMen.GetInCurrentOrder(1).Rotation2D = 0f;
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			burlyMen.GetInCurrentOrder(2).SetAnimatorBool("Walk", false);
			burlyMen.GetInCurrentOrder(2).Rotation2D = 0f;

			yield return StartCoroutine(dxMan.WaitForLineToFinish());

			while(IsPlayingAudio) yield return null;
		}

		while(burlyMen.IsMoving) yield return null;

		if(!(bool)stateMan.VisitedPaths["sealsSurface"])// Else, they're already paddling so just do the motion
		{
			braveBeard.FaceDirection(Actor.Facing.Right);

			yield return StartCoroutine(dxMan.Say("SUNA_0002"));
		}

		hastyBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		braveBeard.FaceDirection(Actor.Facing.Right);
		braveBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		steadyBeard.SetAnimatorBool("Walk", true);

		if(!(bool)stateMan.VisitedPaths["sealsSurface"])// Else, they're already paddling so just do the motion
		{
			StartCoroutine(dxMan.Say("SUNA_0003", true));

			yield return StartCoroutine(dxMan.WaitForFadeOut());
		}

		mxMan.Play(mxNight, true);
		yield return StartCoroutine(dxMan.WaitForLineToFinish());

		float fadeTime = 4f;


		// The new water fades in from half alpha. Over 4 s the mask, water and men change from the
		// dialogue look to the play look.
		Color tempColor = water.WaterColor;
		tempColor.a = 0.5f;
		water.WaterColor = tempColor;
		burlyMask.Show();

		StartCoroutine(dxOverlay.FadeOut(fadeTime));

		StartCoroutine(narrativeWater.FadeOut(fadeTime, true));

		StartCoroutine(waterOverlay.FadeOut(fadeTime));
		StartCoroutine(water.FadeIn(fadeTime));
		StartCoroutine(depthGradient.FadeIn(fadeTime));

		StartCoroutine(burlyMen.TransitionToColor(maskColor, fadeTime));

		// Hasty and brave board through BoardRock. Steady's walk is run here, so he can face left
		// for the last leg once swimming ends. The camera pans to the boarding point in hasty's
		// move time.
		StartCoroutine(BoardRock(hastyBeard, burlyRockWaypoints[2]));
		StartCoroutine(BoardRock(braveBeard, burlyRockWaypoints[1]));
		StartCoroutine(steadyBeard.WalkTo(burlyRockBoardWaypoints[2]));

		yield return StartCoroutine(camera.PanTo(cameraBoardRockWaypoint, hastyBeard.MoveTime));

		while(steadyBeard.IsMoving)
			yield return null;

		steadyBeard.SetAnimatorBool("InWater", false, true);
		steadyBeard.SetFootsteps(footsteps);
		StartCoroutine(steadyBeard.WalkTo(burlyRockWaypoints[0], steadyBeard.FaceLeft()));
		yield return StartCoroutine(camera.PanTo(Vector2.zero, 1.75f * steadyBeard.MoveTime, burlyCurves.EaseInOut));

		// Set at the end, so the next rock visit takes the short dialogue path.
		stateMan.VisitedPaths["sealsSurface"] = true;
	}

	// Rowboat scene above
	private IEnumerator Scene_AboveRowboat()
	{
		// Rowboat route: the men leave a doorway and reach the boat, the player unties it, and the
		// boat paddles out to open sea.
		backDoorExteriorObjects.Enable();
		rowboat.Enable();

		// The rope touch is wired now, but its collider stays off until the men are aboard.
		rope.GetComponent<TouchListener>().OnTouch = OnTouch_Rope;
		rope.DisableCollider();

		moon.Position2D = new Vector2(40f, 256f);
		mountains.X = 5696f;
		clouds = cloudsAboveRowboat;
		clouds.Enable();

		burlyMask.InitializeWaypoints(backDoorExteriorWaypoints);
		burlyMask.controllingCamera = true;

		// Camera waypoints - concerns: Need to lock bounds during the boat segment
		camera.Position2D = burlyMask.CameraWaypoints["Cave"];

		// Camera bounds run from the cave view to the rowboat view, so dragging cannot go past the
		// boat.
		Vector3 newRoomLeftBound = new Vector3(camera.X, camera.Y, 1f);
		Vector3 newRoomRightBound = new Vector3(burlyMask.CameraWaypoints["Rowboat"].x, camera.Y, 1f);
		camera.SetBounds(newRoomLeftBound, newRoomRightBound);


		// Burly men waypoints
		Vector2[] burlyBackDoorArrivedWaypoints = new Vector2[3] {new Vector2(-1066f, -40.4f),
			new Vector2(-1326f, -40.4f),
			new Vector2(-676f, -40.4f)};

		
		// The men are scaled to 0.6 and share the boat's Z.
		burlyMen.LocalUniformScale2D = 0.6f;
		burlyMen.SetPositions(backDoorExteriorWaypoints.BurlyWaypoints[0].Waypoints, false, false);
		burlyMen.Z = rowboat.Z;

		burlyMen.SetColor(interiorSilhouetteColor);
		
		burlyMen.MoveSpeed = camera.MoveSpeed;
		
		if(!mxMan.IsPlayingClip(sfxAmbienceOpenSeaStandard))
			StartCoroutine(mxMan.FadeIn(sfxAmbienceOpenSeaStandard, 0.3f, 1f));
		
		
		// The screen starts filled with maskColor and fades out while the men begin walking.
		burlyMask.FillScreenWithColor(maskColor);

		yield return new WaitForSeconds(1f);
		
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true, 0.1333f));
		StartCoroutine(steadyBeard.WalkTo(burlyBackDoorArrivedWaypoints[0]));
		StartCoroutine(braveBeard.WalkTo(burlyBackDoorArrivedWaypoints[1]));
		// Only the hasty man uses the tinting walk at this stage.
		StartCoroutine(WalkManOutBackDoor(hastyBeard, burlyBackDoorArrivedWaypoints[2]));

		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(defaultFadeTime));

		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

		// Allow skipping to be with the camera
		inputMan.EnableInput();
		while(camera.X < -716f) yield return null;
		// Input is on just long enough for the player to drag the camera to x −716; then snapping
		// stops and the walk to the water is scripted.
		burlyMask.DisableWaypointSnapping();
		inputMan.DisableInput();

		StartCoroutine(hastyBeard.WalkTo(backDoorExteriorWaypoints.BurlyWaypoints[1].Waypoints[2]));
		StartCoroutine(WalkManOutBackDoor(braveBeard, backDoorExteriorWaypoints.BurlyWaypoints[1].Waypoints[1]));
		StartCoroutine(WalkManOutBackDoor(steadyBeard, backDoorExteriorWaypoints.BurlyWaypoints[1].Waypoints[0]));
		StartCoroutine(burlyMask.PanCameraTo(backDoorExteriorWaypoints.CameraWaypoints[1].x, 2.85f));

		while(burlyMen.IsMoving)
			yield return null;

		yield return new WaitForSeconds(0.1f);

		// The men become children of the boat before the jumps, so they move with it later.
		burlyMen.SetParent(rowboat.Transform, true);

		// The jumps are staggered. Only the brave man's jump is waited for, and he is the one who
		// stays on the centre seat.
		StartCoroutine(JumpIntoRowboat(burlyMen.HastyBeard, burlyRowboatPositions[2]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(JumpIntoRowboat(burlyMen.SteadyBeard, burlyRowboatPositions[0]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		yield return StartCoroutine(JumpIntoRowboat(burlyMen.BraveBeard, burlyRowboatPositions[1]));
		yield return new WaitForSeconds(0.25f);

		burlyMen.BraveBeard.FaceDirection(Actor.Facing.Left);
		
		while(camera.IsMoving)
			yield return null;

		burlyMask.controllingCamera = false;
		burlyMask.controllingBurlyMen = false;
		// Once the men are in the boat, the mask stops driving the camera and the men, and the
		// rope becomes touchable.
		rope.EnableCollider();
		inputMan.EnableInput();

		while(!castOffRope)
			yield return null;

		inputMan.DisableInput();

		yield return StartCoroutine(rope.CoPlayAnimation(false));

		yield return new WaitForSeconds(0.25f);

		mxMan.Play(mxNight, true);

		// The paddle prop follows the steady man, and his footsteps become paddle strokes.
		boatPaddle.SteadyBeard = steadyBeard;
		steadyBeard.SetFootsteps(sfxRaftPaddling);
		steadyBeard.SetAnimatorBool("HasPaddle_Boat", true);
		steadyBeard.SetAnimatorBool("IsPaddling_Boat", true, true);

		yield return new WaitForSeconds(0.2f);

		// Paddling is marked on so MoveMountains scrolls. The dock scenery slides 2286.5 to the
		// left over 6 s, and the camera pans to the origin in the same time.
		haveStartedPaddling = true;
		ieMoveMountains = MoveMountains();
		StartCoroutine(ieMoveMountains);
		StartCoroutine(backDoorExteriorObjects.MoveTo(new Vector2(backDoorExteriorObjects.X - 2286.5f, backDoorExteriorObjects.Y), 6f, burlyCurves.EaseIn));

		camera.ignoreBounds = true;
		yield return StartCoroutine(burlyMask.PanCameraTo(Vector2.zero, backDoorExteriorObjects.MoveTime));

		// Paddling is reset to off, so the player's first look to the right starts it through
		// PlayerLook, as on the other vehicles.
		steadyBeard.SetAnimatorBool("IsPaddling_Boat", false);
		haveStartedPaddling = false;

		// Normal room bounds and mask control come back for the voyage.
		camera.ignoreBounds = false;
		camera.SetBounds(roomLeftBound, roomRightBound);
		burlyMask.canDrag = true;
		burlyMask.controllingCamera = true;
		burlyMask.ResetWaypointStatus();

		backDoorExteriorObjects.Disable();

		fakeSteadyBeard = fakeBoatSteadyBeard;
		fakeBraveBeard = fakeBoatBraveBeard;
		fakeHastyBeard = fakeBoatHastyBeard;
	}

	// Each actor floats above the surface, comes down, then bobs back up
	private IEnumerator BobToSurface(Actor actor, Vector2 destination)
	{
		// The man rises over 3 s to 10–15 units above the target, dips 10–15 below it in 0.25 s,
		// then settles in 0.25 s. Example: target y −269.5 with offsets of 12 gives −257.5, then
		// −281.5.
		Vector2 extremePoint = destination;
		extremePoint.y += Random.Range(10f, 15f);
		Vector2 lowerPoint = destination;
		lowerPoint.y -= Random.Range(10f, 15f);

		yield return StartCoroutine(actor.MoveTo(extremePoint, 3f, burlyCurves.EaseIn));
		yield return StartCoroutine(actor.MoveTo(lowerPoint, 0.25f, burlyCurves.EaseOut));
		yield return StartCoroutine(actor.MoveTo(destination, 0.25f, burlyCurves.EaseIn));
	}

	// Fades out the clouds of the current scene
	private IEnumerator FadeOutClouds(float fogFadeTime)
	{
		// The rock uses its own cloud prop; the other routes fade every enabled layer of the
		// shared strip. The fades are started, not waited for.
		if((bool)roomState["aboveRock"])
			StartCoroutine(cloudsAboveRock.FadeOut(fogFadeTime));
		else
		{
			for(int i=0; i<cloudsLayers.Length; i++)
			{
				if(cloudsLayers[i].Enabled)
					StartCoroutine(cloudsLayers[i].FadeOut(fogFadeTime));
			}
		}

		yield return null;
	}

	// Sjoorm scene above
	private IEnumerator Scene_SjoormAbove()
	{
		// Above route: builds the dialogue list, prepares the chosen vehicle, and lets the player
		// look around until the men have paddled about 8 s facing right. It then runs the fog, the
		// wide-shot reveal, the zoom back in, the white-out and the landing.
		inputMan.DisableInput();

		// The line list is chosen in this order: finale replay, first finale, first encounter
		// (seal or plain), arrival from the seals, repeat. Every path reads indices 0 to 3 later
		// on; a first encounter reads up to 6. The last entry is read only on a first above or
		// seal visit.
		bool firstSjoormEncounter = !(bool)stateMan.VisitedPaths["sjoormBelow"] && !(bool)stateMan.VisitedPaths["sjoormAbove"];
		bool firstAboveEncounter = !(bool)stateMan.VisitedPaths["sjoormAbove"];
		bool firstAboveSelkieEncounter = stateMan.PreviousRoom == "TheSeals" && !(bool)stateMan.VisitedPaths["sjoormAboveSelkies"];
		bool sjoormFinale = stateMan.AllPathsVisited && !(bool)stateMan.VisitedPaths["sjoormFinale"];
		bool sjoormFinaleReplay = (bool)stateMan.VisitedPaths["sjoormFinale"];
		string[] sjoormDX;
		
		if(sjoormFinaleReplay)
			sjoormDX = new string[] {"SFAR_0001", "SFAR_0002", "SFAR_0003", "SFAR_0004", "SFAR_0005"};// Immediately above with everyone
		else if(sjoormFinale)
			sjoormDX = new string[] {"SJFA_0001", "SJFA_0002", "SJFA_0003", "SJFA_0004", "SJFA_0005", "SJFA_0006"};// Immediately above, all ways
		else if(firstSjoormEncounter)
		{
			if(firstAboveSelkieEncounter)// Above for the first time with the seals
				sjoormDX = new string[] {"SJSK_0001", "SJSK_0002", "SJSK_0003", "SJSK_0004", "SJSK_0005", "SJSK_0006", "SJSK_0007", "SJSK_0008"};
			else// Above for the first time, no seals
				sjoormDX = new string[] {"SJAB_0001", "SJAB_0002", "SJAB_0003", "SJAB_0004", "SJAB_0005", "SJAB_0006", "SJAB_0007", "SJAB_0008"};
		}
		else if(stateMan.PreviousRoom == "TheSeals")// From the seals - right after talking to the Selkies
			sjoormDX = new string[] {"SASR_0001", "SASR_0002", "SASR_0003", "SASR_0004", "SASR_0005"};
		else
			sjoormDX = new string[] {"SJAR_0001", "SJAR_0002", "SJAR_0003", "SJAR_0004", "SJAR_0005"};

		// objects
		belowWaterObjects.SetActive(false);
		// Hides the below-water and rock/rowboat props; each branch below enables its own.
		aboveWaterObjects.SetActive(true);
		mountainsRock.Disable();
		waterOverlay.Disable();
		narrativeWater.Disable();
		sittingHastyBeard.Disable();
		rock.Disable();
		rockMask.Disable();
		backDoorExteriorObjects.Disable();
		rowboat.Disable();

		// Camera/background colors
		camera.SetColor(cameraAboveBGColor, false);
		camera.SetBounds(Vector3.zero, Vector3.zero);
		burlyMask.peekPastBounds = true;
		burlyMask.controllingBurlyMen = false;

		// Sjoorm entry
		Vector2 sjoormOffscreenWaypoint = new Vector2(3644f, -5400f);

		// Camera waypoints
		sjoorm.Position2D = sjoormOffscreenWaypoint;
		// The sjoorm waits off-screen, scaled for the wide shot and disabled until the reveal.
		sjoorm.LocalUniformScale2D = cameraWideScaleFactor;

		glow.Disable();
		sjoorm.Disable();

		if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
		{
			Vector2[] burlyWaterSurfaceWaypoints = new Vector2[3]{new Vector2(-272.5f, -269.5f),
																	new Vector2(-33.5f, -269.5f),
																	new Vector2(272.5f, -269.5f)};

			burlyMen.Show();
			burlyMen.SetPositions(burlyWaterSurfaceWaypoints, false, false);
			burlyMen.HastyBeard.FaceDirection(Actor.Facing.Left);
			
			burlyMen.SetAnimatorBool("HasBarrel", true, false);
			StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f));
			burlyMen.SetFootsteps(swimmingFootsteps);

			// Hand off Barrels images to allow null sync
			fakeSteadyBeard = fakeBarrelSteadyBeard;
			fakeBraveBeard = fakeBarrelBraveBeard;
			fakeHastyBeard = fakeBarrelHastyBeard;

			// From the maelstrom, the group's Y is set to −1000 and each man bobs up to his
			// surface point, staggered; only the last rise is waited for.
			if((bool)roomState["aboveBarrelsFromMaelstrom"])
			{
				moon.Position2D = new Vector2(205.5f, 256f);
				mountains.X = 2710.37f;
				clouds = cloudsAboveBarrelsMaelstrom;
				clouds.Enable();

				burlyMen.Y = -1000f;
				
				burlyMask.FillScreenWithColor(maskColor);
				StartCoroutine(mxMan.FadeIn(sfxAmbienceOpenSeaStandard, 0.3f, 2f));
				StartCoroutine(burlyMask.FadeOutFullScreenColor(2f));
				
				yield return new WaitForSeconds(1f);
				
				StartCoroutine(BobToSurface(burlyMen.HastyBeard, burlyWaterSurfaceWaypoints[2]));

				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.5f));
				
				StartCoroutine(BobToSurface(burlyMen.SteadyBeard, burlyWaterSurfaceWaypoints[0]));

				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.5f));

				yield return StartCoroutine(BobToSurface(burlyMen.BraveBeard, burlyWaterSurfaceWaypoints[1]));
			}
			else
			{
				moon.Position2D = new Vector2(205.5f, 256f);
				mountains.X = -5554.5f;
				clouds = cloudsAboveBarrels;
				clouds.Enable();

				// Ambience starts only if it is not already playing, so a loop carried over from
				// before is not restarted.
				if(!mxMan.IsPlayingClip(sfxAmbienceOpenSeaStandard))
					StartCoroutine(mxMan.FadeIn(sfxAmbienceOpenSeaStandard, 0.3f, 2f));
				
				burlyMask.FillScreenWithColor(maskColor);
				
				yield return StartCoroutine(burlyMask.FadeOutFullScreenColor(2f));
			}
		}
		else if((bool)roomState["aboveRaft"])
		{
			moon.Position2D = new Vector2(205.5f, 306f);
			mountains.X = -94.5f;
			cloudsAboveTree.Disable();
			clouds = cloudsAboveRaft;
			clouds.Enable();
			raft.Enable();

			Vector2[] burlyRaftWaypoints = new Vector2[3]{new Vector2(-26f, -6.4f),
															new Vector2(-347f, -6.4f),
															new Vector2(214f, -6.4f)};

			// The men ride the raft as its children, at raft-local positions with sort Z 40.
			burlyMen.SetParent(raft.Transform, false);
			burlyMen.SetPositions(burlyRaftWaypoints, false, false);

			steadyBeard.SetFootsteps(sfxRaftPaddling);

			// Sorting order on the raft
			steadyBeard.Z = 40f;
			braveBeard.Z = 40f;
			hastyBeard.Z = 40f;

			// Silhouette color
			burlyMen.SetColor(menRaftSilhouetteColor);

			// When the previous room is TheUdrost, the brave man is mirrored by flipping his X
			// scale instead of being turned.
			if(stateMan.PreviousRoom == "TheUdrost")
				braveBeard.LocalXScale *= -1f;
			else
				braveBeard.FaceDirection(Actor.Facing.Left);

			// Pick it up
			if(!steadyBeard.GetAnimatorBool("HasPaddle_Raft"))
				steadyBeard.SetAnimatorBool("HasPaddle_Raft", true, true);

			// Water colors
			water.Alpha = 0f;
			waterBG.Alpha = 0f;
			depthGradient.Alpha = 0f;

			dxOverlay.SetColor(maskColor, false);

			if(!mxMan.IsPlayingClip(sfxAmbienceOpenSeaStandard))
				StartCoroutine(mxMan.FadeIn(sfxAmbienceOpenSeaStandard, 0.3f, defaultFadeTime));

			StartCoroutine(depthGradient.FadeIn(defaultFadeTime));
			StartCoroutine(water.FadeIn(defaultFadeTime));
			StartCoroutine(waterBG.FadeIn(defaultFadeTime));
			StartCoroutine(burlyMen.TransitionToColor(maskColor, defaultFadeTime));
			StartCoroutine(raftNarrative.FadeOut(defaultFadeTime));

			// Water, background and depth fade in while the narrative overlay and the men's tint
			// change to play colours; the raft narrative prop is disabled afterwards.
			yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));

			raftNarrative.Disable();
		}
		else if((bool)roomState["aboveRock"])
		{
			yield return StartCoroutine(Scene_AboveRock());
		}
		else if((bool)roomState["aboveRowboat"])
		{
			yield return StartCoroutine(Scene_AboveRowboat());
		}
		else if((bool)roomState["aboveTree"])
		{
			moon.Position2D = new Vector2(205.5f, 256f);
			mountains.X = -1820.5f;
			cloudsAboveRaft.Disable();
			clouds = cloudsAboveTree;
			clouds.Enable();
			tree.Enable();
			// The tree uses its paddle version. The water starts in its dialogue state and changes
			// to normal over 2 s.
			treeSilhouette.SetPaddleVersion();

			Vector2[] burlyMenTreeWaypoints = new Vector2[3]{new Vector2(-140f, 240.0759f),
															new Vector2(-638.3333f, 240.0759f),
															new Vector2(421.6667f, 240.0759f)};

			burlyMen.SetParent(tree.Transform, false);
			burlyMen.SetPositions(burlyMenTreeWaypoints, false, true);

			steadyBeard.SetFootsteps(sfxRaftPaddling);
			steadyBeard.SetAnimatorBool("HasPaddle_Tree", true, true);

			burlyMen.BraveBeard.FaceDirection(Actor.Facing.Left);

			// Silhouette color
			burlyMen.SetColor(menRaftSilhouetteColor);

			// Hand off Tree images to allow null sync
			fakeSteadyBeard = fakeTreeSteadyBeard;
			fakeBraveBeard = fakeTreeBraveBeard;
			fakeHastyBeard = fakeTreeHastyBeard;

			// Water colors
			water.SetToDXState();
			waterBG.Alpha = 0f;
			depthGradient.Alpha = 0f;

			dxOverlay.SetColor(maskColor, false);

			float fadeTime = 2f;

			if(!mxMan.IsPlayingClip(sfxAmbienceOpenSeaStandard))
				StartCoroutine(mxMan.FadeIn(sfxAmbienceOpenSeaStandard, 0.3f, fadeTime));

			StartCoroutine(depthGradient.FadeIn(fadeTime));
			StartCoroutine(water.TransitionToNormalState(fadeTime));
			StartCoroutine(waterBG.FadeIn(fadeTime));
			StartCoroutine(burlyMen.TransitionToColor(maskColor, fadeTime));
			StartCoroutine(treeSilhouette.TransitionToColor(maskColor, fadeTime));

			yield return StartCoroutine(dxOverlay.FadeOut(fadeTime));
		}


		if(!(bool)roomState["aboveRock"])
		{
			// Show same number men in front and men next to boat
			fakeSteadyBeard.Enable();
			fakeBraveBeard.Enable();
			fakeHastyBeard.Enable();

			fakeSteadyBeard.DisableAnimator();
			fakeBraveBeard.DisableAnimator();
			fakeHastyBeard.DisableAnimator();

			fakeSteadyBeard.Hide();
			fakeBraveBeard.Hide();
			fakeHastyBeard.Hide();
			
			if(ieMoveMountains == null)
			{
				ieMoveMountains = MoveMountains();
				StartCoroutine(ieMoveMountains);
			}
		}

		// PlayerLook handles looking left and right. This waits for the first paddling, then
		// counts 8 s only while burlyMen.FacingRight holds, so looking back pauses the count.
		StartCoroutine(PlayerLook());
		while(!haveStartedPaddling) yield return null;

		float elapsedTime = 0f;

		while(elapsedTime < 8f)
		{
			if(burlyMen.FacingRight)
				elapsedTime += DeltaTime;

			yield return null;
		}

		while(!burlyMen.FacingRight) yield return null;

		// Stops PlayerLook, then turns the men right in the vehicle's order before the fog.
		enteringFog = true;

		if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
		{
			hastyBeard.FaceDirection(Actor.Facing.Right);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			steadyBeard.FaceDirection(Actor.Facing.Right);
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			braveBeard.FaceDirection(Actor.Facing.Right);
		}
		else
		{
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

			if((bool)roomState["aboveRock"])
			{
				burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			}

			burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Right);
		}

		// Ends the mountain conveyor while the fog sequence runs.
		ieEndMountainMovement = EndMountainMovement();
		StartCoroutine(ieEndMountainMovement);

		StartCoroutine(mxMan.FadeIn(sfxFogAmbience, 0.75f, 8f));

		StartCoroutine(moon.MoveTo(new Vector2(moon.X, 850f), 14f, burlyCurves.EaseIn));

		// Fog effect - background, foreground, bottom half
		yield return StartCoroutine(fogBG.FadeTo(0.75f, 3f));

		// Fog over 5 s: the bottom fill grows to 5.12 and the background rises to y 256. Clouds
		// and depth fade out, and the mask shifts to the fog tint.
		float fogFadeTime = 5f;
		Vector3 fogBottomFillScale = fogBG_BottomFill.LocalScale;
		fogBottomFillScale.y = 5.12f;
		StartCoroutine(fogBG_BottomFill.ScaleTo(fogBottomFillScale, fogFadeTime));
		StartCoroutine(fogBG.MoveTo(new Vector2(fogBG.X, 256f), fogFadeTime));

		StartCoroutine(fogFG_01.FadeTo(0.75f, fogFadeTime));
		StartCoroutine(FadeOutClouds(fogFadeTime));

		StartCoroutine(sjoormWater.FadeIn(fogFadeTime));
		StartCoroutine(depthGradient.FadeOut(fogFadeTime));
		yield return StartCoroutine(burlyMask.TransitionMaskColor(maskFogColor, fogFadeTime));

		yield return new WaitForSeconds(2f);

		// Fog moves over eyes
		fogFadeTime = 2f;
		// Fog over the eyes: the mask goes white, clears for a moment, then closes again for 3 s.
		StartCoroutine(fogFG_02_Top.FadeIn(fogFadeTime, burlyCurves.EaseInOut));
		StartCoroutine(fogFG_02_Bottom.FadeIn(fogFadeTime, burlyCurves.EaseInOut));
		yield return StartCoroutine(burlyMask.TransitionMaskColor(Color.white, fogFadeTime, burlyCurves.EaseInOut));

		yield return new WaitForSeconds(2f);
		
		// Fog moves off of eyes
		fogFadeTime = 2f;
		StartCoroutine(fogFG_02_Top.FadeOut(fogFadeTime, burlyCurves.EaseInOut));
		yield return StartCoroutine(fogFG_02_Bottom.FadeOut(fogFadeTime, burlyCurves.EaseInOut));

		yield return new WaitForSeconds(1f);

		fogFadeTime = 3f;
		StartCoroutine(fogFG_02_Top.FadeIn(fogFadeTime, burlyCurves.EaseInOut));
		yield return StartCoroutine(fogFG_02_Bottom.FadeIn(fogFadeTime, burlyCurves.EaseInOut));

		yield return new WaitForSeconds(1f);

		moon.Disable();

		// Waits for EndMountainMovement to disable the mountains, then stops the strokes; the rock
		// route has no conveyor and just pauses 1 s.
		if(!(bool)roomState["aboveRock"] && mountains.Enabled)
		{
			while(mountains.Enabled)
				yield return null;

			if((bool)roomState["aboveRaft"])
				steadyBeard.SetAnimatorBool("IsPaddling_Raft", false);
			else if((bool)roomState["aboveRowboat"])
				steadyBeard.SetAnimatorBool("IsPaddling_Boat", false);
			else if((bool)roomState["aboveTree"])
				steadyBeard.SetAnimatorBool("IsPaddling_Tree", false);
			else if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
				StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.1333f, false));
		}
		else// If we're at the rock, forcefully zoom and pan over to Sjoorm and assume that everyone has gone to face forward
		{
			if((bool)roomState["aboveRaft"])
				steadyBeard.SetAnimatorBool("IsPaddling_Raft", false);
			else if((bool)roomState["aboveRowboat"])
				steadyBeard.SetAnimatorBool("IsPaddling_Boat", false);
			else if((bool)roomState["aboveTree"])
				steadyBeard.SetAnimatorBool("IsPaddling_Tree", false);
			else if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
				StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.1333f, false));

			mountainsRock.Disable();

			yield return new WaitForSeconds(1f);
		}

		inputMan.DisableInput();
		enteringFog = false;
		// Camera and men slow to half speed for the reveal; ForestSetup sets a new speed on the
		// beach.
		camera.MoveSpeed *= 0.5f;
		burlyMen.MoveSpeed = camera.MoveSpeed;

		// Bounds are ignored from here on, so the zoom can go past them.
		camera.ignoreBounds = true;
		yield return StartCoroutine(burlyMask.PanCameraTo(Vector2.zero));
		
		// Wide shot over 6 s: the camera zooms out to cameraWideScaleFactor times normal size at
		// (1822, 768). Fog, mask, mountains and water fade, and the stars move and grow 4× (the
		// extension mirrored in X).
		float zoomOutTime = 6f;

		StartCoroutine(mxMan.FadeOut(mxNight, 5f, true, true));
		StartCoroutine(mxMan.FadeOut(sfxFogAmbience, 5f, true, true));
		StartCoroutine(camera.PanAndZoomTo(new Vector2(1822f, 768f), camera.NormalZoomSize * cameraWideScaleFactor, zoomOutTime, burlyCurves.EaseInOut));
		StartCoroutine(fogMountains.FadeOut(zoomOutTime));
		StartCoroutine(burlyMask.FadeOut(zoomOutTime * 0.5f, burlyCurves.EaseIn));
		StartCoroutine(fogFG_02_Top.FadeOut(zoomOutTime));
		StartCoroutine(fogFG_02_Bottom.FadeOut(zoomOutTime));
		StartCoroutine(stars.FadeTo(0.5f, zoomOutTime, burlyCurves.EaseInOut));
		StartCoroutine(starsExtension.FadeTo(0.5f, zoomOutTime, burlyCurves.EaseInOut));
		StartCoroutine(water.FadeOut(zoomOutTime, true));
		StartCoroutine(waterBG.FadeOut(zoomOutTime));

		if((bool)roomState["aboveRock"])
		{
			rockMask.Enable();
			StartCoroutine(rockMask.FadeIn(zoomOutTime));
		}

		// Star positions before the move are saved so the zoom-in can return them, shifted by the
		// camera's end Y.
		Vector2 starsOriginalPosition = stars.Position2D;
		Vector2 starsExtensionOriginalPosition = starsExtension.Position2D;

		StartCoroutine(stars.MoveTo(new Vector2(1772f, 2378f), zoomOutTime, burlyCurves.EaseInOut));
		StartCoroutine(starsExtension.MoveTo(new Vector2(1772f, 5035f), zoomOutTime, burlyCurves.EaseInOut));
		StartCoroutine(stars.ScaleTo(new Vector3(4f, 4f, 1f), zoomOutTime, burlyCurves.EaseInOut));
		StartCoroutine(starsExtension.ScaleTo(new Vector3(-4f, 4f, 1f), zoomOutTime, burlyCurves.EaseInOut));
		// Started after the zoom has been launched, as ScaleFog needs the camera to be moving.
		StartCoroutine(ScaleFog());

		yield return new WaitForSeconds(1f);

		// The men glance back and forth while the camera zooms out.
		braveBeard.FaceDirection(Actor.Facing.Left);

		yield return new WaitForSeconds(2f * burlyMen.PauseBetweenBurlyMen());

		hastyBeard.FaceDirection(Actor.Facing.Left);

		yield return new WaitForSeconds(4f * burlyMen.PauseBetweenBurlyMen());

		hastyBeard.FaceDirection(Actor.Facing.Right);

		yield return new WaitForSeconds(2f * burlyMen.PauseBetweenBurlyMen());

		braveBeard.FaceDirection(Actor.Facing.Right);

		yield return StartCoroutine(camera.WaitForMoveToFinish());

		fogMountains.Disable();
		
		burlyMask.Hide();

		// The reveal music starts together with its watcher, which hands over to the theme loop.
		mxMan.Play(mxSjoormRevealAndThemeLoop, false);
		ieWatchSjoormRevealMusic = WatchSjoormRevealMusic();
		StartCoroutine(ieWatchSjoormRevealMusic);
		
		sjoorm.Enable();
		sjoorm.Alpha = 0f;
		StartCoroutine(sjoorm.FadeIn(3f));
		
		// The sjoorm fades in over 3 s while it rises to y −152; BobSjoorm then runs until it
		// moves again.
		yield return StartCoroutine(sjoorm.WalkTo(new Vector2(sjoormOffscreenWaypoint.x, -152f), burlyCurves.EaseOut));
		
		StartCoroutine(BobSjoorm());
		// Begin DX
		yield return new WaitForSeconds(2f);// Time allowance for Sjoorm to turn around
		yield return StartCoroutine(dxMan.Say(sjoormDX[0], false, true));
		yield return StartCoroutine(dxMan.Say(sjoormDX[1], false, true));
		yield return StartCoroutine(dxMan.Say(sjoormDX[2], false, true));

		// Lines per path: the replay speaks 5 and the first finale 6. A first encounter speaks 7,
		// with the eighth after the exit. A repeat speaks 4, and a fifth after the exit only on a
		// first above or seal visit.
		if(sjoormFinaleReplay)
		{
			sjoorm.Laugh();
			yield return StartCoroutine(dxMan.Say(sjoormDX[3], false, true));
			StartCoroutine(dxMan.Say(sjoormDX[4], true, true));
		}
		else if(sjoormFinale)
		{
			sjoorm.Laugh();
			yield return StartCoroutine(dxMan.Say(sjoormDX[3], false, true));
			yield return StartCoroutine(dxMan.Say(sjoormDX[4], false, true));
			StartCoroutine(dxMan.Say(sjoormDX[5], true, true));
		}
		else if(firstSjoormEncounter)
		{
			yield return StartCoroutine(dxMan.Say(sjoormDX[3], false, true));
			yield return StartCoroutine(dxMan.Say(sjoormDX[4], false, true));
			sjoorm.Laugh();
			yield return StartCoroutine(dxMan.Say(sjoormDX[5], false, true));
			StartCoroutine(dxMan.Say(sjoormDX[6], false, true));
		}
		else
		{
			// The second argument is true only when no closing line follows after the sjoorm
			// leaves.
			StartCoroutine(dxMan.Say(sjoormDX[3], !firstAboveEncounter && !firstAboveSelkieEncounter, true));
		}
		// End DX

		yield return StartCoroutine(dxMan.WaitForPause());

		// The sjoorm dives; its fade-out starts when 3 s of the move remain, so it vanishes as it
		// arrives.
		StartCoroutine(sjoorm.WalkTo(sjoormOffscreenWaypoint, burlyCurves.EaseIn));

		while(sjoorm.RemainingTime > 3f)
			yield return null;
		
		StartCoroutine(sjoorm.FadeOut(3f));

		yield return StartCoroutine(sjoorm.WaitForMoveToFinish());
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());

		if(firstAboveEncounter || firstAboveSelkieEncounter)
		{
			// Begin final DX
			yield return StartCoroutine(dxMan.Say(sjoormDX[sjoormDX.Length - 1], true, true));
		}

		yield return new WaitForSeconds(2f);

		StartCoroutine(fogFG_02_Bottom.FadeTo(0.5f, 3f, burlyCurves.EaseInOut));
		yield return StartCoroutine(fogFG_02_Top.FadeTo(0.5f, 3f, burlyCurves.EaseInOut));

		// Zoom-in target: y 512 for the rock and 384 otherwise, reached in 6 s; the stars return
		// to their saved positions raised by that Y.
		Vector2 cameraNarrativeEndWaypoint = new Vector2(390f, 512f);
		float zoomInTime = 6f;
		
		// Camera zoom in
		if((bool)roomState["aboveRock"])
		{
			StartCoroutine(fogFG_02_Bottom.FadeTo(0.75f, 3f, burlyCurves.EaseInOut));
			StartCoroutine(fogFG_02_Top.FadeTo(0.75f, 3f, burlyCurves.EaseInOut));
			// The sitting prop is swapped back for the hasty man at his standing point, ready for
			// his jump.
			sittingHastyBeard.Disable();
			hastyBeard.Show();
			hastyBeard.Position2D = hastyBeardStandWaypoint;
			StartCoroutine(camera.PanAndZoomTo(cameraNarrativeEndWaypoint, camera.NormalZoomSize, zoomInTime, burlyCurves.EaseInOut));
			starsOriginalPosition.y += cameraNarrativeEndWaypoint.y;
			starsExtensionOriginalPosition.y += cameraNarrativeEndWaypoint.y;
		}
		else
		{
			cameraNarrativeEndWaypoint.y = 384f;
			StartCoroutine(fogFG_02_Bottom.FadeTo(1f, zoomInTime, burlyCurves.EaseInOut));
			StartCoroutine(fogFG_02_Top.FadeTo(1f, zoomInTime, burlyCurves.EaseInOut));
			StartCoroutine(fogBG_BottomFill.FadeTo(0.375f, zoomInTime, burlyCurves.EaseInOut));
			StartCoroutine(fogBG.FadeTo(0.375f, zoomInTime, burlyCurves.EaseInOut));
			StartCoroutine(fogFG_01.FadeOut(zoomInTime, burlyCurves.EaseInOut));
			StartCoroutine(camera.PanAndZoomTo(cameraNarrativeEndWaypoint, camera.NormalZoomSize, zoomInTime, burlyCurves.EaseInOut));
			starsOriginalPosition.y += cameraNarrativeEndWaypoint.y;
			starsExtensionOriginalPosition.y += cameraNarrativeEndWaypoint.y;
		}

		StartCoroutine(stars.MoveTo(starsOriginalPosition, zoomInTime, burlyCurves.EaseInOut));
		StartCoroutine(starsExtension.MoveTo(starsExtensionOriginalPosition, zoomInTime, burlyCurves.EaseInOut));
		StartCoroutine(stars.ScaleTo(new Vector3(1f, 1f, 1f), zoomInTime, burlyCurves.EaseInOut));
		StartCoroutine(starsExtension.ScaleTo(new Vector3(-1f, 1f, 1f), zoomInTime, burlyCurves.EaseInOut));
		StartCoroutine(ScaleFog(true));
		
		StartCoroutine(sjoormWater.FadeOut(zoomInTime, true));
		StartCoroutine(water.FadeIn(zoomInTime));
		StartCoroutine(waterBG.FadeIn(zoomInTime));

		yield return StartCoroutine(camera.WaitForMoveToFinish());

		// Forest Scene
		burlyMask.SetColor(Color.white, false, false);
		forestObjects.SetActive(true);

		beachPlantsGroup.SetActive(false);

		// The forest water colour is saved before the forest props are hidden, and restored when
		// the water fades in.
		Color defaultWaterColor = forestWater.Water.RendererColor;
		forestWater.Alpha = 0f;

		forestBeach.Alpha = 0f;
		forestBeachWhite.Alpha = 0f;
		sandExtension.Alpha = 0f;

		forestClouds.Alpha = 0f;
		forestFog_Top.Alpha = 0f;
		forestFog_Bottom.Alpha = 0f;

		forestDepthGradient.Alpha = 0f;
		forestMountains.Alpha = 0f;

		puffinGroup.SetActive(false);
		forestMainFog.SetActive(false);

		// The sun starts low and hidden, and later rises to its saved position.
		Vector2 originalSunPosition = sun.Position2D;
		sun.Y = 328f;
		sun.Alpha = 0f;

		// Paddling is marked started so that TurnRight, started here without a handle, turns
		// everyone right and restarts the strokes.
		haveStartedPaddling = true;

		// Don't get amiss by turning back out while we're correcting the rotations
		StartCoroutine(TurnRight());

		float transTime = 6f;

		if(!(bool)roomState["aboveRock"])
		{
			StartCoroutine(water.FadeOut(transTime, true));
			StartCoroutine(waterBG.FadeOut(transTime, burlyCurves.EaseInOut));
		}
		else// Left man looks back
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Left);

		// If the watcher is still waiting, the reveal clip is the one sounding, so it is faded.
		// Otherwise the theme loop has taken over and the reveal channel is emptied.
		if(ieWatchSjoormRevealMusic != null && !sjoormRevealMusicHasFinished)
		{
			StopCoroutine(ieWatchSjoormRevealMusic);
			ieWatchSjoormRevealMusic = null;
			StartCoroutine(mxMan.FadeOut(mxSjoormRevealAndThemeLoop, transTime + 1f, true, true));
		}
		else
		{
			mxMan.EmptyChannel(mxSjoormRevealAndThemeLoop);
			StartCoroutine(mxMan.FadeOut(mxSjoormThemeLoop, transTime + 1f, true, true));
		}

		StartCoroutine(stars.FadeOut(transTime, burlyCurves.EaseInOut));
		StartCoroutine(starsExtension.FadeOut(transTime, burlyCurves.EaseInOut));
		// The background turns white over 6 s while the stars fade out.
		yield return StartCoroutine(camera.TransitionToColor(Color.white, transTime, burlyCurves.EaseInOut));

		transTime = 1f;

		if((bool)roomState["aboveRock"])
		{
			StartCoroutine(fogBG.FadeTo(1f, transTime, burlyCurves.EaseInOut));
			StartCoroutine(fogBG_BottomFill.FadeTo(1f, transTime, burlyCurves.EaseInOut));
			StartCoroutine(fogBG.MoveTo(new Vector2(fogBG.X, fogBG.Y + 200f), transTime, burlyCurves.EaseInOut));
			yield return StartCoroutine(fogBG_BottomFill.MoveTo(new Vector2(fogBG_BottomFill.X, fogBG_BottomFill.Y + 200f), transTime, burlyCurves.EaseInOut));
		}
		else
		{
			StartCoroutine(fogBG.FadeTo(1f, transTime, burlyCurves.EaseInOut));
			yield return StartCoroutine(fogBG_BottomFill.FadeTo(1f, transTime, burlyCurves.EaseInOut));
		}

		// Beach props are set to full alpha but kept disabled until the fog is thick, then enabled
		// so they appear under it.
		forestBeach.Alpha = 1f;
		forestBeach.Disable();
		
		forestBeachWhite.Alpha = 1f;
		forestBeachWhite.Disable();

		beachPlantsGroup.SetActive(false);
		sandExtension.Alpha = 1f;
		forestDepthGradient.Alpha = 1f;

		StartCoroutine(StartForestMusic());

		// The sun climbs over 12.25 s and fades in over 2.25 s; only the fade is waited for.
		StartCoroutine(sun.MoveTo(originalSunPosition, 12.25f, burlyCurves.EaseInOut));
		yield return StartCoroutine(sun.FadeIn(2.25f, burlyCurves.EaseIn));
		StartCoroutine(forestClouds.FadeIn(4f, burlyCurves.EaseInOut));

		if((bool)roomState["aboveRock"])
		{
			StartCoroutine(forestFog_Top.FadeIn(4f, burlyCurves.EaseIn));
			StartCoroutine(forestFog_Bottom.FadeIn(4f, burlyCurves.EaseIn));

			yield return new WaitForSeconds(1.5f);

			// On the rock, the left man turns back to the front while the forest fog thickens; the
			// fog then thins to half over 6 s.
			burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);

			while(forestFog_Bottom.IsFading)
				yield return null;
			
			transTime = 6f;

			StartCoroutine(forestFog_Top.FadeTo(0.5f, transTime, burlyCurves.EaseIn));
			StartCoroutine(forestFog_Bottom.FadeTo(0.5f, transTime, burlyCurves.EaseIn));
		}
		else
		{
			StartCoroutine(forestFog_Top.FadeIn(4f, burlyCurves.EaseIn));
			StartCoroutine(forestFog_Bottom.FadeIn(4f, burlyCurves.EaseIn));

			StartCoroutine(fogFG_02_Top.FadeTo(0.75f, 4f, burlyCurves.EaseIn));
			StartCoroutine(fogFG_02_Bottom.FadeTo(0.75f, 4f, burlyCurves.EaseIn));

			// The rowboat paddle stops following steady and is hidden before the landing.
			if((bool)roomState["aboveRowboat"])
			{
				// Disable paddle during rowboat prior to supplying generic paddle
				boatPaddle.MatchSteadyBeard = false;
				boatPaddle.Disable();
			}

			yield return new WaitForSeconds(1.5f);

			// The strokes stop while the fog is at its thickest.
			if((bool)roomState["aboveBarrels"] || (bool)roomState["aboveBarrelsFromMaelstrom"])
			{
				braveBeard.SetAnimatorBool("Walk", false, true);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				steadyBeard.SetAnimatorBool("Walk", false, true);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				hastyBeard.SetAnimatorBool("Walk", false, true);
			}
			else if((bool)roomState["aboveRaft"])
				steadyBeard.SetAnimatorBool("IsPaddling_Raft", false, true);
			else if((bool)roomState["aboveRowboat"])
				steadyBeard.SetAnimatorBool("IsPaddling_Boat", false, true);
			else if((bool)roomState["aboveTree"])
				steadyBeard.SetAnimatorBool("IsPaddling_Tree", false, true);

			while(fogFG_02_Bottom.IsFading)
				yield return null;
			
			transTime = 6f;

			StartCoroutine(forestFog_Top.FadeTo(0.5f, transTime, burlyCurves.EaseIn));
			StartCoroutine(forestFog_Bottom.FadeTo(0.5f, transTime, burlyCurves.EaseIn));
		}

		StartCoroutine(fogBG.FadeTo(0.75f, transTime, burlyCurves.EaseIn));
		StartCoroutine(fogBG_BottomFill.FadeTo(0.75f, transTime, burlyCurves.EaseIn));
		// Over 6 s the bottom fill thins, stretches to 7.12 and slides 200 down.
		StartCoroutine(fogBG_BottomFill.ScaleTo(new Vector3(fogBG_BottomFill.LocalXScale, 7.12f, 1f), transTime, burlyCurves.EaseIn));
		StartCoroutine(fogBG_BottomFill.MoveTo(new Vector2(fogBG_BottomFill.X, fogBG_BottomFill.Y - 200f), transTime, burlyCurves.EaseIn));

		forestBeach.Enable();
		forestBeachWhite.Enable();
		beachPlantsGroup.SetActive(true);

		// Restores the saved colour with the water layer at zero alpha, then fades the water in.
		forestWater.WaterColor = defaultWaterColor;
		forestWater.Water.Alpha = 0f;
		StartCoroutine(forestWater.FadeIn(transTime));

		// Transition foreground water elements
		if(!(bool)roomState["aboveRock"])
		{
			// The surface water's Y scale follows the gap between its Y and the top of fgWater at
			// 0.01 per unit, so a 50-unit gap gives 0.5; MoveFGWaterWithMen updates it later.
			surfaceWater_Water.LocalYScale = (surfaceWater_Water.Y - fgWater.Bounds.max.y) * 0.01f;
			StartCoroutine(fgWater.FadeTo(0.5f, transTime));
		}
		
		StartCoroutine(forestMountains.FadeIn(transTime, burlyCurves.EaseInOut));
		StartCoroutine(forestBeachWhite.FadeOut(transTime, burlyCurves.EaseInOut));
		
		yield return new WaitForSeconds(transTime * 0.5f);

		if((bool)roomState["aboveRaft"] || (bool)roomState["aboveTree"] || (bool)roomState["aboveRowboat"])
		{
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			burlyMen.LeftBurlyMan.SetAnimatorBool("IsFacingAway", true);

			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			burlyMen.RightBurlyMan.SetAnimatorBool("IsFacingAway", true);
		}

		burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right);

		while(forestBeachWhite.IsFading)
			yield return null;

		// Each vehicle lands at its own beach point. Barrels and rock pass no vehicle, and the
		// rock flag selects the jump.
		if((bool)roomState["aboveRaft"])
			yield return StartCoroutine(ForestRevealFromAbove(raft, new Vector2(600f, 484.25f)));
		else if((bool)roomState["aboveTree"])
			yield return StartCoroutine(ForestRevealFromAbove(tree, new Vector2(600f, 478.3f)));
		else if((bool)roomState["aboveRowboat"])
		{
			boatPaddle.Disable();
			yield return StartCoroutine(ForestRevealFromAbove(rowboat, new Vector2(600f, 522f)));
		}
		else// Barrels or rock: no vehicle
			yield return StartCoroutine(ForestRevealFromAbove(null, Vector2.zero, (bool)roomState["aboveRock"]));

		// The rock route hides the above-water group only after the landing.
		if((bool)roomState["aboveRock"])
			aboveWaterObjects.SetActive(false);

		// Set input/ambience
		boundRight.SetActive(true);
		puffinChatter.PlayAudio();
		forestAmbience.PlayAudio();
		burlyMen.SetFootsteps(beachFootsteps);

		inputMan.EnableInput();

		// The flags are written after the analytics event, so its "previously" values still
		// describe earlier runs.
		roomState["arrivedAtForest"] = true;
		SendAnalyticsEvent(true);
		stateMan.VisitedPaths["sjoormAbove"] = true;
		stateMan.VisitedScenes["SjoormAbove"] = true;
		
		if(sjoormFinale)
			stateMan.VisitedPaths["sjoormFinale"] = true;
		else if(firstAboveSelkieEncounter)
			stateMan.VisitedPaths["sjoormAboveSelkies"] = true;
	}

	/// <summary>
	/// Moves fgWater over transTime so its Y ends half its height below the surface water's Y, and
	/// meanwhile rescales the surface water every frame from the gap.
	/// </summary>
	private IEnumerator MoveFGWaterWithMen(Prop objectToWatch, float transTime)
	{
		StartCoroutine(fgWater.MoveTo(new Vector2(fgWater.X, surfaceWater_Water.Y - fgWater.Extents.y), transTime, burlyCurves.EaseInOut));
		
		float elapsedTime = 0f;
		while(elapsedTime < transTime)
		{
			surfaceWater_Water.LocalYScale = (surfaceWater_Water.Y - fgWater.Bounds.max.y) * 0.01f;

			elapsedTime += DeltaTime;
			yield return null;
		}
	}

	private IEnumerator ForestRevealFromAbove(Prop vehicle, Vector2 vehicleBeachWaypoint, bool aboveRock = false)
	{
		float transTime = 6f;
		boundRight.SetActive(false);

		// The men stay muted through the landing and are unmuted in each closing branch.
		burlyMen.Mute();

		Vector2[] burlyBeachedStandingWaypoints = new Vector2[3]{new Vector2(346.4f, 586f),
			new Vector2(500f, 586f),
			new Vector2(653.6f, 586f)};

		if(aboveRock)
		{
			// Jump off
			StartCoroutine(JumpOffRock(hastyBeard));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(JumpOffRock(braveBeard));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(JumpOffRock(steadyBeard));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		}
		else
		{
			// Move vehicle to beach
			if(vehicle != null)
			{
				StartCoroutine(vehicle.MoveTo(vehicleBeachWaypoint, transTime, burlyCurves.EaseInOut));
				StartCoroutine(vehicle.ScaleTo(new Vector3(2f/3f, 2f/3f, 1f), transTime, burlyCurves.EaseInOut));
				StartCoroutine(MoveFGWaterWithMen(vehicle, transTime));
			}

			// Show same number silhouetted men in front of all men and switch all men to silhouettes
			syncFakeMenToRealMen = true;
			silhouetteFakeMen = true;
			fakeBraveBeard.Show();
			fakeHastyBeard.Show();
			SyncFakeMenToRealMen();

			if((bool)roomState["aboveTree"])
			{
				StartCoroutine(treeSilhouette.FadeOut(transTime, burlyCurves.EaseInOut));
				steadyBeard.SetAnimatorBool("IsPaddling_Tree", true);
			}
			else if((bool)roomState["aboveRaft"])
				steadyBeard.SetAnimatorBool("IsPaddling_Raft", true);
			else if((bool)roomState["aboveRowboat"])
				steadyBeard.SetAnimatorBool("IsPaddling_Boat", true);

			if(vehicle == null)// Barrels: no vehicle, so move the men themselves
			{
				// Move the men onto the beach and restore their scales
				fakeSteadyBeard.Show();
				
				Vector2[] burlyStandingPositions = new Vector2[3]{new Vector2(346.4f, 447f),
																		new Vector2(500f, 447f),
																		new Vector2(653.6f, 447f)};
				
				// Dividing by the group scale gives each man a scale that, under the group, comes
				// to 0.4 overall; for example, a group scale of 0.8 gives 0.5.
				Vector3 inverseScale = new Vector3(0.4f/burlyMen.LocalScale.x, 0.4f/burlyMen.LocalScale.y, 1f);
				
				StartCoroutine(hastyBeard.WalkTo(burlyStandingPositions[2], transTime, burlyCurves.EaseInOut));
				StartCoroutine(hastyBeard.ScaleTo(inverseScale, transTime, burlyCurves.EaseInOut));
				StartCoroutine(braveBeard.WalkTo(burlyStandingPositions[1], transTime, burlyCurves.EaseInOut));
				StartCoroutine(braveBeard.ScaleTo(inverseScale, transTime, burlyCurves.EaseInOut));
				StartCoroutine(steadyBeard.WalkTo(burlyStandingPositions[0], transTime, burlyCurves.EaseInOut));
				StartCoroutine(steadyBeard.ScaleTo(inverseScale, transTime, burlyCurves.EaseInOut));
				StartCoroutine(MoveFGWaterWithMen(hastyBeard, transTime));
			}
		}

		// Music/ambience/fog
		StartCoroutine(mxMan.FadeOut(sfxAmbienceOpenSeaStandard, transTime));
		// Open-sea ambience fades out while beach ambience fades in over the same 6 s.
		StartCoroutine(mxMan.FadeIn(sfxBeachAmbience, 0.3f, transTime));
		
		StartCoroutine(fogBG.FadeOut(transTime, burlyCurves.EaseInOut));
		StartCoroutine(fogBG_BottomFill.FadeOut(transTime, burlyCurves.EaseInOut));
		StartCoroutine(fogFG_01.FadeOut(transTime, burlyCurves.EaseInOut));
		StartCoroutine(fogFG_02_Top.FadeOut(transTime, burlyCurves.EaseInOut));
		StartCoroutine(fogFG_02_Bottom.FadeOut(transTime, burlyCurves.EaseInOut));
		
		// Camera
		StartCoroutine(camera.PanAndZoomTo(cameraBeachWaypoint, 768f, transTime, burlyCurves.EaseInOut));

		if(!(bool)roomState["aboveRock"])
		{
			// Foreground fog/men switch pass
			float halfTransTime = transTime * 0.5f;
			
			// Animation switch to hide the fact that we're just rowing still when the camera saturates
			while(camera.RemainingTime > halfTransTime + 1.25f)
				yield return null;

			if((bool)roomState["aboveRaft"])
				steadyBeard.SetAnimatorBool("IsPaddling_Raft", false);
			else if((bool)roomState["aboveRowboat"])
				steadyBeard.SetAnimatorBool("IsPaddling_Boat", false);
			else if((bool)roomState["aboveTree"])
				steadyBeard.SetAnimatorBool("IsPaddling_Tree", false);
			
			// Switch to foreground fog at halfway to make it look smooth
			while(camera.RemainingTime > halfTransTime)
			yield return null;
			
			
			transTime = camera.RemainingTime;
			
			if(!fakeSteadyBeard.IsVisible)
			{
				fakeSteadyBeard.Show();
				SyncFakeMenToRealMen();
			}
			
			steadyBeard.SetColor(Color.white, false);
			steadyBeard.SetAnimatorBool("IsSilhouette", false, true);
			StartCoroutine(fakeSteadyBeard.FadeOut(transTime, burlyCurves.EaseIn));
			
			braveBeard.SetColor(Color.white, false);
			braveBeard.SetAnimatorBool("IsSilhouette", false, true);
			StartCoroutine(fakeBraveBeard.FadeOut(transTime, burlyCurves.EaseIn));
			
			hastyBeard.SetColor(Color.white, false);
			hastyBeard.SetAnimatorBool("IsSilhouette", false, true);
			yield return StartCoroutine(fakeHastyBeard.FadeOut(transTime, burlyCurves.EaseIn));
			
			syncFakeMenToRealMen = false;
			silhouetteFakeMen = false;
			
			fakeSteadyBeard.Disable();
			fakeBraveBeard.Disable();
			fakeHastyBeard.Disable();
		}
		else
			yield return StartCoroutine(camera.WaitForMoveToFinish());

		yield return new WaitForSeconds(0.5f);

		puffinGroup.SetActive(true);
		forestMainFog.SetActive(true);

		if(aboveRock)
		{
			ForestSetup();

			// The rock men were hidden after jumping; they reappear at beach scale off to the
			// right and walk onto the beach.
			burlyMen.Show();
			burlyMen.LocalUniformScale2D = 0.4f;
			burlyMen.SetPositions(burlyBeachRightWaypoints, false, false);
			burlyMen.SetFootsteps(beachFootsteps);
			burlyMen.ResetAnimator();
			burlyMen.SetColor(Color.white);
			burlyMen.Z = 651f;

			boundRight.SetActive(false);
			StartCoroutine(WalkOntoBeach(hastyBeard, burlyBeachWaypoints[2]));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(WalkOntoBeach(braveBeard, burlyBeachWaypoints[1]));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			yield return StartCoroutine(WalkOntoBeach(steadyBeard, burlyBeachWaypoints[0]));

			burlyMen.UnMute();
		}
		else if(vehicle == null)// barrels is null
		{
			while(burlyMen.IsMoving)
				yield return null;
			
			// The barrels men have their own scales reset to 1 and the group set to 0.4, standing
			// at the landing points.
			burlyMen.ResetAnimator();
			steadyBeard.LocalScale = Vector3.one;
			braveBeard.LocalScale = Vector3.one;
			hastyBeard.LocalScale = Vector3.one;
			burlyMen.LocalUniformScale2D = 0.4f;
			burlyMen.SetPositions(burlyBeachedStandingWaypoints, false, false);
			burlyMen.SetFootsteps(beachFootsteps);

			burlyMen.UnMute();
			
			burlyMen.Z = 675f;
			// The barrels prop appears, plays once, then drifts to x 2100 over 12 s while the men
			// walk up.
			barrelsGroup.Enable();
			barrelsGroup.ResetParent(true);
			barrels.GetComponent<TouchListener>().OnTouch = OnTouch_Barrels;

			yield return StartCoroutine(barrels.CoPlayAnimation(false));
			StartCoroutine(barrelsGroup.MoveTo(new Vector2(2100f, barrelsGroup.Y), 12f, burlyCurves.EaseIn));


			ForestSetup();

			StartCoroutine(steadyBeard.WalkTo(burlyBeachWaypoints[0]));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			StartCoroutine(braveBeard.WalkTo(burlyBeachWaypoints[1]));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			yield return StartCoroutine(hastyBeard.WalkTo(burlyBeachWaypoints[2]));

			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		}
		else// vehicle is valid
		{
			// Giveup on detangling from vehicles and just set a big Z and restore the x scales
			burlyMen.ResetParent(true);
			// Unparented from the vehicle; the group is kept across scene loads and set to beach
			// scale.
			DontDestroyOnLoad(burlyMen.gameObject);
			burlyMen.LocalUniformScale2D = 0.4f;
			
			ForestSetup();

			// All three jump from the left man's current spot; the left, centre and right men land
			// on beach spots 2, 1 and 0.
			burlyRaftLeftWaypoint = burlyMen.LeftBurlyMan.Position2D;
			StartCoroutine(JumpOffRaft(burlyMen.LeftBurlyMan, burlyBeachWaypoints[2]));
			// The paddle is put away after the first man starts his jump and a pause.
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(3f));
			
			// Put the paddle away
			if((bool)roomState["aboveRaft"])
				steadyBeard.SetAnimatorBool("HasPaddle_Raft", false, true);
			else if((bool)roomState["aboveRowboat"])
				steadyBeard.SetAnimatorBool("HasPaddle_Boat", false, true);
			else if((bool)roomState["aboveTree"])
				steadyBeard.SetAnimatorBool("HasPaddle_Tree", false, true);
			
			StartCoroutine(JumpOffRaft(burlyMen.CenterBurlyMan, burlyBeachWaypoints[1]));
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.5f));
			yield return StartCoroutine(JumpOffRaft(burlyMen.RightBurlyMan, burlyBeachWaypoints[0]));

			// The group's Z and a fixed local Z for each man set the sort order on the beach.
			burlyMen.Z = 651f;
			steadyBeard.LocalZ = 200f;
			braveBeard.LocalZ = 100f;
			hastyBeard.LocalZ = 0f;
			burlyMen.SetFootsteps(beachFootsteps);

			burlyMen.UnMute();

			// Move vehicle off to the right
			vehicle.ResetParent(true);
			// The vehicle leaves the men behind and drifts to x 2100 over 12 s.
			StartCoroutine(vehicle.MoveTo(new Vector2(2100f, vehicleBeachWaypoint.y), 12f, burlyCurves.EaseIn));
			
			yield return StartCoroutine(burlyMen.FaceRight());
		}
	}

	// Ocean floor scene leading to the forest
	private IEnumerator Scene_OceanFloor()
	{
		// Ocean floor route: the men sink to the floor and swim as silhouettes along a path to the
		// surface, then a white-out cuts to the beach. It runs after the below scene, or directly
		// when that scene was seen but the beach was never reached.
		inputMan.DisableInput();

		// Turn on object group
		oceanFloorScene = true;
		// Setting oceanFloorScene makes the sync copy scale as well.
		oceanFloorObjects.SetActive(true);
		aboveWaterObjects.SetActive(false);
		belowWaterOverlay.Disable();

		surfaceWater.Alpha = 0f;

		if(!mxMan.IsPlayingClip(sfxSjoormUnderwaterAmbience)) mxMan.Play(sfxSjoormUnderwaterAmbience, 0.4f, true, true);

		// Camera Settings
		burlyMask.canDrag = false;
		burlyMask.controllingBurlyMen = false;
		burlyMask.controllingCamera = false;
		burlyMask.allowTouchOutsideOfMask = true;
		burlyMask.Hide();

		ResolutionUpdate();
		// Added without a Contains check; ForestSetup checks before adding, so the hook is
		// registered once along this route.
		camera.UpdateEvents.Add(ResolutionUpdate);
		
		// Halved only if the speed is still standard, because the below scene halves it before
		// chaining here.
		if(Mathf.Approximately(camera.MoveSpeed, camera.StandardMoveSpeed))
			camera.MoveSpeed *= 0.5f;

		camera.ignoreBounds = true;
		
		// Camera waypoints
		Vector2 cameraOceanFloorWaypoint = new Vector2(-2731f, -512f);
		Vector2 cameraAboveOceanFloorWaypoint = new Vector2(cameraOceanFloorWaypoint.x, 512f);
		camera.Position2D = cameraAboveOceanFloorWaypoint;

		camera.SetColor(cameraBGDarkColor, false);

		// Burly Men positions
		burlyEnterWaypoints = null;
		// Rebuilt because the below scene changes these Y values in place, then each point is
		// offset by the camera's start. Example: (−64.21, 1200) + (−2731, 512) = (−2795.21, 1712).
		burlyEnterWaypoints = new Vector2[3] {new Vector2(-64.21f, 1200f),
												new Vector2(-329.5f, 1440f),
												new Vector2(328.58f, 1581f)};

		burlyMen.Mute();
		burlyMen.Alpha = 1f;
		burlyMen.MoveSpeed = camera.MoveSpeed;
		burlyMen.LocalUniformScale2D = 0.4f;

		for(int i=0; i<burlyEnterWaypoints.Length; i++)
			burlyEnterWaypoints[i] += cameraAboveOceanFloorWaypoint;

		burlyMen.SetPositions(burlyEnterWaypoints, false, false);

		burlyMen.SetAnimatorBool("Walk", true);
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f));

		Vector2[] burlyOceanFloorWaypoints = new Vector2[3] {new Vector2(-2935.5f, -967.5f),
			new Vector2(-3081.5f, -967.5f),
			new Vector2(-2679.5f, -967.5f)};

		// Hand off fake men over to the consistent scene mode
		fakeSteadyBeard = fakeFloorSteadyBeard;
		fakeBraveBeard = fakeFloorBraveBeard;
		fakeHastyBeard = fakeFloorHastyBeard;
		
		fakeSteadyBeard.Hide();
		fakeBraveBeard.Hide();
		fakeHastyBeard.Hide();

		// Duration = distance / move speed keeps each man at a constant speed; StopWalk runs on
		// arrival.
		StartCoroutine(steadyBeard.MoveTo(burlyOceanFloorWaypoints[0], Vector2.Distance(steadyBeard.Position2D, burlyOceanFloorWaypoints[0]) / steadyBeard.MoveSpeed, StopWalk(steadyBeard)));
		StartCoroutine(braveBeard.MoveTo(burlyOceanFloorWaypoints[1], Vector2.Distance(braveBeard.Position2D, burlyOceanFloorWaypoints[1]) / braveBeard.MoveSpeed, StopWalk(braveBeard)));
		StartCoroutine(hastyBeard.MoveTo(burlyOceanFloorWaypoints[2], Vector2.Distance(hastyBeard.Position2D, burlyOceanFloorWaypoints[2]) / hastyBeard.MoveSpeed, StopWalk(hastyBeard)));
		hastyBeard.FaceDirection(Actor.Facing.Left);

		// The camera follows once steady sinks below y 266.5, timed to arrive with him.
		while(steadyBeard.Y > 266.5f)
			yield return null;

		StartCoroutine(camera.PanTo(cameraOceanFloorWaypoint, steadyBeard.RemainingTime));

		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

		burlyMen.SetFootsteps(beachFootsteps);
		burlyMen.CancelIdle();

		// Officially switch all Men to their Ocean Floor states
		for(int i=0; i<3; i++)
		{
			burlyMen.BrothersBeard[i].SetAnimatorBool("IsSilhouette", false);
			burlyMen.BrothersBeard[i].SetColor(Color.white);
		}
		
		burlyMen.Hide();
		
		silhouetteFakeMen = true;
		syncFakeMenToRealMen = true;
		
		// First, show usual set of all three burly men in silhouette form
		fakeSteadyBeard.Show();
		fakeBraveBeard.Show();
		fakeHastyBeard.Show();
		SyncFakeMenToRealMen();

		inputMan.EnableInput();

		yield return new WaitForSeconds(1f);

		// Swim up to the surface
		burlyMen.SetWalkPath(burlyPathToSurface);
		
		// The men swim the path staggered; the camera moves when hasty passes the path's first
		// point.
		StartCoroutine(hastyBeard.WalkTo(burlyPathToSurface[1]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		StartCoroutine(steadyBeard.WalkTo(burlyPathToSurface[1]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		StartCoroutine(braveBeard.WalkTo(burlyPathToSurface[1]));

		// Track men until they reach the first point of the path
		while(hastyBeard.X < burlyPathToSurface[0].x)
			yield return null;

		Vector2 cameraSurfaceWaypoint = new Vector2(2731f, 512f);
		// The camera reaches the surface 3 s before hasty does. The background whitens over the
		// time the camera needs at its effective speed.
		StartCoroutine(camera.PanTo(cameraSurfaceWaypoint, hastyBeard.RemainingTime - 3f, burlyCurves.EaseInOut));
		StartCoroutine(camera.TransitionToColor(Color.white, (cameraSurfaceWaypoint.x - camera.X) / camera.EffectiveMoveSpeed, burlyCurves.EaseInOut));

		while(camera.X < 0f) yield return null;

		// Past x 0, the surface objects fade in over the rest of the pan and the bubbles stop.
		for(int i=0; i<surfaceObjects.Length; i++)
			StartCoroutine(surfaceObjects[i].FadeIn(camera.RemainingTime));

		StartCoroutine(surfaceWater.FadeIn(camera.RemainingTime));
		bubbles.StopRising();

		burlyMen.Show();
		StartCoroutine(fakeHastyBeard.FadeOut(hastyBeard.RemainingTime * 0.5f));

		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(fakeSteadyBeard.FadeOut(steadyBeard.RemainingTime * 0.5f));

		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		yield return StartCoroutine(fakeBraveBeard.FadeOut(braveBeard.RemainingTime * 0.5f));

		// Sync stops only after brave's fade ends.
		silhouetteFakeMen = false;
		syncFakeMenToRealMen = false;
		
		fakeHastyBeard.Disable();
		fakeSteadyBeard.Disable();
		fakeBraveBeard.Disable();

		// Interrupt the watch function so it doesn't mistake the next theme for the first one transitioning again
		if(ieWatchSjoormRevealMusic != null && !sjoormRevealMusicHasFinished)
		{
			// Same music handoff as on the above route, with fades lasting 2 s past the camera's
			// arrival.
			StopCoroutine(ieWatchSjoormRevealMusic);
			ieWatchSjoormRevealMusic = null;
			StartCoroutine(mxMan.FadeOut(mxSjoormRevealAndThemeLoop, camera.RemainingTime + 2f, true, true));
		}
		else
		{
			mxMan.EmptyChannel(mxSjoormRevealAndThemeLoop);
			StartCoroutine(mxMan.FadeOut(mxSjoormThemeLoop, camera.RemainingTime + 2f, true, true));
		}
		
		while(camera.RemainingTime > 2f)
			yield return null;

		// Input goes off with 2 s of camera move left, and the white fill then covers the cut.
		inputMan.DisableInput();
		
		// Scene over in 2 secs
		// Cut to white and switch to the forest
		whiteFill.Enable();
		
		burlyMask.Hide();
		burlyMask.SetColor(Color.white, false, false);
		
		yield return StartCoroutine(whiteFill.FadeIn(2f, burlyCurves.EaseIn));
		
		yield return new WaitForSeconds(1f);
		
		// Disable water objects
		bubbles.Disable();
		
		// Object switch
		oceanFloorObjects.SetActive(false);
		forestObjects.SetActive(true);
		
		// Camera reset
		camera.Position2D = cameraBeachWaypoint;
		// The white fill follows the camera to the beach, so the cut stays covered.
		whiteFill.Position2D = camera.Position2D;
		
		// Water Sorting order fix
		forestWater.Z = 10f;
		// Forest water and depth Z are set for the sort order when entering from the floor.
		forestDepthGradient.Z = 75f;
		
		// Puffin, bird, and beach preparation
		Vector2 sunRisenWaypoint = sun.Position2D;
		// The sun starts 128 lower and rises back over 16 s.
		sun.Y -= 128f;
		
		ForestSetup();
		
		// Burly Men on beach positions
		Vector2[] burlyForestFromWaterWaypoints = new Vector2[3] {new Vector2(-1600f, 100f),
			new Vector2(-1753.6f, 100f),
			new Vector2(-1446.4f, 100f)};
		
		// Path walking is turned off, so the beach walks go straight to their spots.
		burlyMen.WalkOnPath = false;
		burlyMen.SetPositions(burlyForestFromWaterWaypoints, false, false);
		
		StartCoroutine(mxMan.FadeOut(sfxSjoormUnderwaterAmbience, 2f, true, true));
		StartCoroutine(mxMan.FadeIn(sfxBeachAmbience, 0.3f, 2f));
		StartCoroutine(sun.MoveTo(sunRisenWaypoint, 16f, burlyCurves.EaseInOut));
		yield return StartCoroutine(whiteFill.FadeOut(2f, burlyCurves.EaseIn));
		whiteFill.Disable();
		
		StartCoroutine(hastyBeard.WalkTo(burlyBeachWaypoints[2]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		StartCoroutine(steadyBeard.WalkTo(burlyBeachWaypoints[0]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		StartCoroutine(braveBeard.WalkTo(burlyBeachWaypoints[1]));
		
		while(burlyMen.IsMoving) yield return null;

		StartCoroutine(StartForestMusic());
		
		StartCoroutine(forestFog_Top.FadeTo(0.5f, 8f, burlyCurves.EaseIn));
		yield return StartCoroutine(forestFog_Bottom.FadeTo(0.5f, 8f, burlyCurves.EaseIn));
		
		puffinChatter.PlayAudio();
		forestAmbience.PlayAudio();
		// arrivedAtForest lets a later entry start at the beach; the ocean-floor flag is cleared.
		roomState["arrivedAtForest"] = true;
		oceanFloorScene = false;
		burlyMen.UnMute();
		inputMan.EnableInput();
	}

	// Sjoorm scene below
	private IEnumerator Scene_SjoormBelow()
	{
		// Below route: the men swim down past the creatures and meet the sjoorm in a smaller
		// framing. They watch it leave, and the route then chains into Scene_OceanFloor.
		inputMan.DisableInput();

		// Scene config
		bool firstSjoormEncounter = !(bool)stateMan.VisitedPaths["sjoormBelow"] && !(bool)stateMan.VisitedPaths["sjoormAbove"];
		bool firstBelowEncounter = !(bool)stateMan.VisitedPaths["sjoormBelow"];
		bool sjoormFinale = stateMan.AllPathsVisited && !(bool)stateMan.VisitedPaths["sjoormFinale"];
		bool sjoormFinaleReplay = (bool)stateMan.VisitedPaths["sjoormFinale"];
		
		// Simple ambient effect to supply consistency to all below-water scenes
		if(!mxMan.IsPlayingClip(sfxSjoormUnderwaterAmbience)) mxMan.Play(sfxSjoormUnderwaterAmbience, 0.4f, true, true);
		
		string[] sjoormDX;
		
		// The line list is chosen in this order: replay, first finale, first encounter, repeat;
		// there is no seal variant here.
		if(sjoormFinaleReplay)
			sjoormDX = new string[] {"SFBR_0001", "SFBR_0002", "SFBR_0003", "SFBR_0004", "SFBR_0005"};
		else if(sjoormFinale)
			sjoormDX = new string[] {"SJFB_0001", "SJFB_0002", "SJFB_0003", "SJFB_0004", "SJFB_0005", "SJFB_0006"};
		else if(firstSjoormEncounter)
			sjoormDX = new string[] {"SJBE_0001", "SJBE_0002", "SJBE_0003", "SJBE_0004", "SJBE_0005", "SJBE_0006", "SJBE_0007", "SJBE_0008"};
		else
			sjoormDX = new string[] {"SJBR_0001", "SJBR_0002", "SJBR_0003", "SJBR_0004", "SJBR_0005"};

		// Object configuration
		aboveWaterObjects.SetActive(false);
		belowWaterObjects.SetActive(true);
		oceanFloorObjects.SetActive(false);
		// Halved for the slow descent; Scene_OceanFloor sees the speed is no longer standard and
		// does not halve it again.
		camera.MoveSpeed *= 0.5f;

		// Background config
		camera.SetColor(cameraBGLightColor, false);
		burlyMen.MoveSpeed = camera.MoveSpeed;

		// Settings
		burlyMask.canDrag = false;
		burlyMask.Hide();
		
		// Sjoorm entry
		Vector2 sjoormArrivalWaypoint = new Vector2(455.5f, -230f);
		// The sjoorm waits 2595 units straight below its arrival point.
		Vector2 sjoormOffscreenWaypoint = new Vector2(sjoormArrivalWaypoint.x, -2825f);
		
		// Camera waypoints
		sjoorm.Position2D = sjoormOffscreenWaypoint;
		sjoorm.Z = 10f;
		sjoorm.Disable();
		
		// Exit points lie far below, at each man's entry X.
		Vector2[] burlyExitWaypoints = new Vector2[3] {new Vector2(burlyEnterWaypoints[0].x, -7907f),
			new Vector2(burlyEnterWaypoints[1].x, -7667f),
			new Vector2(burlyEnterWaypoints[2].x, -7526f)};

		burlyMen.SetAnimatorBool("InWater", true);
		burlyMen.Mute();
		burlyMen.SetFootsteps(swimmingFootsteps);
		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true, 0.1333f));

		burlyMen.LocalUniformScale2D = 0.4f;
		burlyMen.Show();
		float speedMultiplierValue = 0.2f;
		// Threshold for the first camera pan; the seals entry lowers it by 768.
		float cameraStartPanY = -245.5f;// barely before top bound

		bubbles.Enable();
		StartCoroutine(bubbles.StartRising());
		
		// GO!

		// Initial position config if coming from a mid zone
		if((bool)roomState["belowWispsUdrostLeviathanMermaids"])
		{
			float cameraStartY = -768f;
			camera.Y = cameraStartY;

			Vector2[] burlyStopSwimmingUpWaypoints = new Vector2[3]{new Vector2(burlyEnterWaypoints[0].x, -230.5f),
																	new Vector2(burlyEnterWaypoints[1].x, 10.5f),
																	new Vector2(burlyEnterWaypoints[2].x, 150.5f)};
			
			// The men start just below the view, stacked: hasty's top at the view's bottom, brave
			// 141 lower, steady 240 below brave. Example: orthographic size 768 and height 200 →
			// hasty −1736, brave −1877, steady −2117.
			burlyEnterWaypoints[2].y = -uiCamera.OrthographicSize - burlyMen.HastyBeard.Height + cameraStartY;
			burlyEnterWaypoints[1].y = burlyEnterWaypoints[2].y - 141f;
			burlyEnterWaypoints[0].y = burlyEnterWaypoints[1].y - 240f;
			burlyMen.SetPositions(burlyEnterWaypoints, false, false);
			
			braveBeard.FaceDirection(Actor.Facing.Right);
			steadyBeard.FaceDirection(Actor.Facing.Right);
			hastyBeard.FaceDirection(Actor.Facing.Left);
			
			for(int i=0; i<surfaceLinesLayers.Length; i++)
				StartCoroutine(ShimmerLine(surfaceLinesLayers[i]));
			
			// They swim up to their stop points at constant speed, easing out; the camera pans to
			// the origin once steady passes y −998.5.
			StartCoroutine(steadyBeard.MoveTo(burlyStopSwimmingUpWaypoints[0], Vector2.Distance(burlyEnterWaypoints[0], burlyStopSwimmingUpWaypoints[0]) / steadyBeard.MoveSpeed, burlyCurves.EaseOut));
			StartCoroutine(braveBeard.MoveTo(burlyStopSwimmingUpWaypoints[1], Vector2.Distance(burlyEnterWaypoints[1], burlyStopSwimmingUpWaypoints[1]) / braveBeard.MoveSpeed, burlyCurves.EaseOut));
			StartCoroutine(hastyBeard.MoveTo(burlyStopSwimmingUpWaypoints[2], Vector2.Distance(burlyEnterWaypoints[2], burlyStopSwimmingUpWaypoints[2]) / hastyBeard.MoveSpeed, burlyCurves.EaseOut));

			while(steadyBeard.Y < burlyStopSwimmingUpWaypoints[0].y + cameraStartY) yield return null;

			StartCoroutine(camera.PanTo(Vector2.zero));

			while(burlyMen.IsMoving)
				yield return null;

			// Strokes slow to 0.2 speed over 3 s; the descent resets the multiplier to 1 later.
			for(int i=0; i<3; i++)
				StartCoroutine(burlyMen.BrothersBeard[i].RampAnimatorFloat("SpeedMultiplier", speedMultiplierValue, 3f, burlyCurves.EaseOut));
			
			yield return new WaitForSeconds(4f);
		}
		else if((bool)roomState["belowMaelstrom"])
		{
			burlyMen.SetPositions(burlyEnterWaypoints, false, false);
			hastyBeard.FaceDirection(Actor.Facing.Left);
			
			// The surface shimmer is kept only for the wisps entry.
			surfaceLinesGroup.Disable();
		}
		else if((bool)roomState["belowSeals"])
		{
			surfaceLinesGroup.Disable();

			// Coming from the seals, start lower down in the mid-depth color
			float cameraStartY = -768f;
			// The seals entry starts 768 lower on the mid colour, with the pan threshold and entry
			// points moved by the same amount. The fish start after 1 s instead of after the pan.
			cameraStartPanY += cameraStartY;
			camera.Y = cameraStartY;
			camera.SetColor(cameraBGMidColor, false);
			
			burlyEnterWaypoints[0].y += cameraStartY;
			burlyEnterWaypoints[1].y += cameraStartY;
			burlyEnterWaypoints[2].y += cameraStartY;
			burlyMen.SetPositions(burlyEnterWaypoints, false, false);
			burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left);
			
			yield return new WaitForSeconds(1f);

			StartCoroutine(codLeft.SwimTo(new Vector2(1550f, codLeft.Y), true));
			StartCoroutine(codRight.SwimTo(new Vector2(-1550f, codRight.Y), true));
			StartCoroutine(fishSchool.MoveTo(new Vector2(-1550f, fishSchool.Y), 16f, false));
			StartCoroutine(darkCod[0].SwimTo(new Vector2(1550f, darkCod[0].Y), true));
			StartCoroutine(darkCod[1].SwimTo(new Vector2(1550f, darkCod[1].Y), true));
			StartCoroutine(darkCod[2].SwimTo(new Vector2(-1550f, darkCod[2].Y), true));
			StartCoroutine(darkCod[3].SwimTo(new Vector2(1550f, darkCod[3].Y), true));
		}
		
		burlyMask.allowTouchOutsideOfMask = true;// go late so the player doesn't toss everyone up to the surface in the fog if they get too greedy skipping with the cursor
		
		inputMan.EnableInput();
		
		// Restores the normal stroke speed that the wisps entry slowed.
		burlyMen.SetAnimatorSpeedMultiplier(1f);
		
		StartCoroutine(steadyBeard.MoveTo(burlyExitWaypoints[0], Vector2.Distance(steadyBeard.Position2D, burlyExitWaypoints[0]) / steadyBeard.MoveSpeed, false));
		StartCoroutine(braveBeard.MoveTo(burlyExitWaypoints[1], Vector2.Distance(braveBeard.Position2D, burlyExitWaypoints[1]) / braveBeard.MoveSpeed, false));
		StartCoroutine(hastyBeard.MoveTo(burlyExitWaypoints[2], Vector2.Distance(hastyBeard.Position2D, burlyExitWaypoints[2]) / hastyBeard.MoveSpeed, false));
		
		// Camera down
		while(steadyBeard.Y > cameraStartPanY) yield return null;
		// The camera descends to y −6265. The background shifts to mid over the time needed to
		// cover 1536 units, then to dark past y −1536.
		StartCoroutine(camera.PanTo(new Vector2(0f, -6265f)));
		StartCoroutine(camera.TransitionToColor(cameraBGMidColor, 1536f / camera.MoveSpeed, burlyCurves.EaseInOut));
		
		if(!(bool)roomState["belowSeals"])
		{
			// Give them life
			StartCoroutine(codLeft.SwimTo(new Vector2(1550f, codLeft.Y), true));
			StartCoroutine(codRight.SwimTo(new Vector2(-1550f, codRight.Y), true));
			StartCoroutine(fishSchool.MoveTo(new Vector2(-1550f, fishSchool.Y), 16f, false));
			StartCoroutine(darkCod[0].SwimTo(new Vector2(1550f, darkCod[0].Y), true));
			StartCoroutine(darkCod[1].SwimTo(new Vector2(1550f, darkCod[1].Y), true));
			StartCoroutine(darkCod[2].SwimTo(new Vector2(-1550f, darkCod[2].Y), true));
			StartCoroutine(darkCod[3].SwimTo(new Vector2(1550f, darkCod[3].Y), true));
		}
		
		while(camera.Y > -1536f) yield return null;
		StartCoroutine(camera.TransitionToColor(cameraBGDarkColor, 1536f / camera.MoveSpeed, burlyCurves.EaseInOut));
		StartCoroutine(narwhal.WalkTo(new Vector2(2000f, narwhal.Y)));
		
		while(steadyBeard.RemainingTime > 5f) yield return null;

		// With 5 s of descent left the underwater music fades, and 0.75 s later the reveal music
		// and its watcher start.
		StartCoroutine(mxMan.FadeOut(mxUnderwater, 4f, true, true));
		yield return new WaitForSeconds(0.75f);
		mxMan.Play(mxSjoormRevealAndThemeLoop, false);
		ieWatchSjoormRevealMusic = WatchSjoormRevealMusic();
		StartCoroutine(ieWatchSjoormRevealMusic);

		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		
		// Disallow skipping
		inputMan.DisableInput();
		
		// Sjoorm introduction
		yield return new WaitForSeconds(4f);

		// DX
		yield return StartCoroutine(dxMan.Say(sjoormDX[0], false, true));

		// Set waypoint arrays
		Vector2[] burlySjoormApproachWaypoints = new Vector2[3] {new Vector2(-454.38f, 1047.5f),
																new Vector2(-608.5f, 1177.5f),
																new Vector2(-300.26f, 1247.5f)};

		Vector2[] burlySjoormConversationWaypoints = new Vector2[3] {new Vector2(-454.38f, -180.5f),
																	new Vector2(-608.5f, -50.5f),
																	new Vector2(-300.26f, 19.5f)};

		Vector2[] burlySjoormConversationEndWaypoints = new Vector2[3] {new Vector2(-454.38f, -564.5f),
																		new Vector2(-608.5f, -434.5f),
																		new Vector2(-300.26f, -364.5f)};

		
		// Men scene entry
		burlyMen.Alpha = 0f;
		// Conversation framing: the men reappear small (0.15) and transparent above the view. They
		// descend at 0.4 of their speed and fade in over the sjoorm's rise.
		burlyMen.LocalUniformScale2D = 0.15f;
		burlyMen.SetPositions(burlySjoormApproachWaypoints, false, false);
		hastyBeard.FaceDirection(Actor.Facing.Right);
		creatureObjects.SetActive(false);
		camera.Position2D = Vector2.zero;

		StartCoroutine(steadyBeard.MoveTo(burlySjoormConversationWaypoints[0], Vector2.Distance(steadyBeard.Position2D, burlySjoormConversationWaypoints[0]) / (steadyBeard.MoveSpeed * 0.4f), burlyCurves.EaseInOut));
		StartCoroutine(braveBeard.MoveTo(burlySjoormConversationWaypoints[1], Vector2.Distance(braveBeard.Position2D, burlySjoormConversationWaypoints[1]) / (braveBeard.MoveSpeed * 0.4f), burlyCurves.EaseInOut));
		StartCoroutine(hastyBeard.MoveTo(burlySjoormConversationWaypoints[2], Vector2.Distance(hastyBeard.Position2D, burlySjoormConversationWaypoints[2]) / (hastyBeard.MoveSpeed * 0.4f), burlyCurves.EaseInOut));
		
		sjoorm.Enable();
		glow.Enable();
		StartCoroutine(sjoorm.WalkTo(sjoormArrivalWaypoint, burlyCurves.EaseInOut));
		
		StartCoroutine(steadyBeard.FadeIn(sjoorm.MoveTime, burlyCurves.EaseInOut));
		StartCoroutine(braveBeard.FadeIn(sjoorm.MoveTime, burlyCurves.EaseInOut));
		yield return StartCoroutine(hastyBeard.FadeIn(sjoorm.MoveTime, burlyCurves.EaseInOut));
		
		while(burlyMen.IsMoving)
			yield return null;
		
		// The strokes stop one by one, 0.8 s apart, before the second line.
		yield return StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", false, 0.8f, false));

		// DX
		yield return StartCoroutine(dxMan.Say(sjoormDX[1], false, true));
		
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

		// DX
		yield return StartCoroutine(dxMan.Say(sjoormDX[2], false, true));

		// Initial speech
		if(firstSjoormEncounter)
		{
			// These branches test the first encounter before the finale flags, unlike the list
			// choice above.
			yield return StartCoroutine(dxMan.Say(sjoormDX[3], false, true));
			yield return StartCoroutine(dxMan.Say(sjoormDX[4], false, true));
			sjoorm.Laugh();
			yield return StartCoroutine(dxMan.Say(sjoormDX[5], false, true));
			StartCoroutine(dxMan.Say(sjoormDX[6], false, true));
		}
		else if(sjoormFinaleReplay)
		{
			sjoorm.Laugh();
			yield return StartCoroutine(dxMan.Say(sjoormDX[3], false, true));
			StartCoroutine(dxMan.Say(sjoormDX[4], true, true));
		}
		else if(sjoormFinale)
		{
			sjoorm.Laugh();
			yield return StartCoroutine(dxMan.Say(sjoormDX[3], false, true));
			yield return StartCoroutine(dxMan.Say(sjoormDX[4], false, true));
			StartCoroutine(dxMan.Say(sjoormDX[5], true, true));
		}
		else
		{
			// The second argument is true only when no closing line follows after the exit.
			StartCoroutine(dxMan.Say(sjoormDX[3], !firstBelowEncounter, true));
		}


		yield return StartCoroutine(dxMan.WaitForPause());
		
		// The sjoorm sinks away while the men fade; halfway through, the men drift further down at
		// 0.4 of their speed.
		StartCoroutine(sjoorm.WalkTo(sjoormOffscreenWaypoint, burlyCurves.EaseIn));
		StartCoroutine(steadyBeard.FadeOut(sjoorm.MoveTime, burlyCurves.EaseInOut));
		StartCoroutine(braveBeard.FadeOut(sjoorm.MoveTime, burlyCurves.EaseInOut));
		StartCoroutine(hastyBeard.FadeOut(sjoorm.MoveTime, burlyCurves.EaseInOut));
		
		yield return new WaitForSeconds(sjoorm.MoveTime * 0.5f);
		
		StartCoroutine(steadyBeard.MoveTo(burlySjoormConversationEndWaypoints[0], Vector2.Distance(steadyBeard.Position2D, burlySjoormConversationEndWaypoints[0]) / (steadyBeard.MoveSpeed * 0.4f), burlyCurves.EaseIn));
		StartCoroutine(braveBeard.MoveTo(burlySjoormConversationEndWaypoints[1], Vector2.Distance(braveBeard.Position2D, burlySjoormConversationEndWaypoints[1]) / (braveBeard.MoveSpeed * 0.4f), burlyCurves.EaseIn));
		
		yield return StartCoroutine(hastyBeard.MoveTo(burlySjoormConversationEndWaypoints[2], Vector2.Distance(hastyBeard.Position2D, burlySjoormConversationEndWaypoints[2]) / (hastyBeard.MoveSpeed * 0.4f), burlyCurves.EaseIn));

		yield return StartCoroutine(sjoorm.WaitForMoveToFinish());

		sjoorm.Disable();

		// Step 2 of dialogue, Final Lines
		yield return StartCoroutine(dxMan.WaitForLineToFinish());

		if(firstBelowEncounter)
		{
			// Begin DX
			yield return StartCoroutine(dxMan.Say(sjoormDX[sjoormDX.Length-1], true, true));
		}

		// The event is sent before the flags, so its "previously" values describe earlier runs;
		// the ocean floor scene is then started and this coroutine ends.
		SendAnalyticsEvent(false);
		stateMan.VisitedPaths["sjoormBelow"] = true;
		stateMan.VisitedScenes["SjoormBelow"] = true;
		
		if(sjoormFinale)
			stateMan.VisitedPaths["sjoormFinale"] = true;
		
		StartCoroutine(Scene_OceanFloor());
	}

	private IEnumerator Scene_ForestArrival()
	{
		inputMan.DisableInput();

		yield return null;

		inputMan.EnableInput();
	}
}
