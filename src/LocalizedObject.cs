using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An object with one version per language: only the child for the current language is shown,
/// the English one where the language has none.
/// </summary>
public class LocalizedObject : MonoBehaviour {

	[SerializeField] private string[] languageCodes; // Codes of the versions, in the order of the versions
	[SerializeField] private GameObject[] versions; // One object per language

	private static List<LocalizedObject> localizedObjects = new List<LocalizedObject>();
	private static string currentCode = "EN";

	// Shows every localized object in the given language
	public static void UpdateAssets(string languageCode) {
		currentCode = languageCode;
		for (int i = 0; i < localizedObjects.Count; i++) {
			localizedObjects[i].ShowLanguage();
		}
	}

	private void OnEnable() {
		localizedObjects.Add(this);
		ShowLanguage();
	}

	private void OnDisable() {
		localizedObjects.Remove(this);
	}

	private void ShowLanguage() {
		int index = System.Array.IndexOf(languageCodes, currentCode);
		if (index < 0) {
			index = System.Array.IndexOf(languageCodes, "EN");
		}
		for (int i = 0; i < versions.Length; i++) {
			versions[i].SetActive(i == index);
		}
	}
}
