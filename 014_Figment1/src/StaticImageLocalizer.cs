/*
 * Swaps a RawImage texture to match the current language. Start keeps the original texture as the
 * default and subscribes to language changes. It then applies the first LanguageMap whose language
 * matches, falling back to the default.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using ZaldeLix;
using System;
using UnityEngine;

internal class StaticImageLocalizer : MonoBehaviour {

	[Serializable]
	public struct LanguageMap {
		public Language language;
		public Texture texture;

		public override string ToString() {
			return language.ToString();
		}
	}

	public List<LanguageMap> languageMaps;

	private Texture defaultTexture;

	public RawImage target;

	private void Reset () {
		// Called by the editor to fill target from the same object.
		target = GetComponent<RawImage>();
	}

	void Initialize () {
		// Without a target, the object is disabled and never subscribes to language changes.
		if (target == null) {
			gameObject.SetActive(false);
			BedLog.LogError(this, "No target found", (ZaldeLix.LogLevel)LogLevel.ERROR, this);
			return;
		}

		defaultTexture = target.texture;
		LocalizationManager.OnLanguageChanged += HandleLanguageChanged;
		SetLocalization(LocalizationManager.Language);
	}

	void Start () {
		Initialize();
	}

	private void SetLocalization (Language language) {

		Texture localizedTexture = defaultTexture;
		foreach(LanguageMap languageMap in languageMaps) {
			if(language == languageMap.language) {
				localizedTexture = languageMap.texture;
				break;
			}
		}

		// A null texture, mapped or default, leaves the current texture in place.
		if (target != null && localizedTexture != null) {
			target.texture = localizedTexture;
		}
	}

	private void HandleLanguageChanged () {
		SetLocalization(LocalizationManager.Language);
	}
}
