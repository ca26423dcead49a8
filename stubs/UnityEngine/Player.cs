// Stand-in for Unity's player loop: a fixed simulated frame of 1/60 s that calls Start, Update,
// LateUpdate, triggers and coroutines in Unity's order, and destroys objects at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Player {
		public const float FrameTime = 1f / 60f;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static List<MonoBehaviour> deferred; // while a scene is built, Awake waits for the whole scene
		/// <summary>Exceptions that the game's code threw; Unity logs them and goes on, so does the player.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		public static bool Quit { get; internal set; }

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToList(); }

		internal static MethodInfo FindMethod(Type type, string name) {
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return methods[(type, name)] = found;
		}

		internal static void Call(Component c, string name, object arg = null) {
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null || c.destroyed) return;
			try {
				object result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
			} catch (TargetInvocationException e) { Report(e.InnerException); }
		}

		internal static void Report(Exception e) {
			Errors.Add(e);
			Console.Error.WriteLine("[error] " + e);
		}

		internal static void ComponentAdded(Component c) {
			if (!(c is MonoBehaviour mb)) return;
			if (deferred != null) deferred.Add(mb);
			else if (c.gameObject.activeInHierarchy) Wake(mb);
		}

		/// <summary>Runs Awake (and OnEnable) of the behaviours that a scene or a clone built, in order.</summary>
		internal static void WakeDeferred(List<MonoBehaviour> built) {
			foreach (MonoBehaviour mb in built) if (mb.gameObject.activeInHierarchy && !mb.destroyed) Wake(mb);
		}

		static void Wake(MonoBehaviour mb) {
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool nowActive) {
			foreach (Transform t in go.transform.SelfAndDescendants()) {
				if (t != go.transform && !t.gameObject.activeSelf) continue;
				foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList()) {
					if (nowActive) { if (deferred == null || !deferred.Contains(mb)) Wake(mb); }
					else if (mb.awoken) {
						mb.StopAllCoroutines();
						if (mb.enabled) Call(mb, "OnDisable");
					}
				}
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb, bool value) {
			if (!mb.awoken) return;
			Call(mb, value ? "OnEnable" : "OnDisable");
		}

		internal static void Destroy(Object obj, float t) {
			if (obj is null) return;
			doomed.Add((obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj) {
			if (obj is null || obj.destroyed) return;
			if (obj is GameObject go) {
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				foreach (Component c in go.components.ToList()) Dispose(c, active);
				go.transform.parent?.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
			} else if (obj is Component c) {
				// Destroying a Transform destroys its whole object here, unlike Unity, which
				// refuses to destroy a Transform and logs an error.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				Dispose(c, c.gameObject.activeInHierarchy);
				c.gameObject.components.Remove(c);
			} else obj.destroyed = true;
		}

		static void Dispose(Component c, bool active) {
			if (c is MonoBehaviour mb) {
				mb.StopAllCoroutines();
				if (mb.awoken && mb.enabled && active) Call(mb, "OnDisable");
				if (mb.awoken) Call(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		/// <summary>The running behaviours in the order their objects were made.</summary>
		static List<MonoBehaviour> Live() {
			return objects.Where(o => !o.destroyed && o.activeInHierarchy)
				.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(m => m.enabled && m.awoken && !m.destroyed).ToList();
		}

		/// <summary>Runs one frame of the game.</summary>
		public static void Frame() {
			DestroyDoomed();
			Time.Advance();
			Input.BeginFrame();
			SceneManagement.SceneManager.Progress();
			// No FixedUpdate message is ever sent, and physics steps once per frame and only while
			// timeScale is above 0, unlike Unity, which calls FixedUpdate zero or more times a
			// frame by its fixed time step.
			if (Time.timeScale > 0) {
				Physics2D.Step();
				Coroutine.Resume(y => y is WaitForFixedUpdate);
			}
			foreach (MonoBehaviour mb in Live()) if (!mb.started && mb.enabled && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
			foreach (MonoBehaviour mb in Live()) if (mb.started && mb.enabled && !mb.destroyed) Call(mb, "Update");
			foreach (Animator a in objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components.OfType<Animator>()).ToList()) a.Tick();
			Coroutine.Resume(y => y == null || (y is float until && Time.time + 0.0001f >= until) || (y is AsyncOperation op && op.isDone));
			foreach (MonoBehaviour mb in Live()) if (mb.started && mb.enabled && !mb.destroyed) Call(mb, "LateUpdate");
			Coroutine.Resume(y => y is WaitForEndOfFrame);
			DestroyDoomed();
		}

		static void DestroyDoomed() {
			foreach (var d in doomed.ToList()) {
				if (d.at > Time.time) continue;
				doomed.Remove(d);
				DestroyNow(d.obj);
			}
		}

		/// <summary>Runs frames for the given seconds of unscaled game time.</summary>
		public static void Run(float seconds) {
			for (int frames = Mathf.RoundToInt(seconds / FrameTime); frames > 0 && !Quit; frames--) Frame();
		}

		/// <summary>Sends OnApplicationQuit to every behaviour, as Unity does when the game ends.</summary>
		public static void QuitGame() {
			foreach (MonoBehaviour mb in objects.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList()) Call(mb, "OnApplicationQuit");
			Quit = true;
		}

		/// <summary>Removes every object and sets the game's static fields back, as a new launch would (tests).</summary>
		public static void Reset() {
			foreach (GameObject go in objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
			foreach (Type t in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Assembly-CSharp").SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition)) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				if (t.TypeInitializer == null) continue;
				var init = new System.Reflection.Emit.DynamicMethod("init", null, Type.EmptyTypes, t.Module, true);
				var il = init.GetILGenerator();
				il.Emit(System.Reflection.Emit.OpCodes.Call, t.TypeInitializer);
				il.Emit(System.Reflection.Emit.OpCodes.Ret);
				init.Invoke(null, null);
			}
			objects.Clear(); doomed.Clear(); Errors.Clear(); Quit = false; deferred = null;
			Time.Reset(); Input.Reset(); SceneManagement.SceneManager.Reset(); Physics2D.Reset(); Random.InitState(0);
		}

		internal static GameObject Find(string path) {
			string[] parts = path.Split('/');
			// Root objects matched by path are returned even when inactive, unlike Unity's
			// GameObject.Find, which returns only active objects.
			foreach (GameObject root in AllObjects().Where(o => o.transform.parent == null && o.name == parts[0])) {
				Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
				if (t != null) return t.gameObject;
			}
			return AllObjects().FirstOrDefault(o => o.name == path && o.activeInHierarchy);
		}

		internal static Object Clone(Object original, Transform parent) {
			if (original is GameObject go) return CloneTree(go, parent);
			if (original is Component c) {
				GameObject copy = CloneTree(c.gameObject, parent);
				return copy.components[c.gameObject.components.IndexOf(c)];
			}
			// Other objects become new blank instances with only the name copied, unlike Unity,
			// which copies their serialized data and adds "(Clone)" to the name.
			Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
			asset.name = original.name;
			return asset;
		}

		static GameObject CloneTree(GameObject original, Transform parent) {
			var map = new Dictionary<Object, Object>();
			List<MonoBehaviour> outer = deferred;
			deferred = new List<MonoBehaviour>();
			GameObject copy = CopyObject(original, map);
			copy.name = original.name + "(Clone)";
			if (original.prefab) copy.SetActive(true);
			foreach (var pair in map) {
				if (!(pair.Key is Component src) || src is Transform) continue;
				// Every instance field is copied here, private and unserialized ones included, and
				// only Object references and arrays of them are remapped to the copies, so a List
				// field stays shared with the original; Unity copies only serialized fields and
				// gives the clone its own lists.
				for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(pair.Value, Remap(f.GetValue(src), map));
			}
			copy.transform.SetParent(parent, false);
			List<MonoBehaviour> built = deferred;
			deferred = outer;
			if (outer != null) outer.AddRange(built); else WakeDeferred(built);
			return copy;
		}

		static GameObject CopyObject(GameObject original, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
			map[original] = copy;
			Transform ot = original.transform, ct = copy.transform;
			ct.localPosition = ot.localPosition; ct.localRotation = ot.localRotation; ct.localScale = ot.localScale;
			map[ot] = ct;
			foreach (Component c in original.components.Skip(1)) {
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
				if (cc is Behaviour b && c is Behaviour ob) b.enabled = ob.enabled;
				ComponentAdded(cc);
			}
			foreach (Transform child in ot.children) CopyObject(child.gameObject, map).transform.SetParent(ct, false);
			copy.SetActive(original.activeSelf);
			return copy;
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			if (value is Object o && map.TryGetValue(o, out Object mapped)) return mapped;
			if (value is Array a && a.GetType().GetElementType().IsSubclassOf(typeof(Object))) {
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			return value;
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>A running coroutine: resumed by the player loop according to what it last yielded.</summary>
	public sealed class Coroutine : YieldInstruction {
		static readonly List<Coroutine> running = new List<Coroutine>();
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		object waitingFor;
		int steppedFrame = -1;
		bool done;
		readonly List<Coroutine> parents = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; running.Add(this); }

		internal void Step() {
			steppedFrame = Time.frameCount;
			object current;
			try {
				if (!routine.MoveNext()) { Finish(); return; }
				current = routine.Current;
			} catch (Exception e) { Player.Report(e); Finish(); return; }
			if (current is IEnumerator nested) current = owner.StartCoroutine(nested);
			if (current is WaitForSeconds wait) current = Time.time + wait.seconds;
			waitingFor = current;
			if (current is Coroutine child) { if (child.done) Step(); else child.parents.Add(this); }
		}

		/// <summary>Stops it; a coroutine that waited on it goes on in the next frame.</summary>
		internal void Stop() {
			End();
			foreach (Coroutine parent in parents) parent.waitingFor = null;
		}

		void End() { done = true; running.Remove(this); owner.coroutines.Remove(this); }

		void Finish() {
			End();
			foreach (Coroutine parent in parents) if (!parent.done) parent.Step();
		}

		internal static void Resume(Func<object, bool> ready) {
			foreach (Coroutine co in running.ToList())
				if (!co.done && co.steppedFrame < Time.frameCount && !(co.waitingFor is Coroutine) && ready(co.waitingFor)) co.Step();
		}
		internal static void Reset() { running.Clear(); }
	}

	public static class Time {
		public static float timeScale = 1;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get { return Player.FrameTime; } }
		/// <summary>
		/// Fixed at one frame and read-only here, unlike Unity, where it defaults to 0.02 s and can
		/// be set.
		/// </summary>
		public static float fixedDeltaTime { get { return Player.FrameTime; } }
		public static int frameCount { get; private set; }
		internal static void Advance() {
			frameCount++;
			deltaTime = Player.FrameTime * timeScale;
			time += deltaTime;
			unscaledTime += Player.FrameTime;
		}
		internal static void Reset() { timeScale = 1; time = 0; deltaTime = 0; unscaledTime = 0; frameCount = 0; Coroutine.Reset(); }
	}
}
