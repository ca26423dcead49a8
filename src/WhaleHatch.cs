/*
 * Runs the whale-hatch room. On entry the three men walk in under a dim mask, and a one-time hatch
 * dialogue starts once the rightmost man reaches x 0, if it is still due. Touching the cord works
 * only after that, and plays a shake and water-spout sequence before loading The Draug or The
 * Kraken. Touching the closed hatch walks the men back out to the whale interior. haveBarrels,
 * read on entry, picks the dialogue, the spout animation and the destination.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WhaleHatch : Room
{
	#region editor-exposed variables
	[SerializeField] bool pickedUpBarrels = false;

	[SerializeField] Prop pullCord;
	[SerializeField] Hatch hatch;
	[SerializeField] BurlyObject waterSpoutObject;		// layout handler for all the water stuff
	[SerializeField] Prop waterSpout;					// the spritesheet animation
	[SerializeField] Prop uiOverlay;					// to overlay Enter button on triggered timeline event
	
	[SerializeField] AudioClip mxWhaleHatch;			// music
	[SerializeField] AudioClip mxWhaleInterior;			// music
	[SerializeField] AudioClip sfxTorch;				// additional sfx for this room
	[SerializeField] AudioClip sfxWhaleInterior;		// sfx for this room
	[SerializeField] AudioClip sfxOpenSeaAmbience;		// sfx for this room
	#endregion

	#region locals
	Actor hastyBeard;							
	AudioSource torch;

	/// <summary>
	/// Copied from the interior's pickedUpBarrels on every entry; decides the dialogue, the cord
	/// unlock rule, the spout animation and the next room.
	/// </summary>
	bool haveBarrels = false;
	Color darkRoom;

	// internal movement
	Vector2[] outsideBurlyWaypoints =							// where the men end up after leaving whale interior
		new Vector2[] { new Vector2(-1900, -233.5f), new Vector2(-1516, -233.5f), new Vector2(-1132, -233.5f) };
	
	/// <summary>
	/// Narrative zoom target: with an OrthographicSize of 400 the camera zooms out to 861.6.
	/// </summary>
	float camHatchNarrativeMultiplier = 2.154f;					// multiply camera OrthographicSize by this                             
	float outsideBurlyZModifier;								// to modify z-depth for hatch movement
	Vector2 hatchDoorframeWaypoint = new Vector2(-550, -233.5f);

	// zoom to pully thing
	Vector2 cameraHatchNarrativeWaypoint;						// where pully thing is on p-men camera
	#endregion
	
	protected override void Start()
	{
		base.Start();
		
		hatch.GetComponent<TouchListener>().OnTouch = OnTouch_Hatch;
		pullCord.GetComponent<TouchListener>().OnTouch = OnTouch_PullCord;

		// If burlyMen.LocalZ is 500 the modifier is 400, so each entering man's Z drops by 400 at
		// the doorframe and each exiting man's rises by 400, returning him to where he started.
		outsideBurlyZModifier = burlyMen.LocalZ - 100;
		darkRoom = maskColor;
		darkRoom.a = 0.5f;

		cameraHatchNarrativeWaypoint = new Vector2(burlyMask.CameraWaypoints["Pully Thing"].x, -566.5f);
		hastyBeard = burlyMen.HastyBeard;
		burlyMen.MoveSpeed = camera.MoveSpeed * 2.0f;					// quicker movement sequence for this room

		burlyMen.SetFootsteps(footsteps);
	}
	
	protected override void OnEnter()
	{
		base.OnEnter();

		if (burlyEngine.TestBuild) DebugOptions();

		// The unboxing cast throws if no bool is stored under this key; in test builds
		// DebugOptions runs first so the inspector flag can supply it.
		haveBarrels = (bool)stateMan.GetValue("WhaleInterior", "pickedUpBarrels");
		if (haveBarrels)
		{
			burlyMen.ShowBarrels();

			// With barrels the narrative is due only if not yet discussed and neither Draug race
			// path was visited; OnTouch_PullCord unlocks on exactly the opposite condition.
			if (!(bool)roomState["discussedExitWithBarrels"] &&
				!(bool)stateMan.VisitedPaths["lostDraugRace"] &&
				!(bool)stateMan.VisitedPaths["wonDraugRace"])
			{
				StartCoroutine(WaitForPullyThingApproach());
			}
		}
		else if (!(bool)roomState["discussedExitWithoutBarrels"]) 
			StartCoroutine(WaitForPullyThingApproach());

		waterSpoutObject.LocalScale = new Vector3(camera.ScaleFactor, camera.ScaleFactor, 1.0f);
		// Scales the vertical offset by the same factor as the scale; each entry loads the room
		// anew, so this scales the scene's own offset once.
		waterSpoutObject.Y *= camera.ScaleFactor;
		waterSpoutObject.Disable();

		// From anywhere but the interior a fresh torch source is created and music starts;
		// returning from the interior reuses the first child source playing sfxTorch, and torch
		// keeps its old value if none matches.
		if (stateMan.PreviousRoom != "WhaleInterior")
		{
			AddTorchAudio();
			mxMan.Play(mxWhaleInterior, true);							// let it fade out on interior exit
			mxMan.Play(mxWhaleHatch, .0f, true, true);					// sudden start
			StartCoroutine(mxMan.FadeIn(sfxWhaleInterior, .25f, defaultFadeTime, true));
		} else {
			AudioSource[] sources = hastyBeard.GetComponentsInChildren<AudioSource>();
			for (int i = 0; i < sources.Length; i++)
			{
				if (sources[i].clip == sfxTorch)
				{
					torch = sources[i];
					break;
				}
			}
		}
		
		// Must run before EnterRoom, whose walk-in reads the BurlyOrder set here.
		GiveHastyBeardTorch();
		StartCoroutine(EnterRoom());
	}

	protected override void Update()
	{
		base.Update();

		// When Hasty stands still on the third Hatch or Pully Thing waypoint he is turned right or
		// left; the facing checks stop a re-turn every frame.
		if (!hastyBeard.IsMoving)
		{
			if (hastyBeard.FacingDirection != Actor.Facing.Right && hastyBeard.AtPosition(burlyMask.BurlyWaypoints["Hatch"][2]))
				hastyBeard.FaceDirection(Actor.Facing.Right);
			else if (hastyBeard.FacingDirection != Actor.Facing.Left && hastyBeard.AtPosition(burlyMask.BurlyWaypoints["Pully Thing"][2]))
				hastyBeard.FaceDirection(Actor.Facing.Left);
		}
	}

	protected override void OnExit()
	{
		base.OnExit();

		// Leaving for the interior keeps the torch source and the HasTorch flag so the return
		// entry can find them.
		if (stateMan.NextRoom != "Whale Interior") DestroyTorch();
	}
					   
	void OnTouch_Hatch(TouchInfo touch)
	{
		if (!hatch.IsOpen)
		{
			StartCoroutine(burlyMask.PanCameraTo("Hatch", false));
			StartCoroutine(ExitRoom());
		}
	}

	void OnTouch_PullCord(TouchInfo touch)
	{
		// True exactly when OnEnter would not start the narrative, so the cord stays locked until
		// Scene_HatchNarrative sets the discussed flag.
		if ( (haveBarrels && ((bool)roomState["discussedExitWithBarrels"] ||
		                   	  (bool)stateMan.VisitedPaths["lostDraugRace"] ||
		                   	  (bool)stateMan.VisitedPaths["wonDraugRace"])) ||
			(!haveBarrels && (bool)roomState["discussedExitWithoutBarrels"]) )
		{
			// If the mask is elsewhere, Scene_PullCord is handed to MoveToWaypoint; otherwise it
			// starts at once.
			if (!burlyMask.AtWaypoint("Pully Thing"))
				StartCoroutine(burlyMask.MoveToWaypoint("Pully Thing", Scene_PullCord()));
			else
				StartCoroutine(Scene_PullCord());
		}
	}
	
	#region Analytics
	/// <summary>
	/// Test builds only: a ticked inspector flag writes pickedUpBarrels true into interior state;
	/// an unticked one writes nothing.
	/// </summary>
	void DebugOptions()
	{
		// make sure anything not in critical path is ready
		if (pickedUpBarrels) stateMan.SetValue("WhaleInterior", "pickedUpBarrels", pickedUpBarrels);
	}

	void SendAnalyticsEvent()
	{
		// Built before Scene_PullCord sets this run's hatch path, so the two hatch entries show
		// the values from earlier runs.
		analyticsEventData = new Dictionary<string, object>()
		{
			{ "discussedBarrels", stateMan.GetValue("WhaleInterior", "discussedBarrels") },
			{ "pickedUpBarrels", stateMan.GetValue("WhaleInterior", "pickedUpBarrels") },
			{ "talkedToNymphsAboutBarrels", stateMan.VisitedPaths["talkedToNymphsAboutBarrels"] },
			{ "discussedExitWithBarrels", roomState["discussedExitWithBarrels"] },
			{ "discussedExitWithoutBarrels", roomState["discussedExitWithoutBarrels"] },
			{ "hatchWithBarrels", stateMan.VisitedPaths["hatchWithBarrels"] },
			{ "hatchNoBarrels", stateMan.VisitedPaths["hatchNoBarrels"] }
		};

		stateMan.AnalyticsEvent("exitedHatch", analyticsEventData);
	}
	#endregion

	IEnumerator EnterRoom()
	{
		hatch.OpenState();
		
		burlyMask.FillScreenWithColor(darkRoom);
		// The first two men are started and then paused between; only the third man's arrival is
		// awaited, so input returns once the whole group is in.
		for (int objectIndex = 0; objectIndex < 3; objectIndex++)
		{
			StartCoroutine(WalkInOutOfRoom(burlyMen.GetRightToLeft(objectIndex), burlyMen.BurlyOrder[objectIndex], false));

			if (objectIndex < 2)
			{
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			} else {
				yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
			}
		}

		inputMan.EnableInput();

		yield return new WaitForSeconds(0.25f);
		
		StartCoroutine(hatch.Close());
		StartCoroutine(mxMan.CrossFade(mxWhaleInterior, mxWhaleHatch, mxMan.DefaultVolume, true, 2.0f));
	}

	IEnumerator ExitRoom()
	{
		inputMan.DisableInput();

		StartCoroutine(mxMan.CrossFade(mxWhaleHatch, mxWhaleInterior, mxMan.DefaultVolume, Loop:true, FadeTime:2.0f));
		yield return StartCoroutine(hatch.Open());

		// Same staggering as entry but with a 1.25 pause base and the current order, and the last
		// walk awaited directly.
		for (int objectIndex = 0; objectIndex < 3; objectIndex++)
		{
			if (objectIndex < 2)
			{
				StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(objectIndex), burlyMen.BurlyOrder[objectIndex], true));
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(1.25f));
			} else {
				yield return StartCoroutine(WalkInOutOfRoom(burlyMen.GetInCurrentOrder(objectIndex), burlyMen.BurlyOrder[objectIndex], true));
			}
		}
		
		if (burlyMen.IsMoving) yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		// The men are kept across the load, so Hasty's torch source comes back with him.
		DontDestroyOnLoad(burlyMen.gameObject);
		stateMan.LoadAndActivateRoom("Whale Interior");
	}

	/// <summary>
	/// Each man goes to the doorframe first, then to his Hatch waypoint on entry or his outside
	/// waypoint on exit. Slot 2 in BurlyOrder drives the screen fade; on exit it runs for 80% of
	/// his walk, so the dark fill completes before he stops.
	/// </summary>
	IEnumerator WalkInOutOfRoom(Actor actor, int index, bool exitingRoom)
	{
		// handle move to room entry (has some special visual cases)
		if (index == 2)
		{
			StartCoroutine(actor.WalkTo(hatchDoorframeWaypoint));
			StartCoroutine(burlyMask.FadeOutFullScreenColor(actor.MoveTime));

			yield return StartCoroutine(actor.WaitForMoveToFinish());
		} else
		{
			yield return StartCoroutine(actor.WalkTo(hatchDoorframeWaypoint));
		}

		// handle Hatch-to-Desk movement
		if (!exitingRoom)
		{
			actor.LocalZ -= outsideBurlyZModifier;

			if (index == 1)
			{
				yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Hatch"][index], actor.FaceLeft()));
			} else {
				yield return StartCoroutine(actor.WalkTo(burlyMask.BurlyWaypoints["Hatch"][index]));
			}

		} else				// exiting hatch interior
		{
			actor.LocalZ += outsideBurlyZModifier;

			if (index == 2)
			{
				StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
				StartCoroutine(burlyMask.FadeInFullScreenColor(darkRoom, 0.8f * actor.MoveTime));

				yield return StartCoroutine(actor.WaitForMoveToFinish());
			} else
			{
				yield return StartCoroutine(actor.WalkTo(outsideBurlyWaypoints[index]));
			}
		}
	}

	void GiveHastyBeardTorch()
	{
		hastyBeard.SetAnimatorBool("HasTorch", true, true, 0f);
		burlyMen.SetBurlyOrder(BurlyMen.Order.HastyBraveSteady);

		burlyMask.randomizeBurlyMen = false;
	}
	
	void AddTorchAudio()
	{
		// A new AudioSource is added on each call and registered with sfxMan, so DestroyTorch
		// removes the channel before destroying it.
		torch = hastyBeard.gameObject.AddComponent<AudioSource>();
		sfxMan.RegisterChannel(torch);

		torch.clip = sfxTorch;
		torch.playOnAwake = true;
		torch.loop = true;
		torch.volume = 0.2f;
		torch.dopplerLevel = 0.0f;
		// The 3D part fades linearly to silence at 1365.5 units, a 0.75 blend keeps a quarter of
		// the sound 2D, and zero doppler keeps the pitch steady.
		torch.maxDistance = 1365.5f;
		torch.rolloffMode = AudioRolloffMode.Linear;
		torch.spatialBlend = 0.75f;
		torch.Play();
	}

	void DestroyTorch()
	{
		sfxMan.RemoveChannel(torch);
		Destroy(torch);

		hastyBeard.SetAnimatorBool("HasTorch", false, false, 0f);
	}
	
	IEnumerator WaitForPullyThingApproach()
	{
		// Polls once per frame until the rightmost man's x is 0 or more.
		while (burlyMen.RightBurlyMan.X < 0)
			yield return null;
		
		StartCoroutine(Scene_HatchNarrative());
	}

	IEnumerator MatchMaskToCameraShake()
	{
		while (camera.IsShaking)
		{
			// match horizontal shake to mask
			burlyMask.X = -(camera.X - burlyMask.CameraWaypoints["Pully Thing"].x);
			// vertical always 0
			burlyMask.Y = -camera.Y;

			yield return null;
		}

		burlyMask.Position2D = Vector2.zero;
	}

	IEnumerator Scene_HatchNarrative()
	{
		inputMan.DisableInput();
		
		StartCoroutine(burlyMask.MoveToWaypoint("Pully Thing"));
		yield return StartCoroutine(camera.WaitForMoveToFinish());
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		
		if (!burlyMask.AtMin)
			yield return StartCoroutine(burlyMask.CoContractToMin());
		
		// The zoom-out, the inner-mask fades and the dialogue overlay all reuse camera.MoveTime;
		// only the mask match below is awaited.
		StartCoroutine(camera.PanAndZoomTo(cameraHatchNarrativeWaypoint, camHatchNarrativeMultiplier * camera.OrthographicSize, 1.333f));
		StartCoroutine(burlyMask.MaskLeft.InnerMask.FadeOut(camera.MoveTime));
		StartCoroutine(burlyMask.MaskRight.InnerMask.FadeOut(camera.MoveTime));
		StartCoroutine(dxOverlay.FadeIn(camera.MoveTime));
		
		yield return StartCoroutine(burlyMask.MatchCameraMoveAndZoom(camHatchNarrativeMultiplier * camera.OrthographicSize, cameraHatchNarrativeWaypoint, camera.MoveTime));
		
		if (haveBarrels)
		{		
			yield return StartCoroutine(dxMan.SayScene("Hatch Barrel Narrative"));
			// Setting the flag after the dialogue makes the narrative one-time and unlocks the
			// cord.
			roomState["discussedExitWithBarrels"] = true;
		} else {		
			if ((bool)stateMan.VisitedPaths["tamedKraken"] || (bool)stateMan.VisitedPaths["submergedByKraken"])
			{		
				yield return StartCoroutine(dxMan.SayScene("Hatch Narrative Replay"));
			} else {		
				yield return StartCoroutine(dxMan.SayScene("Hatch Narrative"));
			}
			roomState["discussedExitWithoutBarrels"] = true;
		}
		
		StartCoroutine(camera.PanAndZoomTo(burlyMask.CameraWaypoints["Pully Thing"], camera.NormalZoomSize, 1.333f));
		StartCoroutine(burlyMask.MaskLeft.InnerMask.FadeTo(0.25f, camera.MoveTime));
		StartCoroutine(burlyMask.MaskRight.InnerMask.FadeTo(0.25f, camera.MoveTime));
		StartCoroutine(dxOverlay.FadeOut(camera.MoveTime));
		
		yield return StartCoroutine(burlyMask.MatchCameraMoveAndZoom(camera.NormalZoomSize, burlyMask.CameraWaypoints["Pully Thing"], camera.MoveTime));
		
		inputMan.EnableInput();
	}
	
	IEnumerator Scene_PullCord()
	{
		inputMan.DisableInput();

		// The interior track is emptied outright while the hatch track fades over two seconds.
		StartCoroutine(mxMan.FadeOut(mxWhaleHatch, 2.0f, true, true));
		mxMan.EmptyChannel(mxWhaleInterior);
		pullCord.PlayAudio();
		
		yield return StartCoroutine(pullCord.CoPlayAnimation(false));
		yield return new WaitForSeconds(0.75f);
		
		StartCoroutine(camera.Shake(10, camera.MoveSpeed, true));
		StartCoroutine(MatchMaskToCameraShake());
		// The shake runs for about 2.43 seconds before the white flash stops it.
		yield return new WaitForSeconds(2.4333f);

		DestroyTorch();								// Hasty freaks out and kills him, bad Burly

		mxMan.Stop(sfxWhaleInterior, true);
		// StopShaking ends the loop in MatchMaskToCameraShake, which then recenters the mask.
		burlyMask.FillScreenWithColor(Color.white);
		camera.StopShaking();

		StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.4f, 1.0f, true));

		yield return new WaitForSeconds(1.5f);
		waterSpoutObject.Enable();
		string nextRoom;

		// Barrels lead to The Draug and the men alone to The Kraken; both settle into the looping
		// spout.
		if (haveBarrels)
		{
			yield return StartCoroutine(waterSpout.CoPlayAnimation("WaterSpout-Barrels", false));
			waterSpout.PlayAnimation("WaterSpout-Loop", false);
			nextRoom = "The Draug";
		} else {
			yield return StartCoroutine(waterSpout.CoPlayAnimation("WaterSpout-Men", false));
			waterSpout.PlayAnimation("WaterSpout-Loop", false);
			nextRoom = "The Kraken";
		}

		yield return new WaitForSeconds(0.5f);
		
		StartCoroutine(pullCord.FadeOutSound(3.333f, false));
		yield return new WaitForSeconds(1.333f);

		yield return StartCoroutine(uiOverlay.FadeIn(1.0f));
		yield return new WaitForSeconds(1.0f);

		SendAnalyticsEvent();
		
		if (haveBarrels) stateMan.VisitedPaths["hatchWithBarrels"] = true;
		else stateMan.VisitedPaths["hatchNoBarrels"] = true;

		stateMan.VisitedScenes["Whale"] = true;

		// Festival builds stop at Credits instead of the chosen room.
		if (burlyEngine.FestivalBuild || burlyEngine.FestivalSubmission)
		{ 
			stateMan.LoadAndActivateRoom("Credits");
		} else {
			stateMan.LoadAndActivateRoom(nextRoom);
		}
	}
}
