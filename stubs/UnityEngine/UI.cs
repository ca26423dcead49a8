// Stand-in for Unity's UI and EventSystems: selectables keep their state; the event system hands the
// pointer to its input module each frame and raycasts against 2D colliders under it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI {
	public struct ColorBlock {
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
	}
	public class Graphic : EventSystems.UIBehaviour {
		public Color color = Color.white;
	}
	public class MaskableGraphic : Graphic { }
	public class Selectable : EventSystems.UIBehaviour {
		public bool interactable = true;
		/// <summary>
		/// Every state starts white here, whereas Unity's default block tints the highlighted,
		/// pressed and disabled states.
		/// </summary>
		public ColorBlock colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white };
	}
}

namespace UnityEngine.EventSystems {
	public class UIBehaviour : MonoBehaviour {
		protected virtual void Awake() { }
	}
	public class BaseEventData { }
	public struct RaycastResult {
		public GameObject gameObject { get; set; }
		public bool isValid { get { return gameObject != null; } }
	}
	public class PointerEventData : BaseEventData {
		public Vector2 position, pressPosition;
		public int clickCount;
		public float clickTime;
		public bool eligibleForClick;
		public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
		public GameObject pointerPress, rawPointerPress, selectedObject;
	}
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

	public static class ExecuteEvents {
		public delegate void EventFunction<T>(T handler, BaseEventData eventData);
		public static EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
		public static EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
		public static EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);

		/// <summary>Sends the event to the first object up the hierarchy that handles it.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> function) where T : IEventSystemHandler {
			// Unity sends only to handlers on active, enabled behaviours; this loop calls every
			// handler component it finds.
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent) {
				T[] handlers = t.gameObject.GetComponents<T>();
				if (handlers.Length == 0) continue;
				foreach (T h in handlers) function(h, eventData);
				return t.gameObject;
			}
			return null;
		}
	}

	public class EventSystem : UIBehaviour {
		/// <summary>The objects whose 2D colliders lie under the pointer, each seen through the camera that draws it
		/// (a root's own camera, as the UI's, else the main one); what a root camera draws comes first, then nearest first.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
			raycastResults.Clear();
			// Unity collects hits from the scene's raycaster components; this stub ignores them
			// and tests enabled 2D colliders only.
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && Under(c, eventData.position))
					.OrderBy(c => c.transform.root.GetComponent<Camera>() == null).ThenBy(c => c.transform.position.z))
				raycastResults.Add(new RaycastResult { gameObject = c.gameObject });
		}
		static bool Under(Collider2D c, Vector2 position) {
			Camera cam = c.transform.root.GetComponent<Camera>() ?? Camera.main;
			return cam != null && c.OverlapPoint(cam.ScreenToWorldPoint(position));
		}
		void Update() {
			foreach (BaseInputModule m in GetComponents<BaseInputModule>()) if (m.enabled) { m.Process(); break; }
		}
	}

	public abstract class BaseInputModule : UIBehaviour {
		protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
		public abstract void Process();
		protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates) { return candidates.FirstOrDefault(r => r.isValid); }
	}
	public abstract class PointerInputModule : BaseInputModule {
		readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();
		protected bool GetPointerData(int id, out PointerEventData data, bool create) {
			bool made = !pointers.TryGetValue(id, out data) && create;
			if (made) pointers[id] = data = new PointerEventData();
			return made;
		}
		protected virtual void ProcessMove(PointerEventData pointerEvent) { }
	}
	public class StandaloneInputModule : PointerInputModule {
		/// <summary>
		/// Empty here, so this module sends no events; Unity's reads mouse and touch input each
		/// frame.
		/// </summary>
		public override void Process() { }
	}
}
