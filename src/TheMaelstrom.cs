using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SVGImporter;

public class TheMaelstrom : Room {

	#region Variables
	[SerializeField] private bool introComplete;
	
	[SerializeField] private SVGAsset[] silhouetteKeys;
	[SerializeField] private SVGAsset[] silhouetteValues;
	
	[SerializeField] private SeaWater water;
	[SerializeField] private BurlyObject fakeBurlyMen; // duplicate of the burlyMen object created to be able to switch out SVGAssets for silhouettes
	[SerializeField] private Actor[] fakeBrothersBeard; // these are used to move modified assets of the burly brothers independently of the rest of fakeBurlyMen - keys of size 3 hold references to the default SVGs, values of size 3 hold references to silhouette SVGs to be placed on the fakeBrothersBeard
	
	[SerializeField] private Color sunsetSkyColor;
	[SerializeField] private Color silhouetteColor;
	
	[SerializeField] private Prop sun;
	[SerializeField] private Prop narrativeSun;
	
	[SerializeField] private Color maelstromTopBGColor;
	[SerializeField] private Prop maelstromTopView;
	[SerializeField] private Color maelstromBGColor;
	
	[SerializeField] private Maelstrom maelstrom;
	
	//underwater
	[SerializeField] private Prop leftBubblesGroup;
	[SerializeField] private Prop[] leftBubbles;
	[SerializeField] private Prop rightBubblesGroup;
	[SerializeField] private Prop[] rightBubbles;
	
	[SerializeField] private BurlyObject barrelsGroup;
	[SerializeField] private Prop[] barrels;
	[SerializeField] private Prop underwaterOverlayFG;
	[SerializeField] private Prop underwaterOverlayBG;
	[SerializeField] private Color defaultBarrelColor;
	[SerializeField] private Color lightBarrelColor;
	
	[SerializeField] private GameObject daySkyObjects;
	[SerializeField] private Prop sky;
	[SerializeField] private Prop clouds;
	[SerializeField] private Prop background;
	
	[SerializeField] private AudioClip sfxWind;
	[SerializeField] private AudioClip sfxMaelstromAbove;
	[SerializeField] private AudioClip sfxMaelstromBelow;
	[SerializeField] private AudioClip sfxMaelstromContracted;
	[SerializeField] private AudioClip sfxBarrelsSinking;
	[SerializeField] private AudioClip sfxBubblesRising;
	[SerializeField] private AudioClip sfxOpenSeaAmbience;
	[SerializeField] private AudioClip sfxOpenSeaNightBarrelAmbience;
	[SerializeField] private AudioClip sfxUnderwaterAmbience;
	
	[SerializeField] private AudioClip mxMischievousCurrent;
	[SerializeField] private AudioClip mxMaelstromRevealAndLoop;
	[SerializeField] private AudioClip mxMaelstromLoop;
	[SerializeField] private AudioClip mxMaelstromCollapse;
	[SerializeField] private AudioClip mxMaelstromExpand;
	[SerializeField] private AudioClip mxNight;
	[SerializeField] private AudioClip mxUnderwater;
	
	private Actor steadyBeard;
	private Actor braveBeard;
	private Actor hastyBeard;
	
	private Actor fakeSteadyBeard;
	private Actor fakeBraveBeard;
	private Actor fakeHastyBeard;
	
	// state stuff
	private bool allPaddling;
	private bool bubblesRising;
	private bool endConditionReached;
	private bool facingLeft;
	private bool haveStartedPaddling;
	private bool introMusicFinished;
	private bool stackedWithOthers;
	private bool syncFakeMenToRealMen;
	
	// barrel move speed
	private float barrelMoveSpeed;
	
	// multiplier for bumping up the barrel speed if stacked with other barrels
	private float barrelSpedUpMultiplier = 1.15f;
	private float[] barrelMoveSpeedMultipliers = new float[3] { 1.0f, 1.0f, 1.0f };
	
	private float neutralBarrelMoveSpeed = 300.0f;
	
	// distance that barrels will try to stay away from one another
	private float minDistanceBetweenBarrels = 100.0f;
	
	// maelstrom SFX volumes
	private float maelstromSoundVolume = 0.4f;
	private float maxBarrelMoveSpeed = 1200.0f; // barrel speed will lerp to this amount as the maelstrom expands
	
	// hold variable references to coroutines
	private IEnumerator[] ieBarrelMovement = new IEnumerator[3];
	private IEnumerator ieMoveMountains;
	private IEnumerator ieStartMenPaddling;
	private IEnumerator ieTurnLeft;
	private IEnumerator ieTurnRight;
	private IEnumerator ieWatchIntroMusic;
	
	// used as a loop variable when checking if player has stacked two barrels
	private Prop currentBarrel;
	
	// silhouette coroutine speed stuff
	private SVGFrameAnimator steadySVGAnimator;
	private SVGFrameAnimator braveSVGAnimator;
	private SVGFrameAnimator hastySVGAnimator;
	
	// burly waypoints
	private Vector2[] burlyWaterSurfaceWaypoints = { new Vector2(-272.5f, -269.5f), new Vector2(-33.5f, -269.5f), new Vector2(272.5f, -269.5f) };
	
	#endregion

	protected override void Start() {
		base.Start();
		
		barrelMoveSpeed = neutralBarrelMoveSpeed;
		
		steadyBeard = burlyMen.SteadyBeard;
		braveBeard = burlyMen.BraveBeard;
		hastyBeard = burlyMen.HastyBeard;
		burlyMen.SetPositions(burlyWaterSurfaceWaypoints, false, false);
		
		steadySVGAnimator = steadyBeard.GetComponent<SVGFrameAnimator>();
		braveSVGAnimator = braveBeard.GetComponent<SVGFrameAnimator>();
		hastySVGAnimator = hastyBeard.GetComponent<SVGFrameAnimator>();

		// Coming from TheDraug skips the barrel setup, the in-water animation and the opening sea
		// ambience.
		if (stateMan.PreviousRoom != "TheDraug") {
			burlyMen.ShowBarrels(true);
			StartCoroutine(burlyMen.SetAnimatorBoolStaggered("InWater", true, 0.1333f, true));
			burlyMen.SetFootsteps(footsteps);
		}
		
		burlyMask.controllingBurlyMen = false;
	}
	
