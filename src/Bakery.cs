using System.Collections;
using static BurlyEngine;
using UnityEngine;


/// <summary>
/// Bakery room: the party walks in through the door, can talk with the baker, and leaves through
/// the door to its destination.
/// </summary>
public class Bakery : Room
{
	// Serialized variables.
	[SerializeField] private Door door;
	[SerializeField] private Baker baker;

	[SerializeField] private AudioClip mxFishingVillage;
	[SerializeField] private AudioClip mxFlute;
	[SerializeField] private AudioClip mxRorbu;

	private float outsideBurlyZModifier;
	private Vector2[] outsideBurlyWaypoints = new [] {
		new Vector2(-1804f, -233f),
		new Vector2(-1420f, -233f),
		new Vector2(-1036f, -233f)
	};
	private Vector2 doorFrameWaypoint = new Vector2(-550f, -233f); 

	private IEnumerator coroutineToCall;


	protected override void Start()
	{
		base.Start();

		baker.GetComponent<TouchListener>().OnTouch = OnTouch_Baker;
		door.GetComponent<TouchListener>().OnTouch = OnTouch_Door;

		// Z offset used to place walkers behind the door frame outside and restore them when they
		// come in.
		outsideBurlyZModifier = burlyMen.LocalZ - 100f;
		burlyMen.MoveSpeed = camera.MoveSpeed * 2f;
		burlyMen.SetFootsteps(footsteps);
	}


	protected override void OnEnter()
	{
		base.OnEnter();

		// Arriving from the village crossfades its music; any other entry loads all three tracks
		// with only the Rorbu track audible.
		if (stateMan.PreviousRoom == "FishingVillage") {
			StartCoroutine(mxMan.CrossFade(mxFishingVillage, mxRorbu, mxMan.DefaultVolume));
		} else {
			mxMan.Load(mxFishingVillage, 0f);
			mxMan.Load(mxFlute, 0f);
			mxMan.Load(mxRorbu, mxMan.DefaultVolume);
			mxMan.Play();
		}

		StartCoroutine(EnterRoom());
	}

	protected override void OnExit()
	{
		base.OnExit();
	}


	/// <summary>TouchInfo from the door has been triggered.</summary>
	private void OnTouch_Door(TouchInfo touch)
	{
		// Ignored while the door is open, which also blocks a second exit once ExitRoom has opened
		// it.
		if (!door.IsOpen) {
			StartCoroutine(burlyMask.PanCameraTo("Door", panBackToBurly: false));
			StartCoroutine(ExitRoom());
		}
	}

	/// <summary>TouchInfo from the Baker has been triggered - start the bakery scene.</summary>
	private void OnTouch_Baker(TouchInfo touch)
	{
		// Chooses the scene by adventure and whether the baker was already spoken to; later talks
		// get the short reprise.
		if (stateMan.FirstAdventure) {
			if (!(bool)roomState["talkedToBaker"]) {
				coroutineToCall = Scene_BakeryNarrative();
			} else {
				coroutineToCall = Scene_BakeryNarrativeReprise();
			}
		} else {
			if (!(bool)roomState["talkedToBakerReplay"]) {
				coroutineToCall = Scene_BakeryReplay();
			} else {
				coroutineToCall = Scene_BakeryNarrativeReprise();
			}
		}

		// Walks to the baker first and then runs the scene, or runs it at once if already there.
		if (!burlyMask.AtWaypoint("Baker")) {
			StartCoroutine(burlyMask.MoveToWaypoint("Baker", coroutineToCall));
		} else {
			StartCoroutine(coroutineToCall);
		}
		
	}


	protected override IEnumerator EnterNarrative()
	{
		StartCoroutine(burlyMask.TransitionMaskColor(Color.white, defaultFadeTime, false));
		yield return StartCoroutine(base.EnterNarrative());
	}

	protected override IEnumerator ExitNarrative()
	{
		StartCoroutine(burlyMask.TransitionMaskColor(burlyMask.InitialMaskColor, defaultFadeTime, false));
		yield return StartCoroutine(base.ExitNarrative());
	}


	private IEnumerator EnterRoom()
	{
		door.OpenState();

		burlyMen.MixUpCurrentPositions();

		// Three walkers; the first two start 0.5 based pauses apart and the last is awaited so
		// input only returns once all have stopped.
		for (int i = 0; i < 3; i++) {
			StartCoroutine(WalkInOutOfRoom(burlyMen.GetRightToLeft(i), burlyMen.BurlyOrder[i], false));

			if (i < 2) {
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			} else {
				yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			}
		}

		// Then start the Rorbu Tutorial.
		burlyMask.StartTutorial("playerHasDraggedRorbu");

		// Camera is at rest, so can enable input
		inputMan.EnableInput();

		// Short delay lets the last walker clear the door before it closes.
		yield return new WaitForSeconds(0.25f);
		StartCoroutine(door.Close());
	}

