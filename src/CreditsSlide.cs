using UnityEngine;
using TMPro;

/// <summary>
/// One slide of the credits: a heading in the player's language above the names.
/// </summary>
public class CreditsSlide : Prop {

	[SerializeField] private TextMeshPro heading;

	public float FontSize { set { heading.fontSize = value; } }

	public void SetHeading(string text, TMP_FontAsset font) {
		heading.font = font;
		heading.text = text;
	}
}
