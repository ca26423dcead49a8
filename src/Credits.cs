/*
 * Runs the end-of-game room. On entry, a festival build plays two dialogue lines over a filled
 * screen, fades the music, resets the game and returns to the main menu. Any other build runs the
 * credits: it fills the slide headings with localized lines, plays a shanty, shows eight slides
 * one after another on fixed timings, then tosses a bottle off the top of the screen. The sequence
 * waits for the music and the room's audio to end before loading the Fishing Village room.
 */
using UnityEngine;
using System.Collections;
using Debug = System.Diagnostics.Debug;

public class Credits : Room {

  [SerializeField]
  private CreditsSlide[] slides;

  [SerializeField]
  private Bottle bottle;

  [SerializeField]
  private Prop whiteFill;

  [SerializeField]
  private AudioClip mxSeaShanty;

  [SerializeField]
  private AudioClip sfxBottleToss;

  protected override void Start() {        
    base.Start();

    // The bottle stays hidden until the credits reach their last slide.
    bottle.Disable();

    burlyMask.Hide();
  }

  protected override void OnEnter() {
    base.OnEnter();

    if(burlyEngine.FestivalBuild) {
      StartCoroutine(Scene_ToBeContinued());
    }
    else {
      StartCoroutine(Scene_Credits());
    }
  }

  protected override void OnExit() {
    base.OnExit();
  }
  
  private IEnumerator Scene_ToBeContinued() {
    // The mask was hidden in Start, so it is filled here to cover the screen behind the dialogue.
    burlyMask.FillScreenWithColor();

    yield return StartCoroutine(dxMan.Say("DEMO_0001", false, true));
    yield return StartCoroutine(dxMan.Say("DEMO_0002", true, true));

    yield return StartCoroutine(mxMan.FadeOut(3.0f, true, true));

    // The game is reset before the main menu is loaded.
    stateMan.ResetGame(true);
    stateMan.LoadAndActivateRoom("Main Menu");
  }

  private void SetSlideText() {
    bool initiallyEnabled = false;
    // Each slide is enabled while it is updated and then put back in the enabled state it started
    // in. Slides 0 to 3 get CRED_0001 to CRED_0004, slide 4 gets CRED_0007, slides 5 and 6 share
    // CRED_0005, and slide 7 gets CRED_0006 in the normal font.
    for(var i = 0; i < slides.Length; i++) {
      initiallyEnabled = slides[i].Enabled;
      if(!initiallyEnabled) {
        slides[i].Enable();
      }
      if (i < 4) {
        slides[i].SetHeading(dxMan.GetLine("CRED_000" + (i+1)), dxMan.ItalicsFont);
      }
      else if(i == 4) {
        slides[i].SetHeading(dxMan.GetLine("CRED_0007"), dxMan.ItalicsFont);
      }
      else if(i == 5 || i == 6) {
        slides[i].SetHeading(dxMan.GetLine("CRED_0005"), dxMan.ItalicsFont);
      }
      else if(i == 7) {
        slides[i].SetHeading(dxMan.GetLine("CRED_0006"), dxMan.NormalFont);
      }

      // Every slide except slide 7 is sized 54 for JP, CS and CT and 60 for all other languages.
      // Slide 7 keeps its own size.
      if (i != 7) {
        if (burlyEngine.LanguageCode == "JP" || burlyEngine.LanguageCode == "CS" || burlyEngine.LanguageCode == "CT") {
          slides[i].FontSize = 54f;
        }
        else {
          slides[i].FontSize = 60f;
        }
      }
      if(!initiallyEnabled) {
        slides[i].Disable();
      }
    }
  }

  private IEnumerator Scene_Credits() {
    SetSlideText();

    yield return new WaitForSeconds(0.25f);

    mxMan.Play(mxSeaShanty, false);

    yield return new WaitForSeconds(1.5f);

    slides[0].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[0].Disable(); yield return new WaitForSeconds(1.5f);

    slides[1].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[1].Disable(); yield return new WaitForSeconds(1.5f);

    slides[2].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[2].Disable(); yield return new WaitForSeconds(1.5f);

    slides[3].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[3].Disable(); yield return new WaitForSeconds(1.5f);

    slides[4].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[4].Disable(); yield return new WaitForSeconds(2.8333f);

    slides[5].Enable();
    yield return new WaitForSeconds(4.5f);
    slides[5].Disable(); yield return new WaitForSeconds(1.4333f);

    slides[6].Enable();
    yield return new WaitForSeconds(4.333f);
    slides[6].Disable();

    yield return new WaitForSeconds(0.9f);

    bottle.Enable();
    slides[7].Enable();
    yield return new WaitForSeconds(3.6333f);
    slides[7].Disable();

    yield return new WaitForSeconds(1.0f);

    // The destination keeps the bottle's x and sets y to half the view height plus the bottle's
    // width, just past the top edge.
    var bottleDestination = new Vector2(bottle.X, camera.OrthographicSize + bottle.BottleWidth);
    // Time equals distance over 1200 units per second. For example, 600 units takes 0.5 seconds.
    var bottleMoveTime = Vector2.Distance(bottle.Position2D, bottleDestination) / 1200.0f;

    PlayAudioClip(sfxBottleToss, false);

    // The spin is not awaited, so it runs alongside the move for the same duration.
    StartCoroutine(bottle.RotateBy(960.0f, bottleMoveTime));

    yield return StartCoroutine(bottle.MoveTo(bottleDestination, bottleMoveTime, burlyCurves.EaseOut, false));

    // Waits for the shanty to finish, clears its channel, then waits for the toss sound before
    // changing rooms.
    while(mxMan.IsPlayingClip(mxSeaShanty)) {
      yield return null;
    }

    mxMan.EmptyChannel(mxSeaShanty);

    while (IsPlayingAudio) {
      yield return null;
    }

    stateMan.LoadAndActivateRoom("Fishing Village");
  }

  private IEnumerator Scene_TwitterPrompt() {
    bottle.Enable();

    yield return new WaitForSeconds(0.5f);

    var bottleDestination = new Vector2(bottle.X, camera.OrthographicSize + bottle.BottleWidth);
    var bottleMoveTime = Vector2.Distance(bottle.Position2D, bottleDestination) / 1200.0f;

    PlayAudioClip(sfxBottleToss, false);

    StartCoroutine(bottle.RotateBy(960.0f, bottleMoveTime));

    yield return StartCoroutine(bottle.MoveTo(bottleDestination, bottleMoveTime, burlyCurves.EaseOut, false));

    while(IsPlayingAudio) {
      yield return null;
    }

    yield return new WaitForSeconds(0.5f);
  }
}
