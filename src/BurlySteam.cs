/*
 * Links the game's story progress to Steam achievements. It asks Steam for the player's current
 * stats and waits for the reply. From then on, each frame it checks every still-locked achievement
 * against flags held by the state manager. Unlocking only marks the entry and raises a store flag;
 * the StoreStats call itself happens afterwards in Start or Update and is retried each frame until
 * Steam accepts it. All Steam work is skipped while SteamManager reports it is not initialized.
 */
using UnityEngine;
using Steamworks;
using static BurlyEngine;

public class BurlySteam : MonoBehaviour {
    /// <summary>
    /// Each member's name, through ToString(), is the API name sent to Steam, so renaming a member
    /// changes which Steam achievement it targets; the numeric values are not used in the code
    /// shown.
    /// </summary>
    private enum Achievement : int {
        GreatBarnacledOne,
        WoodenTrousers,
        FountainOfTheFaithless,
        ThePathOfWaiting,
        TheLongWay,
        ComplimentaryTripToTheAfterlife,
        ABargainToMake,
        VengeanceSatisfied,
        QuiteGoodAtFlowers,
        QuiteGoodAtThrowing,
        GettingYourBeardsWet,
        TheBackDoor,
        IntoTheDeepeningDarkness,
        OutOfTheDeepeningDarkness,
        Begone,
        ThusIsThyFateSealed,
        NiceDay,
        InNeedOfAssistance,
        PoorBeastie,
        FoiledByTheTree,
        ShesAGoner,
        WomenfolkInTheWater,
        WellMet,
        BeardedTravelers,
        YeveDoneIt
    };

	/// <summary>
	/// One entry per enum member, in enum order; the switch in EvaluateAchievements finds each
	/// condition by ID, not by position. The names and descriptions here are replaced by Steam's
	/// display attributes once stats arrive.
	/// </summary>
	private Achievement_t[] m_Achievements = {
        new Achievement_t(Achievement.GreatBarnacledOne, "Great Barnacled One", "It’s dark inside the whale, but the men appear to be intact."),
        new Achievement_t(Achievement.WoodenTrousers, "Wooden Trousers", "“Aye, they’ll float,” nods Steady Beard."),
        new Achievement_t(Achievement.FountainOfTheFaithless, "Fountain of the Faithless", "“Give me water, and I’ll teach it to carry me!”"),
        new Achievement_t(Achievement.ThePathOfWaiting, "The Path of Waiting", "“Time flows quickly in contemplation of the Great One’s splendor.”"),
        new Achievement_t(Achievement.TheLongWay, "The Long Way", "“Really very sorry for scuttling your promotion and all that,” offers Steady Beard."),
        new Achievement_t(Achievement.ComplimentaryTripToTheAfterlife, "Complimentary Trip to the Afterlife", "“Shouldn’t you be a bit more chipper, having won and all?” prods Steady Beard."),
        new Achievement_t(Achievement.ABargainToMake, "A Bargain to Make", "“Right, then. Let’s be off!” commands Brave Beard, striking a leaderly pose."),
        new Achievement_t(Achievement.VengeanceSatisfied, "Vengeance Satisfied", "The creature drags the struggling men deeper beneath the waves, finally tossing them aside in disgust."),
        new Achievement_t(Achievement.QuiteGoodAtFlowers, "QUITE GOOD AT FLOWERS", "“Quick, while we’ve a chance!” whispers Hasty Beard, leading the way to the boat."),
        new Achievement_t(Achievement.QuiteGoodAtThrowing, "QUITE GOOD AT THROWING", "“Great idea!” cuts in Steady Beard. “How about a demonstration?”"),
        new Achievement_t(Achievement.GettingYourBeardsWet, "Getting Your Beards Wet", "The orbs lead on, out through the cavern’s deep tunnels and beyond the island."),
        new Achievement_t(Achievement.TheBackDoor, "The Back Door", "Following the glow of moonlight, the men step out eagerly into the night."),
        new Achievement_t(Achievement.IntoTheDeepeningDarkness, "Into the Deepening Darkness", "The men paddle furiously, but the widening vortex is inescapable."),
        new Achievement_t(Achievement.OutOfTheDeepeningDarkness, "Out of the Deepening Darkness", "Collapsing, the maelstrom tosses the men in their barrels toward the surface."),
        new Achievement_t(Achievement.Begone, "Begone!", "The men push off, paddling the raft beyond the island and into the night."),
        new Achievement_t(Achievement.ThusIsThyFateSealed, "Thus is Thy Fate Sealed", "With a rumble, the island sinks slowly into the sea, carrying all hands with it."),
        new Achievement_t(Achievement.NiceDay, "Nice Day", "Surfacing, they find themselves men once more, who, for the moment, splash about like happy children under the moonlit sky."),
        new Achievement_t(Achievement.InNeedOfAssistance, "In Need of Assistance", "Heedless of the warning, the burly seals spread out as they swim, until the spell around them weakens and they become human once more."),
        new Achievement_t(Achievement.PoorBeastie, "Poor Beastie", "With a piercing screech, the creature disappears back into the depths."),
        new Achievement_t(Achievement.FoiledByTheTree, "Foiled by the Tree", "The jaws snap shut over the shattered tree, launching the men out into the deepening darkness."),
        new Achievement_t(Achievement.ShesAGoner, "She's a Goner", "Clinging to wooden barrels, they watch their beloved ship sink into the depths."),
        new Achievement_t(Achievement.WomenfolkInTheWater, "Womenfolk in the Water", "Finding the dark water empty, the men quickly regret their course of action."),
        new Achievement_t(Achievement.WellMet, "Well Met…", "“Er, hullo,” stammers Brave Beard."),
        new Achievement_t(Achievement.BeardedTravelers, "…Bearded Travelers", "The absurdity of underwater speech only adds to the wonder apparent on his face."),
        new Achievement_t(Achievement.YeveDoneIt, "Ye've Done It", "“This day, you reach the end of a story,” she continues, “and the last of its paths.”"),
	};
	
