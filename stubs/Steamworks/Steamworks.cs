// Stand-in for Steamworks.NET and the Steam client: achievements live in memory for the run, results reach Callback<T> handlers on RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks {
	public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultInvalidParam = 8 }

	public struct AppId_t {
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct CGameID {
		public ulong m_GameID;
		public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
		public static explicit operator ulong(CGameID id) { return id.m_GameID; }
	}

	public struct UserStatsReceived_t {
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t {
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t {
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public class Callback<T> {
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func) {
			SteamAPI.handlers.Add(func);
			return new Callback<T>();
		}
	}

	public static class SteamAPI {
		internal static readonly List<Delegate> handlers = new List<Delegate>();
		static readonly Queue<Action> pending = new Queue<Action>();

		/// Starts a fresh client: no handlers, nothing pending, no achievements, stats not yet loaded.
		public static bool Init() {
			handlers.Clear();
			pending.Clear();
			SteamUserStats.Reset();
			return true;
		}

		/// Delivers everything posted since the last call to the handlers registered for its type.
		public static void RunCallbacks() {
			for (int n = pending.Count; n > 0; n--) pending.Dequeue()();
		}

		internal static void Post<T>(T data, Action before = null) {
			pending.Enqueue(() => {
				before?.Invoke();
				foreach (Delegate d in handlers.ToArray())
					if (d is Callback<T>.DispatchDelegate h) h(data);
			});
		}
	}

	public static class SteamUtils {
		/// The stand-in client runs as Steam's public test app.
		public static AppId_t GetAppID() { return new AppId_t(480); }
	}

	public static class SteamUserStats {
		/// The result the next StoreStats gets; it goes back to OK once used. A failure is answered
		/// with false, stores nothing, and posts UserStatsStored_t with this result.
		public static EResult NextStoreResult = EResult.k_EResultOK;

		static bool loaded; // set when the stats requested by RequestCurrentStats have arrived
		static readonly HashSet<string> set = new HashSet<string>(), stored = new HashSet<string>();
		static ulong GameID { get { return (ulong)new CGameID(SteamUtils.GetAppID()); } }

		internal static void Reset() {
			loaded = false;
			set.Clear();
			stored.Clear();
		}

		public static bool RequestCurrentStats() {
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK }, () => loaded = true);
			return true;
		}

		public static bool GetAchievement(string name, out bool achieved) {
			achieved = loaded && set.Contains(name);
			return loaded;
		}

		public static bool SetAchievement(string name) {
			if (loaded) set.Add(name);
			return loaded;
		}

		/// The stand-in has no display text for its achievements.
		public static string GetAchievementDisplayAttribute(string name, string key) { return string.Empty; }

		/// Sends the achievements set since the last store; each new one is printed and answered with
		/// UserAchievementStored_t, then the whole store with UserStatsStored_t.
		public static bool StoreStats() {
			if (!loaded) return false;
			EResult result = NextStoreResult;
			NextStoreResult = EResult.k_EResultOK;
			if (result == EResult.k_EResultOK) {
				foreach (string name in set) {
					if (!stored.Add(name)) continue;
					Console.WriteLine("[steam] achievement unlocked: " + name);
					SteamAPI.Post(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
				}
			}
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = result });
			return result == EResult.k_EResultOK;
		}
	}
}
