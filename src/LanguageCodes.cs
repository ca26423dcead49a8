using UnityEngine;

/// <summary>
/// The two-letter codes that name the languages in the DX files and the save.
/// </summary>
public static class LanguageCodes {

	private static readonly SystemLanguage[] languages = {
		SystemLanguage.English, SystemLanguage.Portuguese, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional,
		SystemLanguage.French, SystemLanguage.German, SystemLanguage.Italian, SystemLanguage.Japanese,
		SystemLanguage.Russian, SystemLanguage.Spanish
	};
	private static readonly string[] codes = { "EN", "BP", "CS", "CT", "FR", "DE", "IT", "JP", "RU", "SP" };

	// Generic Chinese reads as Simplified; a language the game doesn't have reads as English
	public static string GetCodeForLanguage(SystemLanguage language) {
		if (language == SystemLanguage.Chinese) {
			language = SystemLanguage.ChineseSimplified;
		}
		int index = System.Array.IndexOf(languages, language);
		return codes[index < 0 ? 0 : index];
	}

	public static SystemLanguage GetLanguageFromCode(string code) {
		int index = System.Array.IndexOf(codes, code);
		return languages[index < 0 ? 0 : index];
	}
}
