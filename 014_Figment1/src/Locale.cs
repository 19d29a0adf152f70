/*
 * Stores localized entries in one flat array indexed by language and ID, along with per-ID arrays
 * of bools, textures and audio clips, all reached through a singleton created on first use. A
 * lookup computes language * idCount + id, and any slot typed None is returned as the shared
 * UNAVAILABLE entry. InitializeStrings sizes the array from the counts of the LocalizationID and
 * Language enums and creates empty dictionaries. Other helpers gather the set of characters used
 * by text entries, and parse raw values into bools, textures or audio clips, logging an error when
 * parsing fails.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using Figment;

public sealed class Locale {
	private struct Entry {
		public LocalizationType type;
		public string value;
		public Entry (string value, LocalizationType type) {
			this.value = value;
			this.type = type;
		}
	}
	/// <summary>
	/// Maps each LocalizationType name to its value, with case-sensitive matching.
	/// </summary>
	static class LocalizationTypeUtility {
		static Dictionary<string, LocalizationType> MAP;
		static LocalizationTypeUtility() {
			MAP = new Dictionary<string, LocalizationType>();
			LocalizationType[] all = Enum.GetValues(typeof(LocalizationType)) as LocalizationType[];
			foreach (var t in all)
				MAP.Add(t.ToString(), t);
		}
		public static bool TryParse(string name, out LocalizationType type) {
			return MAP.TryGetValue(name, out type);
		}
	}

	static readonly Entry UNAVAILABLE = new Entry ("UNAVAILABLE", LocalizationType.None);
	private static Locale instance;

	const string ID_ROW = "ID";
	const string TYPE_ROW = "Type";
	const string LOCALE_PATH = "Locale";
	/// <summary>
	/// Laid out as all IDs for language 0, then all IDs for language 1, and so on. With idCount
	/// 100, language 2 and id 7, the index is 207.
	/// </summary>
	Entry[] entries;
	Dictionary<LocalizationID, bool[]> bools;
	Dictionary<LocalizationID, AudioClip[]> audioClips;
	Dictionary<LocalizationID, Texture2D[]> textures;
	int idCount, languageCount;

	public static Locale Instance {
		get {
			EnsureExistence();
			return instance;
		}
	}

	public static void EnsureExistence() {
		if (instance == null) instance = new Locale ();
	}

	/// <summary>
	/// Calls InitializeStrings again, which replaces all storage with new, empty arrays and
	/// dictionaries.
	/// </summary>
	public static void Load() {
		Instance.InitializeStrings();
	}

	private Locale () {
		InitializeStrings ();
	}

	public static bool IsLanguageRightToLeft(Language language) {
		return language == Language.Arabic || language == Language.Farsi;
	}

	public static IEnumerable<LocalizationID> GetIdentifiersContaining (string subString, Language language) {
		return Instance.GetIdentifiersContaining (subString, (int)language);
	}

	/// <summary>
	/// Yields one value per Language enum value, in index order, with "UNAVAILABLE" for any empty
	/// slot.
	/// </summary>
	public static IEnumerable<string> GetForAllLanguages (LocalizationID id, LocalizationType filter) {
		var all = Instance.GetForAllLanguagesInternal (id);
		foreach (var entry in all) {
			yield return entry.value;
		}
	}

	public static LocalizationType GetLocalizationType (LocalizationID id, Language language) {
		return Instance.GetInternal (id, language).type;
	}

	public static string Get(LocalizationID id, Language language) {
		return Instance.GetInternal(id, language).value;
	}

	public static bool GetBool (LocalizationID id, Language language){
		return Instance.GetBoolInternal(id, language);
	}

	public static Texture2D GetTexture (LocalizationID id, Language language){
		return Instance.GetTextureInternal(id, language);
	}
	
	public static AudioClip GetAudioClip (LocalizationID id, Language language){
		return Instance.GetAudioClipInternal(id, language);
	}

	public static string GetUsedCharacters () {
		return Instance.GetUsedCharactersInternal();
	}

	public static string GetUsedCharacters (Language language) {
		return Instance.GetUsedCharactersInternal(language);
	}
	
	IEnumerable<Entry> GetForAllLanguagesInternal (LocalizationID id) {
		for (int language = 0; language < languageCount; language++) {
			yield return GetInternal(id, language);
		}
	}
	
	Entry GetInternal (LocalizationID id, Language language) {
		return GetInternal (id, (int)language);
	}
	
	/// <summary>
	/// An index outside the array, such as one from a negative language, keeps the default Entry.
	/// Any entry typed None is replaced by UNAVAILABLE.
	/// </summary>
	Entry GetInternal (LocalizationID id, int language) {
		Entry entry = new Entry ();
		int index = language * idCount + (int)id;
		if ( index >= 0 && index < entries.Length ) {
			entry = entries[index];
		}
		if (entry.type == LocalizationType.None) {
			entry = UNAVAILABLE;
		}
		return entry;
	}

	bool GetBoolInternal (LocalizationID id, Language language) {
		return GetObject<bool> (bools, id, language);
	}
	
	Texture2D GetTextureInternal (LocalizationID id, Language language) {
		return GetObject<Texture2D> (textures, id, language);
	}
	
	AudioClip GetAudioClipInternal (LocalizationID id, Language language) {
		return GetObject<AudioClip> (audioClips, id, language);
	}
	
	/// <summary>
	/// Combines the characters of every language with the fixed set from GetSomeCharacters. HashSet
	/// order is unspecified, so the order of the returned characters is too.
	/// </summary>
	string GetUsedCharactersInternal() {
		var allCharacters = new HashSet<char>();
		for (int language = 0; language < languageCount; language++) {
			string languageCharacters = GetUsedCharactersInternal(language);
			for (var i = 0; i < languageCharacters.Length; i++)
				allCharacters.Add(languageCharacters[i]);
		}

		var someCharacters = GetSomeCharacters();
		for (var i = 0; i < someCharacters.Length; i++)
			allCharacters.Add(someCharacters[i]);

		var sb = new StringBuilder(allCharacters.Count);
		foreach (char c in allCharacters)
			sb.Append(c);
		return sb.ToString();
	}

	private static string GetSomeCharacters() {
		return "abcdefghijklmnopqrstuvwxyzæøåABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ1234567890,.-_/[](){}?*\"!#¤%&$£@<>\\;:…∞×◀▶▼▲ ";
	}

	private string GetUsedCharactersInternal(Language language) {
		return GetUsedCharactersInternal((int)language);
	}

	/// <summary>
	/// The language must lie in 0..languageCount-1, otherwise the entries access throws. Only Text,
	/// Cutscene and Song entries contribute characters.
	/// </summary>
	private string GetUsedCharactersInternal(int language) {
		var characters = new HashSet<char>();
		for (int i = 0; i < idCount; i++) {
			int index = language * idCount + i;
			Entry entry = entries[index];
			switch (entry.type) {
				case LocalizationType.Text:
				case LocalizationType.Cutscene:
				case LocalizationType.Song:
					var textEntry = entry.value;
					for (var j = 0; j < textEntry.Length; j++) {
						characters.Add(textEntry[j]);
					}
				break;
			}
		}
		var sb = new StringBuilder(characters.Count);
		foreach (char c in characters)
			sb.Append(c);
		return sb.ToString();
	}

	/// <summary>
	/// This is a lazy iterator that yields matching IDs in ascending order. Song entries are not
	/// searched, and Contains matches ordinally and is case-sensitive.
	/// </summary>
	IEnumerable<LocalizationID> GetIdentifiersContaining (string subString, int language) {
		for (int i = 0; i < idCount; i++) {
			int index = language * idCount + i;
			Entry entry = entries[index];
			switch (entry.type) {
				case LocalizationType.Text:
				case LocalizationType.Cutscene:
					if (entry.value.Contains(subString))
						yield return (LocalizationID)i;
				break;
			}
		}
	}

	/// <summary>
	/// An unknown ID logs an error and returns default(T), meaning false or null. A known ID with a
	/// language outside its array throws.
	/// </summary>
	T GetObject<T> (Dictionary<LocalizationID, T[]> dictionary, LocalizationID id, Language language) {
		T[] objects;
		if (!dictionary.TryGetValue (id, out objects)) {
			LogError ("No {0} available for \"{1}\"", typeof (T).ToString (), id);
			return default(T);
		}
		return objects [(int)language];
	}

	void InitializeStrings() {
		bools = new Dictionary<LocalizationID, bool[]> ();
		audioClips = new Dictionary<LocalizationID, AudioClip[]> ();
		textures = new Dictionary<LocalizationID, Texture2D[]> ();
		idCount = Enum.GetValues (typeof(LocalizationID)).Length;
		languageCount = Enum.GetValues (typeof(Language)).Length;
		entries = new Entry[languageCount * idCount];
	}

	string EscapeValue(string value) {
		// Turns the two-character sequence backslash-n into a real newline.
		return value.Replace("\\n", "\n");
	}
	
	/// <summary>
	/// Builds the per-language array for one ID by mapping each entry's value. Slots typed None
	/// keep default(T).
	/// </summary>
	static T[] GetCachedArray<T>(int id, int idCount, int languageCount, Entry[] entries, Func<string, T> map) {
		var array = new T[languageCount];
		for (int i = 0; i < languageCount; i++) {
			Entry entry = entries[i * idCount + id];
			if (entry.type == LocalizationType.None) continue;
			string value = entry.value;
			array[i] = map(value);
		}
		return array;
	}

	static bool ParseBool(string s) {
		bool b;
		// When parsing fails, TryParse leaves b false, so false is returned after the error is
		// logged.
		if (!bool.TryParse(s, out b)) {
			LogError("Cannot parse \"{0}\" as boolean", s);
		}
		return b;
	}

	static Texture2D ParseTexture(string s) {
		Texture2D o = Resources.Load<Texture2D>(s);
		if (o == null) {
			LogError("Cannot parse \"{0}\" as texture", s);
		}
		return o;
	}

	static AudioClip ParseAudioClip(string s) {
		AudioClip o = Resources.Load<AudioClip>(s);
		if (o == null) {
			LogError("Cannot parse \"{0}\" as audio clip", s);
		}
		return o;
	}

	/// <summary>
	/// Returns the first column equal to value, or -1 if no column matches.
	/// </summary>
	static int IndexOf(CSV.Row row, string value) {
		for (int i = 0; i < row.Length; i++) {
			if (row[i].Equals(value)) {
				return i;
			}
		}
		return -1;
	}

	static bool TryGetIndex(CSV.Row row, int index, out string value) {
		if (index >= 0 && index < row.Length) {
			value = row[index];
			return true;
		}
		value = null;
		return false;
	}

	static void LogError (string format, params object[] args) {
		Log.ErrorNoContext ("[Locale] " + string.Format (format, args));
	}

	static void LogWarning (string format, params object[] args) {
		Log.WarningNoContext ("[Locale] " + string.Format (format, args));
	}
}