	/// <summary>
	/// Built from SteamUtils in Start and compared with each callback's game ID so that callbacks
	/// for other games are dropped.
	/// </summary>
	private CGameID m_GameID;
	/// <summary>
	/// True once RequestCurrentStats has returned true; while false, the request is reissued on
	/// every evaluation.
	/// </summary>
	private bool m_bRequestedStats;
	/// <summary>
	/// Set only by an OK UserStatsReceived for this game. Until then no achievement is evaluated,
	/// so no local flag is set before Steam's values are loaded.
	/// </summary>
	private bool m_bStatsValid;
	/// <summary>
	/// Pending-store flag set by UnlockAchievement and cleared only when StoreStats returns true,
	/// so a refused store is retried on the next frame.
	/// </summary>
	private bool m_bStoreStats;
	
	/// <summary>
	/// Registered in Start and held in fields for the component's lifetime; each handler filters by
	/// m_GameID.
	/// </summary>
	protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	protected Callback<UserStatsStored_t> m_UserStatsStored;
	protected Callback<UserAchievementStored_t> m_UserAchievementStored;

    /// <summary>
    /// Taken from Manager in Start. It is read only in evaluation, which returns before touching it
    /// when Steam is not initialized.
    /// </summary>
    StateMan stateMan;
	
	/// <summary>
	/// Returning here skips callback registration, so none of the handlers below will be called for
	/// this component.
	/// </summary>
	private void Start() {
		if (!SteamManager.Initialized) {
			return;
        }
		
		m_GameID = new CGameID(SteamUtils.GetAppID());

		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
		m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        stateMan = Manager.StateManager;
		
		// This first call issues RequestCurrentStats. It cannot unlock anything yet, because
		// m_bStatsValid is still false until Steam's reply is handled.
		EvaluateAchievements();

		if (m_bStoreStats) {
			bool bSuccess = SteamUserStats.StoreStats();
			// A false return keeps the flag set so that Update tries again.
			m_bStoreStats = !bSuccess;
		}
    }
	
	/// <summary>
	/// Runs every frame. EvaluateAchievements does nothing until Steam is initialized and stats are
	/// valid, and m_bStoreStats becomes true only after an unlock.
	/// </summary>
	private void Update() {
        EvaluateAchievements();

		if (m_bStoreStats) {
			bool bSuccess = SteamUserStats.StoreStats();
			m_bStoreStats = !bSuccess;
		}
    }

