// Stand-in for Steamworks.NET's SteamManager: starts the stand-in Steam client on Awake and pumps its callbacks each frame.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour {
	static SteamManager instance;
	bool initialized;

	public static bool Initialized { get { return instance != null && instance.initialized; } }

	void Awake() {
		instance = this;
		initialized = SteamAPI.Init();
	}

	void Update() {
		if (initialized) SteamAPI.RunCallbacks();
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}
}
