// Stand-in for TextMesh Pro: text components keep what is set on them and draw nothing; text is printed when it changes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro {
	public enum TextAlignmentOptions { TopLeft, Top }

	public class TMP_FontAsset : UnityEngine.Object { }

	/// What the last layout found: the stand-in breaks lines only where the text does and builds one mesh with one material.
	public class TMP_TextInfo {
		public int lineCount;
		public int materialCount = 1;
	}

	public class TMP_Text : MonoBehaviour {
		[SerializeField] string m_text = string.Empty;
		public Color color = Color.white;
		public TMP_FontAsset font;
		public float fontSize = 36;
		public float lineSpacing; // extra space between lines, in hundredths of the font size
		public int maxVisibleCharacters = 99999;
		public TextAlignmentOptions alignment;
		public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();
		/// Local box of the laid-out lines, hanging down from the origin.
		public Bounds textBounds { get; private set; }

		/// Setting a new non-empty text prints it, so a run shows what a player would read.
		public string text {
			get { return m_text; }
			set {
				if (value == m_text) return;
				m_text = value;
				if (!string.IsNullOrEmpty(value)) Console.WriteLine("[text] " + gameObject.name + ": " + value);
			}
		}

		/// Lays the text out again: textInfo and textBounds follow the current text.
		public void ForceMeshUpdate() {
			int lines = string.IsNullOrEmpty(m_text) ? 0 : m_text.Split('\n').Length;
			textInfo = new TMP_TextInfo { lineCount = lines };
			float height = lines * fontSize * (1 + lineSpacing / 100f);
			textBounds = new Bounds(new Vector3(0, -height / 2, 0), new Vector3(0, height, 0));
		}
	}

	public class TextMeshPro : TMP_Text { }

	/// The rectangle text is laid out in.
	public class TextContainer : MonoBehaviour {
		public float width, height;
	}

	/// A part of a text drawn with another material; the stand-in never makes one.
	public class TMP_SubMesh : MonoBehaviour {
		public Mesh mesh;
	}

	/// A dropdown: a click opens its list, one item an option below it, with a blocker behind them; a click on an
	/// item sets the value, a click anywhere else closes the list.
	public class TMP_Dropdown : Selectable, UnityEngine.EventSystems.IPointerClickHandler {
		public class OptionData {
			public string text;
		}
		public class DropdownEvent : UnityEvent<int> { }

		public TMP_Text captionText;
		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();
		[SerializeField] int m_Value;
		readonly List<GameObject> list = new List<GameObject>(); // the items in option order, then the blocker

		/// True while the list of options is shown.
		public bool DropdownOpen { get { return list.Count > 0; } }

		/// A new value within the options is kept and sent to onValueChanged.
		public int value {
			get { return m_Value; }
			set {
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				onValueChanged.Invoke(m_Value);
			}
		}

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
			if (interactable && !DropdownOpen) Show();
		}

		/// Builds the list under the dropdown, items named as TMP names them ("Item N: text"), each a dropdown's height below the last.
		public void Show() {
			for (int i = 0; i < options.Count; i++)
				AddItem("Item " + i + ": " + options[i].text, i, new Vector3(0, -1 - i, -0.2f), Vector3.one).AddComponent<TextMeshPro>().text = options[i].text;
			AddItem("Blocker", -1, new Vector3(0, 0, -0.1f), new Vector3(100, 100, 1));
		}

		GameObject AddItem(string name, int index, Vector3 position, Vector3 scale) {
			GameObject item = new GameObject(name);
			item.transform.SetParent(transform, false);
			item.transform.localPosition = position;
			item.transform.localScale = scale;
			item.AddComponent<BoxCollider2D>();
			item.AddComponent<DropdownItem>().Set(this, index);
			list.Add(item);
			return item;
		}

		/// An item's click picks its option; the blocker's (index -1) only closes the list.
		internal void Pick(int index) {
			if (index >= 0) value = index;
			Hide();
		}

		public void Hide() {
			foreach (GameObject item in list) Destroy(item);
			list.Clear();
		}

		public void SetItemFont(int index, TMP_FontAsset font) { list[index].GetComponent<TMP_Text>().font = font; }
	}

	/// A clickable part of an open dropdown's list.
	public class DropdownItem : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler {
		TMP_Dropdown dropdown;
		int index;
		internal void Set(TMP_Dropdown owner, int option) { dropdown = owner; index = option; }
		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) { dropdown.Pick(index); }
	}
}
