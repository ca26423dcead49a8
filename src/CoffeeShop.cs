/*
 * Runs the coffee shop room. On entry, saved flags pick one of three scenes: the first-visit scene
 * with oldBeard and the map, the conclusion once TheForest has been visited, or the bookshelf
 * scene on later adventures. Unless the forest was visited, the burly men also play a walk-in with
 * music. Touch handlers on the door, oldBeard and the bookshelf start coroutines, and each
 * coroutine chains dialogue, audio, fades, camera pans and actor walks with yields so every step
 * waits for the one it depends on. Each scripted scene disables input at its start and re-enables
 * it at its end. The roomState dictionary carries the book leanings and the talkedToOldBeard and
 * discussedCard flags between visits, and two private flags block overlapping scenes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Subclass of Room that overrides Start, OnEnter, OnExit, EnterNarrative and ExitNarrative, and
/// calls the base version inside each override.
/// </summary>
public class CoffeeShop : Room 
{
	#region Variables (private)
	/// <summary>
	/// Inspector flag read only by DebugOptions in test builds, where setting it marks TheForest as
	/// visited so OnEnter takes the conclusion branch.
	/// </summary>
	[SerializeField]
	private bool visitedTheForest;
	
	[SerializeField]
	private OldBeard oldBeard;
	
	[SerializeField]
	private GameObject menOnStools;
	
	[SerializeField]
	private GameObject braveBeardOnStool;
	
	[SerializeField]
	private GameObject braveStool;
	
	[SerializeField]
	private GameObject hastyBeardOnStool;
	
	[SerializeField]
	private GameObject hastyStool;
	
	[SerializeField]
	private Door door;
	
	[SerializeField]
	private Book[] books;
	
	[SerializeField]
	private EspressoCup[] cups;
	
	[SerializeField]
	private GameObject espressoTray;

	[SerializeField]
	private Prop cupsOverlay;
	
	[SerializeField]
	private Prop espressoMachine;
	
	[SerializeField]
	private Prop rightWindowShading;
		
	[SerializeField]
	private Fire fire;
	
	[SerializeField]
	private GameObject stoveOutline;
		
	[SerializeField]
	private Map mapPrefab;
	
	[SerializeField]
	private Prop stools;
	
	[SerializeField]
	private Prop whiteOverlay;

	[SerializeField]
	private Bookshelf bookshelf;
	
	[SerializeField]
	private TouchListener touchBookshelf;
	
	[SerializeField]
	private AudioClip sfxAwkwardCough;
	
	[SerializeField]
	private AudioClip sfxBeachAmbience;

	[SerializeField]
	private AudioClip mxFishingVillage;

	[SerializeField]
	private AudioClip mxFlute;
	
	[SerializeField]
	private AudioClip mxRorbu;
	
	[SerializeField]
	private AudioClip mxCoffeeShop;
	
	[SerializeField]
	private AudioClip mxCoffeeShopReprise;
	
	/// <summary>
	/// True while Scene_BookshelfNarrative runs, so a second touch during the scene just yields
	/// once and ends instead of starting a second copy.
	/// </summary>
	private bool inBookshelfNarrative;
	
	/// <summary>
	/// Set at the start of Scene_ConclusionNarrative and not cleared anywhere in this class, so
	/// door and bookshelf touches stay ignored after the conclusion begins.
	/// </summary>
	private bool inConclusionNarrative;
	
	/// <summary>
	/// Set in Start to burlyMen.LocalZ - 100. WalkInOutOfRoom subtracts it when an actor walks in
	/// and adds it when the actor walks out, so one entry and one exit cancel out. For example, if
	/// LocalZ were 300 the modifier would be 200.
	/// </summary>
	private float outsideBurlyZModifier;
	
	/// <summary>
	/// Target positions indexed by cup: cups[0] slides to x -1200, cups[1] to x 0 and cups[2] to x
	/// 1200, all at y 1350.
	/// </summary>
	private Vector2[] cupWaypoints = {new Vector2(-1200, 1350), new Vector2(0, 1350), new Vector2(1200, 1350)};
	
	private Vector2 fireCameraWaypoint = new Vector2(-1128, 0);
	
	private Vector2 mapLowerWaypoint = new Vector2(0, -638);
	
	private Vector2 mapOffscreenWaypoint = new Vector2(0, -1730);
	
	/// <summary>
	/// Not read-only: Scene_ConclusionNarrative overwrites its x with oldBeard's current x, so the
	/// later walk back returns him to wherever he stood.
	/// </summary>
	private Vector2 oldBeardConclusionWaypoint = new Vector2(-816.5f, -380);
	
	/// <summary>
	/// Outside positions, indexed like the door waypoints and spaced 384 apart, that the men walk
	/// to after passing doorFrameWaypoint on the way out.
	/// </summary>
	private Vector2[] outsideBurlyWaypoints = {new Vector2(-1804, -233), new Vector2(-1420, -233), new Vector2(-1036, -233)};
	
	private Vector2 doorFrameWaypoint = new Vector2(-550, -233);
	
	/// <summary>
	/// Group waypoints passed to burlyMen.WalkTo when the men head to the fire in
	/// Scene_CoffeeShopNarrative.
	/// </summary>
	private Vector2[] fireWaypoints = {new Vector2(-1729.5f, -384), new Vector2(-1445.5f, -364), new Vector2(-1061.5f, -384)};
	
	/// <summary>
	/// Instantiated in OnEnter only on the two branches that can lead to a scene calling Unroll or
	/// MoveTo on it. It stays unassigned on the other branches.
	/// </summary>
	private Map map;
	
	/// <summary>
	/// Captured in Start because Scene_CoffeeShopNarrative moves the fire to the stove and puts it
	/// back here afterwards.
	/// </summary>
	private Vector2 originalFirePosition;
	#endregion
	
	#region Initialization
	/// <summary>
	/// Wires the touch handlers, restores the three book leanings from roomState, hides the
	/// bookshelf until a scene enables it, and makes the burly men move at twice the camera's
	/// speed.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		door.GetComponent<TouchListener>().OnTouch = OnTouch_Door;
		touchBookshelf.OnTouch = OnTouch_Bookshelf;
		
		outsideBurlyZModifier = burlyMen.LocalZ - 100;
		
		originalFirePosition = fire.Position2D;
		
		// The unboxing casts require each of these keys to hold a bool. SaveBookState writes the
		// same three keys back.
		books[0].LeaningLeft = (bool) roomState["bookOneLeaningLeft"];
		books[1].LeaningLeft = (bool) roomState["bookTwoLeaningLeft"];
		books[2].LeaningLeft = (bool) roomState["bookThreeLeaningLeft"];
		
		bookshelf.Disable();
		
		burlyMen.MoveSpeed = camera.MoveSpeed * 2;
		
		burlyMen.SetFootsteps(footsteps);
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		
		// Runs before the VisitedScenes checks below, so the inspector flag can change which
		// branch is taken.
		if (burlyEngine.TestBuild) {
			DebugOptions();
		}
		
		// The forest check sits inside the first condition, so a finished forest visit takes
		// precedence. If TheForest is visited, the conclusion plays even during a first adventure
		// without the talk. Otherwise the map is parked at mapLowerWaypoint and oldBeard is made
		// touchable.
		if ( (stateMan.FirstAdventure && !((bool) roomState["talkedToOldBeard"])) || ((bool) stateMan.VisitedScenes["TheForest"])) {
			// Place the map
			map = Instantiate(mapPrefab);
			map.Hide();
			if ((bool)stateMan.VisitedScenes["TheForest"]) {
				StartCoroutine(Scene_ConclusionNarrative());
			} else {
				map.Position2D = mapLowerWaypoint;
				
				oldBeard.GetComponent<TouchListener>().OnTouch = OnTouch_OldBeard;
				StartCoroutine(WaitForCounterApproach());
			}
		} else if (stateMan.FirstAdventure && ((bool) roomState["talkedToOldBeard"])) {
			oldBeard.Disable();
		} else {
			oldBeard.GetComponent<TouchListener>().OnTouch = OnTouch_OldBeard;
			StartCoroutine(WaitForCounterApproach());
		}
		
		// Walk-in and music run only when the forest has not been visited, because the conclusion
		// sets up its own music and burly positions. Arriving from FishingVillage crossfades into
		// mxRorbu. Any other arrival loads three layers, two of them silent, and starts them
		// together.
		if (!((bool) stateMan.VisitedScenes["TheForest"])) {
			if (stateMan.PreviousRoom == "FishingVillage") {
				StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxRorbu, mxMan.DefaultVolume, true));
			} else {
				mxMan.Load(mxFishingVillage, 0, true);
				mxMan.Load(mxFlute, 0, true);
				mxMan.Load(mxRorbu, mxMan.DefaultVolume, true);
				mxMan.Play();
			}
			
			StartCoroutine(EnterRoom());
		}
	}
	
	/// <summary>
	/// Saves the book leanings on leaving so Start can restore them on the next load.
	/// </summary>
	protected override void OnExit()
	{
		base.OnExit();
		SaveBookState();
	}
	#endregion
	
	#region Events
	/// <summary>
	/// Writes the book leanings into roomState, the same as OnExit does.
	/// </summary>
	private void OnSaveState()
	{
		SaveBookState();
	}
	
	private void OnTouch_Door(TouchInfo touch)
	{
		// Ignored during the conclusion or while the door is already open. The camera pan and
		// ExitRoom start together without waiting on each other.
		if (!inConclusionNarrative && !door.IsOpen) {
			StartCoroutine(burlyMask.PanCameraTo("Door"));
			
			StartCoroutine(ExitRoom());
		}
	}
	
	private void OnTouch_OldBeard(TouchInfo touch)
	{
		// When the men are away from the Counter, the scene coroutine is handed to MoveToWaypoint
		// instead of being started here. FirstAdventure picks which scene runs.
		if (!burlyMask.AtWaypoint("Counter")) {
			if (stateMan.FirstAdventure) {
				StartCoroutine(burlyMask.MoveToWaypoint("Counter", Scene_CoffeeShopNarrative()));
			} else {
				StartCoroutine(burlyMask.MoveToWaypoint("Counter", Scene_BookshelfNarrative()));
			}
		} else {
			if (stateMan.FirstAdventure) {
				StartCoroutine(Scene_CoffeeShopNarrative());
			} else {
				StartCoroutine(Scene_BookshelfNarrative());
			}
		}
	}
	
	private void OnTouch_Bookshelf(TouchInfo touch)
	{
		// Works only outside the first adventure and the conclusion. Passing false makes the
		// bookshelf scene skip oldBeard's opening lines.
		if (!stateMan.FirstAdventure && !inConclusionNarrative) {
			if (!burlyMask.AtWaypoint("Counter")) {
				StartCoroutine(burlyMask.MoveToWaypoint("Counter", Scene_BookshelfNarrative(false)));
			} else {
				StartCoroutine(Scene_BookshelfNarrative(false));
			}
		}
	}
	#endregion
	#region Debugging
	private void DebugOptions()
	{
		// Can only turn the visited flag on; leaving the inspector box unchecked keeps whatever
		// value is saved.
		if (visitedTheForest) {
			stateMan.VisitedScenes["TheForest"] = visitedTheForest;
		}
	}
	#endregion
	
	#region Narrative
	protected override IEnumerator EnterNarrative()
	{
		// The mask colour fade is started without waiting, so it runs alongside the base narrative
		// entry.
		StartCoroutine(burlyMask.TransitionMaskColor(Color.white, defaultFadeTime));
		yield return StartCoroutine(base.EnterNarrative());
	}

	protected override IEnumerator ExitNarrative()
	{
		StartCoroutine(burlyMask.TransitionMaskColor(burlyMask.InitialMaskColor, defaultFadeTime));
		yield return StartCoroutine(base.ExitNarrative());
	}
	#endregion
	#region Room management
	/// <summary>
	/// Shows the door open, shuffles the men's positions and walks them in one by one. Then it
	/// starts the drag tutorial, enables input, and after 0.25 s starts closing the door without
	/// waiting for it.
	/// </summary>
	private IEnumerator EnterRoom()
	{
		door.OpenState();
		
		burlyMen.MixUpCurrentPositions();
		
		// For i = 0 and 1, the next man starts after PauseBetweenBurlyMen(0.5f). For i = 2, the
		// loop instead waits until every man has finished moving.
		for (int i = 0; i < 3; ++i) {
			StartCoroutine(WalkInOutOfRoom(burlyMen.GetRightToLeft(i), burlyMen.BurlyOrder[i]));
			
			if (i < 2) {
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			} else {
				yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			}
		}
		
		burlyMask.StartTutorial("playerHasDraggedRorbu");
		
		inputMan.EnableInput();
		
		yield return new WaitForSeconds(0.25f);
		
		StartCoroutine(door.Close());
	}
	
	/// <summary>
	/// With loadNextRoom false, the caller handles what comes next, as the conclusion does before
	/// loading Fishing Village itself. Input stays disabled from here on.
	/// </summary>
	private IEnumerator ExitRoom(bool loadNextRoom = true)
	{
		inputMan.DisableInput();
		
		yield return StartCoroutine(door.Open());
		burlyMen.RandomizeBurlyOrder();
		
		// Men leave in the order just randomised, 1.25-based pauses apart. Only the third walk is
		// awaited, so the IsMoving check below catches earlier men who are still walking.
		for (int i = 0; i < 3; ++i) {
			if (i < 2) {
				StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
			} else {
				yield return StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
			}
		}
		
		if (burlyMen.IsMoving) {
			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		}
		
		if (loadNextRoom) {
			stateMan.LoadAndActivateRoom(door.Destination);
		}
	}
	
	/// <summary>
	/// Each actor first reaches the door frame, then has its Z shifted and walks on to the waypoint
	/// at index, either inside or outside.
	/// </summary>
	private IEnumerator WalkInOutOfRoom(Actor actor, int index, bool exitingRoom = false)
	{
		// Walk to the door
		yield return StartCoroutine(actor.WalkTo(doorFrameWaypoint));
		
		if (!exitingRoom) {
			// Walk to the interior
			actor.LocalZ -= outsideBurlyZModifier;
			yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Door"][index]));
		} else {
			// Walk to the exterior
			actor.LocalZ += outsideBurlyZModifier;
			yield return StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
		}
	}
	
	/// <summary>
	/// Polls once a frame while oldBeard faces right. When the right-hand man reaches the x of the
	/// third Counter waypoint, it waits 0.25 s, turns oldBeard left and sets X to 870.5, which ends
	/// the loop. It exits at once if he already faces left.
	/// </summary>
	private IEnumerator WaitForCounterApproach()
	{
		while (oldBeard.FacingDirection == Actor.Facing.Right) {
			if (burlyMen.RightBurlyMan.AtXPosition(burlyMask.BurlyWaypoints["Counter"][2].x)) {
				yield return new WaitForSeconds(0.25f);
				
				oldBeard.FaceDirection(Actor.Facing.Left, true);
				oldBeard.X = 870.5f;
			}
			
			yield return null;
		}
	}
	#endregion
	
	/// <summary>
	/// Uses fixed indices 0 to 2, so books must hold at least three entries, matching Start.
	/// </summary>
	private void SaveBookState()
	{
		roomState["bookOneLeaningLeft"] = books[0].LeaningLeft;
		roomState["bookTwoLeaningLeft"] = books[1].LeaningLeft;
		roomState["bookThreeLeaningLeft"] = books[2].LeaningLeft;
	}
	
	/// <summary>
	/// First-adventure scene: oldBeard serves espresso, shows the map by the fire and leaves, and
	/// the men end up at the Counter. At the end it sets talkedToOldBeard.
	/// </summary>
	private IEnumerator Scene_CoffeeShopNarrative()
	{
		inputMan.DisableInput();
		
		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true, true));
		}
		
		yield return StartCoroutine(EnterNarrative());
		
		stools.Disable();
		burlyMask.Hide();
		
		yield return StartCoroutine(dxMan.Say("CAFE_0001"));
		// CAFE_0002 is not awaited: the three men flip in a staggered order while it plays. They
		// walk to the fire at its pause, and the scene resumes when the pause ends.
		StartCoroutine(dxMan.Say("CAFE_0002"));
		burlyMen.HastyBeard.Flip();
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		burlyMen.BraveBeard.Flip();
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		burlyMen.SteadyBeard.Flip();
		yield return StartCoroutine(dxMan.WaitForPause());
		StartCoroutine(burlyMen.WalkTo(fireWaypoints, false, true, false));
		yield return StartCoroutine(dxMan.WaitForPauseToFinish());
		
		oldBeard.Flip();
		oldBeard.X = 929;
		espressoMachine.PlayAudio();
		yield return StartCoroutine(espressoMachine.WaitForSoundToFinish());
		
		oldBeard.HasTray = true;
		if (dxMan.DisplayingLine) {
			StartCoroutine(dxMan.FadeDX());
		}
		StartCoroutine(oldBeard.WalkTo(new Vector2(-703, oldBeard.Y)));
		
		// A fixed 5 s of oldBeard walking with the tray, then music and fire fade out while the
		// screen fills white.
		yield return new WaitForSeconds(5);
		
		StartCoroutine(mxMan.FadeOut(mxRorbu, 1.5f));
		StartCoroutine(fire.FadeOutSound(1));
		
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor(Color.white));
		oldBeard.Rest();
		
		espressoTray.SetActive(true);
		
		// One frame passes after the tray is activated before the cups' steam coroutines start.
		yield return null;
		
		for (int i = 0; i < cups.Length; ++i) {
			StartCoroutine(cups[i].SteamRise());
		}
		
		mxMan.Play(mxCoffeeShop, 0.9f * mxMan.DefaultVolume, true, true);
		
		yield return StartCoroutine(cupsOverlay.FadeOut());
		
		StartCoroutine(dxMan.Say("CAFE_0003"));
		
		// Waits until CAFE_0003 stops displaying or 3 s of DeltaTime have passed, whichever comes
		// first. If the line ends at 1.2 s, the cups move at 1.2 s.
		float elapsedTime = 0;
		while (dxMan.DisplayingLine && (elapsedTime < 3)) {
			elapsedTime += DeltaTime;
			
			yield return null;
		}
		
		// cups[2] moves first and is awaited (0.35). cups[0] then starts, and 0.15 s later cups[1]
		// starts while cups[0] is still sliding. Only cups[1]'s 0.75 move is awaited.
		cups[2].PlayAudio();
		yield return StartCoroutine(cups[2].MoveTo(cupWaypoints[2], 0.35f));
		
		cups[0].PlayAudio();
		StartCoroutine(cups[0].MoveTo(cupWaypoints[0], 0.5f));
		yield return new WaitForSeconds(0.15f);
		
		cups[1].PlayAudio();
		yield return StartCoroutine(cups[1].MoveTo(cupWaypoints[1], 0.75f));
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		StartCoroutine(dxMan.Say("CAFE_0004"));
		yield return StartCoroutine(dxMan.WaitForPause());
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		// While the screen is white, the walking men are swapped for the seated menOnStools group,
		// the fire moves to the stove and the camera jumps to the fire before the fade reveals the
		// scene.
		espressoTray.SetActive(false);
		oldBeard.HasTray = false;
		oldBeard.FaceDirection(Actor.Facing.Left, true);
		oldBeard.X = -600.5f;
		menOnStools.SetActive(true);
		burlyMen.SteadyBeard.Disable();
		burlyMen.BraveBeard.Disable();
		burlyMen.HastyBeard.Disable();
		
		fire.Position2D = new Vector2(-1409.3f, -170);
		stoveOutline.SetActive(true);
		camera.Position2D = fireCameraWaypoint;
		
		StartCoroutine(fire.FadeInSound(1));
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor());
		
		yield return StartCoroutine(dxMan.Say("CAFE_0005"));
		StartCoroutine(dxMan.Say("CAFE_0006"));
		
		yield return StartCoroutine(dxMan.WaitForPause());
		yield return StartCoroutine(dxMan.WaitForPauseToFinish());
		
		StartCoroutine(fire.FadeOutSound(1));
		// The map unrolls while CAFE_0006 continues after its pause.
		yield return StartCoroutine(map.Unroll());
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		yield return StartCoroutine(dxMan.Say("CAFE_0007"));
		yield return StartCoroutine(dxMan.Say("CAFE_0008"));
		
		// After the map slides off it stays disabled. A later OnEnter instantiates a new one.
		burlyMask.FillScreenWithColor(Color.white);
		
		yield return StartCoroutine(map.MoveTo(mapOffscreenWaypoint, 0.75f));
		map.Disable();
		
		yield return StartCoroutine(dxMan.Say("CAFE_0009"));
		
		// Brave and Hasty leave their stools: the seated sprites are swapped for empty stools and
		// the real actors are enabled at fixed positions facing right.
		braveBeardOnStool.SetActive(false);
		braveStool.SetActive(true);
		hastyBeardOnStool.SetActive(false);
		hastyStool.SetActive(true);
		
		burlyMen.BraveBeard.Enable();
		burlyMen.HastyBeard.Enable();
		burlyMen.BraveBeard.FaceDirection(Actor.Facing.Right, true);
		burlyMen.HastyBeard.FaceDirection(Actor.Facing.Right, true);
		burlyMen.BraveBeard.Position2D = new Vector2(-1732.5f, -384);
		burlyMen.HastyBeard.Position2D = new Vector2(-1021.5f, -364);
		
		StartCoroutine(fire.FadeInSound(1));
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor());
		
		yield return StartCoroutine(dxMan.Say("CAFE_0010"));
		
		yield return new WaitForSeconds(0.75f);
		
		StartCoroutine(oldBeard.WalkTo(new Vector2(-250, oldBeard.Y)));
		
		yield return new WaitForSeconds(2);
		
		StartCoroutine(dxMan.Say("CAFE_0011"));
		
		yield return new WaitForSeconds(0.5f);
		
		yield return StartCoroutine(burlyMen.BraveBeard.WalkTo(new Vector2(-800, burlyMen.BraveBeard.Y)));
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		// Stops oldBeard if he is still walking when CAFE_0011 ends.
		if (oldBeard.IsMoving) {
			oldBeard.Rest();
		}
		
		StartCoroutine(dxMan.Say("CAFE_0012"));
		
		yield return new WaitForSeconds(2.5f);
		
		yield return StartCoroutine(oldBeard.WalkTo(new Vector2(700, oldBeard.Y)));
		
		// oldBeard walks to x 700, the door open and close sounds play in turn, and then he is
		// disabled, leaving the room.
		oldBeard.Volume = 0.75f;
		oldBeard.DoorOpenSFX();
		yield return StartCoroutine(oldBeard.WaitForSoundToFinish());
		oldBeard.DoorCloseSFX();
		yield return StartCoroutine(oldBeard.WaitForSoundToFinish());
		oldBeard.Disable();
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		StartCoroutine(burlyMen.HastyBeard.WalkTo(burlyMask.BurlyWaypoints["Counter"][2]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(burlyMen.BraveBeard.WalkTo(burlyMask.BurlyWaypoints["Counter"][0]));

		StartCoroutine(camera.PanTo(burlyMask.CameraWaypoints["Counter"]));
		
		// Polls each frame until the camera pan passes x 208. Only then is SteadyBeard re-enabled,
		// 260 left of where he was disabled, to walk to the middle Counter waypoint.
		while (camera.X < 208) {
			yield return null;
		}
		
		burlyMen.SteadyBeard.X -= 260;
		burlyMen.SteadyBeard.Enable();
		
		StartCoroutine(mxMan.FadeOut(mxCoffeeShop, 5, true, true));
		StartCoroutine(burlyMen.SteadyBeard.WalkTo(burlyMask.BurlyWaypoints["Counter"][1]));
		
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		
		StartCoroutine(dxMan.Say("CAFE_0013", true));
		yield return StartCoroutine(dxMan.WaitForPause());
		
		burlyMen.SteadyBeard.PlayAudioClip(sfxAwkwardCough);
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		// Restores the normal room layout. Setting talkedToOldBeard makes later entries during
		// this adventure disable oldBeard.
		burlyMask.Show();
		yield return StartCoroutine(ExitNarrative());
		
		menOnStools.SetActive(false);
		stools.Enable();
		fire.Position2D = originalFirePosition;
		stoveOutline.SetActive(false);
		roomState["talkedToOldBeard"] = true;
		
		inputMan.EnableInput();
	}
	
	/// <summary>
	/// Scene after the forest. The men enter by the back, the player briefly regains control, then
	/// oldBeard hands over the map. A first adventure ends in Credits; a replay returns to Fishing
	/// Village.
	/// </summary>
	private IEnumerator Scene_ConclusionNarrative()
	{
		inputMan.DisableInput();
		inConclusionNarrative = true;
		
		Vector2[] burlyBackDoorWaypoints = {new Vector2(2116, -364), new Vector2(2884, -364), new Vector2(2500, -364)};
		Vector2[] conclusionBurlyWaypoints = {new Vector2(-178, -384), new Vector2(437, -384), new Vector2(207, -364)};
		
		burlyMask.PlaceCameraAtWaypoint("Counter");
		
		// Fixes the order and turns off randomising so each man's Counter waypoint below is known.
		// Randomising is switched back on when control is taken back.
		burlyMen.SetBurlyOrder(BurlyMen.Order.SteadyHastyBrave);
		burlyMask.randomizeBurlyMen = false;
		burlyMen.SetPositions(burlyBackDoorWaypoints, false, false);
		burlyMen.Z = espressoMachine.Z + 50;
		
		oldBeard.Position2D = oldBeardConclusionWaypoint;
		oldBeard.FaceDirection(Actor.Facing.Left, true);
		oldBeard.X = oldBeardConclusionWaypoint.x;
		
		mxMan.EmptyChannel(sfxBeachAmbience);
		mxMan.Play(mxCoffeeShopReprise, true);
		
		StartCoroutine(burlyMen.SteadyBeard.WalkTo(burlyMask.BurlyWaypoints["Counter"][0]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		StartCoroutine(burlyMen.HastyBeard.WalkTo(burlyMask.BurlyWaypoints["Counter"][1]));
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		// Saves oldBeard's volume and spatial blend, then plays the door close quieter, panned
		// right and fully 2D. Volume and blend are restored after EnterNarrative, and pan is reset
		// to 0.
		float originalOldBeardVolume = oldBeard.Volume;
		float originalOldBeardSpatialBlend = oldBeard.AudioSource.spatialBlend;
		oldBeard.Volume = 0.3f;
		oldBeard.AudioSource.panStereo = 0.75f;
		oldBeard.AudioSource.spatialBlend = 0;
		oldBeard.DoorCloseSFX();
		
		yield return StartCoroutine(burlyMen.BraveBeard.WalkTo(burlyMask.BurlyWaypoints["Counter"][2]));
		// Gives the player control until the camera x falls to half of MaskRight.MaxPosition.x.
		// With a max of 2000, control ends once the camera x reaches 1000 or less.
		burlyMask.controllingBurlyMen = false;
		inputMan.EnableInput();

		while (camera.X > burlyMask.MaskRight.MaxPosition.x * 0.5f) {
			yield return null;
		}
		
		inputMan.DisableInput();
		burlyMask.controllingBurlyMen = true;
		burlyMask.randomizeBurlyMen = true;
		
		oldBeard.Flip();
		
		// The mask expands to its maximum while the camera pans to the origin. Mask moves are
		// cancelled both before and after the expansion.
		burlyMask.CancelMaskMove();
		StartCoroutine(camera.PanTo(Vector2.zero));
		yield return StartCoroutine(burlyMask.CoExpandToMax());
		burlyMask.CancelMaskMove();
		burlyMask.SetToMax();
		yield return StartCoroutine(burlyMen.SteadyBeard.WalkTo(conclusionBurlyWaypoints[0]));
		
		// Fixed depths put the espresso machine, fire and dialogue overlay in that order, 5 apart,
		// and move oldBeard to 20.
		espressoMachine.Z = 650;
		fire.Z = 645;
		dxOverlay.Z = 640;

		if (!burlyMen.FacingLeft) {
			yield return StartCoroutine(burlyMen.FaceLeft(true, true));
		}
		oldBeard.Z = 20;
		
		// Records where oldBeard stands now. The handoff point is 196.5 to his right, and the
		// later walk back returns to this recorded x.
		oldBeardConclusionWaypoint.x = oldBeard.X;
		Vector2 oldBeardHandoffWaypoint = new Vector2(oldBeardConclusionWaypoint.x + 196.5f, oldBeard.Y);

		StartCoroutine(stools.FadeOut(defaultFadeTime));
		StartCoroutine(rightWindowShading.FadeOut(defaultFadeTime));
		
		yield return StartCoroutine(EnterNarrative());
		
		oldBeard.Volume = originalOldBeardVolume;
		oldBeard.AudioSource.panStereo = 0;
		oldBeard.AudioSource.spatialBlend = originalOldBeardSpatialBlend;
		
		// First adventure uses CNCL lines and a replay uses CCLR. CCLR_0001 is not awaited, so
		// oldBeard walks during it.
		if (stateMan.FirstAdventure) {
			yield return StartCoroutine(dxMan.Say("CNCL_0001"));
			yield return StartCoroutine(dxMan.Say("CNCL_0002"));
			StartCoroutine(dxMan.Say("CNCL_0003"));
			
			yield return StartCoroutine(dxMan.WaitForPause());
		} else {
			StartCoroutine(dxMan.Say("CCLR_0001"));
		}
		
		yield return StartCoroutine(oldBeard.WalkTo(oldBeardHandoffWaypoint));
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		
		burlyMen.SteadyBeard.SetAnimatorTrigger("Reach");
		
		yield return new WaitForSeconds(0.1f);
		
		yield return StartCoroutine(map.Unroll());
		
		burlyMask.FillScreenWithColor(Color.white);
		// Polls each frame for a touch that has ended while the pause menu is closed, which
		// advances the scene past the unrolled map.
		bool waitForClick = true;
		while (waitForClick) {
			if (!PauseMenu.Active && (inputMan.InputPhase == TouchPhase.Ended)) {
				waitForClick = false;
			}
			
			yield return null;
		}

		yield return StartCoroutine(map.MoveTo(mapLowerWaypoint, 0.75f));

		if (stateMan.FirstAdventure) {
			yield return StartCoroutine(dxMan.Say("CNCL_0004"));
		} else {
			yield return StartCoroutine(dxMan.Say("CCLR_0002"));
		}
		
		// After AdventureComplete, roomState is fetched again from stateMan by Name, so later
		// reads and writes use the returned object.
		if (stateMan.FirstAdventure) {
			stateMan.AdventureComplete();
			roomState = stateMan.GetRoomState(Name);
			
			yield return StartCoroutine(map.MoveTo(Vector2.zero, 0.75f));
			burlyMask.DisableFullScreenFill();
			yield return StartCoroutine(map.RollUp());
			
			// oldBeard walks back to the recorded x with his animation reversed, and the animation
			// is set forward again on arrival.
			oldBeard.ReverseAnimation();
			yield return StartCoroutine(oldBeard.WalkTo(oldBeardConclusionWaypoint));
			oldBeard.ForwardAnimation();
					
			yield return StartCoroutine(dxMan.Say("CNCL_0005"));
			yield return StartCoroutine(dxMan.Say("CNCL_0006"));
			yield return StartCoroutine(dxMan.Say("CNCL_0007"));
			yield return StartCoroutine(dxMan.Say("CNCL_0008"));
			
			burlyMen.SteadyBeard.FaceDirection(Actor.Facing.Right, true);
			
			yield return new WaitForSeconds(0.1667f);
			
			yield return StartCoroutine(whiteOverlay.FadeIn(defaultFadeTime));
			bookshelf.Enable();
			bookshelf.FillShelf();
			yield return StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
			
			yield return StartCoroutine(dxMan.Say("CNCL_0009"));
			yield return StartCoroutine(dxMan.Say("CNCL_0010"));
			
			yield return StartCoroutine(whiteOverlay.FadeIn(defaultFadeTime));
			bookshelf.Disable();
			yield return StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
			
			burlyMen.SteadyBeard.FaceDirection(Actor.Facing.Left, true);
			
			yield return StartCoroutine(dxMan.Say("CNCL_0011"));
			yield return StartCoroutine(dxMan.Say("CNCL_0012", true));
			
			yield return StartCoroutine(burlyMen.SteadyBeard.WalkTo(new Vector2(-283, -380), 0.5333f));
			yield return new WaitForSeconds(0.75f);
			
			burlyMen.SteadyBeard.SetAnimatorTrigger("Reach");
			
			yield return new WaitForSeconds(1.75f);
			
			StartCoroutine(mxMan.FadeOut(mxCoffeeShopReprise, 3, true, true));
			
			// Fades the overlay only if any of it is still visible.
			if (whiteOverlay.Alpha > 0) {
				StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
			}
			
			StartCoroutine(stools.FadeIn(defaultFadeTime));
			StartCoroutine(rightWindowShading.FadeIn(defaultFadeTime));
			yield return StartCoroutine(ExitNarrative());
			burlyMen.Z = 100;
			
			// Open door
			door.Volume = 0;
			yield return StartCoroutine(door.Open());

			yield return new WaitForSeconds(0.25f);
			
			for (int i = 0; i < 3; ++i) {
				if (i < 2) {
					StartCoroutine(WalkInOutOfRoom(burlyMen.GetLeftToRight(i), i, true));
					yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
				} else {
					yield return StartCoroutine(WalkInOutOfRoom(burlyMen.GetLeftToRight(i), i, true));
				}
			}
			
			if (burlyMen.IsMoving) {
				yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			}
			
			StartCoroutine(fire.FadeOutSound(1.5f));
			StartCoroutine(FadeOutSound(1.5f));
			
			yield return StartCoroutine(burlyMask.FadeInFullScreenColor(Color.white, 1.5f));
			
			stateMan.LoadAndActivateRoom("Credits");
		} else {
			stateMan.AdventureComplete();
			roomState = stateMan.GetRoomState(Name);
			// Replay branch. When all paths are visited and conclusionFinale is already set,
			// oldBeard rolls up the map and walks back. Otherwise the bookshelf is shown. If all
			// paths are visited but the flag is not yet set, CNFN_0003 plays and sets the flag, so
			// the next such conclusion takes the first branch.
			if (stateMan.AllPathsVisited && (bool) stateMan.VisitedPaths["conclusionFinale"]) {
				yield return StartCoroutine(map.MoveTo(Vector2.zero, 0.75f));
				burlyMask.DisableFullScreenFill();
				yield return StartCoroutine(map.RollUp());
				
				oldBeard.ReverseAnimation();
				yield return StartCoroutine(oldBeard.WalkTo(oldBeardConclusionWaypoint));
				oldBeard.ForwardAnimation();
			} else {
				yield return StartCoroutine(map.MoveTo(mapOffscreenWaypoint, 0.75f));
				map.Disable();
				
				yield return StartCoroutine(whiteOverlay.FadeIn(defaultFadeTime));
				burlyMask.DisableFullScreenFill();
				bookshelf.Enable();
				bookshelf.FillShelf();
				yield return StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
				
				if (stateMan.AllPathsVisited) {
					yield return StartCoroutine(dxMan.Say("CNFN_0003", true));
					stateMan.VisitedPaths["conclusionFinale"] = true;
				} else {
					yield return StartCoroutine(dxMan.Say("CCLR_0003", true));
				}
				
				yield return StartCoroutine(whiteOverlay.FadeIn(defaultFadeTime));
				bookshelf.Disable();
				oldBeard.Position2D = oldBeardConclusionWaypoint;
			}
			
			StartCoroutine(mxMan.FadeOut(mxCoffeeShopReprise, 3, true, true));
			
			if (whiteOverlay.Alpha > 0) {
				StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
			}
			
			StartCoroutine(stools.FadeIn(defaultFadeTime));
			StartCoroutine(rightWindowShading.FadeIn(defaultFadeTime));
			yield return StartCoroutine(ExitNarrative());
			burlyMen.Z = 100;
			
			// Exits without loading a room, waits until the reprise has finished fading out, then
			// loads the three village layers, all silent, before switching rooms.
			yield return StartCoroutine(ExitRoom(false));
			
			while (mxMan.IsPlayingClip(mxCoffeeShopReprise)) {
				yield return null;
			}
			
			mxMan.Load(mxFishingVillage, 0, true);
			mxMan.Load(mxFlute, 0, true);
			mxMan.Load(mxRorbu, 0, true);
			mxMan.Play();
			
			stateMan.LoadAndActivateRoom("Fishing Village");
		}
	}
	
	/// <summary>
	/// Shows the bookshelf. Started from oldBeard (true), it adds an entry narrative with an
	/// opening line. Started from the shelf (false), it only turns the men.
	/// </summary>
	private IEnumerator Scene_BookshelfNarrative(bool clickedOldBeard = true)
	{
		if (!inBookshelfNarrative) {
			inBookshelfNarrative = true;
			inputMan.DisableInput();
			
			if (clickedOldBeard) {
				if (!burlyMen.FacingRight) {
					yield return StartCoroutine(burlyMen.FaceRight(true, true));
				}
				
				dxOverlay.Z = 640;
				StartCoroutine(rightWindowShading.FadeOut(defaultFadeTime));
				yield return StartCoroutine(EnterNarrative());
			
				// First run: foundCard is false, so BKNR lines play and foundCard is set, and
				// discussedCard is set at the end. Later runs get BKRP. BNRE plays when foundCard
				// is true but this room's discussedCard is not.
				if (((bool) stateMan.VisitedPaths["foundCard"]) && ((bool) roomState["discussedCard"])) {
					yield return StartCoroutine(dxMan.Say("BKRP_0001"));
				} else if (((bool) stateMan.VisitedPaths["foundCard"]) && !((bool) roomState["discussedCard"])) {
					yield return StartCoroutine(dxMan.Say("BNRE_0001"));
				} else {
					yield return StartCoroutine(dxMan.Say("BKNR_0001"));
				}
			} else if (!burlyMen.FacingRight) {
				burlyMen.CenterBurlyMan.FaceDirection(Actor.Facing.Right, true);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				burlyMen.LeftBurlyMan.FaceDirection(Actor.Facing.Right, true);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
			}
			
			burlyMen.RightBurlyMan.FaceDirection(Actor.Facing.Left, true);
			
			yield return new WaitForSeconds(0.25f);
			
			yield return StartCoroutine(whiteOverlay.FadeIn(defaultFadeTime));
			bookshelf.Enable();
			bookshelf.FillShelf();
			yield return StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
		
			if (((bool) stateMan.VisitedPaths["foundCard"]) && ((bool) roomState["discussedCard"])) {
				yield return StartCoroutine(dxMan.Say("BKRP_0002", true));
			} else if (((bool) stateMan.VisitedPaths["foundCard"]) && !((bool) roomState["discussedCard"])) {
				yield return StartCoroutine(dxMan.Say("BNRE_0002", true));
			} else {
				yield return StartCoroutine(dxMan.Say("BKNR_0002", true));
				stateMan.VisitedPaths["foundCard"] = true;
			}
		
			yield return StartCoroutine(whiteOverlay.FadeIn(defaultFadeTime));
			bookshelf.Disable();
			
			// Only the oldBeard path leaves the narrative and brings back the window shading; the
			// shelf path just clears the overlay.
			if (clickedOldBeard) {
				StartCoroutine(rightWindowShading.FadeIn(defaultFadeTime));
				StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
				yield return StartCoroutine(ExitNarrative());
			} else {
				yield return StartCoroutine(whiteOverlay.FadeOut(defaultFadeTime));
			}
			
			roomState["discussedCard"] = true;
			inBookshelfNarrative = false;
			
			inputMan.EnableInput();
		} else {
			yield return null;
		}
	}
}