	protected override void OnEnter() {
		base.OnEnter();
		
		if (burlyEngine.TestBuild) {
			DebugOptions();
		}

		// Once the intro has been seen, a later entry skips straight to the underwater maelstrom
		// gameplay with the looping music.
		if((bool)roomState["introComplete"] == false) {
			StartCoroutine(Scene_MaelstromIntro());
		} else {
			ResolutionUpdate();
			// This is registered so the camera size stays at 768 after a resolution change. OnExit
			// removes it.
			camera.UpdateEvents.Add(ResolutionUpdate);
			camera.Position2D = Vector2.zero;
			
			daySkyObjects.SetActive(false);
			background.Disable();
			water.Disable();
			burlyMask.Hide();
			burlyMen.Hide();
			
			maelstrom.Enable();
			sky.SetColor(maelstromBGColor);
			
			StartBubbles();
			StartCoroutine(mxMan.FadeIn(sfxMaelstromBelow, maelstromSoundVolume, defaultFadeTime));
			mxMan.Play(sfxMaelstromContracted, 0.0f);
			
			mxMan.Play(mxMaelstromLoop);
			StartCoroutine(MaelstromControl());
		}
	}
	
	protected override void OnExit() {
		base.OnExit();
		
		camera.UpdateEvents.Remove(ResolutionUpdate);
	}
	
	void LateUpdate() {
		if (syncFakeMenToRealMen) {
			SyncFakeMenToRealMen();
		}
	}
	
	// used to copy the spring/sway components of the real silhouette to the fake one
	void SyncFakeMenToRealMen() {
		steadySVGAnimator.ForceUpdate();
		fakeSteadyBeard.SVGFile = GetMatchingSilhouette(steadyBeard.SVGFile);
		fakeSteadyBeard.Position = steadyBeard.Position;
		fakeSteadyBeard.LocalZ -= 10.0f;
		
		braveSVGAnimator.ForceUpdate();
		fakeBraveBeard.SVGFile = GetMatchingSilhouette(braveBeard.SVGFile);
		fakeBraveBeard.Position = braveBeard.Position;
		fakeBraveBeard.LocalZ -= 10.0f;
		
		hastySVGAnimator.ForceUpdate();
		fakeHastyBeard.SVGFile = GetMatchingSilhouette(hastyBeard.SVGFile);
		fakeHastyBeard.Position = hastyBeard.Position;
		fakeHastyBeard.LocalZ -= 10.0f;
	}
	
	/// <summary>
	/// silhouetteKeys and silhouetteValues are parallel arrays. Keys must be at least as long as
	/// values. An asset with no match is returned unchanged.
	/// </summary>
	SVGAsset GetMatchingSilhouette(SVGAsset svgAsset) {
		for (int i = 0; i < silhouetteValues.Length; ++i) {
			if (silhouetteKeys[i] == svgAsset) {
				return silhouetteValues[i];
			}
		}
		
		return svgAsset;
	}
	
	void DebugOptions() {
		if (introComplete) {
			roomState["introComplete"] = introComplete;
		}
	}
	
	void SendAnalyticsEvent(bool expandedMaelstrom = false) {
		// these are all properties that are important to track
		analyticsEventData = new Dictionary<string, object>() {
			{ "expandedMaelstromThisCycle", expandedMaelstrom },
			{ "collapsedMaelstromThisCycle", !expandedMaelstrom },
			{ "previouslyExpandedMaelstrom", stateMan.GetValue("VisitedPaths", "maelstromExpand") },
			{ "previouslyCollapsedMaelstrom", stateMan.GetValue("VisitedPaths", "maelstromCollapse") }
		};
		
		stateMan.AnalyticsEvent("finishedMaelstrom", analyticsEventData);
	}
	
	void StartMusic() {
		
	}

	#region Narrative
	protected override IEnumerator EnterNarrative() {
		yield return StartCoroutine(base.EnterNarrative());
	}
	
	protected override IEnumerator ExitNarrative() {
		yield return StartCoroutine(base.ExitNarrative());
	}
	#endregion Narrative
	
	// hold the camera frame at a constant size when showing this scene
	void ResolutionUpdate() {
		camera.MainCamera.orthographicSize = 768.0f;
	}
	
