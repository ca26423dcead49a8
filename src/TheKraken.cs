/*
 * Runs a sea room in which three actors drop into the water, swim until the player finds an
 * island, land on it, and then fight a creature whose two tentacles slap at five battle zones.
 * Start derives waypoints from the creature's scene position and wires a touch handler to each
 * tentacle. OnEnter uses persisted room state to start at the skyfall, at the landed stage or
 * straight in the battle. Each scene coroutine starts the next when it ends, and during the battle
 * CoKrakenBattle repeats SlapTentacle and EvadeTentacle, which share the zone list, the occupant
 * snapshots and the willSlap flags. A long touch on a slapping tentacle leads to the tamed ending,
 * and repeated touches on a grabbing tentacle lead to the lost ending; each ending records state
 * and analytics, then loads another room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TheKraken : Room {
	/// <summary>
	/// Inspector toggles that are read only by DebugOptions in test builds; they force room state
	/// so a test can begin at a later stage.
	/// </summary>
	[SerializeField] bool hasLanded;
	[SerializeField] bool hasDiscoveredIsland;
	[SerializeField] bool inBattle;

	/// <summary>
	/// Scrolled and mirrored by MoveMountains while the actors swim, so that a finite strip loops.
	/// </summary>
	[SerializeField] Prop background;

	[SerializeField] BurlyObject krakenHead;

	[SerializeField] Kraken kraken;
	/// <summary>
	/// The five battle zones. SlapTentacle aims the left tentacle at farLeftZone and the right
	/// tentacle at farRightZone; topZone is never a slap target.
	/// </summary>
	[SerializeField] BattleZone topZone;
	[SerializeField] BattleZone farLeftZone;
	[SerializeField] BattleZone leftZone;
	[SerializeField] BattleZone rightZone;
	[SerializeField] BattleZone farRightZone;

	/// <summary>
	/// Flies to seabirdsPassWaypoint during the tamed ending, while the camera is raised to sun
	/// height.
	/// </summary>
	[SerializeField] Prop seabirds;
	[SerializeField] Prop sun;

	[SerializeField] SeaWater seaWater;
	[SerializeField] Prop depthGradient;
	[SerializeField] Prop underwaterOverlay;

	/// <summary>
	/// Scene_Skyfall multiplies the camera size by this and later zooms back by its reciprocal
	/// (4x). Start also uses it to set actor speed from camera speed.
	/// </summary>
	float cameraCloseSizePercentage = 0.25f;

	/// <summary>
	/// Scene_Skyfall indexes these per-actor arrays as 0 for steadyBeard, 1 for braveBeard and 2
	/// for hastyBeard. Splash, underwater and floating points share nearly the same x, so the fall
	/// appears to end in a vertical drop.
	/// </summary>
	Vector2[] burlyMenHighWaypoints = new Vector2[] {
		new Vector2(-225f, 250f),
		new Vector2(-294f, 250f),
		new Vector2(-377f, 250f)
	};

	Vector2[] burlySplashWaypoints = new Vector2[] {
		new Vector2(-225f, -270f),
		new Vector2(-294f, -253f),
		new Vector2(-377f, -260f)
	};

	Vector2[] burlyUnderwaterWaypoints = new Vector2[] {
		new Vector2(-229f, -300f),
		new Vector2(-294f, -320f),
		new Vector2(-367f, -300f)
	};

	Vector2[] burlyFloatingWaypoints = new Vector2[] {
		new Vector2(-225f, -270f),
		new Vector2(-294f, -270f),
		new Vector2(-377f, -270f)
	};

	/// <summary>
	/// Swim targets that the skyfall scene and StartAtLanded use; the island-view points further
	/// down are these shifted 69 units to the right.
	/// </summary>
	Vector2[] burlySwimmingWaypoints = new Vector2[] {
		new Vector2(144f, -270f),
		new Vector2(-103f, -270f),
		new Vector2(0f, -270f)
	};

	Vector2[] burlyIslandViewWaypoints = new Vector2[] {
		new Vector2(213f, -270f),
		new Vector2(-34f, -270f),
		new Vector2(69f, -270f)
	};

	/// <summary>
	/// Shared shore point. Every actor passes through it in BoardIsland before it switches from
	/// swimming to walking.
	/// </summary>
	Vector2 burlyLandfallWaypoint = new Vector2(670f, -270f);

	/// <summary>
	/// BoardIsland's index argument selects from this array. The boarding order in Scene_Landfall
	/// gives steadyBeard index 0 on both paths and swaps indices 1 and 2 between braveBeard and
	/// hastyBeard.
	/// </summary>
	Vector2[] burlyIslandWaypoints = new Vector2[] {
		new Vector2(772f, -200f),
		new Vector2(871f, -181f),
		new Vector2(945f, -136f)
	};

	Vector2[] burlyIslandTopWaypoints = new Vector2[] {
		new Vector2(928f, -135f),
		new Vector2(1016.0f, -115f),
		new Vector2(1100f, -90f)
	};

	/// <summary>
	/// The left and right dodge sets are the same shape, offset by 450 units in x. The grab, drop
	/// and hold points below come in pairs that mirror around x ≈ 1100.
	/// </summary>
	Vector2[] burlyDodgeLeftWaypoints = new Vector2[] {
		new Vector2(886f, 61f),
		new Vector2(764f, 27.5f),
		new Vector2(846f, -32f)
	};

	Vector2[] burlyDodgeRightWaypoints = new Vector2[] {
		new Vector2(1336f, 61f),
		new Vector2(1214f, 27.5f),
		new Vector2(1296f, -32f)
	};

	Vector2[] burlyVictoryWaypoints = new Vector2[] {
		new Vector2(1005f, 28f),
		new Vector2(1228f, 0f),
		new Vector2(935f, 72f)
	};

	/// <summary>
	/// CaptureActor walks the captured actor here before the grab. Scene_EnterBattle also copies
	/// these into the land waypoints that Tentacle.Release receives.
	/// </summary>
	Vector2 burlyLeftGrabWaypoint = new Vector2(879f, 48.1f);
	Vector2 burlyRightGrabWaypoint = new Vector2(1321.02f, 48.1f);

	/// <summary>
	/// braveBeard waits here before FarRightGrab in the lost ending.
	/// </summary>
	Vector2 tentacleGrabBraveBeardWaypoint = new Vector2(1506.02f, -71.89f);

	/// <summary>
	/// Passed as the first argument to Tentacle.Release, with the matching land waypoint as the
	/// second.
	/// </summary>
	Vector2 burlyLeftDropWaypoint = new Vector2(868.06f, 89.108f);
	Vector2 burlyRightDropWaypoint = new Vector2(1331.94f, 89.108f);

	/// <summary>
	/// Points where braveBeard stands to hold the left or right tentacle in
	/// Scene_KrakenTamedNarrativeOne.
	/// </summary>
	Vector2 braveBeardGrabLeftTentacleWaypoint = new Vector2(926.07f, 50.87f);
	Vector2 braveBeardGrabRightTentacleWaypoint = new Vector2(1273.93f, 50.87f);

	/// <summary>
	/// The mask starts here, far above the scene, and moves to the origin during the skyfall.
	/// </summary>
	Vector2 maskHighWaypoint = new Vector2(0f, 1536f);

	[SerializeField] AudioClip[] squishyFootsteps;
	[SerializeField] AudioClip[] sfxSplashes;
	[SerializeField] AudioClip sfxWaterBoiling;
	[SerializeField] AudioClip sfxLargeSplash;
	[SerializeField] AudioClip sfxOpenSeaAmbience;
	[SerializeField] AudioClip sfxUnderwaterAmbience;
	[SerializeField] AudioClip mxSwimming;
	[SerializeField] AudioClip mxKrakenReveal;
	[SerializeField] AudioClip mxKrakenBattle;
	[SerializeField] AudioClip mxKrakenBattleWinning;
	[SerializeField] AudioClip mxKrakenBattleLosing;
	[SerializeField] AudioClip mxKrakenWin;
	[SerializeField] AudioClip mxKrakenLose;

	/// <summary>
	/// A capture is tried only once numSlaps exceeds minSlaps, so at least three counted slaps must
	/// have happened since the last reset. The third release touch on a grabbing tentacle ends the
	/// battle.
	/// </summary>
	const int minSlaps = 2;
	const int numToTriggerGrabNarrative = 3;

	/// <summary>
	/// Filled from burlyMen in Start. SlapTentacle reads brothersBeard by index, and
	/// Scene_EnterBattle reads it through BurlyOrder.
	/// </summary>
	Actor[] brothersBeard;
	Actor capturedActor;
	Actor nonGrabbedMan;

	Actor steadyBeard;
	Actor braveBeard;
	Actor hastyBeard;

	/// <summary>
	/// Snapshots that DetermineZoneOccupants takes at the start of each EvadeTentacle pass. Later
	/// checks compare against them so that an actor moved into a zone during the same pass is not
	/// moved again.
	/// </summary>
	Actor topZoneOccupier;
	Actor farLeftZoneOccupier;
	Actor leftZoneOccupier;
	Actor rightZoneOccupier;
	Actor farRightZoneOccupier;
	Actor swapZoneActor;

	/// <summary>
	/// destZone is a field. If neither branch of the no-empty-zone case in MoveActorToEmptyZone
	/// assigns it, the value left by the previous call is used.
	/// </summary>
	BattleZone destZone;
	BattleZone emptyZone;
	BattleZone swapZone;
	BattleZone targetZone;

	/// <summary>
	/// True when either ending was reached on an earlier cycle. It selects shorter dialogue and
	/// mirrors the battle layout, with the actors on the left zones instead of the right.
	/// </summary>
	bool hasPreviouslyVisitedKraken;
 
	bool hasLookedRight;
	bool hasYelledEagerly;
	/// <summary>
	/// Set between the first taming narrative and ReleaseHeldTentacle. While true, the next long
	/// hold runs narrative two, and SlapTentacle forces a capture once enough slaps have been
	/// counted.
	/// </summary>
	bool holdingFirstTentacle;

	/// <summary>
	/// battleActive keeps CoKrakenBattle looping. releasingMan pauses that loop and keeps input off
	/// during a release. The two capture flags stop MoveActorToEmptyZone from moving an actor who
	/// is walking into a grab.
	/// </summary>
	bool battleActive;
	bool steadyBeardBeingCaptured;
	bool hastyBeardBeingCaptured;
	bool releasingMan;
	bool swapZones;

	/// <summary>
	/// facingLeft pauses the background scroll. SlapTentacle sets the willSlap flags before its
	/// first yield and clears them on exit, so EvadeTentacle and MoveActorToEmptyZone can dodge
	/// before the slap lands.
	/// </summary>
	bool facingLeft;
	bool willSlapLeft;
	bool willSlapRight;

	float krakenCenterX;
	float normalBurlyMoveSpeed;
	/// <summary>
	/// Accumulated over the Moved phases of one touch and restarted on Began.
	/// </summary>
	float tentacleHoldTime;

	/// <summary>
	/// Kept so the coroutines can be stopped, or so they are not created twice.
	/// </summary>
	IEnumerator ieKrakenBattle;
	IEnumerator ieMoveMountains;
	IEnumerator ieTurnLeft;
	IEnumerator ieTurnRight;
	IEnumerator ieWatchBattleIntroMusic;

	/// <summary>
	/// numGrabReleases counts release touches on grabbing tentacles and is reset only when the
	/// first tentacle is held. numSlaps counts slaps since the last capture or taming.
	/// </summary>
	int numGrabReleases;
	int numSlaps;

	/// <summary>
	/// emptyZones holds the candidate destinations for GetEmptyZone. zonesToEvacuate is filled
	/// during EvadeTentacle and emptied in random order.
	/// </summary>
	List<BattleZone> emptyZones;
	List<BattleZone> zonesToEvacuate;

	string capturedActorName;

	Tentacle heldTentacle;
	Tentacle oppositeTentacle;

	/// <summary>
	/// Assigned in Scene_EnterBattle and used as the landing points when a tentacle releases
	/// someone.
	/// </summary>
	Vector2 burlyLeftLandWaypoint;
	Vector2 burlyRightLandWaypoint;
	Vector2 cameraKrakenBottomWaypoint;
	Vector2 cameraKrakenBattleWaypoint;
	Vector2 cameraKrakenTamedTwoWaypoint;

	Vector2 krakenTamedRiseWaypoint;
	Vector2 krakenOffscreenWaypoint;
	Vector2 krakenDiveWaypoint;

	Vector2 seabirdsPassWaypoint;

	Vector3 originalDXEraserPosition;

	protected override void Start() {
		base.Start();

        // Both tentacles route into OnTouch_Tentacle, so slap and grab handling is shared by side.
        kraken.LeftTentacle.GetComponent<TouchListener>().OnTouch = OnTouch_LeftTentacle;
        kraken.RightTentacle.TouchListenerComponent.OnTouch = OnTouch_RightTentacle;

		// Actor speed is a quarter of camera speed. It is saved so that BoardIsland can restore it
		// after Scene_Landfall doubles it.
		burlyMen.MoveSpeed = camera.MoveSpeed * cameraCloseSizePercentage;
		normalBurlyMoveSpeed = burlyMen.MoveSpeed;

		brothersBeard = burlyMen.BrothersBeard;
		steadyBeard = burlyMen.SteadyBeard;
		braveBeard = burlyMen.BraveBeard;
		hastyBeard = burlyMen.HastyBeard;

		// The creature's waypoints are offsets from its scene position. For example, with the
		// creature at y = 0, HighWaypoint.y is 260, the tamed rise is 483 and the camera bottom is
		// 260 − 490 = −230.
		krakenCenterX = kraken.X;
		kraken.HighWaypoint = new Vector2(krakenCenterX, kraken.Y + 260f);
		krakenTamedRiseWaypoint = new Vector2(krakenCenterX, kraken.HighWaypoint.y + 223f);
		krakenOffscreenWaypoint = new Vector2(3500f, kraken.Y);
		krakenDiveWaypoint = new Vector2(krakenCenterX, -2200f);

		// The bottom and tamed camera points copy the battle point's x. Only y is changed:
		// relative to the creature for the bottom point, and +264 for the second tamed shot.
		cameraKrakenBattleWaypoint = burlyMask.CameraWaypoints["The Kraken"];
		cameraKrakenBottomWaypoint = cameraKrakenBattleWaypoint;
		cameraKrakenBottomWaypoint.y = kraken.HighWaypoint.y - 490f;

		cameraKrakenTamedTwoWaypoint = cameraKrakenBattleWaypoint;
		cameraKrakenTamedTwoWaypoint.y += 264f;

		// All five zones start as candidates; Scene_EnterBattle removes the three it fills.
		emptyZones = new List<BattleZone> { topZone, farLeftZone, leftZone, rightZone, farRightZone };
		zonesToEvacuate = new List<BattleZone>();

		seabirdsPassWaypoint = new Vector2(-500f, seabirds.Y);

		kraken.HideFace();
	}

	/// <summary>
	/// Chooses where to resume from persisted room state, then starts the ambience unless the
	/// previous room was "WhaleHatch".
	/// </summary>
	protected override void OnEnter() {
		base.OnEnter();

		// Runs before roomState is read, so the inspector toggles affect which entry path is taken
		// below.
		if(burlyEngine.TestBuild) {
			DebugOptions();
		}

		if((bool)stateMan.VisitedPaths["tamedKraken"] || (bool)stateMan.VisitedPaths["submergedByKraken"]) {
			hasPreviouslyVisitedKraken = true;
		}

		// Checked in this order: a saved battle wins, then an unfinished skyfall, then the landed
		// stage.
		if((bool)roomState["inBattle"]) {
			StartAtBattle();
		} else {
			burlyMen.SetFootsteps(footsteps);

			if(!(bool)roomState["hasLanded"]) {
				StartCoroutine(Scene_Skyfall());
			} else {
				StartAtLanded();
			}
		}

		if(stateMan.PreviousRoom != "WhaleHatch") {
			StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.4f, defaultFadeTime, true));
		}
	}

	protected override void OnExit() {
		base.OnExit();
	}

	/// <summary>
	/// Shared tentacle touch logic. A tentacle that is slapping and has not grabbed counts as held
	/// once its Moved phases add up to more than 0.75 s; at 60 fps that is about 45 Moved events
	/// after Began. A tentacle that has grabbed counts any touch as a release.
	/// </summary>
	void OnTouch_Tentacle(Tentacle tentacle, TouchInfo touch) {
		if(tentacle.IsSlapping && !tentacle.HasGrabbed) {
			if(touch.Phase == TouchPhase.Began) {
				tentacleHoldTime = DeltaTime;

				// Keeps the tentacle down while the finger stays on it; this is cleared on Ended.
				tentacle.WaitToWithdraw = true;
			} else if(touch.Phase == TouchPhase.Moved) {
				tentacleHoldTime += DeltaTime;

				if(tentacleHoldTime > 0.75f) {
					// The first long hold starts narrative one; a hold while the first tentacle is
					// still held starts narrative two.
					heldTentacle = tentacle;

					if(!holdingFirstTentacle) {
						StartCoroutine(Scene_KrakenTamedNarrativeOne());
					} else {
						StartCoroutine(Scene_KrakenTamedNarrativeTwo());
					}
				}
			} else if(touch.Phase == TouchPhase.Ended) {
				tentacle.WaitToWithdraw = false;
			}
		} else if(tentacle.HasGrabbed) {
			// The third release reaching here starts the lost ending. Earlier ones fade the losing
			// music layer out and free the grabbed man.
			numGrabReleases++;

			if(numGrabReleases == numToTriggerGrabNarrative) {
				StartCoroutine(Scene_KrakenGrabNarrative());
			} else {
				StartCoroutine(mxMan.FadeOut(mxKrakenBattleLosing, 2f, false, false));
				StartCoroutine(ReleaseGrabbedMan(tentacle));
			}
		}
	}

	void OnTouch_LeftTentacle(TouchInfo touch) {
		OnTouch_Tentacle(kraken.LeftTentacle, touch);
	}

	void OnTouch_RightTentacle(TouchInfo touch) {
		OnTouch_Tentacle(kraken.RightTentacle, touch);
	}

	/// <summary>
	/// Only sets flags to true, so a toggle left off never clears saved progress.
	/// </summary>
	void DebugOptions() {
		if(hasLanded) {
			roomState["hasLanded"] = true;
		}
		if(hasDiscoveredIsland) {
			roomState["hasDiscoveredIsland"] = true;
		}
		if(inBattle) {
			roomState["inBattle"] = true;
		}
	}

	/// <summary>
	/// The win flag is the negation of the lost flag. Both endings call this before marking their
	/// path visited, so the "previously" values describe earlier cycles only.
	/// </summary>
	void SendAnalyticsEvent(bool lostBattle = false) {
		analyticsEventData = new Dictionary<string, object> {
			{"lostBattleThisCycle", lostBattle},
			{"wonBattleThisCycle", !lostBattle},
			{"previouslyLostBattle", stateMan.GetValue("VisitedPaths", "submergedByKraken")},
			{"previouslyWonBattle", stateMan.GetValue("VisitedPaths", "tamedKraken")},
		};

		stateMan.AnalyticsEvent("finishedKrakenBattle", analyticsEventData);
	}

	void StartMusic() {
		mxMan.Play(mxSwimming);
	}
 
    protected override IEnumerator EnterNarrative() {
        // The water transition is started without waiting, so it runs alongside the base narrative
        // transition.
        StartCoroutine(seaWater.TransitionToDXState(defaultFadeTime));
        yield return StartCoroutine(base.EnterNarrative());
    }

    protected override IEnumerator ExitNarrative() {
        StartCoroutine(seaWater.TransitionToNormalState(defaultFadeTime));
        yield return StartCoroutine(base.ExitNarrative());
    }

	/*
	ROOM-SPECIFIC COROUTINE, SCENE COROUTINES AND HELPER COROUTINES
	*/

	IEnumerator WatchBattleIntroMusic() {
		// Polls each frame until the reveal track has less than four frames left, then schedules
		// all three battle layers on the DSP clock for the moment the reveal ends. For example,
		// with a 30 s clip at time 29.94 and DeltaTime 1/60, 0.06 < 0.067, so the layers start
		// 0.06 s later.
		AudioSource battleIntroMusicChannel = mxMan.GetChannel(mxKrakenReveal);

		// A null channel means the reveal is not playing; the battle layers then start at once.
		if(battleIntroMusicChannel != null) {
			float timeRemaining;
			do {
				yield return null;

				timeRemaining = mxKrakenReveal.length - battleIntroMusicChannel.time;
			} while(timeRemaining > 4f * DeltaTime);

			mxMan.PlayScheduled(mxKrakenBattle, (float)AudioSettings.dspTime + timeRemaining);
			mxMan.PlayScheduled(mxKrakenBattleWinning, 0f, (float)AudioSettings.dspTime + timeRemaining);
			mxMan.PlayScheduled(mxKrakenBattleLosing, 0f, (float)AudioSettings.dspTime + timeRemaining);

			yield return new WaitForSeconds(timeRemaining);
		} else {
			PlayBattleMusic();
		}
		yield return null;
	}

	/// <summary>
	/// The winning and losing layers start together with the main battle track, so later CrossFade
	/// and FadeIn calls on them stay in step with it.
	/// </summary>
	void PlayBattleMusic() {
		mxMan.Play(mxKrakenBattle);
		mxMan.Play(mxKrakenBattleWinning, 0f, true, true);
		mxMan.Play(mxKrakenBattleLosing, 0f, true, true);
	}

	/// <summary>
	/// Resumes after landing but before the battle, matching the state that the non-revisit skyfall
	/// path leaves. The creature stays hidden until the island has been discovered.
	/// </summary>
	void StartAtLanded() {
		if(!(bool)roomState["hasDiscoveredIsland"]) {
			kraken.Hide();
		}

		camera.Position2D = Vector2.zero;

		burlyMask.controllingBurlyMen = false;
		burlyMask.returnToCurrentWaypoint = true;

		burlyMen.SetPositions(burlySwimmingWaypoints);
		burlyMen.SetAnimatorBool("InWater", true);

		StartCoroutine(burlyMen.SetAnimatorBoolStaggered("Walk", true));

		StartMusic();
		 
		ieMoveMountains = MoveMountains();
		StartCoroutine(ieMoveMountains);
 
        StartCoroutine(PlayerLook());
	}

	/// <summary>
	/// Resuming a saved battle applies the same 2.5x move speed, 1.5x animation speed and parenting
	/// to the creature that Scene_Landfall applies before its dodge walk.
	/// </summary>
	void StartAtBattle() {
		camera.Position2D = cameraKrakenBattleWaypoint;

		burlyMen.MoveSpeed *= 2.5f;
		burlyMen.SetAnimatorSpeedMultiplier(1.5f);

		burlyMen.SetParent(kraken);
		burlyMen.Z = kraken.Z + 100f;

		kraken.SetToRisen();
		kraken.SetEyesOpen();

		burlyMen.SetPositions(burlyDodgeLeftWaypoints);
		burlyMen.SetFootsteps(squishyFootsteps);

		depthGradient.Disable();

		PlayBattleMusic();

		StartCoroutine(Scene_EnterBattle());
	}

	/// <summary>
	/// While the actors face right, the background moves left at 100 units/s. An unmirrored copy
	/// past −5600 flips and jumps to 5600, and a mirrored copy past −3275 flips back and jumps to
	/// 3300; for example, 5600 to −3275 takes 88.75 s.
	/// </summary>
	IEnumerator MoveMountains() {
		while(true) {
			if(!facingLeft) {
				if(background.LocalXScale > 0f && background.X < -5600f) {
					background.LocalXScale *= -1f;
					background.X = 5600f;
				} else if(background.LocalXScale < 0f && background.X < -3275f) {
					background.LocalXScale *= -1f;
					background.X = 3300f;
				}

				background.X -= 100f * Time.deltaTime;

                // While the player holds the right mask near its max and the camera is still, the
                // cursor rotates at camera speed.
                if(inputMan.InputActive && inputMan.IsBeingTouched && !camera.IsMoving && burlyMask.MaskRight.NearMax && burlyMask.TouchedMask == burlyMask.MaskRight) {
                    BurlyCursor.Rotate(camera.MoveSpeed * Time.deltaTime);
                }
			}

			yield return null;
		}
	}

	/// <summary>
	/// Follows the player's camera drags. It turns the actors with the camera direction and shows
	/// the creature only after the player has looked right and then back left with the head edge
	/// outside the mask. It starts Scene_Landfall once the creature is visible and the player looks
	/// right, or the head edge enters the mask.
	/// </summary>
	IEnumerator PlayerLook() {
		inputMan.EnableInput();

		// The test point lies 59 units inside the left edge of the head bounds.
		Vector3 krakenHeadLeftBound = krakenHead.Bounds.min;
		krakenHeadLeftBound.x += 59f;

		// Scene_Landfall disables input at once, which ends this loop at the next check unless the
		// pause menu is open.
		while(inputMan.InputActive || PauseMenu.Active) {
			if(camera.IsMoving) {
				if(!facingLeft && camera.MoveDirection == Vector2.left) {
					if(camera.X < 0f || burlyMask.DragDirection == BurlyMask.Direction.Left) {
						if(ieTurnLeft == null) {
							ieTurnLeft = TurnLeft();
						}

						StartCoroutine(ieTurnLeft);
					}
				}

				if(camera.MoveDirection == Vector2.right) {
					if(facingLeft) {
						if(ieTurnRight == null) {
							ieTurnRight = TurnRight();
						}

						StartCoroutine(ieTurnRight);
					}

					// Moving right past x = 0 either starts landfall, if the creature is already
					// visible, or records the first look right that the reveal needs.
					if(camera.X > 0f) {
						if(kraken.IsVisible) {
							StartCoroutine(Scene_Landfall());
						} else if(!hasLookedRight) {
							hasLookedRight = true;
						}
					}
				}
			}

			if(camera.X < 0f && !kraken.IsVisible && hasLookedRight && !burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(krakenHeadLeftBound))) {
				kraken.Show();
			} else if(kraken.IsVisible && burlyMask.ContainsPoint(camera.MainCamera.WorldToScreenPoint(krakenHeadLeftBound))) {
				StartCoroutine(Scene_Landfall());
			}

			yield return null;
		}
	}

	/// <summary>
	/// Stops any right turn first so the two never race. Actors stop in the order brave, steady,
	/// hasty; TurnRight restarts them in the reverse order.
	/// </summary>
	IEnumerator TurnLeft() {
		if(ieTurnRight != null) {
			StopCoroutine(ieTurnRight);
			ieTurnRight = null;
		}

		// Set before the staggered turn, so MoveMountains stops scrolling at once.
		facingLeft = true;

		braveBeard.FaceDirection(Actor.Facing.Left);
		braveBeard.SetAnimatorBool("Walk", false);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		steadyBeard.FaceDirection(Actor.Facing.Left);
		steadyBeard.SetAnimatorBool("Walk", false);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		hastyBeard.FaceDirection(Actor.Facing.Left);
		hastyBeard.SetAnimatorBool("Walk", false);
	}

	IEnumerator TurnRight() {
		if(ieTurnLeft != null) {
			StopCoroutine(ieTurnLeft);
			ieTurnLeft = null;
		}

		facingLeft = false;

		hastyBeard.FaceDirection(Actor.Facing.Right);
		hastyBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		steadyBeard.FaceDirection(Actor.Facing.Right);
		steadyBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		braveBeard.FaceDirection(Actor.Facing.Right);
		braveBeard.SetAnimatorBool("Walk", true);
	}

	/// <summary>
	/// Walks an actor through the shore point, switches it from swimming to land animation and
	/// footsteps, and restores the speed that Scene_Landfall doubled before the final walk.
	/// </summary>
	IEnumerator BoardIsland(Actor actor, int index) {
		yield return StartCoroutine(actor.WalkTo(burlyLandfallWaypoint));

		actor.SetAnimatorBool("InWater", false, false, 0f);
		actor.MoveSpeed = normalBurlyMoveSpeed;
		actor.SetFootsteps(squishyFootsteps);

		yield return StartCoroutine(actor.WalkTo(burlyIslandWaypoints[index]));
	}

	/// <summary>
	/// Clears occupancy for the scripted layout in narrative one. The candidate list stays empty
	/// until RefreshEmptyZones rebuilds it.
	/// </summary>
	void ResetZones() {
		emptyZones.Clear();

		topZone.SetEmpty();
		farLeftZone.SetEmpty();
		leftZone.SetEmpty();
		rightZone.SetEmpty();
		farRightZone.SetEmpty();
	}

	/// <summary>
	/// Frees the man held by a grabbing tentacle. releasingMan pauses the battle loop for the whole
	/// sequence. The drop side is chosen from kraken.HasGrabbedLeft, and input comes back only if
	/// the battle is still active.
	/// </summary>
	IEnumerator ReleaseGrabbedMan(Tentacle tentacle) {
		inputMan.DisableInput();

		releasingMan = true;
		steadyBeardBeingCaptured = false;
		hastyBeardBeingCaptured = false;

		yield return StartCoroutine(kraken.AngryEyes());

		if(kraken.HasGrabbedLeft) {
			StartCoroutine(tentacle.Release(burlyLeftDropWaypoint, burlyLeftLandWaypoint));
		} else {
			StartCoroutine(tentacle.Release(burlyRightDropWaypoint, burlyRightLandWaypoint));
		}

		StartCoroutine(camera.Shake(5f, 2f * camera.MoveSpeed));
		yield return new WaitForSeconds(0.75f);
		camera.StopShaking();

		yield return StartCoroutine(kraken.CenterEyes());

		releasingMan = false;

		if(battleActive) {
			inputMan.EnableInput();
		}
	}

	/// <summary>
	/// Any SlapTentacle coroutine already running continues, but it checks battleActive before
	/// slapping.
	/// </summary>
	void StopBattle() {
		if(ieKrakenBattle != null) {
			StopCoroutine(ieKrakenBattle);
			ieKrakenBattle = null;
		}

		battleActive = false;
	}

	/*
	SCENE COROUTINES
	*/

	IEnumerator Scene_Skyfall() {
		// First-visit fall into the sea. The actors fall with animation frozen and get staggered
		// splashes, then sink and float up. The camera zooms from a quarter size back to full,
		// e.g. 540 → 135 → 540. On a revisit the creature is shown and landfall follows; otherwise
		// the actors swim to their start points and free look begins.
		Vector2 cameraSkyfallWaypoint = new Vector2(-294f, -192f);

		camera.Position2D = cameraSkyfallWaypoint;
		camera.OrthographicSize *= cameraCloseSizePercentage;

		burlyMask.controllingBurlyMen = false;
		burlyMask.returnToCurrentWaypoint = true;

		burlyMask.Position2D = maskHighWaypoint;
		burlyMask.Rotation = new Vector3(0f, 0f, -90f);
		burlyMask.MaskLeft.SetToMax();

		burlyMen.SetPositions(burlyMenHighWaypoints);

		hastyBeard.Rotation = new Vector3(0f, 0f, 45f);
		braveBeard.Rotation = new Vector3(0f, 0f, 180f);
		braveBeard.FaceDirection(Actor.Facing.Left);
		steadyBeard.Rotation = new Vector3(0f, 0f, -30f);

		kraken.Hide();
		steadyBeard.SetAnimatorBool("InWater", true, true, 0.125f);
		braveBeard.SetAnimatorBool("InWater", true, true);
		hastyBeard.SetAnimatorBool("InWater", true, true, 0.375f);

		// temporarily pause their sploosh animation
		steadyBeard.SetAnimatorSpeedMultiplier(0f);
		braveBeard.SetAnimatorSpeedMultiplier(0f);
		hastyBeard.SetAnimatorSpeedMultiplier(0f);

		StartCoroutine(burlyMask.MoveTo(Vector2.zero, 1.125f, false));
		StartCoroutine(burlyMask.MaskLeft.ShrinkTo(Vector2.zero, 1.125f));

		yield return new WaitForSeconds(0.5f);

		StartCoroutine(hastyBeard.RotateTo(90f, 0.75f));
		StartCoroutine(hastyBeard.MoveTo(burlySplashWaypoints[2], 0.75f, burlyCurves.EaseIn, false));
		StartCoroutine(steadyBeard.RotateTo(0f, 0.875f));
		StartCoroutine(steadyBeard.MoveTo(burlySplashWaypoints[0], 0.875f, burlyCurves.EaseIn, false));
		// braveBeard lands after 0.625 s, and the 0.125 s gaps below put hasty's splash at 0.75 s
		// and steady's at 0.875 s, matching their fall times.
		yield return StartCoroutine(braveBeard.MoveTo(burlySplashWaypoints[1], 0.625f, burlyCurves.EaseIn, false));

		braveBeard.PlayAudioClip(sfxSplashes[0], false);
		StartCoroutine(braveBeard.RotateTo(0f, 3f));
		StartCoroutine(braveBeard.MoveTo(burlyUnderwaterWaypoints[1], 2f, false));

		yield return new WaitForSeconds(0.125f);

		hastyBeard.PlayAudioClip(sfxSplashes[1], false);
		hastyBeard.SetAnimatorSpeedMultiplier(1f);
		StartCoroutine(hastyBeard.RotateTo(0f, 3f));
		StartCoroutine(hastyBeard.MoveTo(burlyUnderwaterWaypoints[2], 2f, false));

		yield return new WaitForSeconds(0.125f);

		steadyBeard.PlayAudioClip(sfxSplashes[2], false);
		steadyBeard.SetAnimatorSpeedMultiplier(1f);
		StartCoroutine(steadyBeard.MoveTo(burlyUnderwaterWaypoints[0], 2f, false));

		yield return new WaitForSeconds(1f);
		braveBeard.SetAnimatorSpeedMultiplier(1f);
		yield return StartCoroutine(braveBeard.WaitForMoveToFinish());

		StartCoroutine(braveBeard.MoveTo(burlyFloatingWaypoints[1], 1f, false));
		yield return new WaitForSeconds(0.25f);
		StartCoroutine(hastyBeard.MoveTo(burlyFloatingWaypoints[2], 1f, false));
		yield return new WaitForSeconds(0.25f);
		yield return StartCoroutine(steadyBeard.MoveTo(burlyFloatingWaypoints[0], 1f, false));

		yield return new WaitForSeconds(0.5f);

		// The size is multiplied by 1/0.25, which undoes the zoom-in from the start of the scene.
		yield return StartCoroutine(camera.PanAndZoomTo(new Vector2(cameraSkyfallWaypoint.x, 0f), (1f / cameraCloseSizePercentage) * camera.OrthographicSize, 3.25f));

        yield return StartCoroutine(EnterNarrative());

		burlyMask.Rotation = Vector3.zero;

		if(hasPreviouslyVisitedKraken) {
			kraken.Show();
			background.Disable();

			StartCoroutine(dxMan.Say("KRRP_0001"));

			steadyBeard.FaceDirection(Actor.Facing.Left);
			yield return new WaitForSeconds(2f * burlyMen.PauseBetweenBurlyMen());
			braveBeard.FaceDirection(Actor.Facing.Right);
			yield return StartCoroutine(dxMan.WaitForLineToFinish());

			StartCoroutine(dxMan.Say("KRRP_0002"));
			yield return StartCoroutine(dxMan.WaitForPause());

			StartCoroutine(Scene_Landfall());
		} else {
			yield return StartCoroutine(dxMan.Say("KRAK_0001"));
			yield return StartCoroutine(dxMan.Say("KRAK_0002", true));

			StartCoroutine(ExitNarrative());
			StartMusic();

			steadyBeard.SetAnimatorBool("Walk", true, false, 0f);
			// Durations are distance over 1.5x speed. For example, steadyBeard goes from x −225 to
			// 144, which is 369 units; at MoveSpeed 100 that takes 369 / 150 ≈ 2.46 s.
			StartCoroutine(steadyBeard.MoveTo(burlySwimmingWaypoints[0], (burlySwimmingWaypoints[0].x - steadyBeard.X) / (1.5f * steadyBeard.MoveSpeed)));
			yield return new WaitForSeconds(0.5f);
			hastyBeard.SetAnimatorBool("Walk", true, false, 0f);
			StartCoroutine(hastyBeard.MoveTo(burlySwimmingWaypoints[2], (burlySwimmingWaypoints[2].x - hastyBeard.X) / (1.5f * hastyBeard.MoveSpeed)));
			yield return new WaitForSeconds(0.75f);
			braveBeard.FaceDirection(Actor.Facing.Right);
			braveBeard.SetAnimatorBool("Walk", true, false, 0f);
			StartCoroutine(braveBeard.MoveTo(burlySwimmingWaypoints[1], (burlySwimmingWaypoints[1].x - braveBeard.X) / (1.5f * braveBeard.MoveSpeed)));
			yield return new WaitForSeconds(0.25f);

			yield return StartCoroutine(camera.PanTo(Vector2.zero));

			ieMoveMountains = MoveMountains();
			StartCoroutine(ieMoveMountains);

			// Free look starts only after all three have stopped.
			while(burlyMen.IsMoving) {
				yield return null;
			}

			StartCoroutine(PlayerLook());
		}

		// Saved only at the end, so leaving mid-scene replays the skyfall.
		roomState["hasLanded"] = true;
	}

	/// <summary>
	/// Boards the island and reveals the creature. Both turn coroutines are stopped first so they
	/// cannot change facing mid-scene. A revisit has the creature rise under the actors at once; a
	/// first visit hides the rise behind a full-screen color and dialogue, then teleports the
	/// actors. Both paths end with a dodge walk and Scene_EnterBattle.
	/// </summary>
	IEnumerator Scene_Landfall() {
		inputMan.DisableInput();

		if(ieTurnLeft != null) {
			StopCoroutine(ieTurnLeft);
			ieTurnLeft = null;
		}
		if(ieTurnRight != null) {
			StopCoroutine(ieTurnRight);
			ieTurnRight = null;
		}

		if(hasPreviouslyVisitedKraken) {
			burlyMask.ExpandToMax();

			StartCoroutine(camera.PanTo(burlyMask.CameraWaypoints["The Kraken"]));

			yield return new WaitForSeconds(2f * burlyMen.PauseBetweenBurlyMen());
			steadyBeard.FaceDirection(Actor.Facing.Right);

			yield return StartCoroutine(dxMan.WaitForLineToFinish());
		} else {
			if(ieMoveMountains != null) {
				StopCoroutine(ieMoveMountains);
				ieMoveMountains = null;
			}

			burlyMask.ExpandToMax();

			steadyBeard.Rest();
			steadyBeard.FaceDirection(Actor.Facing.Right);
			StartCoroutine(braveBeard.WalkTo(burlyIslandViewWaypoints[1]));
			StartCoroutine(hastyBeard.WalkTo(burlyIslandViewWaypoints[2]));

			yield return StartCoroutine(camera.PanTo(burlyMask.CameraWaypoints["The Kraken"]));

            yield return StartCoroutine(EnterNarrative());

			background.Disable();

			yield return StartCoroutine(dxMan.Say("LNHO_0001"));
			StartCoroutine(dxMan.Say("LNHO_0002"));
		}

		StartCoroutine(mxMan.FadeOut(mxSwimming, 3f, true, true));

		// Doubled here; BoardIsland restores the normal speed for each actor once it reaches the
		// shore.
		burlyMen.MoveSpeed *= 2f;
		StartCoroutine(BoardIsland(steadyBeard, 0));

		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		if(hasPreviouslyVisitedKraken) {
			StartCoroutine(BoardIsland(braveBeard, 2));
		} else {
			StartCoroutine(BoardIsland(hastyBeard, 2));
		}

		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());

		// The camera may leave its bounds and the mask is hidden before the pan to the creature.
		camera.ignoreBounds = true;
		burlyMask.Hide();

		StartCoroutine(camera.PanTo(burlyMask.CameraWaypoints["The Kraken"]));

		if(hasPreviouslyVisitedKraken) {
			yield return StartCoroutine(BoardIsland(hastyBeard, 1));
		} else {
			yield return StartCoroutine(BoardIsland(braveBeard, 1));
		}

		// Waits for a line still on screen, or else a fixed 0.667 s.
		if(dxMan.DisplayingLine) {
			yield return StartCoroutine(dxMan.WaitForLineToFinish());
		} else {
			yield return new WaitForSeconds(0.667f);
		}

		StartCoroutine(hastyBeard.WalkTo(burlyIslandTopWaypoints[2]));

		if(hasPreviouslyVisitedKraken) {
			while(hastyBeard.IsMoving) {
				yield return null;
			}

			yield return StartCoroutine(dxMan.Say("KRRP_0003", true));

			// Parenting to the creature lets the actors ride it as it rises; Z is kept a fixed 100
			// above the creature's.
			burlyMen.SetParent(kraken);
			burlyMen.Z = kraken.Z + 100f;

			StartCoroutine(mxMan.FadeIn(sfxWaterBoiling, 0.5f, 2f, true));	

			StartCoroutine(camera.Shake(5f, camera.MoveSpeed));

			yield return new WaitForSeconds(2f);
			mxMan.Play(mxKrakenReveal, false);

			// Started right after the reveal track, so the battle layers are scheduled for its
			// end.
			ieWatchBattleIntroMusic = WatchBattleIntroMusic();
			StartCoroutine(ieWatchBattleIntroMusic);

			yield return StartCoroutine(kraken.Rise(3f));

			burlyMask.SetToMax();
			burlyMask.Show();

			camera.StopShaking();
			StartCoroutine(kraken.OpenEyes());

			StartCoroutine(mxMan.FadeOut(sfxWaterBoiling, defaultFadeTime, true, true));
			StartCoroutine(depthGradient.FadeOut(defaultFadeTime));

			yield return StartCoroutine(ExitNarrative());

			// The 0.5333 s wait lets the tentacle raise start before the actors speed up 2.5x and
			// dodge.
			StartCoroutine(kraken.RaiseTentacle(false));
			yield return new WaitForSeconds(0.5333f);

			burlyMen.MoveSpeed *= 2.5f;
			burlyMen.SetAnimatorSpeedMultiplier(1.5f);
			yield return StartCoroutine(burlyMen.WalkTo(burlyDodgeRightWaypoints, true, false, false));
		} else {
			yield return StartCoroutine(dxMan.Say("LNHO_0003"));

			steadyBeard.CancelIdle();
			steadyBeard.SetAnimatorTrigger("Reach");
			yield return new WaitForSeconds(0.2667f);

			steadyBeard.PlayFootstepSound();
			StartCoroutine(dxMan.Say("LNHO_0004"));

			yield return StartCoroutine(dxMan.WaitForCompleteLine());
			yield return StartCoroutine(steadyBeard.WaitForAnimatorState("Rest"));

			steadyBeard.SetAnimatorTrigger("Reach");
			yield return new WaitForSeconds(0.2667f);

			steadyBeard.PlayFootstepSound();
			yield return StartCoroutine(dxMan.WaitForLineToFinish());

			yield return StartCoroutine(burlyMask.FadeInFullScreenColor());

			// An actor still walking toward the island top is stopped before the teleport.
			if(hastyBeard.IsMoving) {
				hastyBeard.Rest();
			}
			burlyMask.Hide();

			StartCoroutine(dxMan.Say("LNHO_0005"));

			StartCoroutine(dxMan.Shake(5f, camera.MoveSpeed));
			StartCoroutine(mxMan.FadeIn(sfxWaterBoiling, 0.5f, 2f, true));

			yield return StartCoroutine(dxMan.WaitForLineToFinish());
			dxMan.StopShaking();

			yield return null;

			// Only steady and brave are teleported; hastyBeard was already sent to index 2.
			steadyBeard.Position2D = burlyIslandTopWaypoints[0];
			braveBeard.Position2D = burlyIslandTopWaypoints[1];

			StartCoroutine(dxMan.Say("LNHO_0006", true));
			StartCoroutine(dxMan.Shake(5f, camera.MoveSpeed));

			burlyMen.SetParent(kraken);
			burlyMen.Z = kraken.Z + 100f;

			yield return StartCoroutine(dxMan.WaitForLineToFinish());

			// Everything snaps to the risen battle state while the screen is covered.
			dxMan.StopShaking();
			seaWater.Hide();
			seaWater.SetToNormalState();
			depthGradient.Disable();
			burlyMask.SetToMin();
			kraken.SetToRisen();
			mxMan.Play(mxKrakenReveal, false);

			ieWatchBattleIntroMusic = WatchBattleIntroMusic();
			StartCoroutine(ieWatchBattleIntroMusic);

			// The reveal starts from the low camera point and pans up to the battle view over 0.7
			// s after the tentacle rises.
			camera.Position2D = cameraKrakenBottomWaypoint;
			yield return StartCoroutine(burlyMask.FadeOutFullScreenColor());

            StartCoroutine(kraken.RaiseTentacle(true));
            yield return new WaitForSeconds(0.7f);

			StartCoroutine(camera.PanTo(cameraKrakenBattleWaypoint, 0.7f));

			// Mask and water are set to alpha 0 before Show so that they fade in.
			burlyMask.Alpha = 0f;
			burlyMask.SetToMax();
			burlyMask.Show();
			StartCoroutine(burlyMask.FadeIn());

			seaWater.Alpha = 0f;
			seaWater.Show();
			StartCoroutine(seaWater.FadeIn());

			StartCoroutine(dxOverlay.FadeOut());
			StartCoroutine(mxMan.FadeOut(sfxWaterBoiling, defaultFadeTime, true, true));

			yield return new WaitForSeconds(0.2f);

			StartCoroutine(kraken.OpenEyes());

			yield return new WaitForSeconds(0.5f);

			burlyMen.MoveSpeed *= 2.5f;
			burlyMen.SetAnimatorSpeedMultiplier(1.5f);
			yield return StartCoroutine(burlyMen.WalkTo(burlyDodgeLeftWaypoints, true, false, false));
		}

		// Both paths join here before the battle.
		yield return new WaitForSeconds(0.3f);
		StartCoroutine(Scene_EnterBattle());
	}

	/// <summary>
	/// Locks the mask, sets the landing points and places the actors in BurlyOrder: on a revisit in
	/// top, left and farLeft, otherwise in top, right and farRight. The tentacle on the empty side
	/// slaps 0.7 s in. Zones are marked occupied only after all moves finish, leaving emptyZones
	/// with the two remaining zones.
	/// </summary>
	IEnumerator Scene_EnterBattle() {
		burlyMask.controllingBurlyMen = false;
		burlyMask.controllingCamera = false;
		burlyMask.SetToMax();
		burlyMask.canDrag = false;

		camera.ignoreBounds = true;

		burlyLeftLandWaypoint = burlyLeftGrabWaypoint;
		burlyRightLandWaypoint = burlyRightGrabWaypoint;

		if(hasPreviouslyVisitedKraken) {
			StartCoroutine(brothersBeard[burlyMen.BurlyOrder[0]].WalkTo(topZone.RandomPoint, brothersBeard[burlyMen.BurlyOrder[0]].FaceLeft(false)));
			StartCoroutine(brothersBeard[burlyMen.BurlyOrder[1]].WalkTo(leftZone.RandomPoint, brothersBeard[burlyMen.BurlyOrder[1]].FaceLeft(false)));
			StartCoroutine(brothersBeard[burlyMen.BurlyOrder[2]].WalkTo(farLeftZone.RandomPoint, brothersBeard[burlyMen.BurlyOrder[2]].FaceLeft(false)));

			yield return new WaitForSeconds(0.7f);

			StartCoroutine(kraken.SlapRightTentacle());

			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

			topZone.SetOccupied(brothersBeard[burlyMen.BurlyOrder[0]]);
			leftZone.SetOccupied(brothersBeard[burlyMen.BurlyOrder[1]]);
			farLeftZone.SetOccupied(brothersBeard[burlyMen.BurlyOrder[2]]);

			emptyZones.Remove(topZone);
			emptyZones.Remove(leftZone);
			emptyZones.Remove(farLeftZone);
		} else {
			StartCoroutine(brothersBeard[burlyMen.BurlyOrder[0]].WalkTo(topZone.RandomPoint, brothersBeard[burlyMen.BurlyOrder[0]].FaceLeft(false)));
			StartCoroutine(brothersBeard[burlyMen.BurlyOrder[1]].WalkTo(rightZone.RandomPoint, brothersBeard[burlyMen.BurlyOrder[1]].FaceLeft(false)));
			StartCoroutine(brothersBeard[burlyMen.BurlyOrder[2]].WalkTo(farRightZone.RandomPoint, brothersBeard[burlyMen.BurlyOrder[2]].FaceLeft(false)));

			yield return new WaitForSeconds(0.7f);

			StartCoroutine(kraken.SlapLeftTentacle());

			yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

			topZone.SetOccupied(brothersBeard[burlyMen.BurlyOrder[0]]);
			rightZone.SetOccupied(brothersBeard[burlyMen.BurlyOrder[1]]);
			farRightZone.SetOccupied(brothersBeard[burlyMen.BurlyOrder[2]]);

			emptyZones.Remove(topZone);
			emptyZones.Remove(rightZone);
			emptyZones.Remove(farRightZone);
		}

		StartCoroutine(Scene_KrakenBattle());
	}

	IEnumerator Scene_KrakenBattle() {
		// The handle is stored so StopBattle can end the loop.
		ieKrakenBattle = CoKrakenBattle();
		yield return StartCoroutine(ieKrakenBattle);
	}

	/// <summary>
	/// Each round starts SlapTentacle without waiting. It sets the willSlap flags before its first
	/// yield, so the check below already sees the coming slap, and EvadeTentacle moves actors while
	/// the slap is delayed. Rounds are 1–3 s apart, and the loop idles frame by frame while a man
	/// is being released.
	/// </summary>
	IEnumerator CoKrakenBattle() {
		battleActive = true;
		inputMan.EnableInput();

		while(battleActive) {
			if(!releasingMan) {
				StartCoroutine(SlapTentacle());

				if(willSlapLeft || willSlapRight || kraken.IsSlapping || kraken.HasGrabbed) {
					yield return StartCoroutine(EvadeTentacle());
				}

				yield return new WaitForSeconds(Random.Range(1f, 3f));
			} else {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Waits for the tentacle to finish holding, then hides braveBeard.
	/// </summary>
	IEnumerator HoldTentacle(Tentacle tentacle) {
		yield return StartCoroutine(tentacle.Hold(true));

		braveBeard.Hide();
	}

	/// <summary>
	/// Started from CaptureActor while the first tentacle is held. Once the grab finishes, the held
	/// tentacle lets go and whoever occupies that side's far zone is moved away. Clearing
	/// holdingFirstTentacle makes the next long hold start narrative one again.
	/// </summary>
	IEnumerator ReleaseHeldTentacle() {
		yield return StartCoroutine(kraken.WaitForGrabToFinish());

		StartCoroutine(heldTentacle.ReleaseHold());

		if(heldTentacle == kraken.LeftTentacle) {
			MoveActorToEmptyZone(farLeftZone);
		} else {
			MoveActorToEmptyZone(farRightZone);
		}

		holdingFirstTentacle = false;
		yield return null;
	}

	/// <summary>
	/// First taming step. It stops the battle, resets counters and zones, and sends braveBeard to
	/// hold the tentacle, taking that side's far zone. If the other tentacle holds someone, the
	/// free actor takes topZone and the held one is released into the opposite far zone; otherwise
	/// steady and hasty split top and far at random. It then moves the far-zone actor inward, lets
	/// the free tentacle slap the empty far zone and restarts the battle.
	/// </summary>
	IEnumerator Scene_KrakenTamedNarrativeOne() {
		inputMan.DisableInput();
		StopBattle();

		numGrabReleases = 0;
		numSlaps = 0;

		// Occupancy is rebuilt below by explicit SetOccupied calls.
		ResetZones();

		holdingFirstTentacle = true;

		if(heldTentacle == kraken.LeftTentacle) {
			oppositeTentacle = kraken.RightTentacle;
		} else {
			oppositeTentacle = kraken.LeftTentacle;
		}

		StartCoroutine(burlyMask.FadeOut(defaultFadeTime));
        yield return StartCoroutine(EnterNarrative());

		StartCoroutine(mxMan.CrossFade(mxKrakenBattleLosing, mxKrakenBattleWinning));

		// The eager line plays at most once per room visit and only if the creature was never
		// tamed.
		if(!hasYelledEagerly && !(bool)stateMan.VisitedPaths["tamedKraken"]) {
			hasYelledEagerly = true;
			StartCoroutine(dxMan.Say("KRT1_0001"));
		}

		if(heldTentacle == kraken.LeftTentacle) {
			StartCoroutine(braveBeard.WalkTo(braveBeardGrabLeftTentacleWaypoint, heldTentacle.Hold(true)));
			farLeftZone.SetOccupied(braveBeard);

			if(oppositeTentacle.HasGrabbed) {
				if(oppositeTentacle.GrabbedMan == steadyBeard) {
					steadyBeardBeingCaptured = false;
					nonGrabbedMan = hastyBeard;
				} else {
					hastyBeardBeingCaptured = false;
					nonGrabbedMan = steadyBeard;
				}

				StartCoroutine(nonGrabbedMan.WalkTo(topZone.RandomPoint, nonGrabbedMan.FaceLeft(false)));
				topZone.SetOccupied(nonGrabbedMan);

				oppositeTentacle.GrabbedMan.FaceDirection(Actor.Facing.Left, false);
				farRightZone.SetOccupied(oppositeTentacle.GrabbedMan);

				StartCoroutine(oppositeTentacle.Release(burlyRightDropWaypoint, burlyRightLandWaypoint));
			} else {
				if(Random.Range(0, 2) == 0) {
					StartCoroutine(steadyBeard.WalkTo(topZone.RandomPoint, steadyBeard.FaceLeft(false)));
					StartCoroutine(hastyBeard.WalkTo(farRightZone.RandomPoint, hastyBeard.FaceLeft(false)));
					farRightZone.SetOccupied(hastyBeard);
					topZone.SetOccupied(steadyBeard);
				} else {
					StartCoroutine(steadyBeard.WalkTo(farRightZone.RandomPoint, steadyBeard.FaceLeft(false)));
					StartCoroutine(hastyBeard.WalkTo(topZone.RandomPoint, hastyBeard.FaceLeft(false)));
					farRightZone.SetOccupied(steadyBeard);
					topZone.SetOccupied(hastyBeard);
				}
			}
		} else {
			StartCoroutine(braveBeard.WalkTo(braveBeardGrabRightTentacleWaypoint, heldTentacle.Hold(true)));
			farRightZone.SetOccupied(braveBeard);

			if(oppositeTentacle.HasGrabbed) {
				if(oppositeTentacle.GrabbedMan == steadyBeard) {
					steadyBeardBeingCaptured = false;
					nonGrabbedMan = hastyBeard;
				} else {
					hastyBeardBeingCaptured = false;
					nonGrabbedMan = steadyBeard;
				}

				StartCoroutine(nonGrabbedMan.WalkTo(topZone.RandomPoint, nonGrabbedMan.FaceRight(false)));
				topZone.SetOccupied(nonGrabbedMan);

				oppositeTentacle.GrabbedMan.FaceDirection(Actor.Facing.Right, false);
				farLeftZone.SetOccupied(oppositeTentacle.GrabbedMan);

				StartCoroutine(oppositeTentacle.Release(burlyLeftDropWaypoint, burlyLeftLandWaypoint));
			} else {
				if(Random.Range(0, 2) == 0) {
					StartCoroutine(steadyBeard.WalkTo(topZone.RandomPoint, steadyBeard.FaceRight(false)));
					StartCoroutine(hastyBeard.WalkTo(farLeftZone.RandomPoint, hastyBeard.FaceRight(false)));
					topZone.SetOccupied(steadyBeard);
					farLeftZone.SetOccupied(hastyBeard);
				} else {
					StartCoroutine(steadyBeard.WalkTo(farLeftZone.RandomPoint, steadyBeard.FaceRight(false)));
					StartCoroutine(hastyBeard.WalkTo(topZone.RandomPoint, hastyBeard.FaceRight(false)));
					farLeftZone.SetOccupied(steadyBeard);
					topZone.SetOccupied(hastyBeard);
				}
			}
		}

		// Waits for the release to finish before the dialogue, so no actor is still in a tentacle.
		while(oppositeTentacle.HasGrabbed) {
			yield return null;
		}
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

		if((bool)stateMan.VisitedPaths["tamedKraken"]) {
			yield return StartCoroutine(dxMan.Say("KT1R_0001"));
			yield return StartCoroutine(dxMan.Say("KT1R_0002", true));
		} else {
			yield return StartCoroutine(dxMan.Say("KRT1_0002"));
			yield return StartCoroutine(dxMan.Say("KRT1_0003", true));
		}

		// The actor in the far zone opposite the held side moves to the adjacent inner zone, so
		// the slap below hits an empty far zone.
		if(heldTentacle == kraken.LeftTentacle) {
			StartCoroutine(farRightZone.Occupier.WalkTo(rightZone.RandomPointToLeft));
			rightZone.SetOccupied(farRightZone.Occupier);
			farRightZone.SetEmpty();
		} else {
			StartCoroutine(farLeftZone.Occupier.WalkTo(leftZone.RandomPointToRight));
			leftZone.SetOccupied(farLeftZone.Occupier);
			farLeftZone.SetEmpty();
		}
		StartCoroutine(topZone.Occupier.WalkTo(topZone.RandomPoint));

		yield return new WaitForSeconds(0.5f);

		StartCoroutine(oppositeTentacle.Slap());
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

		StartCoroutine(burlyMask.FadeIn(defaultFadeTime));
        yield return StartCoroutine(ExitNarrative());

		// ResetZones left the list empty, so it is rebuilt from occupancy before the battle
		// resumes.
		RefreshEmptyZones();
		StartCoroutine(Scene_KrakenBattle());
	}

	/// <summary>
	/// Second taming step and the win ending. heldTentacle is set back to the tentacle held in
	/// narrative one. The higher and lower actors run to the far zone of the other tentacle; the
	/// 75-unit drag pulls the two tentacles toward each other. The tie and victory poses happen off
	/// camera, and then the creature lifts everyone, turns and swims away before the next room
	/// loads.
	/// </summary>
	IEnumerator Scene_KrakenTamedNarrativeTwo() {
		inputMan.DisableInput();
		StopBattle();

		Actor highActor = hastyBeard;
		Actor lowActor = steadyBeard;

		// The higher actor by Y goes to the zone center height, 40 units toward the middle; the
		// lower one goes 32 below it, with Z set 10 below the tentacle's.
		if(steadyBeard.Y > hastyBeard.Y) {
			highActor = steadyBeard;
			lowActor = hastyBeard;
		}

		Vector2 runPoint;

		if(oppositeTentacle == kraken.LeftTentacle) {
			heldTentacle = kraken.RightTentacle;

			runPoint = farLeftZone.CenterPoint;
			runPoint.y -= 32f;
			lowActor.Z = oppositeTentacle.Z - 10f;
			StartCoroutine(lowActor.WalkTo(runPoint, lowActor.FaceRight(false)));

			runPoint.x += 40f;
			runPoint.y = farLeftZone.CenterPoint.y;
			StartCoroutine(highActor.WalkTo(runPoint, highActor.FaceLeft(false)));
		} else {
			heldTentacle = kraken.LeftTentacle;

			runPoint = farRightZone.CenterPoint;
			runPoint.y -= 32f;
			lowActor.Z = oppositeTentacle.Z - 10f;
			StartCoroutine(lowActor.WalkTo(runPoint, lowActor.FaceLeft(false)));

			runPoint.x -= 40f;
			runPoint.y = farRightZone.CenterPoint.y;
			StartCoroutine(highActor.WalkTo(runPoint, highActor.FaceRight(false)));
		}
		
		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());
		yield return new WaitForSeconds(0.5f);

		// If the held tentacle is on the right, the drag is +75: the actors and the left tentacle
		// move right and the right tentacle moves left. If it is on the left, every sign flips, so
		// the tentacles always move toward each other.
		float dragAmount = 75f;
		
		if(heldTentacle == kraken.LeftTentacle) {
			dragAmount = -dragAmount;
		}
		
		braveBeard.Hide();
		highActor.ReverseAnimation();
		StartCoroutine(hastyBeard.WalkTo(hastyBeard.X + dragAmount, 2.5f));
		StartCoroutine(steadyBeard.WalkTo(steadyBeard.X + dragAmount, 2.5f));

		StartCoroutine(oppositeTentacle.MoveTo(new Vector2(oppositeTentacle.X + dragAmount, oppositeTentacle.Y), 2.5f, false));
		StartCoroutine(heldTentacle.MoveTo(new Vector2(heldTentacle.X - dragAmount, heldTentacle.Y), 2.5f, false));

		yield return new WaitForSeconds(1f);
		StartCoroutine(mxMan.FadeOut(mxKrakenBattleWinning, 1f, true, true));
		StartCoroutine(mxMan.FadeOut(mxKrakenBattleLosing, 1f, true, true));
		StartCoroutine(mxMan.FadeOut(mxKrakenBattle, 1f, true, true));
		StartCoroutine(mxMan.FadeIn(mxKrakenWin, 1f, false));
		// While the camera looks up at the sun, the tentacles are tied and the actors are
		// teleported to their victory spots.
		yield return StartCoroutine(camera.PanTo(new Vector2(cameraKrakenBattleWaypoint.x, sun.Y), 3f));
		StartCoroutine(seabirds.MoveTo(seabirdsPassWaypoint, 5f, false));

		kraken.TieTentacles();

		braveBeard.Show();
		highActor.ForwardAnimation();
		braveBeard.Position2D = burlyVictoryWaypoints[1];

		// The higher actor takes victory index 2 and the other index 0; braveBeard always takes
		// index 1.
		if(highActor == hastyBeard) {
			steadyBeard.Position2D = burlyVictoryWaypoints[0];
			hastyBeard.Position2D = burlyVictoryWaypoints[2];
		} else {
			steadyBeard.Position2D = burlyVictoryWaypoints[2];
			hastyBeard.Position2D = burlyVictoryWaypoints[0];
		}

		steadyBeard.FaceDirection(Actor.Facing.Right, false);
		braveBeard.FaceDirection(Actor.Facing.Left, false);
		hastyBeard.FaceDirection(Actor.Facing.Right, false);
		kraken.LookCenter();
		burlyMen.SetAnimatorSpeedMultiplier(1.5f);
		yield return new WaitForSeconds(3f);

		yield return StartCoroutine(camera.PanTo(cameraKrakenBattleWaypoint, 3f));
		yield return new WaitForSeconds(0.25f);

		yield return StartCoroutine(kraken.TugTentacles());

		yield return new WaitForSeconds(0.75f);
		yield return StartCoroutine(kraken.CloseEyes(true));

		StartCoroutine(camera.Shake(5f, camera.MoveSpeed));

		// The creature rises to the tamed point under a camera shake, then the camera snaps back
		// to the battle view.
		yield return StartCoroutine(kraken.MoveTo(krakenTamedRiseWaypoint, 3f, burlyCurves.EaseIn, false));

		camera.StopShaking();
		camera.Position2D = cameraKrakenBattleWaypoint;

		kraken.PlaySadSound();
		yield return StartCoroutine(kraken.SadEyes());

		yield return new WaitForSeconds(0.5f);
		StartCoroutine(camera.PanTo(cameraKrakenTamedTwoWaypoint));
		StartCoroutine(burlyMask.FadeOut(defaultFadeTime));

        yield return StartCoroutine(EnterNarrative());

		if((bool)stateMan.VisitedPaths["tamedKraken"]) {
			yield return StartCoroutine(dxMan.Say("KT2R_0001", true));
		} else {
			yield return StartCoroutine(dxMan.Say("KRT2_0001"));
			yield return StartCoroutine(dxMan.Say("KRT2_0002"));
		}

		StartCoroutine(kraken.CloseEyes(false));
		// A 10-unit bob down and back, 0.5 s each way.
		yield return StartCoroutine(kraken.MoveTo(new Vector2(krakenTamedRiseWaypoint.x, krakenTamedRiseWaypoint.y - 10f), 0.5f, false));
		yield return StartCoroutine(kraken.MoveTo(krakenTamedRiseWaypoint, 0.5f, false));
		yield return new WaitForSeconds(0.5f);
		
		float turnTime = 1f;
		StartCoroutine(kraken.TurnRight(turnTime));
		StartCoroutine(burlyMen.FaceRight(true, true));
		// The actors shift 50 units right over the same second the creature turns, so they keep
		// their place on it.
		StartCoroutine(steadyBeard.MoveTo(new Vector2(steadyBeard.X + 50f, steadyBeard.Y), turnTime, false));
		StartCoroutine(braveBeard.MoveTo(new Vector2(braveBeard.X + 50f, braveBeard.Y), turnTime, false));
		yield return StartCoroutine(hastyBeard.MoveTo(new Vector2(hastyBeard.X + 50f, hastyBeard.Y), turnTime, false));

		if(!(bool)stateMan.VisitedPaths["tamedKraken"]) {
			yield return StartCoroutine(dxMan.Say("KRT2_0003", true));
		}

		kraken.PlaySwimmingSound();
		StartCoroutine(kraken.FadeOutSound(5f, false));
		yield return StartCoroutine(kraken.MoveTo(krakenOffscreenWaypoint, 5f, burlyCurves.EaseIn, false));
		// The actors are unparented only after the swim off to x = 3500.
		burlyMen.ResetParent();
		burlyMen.Show();

		mxMan.EmptyChannel(mxKrakenReveal);
		mxMan.EmptyChannel(mxKrakenBattle);
		mxMan.EmptyChannel(mxKrakenBattleWinning);
		mxMan.EmptyChannel(mxKrakenBattleLosing);
		mxMan.EmptyChannel(mxKrakenWin);
		// Analytics is sent before tamedKraken is set, so the "previously" fields describe earlier
		// cycles only.
		SendAnalyticsEvent();
		stateMan.VisitedPaths["tamedKraken"] = true;
		stateMan.VisitedScenes["TheKraken"] = true;
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor());
		stateMan.LoadAndActivateRoom("The Udrost");
	}

	/// <summary>
	/// Lost ending. It stops the battle and releases the currently grabbed man; input stays off
	/// because battleActive is already false. The actors are lined up at grab points, all three are
	/// grabbed, and the creature rises 25 units and then dives to y = −2200 while the underwater
	/// overlay and ambience take over. The next room loads when the creature's audio stops.
	/// </summary>
	IEnumerator Scene_KrakenGrabNarrative() {
		inputMan.DisableInput();
		StopBattle();

		if(kraken.HasGrabbedLeft) {
			yield return StartCoroutine(ReleaseGrabbedMan(kraken.LeftTentacle));
		} else {
			yield return StartCoroutine(ReleaseGrabbedMan(kraken.RightTentacle));
		}

		bool steadyBeardLeft = false;

		StartCoroutine(braveBeard.WalkTo(tentacleGrabBraveBeardWaypoint));

		// The actor nearer the left grab point takes it. For example, steady at (900, 40) is about
		// 22 units from (879, 48.1), while hasty at (1300, 40) is far away, so steady goes left.
		if(Vector2.Distance(steadyBeard.Position, burlyLeftGrabWaypoint) < Vector2.Distance(hastyBeard.Position, burlyLeftGrabWaypoint)) {
			steadyBeardLeft = true;
			StartCoroutine(steadyBeard.WalkTo(burlyLeftGrabWaypoint));
			StartCoroutine(hastyBeard.WalkTo(burlyRightGrabWaypoint));
		} else {
			StartCoroutine(steadyBeard.WalkTo(burlyRightGrabWaypoint));
			StartCoroutine(hastyBeard.WalkTo(burlyLeftGrabWaypoint));
		}

		StartCoroutine(mxMan.FadeOut(mxKrakenBattleWinning, 1f, true, true));
		StartCoroutine(mxMan.FadeOut(mxKrakenBattleLosing, 1f, true, true));
		StartCoroutine(mxMan.FadeOut(mxKrakenBattle, 1f, true, true));
		StartCoroutine(mxMan.FadeIn(mxKrakenLose, 1f, false));

		StartCoroutine(kraken.AngryEyes());
		StartCoroutine(kraken.Eyes.WaitForAnimatorState("KrakenEyes-Angry"));
		kraken.PlayAngrySound();
		// Waits for the angry-eye animation plus 0.5 s, then for the actors to reach their points.
		yield return StartCoroutine(kraken.Eyes.WaitForAnimationToFinish("KrakenEyes-Angry"));
		yield return new WaitForSeconds(0.5f);

		yield return StartCoroutine(burlyMen.WaitForMoveToFinish());

		kraken.PlayGrabAllSound();
		StartCoroutine(kraken.FarRightGrab(braveBeard));
		StartCoroutine(kraken.Grab(steadyBeard, "Steady", steadyBeardLeft, true));
		// All three grabs start together; only hasty's is awaited.
		yield return StartCoroutine(kraken.Grab(hastyBeard, "Hasty", !steadyBeardLeft, true));

		yield return new WaitForSeconds(0.667f);
		yield return StartCoroutine(kraken.MoveTo(new Vector2(kraken.X, kraken.Y + 25f), 0.9f, burlyCurves.EaseInOut, false));

		kraken.PlayDescendSound();
		StartCoroutine(kraken.MoveTo(krakenDiveWaypoint, 1f, burlyCurves.EaseOut, false));
		yield return new WaitForSeconds(0.2f);

		underwaterOverlay.Enable();
		PlayAudioClip(sfxLargeSplash, false);
		StartCoroutine(underwaterOverlay.MoveTo(Vector2.zero, 0.4f, false));

		// The ambience crossfade uses the overlay's move time, so the sound changes as the overlay
		// slides in.
		StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, underwaterOverlay.MoveTime, true, true));
		StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, underwaterOverlay.MoveTime, true));

		while(kraken.IsPlayingAudio) {
			yield return null;
		}

		burlyMen.ResetParent();
		burlyMen.Show();

		mxMan.EmptyChannel(mxKrakenReveal);
		mxMan.EmptyChannel(mxKrakenBattle);
		mxMan.EmptyChannel(mxKrakenBattleWinning);
		mxMan.EmptyChannel(mxKrakenBattleLosing);
		mxMan.EmptyChannel(mxKrakenLose);

		SendAnalyticsEvent(lostBattle:true);

		stateMan.VisitedPaths["submergedByKraken"] = true;
		stateMan.VisitedScenes["TheKraken"] = true;
		stateMan.LoadAndActivateRoom("The Seals");
	}

	/// <summary>
	/// One dodge pass. It chooses the threatened side: a queued slap, or a current slap by a
	/// tentacle that is neither held nor grabbing. That side's far and inner occupants move away at
	/// once, and both zones are removed from the candidates. Opposite zones and topZone evacuate at
	/// 50% or turn toward the threat. For example, with steady top, brave farLeft, hasty left and a
	/// left slap, brave and hasty fill right and farRight, so an evacuating steady must swap.
	/// </summary>
	IEnumerator EvadeTentacle() {
		RefreshEmptyZones();
		DetermineZoneOccupants();

		// A far zone on the grabbing side is never offered as a destination.
		if(kraken.HasGrabbedLeft && emptyZones.Contains(farLeftZone)) {
			emptyZones.Remove(farLeftZone);
		} else if(kraken.HasGrabbedRight && emptyZones.Contains(farRightZone)) {
			emptyZones.Remove(farRightZone);
		}

		if(willSlapLeft || (!kraken.IsBeingHeldLeft && !willSlapRight && kraken.IsSlappingLeft && !kraken.HasGrabbedLeft)) {
			if(farLeftZone.IsOccupied && !kraken.HasGrabbedLeft && !kraken.LeftTentacle.IsBeingHeld) {
				MoveActorToEmptyZone(farLeftZone);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			}
			if(emptyZones.Contains(farLeftZone)) {
				emptyZones.Remove(farLeftZone);
			}

			// The snapshot check skips an occupant who arrived in this zone earlier in the same
			// pass.
			if(leftZone.IsOccupied && leftZone.Occupier == leftZoneOccupier) {
				MoveActorToEmptyZone(leftZone);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			}
			if(emptyZones.Contains(leftZone)) {
				emptyZones.Remove(leftZone);
			}

			// Opposite-side zones are only queued here; they are emptied after the threatened side
			// is cleared.
			if(rightZone.IsOccupied && rightZone.Occupier == rightZoneOccupier && Random.Range(0, 2) == 1) {
				zonesToEvacuate.Add(rightZone);
			}

			if(farRightZone.IsOccupied && farRightZone.Occupier == farRightZoneOccupier && !kraken.HasGrabbedRight && !kraken.IsBeingHeldRight) {
				if(Random.Range(0, 2) == 1) {
					zonesToEvacuate.Add(farRightZone);
				} else {
					farRightZone.Occupier.FaceDirection(Actor.Facing.Left, false);
				}
			}
		} else if(willSlapRight || (!kraken.IsBeingHeldRight && !willSlapLeft && kraken.IsSlappingRight && !kraken.HasGrabbedRight)) {
			if(farRightZone.IsOccupied && !kraken.HasGrabbedRight && !kraken.RightTentacle.IsBeingHeld) {
				MoveActorToEmptyZone(farRightZone);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			}
			if(emptyZones.Contains(farRightZone)) {
				emptyZones.Remove(farRightZone);
			}

			if(rightZone.IsOccupied && rightZone.Occupier == rightZoneOccupier) {
				MoveActorToEmptyZone(rightZone);
				yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
			}
			if(emptyZones.Contains(rightZone)) {
				emptyZones.Remove(rightZone);
			}

			if(leftZone.IsOccupied && leftZone.Occupier == leftZoneOccupier && Random.Range(0, 2) == 1) {
				zonesToEvacuate.Add(leftZone);
			}

			if(farLeftZone.IsOccupied && farLeftZone.Occupier == farLeftZoneOccupier && !kraken.HasGrabbedLeft && !kraken.IsBeingHeldLeft) {
				if(Random.Range(0, 2) == 1) {
					zonesToEvacuate.Add(farLeftZone);
				} else {
					farLeftZone.Occupier.FaceDirection(Actor.Facing.Right, false);
				}
			}
		}

		// topZone is evacuated half the time; otherwise its occupant faces whichever side the
		// threat comes from.
		if(topZone.IsOccupied && topZone.Occupier == topZoneOccupier) {
			if(Random.Range(0, 2) == 1) {
				zonesToEvacuate.Add(topZone);
			} else if(willSlapLeft || kraken.HasGrabbedRight || kraken.IsBeingHeldRight || (kraken.IsSlappingLeft && !kraken.HasGrabbedLeft && !kraken.IsBeingHeldLeft)) {
				topZone.Occupier.FaceDirection(Actor.Facing.Left, false);
			} else if(willSlapRight || kraken.HasGrabbedLeft || kraken.IsBeingHeldLeft || (kraken.IsSlappingRight && !kraken.HasGrabbedRight && !kraken.IsBeingHeldRight)) {
				topZone.Occupier.FaceDirection(Actor.Facing.Right, false);
			}
		}

		// Queued zones are emptied in random order, pausing between actors.
		while(zonesToEvacuate.Count > 0) {
			int randomIndex = Random.Range(0, zonesToEvacuate.Count);
			MoveActorToEmptyZone(zonesToEvacuate[randomIndex]);
			zonesToEvacuate.RemoveAt(randomIndex);
			yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen(0.5f));
		}

		RefreshEmptyZones();

		yield return null;
	}

	/// <summary>
	/// Records each zone's occupier, or null for an empty zone, for the same-pass checks in
	/// EvadeTentacle.
	/// </summary>
	void DetermineZoneOccupants() {
		if(topZone.IsOccupied) {
			topZoneOccupier = topZone.Occupier;
		} else {
			topZoneOccupier = null;
		}
		if(farLeftZone.IsOccupied) {
			farLeftZoneOccupier = farLeftZone.Occupier;
		} else {
			farLeftZoneOccupier = null;
		}
		if(leftZone.IsOccupied) {
			leftZoneOccupier = leftZone.Occupier;
		} else {
			leftZoneOccupier = null;
		}
		if(rightZone.IsOccupied) {
			rightZoneOccupier = rightZone.Occupier;
		} else {
			rightZoneOccupier = null;
		}
		if(farRightZone.IsOccupied) {
			farRightZoneOccupier = farRightZone.Occupier;
		} else {
			farRightZoneOccupier = null;
		}
	}

	/// <summary>
	/// Rebuilds the candidates from current occupancy. GetEmptyZone picks at random, so the order
	/// here does not set priority.
	/// </summary>
	void RefreshEmptyZones() {
		emptyZones.Clear();

		if(!farLeftZone.IsOccupied) {
			emptyZones.Add(farLeftZone);
		}
		if(!leftZone.IsOccupied) {
			emptyZones.Add(leftZone);
		}
		if(!rightZone.IsOccupied) {
			emptyZones.Add(rightZone);
		}
		if(!farRightZone.IsOccupied) {
			emptyZones.Add(farRightZone);
		}
		if(!topZone.IsOccupied) {
			emptyZones.Add(topZone);
		}
	}

	/// <summary>
	/// Marks the actor as being captured so dodges ignore it; any actor other than steadyBeard is
	/// treated as "Hasty". The actor walks to the grab point on the slap side before the grab
	/// starts. If the first tentacle is held, that tentacle is released 0.1667 s later.
	/// </summary>
	IEnumerator CaptureActor(Actor actor, bool grabWithLeftTentacle = false) {
		if(actor == steadyBeard) {
			steadyBeardBeingCaptured = true;
			capturedActorName = "Steady";
		} else {
			capturedActorName = "Hasty";
			hastyBeardBeingCaptured = true;
		}

		if(grabWithLeftTentacle) {
			yield return StartCoroutine(actor.WalkTo(burlyLeftGrabWaypoint));
		} else {
			yield return StartCoroutine(actor.WalkTo(burlyRightGrabWaypoint));
		}

		StartCoroutine(kraken.Grab(actor, capturedActorName, grabWithLeftTentacle, false));

		if(holdingFirstTentacle) {
			yield return new WaitForSeconds(0.1667f);
			StartCoroutine(ReleaseHeldTentacle());
		}
	}

	/// <summary>
	/// Moves a zone's occupier, unless it is steady or hasty being captured. If a zone is empty, a
	/// random one is used. Otherwise the destination is on the side away from the threat: the inner
	/// zone when that side's tentacle is grabbing or held, else a 50/50 choice of inner or far. An
	/// occupied destination means a swap. The departing zone returns to the candidates unless
	/// someone swaps into it.
	/// </summary>
	void MoveActorToEmptyZone(BattleZone departingZone) {
		if(departingZone.Occupier == steadyBeard && !steadyBeardBeingCaptured || (departingZone.Occupier == hastyBeard && !hastyBeardBeingCaptured) || departingZone.Occupier == braveBeard) {
			if(emptyZones.Count > 0) {
				swapZones = false;
				destZone = GetEmptyZone();
			} else {
				if(willSlapLeft || kraken.HasGrabbedRight || kraken.IsBeingHeldRight || (kraken.IsSlappingLeft && !kraken.HasGrabbedLeft && !kraken.IsBeingHeldLeft)) {
					if(kraken.HasGrabbedRight || kraken.IsBeingHeldRight) {
						destZone = rightZone;
					} else if(Random.Range(0, 2) == 1) {
						destZone = rightZone;
					} else {
						destZone = farRightZone;
					}
				} else if(willSlapRight || kraken.HasGrabbedLeft || kraken.IsBeingHeldLeft || (kraken.IsSlappingRight && !kraken.HasGrabbedRight && !kraken.IsBeingHeldRight)) {
					if(kraken.HasGrabbedLeft || kraken.IsBeingHeldLeft) {
						destZone = leftZone;
					} else if(Random.Range(0, 2) == 1) {
						destZone = leftZone;
					} else {
						destZone = farLeftZone;
					}
				}

				// If the destination is occupied, its actor is swapped into the departing zone.
				if(destZone != null && destZone.IsOccupied) {
					swapZones = true;
					swapZoneActor = destZone.Occupier;
				} else {
					swapZones = false;
				}
			}

			if(destZone != null) {
				Vector2 landWaypoint;

				// Into an inner zone on the threatened side, the landing point is taken from the
				// part of the zone away from that tentacle.
				if(destZone == leftZone && (willSlapLeft || kraken.IsSlappingLeft || kraken.IsBeingHeldLeft)) {
					landWaypoint = destZone.RandomPointToRight;
				} else if(destZone == rightZone && (willSlapRight || kraken.IsSlappingRight || kraken.IsBeingHeldRight)) {
					landWaypoint = destZone.RandomPointToLeft;
				} else {
					landWaypoint = destZone.RandomPoint;
				}

				// Movers face the threat side when there is one; otherwise they walk with no
				// facing argument.
				if(willSlapLeft || kraken.HasGrabbedRight || kraken.IsBeingHeldRight || (kraken.IsSlappingLeft && !kraken.HasGrabbedLeft && !kraken.IsBeingHeldLeft)) {
					StartCoroutine(departingZone.Occupier.WalkTo(landWaypoint, departingZone.Occupier.FaceLeft(false)));
				} else if(willSlapRight || kraken.HasGrabbedLeft || kraken.IsBeingHeldLeft || (kraken.IsSlappingRight && !kraken.HasGrabbedRight && !kraken.IsBeingHeldRight)) {
					StartCoroutine(departingZone.Occupier.WalkTo(landWaypoint, departingZone.Occupier.FaceRight(false)));
				} else {
					StartCoroutine(departingZone.Occupier.WalkTo(landWaypoint));
				}
				destZone.SetOccupied(departingZone.Occupier);

				if(swapZones) {
					// The swap is only made with an actor who may move; otherwise the departing
					// zone is left empty.
					if(swapZoneActor == braveBeard || (swapZoneActor == steadyBeard && !steadyBeardBeingCaptured) || (swapZoneActor == hastyBeard && !hastyBeardBeingCaptured)) {
						if(willSlapLeft || kraken.HasGrabbedRight || kraken.IsBeingHeldRight || (kraken.IsSlappingLeft && !kraken.HasGrabbedLeft && !kraken.IsBeingHeldLeft)) {
							StartCoroutine(swapZoneActor.WalkTo(departingZone.RandomPoint, swapZoneActor.FaceLeft(false)));
						} else if(willSlapRight || kraken.HasGrabbedLeft || kraken.IsBeingHeldLeft || (kraken.IsSlappingRight && !kraken.HasGrabbedRight && !kraken.IsBeingHeldRight)) {
							StartCoroutine(swapZoneActor.WalkTo(departingZone.RandomPoint, swapZoneActor.FaceRight(false)));
						} else {
							StartCoroutine(swapZoneActor.WalkTo(departingZone.RandomPoint));
						}
						departingZone.SetOccupied(swapZoneActor);
					} else {
						departingZone.SetEmpty();
						emptyZones.Add(departingZone);
					}
				} else {
					departingZone.SetEmpty();
					emptyZones.Add(departingZone);
				}
			}
		}
	}

	/// <summary>
	/// Picks a random candidate and removes it, so two moves in one pass never choose the same
	/// zone. Callers check that the list is not empty first.
	/// </summary>
	BattleZone GetEmptyZone() {
		int randomIndex = Random.Range(0, emptyZones.Count);
		emptyZone = emptyZones[randomIndex];
		emptyZones.Remove(emptyZone);

		return emptyZone;
	}

	/// <summary>
	/// Picks a side, then either forces a capture, tries a random capture, or slaps. A tentacle
	/// that is grabbing or held is never chosen. Otherwise the bias is toward the left unless two
	/// or more actors stand at or right of the creature's center, and the bias side is taken 3
	/// times in 4. For example, actors at x 900, 1200 and 1250 with center 1100 give a 75% chance
	/// of a right slap.
	/// </summary>
	IEnumerator SlapTentacle() {
		bool slapLeft;

		if(kraken.HasGrabbedLeft || kraken.LeftTentacle.IsBeingHeld) {
			slapLeft = false;
		} else if(kraken.HasGrabbedRight || kraken.RightTentacle.IsBeingHeld) {
			slapLeft = true;
		} else {
			bool leftBias = true;
			int onRightSideCount = 0;

			for(int i = 0; i < 3; i++) {
				if(brothersBeard[i].X >= krakenCenterX) {
					onRightSideCount++;

					if(onRightSideCount > 1) {
						leftBias = false;
						break;
					}
				}
			}

			if(Random.Range(0, 4) > 0) {
				slapLeft = leftBias;
			} else {
				slapLeft = !leftBias;
			}
		}

		// Nothing happens if the chosen tentacle is already slapping; the flags are still cleared
		// at the end.
		if((slapLeft && !kraken.LeftTentacle.IsSlapping) || (!slapLeft && !kraken.RightTentacle.IsSlapping)) {
			if(slapLeft) {
				targetZone = farLeftZone;
			} else {
				targetZone = farRightZone;
			}
			willSlapLeft = slapLeft;
			willSlapRight = !slapLeft;

			// While the first tentacle is held and more than two slaps have been counted, a random
			// one of steady or hasty is moved out of its zone into the target far zone and
			// captured. The music crossfades toward the losing layer.
			if(holdingFirstTentacle && numSlaps > minSlaps) {
				StartCoroutine(mxMan.CrossFade(mxKrakenBattleWinning, mxKrakenBattleLosing));

				if(Random.Range(0, 2) == 0) {
					capturedActor = steadyBeard;
				} else {
					capturedActor = hastyBeard;
				}

				if(topZone.Occupier == capturedActor) {
					topZone.SetEmpty();
				} else if(leftZone.Occupier == capturedActor) {
					leftZone.SetEmpty();
				} else if(rightZone.Occupier == capturedActor) {
					rightZone.SetEmpty();
				} else if(farLeftZone.Occupier == capturedActor) {
					farLeftZone.SetEmpty();
				} else if(farRightZone.Occupier == capturedActor) {
					farRightZone.SetEmpty();
				}

				targetZone.SetOccupied(capturedActor);

				StartCoroutine(CaptureActor(capturedActor, slapLeft));

				numSlaps = 0;
				yield return new WaitForSeconds(0.5f);
			} else if(!kraken.HasGrabbed && numSlaps > minSlaps && targetZone.IsOccupied && targetZone.Occupier != braveBeard && !targetZone.Occupier.IsMoving && Random.Range(minSlaps, numSlaps + 1) != minSlaps) {
				StartCoroutine(mxMan.FadeIn(mxKrakenBattleLosing, 2f, true));
				StartCoroutine(CaptureActor(targetZone.Occupier, slapLeft));
				numSlaps = 0;
				yield return new WaitForSeconds(0.5f);
			} else if(!targetZone.IsOccupied || (targetZone.IsOccupied && !targetZone.Occupier.IsMoving)) {
				if(targetZone.IsOccupied) {
					yield return new WaitForSeconds(0.75f);
				} else {
					yield return null;
				}

				if(battleActive) {
					if(slapLeft) {
						StartCoroutine(kraken.SlapLeftTentacle());

						// Only a slap that actually started while nothing was grabbed is counted
						// toward a capture.
						if(kraken.IsSlappingLeft && !kraken.HasGrabbed) {
							numSlaps++;
						}
					} else {
						StartCoroutine(kraken.SlapRightTentacle());

						if(kraken.IsSlappingRight && !kraken.HasGrabbed) {
							numSlaps++;
						}
					}
				}
			}
		}

		// The flags stay set across the waits above, which is the window in which CoKrakenBattle
		// and EvadeTentacle read them.
		willSlapLeft = false;
		willSlapRight = false;
	}
}
