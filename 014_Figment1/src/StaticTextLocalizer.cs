/*
 * Sets a TextMeshPro text from a localization entry at Start, and again on every language change.
 */
using TMPro;
using UnityEngine;
using ZaldeLix;
using UnityEngine.Serialization;
using Figment;

public sealed class StaticTextLocalizer : MonoBehaviour {
	
	[LocalizationMigration("localization")] public Localization LOCALIZATION_localization;
	[HideInInspector] public LocalizationID localization;
	
	public TextMeshProUGUI text;

	private void Reset () {
		// Only fills text when it is empty, keeping a reference set in the inspector.
		if(text == null) {
			text = GetComponent<TextMeshProUGUI>();
		}
	}

	void Start () {

		LocalizationManager.OnLanguageChanged += HandleLanguageChanged;
		SetLocalization(LOCALIZATION_localization);
	}

	private void SetLocalization (Localization localization) {
		var localized = LocalizationManager.Get(localization);
		text.SetText(localized);
	}

	private void HandleLanguageChanged () {
		SetLocalization(LOCALIZATION_localization);
	}
}