	// stagger start of burly men's paddling
	IEnumerator StartMenPaddling() {
		haveStartedPaddling = true;
		
		hastyBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		steadyBeard.FaceDirection(Actor.Facing.Right, true);
		steadyBeard.SetAnimatorBool("Walk", true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		braveBeard.SetAnimatorBool("Walk", true);
		allPaddling = true;
	}
	
	IEnumerator MoveMountains() {
		while (true) { // will return manually to end
			if (!facingLeft && haveStartedPaddling) {
				background.X -= 115.0f * Time.deltaTime;
				clouds.X -= 172.5f * Time.deltaTime;

				// cursor on the right will be a ship's wheel - if a player is touching that mask and the camera is within the threshold for maximum turn speed, turn the wheel
				if(inputMan.InputActive && inputMan.IsBeingTouched && !camera.IsMoving && burlyMask.MaskRight.NearMax && burlyMask.TouchedMask == burlyMask.MaskRight) {
					BurlyCursor.Rotate(camera.MoveSpeed * Time.deltaTime);
				}
			}
			
			yield return null;
		}
	}
	
	IEnumerator TurnLeft() {
		// Turning left cancels a paddling start that has not finished, so the men do not begin
		// walking while facing left.
		if (!allPaddling && ieStartMenPaddling != null) {
			StopCoroutine(ieStartMenPaddling);
			ieStartMenPaddling = null;
		}
		
		if (ieTurnRight != null) {
			StopCoroutine(ieTurnRight);
			ieTurnRight = null;
		}
		
		facingLeft = true;
		
		braveBeard.FaceDirection(Actor.Facing.Left, true);
		braveBeard.SetAnimatorBool("Walk", false);
		fakeBraveBeard.FaceDirection(Actor.Facing.Left, true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				
		steadyBeard.FaceDirection(Actor.Facing.Left, true);
		steadyBeard.SetAnimatorBool("Walk", false);
		fakeSteadyBeard.FaceDirection(Actor.Facing.Left, true);
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				
		hastyBeard.FaceDirection(Actor.Facing.Left, true);
		hastyBeard.SetAnimatorBool("Walk", false);
		fakeHastyBeard.FaceDirection(Actor.Facing.Left, true);
	}
	
	IEnumerator TurnRight() {
		if (ieTurnLeft != null) {
			StopCoroutine(ieTurnLeft);
			ieTurnLeft = null;
		}
		
		facingLeft = false;
		
		hastyBeard.FaceDirection(Actor.Facing.Right, true);
		fakeHastyBeard.FaceDirection(Actor.Facing.Right, true);
		if (haveStartedPaddling) {
			hastyBeard.SetAnimatorBool("Walk", true);
		}
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
		
		steadyBeard.FaceDirection(Actor.Facing.Right, true);
		fakeSteadyBeard.FaceDirection(Actor.Facing.Right, true);
		if (haveStartedPaddling) {
			steadyBeard.SetAnimatorBool("Walk", true);
		}
		yield return new WaitForSeconds(burlyMen.PauseBetweenBurlyMen());
				
		braveBeard.FaceDirection(Actor.Facing.Right, true);
		fakeBraveBeard.FaceDirection(Actor.Facing.Right, true);
		if (haveStartedPaddling) {
			braveBeard.SetAnimatorBool("Walk", true);
		}
	}
	
	IEnumerator PlayerLook() {
		inputMan.EnableInput();
		ieMoveMountains = MoveMountains();
		StartCoroutine(ieMoveMountains);
		
		// Keep watching while the pause menu is up, because pausing turns input off without ending
		// the look phase.
		while (inputMan.InputActive || PauseMenu.Active) {
			if (camera.IsMoving) {
				// The first turn left only happens once the camera is left of centre. Paddling
				// starts only when the camera is right of centre and nobody is walking yet.
				if (!facingLeft && camera.MoveDirection == Vector2.left && camera.X < 0.0f) {
					if (ieTurnLeft == null) {
						ieTurnLeft = TurnLeft();
					}
				
					StartCoroutine(ieTurnLeft);
				} else if (facingLeft && camera.MoveDirection == Vector2.right) {
					if (ieTurnRight == null) {
						ieTurnRight = TurnRight();
					}
				
					StartCoroutine(ieTurnRight);
				} else if (!facingLeft && camera.X > 0.0f && !steadyBeard.GetAnimatorBool("Walk") && !braveBeard.GetAnimatorBool("Walk") && !hastyBeard.GetAnimatorBool("Walk")) {
					ieStartMenPaddling = StartMenPaddling();
					StartCoroutine(ieStartMenPaddling);
				}
			}
		
			yield return null;
		}
	}
	
	IEnumerator MaelstromControl() {
		burlyMask.controllingCamera = false;
		burlyMask.processTouchButDisableDrag = true;
		
		MaskHalf leftMask = burlyMask.MaskLeft;
		MaskHalf rightMask = burlyMask.MaskRight;
		
		bool maelstromCapturedTouch = false;
		bool touchOriginatedOnLeft = true;
		
		AudioSource maelstromBelowSound = mxMan.GetChannel(sfxMaelstromBelow);
		AudioSource maelstromContractedSound = mxMan.GetChannel(sfxMaelstromContracted);
		
		maelstrom.MoveLines();
		
		StartCoroutine(InitializeBarrelMovement());
	
		while (!endConditionReached) {
			if (inputMan.InputActive) {
				if (burlyMask.CapturedTouch) {
					if (!maelstromCapturedTouch) {
						if (burlyMask.TouchedMask == leftMask) {
							maelstromCapturedTouch = true;
							touchOriginatedOnLeft = true;
						} else if (burlyMask.TouchedMask == rightMask) {
							maelstromCapturedTouch = true;
							touchOriginatedOnLeft = false;
						}
					}
					
					// A drag that begins on the left half moves the right half with the finger. A
					// drag that begins on the right half moves the left half with the delta
					// negated.
					if (maelstromCapturedTouch && inputMan.InputPhase == TouchPhase.Moved) {
						// if the touch originated from the left, move the right half along with the finger
						if (touchOriginatedOnLeft) {
							maelstrom.MoveBy(burlyMask.DragDistance, touchOriginatedOnLeft);
						} else { // otherwise, move the left half
							maelstrom.MoveBy(-burlyMask.DragDistance, touchOriginatedOnLeft);
						}
					}
				} else if (maelstromCapturedTouch || inputMan.InputPhase == TouchPhase.Ended) { // finger has left the screen - return to normal width
					maelstromCapturedTouch = false;
					StartCoroutine(maelstrom.ReturnToNeutral());
				}
			}
			
			// barrels will move faster as the maelstrom expands - if it will try to expand to its maximum distance, the barrels will eventually be able to immediately take the first path on the left and exit the maelstrom
			if(Mathf.Approximately(maelstrom.PercentageTraveledTowardWide, 1.0f) && (barrelMoveSpeed > maxBarrelMoveSpeed || Mathf.Approximately(barrelMoveSpeed, maxBarrelMoveSpeed))) {
				barrelMoveSpeed *= 1.00125f;
			} else {
				barrelMoveSpeed = Mathf.Lerp(neutralBarrelMoveSpeed, maxBarrelMoveSpeed, maelstrom.PercentageTraveledTowardWide);
			}
			
			// as the maelstrom expands and contracts, adjust the volumes of its sound effects
			maelstromBelowSound.volume = Mathf.Lerp(maelstromSoundVolume, 0.0f, maelstrom.PercentageTraveledTowardContracted);
			maelstromContractedSound.volume = Mathf.Lerp(0.0f, maelstromSoundVolume, maelstrom.PercentageTraveledTowardContracted);
			
			// if the maelstrom has contracted to its minimum width, end this section
			if (maelstrom.AtMin) {
				endConditionReached = true;
				
				// Pin the contracted sound at full volume before the collapse sequence. The below
				// sound is stopped and its channel released.
				maelstromContractedSound.volume = maelstromSoundVolume;
				maelstromBelowSound.Stop();
				mxMan.EmptyChannel(maelstromBelowSound);

				StartCoroutine(Scene_MaelstromCollapse());
			}

			yield return null;
		}
	}
	
	IEnumerator InitializeBarrelMovement() {
		barrelsGroup.Enable();
		
		// All barrels start at the top-right corner of the first right curve.
		Vector2 initialBarrelPosition = (Vector2)maelstrom.CurvesRight[0].Bounds.max;
		
		// The first loop places all three barrels at the start together. The second loop then
		// releases them one at a time, two burly-man pauses apart.
		for (int i = 0; i < 3; ++i) {
			barrels[i].Position2D = initialBarrelPosition; // take all barrels to their initial position and keep them there until the player initiates movement
		}

		for (int i = 0; i < 3; ++i) {
			barrels[i].Position2D = initialBarrelPosition; // take all barrels to their initial position and keep them there until the player initiates movement
			ieBarrelMovement[i] = BarrelMovement(barrels[i], i);
			StartCoroutine(ieBarrelMovement[i]);
			yield return new WaitForSeconds(2.0f * burlyMen.PauseBetweenBurlyMen());
		}
		
		inputMan.EnableInput();
		// The stacking check runs every frame while input is on or the pause menu is open, and
		// ends when the ending disables input.
		while (inputMan.InputActive || PauseMenu.Active) {
			KeepBarrelsFromStacking();
			yield return null;
		}
	}
	
	// iterate over all pairs of barrels - if any are stacked, increment their movement speed
	void KeepBarrelsFromStacking() {
		// initialize barrel[i] and compare it to every barrel[j] - if they are stacked, bump barrel[i]'s move speed
		for (int i = 0; i < 3; ++i) {
			currentBarrel = barrels[i];
			stackedWithOthers = false;
			for (int j = 0; j < 3; ++j) {
				if (barrels[j] == currentBarrel) {
					continue;
				}
				
				if (Vector2.Distance(barrels[i].Position2D, barrels[j].Position2D) < minDistanceBetweenBarrels + 50.0f) {
					stackedWithOthers = true;

					// Both barrels in the pair are already sped up, so reset barrel i to normal
					// speed. This lets one barrel lead and the other fall back, rather than both
					// racing together.
					if (!Mathf.Approximately(barrelMoveSpeedMultipliers[i], 1.0f) && !Mathf.Approximately(barrelMoveSpeedMultipliers[j], 1.0f)) {
						barrelMoveSpeedMultipliers[i] = 1.0f;
					} else if (Vector2.Distance(barrels[i].Position2D, barrels[j].Position2D) < minDistanceBetweenBarrels && Mathf.Approximately(barrelMoveSpeedMultipliers[i], 1.0f) && Mathf.Approximately(barrelMoveSpeedMultipliers[j], 1.0f)) { // double-check that at least one of the two stacked barrels was moving at maximum speed - otherwise, leapfrogging will occur
						barrelMoveSpeedMultipliers[i] = barrelSpedUpMultiplier;
					}
					
					// Only the first stacked neighbour found affects barrel i on each frame.
					break;
				}
			}
			
			// A barrel with no neighbour inside 150 units always returns to a multiplier of 1.0.
			if (!stackedWithOthers && !Mathf.Approximately(barrelMoveSpeedMultipliers[i], 1.0f)) {
				barrelMoveSpeedMultipliers[i] = 1.0f;
			}
		}
	}
	
	IEnumerator BarrelMovement(Prop barrel, int barrelIndex) {
		Color lightBarrelColorInstance = lightBarrelColor;
		
		while (!endConditionReached) {
			for (int i = 0; i < maelstrom.CurvesLeft.Length; ++i) {
				// Curve 0 is always processed. A later curve that is not visible sends the loop
				// forward to the lowest visible left curve. The -1 makes up for the ++i that
				// follows.
				if (i != 0 && !maelstrom.CurvesLeft[i].IsVisible) { // curve is a portion of the left half that is not visible (there is a small portion at the beginning of the left half that does not usually need to be checked) - skip over it by going back one and jumping to the last visible element in the next loop (computed by maelstrom)
					i = maelstrom.LowestVisibleCurveLeftIndex - 1; // - 1 due to next loop iteration
					yield return null;
					continue;
				}

				Vector2 barrelTarget = (Vector2)maelstrom.CurvesLeft[i].Bounds.max;
				Vector2 rightCurveMin = new Vector2(maelstrom.CurvesRight[i].Bounds.min.x, maelstrom.CurvesRight[i].Bounds.min.y + 10.0f);
				
				while (!barrel.AtPosition(barrelTarget)) {
					// if the barrel is not yet up against the right side of the curve that follows its target, stop at the right side of the curve the barrel is currently on
					if (rightCurveMin.x > barrelTarget.x && barrel.X > maelstrom.CurvesRight[i].Bounds.min.x) {
						barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, rightCurveMin, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime);
					} else if (rightCurveMin.x > barrelTarget.x && barrel.X < barrelTarget.x) {
						barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, barrelTarget, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime); // when the curve ahead gets close enough, do not move to its min x, otherwise game will not recognize a barrel's transition between curves and will not move it to the next one
					} else {
						barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, barrelTarget, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime);
					}
					
					yield return null;
					
					// update barrel's target in the event that the curve moved under it (which can happen due to the speed checking that happens on move input but only affects the left curve)
					barrelTarget.x = maelstrom.CurvesLeft[i].Bounds.max.x;
					rightCurveMin.x = maelstrom.CurvesRight[i].Bounds.min.x;
				}
	
				// parent the barrel to the left half and move it
				barrel.SetParent(maelstrom.LeftHalf.Transform);
				
				barrelTarget = (Vector2)maelstrom.CurvesLeft[i].Bounds.center;
				
				float barrelMoveDistance = Vector2.Distance(barrel.Position2D, barrelTarget);
				
				while (!barrel.AtPosition(barrelTarget)) {
					barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, barrelTarget, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime);
					// The colour goes halfway from default to light over this leg. The fraction
					// runs from 0 to 1 by distance covered. A zero barrelMoveDistance divides by
					// zero here.
					barrel.SetColor(Color.Lerp(defaultBarrelColor, lightBarrelColorInstance, 0.5f * (1.0f - (Vector2.Distance(barrel.Position2D, barrelTarget) / barrelMoveDistance))));
					yield return null;
					
					// update barrel target in event that the curve moves under it
					barrelTarget.x = maelstrom.CurvesLeft[i].Bounds.center.x;
				}
				
				// ensure barrel is exactly its target color in event that something stops before it reaches its target, causing barrel to never be exactly at target position vector
				barrel.SetColor(Color.Lerp(defaultBarrelColor, lightBarrelColorInstance, 0.5f));
				
				// The second leg finishes the fade from whatever colour the barrel actually
				// reached up to full light.
				barrelMoveDistance = Vector2.Distance(barrel.Position2D, maelstrom.LineEdgesLeft[i].Position2D);
				
				Color secondHalfStartColor = barrel.RendererColor;
				
				barrelTarget = maelstrom.LineEdgesLeft[i].Position2D;

				while (!barrel.AtPosition(barrelTarget)) {
					barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, barrelTarget, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime);
					barrel.SetColor(Color.Lerp(secondHalfStartColor, lightBarrelColorInstance, 1.0f - (Vector2.Distance(barrel.Position2D, barrelTarget) / barrelMoveDistance)));
					yield return null;
					barrelTarget.x = maelstrom.LineEdgesLeft[i].X;
				}

