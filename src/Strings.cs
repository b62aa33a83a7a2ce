/*
 * Keeps per-language texts keyed by id. Import rebuilds the supported languages and the entries
 * from tab-separated text in source. Get looks an id up in the language held by the language
 * field, then falls back to defaultLanguage, and returns the id itself when no entry matches.
 */
using System;
using System.Linq;
using UnityEngine;

public class Strings : ScriptableObject {

	[Serializable]
	public struct LocalizedString {
		public string id;
		public string[] strings;

		/// <summary>
		/// Slots are indexed by the integer value of SystemLanguage, so each language has a fixed
		/// position whatever the column order in the imported text.
		/// </summary>
		public LocalizedString(string id) {
			this.id = id;
			this.strings = new string[42];
		}

		public string Get(SystemLanguage language) {
			var index = (int)language;
			if (index >= strings.Length) {
				return null;
			}
			return strings[index];
		}

	}

	[HideInInspector]
	[SerializeField]
	[TextArea(1, 10)]
	string source;
	public SystemLanguage defaultLanguage;
	public SystemLanguage[] supportedLanguages;
	internal SystemLanguage language;
	[SerializeField]
	LocalizedString[] strings;

	public string Get(string id) {
		foreach (var entry in strings) {
			if (entry.id == id) {
				var result = entry.Get(language);
				if (string.IsNullOrEmpty(result)) {
					Debug.LogWarning($"Could not find language \"{language}\" for string with id: {id}");
					return entry.Get(defaultLanguage);
				}
				return result;
			}
		}
		Debug.LogWarning($"Could not find string with id: {id}");
		return id;
	}

	public void Import() {
		var lines = source.Split('\n');
		if (lines.Length <= 2) {
			Debug.LogError("No strings to import");
			return;
		}
		// In the header row, columns 0 and 1 are skipped and each later column must name a
		// SystemLanguage, or Enum.Parse throws; columns id, note, English, French give English and
		// French.
		var firstRow = lines[0];
		var firstRowColumns = firstRow.Split('\t');
		if (firstRowColumns.Length <= 2) {
			Debug.LogError("No languages to import");
			return;
		}
		supportedLanguages = new SystemLanguage[firstRowColumns.Length - 2];
		for (int i = 0; i < supportedLanguages.Length; i++) {
			supportedLanguages[i] = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), firstRowColumns[i + 2]);
		}
		// Entries start at the third line, so the second line is never read.
		strings = new LocalizedString[lines.Length - 2];
		for (int i = 0; i < strings.Length; i++) {
			var line = lines[i + 2];
			var columns = line.Split('\t');
			if (columns.Length == 0) {
				continue;
			}
			var id = columns[0];
			var localizedString = new LocalizedString(id);
			for (int j = 0; j < Mathf.Min(supportedLanguages.Length, columns.Length - 2); j++) {
				// A slash in a cell becomes a line break, so "Hi/there" is stored on two lines; a
				// row with fewer cells leaves its later languages null.
				localizedString.strings[(int)supportedLanguages[j]] = columns[j + 2].Replace('/', '\n');
			}
			strings[i] = localizedString;
		}
	}

	public bool IsSupported(SystemLanguage language) {
		return supportedLanguages.Contains(language);
	}

}
