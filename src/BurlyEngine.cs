using UnityEngine;
using System.Collections.Generic;

public class BurlyEngine : MonoBehaviour {

	public delegate void LocalizedTextUpdate(); // Define the type for adding localized text update methods
	// Build Types: Controls which platform extra object are instantiated or removed for
	[SerializeField] private bool testBuild; // Is this a test build?
	[SerializeField] private bool festivalBuild; // Is this going to an indie showcase?
	[SerializeField] private bool festivalSubmission; // Is this build going to an indie showcase?
	[SerializeField] private bool gameJoltBuild; // Is this going to GameJolt?
	[SerializeField] private bool gogBuild; // Is this going to GOG?
	[SerializeField] private bool googlePlayBuild; // Is this going to Google Play?
	[SerializeField] private bool humbleBuild; // Is this going to Humble?
	[SerializeField] private bool itchBuild; // Is this going to itch.io?
	[SerializeField] private bool macAppStoreBuild; // Is this going to the Mac App Store?
	[SerializeField] private bool steamBuild; // Is this going to Steam?
	[SerializeField] private BurlyCurves burlyCurves;	// Store the burly animation curves instance
	[SerializeField] private BurlyDebug burlyDebug; // Store the burly debug instance
	[SerializeField] private InputMan inputMan; // Store the BurlyEngine's Input Manager instance
	[SerializeField] private StateMan stateMan; // Store the burly state manager instance
	[SerializeField] private BurlySteam burlySteam; // Store the BurlySteam object so we can destroy it for other builds
	[SerializeField] private SteamManager steamManager; // Store the SteamManager object so we can destroy it for other builds

	private static BurlyEngine burlyEngine; // The Burly Engine instance. It's burly and it eats what you give it.
	private bool debugActive; // Should we be debugging?
	private bool hasSetLanguage; // Has the language been properly initialized?
	private List<LocalizedTextUpdate> localizedTextUpdates = new List<LocalizedTextUpdate>(); // What methods do we need to call when showing new text?
	private string languageCode; // Store the current language's code so we don't keep calling it
	private SystemLanguage systemLanguage; // Store the system's language so we don't keep querying English description strings from the system

	// GETS/SETS (Read about the Singleton pattern for why we're using a semi-private constructor and just the one public instance of BurlyEngine)
	public static BurlyEngine Manager { get { return burlyEngine; } }
	public bool DebugActive { get { return this.debugActive; } }
	public bool FestivalBuild { get { return this.festivalBuild; } }
	public bool FestivalSubmission { get { return festivalSubmission; } }
	public bool GameJoltBuild { get { return gameJoltBuild; } }
	public bool GOGBuild { get { return gogBuild; } }
	public bool GooglePlayBuild { get { return googlePlayBuild; } }
	public bool MacAppStoreBuild { get { return macAppStoreBuild; } }
	public bool HumbleBuild { get { return humbleBuild; } }
	public bool ItchBuild { get { return itchBuild; } }
	public bool SteamBuild { get { return this.steamBuild; } }
	public bool HasSetLanguage { get { return this.hasSetLanguage; } }
	public bool TestBuild { get { return testBuild; } }
	public BurlyCurves Curves { get { return this.burlyCurves; } }
	public BurlyDebug DebugManager { get { return this.burlyDebug; } }
	public List<LocalizedTextUpdate> LocalizedTextUpdates { get { return this.localizedTextUpdates; } }
	public InputMan InputManager { get { return inputMan; } }
	public StateMan StateManager { get { return stateMan; } }
	public SystemLanguage SystemLanguage { get { return this.systemLanguage; } }
	public string LanguageCode { get { return this.languageCode; } }

	// Use for instanting object before first call to update
	private void Awake() {
		// Only the first instance to wake becomes the singleton and lives on across scene loads;
		// later copies destroy their whole GameObject.
		if (burlyEngine == null) { // Is there not yet an instance of the class?
			burlyEngine = this; // Create the valuable instnace
			DontDestroyOnLoad(this.gameObject); // Don't destroy any of the components in the engine object
			// Remove any distribution service components that don't match this build
			if (!steamBuild) { // If this isn't a Steam build, destroy Steam-specific exclusive components
				Destroy(burlySteam);
				Destroy(steamManager);
			}
			// Burly game stuffs
			if (!testBuild) { // If this isn't a test build, destroy the debug object denuding it of its debug script
				// Destroys only the BurlyDebug component; DebugManager then refers to a destroyed
				// object.
				Destroy(burlyDebug);
			}
			// Enable the input manager
			inputMan.EnableKeyInput();
		} else { // Oops! Destroy any that whilst instantiating would try to steal attributes from the other one without invoking Awake() on it!
			Destroy(this.gameObject);
		}
	}

	// NOTE: We use this method instead of Awake() because we don't want to risk the code order execution resetting
	//		 the language after the DXMan or UI elements initialized. If that were to happen, you'd have the dialogue
	//		 or UI text resetting to English everytime you start up the game. Everything involving BurlyEngine's
	//		 singleton's Awake() method must not use the language code and especially not rely on the DXMan
	//		 anywhere (including the UI elements). If you put the UI elements in their own 'Canvas' object, you can
	//		 then use Awake() on the object that ported over from the first scene to define the language there and
	//		 not have to worry, provided that the Canvas won't jump between scenes.
	void Start() {
		// A language saved earlier takes priority over the device language.
		if (stateMan.HasSetLanguage) { // Player already picked a language in Options Menu? Change to that language...
			SetLanguage(LanguageCodes.GetLanguageFromCode(stateMan.CurrentLanguage));
		} else { // Try changing to the device's preferred language...
			SetLanguage(Application.systemLanguage);
			// The detected language is written back and marked as chosen, so later launches take
			// the saved branch.
			stateMan.GameSettings["currentLanguage"] = languageCode;
			stateMan.GameSettings["hasSetLanguage"] = true;
		}
		// If there's a pause menu set to this scene, might as well run this code to ensure it's got the latest language set while initializing
		if (PauseMenu.Manager != null) {
			// Runs after SetLanguage, so the pause menu gets the language just set.
			PauseMenu.Manager.UpdateLanguage(systemLanguage);
		}
	}

	// Do any language-related things to keep things all SFW
	public void SetLanguage(SystemLanguage newLanguage) {
		systemLanguage = newLanguage; // Store the new language
		languageCode = LanguageCodes.GetCodeForLanguage(systemLanguage); // Store the language's code
		// A scene with no DXMan still updates localized assets and the registered callbacks.
		if (DXMan.Manager != null) { // Is there a DX manager to update?
			DXMan.Manager.SetLanguage(languageCode); // Tell DXMan what the new language is and have it start updating
		}
		LocalizedObject.UpdateAssets(languageCode); // Update all the localized textures to the current language (See LocalizedObject class)
		// Callbacks run in the order they were added; hasSetLanguage is only set once all of them
		// have run.
		for (int i = 0; i < localizedTextUpdates.Count; i++) { // Loop through all the localization methods that are hooked into LocalizedTextUpdate stuff
			localizedTextUpdates[i](); // Have the hooked stuff update their text!
		}
		hasSetLanguage = true; // Latch!
	}
}
