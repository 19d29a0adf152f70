/*
 * Wraps a localization key as a serializable string id that converts to and from strings and
 * LocalizationID names. A null id reads back as empty through ToString and the string conversion.
 */
using UnityEngine;
using Figment;

[System.Serializable]
public struct Localization {
	public Localization (string identifier) {
		id = identifier ?? string.Empty;
	}
	public Localization (LocalizationID identifier) {
		id = identifier.ToString ();
	}
	public Localization (int identifier)
	{
		id = identifier.ToString ();
	}
	public static implicit operator Localization (LocalizationID i) {
		return new Localization (i.ToString ());
	}
	public static implicit operator Localization (string i) {
		return new Localization (i);
	}
	public static implicit operator string (Localization i) {
		return i.id ?? string.Empty;
	}
	public override string ToString () {
		return id ?? string.Empty;
	}
	public bool IsNullOrEmpty { get { return string.IsNullOrEmpty(id); } }
	public string id;
}
