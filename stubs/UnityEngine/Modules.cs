// Stand-in for Unity's input, camera, 2D physics, renderers, audio, animator, resources, application
// and debug modules: what the game's logic reads works for real; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public enum KeyCode {
		None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Input fed by the start's events: a key press is down one frame and up the next; a touch
	/// also drives the mouse, as Unity simulates the mouse with touches.</summary>
	public static class Input {
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
		static readonly List<KeyCode> pressed = new List<KeyCode>();
		static Touch? nextTouch, touch;
		static readonly Vector3 centre = new Vector3(Screen.width / 2f, Screen.height / 2f); // where a locked pointer is held
		static Vector2 readMouse = centre; // where the pointer was when its movement was last read
		public static Vector3 mousePosition { get; private set; } = centre;
		public static int touchCount { get { return touch.HasValue ? 1 : 0; } }
		public static Touch GetTouch(int index) { return touch.Value; }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		/// "Pause" is Escape; "Interact" is Return or the (touch-simulated) left mouse button.
		public static bool GetButtonUp(string button) { return button == "Pause" ? GetKeyUp(KeyCode.Escape) : GetKeyUp(KeyCode.Return) || GetMouseButtonUp(0); }
		public static bool GetMouseButtonDown(int button) { return touch?.phase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int button) { return touch?.phase == TouchPhase.Ended; }
		public static bool GetMouseButton(int button) { return touch.HasValue && touch.Value.phase != TouchPhase.Ended; }
		/// The project's "Mouse X"/"Mouse Y" sensitivity (Unity's Input Manager setting): a pixel of pointer
		/// movement is a pixel of the UI camera's 1536-unit-tall view.
		static readonly float mouseSensitivity = 1536f / Screen.height;
		/// "Mouse X"/"Mouse Y": the pointer's movement since it was last read, so a software cursor that stood
		/// still while the game took no input catches up with the finger.
		public static float GetAxis(string axis) {
			float moved = axis == "Mouse X" ? mousePosition.x - readMouse.x : mousePosition.y - readMouse.y;
			if (axis == "Mouse X") readMouse.x = mousePosition.x; else readMouse.y = mousePosition.y;
			return moved * mouseSensitivity;
		}

		/// <summary>Presses the key in the next frame and releases it in the one after.</summary>
		public static void PressKey(KeyCode key) { pressed.Add(key); }
		/// <summary>Puts the finger at a screen point, in the given phase, for the next frame.</summary>
		public static void SetTouch(Vector2 position, TouchPhase phase) {
			nextTouch = new Touch { position = position, phase = phase, deltaPosition = touch.HasValue ? position - touch.Value.position : Vector2.zero };
		}

		internal static void BeginFrame() {
			up.Clear();
			foreach (KeyCode k in down) { held.Remove(k); up.Add(k); }
			down.Clear();
			foreach (KeyCode k in pressed) { down.Add(k); held.Add(k); }
			pressed.Clear();
			touch = nextTouch;
			nextTouch = null;
			if (touch.HasValue) mousePosition = touch.Value.position;
		}
		internal static void Reset() { down.Clear(); up.Clear(); held.Clear(); pressed.Clear(); touch = nextTouch = null; mousePosition = readMouse = centre; }
	}

	public static class Screen {
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
	}

	public enum CursorLockMode { None, Locked, Confined }
	public static class Cursor {
		public static bool visible = true;
		public static CursorLockMode lockState;
	}
	public static class QualitySettings {
		public static int antiAliasing;
		public static int vSyncCount;
	}

	/// <summary>An orthographic camera: screen points map linearly to the view around its position.</summary>
	public class Camera : Behaviour {
		public float orthographicSize = 5, nearClipPlane = 0.3f;
		public bool orthographic = true;
		public RenderTexture targetTexture;
		public Color backgroundColor;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera") ?? Object.FindObjectOfType<Camera>(); } }
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Vector3 c = transform.position;
			float unit = 2 * orthographicSize / Screen.height;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			float unit = 2 * orthographicSize / Screen.height;
			return new Vector3((p.x - c.x) / unit + Screen.width / 2f, (p.y - c.y) / unit + Screen.height / 2f, p.z - c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
		public void Render() { }
	}

	/// <summary>A texture a camera would draw into: keeps its size and whether it was created.</summary>
	public class RenderTexture : Object {
		bool created;
		public int width = 256, height = 256, antiAliasing = 1;
		public bool IsCreated() { return created; }
		public bool Create() { return created = true; }
		public void Release() { created = false; }
		public void DiscardContents() { }
	}
	public class Material : Object { public Color color = Color.white; }
	public class Sprite : Object { }
	public class Font : Object { }
	public class Mesh : Object { public Bounds bounds; }
	public class MeshFilter : Component { public Mesh mesh; public Mesh sharedMesh; }

	/// <summary>Keeps colour, bounds and sorting; draws nothing. Bounds are a unit square scaled by the transform.</summary>
	public class Renderer : Component {
		public bool enabled = true;
		public Material material = new Material();
		public Material sharedMaterial;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0)); } }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public static class AudioSettings {
		public static double dspTime { get { return Time.time; } }
	}
	public class AudioClip : Object { public float length = 1; }
	/// <summary>Keeps clip, volume and play state in game time, with no sound.</summary>
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1, pitch = 1, spatialBlend, panStereo, dopplerLevel = 1, maxDistance = 500;
		public AudioRolloffMode rolloffMode;
		public bool loop, mute, playOnAwake = true;
		float startedAt = -1, pausedAt = -1;
		public float time { get { return isPlaying ? (Time.time - startedAt) % Math.Max(clip.length, 0.0001f) : 0; } set { if (isPlaying) startedAt = Time.time - value; } }
		public bool isPlaying { get { return startedAt >= 0 && Time.time >= startedAt && clip != null && (loop || Time.time - startedAt < clip.length); } }
		public void Play() { startedAt = Time.time; pausedAt = -1; }
		public void PlayScheduled(double time) { Play(); startedAt += (float)(time - AudioSettings.dspTime); }
		public void Stop() { startedAt = pausedAt = -1; }
		public void Pause() { if (isPlaying) { pausedAt = Time.time - startedAt; startedAt = -1; } }
		public void UnPause() { if (pausedAt >= 0) { startedAt = Time.time - pausedAt; pausedAt = -1; } }
	}

	public class AnimationClip : Object { public float length = 1; }
	public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips = new AnimationClip[0]; }
	public struct AnimatorStateInfo {
		internal int hash;
		internal float started, length;
		public float normalizedTime { get { return (Time.time - started) / (length > 0 ? length : 1); } }
		public bool IsName(string name) { return hash == Animator.StringToHash(name); }
		public int shortNameHash { get { return hash; } }
	}
	/// <summary>Keeps its parameters. Without a controller a trigger or Play names the state it plays, at
	/// once. A controller as a scene holds it ("Trigger>State" from any state, "From/Trigger>State" from
	/// one, "From/>State" once From has played, "?Bool>State" or "From/!Bool>State" while a bool is true or false, "State=seconds" a clip's length, else 1 s) is followed as
	/// Unity's is: triggers are taken at the next update, in the order they were set, and one that leads
	/// nowhere from the current state plays nothing; its states are those it names; a lone name is the one it starts in;
	/// "State:Method" is an event at the end of State's clip, sent to the object once a play.</summary>
	public class Animator : Behaviour {
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		readonly List<(int id, int frame)> triggers = new List<(int, int)>();
		AnimatorStateInfo state;
		float eventsSentFor = -1; // When the state whose end events were sent started
		public string[] controller = new string[0];
		public RuntimeAnimatorController runtimeAnimatorController { get {
			return new RuntimeAnimatorController { animationClips = controller.Where(c => c.Contains('=')).Select(c => new AnimationClip { name = c.Split('=')[0], length = float.Parse(c.Split('=')[1], System.Globalization.CultureInfo.InvariantCulture) }).ToArray() };
		} }
		public bool isInitialized { get { return true; } }
		public static int StringToHash(string name) { return name.GetHashCode(); }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { parameters[id] = value; GetCurrentAnimatorStateInfo(0); } // a bool's transitions are taken as it changes
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return parameters.TryGetValue(id, out object v) && (bool)v; }
		public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { parameters[id] = value; }
		public float GetFloat(string name) { return parameters.TryGetValue(StringToHash(name), out object v) ? (float)v : 0; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) {
			if (controller.Any(c => c.Contains('>'))) triggers.Add((id, Time.frameCount));
			else Enter(id, Time.time);
		}
		public void Play(string name, int layer = -1, float normalizedTime = 0) { Enter(StringToHash(name), Time.time); }
		public bool HasState(int layer, int hash) { return controller.Any(c => c.Split('>', '/', '=', ':').Any(n => n != "" && StringToHash(n) == hash)); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) {
			if (state.hash == 0 && controller.FirstOrDefault(c => c.IndexOfAny(new[] { '>', '=', ':' }) < 0) is string entry) Enter(StringToHash(entry), Time.time); // a lone name is the state it starts in
			for (bool moved = true; moved;) {
				moved = false;
				if (state.normalizedTime >= 1 && Transition(state.hash, "") is int next) {
					Enter(next, state.started + (state.length > 0 ? state.length : 1));
					moved = true;
				} else if (triggers.Count > 0 && triggers[0].frame < Time.frameCount) {
					int id = triggers[0].id;
					triggers.RemoveAt(0);
					if ((Transition(state.hash, id) ?? Transition(null, id)) is int to) Enter(to, Time.time);
					moved = true;
				} else if ((Transition(state.hash, null) ?? Transition(null, null)) is int met && met != state.hash) {
					Enter(met, Time.time);
					moved = true;
				}
			}
			return state;
		}
		public void Rebind() { parameters.Clear(); triggers.Clear(); state = default(AnimatorStateInfo); }
		public void Update(float deltaTime) { }

		/// <summary>Each frame: a state that has played to its end sends its events.</summary>
		internal void Tick() {
			if (!enabled || !controller.Any(c => c.Contains(':'))) return;
			AnimatorStateInfo s = GetCurrentAnimatorStateInfo(0);
			if (s.normalizedTime < 1 || s.started == eventsSentFor) return;
			eventsSentFor = s.started;
			foreach (string c in controller.Where(c => c.Contains(':') && StringToHash(c.Split(':')[0]) == s.hash)) SendMessage(c.Split(':')[1]);
		}

		void Enter(int hash, float started) {
			AnimationClip clip = runtimeAnimatorController.animationClips.FirstOrDefault(c => StringToHash(c.name) == hash);
			state = new AnimatorStateInfo { hash = hash, started = started, length = clip != null ? clip.length : 1 };
		}
		// The state a transition of the controller leads to from a state (any state when null) on a trigger ("" once played),
		// or (trigger null) on bools' values ("?Bool" while true, "!Bool" while false, "?A&?B" while both hold)
		int? Transition(int? from, object trigger) {
			foreach (string c in controller.Where(c => c.Contains('>'))) {
				string[] sides = c.Split('>'), cause = sides[0].Split('/');
				string on = cause[cause.Length - 1];
				bool fromMatches = cause.Length == 1 ? from == null : from == StringToHash(cause[0]);
				bool fires = trigger == null ? on.Split('&').All(b => b.Length > 1 && (b[0] == '?' || b[0] == '!') && GetBool(b.Substring(1)) == (b[0] == '?'))
					: trigger is string s ? on == s : on != "" && StringToHash(on) == (int)trigger;
				if (fromMatches && fires) return StringToHash(sides[1]);
			}
			return null;
		}
	}

	public class TextAsset : Object {
		public string text { get; }
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text; }
	}
	/// <summary>Reads Resources/&lt;path&gt;.&lt;ext&gt; from the build output.</summary>
	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			if (typeof(T) == typeof(TextAsset)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			return null;
		}
	}

	public enum SystemLanguage {
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}
	public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, Android, IPhonePlayer }

	public static class Application {
		/// <summary>The save folder: $UNITY_PERSISTENT_DATA_PATH, else ~/.local/share/burly.</summary>
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "burly");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		/// <summary>The device's language: $UNITY_SYSTEM_LANGUAGE (a SystemLanguage name), else English.</summary>
		public static SystemLanguage systemLanguage {
			get { return Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE"), out SystemLanguage l) ? l : SystemLanguage.English; }
		}
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isMobilePlatform { get { return false; } }
		public static void OpenURL(string url) { Console.WriteLine("[url] " + url); }
		public static void Quit() { Player.QuitGame(); }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("[error] " + message); }
	}

	namespace Analytics {
		public enum AnalyticsResult { Ok }
		public static class Analytics {
			public static AnalyticsResult CustomEvent(string eventName, IDictionary<string, object> data) {
				Console.WriteLine("[analytics] " + eventName + " " + string.Join(", ", data?.Select(p => p.Key + "=" + p.Value) ?? new string[0]));
				return AnalyticsResult.Ok;
			}
		}
	}

	public class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;
		internal virtual Vector2 Extents { get { return Vector2.zero; } }
		public Bounds bounds {
			get {
				Vector3 s = transform.lossyScale, p = transform.TransformPoint(offset);
				return new Bounds(new Vector3(p.x, p.y, transform.position.z), new Vector3(Mathf.Abs(s.x) * Extents.x * 2, Mathf.Abs(s.y) * Extents.y * 2, 0));
			}
		}
		public bool OverlapPoint(Vector2 point) { Bounds b = bounds; return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y; }
	}
	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
		internal override Vector2 Extents { get { return size * 0.5f; } }
	}
	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
		internal override Vector2 Extents { get { return new Vector2(radius, radius); } }
	}
	public struct RaycastHit2D {
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Transform transform { get { return collider?.transform; } }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	/// <summary>Raycasts against collider bounds, and trigger messages where a trigger's bounds meet another's.</summary>
	public static class Physics2D {
		static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		internal static void Reset() { touching.Clear(); }

		static List<Collider2D> Colliders() {
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
		}

		/// <summary>The nearest collider (lowest z, then the latest made) on the ray from the origin.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1) {
			float norm = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
			Vector2 step = norm == 0 ? Vector2.zero : direction * (1 / norm);
			float length = Math.Min(distance, 100000f);
			foreach (Collider2D c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0)
					.OrderBy(c => c.transform.position.z).ThenByDescending(c => c.gameObject.GetInstanceID())) {
				for (float d = 0; d <= length; d += Math.Max(1f, length / 1000f)) {
					Vector2 p = origin + step * d;
					if (c.OverlapPoint(p)) return new RaycastHit2D { collider = c, point = p };
					if (step == Vector2.zero) break;
				}
			}
			return new RaycastHit2D();
		}

		internal static void Step() {
			List<Collider2D> all = Colliders();
			var now = new HashSet<(Collider2D, Collider2D)>();
			foreach (Collider2D a in all.Where(c => c.isTrigger))
				foreach (Collider2D b in all.Where(b => b != a && b.gameObject != a.gameObject && Meet(a.bounds, b.bounds))) {
					now.Add((a, b));
					now.Add((b, a));
				}
			foreach (var pair in now) Send(pair.Item1, pair.Item2, touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
			foreach (var pair in touching.Where(p => !now.Contains(p)).ToList()) if (pair.Item1) Send(pair.Item1, pair.Item2, "OnTriggerExit2D");
			touching.Clear();
			touching.UnionWith(now);
		}

		static bool Meet(Bounds a, Bounds b) {
			return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
		}

		static void Send(Collider2D to, Collider2D other, string message) {
			foreach (MonoBehaviour mb in to.gameObject.GetComponents<MonoBehaviour>()) if (mb.enabled) Player.Call(mb, message, other);
		}
	}
}
