// Stand-in for Unity's scene loading. Scenes are not written: a scene is built from the Room class
// named by the scene name without spaces (root object room_<Name>) and the other root objects its
// settings name, every null serialized reference
// is filled with a new child object or a blank placeholder, and src/Scenes/<Scene name>.json sets
// the values a scene would hold (fields, positions, array lengths, extra components).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	public class AsyncOperation : YieldInstruction {
		internal string sceneName;
		internal int loadedFrame = -1;
		public bool allowSceneActivation = true;
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1 : loadedFrame >= 0 ? 0.9f : 0; } }
	}

	/// <summary>Builds objects the way a scene file would hold them.</summary>
	public static class SceneBuilder {
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly List<Action> links = new List<Action>(); // references to objects of the scene, set once all are built

		public static Type FindType(string name) {
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
				.FirstOrDefault(t => t.Name == name && (typeof(Object).IsAssignableFrom(t) || t.IsEnum));
		}

		internal static string SettingsFile(string settingsName) { return Path.Combine(AppContext.BaseDirectory, "Scenes", settingsName + ".json"); }

		static Dictionary<string, JsonElement> Settings(string settingsName) {
			string file = SettingsFile(settingsName);
			var result = new Dictionary<string, JsonElement>();
			if (File.Exists(file))
				foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject()) result[p.Name] = p.Value;
			return result;
		}

		/// <summary>Builds a scene: the root object carrying the given component, and any other root
		/// object that the settings name, each filled as a scene holds it; Awake runs once all are built.</summary>
		public static GameObject Build(string objectName, Type type, string settingsName) {
			var settings = Settings(settingsName);
			List<MonoBehaviour> outer = Player.deferred;
			Player.deferred = new List<MonoBehaviour>();
			GameObject root = null;
			// Root objects are made in the order the settings list them (the main one first if unlisted),
			// which is the order their Awake and Start run in.
			foreach (string name in settings.Keys.Where(k => !k.Contains('/')).Prepend(objectName).Distinct().OrderBy(k => k == objectName && !settings.ContainsKey(k) ? -1 : settings.Keys.ToList().IndexOf(k))) {
				GameObject go = new GameObject(name);
				if (name == objectName) {
					root = go;
					if (type != null) go.AddComponent(type);
				}
				Populate(go, name, new List<Component>(), settings);
			}
			foreach (Action link in links) link();
			links.Clear();
			List<MonoBehaviour> built = Player.deferred;
			Player.deferred = outer;
			Player.WakeDeferred(built);
			return root;
		}

		static void Populate(GameObject go, string path, List<Component> chain, Dictionary<string, JsonElement> settings) {
			settings.TryGetValue(path, out JsonElement own);
			if (own.ValueKind == JsonValueKind.Object)
				foreach (JsonProperty p in own.EnumerateObject()) {
					switch (p.Name) {
						case "position": go.transform.localPosition = (Vector3)Convert(p.Value, typeof(Vector3)); break;
						case "scale": go.transform.localScale = (Vector3)Convert(p.Value, typeof(Vector3)); break;
						case "active": go.SetActive(p.Value.GetBoolean()); break;
						case "tag": go.tag = p.Value.GetString(); break;
						case "layer": go.layer = p.Value.GetInt32(); break;
						default:
							Type t = FindType(p.Name) ?? throw new ArgumentException("No component " + p.Name + " for " + path);
							if (go.GetComponent(t) == null) go.AddComponent(t);
							break;
					}
				}
			foreach (Component c in go.components.ToList()) {
				if (c is Transform) continue;
				JsonElement values = own.ValueKind == JsonValueKind.Object && own.TryGetProperty(c.GetType().Name, out JsonElement v) ? v : default;
				Fill(c, c, go, path, chain.Append(c).ToList(), values, settings);
			}
			// Objects that the settings place under this one and that no field made
			foreach (string key in settings.Keys.Where(k => k.StartsWith(path + "/") && !k.Substring(path.Length + 1).Contains('/')).ToList()) {
				string childName = key.Substring(path.Length + 1);
				if (go.transform.Find(childName) != null) continue;
				GameObject child = new GameObject(childName);
				child.transform.SetParent(go.transform, false);
				Populate(child, key, chain, settings);
			}
		}

		static IEnumerable<FieldInfo> Serialized(Type type) {
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
						yield return f;
		}

		static void Fill(object target, Component owner, GameObject go, string path, List<Component> chain, JsonElement values, Dictionary<string, JsonElement> settings) {
			foreach (FieldInfo f in Serialized(target.GetType())) {
				JsonElement given = values.ValueKind == JsonValueKind.Object && values.TryGetProperty(f.Name, out JsonElement g) ? g : default;
				Type ft = f.FieldType;
				if (IsReference(ft)) {
					if (IsPath(given, ft)) links.Add(() => f.SetValue(target, Resolve(ft, given.GetString())));
					else if (f.GetValue(target) as Object == null) f.SetValue(target, Reference(ft, f.Name, given, go, path, chain, settings));
				} else if (ft.IsArray && IsReference(ft.GetElementType())) {
					Type et = ft.GetElementType();
					if (given.ValueKind == JsonValueKind.Undefined && f.GetValue(target) != null) continue;
					int n = given.ValueKind == JsonValueKind.Number ? given.GetInt32() : given.ValueKind == JsonValueKind.Array ? given.GetArrayLength() : 0;
					Array a = Array.CreateInstance(et, n);
					for (int i = 0; i < n; i++) {
						JsonElement item = given.ValueKind == JsonValueKind.Array ? given[i] : default;
						int index = i;
						if (IsPath(item, et)) links.Add(() => a.SetValue(Resolve(et, item.GetString()), index));
						else a.SetValue(Reference(et, f.Name + i, item, go, path, chain, settings), i);
					}
					f.SetValue(target, a);
				} else if (given.ValueKind == JsonValueKind.String && IsEvent(ft)) {
					object evt = f.GetValue(target) ?? Activator.CreateInstance(ft);
					f.SetValue(target, evt);
					links.Add(() => Listen(evt, given.GetString()));
				} else if (given.ValueKind == JsonValueKind.Array && (ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : null) is Type item && IsPlainClass(item)) {
					// A list of the game's serializable classes: each is filled as a component's fields are
					Array items = Array.CreateInstance(item, given.GetArrayLength());
					for (int i = 0; i < items.Length; i++) {
						items.SetValue(New(item), i);
						Fill(items.GetValue(i), owner, go, path, chain, given[i], settings);
					}
					f.SetValue(target, ft.IsArray ? items : Activator.CreateInstance(ft, items));
				} else if (IsPlainClass(ft)) {
					object inner = f.GetValue(target) ?? New(ft);
					Fill(inner, owner, go, path, chain, given, settings);
					f.SetValue(target, inner);
				} else if (given.ValueKind != JsonValueKind.Undefined) {
					f.SetValue(target, Convert(given, ft));
				} else if (f.GetValue(target) == null) {
					if (ft == typeof(string)) f.SetValue(target, "");
					else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
					else if (ft == typeof(AnimationCurve)) f.SetValue(target, new AnimationCurve());
				}
			}
		}

		static bool IsEvent(Type t) {
			for (; t != null; t = t.BaseType) if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Events.UnityEvent<>)) return true;
			return false;
		}

		/// <summary>Adds the listener a scene wires to an event: "object path:Method", the method of the
		/// first component there that takes the event's argument.</summary>
		static void Listen(object evt, string wiring) {
			string[] parts = wiring.Split(':');
			MethodInfo add = evt.GetType().GetMethod("AddListener");
			Type action = add.GetParameters()[0].ParameterType;
			foreach (Component c in Resolve(typeof(GameObject), parts[0]) is GameObject go ? go.GetComponents<Component>() : new Component[0]) {
				MethodInfo m = c.GetType().GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, action.GetGenericArguments(), null);
				if (m != null) { add.Invoke(evt, new object[] { Delegate.CreateDelegate(action, c, m) }); return; }
			}
			throw new ArgumentException("Scene settings name no method " + wiring);
		}

		/// <summary>A serializable class of the game's that a scene keeps inside a component.</summary>
		static bool IsPlainClass(Type t) {
			return t.IsClass && t.IsSerializable && !t.IsAbstract && !t.IsArray && t != typeof(string) && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}

		/// <summary>An instance as a scene's data makes it: through its parameterless constructor if it has one.</summary>
		static object New(Type t) {
			return t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		static bool IsReference(Type t) { return typeof(Object).IsAssignableFrom(t); }

		/// <summary>A string that names no class is the path of an object of the scene to refer to.</summary>
		static bool IsPath(JsonElement given, Type type) {
			return (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) && given.ValueKind == JsonValueKind.String && FindType(given.GetString()) == null;
		}

		static Object Resolve(Type type, string path) {
			GameObject found = Player.Find(path) ?? throw new ArgumentException("Scene settings name no object " + path);
			return type == typeof(GameObject) ? found : found.GetComponent(type);
		}

		static Object Reference(Type type, string name, JsonElement given, GameObject go, string path, List<Component> chain, Dictionary<string, JsonElement> settings) {
			if (given.ValueKind == JsonValueKind.String && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
				return type == typeof(TextAsset) ? Resources.Load<TextAsset>(given.GetString()) : Named(type, given.GetString());
			if (given.ValueKind == JsonValueKind.String) type = FindType(given.GetString()) ?? type;
			if (typeof(Component).IsAssignableFrom(type)) {
				Component above = chain.FirstOrDefault(c => c.GetType() == type);
				if (above != null) return above;
			} else if (type != typeof(GameObject)) return Placeholder(type, name);
			GameObject child = new GameObject(name);
			child.transform.SetParent(go.transform, false);
			// A field named ...Prefab holds an asset to copy, not an object of the scene: it stays asleep
			child.prefab = name.EndsWith("Prefab");
			if (child.prefab) child.SetActive(false);
			Component made = type == typeof(GameObject) ? null : child.GetComponent(type) ?? child.AddComponent(type);
			Populate(child, path + "/" + name, made == null ? chain : chain.Append(made).ToList(), settings);
			return made ?? (Object)child;
		}

		// An asset the settings name is one asset in every scene, as a project's assets are
		static readonly Dictionary<(Type, string), Object> named = new Dictionary<(Type, string), Object>();
		static Object Named(Type type, string name) {
			if (!named.TryGetValue((type, name), out Object asset)) named[(type, name)] = asset = Placeholder(type, name);
			return asset;
		}

		static Object Placeholder(Type type, string name) {
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		static object Convert(JsonElement e, Type t) {
			if (t == typeof(bool)) return e.GetBoolean();
			if (t == typeof(int)) return e.GetInt32();
			if (t == typeof(float)) return e.GetSingle();
			if (t == typeof(string)) return e.GetString();
			if (t.IsEnum) return Enum.Parse(t, e.GetString());
			float[] n = e.ValueKind == JsonValueKind.Array && e.EnumerateArray().All(x => x.ValueKind == JsonValueKind.Number)
				? e.EnumerateArray().Select(x => x.GetSingle()).ToArray() : null;
			if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
			if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
			if (t == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
			if (t == typeof(AnimationCurve))
				return new AnimationCurve(e.EnumerateArray().Select(k => k.GetArrayLength() < 4 ? new Keyframe(k[0].GetSingle(), k[1].GetSingle())
					: new Keyframe(k[0].GetSingle(), k[1].GetSingle(), k[2].GetSingle(), k[3].GetSingle())).ToArray());
			if (t.IsClass && e.ValueKind == JsonValueKind.Object) {
				object o = Activator.CreateInstance(t);
				foreach (FieldInfo f in Serialized(t)) if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(o, Convert(v, f.FieldType));
				return o;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item, t.GetGenericArguments()[0]));
				return list;
			}
			if (t.IsArray) {
				Array a = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
				for (int i = 0; i < a.Length; i++) a.SetValue(Convert(e[i], t.GetElementType()), i);
				return a;
			}
			throw new ArgumentException("Scene settings can't set a " + t.Name);
		}
	}

	namespace SceneManagement {
		public struct Scene {
			public string name { get; internal set; }
			public bool IsValid() { return name != null; }
		}
		public enum LoadSceneMode { Single, Additive }

		public static class SceneManager {
			static readonly List<AsyncOperation> loading = new List<AsyncOperation>();
			static Scene active;

			public static Scene GetActiveScene() { return active; }
			/// <summary>Puts a root object kept across loads back in the scene, so the next load replaces it.</summary>
			public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.persistent = false; }
			/// <summary>The scene replaces the active one at the start of the next frame.</summary>
			public static void LoadScene(string sceneName) {
				AsyncOperation op = LoadSceneAsync(sceneName);
				if (op != null) op.loadedFrame = Time.frameCount;
			}
			public static AsyncOperation LoadSceneAsync(string sceneName) {
				if (RoomType(sceneName) == null && !File.Exists(SceneBuilder.SettingsFile(sceneName))) {
					Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
					return null;
				}
				AsyncOperation op = new AsyncOperation { sceneName = sceneName };
				loading.Add(op);
				return op;
			}

			static Type RoomType(string sceneName) { return SceneBuilder.FindType(sceneName.Replace(" ", "")); }

			/// <summary>Each frame: a requested scene is loaded by the next frame and replaces the active
			/// one once its activation is allowed.</summary>
			internal static void Progress() {
				foreach (AsyncOperation op in loading.ToList()) {
					if (op.loadedFrame < 0) { op.loadedFrame = Time.frameCount; continue; }
					if (!op.allowSceneActivation) continue;
					loading.Remove(op);
					Activate(op.sceneName);
					op.isDone = true;
				}
			}

			static void Activate(string sceneName) {
				foreach (GameObject go in Player.AllObjects().Where(o => o.transform.parent == null && !o.persistent)) Player.DestroyNow(go);
				active = new Scene { name = sceneName };
				Console.WriteLine("[scene] " + sceneName);
				Type room = RoomType(sceneName);
				SceneBuilder.Build("room_" + sceneName.Replace(" ", ""), room, sceneName);
			}

			internal static void Reset() { loading.Clear(); active = default(Scene); }
		}
	}
}
