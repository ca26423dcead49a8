/*
 * Holds every piece of saved game state in roomState, a dictionary of named sections: settings,
 * visited scenes, visited paths, shelf books and one flag set per room. Each section starts as a
 * copy of the built-in defaultRoomState and is written whole with BinaryFormatter to one file
 * under persistentDataPath. Awake builds a fresh copy, can swap it for the saved file, and starts
 * the autosave loop; saves also run on pause, quit, room entry, resets and adventure completion.
 * Scene changes go LoadRoom, then LoadComplete polling, then ActivateNextRoom, which sends OnExit
 * to the old room root; the new room calls SetCurrentRoom, which records it and sends OnEnter. The
 * cached section fields must be re-pointed whenever roomState or one of those sections is
 * replaced. When an adventure ends, GetAdventureCode scores the visited scenes, shelves the result
 * as a book and room state is reset.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using static BurlyEngine;

/// <summary>
/// Manages the current level and data levels (things that change about a level)
/// The core of State Management
/// </summary>
public class StateMan : MonoBehaviour
{
    /// <summary>
    /// Keep track of an async operation for level loading.
    /// </summary>
    private AsyncOperation   asyncLoad;

    /// <summary>
    /// Handles binary serialization of the save game.
    /// </summary>
    private BinaryFormatter  binaryFormatter;

    /// <summary>
    /// When set, Awake replaces the fresh state with the save file, provided that file exists at
    /// saveGamePath.
    /// </summary>
    [ SerializeField ]
    private   bool          autoLoadLastSave;

    /// <summary>
    /// Should the game be saved automatically? If this is turned off, you must 
    /// call the SaveState() method to save the state to persistent storage.
    /// </summary>
    [ SerializeField ]
    private   bool          autoSaveEnabled;

    /// <summary>
    /// How often in seconds the saved state should be stored. This only works if
    /// both this is greater than 0 and AutoSaveEnabled is set to true.
    /// </summary>
    [ SerializeField ]
    private   float         autoSaveInterval;

    /// <summary>
    /// Should this game report to analytics upon completion?
    /// </summary>
    [ SerializeField ]
    private   bool          analyticsEnabled;

    /// <summary>
    /// Prefix for the custom events in this game so they can be sorted in the 
    /// analytics dashboard.
    /// </summary>
    [ SerializeField ]
    private   string        analyticsPrefix;
    
    /// <summary>
    /// Only read in Awake, and only together with Manager.TestBuild, to force the adventure count
    /// to 1.
    /// </summary>
    [ SerializeField ]
    private   bool          notFirstAdventure;
 
    /// <summary>
    /// Multiplier applied to the summed scene scores in GetAdventureCode.
    /// </summary>
    private   const   int   adventureKey            = 1204;

    /// <summary>
    /// Message names sent with SendMessage to the current room's root object.
    /// </summary>
    private   const   string onEnter                = "OnEnter";
    private   const   string onExit                 = "OnExit";
    private   const   string onSaveState            = "OnSaveState";
    /// <summary>
    /// Five characters long, which is why room names are trimmed with Remove(0, 5).
    /// </summary>
    private   const   string roomUnderscore         = "room_";

    /// <summary>
    /// Keys into roomState and gameSettings; strMainMenu and strWarpZone are also compared against
    /// the active scene name.
    /// </summary>
    private   const   string strGameInProgress      = "gameInProgress";
    private   const   string strMainMenu            = "Main Menu";
    private   const   string strCredits             = "Credits";
    private   const   string strWarpZone            = "Warp Zone";
    private   const   string strCurrentRoom         = "currentRoom";
    private   const   string strSettings            = "Settings";
    private   const   string strShelfBooks          = "ShelfBooks";
    private   const   string strVisitedPaths        = "VisitedPaths";
    private   const   string strVisitedScenes       = "VisitedScenes";
    private   const   string strNumAdventures       = "numAdventures";

    /// <summary>
    /// Template that is only ever copied from, never handed out, so resets always start from these
    /// values.
    /// </summary>
    private   Dictionary<string, Dictionary<string, object>> defaultRoomState;
    /// <summary>
    /// Live state; this whole dictionary is what SaveState serializes and LoadState replaces.
    /// </summary>
    private   Dictionary<string, Dictionary<string, object>> roomState;
    /// <summary>
    /// Cached references into roomState sections; they go stale whenever roomState or those
    /// sections are replaced, so every such place re-reads them.
    /// </summary>
    private   Dictionary<string, object>    gameSettings;
    private   Dictionary<string, object>    shelfBooks;
    private   Dictionary<string, object>    visitedPaths;
    private   Dictionary<string, object>    visitedScenes;
    
    /// <summary>
    /// Null until the first SetCurrentRoom; receives OnEnter, OnExit and OnSaveState.
    /// </summary>
    private   GameObject    currentRoomObject;
    /// <summary>
    /// Opened and closed within a single SaveState or LoadState call.
    /// </summary>
    private   Stream        fileStream;

    private   string        activeSceneName;
    /// <summary>
    /// currentRoom is the root object's name without its prefix, nextRoom the scene name last
    /// requested by LoadRoom, previousRoom whatever SetPreviousRoom was given.
    /// </summary>
    private   string        currentRoom;
    private   string        nextRoom;
    private   string        previousRoom;

    /// <summary>
    /// The leading slash lets it be appended directly to Application.persistentDataPath in Awake.
    /// </summary>
    private   string        saveGameFilename;
    private   string        saveGamePath;



    /// <summary>
    /// Only fills the default template and the file name; no live state exists until Awake calls
    /// ResetGame(true).
    /// </summary>
    public StateMan()
    {
        // Section keys match either the str constants above or a room name, which GetRoomState
        // looks up after stripping the room_ prefix from a root object name.
        defaultRoomState = new Dictionary<string, Dictionary<string, object>>
        {
            {   strSettings, new Dictionary <string, object> 
                {
                    { "loadSuccessful",           false },
                    { strGameInProgress,          false },
                    { strNumAdventures,           0 },
                    { "adventureCode",            string.Empty},
                    { strCurrentRoom,             strMainMenu },
                    { "playerHasDragged",         false },
                    { "playerHasDraggedRorbu",    false },
                    { "hasSetLanguage",           false },
                    { "currentLanguage",          "EN" }
                }
            },

            {   strVisitedScenes, new Dictionary <string, object> 
                {
                    { "Whale",                      false },
                    { "TheDraug",                   false },
                    { "TheKraken",                  false },
                    { "TrollIsland",                false },
                    { "LeviathanEncounter",         false },
                    { "TheMaelstrom",               false },
                    { "TheMermaids",                false },
                    { "TheSeals",                   false },
                    { "TheUdrost",                  false },
                    { "WispsCave",                  false },
                    { "SjoormAbove",                false },
                    { "SjoormBelow",                false },
                    { "TheForest",                  false }
                }
            },

            {   strVisitedPaths, new Dictionary <string, object> 
                {
                    { "numEggs",                    0 },
                    { "numChicks",                  0 },
                    { "eggPositions",               new BurlyVector3[5] },
                    { "talkedToCow",                false },
                    { "discussedBarrels",           false },
                    { "talkedToNymphsAboutBarrels", false },
                    { "hatchNoBarrels",             false },
                    { "hatchWithBarrels",           false },
                    { "waitedWithNymphs",           false },
                    { "lostDraugRace",              false },
                    { "wonDraugRace",               false },
                    { "tamedKraken",                false },
                    { "submergedByKraken",          false },
                    { "outwittedTroll",             false },
                    { "tossedByTroll",              false },
                    { "wispsCliff",                 false },
                    { "wispsBackDoor",              false },
                    { "wispsCliffLast",             false },
                    { "wispsBackDoorLast",          false },
                    { "leviathanOpen",              false },
                    { "leviathanClose",             false },
                    { "udrostRaft",                 false },
                    { "udrostSink",                 false },
                    { "maelstromExpand",            false },
                    { "maelstromCollapse",          false },
                    { "maelstromExpandLast",        false },
                    { "maelstromCollapseLast",      false },
                    { "mermaidsDive",               false },
                    { "mermaidsBoatSink",           false },
                    { "sealsSurface",               false },
                    { "sealsSpellBreak",            false },
                    { "sjoormAbove",                false },
                    { "sjoormAboveSelkies",         false },
                    { "sjoormBelow",                false },
                    { "sjoormFinale",               false },
                    { "conclusionFinale",           false },
                    { "foundCard",                  false }
                }
            },

            {   strShelfBooks, new Dictionary <string, object> 
                {
                    { "Book1Code",                  string.Empty },
                    { "Book1BranchOne",             string.Empty },
                    { "Book1BranchTwo",             string.Empty },
                    { "Book1BranchThree",           string.Empty },
                    { "Book2Code",                  string.Empty },
                    { "Book2BranchOne",             string.Empty },
                    { "Book2BranchTwo",             string.Empty },
                    { "Book2BranchThree",           string.Empty },
                    { "Book3Code",                  string.Empty },
                    { "Book3BranchOne",             string.Empty },
                    { "Book3BranchTwo",             string.Empty },
                    { "Book3BranchThree",           string.Empty },
                    { "Book4Code",                  string.Empty },
                    { "Book4BranchOne",             string.Empty },
                    { "Book4BranchTwo",             string.Empty },
                    { "Book4BranchThree",           string.Empty },
                    { "Book5Code",                  string.Empty },
                    { "Book5BranchOne",             string.Empty },
                    { "Book5BranchTwo",             string.Empty },
                    { "Book5BranchThree",           string.Empty },
                    { "Book6Code",                  string.Empty },
                    { "Book6BranchOne",             string.Empty },
                    { "Book6BranchTwo",             string.Empty },
                    { "Book6BranchThree",           string.Empty },
                    { "Book7Code",                  string.Empty },
                    { "Book7BranchOne",             string.Empty },
                    { "Book7BranchTwo",             string.Empty },
                    { "Book7BranchThree",           string.Empty },
                    { "Book8Code",                  string.Empty },
                    { "Book8BranchOne",             string.Empty },
                    { "Book8BranchTwo",             string.Empty },
                    { "Book8BranchThree",           string.Empty },
                    { "Book9Code",                  string.Empty },
                    { "Book9BranchOne",             string.Empty },
                    { "Book9BranchTwo",             string.Empty },
                    { "Book9BranchThree",           string.Empty },
                    { "Book10Code",                 string.Empty },
                    { "Book10BranchOne",            string.Empty },
                    { "Book10BranchTwo",            string.Empty },
                    { "Book10BranchThree",          string.Empty },
                    { "Book11Code",                 string.Empty },
                    { "Book11BranchOne",            string.Empty },
                    { "Book11BranchTwo",            string.Empty },
                    { "Book11BranchThree",          string.Empty },
                    { "Book12Code",                 string.Empty },
                    { "Book12BranchOne",            string.Empty },
                    { "Book12BranchTwo",            string.Empty },
                    { "Book12BranchThree",          string.Empty }
                }
            },

            {   "MainMenu", new Dictionary <string, object> 
                {
                }
            },

            {   "FishingVillage", new Dictionary <string, object> 
                {
                    { "didMapNarrative",        false },
                    { "talkedToMusician",       false }
                }
            },

            {   "Bakery", new Dictionary <string, object> 
                {
                    { "talkedToBaker",          false },
                    { "talkedToBakerReplay",    false }
                }
            },

            {   "Blacksmithery", new Dictionary <string, object> 
                {
                    { "talkedToBlacksmith",       false },
                    { "talkedToBlacksmithReplay", false }
                }
            },

            {   "ChickenShed", new Dictionary <string, object> 
                {
                }
            },

            {   "CoffeeShop", new Dictionary <string, object> 
                {
                    { "bookOneLeaningLeft",     true },
                    { "bookTwoLeaningLeft",     false },
                    { "bookThreeLeaningLeft",   false },
                    { "talkedToOldBeard",       false },
                    { "leftAfterConclusion",    false },
                    { "discussedCard",          false }
                }
            },

            {   "WhaleInterior", new Dictionary <string, object> 
                {
                    { "movedBurlyMen",          false },
                    { "talkedToNymphs",         false },
                    { "discussedBarrels",       false },
                    { "pickedUpBarrels",        false }
                }
            },

            {   "WhaleHatch", new Dictionary <string, object> 
                {
                    { "discussedExitWithBarrels",   false },
                    { "discussedExitWithoutBarrels", false }
                }
            },
            
            {   "TheDraug", new Dictionary <string, object> 
                {
                    { "hasLanded",              false },
                    { "timeHasPassed",          false },
                    { "inRace",                 false }
                }
            },

            {   "TheKraken", new Dictionary <string, object> 
                {
                    { "hasLanded",              false },
                    { "hasLookedLeft",          false },
                    { "hasDiscoveredIsland",    false },
                    { "inBattle",               false }
                }
            },

            {   "TrollIsland", new Dictionary <string, object> 
                {
                    { "arrivedAtIsland",        false },
                    { "awakenedTroll",          false },
                    { "trollHasReturned",       false }
                }
            },

            {   "WispsCave", new Dictionary <string, object> 
                {
                    { "introComplete",          false },
                    { "activatedWisp",          false },
                    { "arrivedAtTunnel",        false },
                    { "choseLeftTunnel",        false },
                    { "choseRightTunnel",       false }
                }
            },

            {   "LeviathanEncounter", new Dictionary <string, object> 
                {
                    { "introComplete",          false },
                    { "leviathanRevealed",      false }
                }
            },

            {   "TheUdrost", new Dictionary <string, object> 
                {
                    { "introComplete",          false },
                    { "raftRevealed",           false }
                }
            },

            {   "TheMaelstrom", new Dictionary <string, object> 
                {
                    { "introComplete",          false }
                }
            },

            {   "TheMermaids", new Dictionary <string, object> 
                {
                    { "introComplete",          false }
                }
            },

            {   "TheSeals", new Dictionary <string, object> 
                {
                    { "introComplete",          false }
                }
            },

            {   "SjoormEncounter", new Dictionary <string, object> 
                {
                    { "belowWispsUdrostLeviathanMermaids", false },
                    { "belowMaelstrom",         false },
                    { "belowSeals",             false },
                    { "aboveBarrels",           false },
                    { "aboveBarrelsFromMaelstrom", false },
                    { "aboveRaft",              false },
                    { "aboveRock",              false },
                    { "aboveRowboat",           false },
                    { "aboveTree",              false },
                    { "arrivedAtForest",        false }
                }
            },

            {   strCredits, new Dictionary <string, object> 
                {
                }
            },

            {   "Test", new Dictionary <string, object> 
                {
                }
            }
        };

        saveGameFilename = "/burlySave.burly";
    }



	/// <summary>
	/// True only when all 21 listed flags are true; other VisitedPaths entries such as the egg
	/// counts, talkedToCow, the *Last flags and the Sjoorm flags do not count.
	/// </summary>
	public bool AllPathsVisited
	{
		get 
        {
		    // Each entry is unboxed as bool, so every key must be present and hold a bool or this
		    // throws; && stops at the first false flag.
		    return ( ( bool )VisitedPaths [ "hatchNoBarrels" ] &&
				     ( bool )VisitedPaths [ "hatchWithBarrels" ] &&
				     ( bool )VisitedPaths [ "waitedWithNymphs" ] &&
				     ( bool )VisitedPaths [ "lostDraugRace" ]    &&
				     ( bool )VisitedPaths [ "wonDraugRace" ]     &&
				     ( bool )VisitedPaths [ "tamedKraken" ]      &&
				     ( bool )VisitedPaths [ "submergedByKraken" ] &&
				     ( bool )VisitedPaths [ "outwittedTroll" ]   &&
				     ( bool )VisitedPaths [ "tossedByTroll" ]    &&
				     ( bool )VisitedPaths [ "wispsCliff" ]       &&
				     ( bool )VisitedPaths [ "wispsBackDoor" ]    &&
                     ( bool )VisitedPaths [ "leviathanOpen" ]    &&
                     ( bool )VisitedPaths [ "leviathanClose" ]   &&
				     ( bool )VisitedPaths [ "udrostRaft" ]       &&
				     ( bool )VisitedPaths [ "udrostSink" ]       &&
				     ( bool )VisitedPaths [ "maelstromExpand" ]  &&
				     ( bool )VisitedPaths [ "maelstromCollapse" ] &&
				     ( bool )VisitedPaths [ "mermaidsDive" ]     &&
				     ( bool )VisitedPaths [ "mermaidsBoatSink" ] &&
				     ( bool )VisitedPaths [ "sealsSurface" ]     &&
				     ( bool )VisitedPaths [ "sealsSpellBreak" ] );
		}
	}



    /// <summary>
    /// True if the game should report to analytics upon completion.
    /// </summary>
    public bool AnalyticsEnabled
    {
        get
        {
            return analyticsEnabled;
        }
    }

	public bool FirstAdventure
	{
		get
		{
			// True only while the stored adventure count is exactly 0.
			return NumAdventures == 0 ? true : false;
		}
	}

    /// <summary>
    /// Loaded from save games only. Is there a game already in progress?
    /// </summary>
    public bool GameInProgress
    {
        get
        {
            // Becomes true through GameStarted and returns to false only on ResetGame(true),
            // because ResetAllRooms keeps the settings section.
            return ( bool )gameSettings [ strGameInProgress ];
        }
    }



    public bool HasSetLanguage
    {
        get
        {
            // Kept across ResetGame(true), like the language itself.
            return ( bool )gameSettings [ "hasSetLanguage" ];
        }
    }



    /// <summary>
    /// Is the game in the process of loading a new scene?
    /// </summary>
    public  bool IsLoadingRoom
    {
        get
        {
            // Non-null from LoadRoom until ActivateNextRoom clears it, including loads started
            // with activateImmediately true.
            return asyncLoad != null ? true : false;
        }
    }



    /// <summary>
    /// Determines what type of adventure the player is in
    /// </summary>
    public  Dictionary<string, object> GameSettings
    {
        get
        {
            // Returns the live section, so writes by callers go straight into what SaveState
            // serializes.
            return gameSettings;
        }
    }



    /// <summary>
    /// Contains book names as well as unique codes determined by branches taken in a given adventure
    /// </summary>
    public  Dictionary<string, object> ShelfBooks
    {
        get
        {
            // Live section; GetAdventureCode fills slots Book1 through Book12 and no reset in this
            // class clears them except ResetGame(true).
            return shelfBooks;
        }
    }



    /// <summary>
    /// Keeps track of which paths have been visited
    /// </summary>
    public  Dictionary<string, object> VisitedPaths
    {
        get
        {
            // Live section, kept by ResetAllRooms so visited paths accumulate across adventures.
            return visitedPaths;
        }
    }



    /// <summary>
    /// Keeps track of visited branches and determines room unique code
    /// </summary>
    public  Dictionary<string, object> VisitedScenes
    {
        get
        {
            // Live section that ResetAllRooms replaces with all-false defaults, which is why
            // GetAdventureCode must run first.
            return visitedScenes;
        }
    }



    /// <summary>
    /// The root GameObject for the current room. This receives the enter, exit
    /// and save state messages.
    /// </summary>
    /// <returns>The current room object.</returns>
    public GameObject CurrentRoomObject
    {
        get
        {
            // Set a fixed update after SetCurrentRoom starts, so it can lag the newly active scene
            // briefly.
            return currentRoomObject;
        }
    }



    /// <summary>
    /// Returns the number of times the player has completed an Adventure game
    /// </summary>
    public int NumAdventures
    {
        get
        {
            // Unboxed as int, so the stored value must stay an int; only GetAdventureCode and the
            // test-build branch in Awake change it.
            return ( int )gameSettings [ strNumAdventures ];
        }
    }



    public string CurrentLanguage
    {
        get
        {
            // Defaults to "EN" and survives ResetGame(true).
            return ( string )gameSettings [ "currentLanguage" ];
        }
    }



    /// <summary>
    /// Gets the level name for the current room.
    /// </summary>
    public string CurrentRoom
    {
        get
        {
            // Unlike gameSettings currentRoom, which holds the active scene name, this is derived
            // from the root object's name.
            return currentRoom;
        }
    }



    /// <summary>
    /// Returns the level name for the next room. A custom branch (such as one launched from a Quest)
    /// May update the value.
    /// </summary>
    public string NextRoom
    {
        get
        {
            // Holds the name actually requested, so it reads "Main Menu" after a fallback in
            // LoadRoom.
            return nextRoom;
        }
    }



    /// <summary>
    /// Gets the level name for the last room visited. Sometimes this is set
    /// by handlers that launch other levels (such as a Cafe or Book State).
    /// </summary>
    public string PreviousRoom
    {
        get
        {
            // Only changed through SetPreviousRoom.
            return previousRoom;
        }
    }



    /// <summary>
    /// Called when loaded.
    /// </summary>
    private void Awake()
    {
        // Must be built before ResetGame, because ResetGame ends in SaveState, which checks and
        // writes this path.
        saveGamePath = Application.persistentDataPath + saveGameFilename;
        binaryFormatter = new BinaryFormatter();
        // On this first call gameSettings is still null, so language, hasSetLanguage and
        // loadSuccessful come from the defaults; with loadSuccessful false, the SaveState inside
        // writes only if no save file exists yet, leaving an existing save untouched for the load
        // below.
        ResetGame( true );

        if ( autoLoadLastSave && File.Exists( saveGamePath ) )
        {
            // LoadState replaces roomState with the deserialized dictionary when it succeeds.
            LoadState();
            // Re-point the cached sections at the loaded dictionaries; without this they would
            // keep pointing at the fresh copies while roomState is the loaded one.
            gameSettings = roomState [ strSettings ];
            shelfBooks = roomState [ strShelfBooks ];
            visitedPaths = roomState [ strVisitedPaths ];
            visitedScenes = roomState [ strVisitedScenes ];
        }

		if ( Manager.TestBuild && notFirstAdventure )
		{
			// Makes FirstAdventure read false in test builds.
			gameSettings [ strNumAdventures ] = 1;
		}

        // The coroutine ends at once if autosave is off at this point.
        StartCoroutine( AutoSave() );
    }


    private void OnApplicationPause (  )
    {
        // Goes through the same autoSaveEnabled and loadSuccessful gates as every other save.
        SaveState();
    }
    


    private void OnApplicationQuit (  )
    {
        SaveState();
    }



    ////////////////////////////////////////////////////////////////////////////////////////
    /// 
    /// Level management methods
    /// 

    /// <summary>
    /// Sets a flag indicating a game is in progress.
    /// </summary>
    public void GameStarted()
    {
        // SetCurrentRoom calls this the first time a scene other than Main Menu or Warp Zone
        // becomes active.
        gameSettings [ strGameInProgress ] = true;
    }



    public void AdventureComplete()
    {
        // The code must be computed before ResetAllRooms, which swaps VisitedScenes for all-false
        // defaults; in the other order every adventure would score as no scenes visited.
        gameSettings [ "adventureCode" ] = GetAdventureCode();
        // Shelf books, visited paths and settings, including the new count, survive this reset.
        ResetAllRooms();
        SaveState();
    }



    /// <summary>
    /// Loads the room with the named level.
    /// </summary>
    /// <param name="newRoom">The name of the new level to load.</param>
    /// <param name="activateImmediately">If set to <c>true</c> the level is activated immediately after loading.</param>
    public void LoadRoom( string newRoom, bool activateImmediately = false )
    {
        // A load still pending from an earlier call has its activation switched off before the new
        // request is made.
        if ( asyncLoad != null )
        {
            asyncLoad.allowSceneActivation = false;
        }

        asyncLoad = SceneManager.LoadSceneAsync( newRoom );

        // A null result falls back to loading the main menu instead.
        if( asyncLoad == null )
        {
            newRoom = strMainMenu;
            asyncLoad = SceneManager.LoadSceneAsync( newRoom );
        }

        // With the default false the scene loads up to the activation step and waits for
        // ActivateNextRoom.
        asyncLoad.allowSceneActivation = activateImmediately;
        nextRoom = newRoom;

    }



    /// <summary>
    /// Determines if the currently loading level has completed.
    /// </summary>
    /// <returns><c>true</c>, if the level has completed loading, <c>false</c> otherwise.</returns>
    public bool LoadComplete()
    {
        // Unity holds a load whose activation is disallowed at progress 0.9, so reaching 0.9 means
        // loaded and waiting; for example 0.45 returns false.
        if ( asyncLoad != null &&
             asyncLoad.progress < 0.9f )
        {
            return false;
        }

        // Also true when no load is pending at all.
        return true;
    }



    /// <summary>
    /// Loads the named room and enables it automatically when it completes. This can
    /// be handy to turn off certain animations or effects between rooms until a new
    /// room is fully loaded.
    /// </summary>
    /// <param name="newRoom">Name of the level to load.</param>
    public void LoadAndActivateRoom( string newRoom )
    {
        LoadRoom( newRoom );
        // The coroutine polls LoadComplete each frame and then activates, so callers need not
        // track the load.
        StartCoroutine( ActivateNextRoomWhenLoadComplete() );
    }



    /// <summary>
    /// Activates the next room but defers until the end of frame. This can be useful
    /// when starting a coroutine that you need to continue running after room change.
    /// </summary>
    /// <returns>IEnumerator for use with coroutine.</returns>
    public IEnumerator ActivateNextRoomAtEndOfFrame()
    {
        // The activation waits until the current frame has finished rendering.
        yield return new WaitForEndOfFrame();

        ActivateNextRoom();
    }



    public void CallOnExit()
    {
        if ( currentRoomObject != null )
        {
            // RequireReceiver makes Unity log an error if nothing on the root object handles
            // OnExit.
            currentRoomObject.SendMessage( onExit, SendMessageOptions.RequireReceiver );
        }
    }



    /// <summary>
    /// Activates the new level.
    /// </summary>
    public void ActivateNextRoom()
    {
        // The old room gets OnExit before the new scene is allowed to replace it.
        CallOnExit();

        // Requires a pending load from LoadRoom; asyncLoad is dereferenced without a null check.
        asyncLoad.allowSceneActivation = true;
        // Clearing it makes IsLoadingRoom false and LoadComplete true until the next LoadRoom.
        asyncLoad = null;
    }



    /// <summary>
    /// Returns a coroutine that activates the new level when the load is complete.
    /// </summary>
    /// <returns>IEnumerator for use with coroutine.</returns>
    public IEnumerator ActivateNextRoomWhenLoadComplete()
    {
        while ( LoadComplete() == false )
        {
            // Yields one frame per check until LoadComplete reports the scene is ready.
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        ActivateNextRoom();
    }



    ////////////////////////////////////////////////////////////////////////////////////////
    /// 
    /// Room management methods
    /// 

    /// <summary>
    /// Called by RoomControllers when a room has loaded and is active to set current room.
    /// </summary>
    /// <param name="roomObject">Root GameObject of the room</param>
    public IEnumerator SetCurrentRoom( GameObject roomObject )
    {
        // Called after activation, so this is the newly active scene.
        activeSceneName = SceneManager.GetActiveScene().name;
        // Main Menu and Warp Zone neither start a game nor become the saved current room.
        if( activeSceneName != strMainMenu && activeSceneName != strWarpZone )
        {
            if ( ! ( bool )gameSettings [ strGameInProgress ] )
            {
                GameStarted();
            }

            gameSettings [ strCurrentRoom ] = activeSceneName;
        }
        // Runs before currentRoomObject is updated, so OnSaveState goes to the previously recorded
        // room object, if any.
        SaveState();

        // Recording the room and sending OnEnter waits for the next fixed update.
        yield return new WaitForFixedUpdate();

        currentRoomObject = roomObject;
        // Drops the first five characters, the length of room_, so "room_Bakery" becomes "Bakery";
        // the root name must have at least five characters.
        currentRoom = roomObject.name.Remove( 0, 5 );
            
        // RequireReceiver makes Unity log an error if nothing on the new root handles OnEnter.
        currentRoomObject.SendMessage( onEnter, SendMessageOptions.RequireReceiver );
    }



    /// <summary>
    /// Sets the previous room.
    /// </summary>
    /// <param name="roomName">Name of the previous room.</param>
    public void SetPreviousRoom( string roomName )
    {
        // Null is passed through unchanged, and only names carrying the prefix are trimmed, so
        // "Bakery" and "room_Bakery" both end up as "Bakery".
        if ( roomName != null && roomName.StartsWith( roomUnderscore ) )
        {
            //Removes room_ substring from roomName
            previousRoom = roomName.Remove( 0, 5 );
        }
        else
        {
            previousRoom = roomName;
        }
    }



    /// <summary>
    /// Gets the state dictionary for a given room.
    /// </summary>
    /// <returns>The room state.</returns>
    /// <param name="roomName">Room name.</param>
    public Dictionary <string, object> GetRoomState( string roomName )
    {
        //Removes room_ substring from roomName
        roomName = roomName.Remove( 0, 5 );

        // The strip above is unconditional, so callers pass the prefixed name, for example
        // "room_TheDraug" looks up "TheDraug"; an unknown room returns null rather than throwing.
        if ( roomState.ContainsKey( roomName ) )
        {
            // Returns the live section, which ResetRoom updates in place but ResetAllRooms and
            // ResetGame replace, leaving a held reference detached from later saves.
            return roomState[ roomName ];
        }
        return null;
    }



    /// <summary>
    /// Gets the value of a key by level name and key.
    /// </summary>
    /// <returns>The value object of the item.</returns>
    /// <param name="room">The level name.</param>
    /// <param name="key">The key.</param>
    public object GetValue( string room, string key )
    {
        // Takes the bare section name, such as "Bakery"; an unknown room or key throws
        // KeyNotFoundException and the caller casts the result.
        return roomState[ room ][ key ];
    }



    /// <summary>
    /// Sets the value of a key by level name and key.
    /// </summary>
    /// <param name="room">Level to modify.</param>
    /// <param name="key">The key to set.</param>
    /// <param name="value">The value object to assign.</param>
    public void SetValue( string room, string key, object value )
    {
        // An unknown room throws, but an unknown key is added; such a key is saved, survives
        // ResetRoom, and is dropped when the section is replaced by ResetAllRooms or ResetGame.
        roomState[ room ][ key ] = value;
    }



    /// <summary>
    /// Uses name from SetPath to sets a certain path in the adventure as visited
    /// </summary>
    /// <param name="pathName">Name of path to mark as visited</param>
    public void HasVisitedPath( string pathName ) { visitedPaths[ pathName ] = true; }



    /// <summary>
    /// Saves the state. This is called automatically but can be called externall.
    /// </summary>
    public void SaveState()
    {
        // Checked once, before the flags are updated by this write.
        bool saveGameExists = File.Exists( saveGamePath ); 
        // Every write is gated on autoSaveEnabled, so with it off this method writes nothing,
        // including on pause, quit and resets.
        if ( autoSaveEnabled )
        {
            //If the save is fresh or if a save already loaded successfully, save the state 
            if ( ( saveGameExists && ( bool )gameSettings [ "loadSuccessful" ] ) || !saveGameExists )
            {
                // call the save state handler to allow the level state to get 
                // any settings to the state machine.
                if ( currentRoomObject != null )
                {
                    // DontRequireReceiver lets rooms without an OnSaveState handler be saved
                    // without an error.
                    currentRoomObject.SendMessage( onSaveState, SendMessageOptions.DontRequireReceiver );
                }

                // Cleared during the write, so the file always stores false (LoadState sets it
                // back after reading) and, if opening or serializing throws, it stays false, which
                // blocks later writes over the existing file.
                gameSettings [ "loadSuccessful" ] = false;

                // FileMode.Create replaces any existing file with the new contents.
                fileStream = File.Open( saveGamePath, FileMode.Create, FileAccess.Write );
            
                binaryFormatter.Serialize( fileStream, roomState );
                fileStream.Close();

                // A completed write sets it, so once a new game's file exists later saves still
                // pass the gate.
                gameSettings [ "loadSuccessful" ] = true;
            }
        }
    }



    /// <summary>
    /// Loads the saved state.
    /// </summary>
    public void LoadState()
    {
        // Awake checks that the file exists before calling this; File.Open throws when it is
        // missing.
        fileStream = File.Open( saveGamePath, FileMode.Open, FileAccess.Read );

        // An empty file is skipped, leaving the fresh state and its loadSuccessful value as they
        // were.
        if ( Convert.ToInt32( fileStream.Length ) > 0 )
        {
            // A save that can't be read leaves the fresh state in place, and loadSuccessful unset
            // keeps it from being written over.
            try
            {
                roomState = ( Dictionary<string, Dictionary<string, object>> )binaryFormatter.Deserialize( fileStream );

                // Set on the loaded copy because the file itself always holds false.
                roomState [ strSettings ] [ "loadSuccessful" ] = true;
            }
            catch ( SerializationException )
            {
            }
        }

        // Closed on every path through the method, including a caught SerializationException.
        fileStream.Close();
    }



    /// <summary>
    /// A coroutine that auto saves if that setting is turned on.
    /// </summary>
    /// <returns>An Enumerator</returns>
    private IEnumerator AutoSave()
    {
        // The flag is re-read each pass, so switching autosave off ends the loop after the current
        // wait.
        while ( autoSaveEnabled == true )
        {
            // WaitForSeconds uses scaled time; with an interval of 30 a save is attempted every 30
            // seconds of game time.
            yield return new WaitForSeconds( autoSaveInterval );
            SaveState();
        }
    }



    /// <summary>
    /// Resets the saved state. The fresh save will be kept.
    /// </summary>
    public void ResetGame( bool freshSave = false )
    {
        // The fresh path rebuilds every section, including settings, shelf books and visited
        // paths, from the defaults.
        if ( freshSave )
        {
            string currentLanguageKey;
            bool hasSetLanguageKey, loadSuccessfulKey;

            // gameSettings is null only on the first call from Awake.
            if ( gameSettings != null )
            {
                // These three settings are read out before the wipe so they can be restored after
                // it.
                currentLanguageKey = ( string )gameSettings [ "currentLanguage" ];
                hasSetLanguageKey = ( bool )gameSettings [ "hasSetLanguage" ];
                loadSuccessfulKey = ( bool )gameSettings [ "loadSuccessful" ];
            }
            else
            {
                currentLanguageKey = ( string )defaultRoomState [ strSettings ][ "currentLanguage" ];
                hasSetLanguageKey =  ( bool )defaultRoomState [ strSettings ][ "hasSetLanguage" ];
                loadSuccessfulKey = ( bool )defaultRoomState [ strSettings ][ "loadSuccessful" ];
            }

            //If a fresh save is requested, complete wipe the state
            roomState = new Dictionary<string, Dictionary<string, object>>();

            // Explicitly copy the dictionaries from the initialization, otherwise it saves the address and 
            // modifying one modifies all
            foreach (KeyValuePair<string, Dictionary<string, object>> room in defaultRoomState)
            {
                // Each section gets its own dictionary, so edits to roomState never change
                // defaultRoomState.
                roomState [ room.Key ] = new Dictionary<string, object>( room.Value );
            }

            //Resets various global directories
            gameSettings = roomState [ strSettings ];
            gameSettings [ "currentLanguage" ] = currentLanguageKey;
            gameSettings [ "hasSetLanguage" ] = hasSetLanguageKey;
            // Keeping loadSuccessful means the reset does not change whether SaveState may
            // overwrite an existing file.
            gameSettings [ "loadSuccessful" ] = loadSuccessfulKey;
            shelfBooks = roomState [ strShelfBooks ];
            visitedPaths = roomState [ strVisitedPaths ];
            visitedScenes = roomState [ strVisitedScenes ];
            Chicken.ResetTaps();
        }
        else
        {
            //If a fresh save is not requested, copy the initial values into the current state
            ResetAllRooms();
            // Per-room flags and visited scenes return to defaults while settings, shelf books and
            // visited paths are kept, and the saved current room becomes "Fishing Village".
            roomState[ strSettings ][ strCurrentRoom ] = "Fishing Village";
        }

        // Both paths end in SaveState, subject to its gates.
        SaveState();
    }



    
    /// <summary>
    /// The room must exist in both defaultRoomState and roomState; default keys are written into
    /// the existing dictionary, so references from GetRoomState stay live and extra keys added
    /// through SetValue remain.
    /// </summary>
    public void ResetRoom( string room )
    {
        // Explicitly copy the dictionaries from the initialization, otherwise it saves the address and 
        // modifying one modifies all
        foreach (KeyValuePair<string, object> key in defaultRoomState[ room ])
        {
            roomState [ room ][ key.Key ] = defaultRoomState [ room ][ key.Key ];
        }
    }
    /// <summary>
    /// Overwrites current state with the original game initialization.
    /// </summary>
    public void ResetAllRooms()
    {
        foreach (KeyValuePair<string, Dictionary<string, object>> room in defaultRoomState)
        {
            // Settings, shelf books and visited paths carry across adventures; VisitedScenes is
            // not excluded, so it is reset with the rooms.
            if ( room.Key != strSettings && 
                 room.Key != strShelfBooks && 
                 room.Key != strVisitedPaths )
            {
                // A new dictionary per section, so references earlier returned by GetRoomState no
                // longer see the live state.
                roomState [ room.Key ] = new Dictionary<string, object>( room.Value );
            }
        }

        gameSettings            = roomState [ strSettings ];
        shelfBooks              = roomState [ strShelfBooks ];
        visitedPaths            = roomState [ strVisitedPaths ];
        // Only visitedScenes actually changes here; the other three are re-read but are the same
        // dictionaries as before.
        visitedScenes           = roomState [ strVisitedScenes ];
        Chicken.ResetTaps();
    }



    /// <summary>
    /// Adds an event to the built in analytics engine.
    /// </summary>
    /// <param name="eventName">Name of the event.</param>
    /// <param name="eventData">A dictionary of string/object pairs for parameters.</param>
    public void AnalyticsEvent ( string eventName, Dictionary < string, object > eventData )
    {
        if ( analyticsEnabled )
        {
            // The event name is the prefix followed directly by eventName; nothing is sent while
            // analytics is off.
            Analytics.CustomEvent( analyticsPrefix + eventName, eventData );
        }
    }



    /// <summary>
    /// Determines number of visited branches in order to calculate room unique code and assigns names accordingly
    /// </summary>
    /// <returns>The adventure code.</returns>
    public  string  GetAdventureCode()
    {
		// The code is a sum of scene scores times adventureKey, and the shelf entries record which
		// scenes produced it.
		string adventureCode = string.Empty;
        int adventure = 0;
        string adventureStart = string.Empty;
        string adventureBranchOne = string.Empty;
        string adventureBranchTwo = string.Empty;
        string adventureBranchThree = string.Empty;

        // Only the first visited start scene counts, in the order Draug, Kraken, Troll; if none
        // was visited the start adds 0 and stays empty.
        if ( ( bool ) VisitedScenes [ "TheDraug" ] )
        {
            adventure += 1;
            adventureStart = "TheDraug";
        }
        else if ( ( bool ) VisitedScenes [ "TheKraken" ] )
        {
            adventure += 4;
            adventureStart = "TheKraken";
        }
        else if ( ( bool ) VisitedScenes [ "TrollIsland" ] )
        {
            adventure += 7;
            adventureStart = "TrollIsland";
        }

        // Likewise only the first visited branch counts, checked in this order with scores 10, 13,
        // 12, 15, 14 and 17.
        if (( bool ) VisitedScenes [ "WispsCave" ])
        {
            adventure += 10;
            adventureBranchOne = "WispsCave";
        }
        else if ( ( bool ) VisitedScenes [ "TheMaelstrom" ] )
        {
            adventure += 13;
            adventureBranchOne = "TheMaelstrom";
        }
        else if ( ( bool ) VisitedScenes [ "TheSeals" ] )
        {
            adventure += 12;
            adventureBranchOne = "TheSeals";
        }
        else if ( ( bool ) VisitedScenes [ "TheUdrost" ] )
        {
            adventure += 15;
            adventureBranchOne = "TheUdrost";
        }
        else if ( ( bool ) VisitedScenes [ "LeviathanEncounter" ] )
        {
            adventure += 14;
            adventureBranchOne = "LeviathanEncounter";
        }
        else if (( bool ) VisitedScenes [ "TheMermaids" ])
        {
            adventure += 17;
            adventureBranchOne = "TheMermaids";
        }

        // Any adventure without SjoormBelow is recorded as SjoormAbove and scores 2, whether or
        // not SjoormAbove was visited.
        if (( bool )VisitedScenes [ "SjoormBelow"])
        {
            adventure += 1;
            adventureBranchTwo = "SjoormBelow";
        }
        else
        {
            adventure += 2;
            adventureBranchTwo = "SjoormAbove";
        }

        // Example: Kraken (4) plus Maelstrom (13) plus above (2) is 19, and 19 times 1204 gives
        // 22876; Draug, WispsCave and below give 12 and 14448.
        adventure *= adventureKey;

		// Appending the int to the empty string yields its decimal text, such as "22876".
		adventureCode += adventure;

        // A code already on the shelf is not counted or shelved again.
        bool noBookExists = true;
        // The shelf holds twelve books; later adventures are counted but not shelved.
        for ( int i = 0; i < NumAdventures && i < 12; i++ )
        {
            // Checks only the filled slots; with NumAdventures at 3 it compares Book1Code to
            // Book3Code.
            if ( adventureCode == ( string )shelfBooks[ "Book" + ( i + 1 ) + "Code" ] )
            {
                noBookExists = false;
            }
        }

        if ( noBookExists )
        {
            // The count grows for every new code, even past the twelve shelf slots.
            gameSettings [ strNumAdventures ] = ( int )gameSettings [ strNumAdventures ] + 1;

            // After the increment, counts 1 to 12 get a slot and the thirteenth new code onward is
            // not shelved.
            if ( NumAdventures < 13 )
            {
                // A count of 4 fills the Book4 keys.
                string key = "Book" + NumAdventures;

                shelfBooks [ key + "Code" ] = adventureCode;
                // BranchOne holds the start scene, BranchTwo the first branch and BranchThree the
                // Sjoorm side.
                shelfBooks [ key + "BranchOne" ] = adventureStart;
                shelfBooks [ key + "BranchTwo" ] = adventureBranchOne;
                shelfBooks [ key + "BranchThree" ] = adventureBranchTwo;
            }
        }

        // The code is returned even when it matched an existing book.
        return adventureCode;
    }
}
