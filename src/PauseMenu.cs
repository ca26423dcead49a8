using System.Collections;
using BurlyDX;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : Prop
{
   // static variables
   static bool menuActive = false;
   static bool menuFading;
   static bool restoringSavedGame;
   static PauseMenu pauseMenu;

   // public properties
   public static bool Active { get { return menuActive; } }
   public static bool Fading { get { return menuFading; } }
   public static bool RestoringSavedGame { get { return restoringSavedGame; } set { restoringSavedGame = value; } }
   public static PauseMenu Manager { get { return pauseMenu; } }

   // editor fields
   [SerializeField]
   bool plugInDigitalBuild;
   [SerializeField]
   Color defaultPauseButtonColor;
   [SerializeField]
   Transform pauseButtonTransform;
   [SerializeField]
   Prop pauseButton;
   [SerializeField]
   Prop whiteOverlay;
   [SerializeField]
   TMPro.TMP_Dropdown languageDropdown;
   [SerializeField]
   SVGImporter.SVGImage languageDropdownArrow;
   [SerializeField]
   Prop resumeButton;
   [SerializeField]
   TextProp resumeLabel;
   [SerializeField]
   Prop backToVillageButton;
   [SerializeField]
   TextProp backToVillageLabel;
   [SerializeField]
   Prop rateButton;
   [SerializeField]
   TextProp rateLabel;
   [SerializeField]
   Prop exitButton;
   [SerializeField]
   TextProp exitLabel;
   [SerializeField]
   Prop resetButton;
   [SerializeField]
   TextProp resetLabel;
   [SerializeField]
   Prop resetOverlay;
   [SerializeField]
   TMPro.TextMeshPro resetWarning;
   [SerializeField]
   Prop yesButton;
   [SerializeField]
   Prop noButton;
   [SerializeField]
   Prop waves;
   [SerializeField]
   Prop menuBG;
   [SerializeField]
   GameObject[] menuObjects;

   // private variables
   bool hasSetDropdownFonts;
   bool ignoreFirstTouch = false;
   bool inResetWarning = false;
   bool inputWasDisabled = false;
   bool revealedPauseButton;
   Camera uiCamera;
   Color dropdownDisabledColor;
   Color tempColor;
   ColorBlock tempColorBlock;
   DXScript dxScript;
   float buttonFadeTime = 0.1333f;
   float buttonXSpacing = 150.25f;
   float grammaticalPauseTime;
   float menuFadeTime = 0.5f;
   IEnumerator ieFadeButtonOnMouseOver;
   IEnumerator ieRevealPauseButton;
   InputMan inputMan;
   MXMan mxMan;
   Prop prevButtonMouseOver;
   Prop currButtonMouseOver;
   RaycastHit2D hitInfo;
   SFXMan sfxMan;
   StateMan stateMan;
   string creditsRoom = "Credits";
   string currentRoom;
   string mainMenuRoom = "MainMenu";
   SystemLanguage currLanguage;
   Vector2 pauseButtonExtents;
   Vector3 pauseButtonPosition;

   protected override void Awake()
   {
      base.Awake();
      // Only the first instance survives; later copies destroy themselves, so static Manager
      // always refers to the original.
      if (pauseMenu == null) {
         pauseMenu = this;
         // The original disabled color is cached before FadeOutPauseMenu overwrites it, so it can
         // be restored after the fade.
         dropdownDisabledColor = languageDropdown.colors.disabledColor;
         // Once the transform is destroyed and nulled, the layer change in FadeInPauseMenu is
         // skipped.
         Destroy(pauseButtonTransform.gameObject);
         pauseButtonTransform = null;
      }
      else Destroy(gameObject);
   }

   // initialize variables
   protected override void Start()
   {
      // call our base class' Start function
      base.Start();

      // initialize variables
      inputMan = BurlyEngine.Manager.InputManager;
      sfxMan = SFXMan.Manager;
      mxMan = MXMan.Manager;
      stateMan = BurlyEngine.Manager.StateManager;
      uiCamera = UICamera.Manager.Camera;

      // initialize callback
      resumeButton.GetComponent<TouchListener>().OnTouch = OnTouch_ResumeButton;
      backToVillageButton.GetComponent<TouchListener>().OnTouch = OnTouch_BackToVillageButton;
      rateButton.GetComponent<TouchListener>().OnTouch = OnTouch_RateButton;
      resetButton.GetComponent<TouchListener>().OnTouch = OnTouch_ResetButton;
      noButton.GetComponent<TouchListener>().OnTouch = OnTouch_NoButton;
      yesButton.GetComponent<TouchListener>().OnTouch = OnTouch_YesButton;

      // initialize menu buttons
      resumeButton.Alpha = 0.5f;
      backToVillageButton.Alpha = 0.5f;
      rateButton.Alpha = 0.5f;
      exitButton.Alpha = 0.5f;
      exitButton.GetComponent<TouchListener>().OnTouch = OnTouch_ExitButton;
      resetButton.Alpha = 0.5f;

      // register a callback to update the background based on resolution changes
      BurlyCamera.Manager.UpdateEvents.Add(ResolutionUpdate);

      // update background using current resolution
      ResolutionUpdate();

      // disable the pause menu to prevent rendering at boot time
      ToggleObjects(false);

      // disable the language dropdown until we know what default language to display
      DisableLanguageDropdown();

      // initialize to our current language
      if (BurlyEngine.Manager != null && BurlyEngine.Manager.HasSetLanguage)
         UpdateLanguage(BurlyEngine.Manager.SystemLanguage);

      // Plug-in builds hide the rate button; the remaining buttons shift by buttonXSpacing
      // (150.25) to close the gap. Resume and village move right, exit moves left, and each label
      // follows its button's X.
      if (plugInDigitalBuild) {
         rateButton.Disable();
         rateLabel.Disable();
         resumeButton.X += buttonXSpacing;
         resumeLabel.X = resumeButton.X;
         backToVillageButton.X += buttonXSpacing;
         backToVillageLabel.X = backToVillageButton.X;
         exitButton.X -= buttonXSpacing;
         exitLabel.X = exitButton.X;
      }
   }

   // handle input
   protected override void Update()
   {
      // call our base class update function
      base.Update();

      // process menu state input
      if (!restoringSavedGame
       && !menuFading
       && !inResetWarning
       && !stateMan.IsLoadingRoom
       && Input.GetButtonUp("Pause")) {
         if (menuActive)
            StartCoroutine(FadeOutPauseMenu());
         else
            StartCoroutine(FadeInPauseMenu());
      }
   }

   void LateUpdate()
   {
      if (menuActive) {
         // if we haven't set the dropdown item fonts yet but the dropdown is active, set them now
         if (!hasSetDropdownFonts && InDropdown()) {
            // Item fonts are set only while the list is open, because the dropdown builds its item
            // objects when it opens; indices 0-9 follow the same order as GetSystemLanguage.
            hasSetDropdownFonts = true;
            languageDropdown.SetItemFont(0, DXMan.Manager.EnglishFont);
            languageDropdown.SetItemFont(1, DXMan.Manager.EnglishFont);
            languageDropdown.SetItemFont(2, DXMan.Manager.ChineseSimplifiedFont);
            languageDropdown.SetItemFont(3, DXMan.Manager.ChineseTraditionalFont);
            languageDropdown.SetItemFont(4, DXMan.Manager.EnglishFont);
            languageDropdown.SetItemFont(5, DXMan.Manager.EnglishFont);
            languageDropdown.SetItemFont(6, DXMan.Manager.EnglishFont);
            languageDropdown.SetItemFont(7, DXMan.Manager.JapaneseFont);
            languageDropdown.SetItemFont(8, DXMan.Manager.RussianFont);
            languageDropdown.SetItemFont(9, DXMan.Manager.EnglishFont);
         }
         // conversely, if we have set them, but the dropdown is inactive, we need to reset our flag so we're ready in the event the player opens it again
         else if (hasSetDropdownFonts && !InDropdown())
            hasSetDropdownFonts = false;
      }
   }

   public void ResolutionUpdate()
   {
      // Places the waves 17 units below the bottom edge of the orthographic view, e.g. size 540
      // gives Y = -557.
      waves.Y = -UICamera.Manager.OrthographicSize - 17f;
   }

   void OnTouch_BackToVillageButton(TouchInfo touch)
   {
      if (!InDropdown() && stateMan.GameInProgress && CanReturnToVillage())
         StartCoroutine(BackToVillage());
   }

   void OnTouch_ResumeButton(TouchInfo touch)
   {
      if (!InDropdown())
         StartCoroutine(FadeOutPauseMenu());
   }

   void OnTouch_RateButton(TouchInfo touch)
   {
      // if we're not in the dropdown when the touch event occurs
      if (!InDropdown()) {
         if (BurlyEngine.Manager.GameJoltBuild)
            Application.OpenURL("http://www.game-site.example");
         else if (BurlyEngine.Manager.GOGBuild)
            Application.OpenURL("http://www.game-site.example");
         else if (BurlyEngine.Manager.HumbleBuild)
            Application.OpenURL("steam://store/STEAM_APP_ID");
         else if (BurlyEngine.Manager.ItchBuild)
            Application.OpenURL("https://studio.example/game");
         else if (BurlyEngine.Manager.MacAppStoreBuild)
            Application.OpenURL("https://itunes.apple.com/us/app/burly-men-at-sea/idAPP_STORE_ID?mt=12");
         else if (BurlyEngine.Manager.SteamBuild)
            Application.OpenURL("steam://store/STEAM_APP_ID");
         else
            Application.OpenURL("http://www.game-site.example");
      }
   }

   void OnTouch_ExitButton(TouchInfo touch)
   {
      if (!InDropdown()) {
         // Time scale is restored before quitting because the menu sets it to 0 while open.
         Time.timeScale = 1;
         Application.Quit();
      }
   }

   void OnTouch_ResetButton(TouchInfo touch)
   {
      if (!InDropdown() && stateMan.GameInProgress)
         StartCoroutine(ResetWarning());
   }

   void OnTouch_YesButton(TouchInfo touch)
   {
      // The yes button runs the full fade-out with resetGame set, which resets state and loads the
      // main menu.
      StartCoroutine(FadeOutPauseMenu(false, true));
   }

   void OnTouch_NoButton(TouchInfo touch)
   {
      StartCoroutine(ExitResetWarning());
   }

   void EnableLanguageDropdown()
   {
      languageDropdown.interactable = true;
      tempColor = languageDropdown.captionText.color;
      tempColor.a = 1;
      languageDropdown.captionText.color = tempColor;
      tempColor = Color.white;
      tempColor.a = 1;
      languageDropdownArrow.color = tempColor;
   }

   void DisableLanguageDropdown()
   {
      languageDropdown.interactable = false;
      tempColor = languageDropdown.captionText.color;
      tempColor.a = 0.25f;
      languageDropdown.captionText.color = tempColor;
      tempColor = Color.white;
      tempColor.a = 0.25f;
      languageDropdownArrow.color = tempColor;
   }

   // get ourselves back to the room we were in when the player selected the continue button after loading a previously saved game
   public void ReturnToSavedRoom()
   {
      StartCoroutine(CoReturnToSavedRoom());
   }

   /// <summary>
   /// Marks the menu active and fading for the whole load so Update ignores pause input until the
   /// saved room is shown.
   /// </summary>
   IEnumerator CoReturnToSavedRoom()
   {
      menuActive = true;
      menuFading = true;
      // fade our white overlay
      whiteOverlay.Enable();
      whiteOverlay.Alpha = 1;
      // load the saved room
      stateMan.LoadRoom((string) stateMan.GameSettings["currentRoom"], false);
      // wait for the state manager to finish loading the saved room
      yield return StartCoroutine(stateMan.ActivateNextRoomWhenLoadComplete());
      // fade out the white overlay
      yield return StartCoroutine(whiteOverlay.FadeOut(1));
      menuActive = false;
      menuFading = false;
      restoringSavedGame = false;
   }

   void ToggleObjects(bool enableObjects)
   {
      for (int i = 0; i < menuObjects.Length; i++) {
         // disable rate objects if this is a plug-in release
         if (!plugInDigitalBuild || (menuObjects[i] != rateButton.gameObject && menuObjects[i] != rateLabel.gameObject))
            menuObjects[i].SetActive(enableObjects);
      }
   }

   IEnumerator ResetWarning()
   {
      // disable input while we're transitioning
      inputMan.DisableInput();
      // set flag
      inResetWarning = true;
      // stop fading buttons on mouseover while transitioning
      StopFadingButtonOnMouseOver();
      // disable language dropdown while transitioning
      DisableLanguageDropdown();
      resetOverlay.Enable();
      resetOverlay.Alpha = 0;
      // The reset button fades back to its idle alpha because hovering may have left it at full
      // alpha.
      StartCoroutine(resetButton.FadeTo(0.5f, defaultFadeTime));
      yield return StartCoroutine(resetOverlay.FadeIn(defaultFadeTime));
      // display our 'are you sure' text with the option to confirm or deny the game reset
      noButton.Enable();
      yesButton.Enable();
      // Colliders stay off until the text and buttons have fully appeared, so a click cannot
      // confirm the reset before the warning has been shown.
      noButton.DisableCollider();
      yesButton.DisableCollider();
      resetWarning.gameObject.SetActive(true);
      resetWarning.maxVisibleCharacters = 0;
      noButton.Alpha = 0;
      yesButton.Alpha = 0;
      yield return StartCoroutine(DisplayLine(dxScript.GetLine("REST_0001").Text));
      StartCoroutine(noButton.FadeTo(0.5f, defaultFadeTime));
      yield return StartCoroutine(yesButton.FadeTo(0.5f, defaultFadeTime));
      // enable input if the player changes their mind and decides to backout
      inputMan.EnableInput();
      ieFadeButtonOnMouseOver = FadeButtonOnMouseOver();
      StartCoroutine(ieFadeButtonOnMouseOver);
      noButton.EnableCollider();
      yesButton.EnableCollider();
   }

   IEnumerator ExitResetWarning()
   {
      inputMan.DisableInput();
      StopFadingButtonOnMouseOver();
      noButton.DisableCollider();
      yesButton.DisableCollider();
      StartCoroutine(noButton.FadeOut(defaultFadeTime));
      StartCoroutine(yesButton.FadeOut(defaultFadeTime));
      Color startColor = resetWarning.color;
      float elapsedTime = 0;
      float pctComplete = 0;
      while (pctComplete < 1) {
         elapsedTime += DeltaTime;
         pctComplete = elapsedTime / defaultFadeTime;
         resetWarning.color = Color.Lerp(startColor, Color.white, pctComplete);
         yield return null;
      }
      noButton.Disable();
      yesButton.Disable();
      resetWarning.color = startColor;
      resetWarning.gameObject.SetActive(false);
      // restore our background texture
      yield return StartCoroutine(resetOverlay.FadeOut(defaultFadeTime));
      resetOverlay.Disable();
      // The dropdown is re-enabled only when no dialog line is being displayed.
      if (!DXMan.Manager.DisplayingLine)
         EnableLanguageDropdown();
      inResetWarning = false;
      inputMan.EnableInput();
      ieFadeButtonOnMouseOver = FadeButtonOnMouseOver();
      StartCoroutine(ieFadeButtonOnMouseOver);
   }

   /// <summary>
   /// Reveals text at DXSpeed characters per second of DeltaTime, pausing after punctuation. For
   /// example, at 30 chars/s with 0.05s of elapsed time, Mathf.RoundToInt(1.5) reveals 2 more
   /// characters.
   /// </summary>
   IEnumerator DisplayLine(string lineText)
   {
      // create an array of characters contained in our DX line for fast access later
      char[] lineCharacters = lineText.ToCharArray();
      int numChars = lineCharacters.Length;

      // initialize dialog box to empty string
      resetWarning.text = lineText;
      resetWarning.maxVisibleCharacters = 0;
      resetWarning.ForceMeshUpdate();
      // wait a frame to prevent player input from firing a touch event
      yield return null;

      // initialize the amount of time which has passed since we began rendering this line
      float elapsedTime = 0;
      float elapsedPauseTime = 0;

      // initialize the number of visible characters
      int newVisibleCharacters = 0;

      // initialize the decay counter
      int numAdditionalCharacters = 0;

      // this will prevent player input from skipping past line processing in the frame the player touches during this transition into line processing
      if (inputMan.IsBeingTouched)
         ignoreFirstTouch = true;

      // render the dialog while there are still more characters to display
      while (resetWarning.maxVisibleCharacters != numChars) {
         // check and see if the player has pressed the touch/click to continue button to advance the line
         if (AdvanceLine()) {
            // move to the next line
            newVisibleCharacters = numChars;
            // reset the letter decay counter
            elapsedTime = 0;
         }
         // Otherwise, keep increasing the number of visible characters based on the total elapsed time and the dxSpeed of this line
         else {
            // increase the elapsed time by the amount of time that has passed since the last increment
            elapsedTime += DeltaTime;
            // begin with the assumption that the number of visible characters should remain unchanged
            // based on the current rendering speed, calculate how many mroe characters we need to reveal
            numAdditionalCharacters = Mathf.RoundToInt(DXMan.Manager.DXSpeed * elapsedTime);
            // if we're increasing the number of visible characters then ...
            if (numAdditionalCharacters > 0) {
               // reset the decay counter since we've just increased it
               elapsedTime = 0;
               // increase the number of new visible characters
               newVisibleCharacters = resetWarning.maxVisibleCharacters + numAdditionalCharacters;
               // check if we've exceeded the total number of characters which make up the line
               if (newVisibleCharacters > numChars)
                  newVisibleCharacters = numChars;
            }
         }

         // render the new visible characters
         resetWarning.maxVisibleCharacters = newVisibleCharacters;
         resetWarning.ForceMeshUpdate();

         // check if there is a grammatical character at the end of the new visible character display
         // this step is skipped if the player has chosen to advance the dialog
         if (!AdvanceLine()
          && newVisibleCharacters > 0 // index 0 represents 'No Visible Characters', so we need to keep non-zero values somehow
          && newVisibleCharacters - 1 < numChars // the subtract enables the 'new line' case at the end of dialog to bypass this clause ...
          && IsGrammaticalPauseCharacter(lineCharacters[newVisibleCharacters - 1])) { // and this one, too
            // if there is, then pause for an extra selected moment of time to emphasize the grammatical character
            // (note: we don't use WaitForSeconds here since that function is sensitive to adjustments to Time.scale)
            elapsedPauseTime = 0;
            // Counts DeltaTime rather than using WaitForSeconds because Time.timeScale is 0 while
            // paused. A touch ends the pause early.
            while (!AdvanceLine() && elapsedPauseTime < grammaticalPauseTime) {
               elapsedPauseTime += DeltaTime;
               yield return null;
            }
         }
         // otherwise, we can yield a frame and continue on
         else yield return null;
      }
   }

   // checks to see if the character being displayed is a grammatical character which necessitates a short pause to improve the readability of the dialog
   bool IsGrammaticalPauseCharacter(char character)
   {
      for (int i = 0; i < DXMan.Manager.PauseCharacters.Length; i++) {
         if (character == DXMan.Manager.PauseCharacters[i]) {
            // save the length of the grammartical pause corresponding to this character
            grammaticalPauseTime = DXMan.Manager.GrammaticalPauseLengths[i];
            return true;
         }
      }
      return false;
   }

   // check and see if the player has pressed the 'spacebar' or touched/clicked the screen to skip the remainder of the current line's phrase or move past a phrase
   bool AdvanceLine()
   {
      // detect touch/click
      if (inputMan.InputPhase == TouchPhase.Ended) {
         // Consumes exactly one touch end, then resets the flag.
         if (ignoreFirstTouch) {
            // reinitialize flag
            ignoreFirstTouch = false;
            return false;
         }
         else return true;
      }

      // signal that we should not advance the line
      return false;
   }

   bool ValidRoom()
   {
      currentRoom = stateMan.CurrentRoom;
      // if we are in debug mode, every room is valid
      if (BurlyEngine.Manager.DebugActive)
         return true;
      // non-gameplay rooms are not valid
      if (currentRoom == mainMenuRoom || currentRoom == "WarpZone")
         return false;
      // otherwise return true
      return true;
   }

   IEnumerator BackToVillage()
   {
      // diable input while we're transitioning
      inputMan.DisableInput();
      StopFadingButtonOnMouseOver();
      // rotate and animate our button alpha
      yield return StartCoroutine(backToVillageButton.RotateTo(360, 0.35f));
      StartCoroutine(backToVillageButton.FadeTo(0.5f, buttonFadeTime));
      float elapsedTime = 0;
      // Short hold of about 0.0667s (roughly four frames at 60fps) after the spin, before fading
      // out.
      while (elapsedTime < 0.0667f) {
         elapsedTime += DeltaTime;
         yield return null;
      }
      StartCoroutine(FadeOutPauseMenu(true));
   }

   IEnumerator FadeInPauseMenu()
   {
      // cache our current input state so we can restore it on FadeOut
      inputWasDisabled = !inputMan.InputActive;
      // disable player input
      if (inputMan.InputActive)
         inputMan.DisableInput();
      // switch to our UI camera controls
      inputMan.InputCamera = uiCamera;
      inputMan.SetLayerMask(inputMan.UILayerMask);
      // pause game
      Time.timeScale = 0;
      // pause audio
      mxMan.Pause();
      sfxMan.Pause();
      if (pauseButtonTransform != null)
         pauseButtonTransform.gameObject.layer = 5;
      // set menu fade state
      menuActive = true;
      menuFading = true;
      // fade our background
      whiteOverlay.Enable();
      whiteOverlay.Alpha = 0;
      yield return StartCoroutine(whiteOverlay.FadeIn(menuFadeTime));
      // activate the menu option objects
      ToggleObjects(true);
      // update menu button alphas
      resumeButton.Alpha = 0.5f;
      // Unavailable options are dimmed to 0.25; the mouseover routine also refuses to highlight
      // them.
      if (!CanReturnToVillage()) {
         backToVillageButton.Alpha = 0.25f;
         backToVillageLabel.Alpha = 0.25f;
      }
      else {
         backToVillageButton.Alpha = 0.5f;
         backToVillageLabel.Alpha = 1f;
      }
      // if the rate button is enabled, then set its alpha also
      if (rateButton.Enabled)
         rateButton.Alpha = 0.5f;
      if (exitButton.Enabled)
         exitButton.Alpha = 0.5f;
      // set reset button alpha based on whether we have a valid game to reset
      if (!stateMan.GameInProgress) {
         resetButton.Alpha = 0.25f;
         resetLabel.Alpha = 0.25f;
      }
      else {
         resetButton.Alpha = 0.5f;
         resetLabel.Alpha = 1;
      }
      // disable the yes/no buttons
      noButton.Disable();
      yesButton.Disable();
      resetWarning.gameObject.SetActive(false);
      resetOverlay.Disable();
      // enable the language dropdown
      if (DXMan.Manager.CanSetLanguage)
         EnableLanguageDropdown();
      // Otherwise, disable the dorpdown temporarily until our state machine dictates action
      else DisableLanguageDropdown();
      // fade out the white overlay
      yield return StartCoroutine(whiteOverlay.FadeOut(menuFadeTime));
      // transitions complete
      inputMan.EnableInput();
      menuFading = false;
      // detect button mouseovers
      ieFadeButtonOnMouseOver = FadeButtonOnMouseOver();
      StartCoroutine(ieFadeButtonOnMouseOver);
   }

   public IEnumerator FadeOutPauseMenu(bool backToVillage = false, bool resetGame = false)
   {
      // stop fading buttons on mouseover while transitioning
      StopFadingButtonOnMouseOver();
      // set fading flag
      menuFading = true;
      // Cleared here because the yes button fades out directly from the reset warning.
      inResetWarning = false;
      // disable input while fading back into the game
      inputMan.DisableInput();
      // disable the language picker while we're transitioning
      // fade out the dropdown only if it's currently enabled
      if (languageDropdown.interactable) {
         tempColorBlock = languageDropdown.colors;
         tempColor = Color.white;
         tempColor.a = 0.5f;
         tempColorBlock.disabledColor = tempColor;
         languageDropdown.colors = tempColorBlock;
      }
      languageDropdown.interactable = false;
      yield return StartCoroutine(whiteOverlay.FadeIn(menuFadeTime));
      // disable the menu objects
      ToggleObjects(false);
      // reinitialize input management to the default camera's input characteristics
      inputMan.InputCamera = Camera.main;
      inputMan.SetLayerMask(inputMan.DefaultLayerMask);
      // hide the dropdown if it's in the open state
      if (InDropdown())
         languageDropdown.Hide();
      // unpause game
      Time.timeScale = 1;
      // unpause audio
      mxMan.UnPause();
      sfxMan.UnPause();
      if (backToVillage) {
         // Returning to the village resets the game with false and loads the hub; the reset path
         // resets with true and goes to the main menu. Both keep the overlay white until the new
         // room is active.
         mxMan.EmptyAllChannels();
         stateMan.ResetGame(false);
         stateMan.LoadRoom("Fishing Village");
         yield return StartCoroutine(stateMan.ActivateNextRoomWhenLoadComplete());
         BurlyMen.Manager.Show();
         yield return StartCoroutine(whiteOverlay.FadeOut(menuFadeTime));
      } else if (resetGame) {
         mxMan.EmptyAllChannels();
         stateMan.ResetGame(true);
         stateMan.LoadRoom("Main Menu");
         yield return StartCoroutine(stateMan.ActivateNextRoomWhenLoadComplete());
         yield return StartCoroutine(whiteOverlay.FadeOut(menuFadeTime));
      }
      else {
         yield return StartCoroutine(whiteOverlay.FadeOut(menuFadeTime));
         // restore player input if it was active before we faded into the pause menu
         if (!inputWasDisabled)
            inputMan.EnableInput();
      }
      // signal that the menu is now inactive
      hasSetDropdownFonts = false;
      menuFading = false;
      menuActive = false;
      inputWasDisabled = false;
      // restore the disable color ...
      if (languageDropdown.colors.disabledColor.a > 0.25f) {
         // restore original color
         tempColorBlock.disabledColor = dropdownDisabledColor;
         // reintroduce original color block to dropdown
         languageDropdown.colors = tempColorBlock;
      }
   }

   IEnumerator EnterWarpZone()
   {
      yield return StartCoroutine(FadeOutPauseMenu());
      yield return StartCoroutine(BurlyEngine.Manager.DebugManager.EnterWarpZone());
   }

   public void UpdateLanguage(SystemLanguage newLanguage)
   {
      SetLanguage(GetLanguageIndex(newLanguage));
   }

   public void SetLanguage(int newLanguageIndex)
   {
      // initialize our current language
      currLanguage = GetSystemLanguage(newLanguageIndex);
      // The engine language is set before the script is reloaded, so GetDXFile returns the file
      // for the new language.
      BurlyEngine.Manager.SetLanguage(currLanguage);
      // release our current text controller since we will always need a new one when we select a new language
      dxScript = null;
      // allocate new text controller to match the new Language selection
      dxScript = new DXScript();
      dxScript.InitScript(DXMan.Manager.GetDXFile(Name));
      // reinitialize the menu text
      resumeLabel.TextMesh.font = DXMan.Manager.NormalFont;
      resumeLabel.TextMesh.text = dxScript.GetLine("PAUS_0001").Text;
      backToVillageLabel.TextMesh.font = DXMan.Manager.NormalFont;
      backToVillageLabel.TextMesh.text = dxScript.GetLine("PAUS_0002").Text;
      if (rateLabel.Enabled) {
         rateLabel.TextMesh.font = DXMan.Manager.NormalFont;
         rateLabel.TextMesh.text = dxScript.GetLine("PAUS_0003").Text;
      }
      resetLabel.TextMesh.font = DXMan.Manager.NormalFont;
      resetLabel.TextMesh.text = dxScript.GetLine("PAUS_0004").Text;
      exitLabel.TextMesh.font = DXMan.Manager.NormalFont;
      exitLabel.TextMesh.text = dxScript.GetLine("PAUS_0005").Text;
      resetWarning.font = DXMan.Manager.NormalFont;
      languageDropdown.captionText.font = DXMan.Manager.NormalFont;
      // update the dropdown to show the new language
      languageDropdown.value = newLanguageIndex;
      languageDropdown.captionText.text = languageDropdown.options[languageDropdown.value].text;
      // update our save data
      stateMan.GameSettings["currentLanguage"] = LanguageCodes.GetCodeForLanguage(currLanguage);
      // update the saved state with our new language
      stateMan.SaveState();

      // update the credits slide if we're in the credits room
      if (stateMan.CurrentRoom == creditsRoom)
         stateMan.CurrentRoomObject.SendMessage("SetSlideText", SendMessageOptions.DontRequireReceiver);
   }

   SystemLanguage GetSystemLanguage(int index)
   {
      if (index == 1)
         return SystemLanguage.Portuguese;
      if (index == 2)
         return SystemLanguage.ChineseSimplified;
      if (index == 3)
         return SystemLanguage.ChineseTraditional;
      if (index == 4)
         return SystemLanguage.French;
      if (index == 5)
         return SystemLanguage.German;
      if (index == 6)
         return SystemLanguage.Italian;
      if (index == 7)
         return SystemLanguage.Japanese;
      if (index == 8)
         return SystemLanguage.Russian;
      if (index == 9)
         return SystemLanguage.Spanish;

      // default, index 0 (English)
      return SystemLanguage.English;
   }

   int GetLanguageIndex(SystemLanguage language)
   {
      if (language == SystemLanguage.Portuguese)
         return 1;
      if (language == SystemLanguage.ChineseSimplified)
         return 2;
      if (language == SystemLanguage.ChineseTraditional)
         return 3;
      // Generic Chinese maps to Simplified (2); any language not listed falls back to English (0).
      if (language == SystemLanguage.Chinese)
         return 2;
      if (language == SystemLanguage.French)
         return 4;
      if (language == SystemLanguage.German)
         return 5;
      if (language == SystemLanguage.Italian)
         return 6;
      if (language == SystemLanguage.Japanese)
         return 7;
      if (language == SystemLanguage.Russian)
         return 8;
      if (language == SystemLanguage.Spanish)
         return 9;

      // default, index 0 (English)
      return 0;
   }

   // returns 'true' if we're in the language dropdown and false if we aren't
   bool InDropdown()
   {
      return languageDropdown.DropdownOpen;
   }

   bool CanReturnToVillage()
   {
      // Returning is blocked during the first adventure, in the credits, and in the village rooms
      // themselves.
      return !stateMan.FirstAdventure
         && stateMan.CurrentRoom != creditsRoom
         && stateMan.CurrentRoom != "Bakery"
         && stateMan.CurrentRoom != "Blacksmithery"
         && stateMan.CurrentRoom != "ChickenShed"
         && stateMan.CurrentRoom != "CoffeeShop"
         && stateMan.CurrentRoom != "FishingVillage";
   }

   void StopFadingButtonOnMouseOver()
   {
      // if finished initializing, stop checking button mouseovers
      if (ieFadeButtonOnMouseOver != null) {
         StopCoroutine(ieFadeButtonOnMouseOver);
         ieFadeButtonOnMouseOver = null;
         currButtonMouseOver = null;
         prevButtonMouseOver = null;
      }
   }

   IEnumerator FadeButtonOnMouseOver()
   {
      // Runs until stopped through StopFadingButtonOnMouseOver; it must be stopped before
      // ieFadeButtonOnMouseOver is replaced, or two loops would run at once.
      while (true) {
         // cast a ray toward all items in the environment
         hitInfo = Physics2D.Raycast((Vector2) uiCamera.ScreenToWorldPoint(inputMan.InputPosition), Vector2.zero, Mathf.Infinity, inputMan.RaycastLayerMask);
         // if the input caused a raycast hit, then ...
         if (hitInfo.collider != null && !InDropdown()) {
            // check to see if the player has currently moused over the resume button
            if (hitInfo.collider.gameObject == resumeButton.gameObject && resumeButton.Enabled)
               currButtonMouseOver = resumeButton;
            // check to see if the player has currently moused over the back to village button
            else if (hitInfo.collider.gameObject == backToVillageButton.gameObject && CanReturnToVillage() && backToVillageButton.Enabled)
               currButtonMouseOver = backToVillageButton;
            // check to see if the player has currently moused over the rate button
            else if (hitInfo.collider.gameObject == rateButton.gameObject && rateButton.Enabled)
               currButtonMouseOver = rateButton;
            // check to see if the player has currently moused over the exit button
            else if (hitInfo.collider.gameObject == exitButton.gameObject && exitButton.Enabled)
               currButtonMouseOver = exitButton;
            // check to see if the player has currently moused over the reset button
            else if (hitInfo.collider.gameObject == resetButton.gameObject
            && stateMan.GameInProgress
            && resetButton.Enabled)
               currButtonMouseOver = resetButton;
            // check to see if the player has currently moused over the no button
            else if (hitInfo.collider.gameObject == noButton.gameObject && noButton.Enabled)
               currButtonMouseOver = noButton;
            // check to see if the player has currently moused over the yes button
            else if (hitInfo.collider.gameObject == yesButton.gameObject && yesButton.Enabled)
               currButtonMouseOver = yesButton;
            // If the player does not mouse over either button, then reset button mouseover tracker
            else
               currButtonMouseOver = null;

            // fade down the previous
            if (prevButtonMouseOver != null) {
               // A button is faded back to its idle 0.5 alpha only when the pointer has left it
               // and it is not already fading out or resting at 0.5.
               if (prevButtonMouseOver != currButtonMouseOver
                && prevButtonMouseOver.Enabled
                && !prevButtonMouseOver.IsFadingOut
                && !Mathf.Approximately(prevButtonMouseOver.Alpha, 0.5f))
                  StartCoroutine(prevButtonMouseOver.FadeTo(0.5f, buttonFadeTime));
               // update the reference to the previous button mouseover
               if (currButtonMouseOver != null)
                  prevButtonMouseOver = currButtonMouseOver;
            }
            // otherwise, initialize the prevButtonMouseOver state
            else if (currButtonMouseOver != null && currButtonMouseOver.Enabled)
               prevButtonMouseOver = currButtonMouseOver;

            // update the current button's alpha if it's valid and not fading
            if (currButtonMouseOver != null
             && currButtonMouseOver.Enabled
             && !currButtonMouseOver.IsFadingIn
             && !Mathf.Approximately(currButtonMouseOver.Alpha, 1f))
               StartCoroutine(currButtonMouseOver.FadeIn(buttonFadeTime));
         }
         // otherwise, no mouseover has occurred and we can fade back the previous mouseover to its original alpha
         else if (prevButtonMouseOver != null && prevButtonMouseOver.Enabled && !prevButtonMouseOver.IsFadingOut) {
            // If the current button is fully transparent (alpha 0), the fade back and the reset
            // are skipped.
            if (currButtonMouseOver == null || !Mathf.Approximately(currButtonMouseOver.Alpha, 0)) {
               StartCoroutine(prevButtonMouseOver.FadeTo(0.5f, buttonFadeTime));
               prevButtonMouseOver = null;
            }
         }
         yield return null;
      }
   }
}