	/// <summary>Exit this room by walking the Burly Men to outside the room - note that we're not using the current, but rather, a different 
	/// list of BurlyMen Order.</summary>
	public IEnumerator ExitRoom()
	{
		inputMan.DisableInput();

		yield return StartCoroutine(door.Open());

		// New order for leaving, so index i picks a different outside waypoint than on entry.
		burlyMen.RandomizeBurlyOrder();

		for (int i = 0; i < 3; i++) {
			if (i < 2) {
				StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
			} else {
				yield return StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(i), burlyMen.BurlyOrder[i], true));
			}
		}

		// If the Burly Men are still moving, wait for them to finish.
		if (burlyMen.IsMoving) {
			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		}

		// Then launch the next room.
		stateMan.LoadAndActivateRoom(door.Destination);
	}

	private IEnumerator WalkInOutOfRoom(Actor actor, int index, bool exitingRoom)
	{
		yield return StartCoroutine(actor.WalkTo(doorFrameWaypoint));

		// Entering moves the walker nearer in Z, leaving pushes it back, each by the same offset
		// so the two cancel.
		if (!exitingRoom) {
			actor.LocalZ -= outsideBurlyZModifier;
			yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Door"][index]));
		} else {
			actor.LocalZ += outsideBurlyZModifier;
			yield return StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
		}
	}

	/// <summary>
	/// Baker shakes his head - out of order in case it's needed later.
	/// </summary>
	private IEnumerator BakerShakesHead()
	{
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-Turn"));
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack"));
		baker.PlayAnimation("Baker-Roll");
	}


	/// <summary>
	/// When we click on the Baker for the first time per Adventure.
	/// </summary>
	private IEnumerator Scene_BakeryNarrative()
	{
		inputMan.DisableInput();

		string[] bakeryNarrativeDX;
		// Dialogue set depends on whether the old beard was spoken to in the coffee shop; both
		// sets hold five lines indexed 0 to 4.
		if ((bool)stateMan.GetValue("CoffeeShop", "talkedToOldBeard")) {
			bakeryNarrativeDX = new [] {
				"BKAT_0001",
				"BKAT_0002",
				"BKAT_0003",
				"BKAT_0004",
				"BKAT_0005"
			};

		} else {
			bakeryNarrativeDX = new [] {
				"BAKE_0001",
				"BAKE_0002",
				"BAKE_0003",
				"BAKE_0004",
				"BAKE_0005"
			};
		}

		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}

		yield return StartCoroutine(EnterNarrative());

		// Make sure the baker finishes panning the camera to him before starting his turn anims.
		yield return StartCoroutine(baker.WaitForAnimationToFinish());

		baker.PlayAnimation("Baker-Turn");
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(dxMan.Say(bakeryNarrativeDX[0]));

		yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack"));
		baker.PlayAnimation("Baker-Roll");


		yield return StartCoroutine(dxMan.Say(bakeryNarrativeDX[1]));
		yield return StartCoroutine(dxMan.Say(bakeryNarrativeDX[2]));

		// Line runs in the background while the baker turns at its pause.
		StartCoroutine(dxMan.Say(bakeryNarrativeDX[3]));
		yield return StartCoroutine(dxMan.WaitForPause());
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		yield return StartCoroutine(baker.CoPlayAnimation("Baker-Turn"));

		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		StartCoroutine(dxMan.Say(bakeryNarrativeDX[4], true));
		yield return StartCoroutine(dxMan.WaitForPause());

		// Turns back only if the roll loop is not already playing, so the turn is not repeated.
		if (baker.CurrAnim != "Baker-Roll") {
			yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack"));
			baker.PlayAnimation("Baker-Roll");
		}

		yield return StartCoroutine(dxMan.WaitForLineToFinish());


		// Set before exiting the narrative so a further touch gives the reprise.
		roomState["talkedToBaker"] = true;
		yield return StartCoroutine(ExitNarrative());
		baker.PlayAnimation("Baker-Roll");
		inputMan.EnableInput();
	}

	/// <summary>
	/// This is the Bakery Scene but we've already seen it this playthrough, so we've removed the "hey" and "hello."
	/// </summary>
	private IEnumerator Scene_BakeryNarrativeReprise()
	{
		inputMan.DisableInput();

		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}

		yield return StartCoroutine(EnterNarrative());

		// Make sure the baker finishes panning the camera to him before starting his turn anims.
		yield return StartCoroutine(baker.WaitForAnimationToFinish());

		baker.PlayAnimation("Baker-Turn");
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(dxMan.Say("BKRP_0001", true));


		baker.PlayAnimation("Baker-TurnBack");

		yield return StartCoroutine(ExitNarrative());
		baker.PlayAnimation("Baker-Roll");
		inputMan.EnableInput();
		
	}

	/// <summary>
	/// This is the Bakery Scene but has additional dialog.
	/// </summary>
	private IEnumerator Scene_BakeryReplay()
	{
		inputMan.DisableInput();

		if (!burlyMen.FacingRight) {
			yield return StartCoroutine(burlyMen.FaceRight(true));
		}

		yield return StartCoroutine(EnterNarrative());

		// Make sure the baker finishes panning the camera to him before starting his turn anims.
		yield return StartCoroutine(baker.WaitForAnimationToFinish());

		baker.PlayAnimation("Baker-Turn");
		yield return StartCoroutine(baker.WaitForAnimationToFinish());
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(dxMan.Say("BAKR_0001"));

		StartCoroutine(dxMan.Say("BAKR_0002"));
		yield return StartCoroutine(dxMan.WaitForPause());

		yield return StartCoroutine(baker.CoPlayAnimation("Baker-TurnBack"));

		baker.PlayAnimation("Baker-Roll");
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(dxMan.Say("BAKR_0003", true));


		// Set only on replays; the first adventure uses talkedToBaker instead.
		roomState["talkedToBakerReplay"] = true;
		yield return StartCoroutine(ExitNarrative());
		inputMan.EnableInput();
	}
}
