/*
 * Runs a storm-at-sea room in which a scripted intro fades the scene from sunset to storm. It then
 * hands control to a per-frame loop: dragging either mask half moves a two-part shield, and
 * mermaids rise or dive depending on whether they sit inside the shield's bounds. The loop ends in
 * one of two ways: a collapsed shield starts the sinking scene, and the camera passing a point set
 * by the fifth mermaid starts the dive scene. Both endings record the path taken, send an
 * analytics event and load the "Sjoorm Encounter" room. The shared endConditionReached flag stops
 * the loop. Music watcher coroutines chain intro clips into loops and set flags that the endings
 * read to decide which channel to fade.
 */
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using BurlyUtilitiesNamespace;

// Most burly men code uses zero-z local coordinates with respect to any parent gameobject.

public partial class TheMermaids : Room
{
#region Fields
/// <summary>
/// Inspector switch read only by DebugOptions in test builds, where a true value is copied into
/// room state so the intro is skipped.
/// </summary>
[SerializeField] bool introComplete;

/// <summary>
/// Play-view sea, shown while the player controls the shield; narrativeWater replaces it whenever a
/// narrative section fades in.
/// </summary>
[SerializeField] SeaWater water;
[SerializeField] SeaWater narrativeWater;
/// <summary>
/// Faded out at the start of the intro and faded back in as the storm colors arrive.
/// </summary>
[SerializeField] Prop depthGradient;

[SerializeField] Boat boat;
/// <summary>
/// Indexed up to 5 in the code, so the array must hold at least six mermaids.
/// </summary>
[SerializeField] Mermaid[] mermaids;
[SerializeField] Shield shield;

[SerializeField] RainStorm storm;
[SerializeField] Prop stormClouds;
[SerializeField] GameObject fog;

/// <summary>
/// Enabled and slid to the origin only at the splash in the dive ending.
/// </summary>
[SerializeField] Prop underwaterOverlay;

/// <summary>
/// Storm palette reached at the end of the intro; stormyMaskColor also colors the dialogue overlay
/// and the mask.
/// </summary>
[SerializeField] Color sunsetSkyColor;
[SerializeField] Color stormCloudsColor;
[SerializeField] Color stormySkyColor;
[SerializeField] Color stormyWaterColor;
[SerializeField] Color stormyMaskColor;

/// <summary>
/// Palettes alternated by the two lightning phases, with separate water and boat colors for the
/// sinking version.
/// </summary>
[SerializeField] Color lightningSkyWaterColor;
[SerializeField] Color lightningTwoCloudsColor;
[SerializeField] Color lightningTwoSkyColor;
[SerializeField] Color lightningTwoWaterColor;
[SerializeField] Color lightningSinkWaterColor;
[SerializeField] Color lightningSinkBoatColor;

// Sound effects.
[SerializeField] AudioClip sfxOpenSeaAmbience;
/// <summary>
/// PlayRandomSound picks one of these for each lightning flash.
/// </summary>
[SerializeField] AudioClip[] sfxLightning;
[SerializeField] AudioClip sfxLargeSplash;
[SerializeField] AudioClip sfxOpenSeaNightBarrelAmbience;
[SerializeField] AudioClip sfxOpenSeaSjoormAmbience;
[SerializeField] AudioClip sfxUnderwaterAmbience;

// Music.
[SerializeField] AudioClip mxStormcloudsForm;
[SerializeField] AudioClip mxStormcloudsNarrative;
/// <summary>
/// Played once as the intro music; WatchMermaidRevealMusic schedules mxMermaidsLoop to follow it
/// without a gap.
/// </summary>
[SerializeField] AudioClip mxMermaidsRevealAndLoop;
[SerializeField] AudioClip mxMermaidsLoop;
[SerializeField] AudioClip mxBoatSinking;

/// <summary>
/// Same pairing as the reveal clip: WatchWomenfolkInWaterMusic hands off to mxWomenfolkSustain near
/// the end.
/// </summary>
[SerializeField] AudioClip mxWomenfolkInWaterAndSustain;
[SerializeField] AudioClip mxWomenfolkSustain;

[SerializeField] AudioClip mxDive;

[SerializeField] AudioClip mxNight;
[SerializeField] AudioClip mxUnderwater;


/// <summary>
/// Cached from burlyMen in Start before the group is hidden; it appears only in the dive ending.
/// </summary>
Actor hastyBeard;

/// <summary>
/// Set by either ending; ShieldControl checks it at the top of each frame and stops once it is
/// true.
/// </summary>
bool endConditionReached;

/// <summary>
/// True when either ending was reached in an earlier cycle; selects the replay dialogue in the
/// intro.
/// </summary>
bool hasPreviouslyVisitedMermaids;

/// <summary>
/// Set by the watchers once their loop clip has taken over, so an ending knows whether to fade the
/// intro clip or the loop clip.
/// </summary>
bool mermaidRevealMusicFinished;
bool womenfolkInWaterMusicFinished;

/// <summary>
/// Kept so an ending can stop a watcher before it schedules its loop clip.
/// </summary>
IEnumerator ieWatchMermaidRevealMusic;
IEnumerator ieWatchWomenfolkInWaterMusic;

/// <summary>
/// Start adds the first mermaid's width, so a width of 120 makes this 400.
/// </summary>
float distanceBetweenMermaids = 280f;

/// <summary>
/// Captured in Start before any recoloring, so each lightning flash can restore the clouds to it.
/// </summary>
Color stormCloudsDefaultColor;

/// <summary>
/// World-space x of the shield's bounds, recomputed every frame in SwimInOutMermaids.
/// </summary>
float shieldRightHalfX;
float shieldLeftHalfX;

/// <summary>
/// Reused for the UI-to-world conversion; only x is written, so y stays 0.
/// </summary>
Vector2 shieldRightHalfUIPoint = Vector2.zero;
Vector2 shieldLeftHalfUIPoint = Vector2.zero;

#endregion


protected override void Start()
{
  base.Start();

  // Uses the first mermaid's width as the width of every mermaid.
  distanceBetweenMermaids += mermaids[0].Width;

  // Slower camera movement.
  camera.MoveSpeed *= 0.5f;
  // Set after the halving, so the boat keeps pace with the slower camera when both pan in the dive
  // ending.
  boat.MoveSpeed = camera.MoveSpeed;

  boat.Water.Alpha = 0f;

  // Must run before any color change so the stored value is the prefab's own cloud color.
  stormCloudsDefaultColor = stormClouds.RendererColor;

  dxOverlay.SetColor(stormyMaskColor, true);

  // The reference is taken before Hide so the dive scene can show this one actor later.
  hastyBeard = burlyMen.HastyBeard;
  burlyMen.Hide();
    
  // Called once now so risen-less mermaids start below the view before the first camera update
  // fires; the registration then keeps them there as the UI camera size changes.
  MermaidPositionUpdate();
  camera.UpdateEvents.Add(MermaidPositionUpdate);

  // Play-mode mask settings: touches are still captured for ShieldControl to read through
  // CapturedTouch and DragDistance, but the mask moves neither the men nor the camera. The intro
  // overrides these and restores them at its end.
  burlyMask.controllingBurlyMen = false;
  burlyMask.controllingCamera = false;
  burlyMask.processTouchButDisableDrag = true;
}


protected override void OnEnter()
{
  base.OnEnter();
  // Debug overrides apply only in test builds, and before introComplete is read below.
  if (burlyEngine.TestBuild)
    DebugOptions();

  // Reaching either ending before counts as a previous visit.
  if ((bool)stateMan.VisitedPaths["mermaidsDive"] || (bool)stateMan.VisitedPaths["mermaidsBoatSink"])
    hasPreviouslyVisitedMermaids = true;

  // Hidden until EnterNarrative fades it in.
  narrativeWater.Alpha = 0f;
  // On a first visit the intro builds the scene over time. Otherwise the else branch sets the
  // intro's end state at once: storm colors, rain, a hidden cave mask, mermaids 0 and 2 risen with
  // 1 below, loop music, and the shield control loop.
  if (!(bool)roomState["introComplete"])
    StartCoroutine( Scene_StormIntro() );
  else
  {
    stormClouds.SetColor(stormCloudsColor);

    storm.Alpha = 0.75f;
    storm.RainGradient.Alpha = 0.87f;
    storm.StartRainfall();
    StartCoroutine(storm.StartRainAudio(false));

    camera.SetColor(stormySkyColor);

 		depthGradient.Alpha = 1f;
    water.Water.SetColor(stormyWaterColor, false);
		water.WaterColor = stormyWaterColor;

    boat.SetSilhouette();

    burlyMask.SetShape(BurlyMask.MaskType.Cave);
    burlyMask.SetColor(stormyMaskColor);
    burlyMask.Hide();

    // Mermaid 1 is set below the waterline here, unlike at the end of the intro, where all three
    // have risen.
    mermaids[0].SetRisen(true);
    mermaids[1].SetRisen(false);
    mermaids[2].SetRisen(true);
    
    StartCoroutine( mxMan.FadeIn(mxMermaidsLoop, 1f, true) );
    StartCoroutine( ShieldControl() );
  }
  // Skipping this when the clip is already playing avoids restarting the ambience on re-entry.
  if (!mxMan.IsPlayingClip(sfxOpenSeaAmbience))
    StartCoroutine( mxMan.FadeIn(sfxOpenSeaAmbience, 0.3f, defaultFadeTime, true) );
}


protected override void OnExit()
{
  base.OnExit();
  // Removing ShieldPositionUpdate here also covers an exit before the intro removes it.
  camera.UpdateEvents.Remove(ShieldPositionUpdate);
  camera.UpdateEvents.Remove(MermaidPositionUpdate);
}


void DebugOptions()
{
	// Only a true value is written, so a false inspector value leaves the stored state unchanged.
	if (introComplete) roomState["introComplete"] = introComplete;
}


void SendAnalyticsEvent(bool mermaidDive = false)
{
  // The two "ThisCycle" flags are always complements, so the default call reports a boat sink.
  // Both endings call this before setting their VisitedPaths entry, so the "previously" fields
  // describe earlier cycles only.
  analyticsEventData = new Dictionary<string, object>
  {
    {"mermaidDiveThisCycle", mermaidDive},
    {"boatSinkThisCycle", !mermaidDive},
    {"previouslyMermaidDiveTroll", stateMan.GetValue("VisitedPaths", "mermaidsDive")},
    {"previouslyBoatSinkTroll", stateMan.GetValue("VisitedPaths", "mermaidsBoatSink")}
  };
  stateMan.AnalyticsEvent("finishedTheMermaids", analyticsEventData);
}


void StartMusic()
{
}


protected override IEnumerator EnterNarrative()
{
  // Swaps the play-view layers for the narrative layers. These fades are started without waiting
  // and run alongside the awaited base transition.
  StartCoroutine( boat.FadeOutDetails(defaultFadeTime) );
  StartCoroutine( depthGradient.FadeOut(defaultFadeTime) );
  StartCoroutine( narrativeWater.FadeIn(defaultFadeTime) );
  StartCoroutine( water.FadeOut(defaultFadeTime) );

  yield return StartCoroutine(base.EnterNarrative());
}


protected override IEnumerator ExitNarrative()
{
  // Reverse of EnterNarrative: restores the play-view layers while the base transition runs.
  StartCoroutine( boat.FadeInDetails(defaultFadeTime) );
  StartCoroutine( depthGradient.FadeIn(defaultFadeTime) );
  StartCoroutine( narrativeWater.FadeOut(defaultFadeTime) );
  StartCoroutine( water.FadeIn(defaultFadeTime) );

  yield return StartCoroutine(base.ExitNarrative());
}


void ShieldPositionUpdate()
{
  // Holds both halves at twice the UI camera's orthographic size below the origin, so a size of
  // 384 gives y -768. Registered as a camera update event during the intro, so the position
  // follows any change in that size.
  shield.LeftHalf.Y = -2f * uiCamera.OrthographicSize;
  shield.RightHalf.Y = shield.LeftHalf.Y;
}


void MermaidPositionUpdate()
{
  // DiveY is shared by all mermaids: the bottom of the UI view minus half of mermaid 0's height. A
  // size of 384 and a y extent of 100 give -484.
  Mermaid.DiveY = -uiCamera.OrthographicSize - mermaids[0].Extents.y;

  for (int m = 0; m < mermaids.Length; m++)
  {
    // Only mermaids that have not risen are snapped, so risen ones keep their positions.
    if (!mermaids[m].HasRisen)
      mermaids[m].Y = Mermaid.DiveY;
  }
}


IEnumerator ShieldControl()
{
  // Cache MaskHalf references locally (for clarity).
  MaskHalf leftMask = burlyMask.MaskLeft;
  MaskHalf rightMask = burlyMask.MaskRight;
  shield.Setup(leftMask, rightMask); // This has to be after storm.Setup().

  // Latches when a captured touch began on either mask half, and stays set until the touch is no
  // longer captured.
  bool shieldCapturedTouch = false;

  inputMan.EnableInput();
  while (!endConditionReached)
  {
    if (inputMan.InputActive)
    {
      if (burlyMask.CapturedTouch)
      {
        // The touched half is checked only while the latch is clear, so a drag that slides onto
        // other areas keeps moving the shield.
        if (!shieldCapturedTouch)
        {
          if (burlyMask.TouchedMask == leftMask)
            shieldCapturedTouch = true;
          else if (burlyMask.TouchedMask == rightMask)
            shieldCapturedTouch = true;
        }

        // Only Moved phases drag the shield, by the mask's reported drag distance.
        if (shieldCapturedTouch && inputMan.InputPhase == TouchPhase.Moved)
          shield.MoveBy(burlyMask.DragDistance);
      }
      else if (shieldCapturedTouch || inputMan.InputPhase == TouchPhase.Ended)
      {
        // Releasing a latched drag, or any ended touch, clears the latch and lets the shield
        // spring back.
        shieldCapturedTouch = false;
        shield.ReturnToNeutral();
      }

      // Collapse is checked first. The flag is set before the sinking scene starts, so the loop
      // exits on its next iteration. The dive ending fires once the camera x passes mermaid 4's x
      // minus the right mask's maximum x offset.
      if (shield.IsCollapsed)
      {
        endConditionReached = true;
        StartCoroutine( Scene_SinkingEscape() );
      }
      else if (camera.X > mermaids[4].X - burlyMask.MaskRight.MaxPosition.x)
        StartCoroutine( Scene_MermaidDive() );
    }

    // Runs every frame, even while input is inactive.
    SwimInOutMermaids();
    
    yield return null;
  }
}


void SwimInOutMermaids()
{
  // This is annoying, but converting burly shield positions to world unity units is a pain in the ass.
  shieldLeftHalfUIPoint.x = shield.LeftBound;
  // Bounds are converted at y 0; only the resulting world x is kept.
  shieldLeftHalfX = camera.ConvertFromUIPoint(shieldLeftHalfUIPoint).x;
  shieldRightHalfUIPoint.x = shield.RightBound;
  shieldRightHalfX = camera.ConvertFromUIPoint(shieldRightHalfUIPoint).x;
  for (int m = 0; m < mermaids.Length; m++)
  {
    // Uses a 140-unit margin: a risen mermaid dives unless it sits at least 140 inside both
    // bounds, and a submerged one rises only when strictly more than 140 inside. With bounds
    // 0..1000, a mermaid spanning 100..300 dives (100-140 = -40 < 0), while one spanning 200..400
    // rises.
    if (mermaids[m].HasRisen)
    {
      // Dive if outside selection bounds.
      if (mermaids[m].Bounds.min.x - 140f < (shieldLeftHalfX) || mermaids[m].Bounds.max.x + 140f > (shieldRightHalfX))
        StartCoroutine( mermaids[m].Dive() );
    }
    else
    {
      // Rise if descended and between selection bounds.
      if (mermaids[m].Bounds.min.x - 140f > (shieldLeftHalfX) && mermaids[m].Bounds.max.x + 140f < (shieldRightHalfX))
        StartCoroutine( mermaids[m].Rise(m == 0 || m == 5) );
    }
  }
  // Special cases for 3 mermaid positions.
  if (mermaids[2].AtHighWaypoint && mermaids[3].HasRisen)
    StartCoroutine(mermaids[2].Rise(false));
  else if (mermaids[2].HasRisen && !mermaids[2].AtHighWaypoint && !mermaids[3].HasRisen)
    StartCoroutine(mermaids[2].Rise(true));
	if (mermaids[3].HasRisen && !mermaids[3].AtHighWaypoint && !mermaids[2].HasRisen)
		StartCoroutine(mermaids[3].Rise(true));
}


void LightningPartOneColors(bool sinkNarrative = false)
{
  // textColor comes from the base room and is used for both the storm and the boat's lightning
  // silhouette.
  storm.SetColor(textColor);
  boat.SetLightningSilhouette();
  boat.SetLightningSilhouetteColor(textColor);
  storm.SwitchToRainGradient();
  
  // The sea view recolors the play water, clouds, sky and fog, and hides the rain gradient. The
  // sinking view recolors narrativeWater and the dialogue overlay, and scales the rain gradient.
  if (!sinkNarrative)
  {
    water.Water.SetColor(lightningSkyWaterColor, true);
    water.WaterColor = stormyWaterColor;
    water.SetWaveColor(stormySkyColor);
    stormClouds.SetColor(stormySkyColor);
    fog.SetActive(true);
    camera.SetColor(lightningSkyWaterColor);
    storm.RainGradient.Alpha = 0f;
  }
  else
  {
    narrativeWater.Water.SetColor(lightningSkyWaterColor, true);
    narrativeWater.Water.Alpha = 0.5f;
    // Part two moves this layer to z 30, so the two phases also swap its depth.
    narrativeWater.Water.Z = 0.5f;
    narrativeWater.SetWaveColor(lightningSinkWaterColor);
    // Multiplies rather than sets the alpha. Because part two resets it to 0.87, each part-one
    // call in a sinking flash leaves about 0.58.
    storm.RainGradient.Alpha *= 0.667f;
    dxOverlay.SetColor(lightningSkyWaterColor, false);
  }
}


void LightningPartTwoColors(bool sinkNarrative = false)
{
  // Part two is shared by both views: a white storm, the lightning gradient and a rain gradient at
  // 0.87.
  storm.SetColor(Color.white);
  storm.SwitchToLightningGradient();
  storm.RainGradient.Alpha = 0.87f;

  if (!sinkNarrative)
  {
    boat.SetLightningSilhouetteColor(stormySkyColor);
    water.Water.SetColor(lightningTwoWaterColor, true);
    water.SetWaveColor(Color.white);
    stormClouds.SetColor(lightningTwoCloudsColor);
    fog.SetActive(false);
    camera.SetColor(lightningTwoSkyColor);
  }
  else
  {
    boat.SetLightningSilhouetteColor(lightningSinkBoatColor);
    narrativeWater.Water.SetColor(lightningSinkWaterColor, true);
    narrativeWater.Water.Alpha = 0.5f;
    narrativeWater.Water.Z = 30f;
    dxOverlay.SetColor(lightningSinkWaterColor, false);
  }
}


/// <summary>
/// Every transition uses the same duration, so waiting on the last one waits for the whole restore.
/// The sea view restores the water to water.WaterColor, which the intro sets to stormyWaterColor.
/// </summary>
IEnumerator TransitionToStormDefaultColors(float transTime, bool sinkNarrative = false)
{
  StartCoroutine(storm.TransitionToColor(Color.white, transTime));
  StartCoroutine(boat.FadeOutLightningSilhouette(transTime));
  if (!sinkNarrative)
  {
    StartCoroutine(water.Water.TransitionToColor(water.WaterColor, transTime));
    StartCoroutine(stormClouds.TransitionToColor(stormCloudsDefaultColor, transTime));
    StartCoroutine(camera.TransitionToColor(stormySkyColor, transTime));
    yield return StartCoroutine(storm.RainGradient.FadeTo(0.87f, transTime));
  }
  else
  {
    StartCoroutine(narrativeWater.Water.TransitionToColor(narrativeWater.WaterColor, transTime));
    yield return StartCoroutine(dxOverlay.TransitionToColor(stormyMaskColor, transTime));
  }
}


IEnumerator LightningFlash(bool sinkNarrative = false)
{
  // Five alternating phases hold for 0.0667, 0.1333, 0.0667, 0.0667 and 0.1333 seconds, followed
  // by a 0.1 second restore, about 0.57 seconds in all.
  PlayRandomSound(sfxLightning);

  LightningPartOneColors(sinkNarrative);
  yield return new WaitForSeconds(0.0667f);
  LightningPartTwoColors(sinkNarrative);
  yield return new WaitForSeconds(0.1333f);

  LightningPartOneColors(sinkNarrative);
  yield return new WaitForSeconds(0.0667f);
  LightningPartTwoColors(sinkNarrative);
  yield return new WaitForSeconds(0.0667f);

  LightningPartOneColors(sinkNarrative);
  yield return new WaitForSeconds(0.1333f);

  yield return StartCoroutine(TransitionToStormDefaultColors(0.1f, sinkNarrative));
}


IEnumerator LightningTest()
{
  // Repeats flashes with one second between them and never ends by itself; it stops only if the
  // coroutine is stopped.
  while (true)
  {
    yield return StartCoroutine(LightningFlash());
    yield return new WaitForSeconds(1f);
  }
}


IEnumerator WatchMermaidRevealMusic()
{
  // A null channel means the reveal clip is not playing, so the loop starts at once.
  var mermaidRevealChannel = mxMan.GetChannel(mxMermaidsRevealAndLoop);
  if (mermaidRevealChannel != null)
  {
    float timeRemaining;
    do
    {
      // Yields before sampling, so the channel time is read after at least one frame of playback.
      yield return null;
      timeRemaining = mxMermaidsRevealAndLoop.length - mermaidRevealChannel.time;
    } while (timeRemaining > 4f * DeltaTime);

    mxMan.PlayScheduled(mxMermaidsLoop, (float)AudioSettings.dspTime + timeRemaining, true);
    yield return new WaitForSeconds(timeRemaining);
  }
  else
    mxMan.Play(mxMermaidsLoop, true);

  // Set only after the handoff time has passed, which is when the endings should switch to fading
  // the loop clip.
  mermaidRevealMusicFinished = true;
  yield return null;
}


/// <summary>
/// Same polling and handoff as WatchMermaidRevealMusic, applied to the women-in-water clip and its
/// sustain loop.
/// </summary>
IEnumerator WatchWomenfolkInWaterMusic()
{
  var womenfolkInWaterChannel = mxMan.GetChannel(mxWomenfolkInWaterAndSustain);
  if (womenfolkInWaterChannel != null)
  {
    float timeRemaining;
    do
    {
      yield return null;
      timeRemaining = mxWomenfolkInWaterAndSustain.length - womenfolkInWaterChannel.time;
    } while (timeRemaining > 4f * DeltaTime);

    mxMan.PlayScheduled(mxWomenfolkSustain, (float)AudioSettings.dspTime + timeRemaining, true);
    yield return new WaitForSeconds(timeRemaining);
  }
  else
    mxMan.Play(mxWomenfolkSustain, true);

  womenfolkInWaterMusicFinished = true;
  yield return null;
}


IEnumerator RotateCursorDuringIntro()
{
  // Ends once input is disabled, which the intro does after the storm colors finish.
  while (inputMan.InputActive)
  {
    if (inputMan.IsBeingTouched && !camera.IsMoving)
    {
      // Turns the cursor by the camera's per-frame move distance while the right mask half is held
      // near its maximum and the camera is still.
      if (burlyMask.MaskRight.NearMax && burlyMask.TouchedMask == burlyMask.MaskRight)
        BurlyCursor.Rotate(camera.MoveSpeed * Time.deltaTime);
    }
    yield return null;
  }
}


IEnumerator Scene_StormIntro()
{
  // Intro mask settings: the mask drives the camera and may peek past bounds, while the camera
  // bounds are collapsed to the origin.
  burlyMask.controllingBurlyMen = false;
  burlyMask.controllingCamera = true;
  burlyMask.processTouchButDisableDrag = false;
  burlyMask.peekPastBounds = true;
  camera.SetBounds(Vector3.zero, Vector3.zero);
  inputMan.EnableInput();

  StartCoroutine(RotateCursorDuringIntro());

  // Parks the shield halves below the view until the mermaid reveal raises them.
  ShieldPositionUpdate();
  camera.UpdateEvents.Add(ShieldPositionUpdate);

  depthGradient.Alpha = 0f;

  boat.ForceWaveAnimation(); // Has to be before angle rotation.

  // The clouds start 2200 to the right and ease back over 8 + 6 + 8 = 22 seconds.
  Vector2 originalStormCloudsPosition = stormClouds.Position2D;
  stormClouds.X += 2200f;
  
  float sailTime = 8f;
  float sunsetTime = 6f;
  float stormTime = 8f;
  StartCoroutine( stormClouds.MoveTo(originalStormCloudsPosition, sailTime + sunsetTime + stormTime, burlyCurves.EaseOut) );
  
  // Timeline: the sunset starts at 2 s; music, the cloud animation and the boat silhouette start
  // at 8 s; cloud color starts at 12 s; sky, water and gradient start at 14 s. The awaited 8 s
  // mask transition then ends at 22 s, together with the cloud drift.
  yield return new WaitForSeconds(2f);
  StartCoroutine(camera.TransitionToColor(sunsetSkyColor, sunsetTime));

  yield return new WaitForSeconds(6f);
  mxMan.Play(mxStormcloudsForm);
  stormClouds.PlayAnimation();
  StartCoroutine( boat.FadeInSilhouette(sunsetTime) );

  yield return new WaitForSeconds(4f);
  StartCoroutine(stormClouds.TransitionToColor(stormCloudsColor, stormTime));

  yield return new WaitForSeconds(2f);
  StartCoroutine(camera.TransitionToColor(stormySkyColor, stormTime));
  StartCoroutine(water.Water.TransitionToColor(stormyWaterColor, stormTime));
  StartCoroutine(depthGradient.FadeIn(stormTime));

  yield return StartCoroutine(burlyMask.TransitionMaskColor(stormyMaskColor, stormTime));
  
  boat.AutoWaveAnimation();
  // Stored so lightning flashes restore the water to the storm color.
  water.WaterColor = stormyWaterColor;

  inputMan.DisableInput();
  burlyMask.controllingBurlyMen = false;
  burlyMask.controllingCamera = false;
  burlyMask.processTouchButDisableDrag = true;
  burlyMask.peekPastBounds = false;
  // Play-mode mask settings and the room's camera bounds return before the pan back to the origin.
  camera.SetBounds(roomLeftBound, roomRightBound);

  yield return StartCoroutine(burlyMask.PanCameraTo(Vector2.zero));
  // Waits for the wave animator to reach its rest state before continuing.
  while (!boat.BoatWaves.IsAnimatorState("BoatWaves-Rest"))
    yield return null;

  // 15 - 8 - 6 leaves one extra second.
  yield return new WaitForSeconds(15f - stormTime - sunsetTime);  

  mxMan.Play(mxStormcloudsNarrative, true);
  StartCoroutine( burlyMask.FadeOut(defaultFadeTime) );

  // The replay line is chosen when either ending was reached before.
  yield return StartCoroutine(EnterNarrative());

  // Narrative exchange is here.
  if (hasPreviouslyVisitedMermaids)
    yield return StartCoroutine(dxMan.Say("STIR_0001"));
  else
    yield return StartCoroutine(dxMan.Say("STIN_0001"));

  // The storm alpha is zeroed after rainfall starts, so the rain then eases in over 8 seconds.
  storm.StartRainfall();
  StartCoroutine(storm.StartRainAudio(true));
  storm.Alpha = 0f;

  yield return StartCoroutine( storm.FadeIn(8f, burlyCurves.EaseOut) );

  if (hasPreviouslyVisitedMermaids)
    StartCoroutine(dxMan.Say("STIR_0002", true));
  else
  {
    // First visits hear two lines. The final line of each branch is started without waiting, so
    // the music crossfade begins under it.
    yield return StartCoroutine(dxMan.Say("STIN_0002"));
    StartCoroutine(dxMan.Say("STIN_0003", true));
  }

  StartCoroutine( mxMan.CrossFade(mxStormcloudsNarrative, mxMermaidsRevealAndLoop, mxMan.DefaultVolume, false, 4f) );
  // Kept in a field so an ending can stop the watcher before the handoff.
  ieWatchMermaidRevealMusic = WatchMermaidRevealMusic();
  StartCoroutine(ieWatchMermaidRevealMusic);

  yield return StartCoroutine(dxMan.WaitForLineToFinish());

  yield return StartCoroutine(ExitNarrative());

  yield return new WaitForSeconds(1f);

  // Parking must stop before the halves rise to y 0 over 7 seconds, or the update event would pull
  // them back down.
  camera.UpdateEvents.Remove(ShieldPositionUpdate);
  StartCoroutine(shield.LeftHalf.MoveTo(new Vector2(shield.LeftHalf.X, 0f), 7f, burlyCurves.EaseInOut));
  StartCoroutine(shield.RightHalf.MoveTo(new Vector2(shield.RightHalf.X, 0f), 7f, burlyCurves.EaseInOut));

  yield return new WaitForSeconds(0.5f);
  
  // Starts 0.5 s into the shield's 7 s rise and fades the shield loop in over the remaining move
  // time.
  StartCoroutine(storm.FadeInShieldLoop(shield.LeftHalf.RemainingTime));

  // Mermaids 0 and 2 start 50 units lower. Mermaid 1 rises over 4.5 s; 0 and 2 rise over 5.5 s
  // starting one second later, and the scene waits on mermaid 2.
  mermaids[0].Show();
  mermaids[0].Y -= 50f;
  mermaids[1].Show();
  mermaids[2].Show();
  mermaids[2].Y -= 50f;

  StartCoroutine(mermaids[1].Rise(4.5f, false));
  yield return new WaitForSeconds(1f);
  StartCoroutine(mermaids[0].Rise(5.5f));
  yield return StartCoroutine(mermaids[2].Rise(5.5f));

  // Clears the intro music and marks the intro complete so re-entry skips it, then hands over to
  // the shield loop.
  mxMan.EmptyChannel(mxStormcloudsForm);
  mxMan.EmptyChannel(mxStormcloudsNarrative);
  roomState["introComplete"] = true;
  StartCoroutine( ShieldControl() );
}


IEnumerator Scene_SinkingEscape()
{
  inputMan.DisableInput();

  // Aligns the narrative water with the current view before it fades in.
  narrativeWater.X = camera.X;
  // While the reveal watcher is still running, it is stopped so it cannot schedule the loop, and
  // the reveal clip fades. Otherwise the loop has already taken over, so the reveal channel is
  // emptied and the loop fades.
  if (ieWatchMermaidRevealMusic != null && !mermaidRevealMusicFinished)
  {
    StopCoroutine(ieWatchMermaidRevealMusic);
    ieWatchMermaidRevealMusic = null;
    yield return StartCoroutine( mxMan.FadeOut(mxMermaidsRevealAndLoop, 2f, true, true) );
  }
  else
  {
    mxMan.EmptyChannel(mxMermaidsRevealAndLoop);
    yield return StartCoroutine( mxMan.FadeOut(mxMermaidsLoop, 2f, true, true) );
  }

  yield return new WaitForSeconds(1f);
  yield return StartCoroutine(EnterNarrative());

  boat.DisableWaveAnimation();
  boat.PlayStartSinkingSound();
  StartCoroutine(boat.FadeOutSound(2f));
  // The boat first dips to y -137 over 2 s during the opening lines, then sinks to -400 over 8.75
  // s.
  StartCoroutine(boat.MoveTo(new Vector2(boat.X, -137f), 2f, burlyCurves.EaseInOut));

  if ((bool)stateMan.VisitedPaths["mermaidsBoatSink"])
    yield return StartCoroutine(dxMan.Say("SNKR_0001"));
  else
  {
    yield return StartCoroutine(dxMan.Say("SINK_0001"));
    yield return StartCoroutine(dxMan.Say("SINK_0002"));
  }

  mxMan.Play(mxBoatSinking);
  boat.PlaySinkingSound();
  StartCoroutine(boat.MoveTo(new Vector2(boat.X, -400f), 8.75f, burlyCurves.EaseIn));
  
  if ((bool)stateMan.VisitedPaths["mermaidsBoatSink"])
    StartCoroutine(dxMan.Say("SNKR_0002", true));
  else
    StartCoroutine( dxMan.Say("SINK_0003") );

  // Waits 5.25 s into the 8.75 s descent, then clears the dialogue and flashes with the sinking
  // palette.
  yield return new WaitForSeconds(5.25f);
  dxMan.Clear();
  
  yield return StartCoroutine(LightningFlash(true));

  StartCoroutine(storm.FadeOutRainLoop(9f));
  StartCoroutine(storm.RainGradient.FadeOut(3f));
  StartCoroutine(storm.PartialFadeOut(3f));
  StartCoroutine(narrativeWater.FadeOut(3f));

  // Fills the screen with textColor while the storm, rain and narrative water fade.
  yield return StartCoroutine(burlyMask.FadeInFullScreenColor(textColor, 3f));
    
  yield return new WaitForSeconds(1f);
  yield return StartCoroutine(storm.PartialFadeOutTwo(2f));
  StartCoroutine( mxMan.CrossFade(sfxOpenSeaAmbience, sfxOpenSeaNightBarrelAmbience, 0.3f, true, 2f, true) );

  yield return new WaitForSeconds(1f);
  yield return StartCoroutine(storm.FinishFadeOut(2f));
  // The old ambience channel is emptied only after the storm has finished fading.
  mxMan.EmptyChannel(sfxOpenSeaAmbience);

  yield return new WaitForSeconds(1f);
  // White text is used on the filled screen.
  dxMan.SetColor(Color.white);

  if (!(bool)stateMan.VisitedPaths["mermaidsBoatSink"])
    yield return StartCoroutine(dxMan.Say("SINK_0004", true));

	StartCoroutine(mxMan.FadeOut(sfxOpenSeaNightBarrelAmbience, 2f, true, true));
  StartCoroutine(mxMan.FadeIn(sfxOpenSeaSjoormAmbience, 0.3f, 2f, true));
  
  yield return new WaitForSeconds(2f);
  mxMan.Play(mxNight, true);

  // Analytics runs before the path is marked, so its "previously" fields stay accurate. The Sjoorm
  // flag selects the above-barrels start.
  SendAnalyticsEvent();
  stateMan.VisitedScenes["TheMermaids"] = true;
  stateMan.VisitedPaths["mermaidsBoatSink"] = true;
  stateMan.SetValue("SjoormEncounter", "aboveBarrels", true);
  mxMan.EmptyChannel(mxBoatSinking);
  stateMan.LoadAndActivateRoom("Sjoorm Encounter");
}


IEnumerator Scene_MermaidDive()
{
  inputMan.DisableInput();

  Vector2 boatDestination = new Vector2(mermaids[4].X, boat.Y);
  // Pan time is distance over speed: 600 units at 150 per second gives 4 s. Because the boat's
  // speed equals the camera's, the pan and the move share one duration.
  float boatMoveTime = Vector2.Distance(boat.Position2D, boatDestination) / boat.MoveSpeed;
  StartCoroutine( camera.PanTo(new Vector2(mermaids[4].X, camera.Y), boatMoveTime) );
  StartCoroutine( boat.MoveTo(boatDestination, boatMoveTime) );
  
  StartCoroutine(shield.ExpandToMax());
  // Waits until the shield's close time is no longer shorter than the camera's remaining pan time.
  while (shield.CloseTime < camera.RemainingTime)
    yield return null;

  // Closes the shield over the rest of the pan, unless it is already returning, in which case the
  // scene waits for the collapse to end.
  if (!shield.IsReturningToNeutral)
    yield return StartCoroutine(shield.ReturnToNeutral(camera.RemainingTime));
  else
  {
    while (shield.IsCollapsing)
      yield return null;
  }
  
  // Stops the ShieldControl loop.
  endConditionReached = true;

  narrativeWater.X = camera.X;
  // Same music choice as the sinking ending, except the fade is not awaited, so the lightning
  // flash plays over it.
  if (ieWatchMermaidRevealMusic != null && !mermaidRevealMusicFinished)
  {
    StopCoroutine(ieWatchMermaidRevealMusic);
    ieWatchMermaidRevealMusic = null;
    StartCoroutine( mxMan.FadeOut(mxMermaidsRevealAndLoop, 2f, true, true) );
  }
  else
  {
    mxMan.EmptyChannel(mxMermaidsRevealAndLoop);
    StartCoroutine( mxMan.FadeOut(mxMermaidsLoop, 2f, true, true) );
  }

  yield return StartCoroutine(LightningFlash());
  yield return new WaitForSeconds(1f);

  // Matches EnterNarrative, except the rain gradient fades instead of the depth gradient, and the
  // base transition is called directly.
  StartCoroutine(boat.FadeOutDetails(defaultFadeTime));
  StartCoroutine(storm.RainGradient.FadeOut(defaultFadeTime));
  StartCoroutine(narrativeWater.FadeIn(defaultFadeTime));
  StartCoroutine(water.FadeOut(defaultFadeTime));

  yield return(StartCoroutine(base.EnterNarrative()));

  if ((bool)stateMan.VisitedPaths["mermaidsDive"])
    StartCoroutine( dxMan.Say("DIVR_0001") );
  else
    StartCoroutine( dxMan.Say("MRDV_0001") );
  
  // The women-in-water music starts at the first pause in the opening line.
  yield return StartCoroutine( dxMan.WaitForPause() );

  mxMan.Play(mxWomenfolkInWaterAndSustain);
  ieWatchWomenfolkInWaterMusic = WatchWomenfolkInWaterMusic();
  StartCoroutine(ieWatchWomenfolkInWaterMusic);

  yield return StartCoroutine(dxMan.WaitForLineToFinish());
  // If the sustain loop has not taken over yet, the watcher is stopped and the intro clip
  // crossfades to the dive music; otherwise the sustain loop does.
  if (ieWatchWomenfolkInWaterMusic != null && !womenfolkInWaterMusicFinished)
  {
    StopCoroutine(ieWatchWomenfolkInWaterMusic);
    ieWatchWomenfolkInWaterMusic = null;
    StartCoroutine( mxMan.CrossFade(mxWomenfolkInWaterAndSustain, mxDive, mxMan.DefaultVolume, false, 1.75f) );
  }
  else
  {
    mxMan.EmptyChannel(mxWomenfolkInWaterAndSustain);
    StartCoroutine( mxMan.CrossFade(mxWomenfolkSustain, mxDive, mxMan.DefaultVolume, false, 1.75f) );
  }

  if (!(bool)stateMan.VisitedPaths["mermaidsDive"])
  {
    StartCoroutine(dxMan.Say("MRDV_0002"));
    yield return StartCoroutine(dxMan.WaitForCompleteLine());
  }

  // Sets Hasty Beard up as a small silhouette in water. Its animation is frozen at multiplier 0
  // during a two-step leap to (1226, -379.5), then resumes as he sinks to y -800 over 3 s.
  hastyBeard.LocalUniformScale2D = 0.15f;
  hastyBeard.CancelIdle();
  hastyBeard.UpdateAnimator();
  hastyBeard.SetAnimatorBool("IsSilhouette", true, true);
  hastyBeard.SetAnimatorBool("Walk", true, false);
  hastyBeard.SetAnimatorBool("InWater", true, true);
  hastyBeard.SetColor(textColor);

  hastyBeard.Position = new Vector3(1118f, -165f, 100f);
  hastyBeard.Show();
  hastyBeard.SetAnimatorSpeedMultiplier(0f);
  yield return StartCoroutine(hastyBeard.MoveTo(new Vector2(1200f, -150f), 0.2f, burlyCurves.EaseOut));
  yield return StartCoroutine(hastyBeard.MoveTo(new Vector2(1226f, -379.5f), 0.4f));
  hastyBeard.SetAnimatorSpeedMultiplier(1f);
  StartCoroutine(hastyBeard.MoveTo(new Vector2(1226f, -800f), 3f));
  yield return new WaitForSeconds(0.2f);

  // The remaining mermaids dive as the shield halves return to the parked depth over mermaid 5's
  // move time.
  StartCoroutine(mermaids[3].Dive());
  StartCoroutine(mermaids[4].Dive());
  StartCoroutine(mermaids[5].Dive());
  StartCoroutine(shield.LeftHalf.MoveTo(
    new Vector2(shield.LeftHalf.X, -2f * uiCamera.OrthographicSize), mermaids[5].MoveTime, burlyCurves.EaseInOut));
  StartCoroutine(shield.RightHalf.MoveTo(
    new Vector2(shield.RightHalf.X, -2f * uiCamera.OrthographicSize), mermaids[5].MoveTime, burlyCurves.EaseInOut));

  // The shield loop is faded in over the halves' move time and faded out over mermaid 5's move
  // time; both fades run at once.
  StartCoroutine(storm.FadeInShieldLoop(shield.LeftHalf.RemainingTime));
  StartCoroutine(storm.FadeOutShieldLoop(mermaids[5].MoveTime));
  while (hastyBeard.IsMoving)
    yield return null;
  
  yield return StartCoroutine(dxMan.WaitForLineToFinish());
  
  StartCoroutine(storm.FadeOut(defaultFadeTime));
  yield return StartCoroutine(burlyMask.FadeInFullScreenColor(stormyMaskColor, defaultFadeTime));
  
  // Waits for the halves to finish moving before the shield is disabled.
  while (shield.LeftHalf.IsMoving)
    yield return null;
  
  shield.Disable();

  if ((bool)stateMan.VisitedPaths["mermaidsDive"])
    yield return StartCoroutine(dxMan.Say("DIVR_0002", true));
  else
  {
    StartCoroutine( dxMan.Say("MRDV_0003") );
    yield return StartCoroutine(dxMan.WaitForPause());
    yield return StartCoroutine(dxMan.WaitForLineToFinish());
  }
  
  yield return new WaitForSeconds(1.5f);

  // At the splash, the overlay slides to the origin over 0.667 s while the rain loop and the sea
  // ambience fade over the same time, and the underwater music and ambience start.
  underwaterOverlay.Enable();
  PlayAudioClip(sfxLargeSplash);
  StartCoroutine(underwaterOverlay.MoveTo(Vector2.zero, 0.667f));
  StartCoroutine(storm.FadeOutRainLoop(underwaterOverlay.MoveTime));
  StartCoroutine(mxMan.FadeOut(sfxOpenSeaAmbience, underwaterOverlay.MoveTime, true, true));
  mxMan.Play(mxUnderwater, true);
  StartCoroutine(mxMan.FadeIn(sfxUnderwaterAmbience, 0.5f, underwaterOverlay.MoveTime, true));

  yield return new WaitForSeconds(3f);
  storm.Disable();
  hastyBeard.SetAnimatorBool("Walk", false, false);
  dxMan.SetColor(Color.white);
  if (!(bool)stateMan.VisitedPaths["mermaidsDive"])
    yield return StartCoroutine(dxMan.Say("MRDV_0004", true));

  // Reports a dive and records the path. The Sjoorm flag selects the underwater start, and the
  // dive music channels are emptied before the room loads.
  SendAnalyticsEvent(true);
  stateMan.VisitedScenes["TheMermaids"] = true;
  stateMan.VisitedPaths["mermaidsDive"] = true;
  stateMan.SetValue("SjoormEncounter", "belowWispsUdrostLeviathanMermaids", true);
  mxMan.EmptyChannel(mxWomenfolkInWaterAndSustain);
  mxMan.EmptyChannel(mxWomenfolkSustain);
  mxMan.EmptyChannel(mxDive);
  stateMan.LoadAndActivateRoom("Sjoorm Encounter");
}
}