    private void OnApplicationQuit() {
      // save achievements before closing
      if (!SteamManager.Initialized)
        return;
      // Stores unconditionally, whether or not m_bStoreStats is set, and ignores the result.
      SteamUserStats.StoreStats();
	}
	
	/// <summary>
	/// Called from Start and from every Update. It first makes sure a stats request has been
	/// accepted, then stops until OnUserStatsReceived has set m_bStatsValid.
	/// </summary>
	private void EvaluateAchievements() {
		if (!SteamManager.Initialized) {
			return;
		}
		
		if (!m_bRequestedStats) {
			// Is Steam Loaded? if no, can't get stats, done
			if (!SteamManager.Initialized) {
				m_bRequestedStats = true;
				return;
			}

			// If yes, request our stats
			bool bSuccess = SteamUserStats.RequestCurrentStats();

			// Because the return value is kept, a rejected request leaves the flag false and is
			// issued again on the next frame.
			m_bRequestedStats = bSuccess;
		}
		if (!m_bStatsValid) {
			return;
        }

		// Evaluate all conditions needed to unlock each achievement
		foreach (Achievement_t ach in m_Achievements) {
			// Achieved entries are skipped, so each achievement is set in Steam at most once until
			// a reload from Steam resets the flags. Achievements Steam already reports as earned
			// never reach the switch.
			if (!ach.m_bAchieved) {
                // Every case but the first unlocks when its named VisitedPaths entry, cast to
                // bool, is true. The keys are matched exactly as written here.
                switch (ach.m_eAchievementID) {
                    case Achievement.GreatBarnacledOne:
                        // Unlocks either outside the first adventure or once WhaleInterior's
                        // movedBurlyMen value is true. Because of the short-circuit, GetValue is
                        // called only during the first adventure.
                        if (!stateMan.FirstAdventure || (bool)stateMan.GetValue("WhaleInterior", "movedBurlyMen")) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.WoodenTrousers:
                        if ((bool)stateMan.VisitedPaths["hatchWithBarrels"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.FountainOfTheFaithless:
                        if ((bool)stateMan.VisitedPaths["hatchNoBarrels"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.ThePathOfWaiting:
                        if ((bool)stateMan.VisitedPaths["waitedWithNymphs"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.TheLongWay:
                        if ((bool)stateMan.VisitedPaths["wonDraugRace"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.ComplimentaryTripToTheAfterlife:
                        if ((bool)stateMan.VisitedPaths["lostDraugRace"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.ABargainToMake:
                        if ((bool)stateMan.VisitedPaths["tamedKraken"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.VengeanceSatisfied:
                        if ((bool)stateMan.VisitedPaths["submergedByKraken"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.QuiteGoodAtFlowers:
                        if ((bool)stateMan.VisitedPaths["outwittedTroll"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.QuiteGoodAtThrowing:
                        if ((bool)stateMan.VisitedPaths["tossedByTroll"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.GettingYourBeardsWet:
                        if ((bool)stateMan.VisitedPaths["wispsCliff"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.TheBackDoor:
                        if ((bool)stateMan.VisitedPaths["wispsBackDoor"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.IntoTheDeepeningDarkness:
                        if ((bool)stateMan.VisitedPaths["maelstromExpand"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.OutOfTheDeepeningDarkness:
                        if ((bool)stateMan.VisitedPaths["maelstromCollapse"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.Begone:
                        if ((bool)stateMan.VisitedPaths["udrostRaft"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.ThusIsThyFateSealed:
                        if ((bool)stateMan.VisitedPaths["udrostSink"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.NiceDay:
                        if ((bool)stateMan.VisitedPaths["sealsSurface"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.InNeedOfAssistance:
                        if ((bool)stateMan.VisitedPaths["sealsSpellBreak"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.PoorBeastie:
                        if ((bool)stateMan.VisitedPaths["leviathanOpen"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.FoiledByTheTree:
                        if ((bool)stateMan.VisitedPaths["leviathanClose"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.ShesAGoner:
                        if ((bool)stateMan.VisitedPaths["mermaidsBoatSink"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.WomenfolkInTheWater:
                        if ((bool)stateMan.VisitedPaths["mermaidsDive"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.WellMet:
                        if ((bool)stateMan.VisitedPaths["sjoormAbove"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.BeardedTravelers:
                        if ((bool)stateMan.VisitedPaths["sjoormBelow"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                    case Achievement.YeveDoneIt:
                        // Depends on the conclusionFinale path alone, not on any other achievement
                        // being unlocked.
                        if ((bool)stateMan.VisitedPaths["conclusionFinale"]) {
                            UnlockAchievement(ach);
                        }
                        break;
                }
            }
		}
	}
	
	//-----------------------------------------------------------------------------
	// Purpose: Unlock this achievement
	//-----------------------------------------------------------------------------
	private void UnlockAchievement(Achievement_t achievement) {
		// Setting the flag on the array entry stops EvaluateAchievements from unlocking it again
		// on later frames; this works because Achievement_t is a class, so the foreach variable
		// refers to that entry. The enum name is the API name. Storing is deferred to the
		// m_bStoreStats check, so several unlocks in one pass share a single StoreStats call.
		achievement.m_bAchieved = true;

		// mark it down
		SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

		// Store stats end of frame
		m_bStoreStats = true;
	}
	
	//-----------------------------------------------------------------------------
	// Purpose: We have stats data from Steam. It is authoritative, so update
	//			our data with those results now.
	//-----------------------------------------------------------------------------
	private void OnUserStatsReceived(UserStatsReceived_t pCallback) {
		// Handles the reply to RequestCurrentStats and the reload replayed by OnUserStatsStored.
		// Only an OK result for this game's ID enables evaluation. A failed result leaves
		// m_bStatsValid unchanged, and since m_bRequestedStats stays true, no new request is made.
		if (!SteamManager.Initialized) {
			return;
        }
		
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			if (EResult.k_EResultOK == pCallback.m_eResult) {
				Debug.Log("Received stats and achievements from Steam\n");
				
				// Set before the loop, so evaluation is enabled even if some GetAchievement calls
				// below fail.
				m_bStatsValid = true;
				
				// load achievements
				foreach (Achievement_t ach in m_Achievements) {
					// The out argument overwrites the local unlocked flag with Steam's value. This
					// changes the array entry itself because the foreach variable is a class
					// reference.
					bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
					if (ret) {
						// Steam's display strings replace the built-in name and description only
						// when the lookup succeeded; otherwise the constructor strings stay.
						ach.m_strName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name");
						ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "desc");
					} else {
						Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
					}
				}
			} else {
				Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
			}
		}
	}
	
	//-----------------------------------------------------------------------------
	// Purpose: Our stats data was stored!
	//-----------------------------------------------------------------------------
	private void OnUserStatsStored(UserStatsStored_t pCallback) {
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			// Reports the outcome of a StoreStats call. InvalidParam means Steam reverted some
			// values, so the handler replays an OK UserStatsReceived, which re-reads every
			// achievement flag from Steam.
			if (EResult.k_EResultOK == pCallback.m_eResult) {
				Debug.Log("StoreStats - success");
			} else if (EResult.k_EResultInvalidParam == pCallback.m_eResult) {
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				Debug.Log("StoreStats - some failed to validate");
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
				// The replayed callback carries an OK result and this game's ID, so it passes both
				// checks in OnUserStatsReceived.
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived(callback);
			} else {
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}
	
	//-----------------------------------------------------------------------------
	// Purpose: An achievement was stored
	//-----------------------------------------------------------------------------
	private void OnAchievementStored(UserAchievementStored_t pCallback) {
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			// A max progress of 0 marks a full unlock; any other value is a progress update,
			// logged with its current and max values.
			if (0 == pCallback.m_nMaxProgress) {
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            } else {
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

	/// <summary>
	/// Mutable per-achievement record. As a reference type, it lets the loops above change array
	/// entries through their foreach variables.
	/// </summary>
	private class Achievement_t {
		public Achievement m_eAchievementID;
		public string m_strName;
        public string m_strDescription;
		/// <summary>
		/// Starts false and is then set either by UnlockAchievement or from Steam's reply.
		/// </summary>
		public bool m_bAchieved;

		public Achievement_t(Achievement achievementID, string name, string desc) {
			m_eAchievementID = achievementID;
			m_strName = name;
            m_strDescription = desc;
			m_bAchieved = false;
		}
	}
}