				barrel.SetColor(lightBarrelColorInstance);
				
				// end of left side - if there is not another visible left curve (i == 6) or we're at the end of the maelstrom (i == 7), expand instead of moving through to the right side
				if ((i == 6 && !maelstrom.CurvesLeft[i + 1].IsVisible) || i == 7) {
					// More than one barrel can get here, and endConditionReached keeps the expand
					// sequence from starting twice.
					if (!endConditionReached) {
						StartCoroutine(Scene_MaelstromExpand());
					}
					
					break;
				}
				
				// reverse order on right
				barrel.SetParent(barrelsGroup.Transform);
				
				barrelTarget = maelstrom.LineEdgesRight[i].Position2D;
				
				while (!barrel.AtPosition(barrelTarget)) {
					// ensure the barrel lies in between the left and right sides of the maelstrom
					if (barrel.X < maelstrom.LineEdgesLeft[i].X) {
						barrel.X = maelstrom.LineEdgesLeft[i].X;
					} else if (barrel.X > barrelTarget.x) {
						barrel.X = barrelTarget.x;
					} else {
						barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, barrelTarget, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime);
					}

					yield return null;
					barrelTarget.x = maelstrom.LineEdgesRight[i].X;
				}
				
				// Parent to the right half so the barrel follows that half's movement while it
				// descends to the next row.
				barrel.SetParent(maelstrom.RightHalf.Transform);
				
				barrelMoveDistance = Vector2.Distance(barrel.Position2D, maelstrom.CurvesRight[i + 1].Bounds.center);
				barrelTarget = maelstrom.CurvesRight[i + 1].Bounds.center;
				
				while (!barrel.AtPosition(barrelTarget)) {
					barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, barrelTarget, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime);
					// This mirrors the left side. The colour moves halfway back from light toward
					// the default.
					barrel.SetColor(Color.Lerp(lightBarrelColorInstance, defaultBarrelColor, 0.5f * (1.0f - (Vector2.Distance(barrel.Position2D, barrelTarget) / barrelMoveDistance))));
					yield return null;
					barrelTarget.x = maelstrom.CurvesRight[i + 1].Bounds.center.x;
				}
				
				// ensure barrel is exactly its target color in event that something stops before it reaches its target, causing barrel to never be exactly at target position vector
				barrel.SetColor(Color.Lerp(lightBarrelColorInstance, defaultBarrelColor, 0.5f));
				
				barrelMoveDistance = Vector2.Distance(barrel.Position2D, maelstrom.CurvesRight[i + 1].Bounds.min);
				
				secondHalfStartColor = barrel.RendererColor;

				barrelTarget = new Vector2(maelstrom.CurvesRight[i + 1].Bounds.min.x, maelstrom.CurvesRight[i + 1].Bounds.min.y + 10.0f);
				
				while (!barrel.AtPosition(barrelTarget)) {
					barrel.Position2D = Vector2.MoveTowards(barrel.Position2D, barrelTarget, barrelMoveSpeed * barrelMoveSpeedMultipliers[barrelIndex] * Time.deltaTime);
					barrel.SetColor(Color.Lerp(secondHalfStartColor, defaultBarrelColor, 1.0f - (Vector2.Distance(barrel.Position2D, barrelTarget) / barrelMoveDistance)));
					yield return null;
					barrelTarget.x = maelstrom.CurvesRight[i + 1].Bounds.min.x;
				}
				
				barrel.SetColor(defaultBarrelColor);
				barrel.SetParent(barrelsGroup.Transform);
			}
			
			yield return null;
		}
		
		// The fade time is divided by the multiplier, so a sped-up barrel fades faster. For
		// example, 0.1 / 1.15 gives about 0.087 s.
		StartCoroutine(barrel.FadeOut(0.100f / barrelMoveSpeedMultipliers[barrelIndex]));
	}
	
	IEnumerator BubbleMovement(Prop bubble) {
		// The bubble swings between +x and -x around its own local origin. A bubble that starts at
		// x = 0 has a distance of 0, which divides by zero in the lines below.
		float distance = Mathf.Abs(2.0f * bubble.LocalX);
		
		while (true) {
			float destX = -bubble.LocalX;
	
			while (!Mathf.Approximately(bubble.LocalX, destX)) {
				if (!bubblesRising) {
					// Before the bubbles rise they drift at one tenth of the barrel speed with an
					// ease-out curve. While rising they move at full speed and in a straight line.
					float newX = Mathf.MoveTowards(bubble.LocalX, destX, barrelMoveSpeed * DeltaTime * 0.1f);
					float pctComplete = burlyCurves.EaseOut.Evaluate((distance - Mathf.Abs(destX - newX)) / distance);
					bubble.LocalX = Mathf.Lerp(-destX, destX, pctComplete);
				} else {
					float newX = Mathf.MoveTowards(bubble.LocalX, destX, barrelMoveSpeed * DeltaTime);
					float pctComplete = (distance - Mathf.Abs(destX - newX)) / distance;
					bubble.LocalX = Mathf.Lerp(-destX, destX, pctComplete);
				}
				
				yield return null;
			}
		}
	}
	
	void StartBubbles() {
		// Indexing the right bubbles with leftBubbles.Length requires rightBubbles to be at least
		// as long.
		for(int i = 0; i < leftBubbles.Length; ++i) { // left and right bubbles are currently the same size, so left bubbles length works fine, but nice to have flexibility here if needed
			StartCoroutine(BubbleMovement(leftBubbles[i]));
			StartCoroutine(BubbleMovement(rightBubbles[i]));
		}
	}
	
	IEnumerator BubblesRise() {
		bubblesRising = true;
		
		float pctMove = 0.0f;
		float moveTime = 2.0f;
		float elapsedTime = 0.0f;
		float startMoveSpeed = barrelMoveSpeed;
		// Slow the barrels toward 0 over the ease-out curve, and stop once 75% of the slowdown is
		// reached. Only after that do the bubble groups rise 2155 units.
		while (pctMove < 0.75f) {
			elapsedTime += DeltaTime;
			pctMove = burlyCurves.EaseOut.Evaluate(elapsedTime / moveTime);
			
			barrelMoveSpeed = Mathf.Lerp(startMoveSpeed, 0.0f, pctMove);
			
			yield return null;
		}
		
		StartCoroutine(leftBubblesGroup.MoveToLocal(new Vector2(0.0f, 2155.0f), 3.0f, burlyCurves.EaseIn));
		yield return StartCoroutine(rightBubblesGroup.MoveToLocal(new Vector2(0.0f, 2155.0f), 3.0f, burlyCurves.EaseIn));
	}
	
	IEnumerator BarrelRise(Prop barrel, Vector2 riseStartWaypoint, Vector2 riseEndWaypoint) {
		yield return StartCoroutine(barrel.MoveTo(riseStartWaypoint, 2.0f, burlyCurves.EaseInOut));
		yield return StartCoroutine(barrel.MoveTo(riseEndWaypoint, 2.0f, burlyCurves.EaseIn));
	}
	
	// scene entrance - maelstrom
	IEnumerator Scene_MaelstromIntro() {
		if (stateMan.PreviousRoom != "TheDraug") {
			StartCoroutine(mxMan.FadeIn(sfxOpenSeaAmbience, 0.4f, defaultFadeTime));
		}
		daySkyObjects.SetActive(true);
		water.SetToDXState();

		narrativeSun.Alpha = 0.0f;
		
		// required for introduction of burly men
		barrelsGroup.Disable();
		maelstrom.Disable();

		maelstromTopView.Alpha = 0.0f;
		sun.Y = camera.OrthographicSize + sun.Height;
		
		Vector2 sunSunsetWaypoint = new Vector2(sun.X, 192.0f);
		
		burlyMask.PlaceCameraAtWaypoint("Center");
		
		fakeBurlyMen.LocalScale = initialBurlyScale;
		fakeBurlyMen.Position = burlyMen.Position;
		fakeBurlyMen.Z = 10.0f;
		
		// place the fake men at the water surface waypoints
		for (int i = 0; i < 3; ++i) {
			// The fake men copy the surface waypoints by index: 0 steady, 1 brave, 2 hasty.
			fakeBrothersBeard[2 - i].Position2D = burlyWaterSurfaceWaypoints[2 - i];
		}

		fakeSteadyBeard = fakeBrothersBeard[0];
		fakeSteadyBeard.Hide();
		
		fakeBraveBeard = fakeBrothersBeard[1];
		fakeBraveBeard.Hide();
		
		fakeHastyBeard = fakeBrothersBeard[2];
		fakeHastyBeard.Hide();
		
		burlyMask.SetColor(Color.white, false, false);
		burlyMask.returnToCurrentWaypoint = true;
		
		dxOverlay.Z = 500.0f;
		dxOverlay.SetColor(Color.white, false);
	
		StartCoroutine(narrativeSun.Rotate(Vector2.right, 90.0f));
		StartCoroutine(maelstromTopView.Rotate(Vector2.right, 90.0f));
		yield return new WaitForSeconds(1.0f);
		
		StartCoroutine(mxMan.FadeIn(mxMischievousCurrent, 1.75f));
		StartCoroutine(water.TransitionToNormalState(defaultFadeTime));
		yield return StartCoroutine(dxOverlay.FadeOut(defaultFadeTime));
		
		StartCoroutine(PlayerLook());
		
		while (!haveStartedPaddling) {
			yield return null;
		}
		
		float elapsedTime = 0.0f;
		// The opening scene runs for 8 seconds of paddling to the right. Time spent facing left
		// does not count.
		while (elapsedTime < 8.0f) {
			if (burlyMen.FacingRight) {
				elapsedTime += DeltaTime;
			}
			
			yield return null;
		}
		
		while (!burlyMen.FacingRight) {
			yield return null;
		}
		
		burlyMen.CancelIdle();
		
		yield return new WaitForSeconds(1.0f);
		
		float sunsetTime = 16.0f;
		AnimationCurve sunsetCurve = burlyCurves.EaseInOut;
		
		StartCoroutine(sun.MoveTo(sunSunsetWaypoint, sunsetTime, sunsetCurve));
		StartCoroutine(sky.TransitionToColor(sunsetSkyColor, sunsetTime, sunsetCurve));

		fakeSteadyBeard.Show();
		fakeBraveBeard.Show();
		fakeHastyBeard.Show();
		
		fakeSteadyBeard.SetColor(silhouetteColor);
		fakeBraveBeard.SetColor(silhouetteColor);
		fakeHastyBeard.SetColor(silhouetteColor);
		
		fakeSteadyBeard.Alpha = 0.0f;
		fakeBraveBeard.Alpha = 0.0f;
		fakeHastyBeard.Alpha = 0.0f;
		
		// Set the flag and also sync once right away, so the silhouettes are correct before the
		// first LateUpdate.
		syncFakeMenToRealMen = true;
		SyncFakeMenToRealMen();
		
		StartCoroutine(fakeSteadyBeard.FadeIn(sunsetTime, sunsetCurve));
		StartCoroutine(fakeBraveBeard.FadeIn(sunsetTime, sunsetCurve));
		StartCoroutine(fakeHastyBeard.FadeIn(sunsetTime, sunsetCurve));
		
		StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, sunsetTime));
		StartCoroutine(mxMan.FadeIn(sfxOpenSeaNightBarrelAmbience, 0.4f, sunsetTime));

		StartCoroutine(burlyMask.TransitionMaskColor(maskColor, sunsetTime, sunsetCurve));

		// Halfway through the sunset, input is taken away and the camera recentres. The men are
		// turned back to the right if needed.
		yield return new WaitForSeconds(sunsetTime * 0.5f);

		inputMan.DisableInput();
		
		StartCoroutine(burlyMask.PanCameraTo(Vector2.zero, 2.5f));
		
		if (facingLeft) {
			StartCoroutine(TurnRight());
		}
		
		yield return StartCoroutine(sun.WaitForMoveToFinish());
		
		// all ready - start narrative

		StartCoroutine(water.FadeOut(defaultFadeTime, true));
		StartCoroutine(burlyMask.TransitionMaskColor(Color.white, defaultFadeTime, false));
		
		StartCoroutine(narrativeSun.FadeIn(defaultFadeTime));
		dxOverlay.Z = 50.0f;

		yield return StartCoroutine(EnterNarrative());
		
		// ready to disable things for gameplay

		burlyMask.Hide();
		burlyMen.SetAnimatorBool("Walk", false);
		burlyMen.Hide();
		fakeBurlyMen.Disable();
		water.Disable();
		dxMan.SetColor(maskColor);

		StopCoroutine(ieMoveMountains);
		background.Disable();
		
		StartCoroutine(narrativeSun.MoveTo(new Vector2(0.0f, sunSunsetWaypoint.y), 8.0f, burlyCurves.EaseIn));
		StartCoroutine(FadeInSound(sfxWind, narrativeSun.MoveTime, true));
		
		if ((bool)stateMan.VisitedPaths["maelstromExpandLast"]) {
			yield return StartCoroutine(dxMan.Say("MIER_0001"));
			yield return StartCoroutine(dxMan.Say("MIER_0002"));
		} else if ((bool)stateMan.VisitedPaths["maelstromCollapseLast"]) {
			yield return StartCoroutine(dxMan.Say("MICR_0001"));
			yield return StartCoroutine(dxMan.Say("MICR_0002"));
		} else {
			yield return StartCoroutine(dxMan.Say("MAIN_0001"));
			yield return StartCoroutine(dxMan.Say("MAIN_0002"));
			yield return StartCoroutine(dxMan.Say("MAIN_0003"));
			yield return StartCoroutine(dxMan.Say("MAIN_0004"));
			yield return StartCoroutine(dxMan.Say("MAIN_0005"));
			yield return StartCoroutine(dxMan.Say("MAIN_0006"));
		}

		yield return StartCoroutine(narrativeSun.WaitForMoveToFinish());

		StartCoroutine(mxMan.FadeOut(mxMischievousCurrent, 2.0f));
		mxMan.Play(mxMaelstromRevealAndLoop, false);
		
		ieWatchIntroMusic = WatchMaelstromIntroMusic();
		StartCoroutine(ieWatchIntroMusic);
		
		StartCoroutine(FadeOutSound(2.0f));
		StartCoroutine(mxMan.FadeIn(sfxMaelstromAbove, maelstromSoundVolume, 2.0f));

		StartCoroutine(narrativeSun.FadeOut(2.0f));
		StartCoroutine(maelstromTopView.FadeIn(2.0f));
		yield return StartCoroutine(dxOverlay.TransitionToColor(maelstromTopBGColor, 2.0f));
		dxMan.SetColor(Color.white);
		
		elapsedTime = 0.0f;
		float pctTransition = 0.0f;
		float rampLength = 5.0f;
		float startRotationSpeed = maelstromTopView.RotationSpeed;
		float destRotationSpeed = 200.0f;
				
		// The top view's spin speed ramps linearly up to 200 over 5 seconds.
		while (pctTransition < 1.0f) {
			elapsedTime += Time.deltaTime; 
			pctTransition = elapsedTime / rampLength;

			maelstromTopView.RotationSpeed = Mathf.Lerp(startRotationSpeed, destRotationSpeed, pctTransition);
			yield return null;
		}
		
		if (!(bool)stateMan.VisitedPaths["maelstromExpandLast"] && !(bool)stateMan.VisitedPaths["maelstromCollapseLast"]) {
			yield return StartCoroutine(dxMan.Say("MAIN_0007"));
		}
		yield return StartCoroutine(maelstromTopView.FadeOut(defaultFadeTime));
		
		if ((bool)stateMan.VisitedPaths["maelstromExpandLast"]) {
			yield return StartCoroutine(dxMan.Say("MIER_0003", true));
		} else if ((bool)stateMan.VisitedPaths["maelstromCollapseLast"]) {
			yield return StartCoroutine(dxMan.Say("MICR_0003", true));
		} else {
			yield return StartCoroutine(dxMan.Say("MAIN_0008", true));
		}

		ResolutionUpdate();
		camera.UpdateEvents.Add(ResolutionUpdate);
		daySkyObjects.SetActive(false);
		
		maelstrom.Enable();
		sky.SetColor(maelstromBGColor);
		
		StartBubbles();
		StartCoroutine(mxMan.FadeOut(sfxOpenSeaNightBarrelAmbience, defaultFadeTime));
		StartCoroutine(mxMan.FadeOut(sfxMaelstromAbove, defaultFadeTime));
		StartCoroutine(mxMan.FadeIn(sfxMaelstromBelow, maelstromSoundVolume, defaultFadeTime * 2.0f));
		mxMan.Play(sfxMaelstromContracted, 0.0f);
		
		StartCoroutine(MaelstromControl());
		yield return StartCoroutine(ExitNarrative());
	}
	
	void StopBarrelMovement() {
		for (int i = 0; i < 3; ++i) {
			if (ieBarrelMovement[i] != null) {
				StopCoroutine(ieBarrelMovement[i]);
				ieBarrelMovement[i] = null;
			}
		}
	}
	
	// keeps track of how far the music has played - will capture remaining time of the maelstrom's looping sound and start playing it after, which means the two clips will sound like a much more seamless piece of music
	IEnumerator WatchMaelstromIntroMusic() {
		AudioSource introMusicChannel = mxMan.GetChannel(mxMaelstromRevealAndLoop);
		// This is null when the track is no longer playing on a channel. In that case the loop
		// starts right away.
		if (introMusicChannel != null) { // will be null if track has been stopped
			float timeRemaining;
			
			// Poll the reveal track until fewer than about four frames remain. The loop clip is
			// then scheduled on the DSP clock for the exact end time, so the two clips join
			// without a gap.
			do {
				yield return null;
				timeRemaining = mxMaelstromRevealAndLoop.length - introMusicChannel.time;
			} while (timeRemaining > 4.0f * DeltaTime);

			mxMan.PlayScheduled(mxMaelstromLoop, (float)AudioSettings.dspTime + timeRemaining, true);
			yield return new WaitForSeconds(timeRemaining);
		} else {
			mxMan.Play(mxMaelstromLoop);
		}
		
		introMusicFinished = true;
		yield return null;
	}
	
	// collapse sequence
	IEnumerator Scene_MaelstromCollapse() {
		inputMan.DisableInput();
		
		Vector2[] barrelRisenWaypoints = { new Vector2(-250.0f, 800.0f), new Vector2(-0.0f, 800.0f), new Vector2(250.0f, 800.0f) };
		
		StopBarrelMovement();
		
		Vector2[] currBarrelPositions = new Vector2[3];
		
		for (int i = 0; i < 3; ++i) {
			// Every barrel first sinks 100 to 200 units below where it stopped, then rises. The
			// offset is random, so each run looks slightly different.
			currBarrelPositions[i] = new Vector2(barrels[i].X, barrels[i].Y + Random.Range(-200.0f, -100.0f));
		}
		
		int[] barrelOrder;
		
		if (barrels[0].X < barrels[1].X && barrels[0].X < barrels[2].X) {
			barrelOrder = (barrels[1].X < barrels[2].X) ? new int[] { 0, 1, 2 } : new int[] { 0, 2, 1 };
		} else if (barrels[1].X < barrels[0].X && barrels[1].X < barrels[2].X) {
			barrelOrder = (barrels[0].X < barrels[2].X) ? new int[] { 1, 0, 2 } : new int[] { 1, 2, 0 };
		} else {
			barrelOrder = (barrels[0].X < barrels[1].X) ? new int[] { 2, 0, 1 } : new int[] { 2, 1, 0 };
		}
		
		mxMan.Play(mxMaelstromCollapse, false);
		
		// If the reveal track is still playing, stop the watcher so it cannot schedule the loop
		// after the ending has begun, and fade the reveal out. Otherwise the loop is what is
		// playing.
		if (ieWatchIntroMusic != null && !introMusicFinished) {
			StopCoroutine(ieWatchIntroMusic);
			ieWatchIntroMusic = null;
			StartCoroutine(mxMan.FadeOut(mxMaelstromRevealAndLoop, 1.0f));
		} else {
			StartCoroutine(mxMan.FadeOut(mxMaelstromLoop, 1.0f));
		}
		
		for (int i = 0; i < barrels.Length; ++i) {
			StartCoroutine(barrels[i].TransitionToColor(defaultBarrelColor, 2.0f));
		}
		
		// The leftmost and rightmost barrels cross over as they rise. The leftmost starts from the
		// rightmost barrel's sunken position and ends at the right risen waypoint, and the reverse
		// holds for the other. The middle barrel rises from x = 0 at its current height.
		StartCoroutine(BarrelRise(barrels[barrelOrder[0]], currBarrelPositions[barrelOrder[2]], barrelRisenWaypoints[2]));
		StartCoroutine(BarrelRise(barrels[barrelOrder[2]], currBarrelPositions[barrelOrder[0]], barrelRisenWaypoints[0]));
		StartCoroutine(BarrelRise(barrels[barrelOrder[1]], new Vector2(0.0f, barrels[barrelOrder[1]].Y), barrelRisenWaypoints[1]));

		StartCoroutine(BubblesRise());
		StartCoroutine(mxMan.FadeOut(sfxMaelstromContracted, 4.0f));
		StartCoroutine(FadeInSound(sfxBubblesRising, 1.0f));
		
		if (!(bool)stateMan.VisitedPaths["maelstromCollapse"]) {
			yield return StartCoroutine(dxMan.Say("MACL_0001", true));
		}
		
		while (barrels[0].IsMoving || barrels[1].IsMoving || barrels[2].IsMoving) {
			yield return null;
		}
		
		while (mxMan.IsPlayingClip(mxMaelstromCollapse)) {
			yield return null;
		}
		
		mxMan.EmptyChannel(mxMaelstromCollapse);
		mxMan.EmptyChannel(mxMaelstromRevealAndLoop);
		mxMan.EmptyChannel(mxMaelstromLoop);
		
		StartCoroutine(FadeOutSound(2.0f));
		
		yield return StartCoroutine(burlyMask.FadeInFullScreenColor(maskColor, 2.0f));
		yield return new WaitForSeconds(2.0f);
		
		mxMan.Play(mxNight);
		
		SendAnalyticsEvent(false);
		
		// The "Last" flags are written as an exclusive pair, and the next intro picks its
		// narration from them. The collapse analytics event is sent before the flags change, so
		// "previously collapsed" reflects earlier runs only.
		stateMan.VisitedPaths["maelstromCollapse"] = true;
		stateMan.VisitedPaths["maelstromCollapseLast"] = true;
		stateMan.VisitedPaths["maelstromExpandLast"] = false;
		stateMan.VisitedScenes["TheMaelstrom"] = true;

		stateMan.SetValue("SjoormEncounter", "aboveBarrelsFromMaelstrom", true);
    	stateMan.LoadAndActivateRoom("Sjoorm Encounter");
	}
	
	IEnumerator Scene_MaelstromExpand() {
		inputMan.DisableInput();
		
		// Set this here as well, because the sequence can be started from a barrel coroutine while
		// the maelstrom control loop is still running.
		endConditionReached = true;
		mxMan.Play(mxMaelstromExpand, false);
		
		// This matches the collapse sequence. The music that is currently audible fades out and
		// the pending loop is cancelled.
		if (ieWatchIntroMusic != null && !introMusicFinished) {
			StopCoroutine(ieWatchIntroMusic);
			ieWatchIntroMusic = null;
			StartCoroutine(mxMan.FadeOut(mxMaelstromRevealAndLoop, 1.0f));
		} else {
			StartCoroutine(mxMan.FadeOut(mxMaelstromLoop, 1.0f));
		}
		
		underwaterOverlayFG.Enable();
		underwaterOverlayBG.Enable();
		
		Volume = 1.0f;
		PlayAudioClip(sfxBarrelsSinking);

		StartCoroutine(underwaterOverlayFG.FadeTo(0.5f, 2.0f));
		StartCoroutine(mxMan.FadeOut(sfxMaelstromBelow, 2.0f));
		StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, 2.0f));
		yield return StartCoroutine(underwaterOverlayBG.FadeIn(2.0f));
		
		StopBarrelMovement();
		
		maelstrom.Disable();
		
		barrelsGroup.Disable();
		
		if (!(bool)stateMan.VisitedPaths["maelstromExpand"]) {
			// A maelstrom that never widened gets a different first-time line than one the player
			// widened.
			if (maelstrom.PercentageTraveledTowardWide > 0.0f) {
				StartCoroutine(dxMan.Say("MAEX_0001", true));
			} else {
				StartCoroutine(dxMan.Say("MINA_0001", true));
			}
		
			yield return StartCoroutine(dxMan.WaitForFadeOut());
		}
		
		while (mxMan.IsPlayingClip(mxMaelstromExpand)) {
			yield return null;
		}
		
		mxMan.EmptyChannel(mxMaelstromExpand);
		mxMan.EmptyChannel(mxMaelstromRevealAndLoop);
		mxMan.EmptyChannel(mxMaelstromLoop);
		StartCoroutine(FadeOutSound(2.0f, true));
		mxMan.Play(mxUnderwater);
		
		yield return StartCoroutine(dxMan.WaitForLineToFinish());
		while (IsPlayingAudio) {
			yield return null;
		}
		
		mxMan.EmptyChannel(sfxMaelstromContracted);
		
		SendAnalyticsEvent(true);
		
		stateMan.VisitedPaths["maelstromExpand"] = true;
		stateMan.VisitedPaths["maelstromExpandLast"] = true;
		stateMan.VisitedPaths["maelstromCollapseLast"] = false;
		stateMan.VisitedScenes["TheMaelstrom"] = true;
		
		stateMan.SetValue("SjoormEncounter", "belowMaelstrom", true);
		stateMan.LoadAndActivateRoom("Sjoorm Encounter");
	}
}
