using UnityEngine;
using TMPro;

/// <summary>
/// A prop that is a line of text, e.g. a label of the pause menu.
/// </summary>
public class TextProp : Prop {

	[SerializeField] private TextMeshPro textMesh;

	public TextMeshPro TextMesh { get { return textMesh; } }

	// The text's own colour carries the transparency
	public override float Alpha {
		get { return textMesh.color.a; }
		set {
			Color color = textMesh.color;
			color.a = value;
			textMesh.color = color;
		}
	}
}
