/*
 * Singleton component that tracks the current language and keeps it in step with the saved
 * configuration and the I2 localization library. Initialize reads the saved language, sets I2's
 * current language, and subscribes so that a saved change first loads that language's font bundle,
 * then switches language and raises OnLanguageChanged. LocalizationID keys resolve through Locale,
 * while string keys resolve through I2 terms, with a static cache recording the category under
 * which each term was found. AddOrUpdateTerm writes translations into an I2 source at runtime.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using I2.Loc;
using ZaldeLix.Async;
using ZaldeLix.Utility;
using System;
using Figment;
using ZaldeLix.LegacyManagers;

public sealed class LocalizationManager : MonoBehaviour
{
    private static LocalizationManager instance = null;
    private SafeAction onLanguageChanged = new SafeAction();
    private static LanguageToFonts languageToFonts;
    
    /// <summary>
    /// On first read, instantiates a copy of the LanguageToFonts resource instead of using the
    /// loaded asset itself.
    /// </summary>
    public static LanguageToFonts LanguageToFonts
    {
        get
        {
            if (languageToFonts == null)
                languageToFonts = Instantiate(Resources.Load<LanguageToFonts>("LanguageToFonts"));
            return languageToFonts;
        }
        set
        {
            languageToFonts = value;
        }
    }

    private ZaldeLix.Persistence.ValueStore<Language> languageConfig = null;
    public ZaldeLix.Persistence.ValueStore<Language> LanguageConfig
    {
        get
        {
            if (languageConfig == null)
            {
                languageConfig = SaveManager.Configuration.Language;
            }
            return languageConfig;
        }
    }

    /// <summary>
    /// Subscribing creates the manager if needed, while unsubscribing never does.
    /// </summary>
    public static event Action OnLanguageChanged
    {
        add
        {
            Instance.onLanguageChanged.Subscribe(value);
        }
        remove
        {
            if (HasInstance)
                Instance.onLanguageChanged.Unsubscribe(value);
        }
    }

    public static bool HasInstance { get { return instance != null; } }

    public static LocalizationManager Instance {
        get {
            EnsureExistence ();
            return instance;
        }
    }
    /// <summary>
    /// Initialize runs whenever this method assigns the instance, whether the manager was found in
    /// the scene or newly created.
    /// </summary>
    public static void EnsureExistence() {
		if (instance != null)
			return;
		LocalizationManager manager = FindObjectOfType<LocalizationManager> ();
		if (manager == null) {
			GameObject gameObject = new GameObject ("LocalizationManager", typeof(LocalizationManager));
			manager = gameObject.GetComponent<LocalizationManager>();
		}
		instance = manager;
        manager.Initialize();
	}

	Language language;
	public static Language Language {
		get { return Instance.language; }
		set { Instance.SetLanguage (value); }
	}

	public static bool IsRightToLeftText {
		get {
			return Locale.IsLanguageRightToLeft (Instance.language);
		}
	}


	public static string Get (LocalizationID id) {
		return Locale.Get (id, Language);
	}

    public static readonly Dictionary<string, (string, string)> keyMap = new Dictionary<string, (string, string)>();
    /// <summary>
    /// Resolves a key to an I2 term, trying it bare and then under each category. The hit is cached
    /// in keyMap, so the category search runs once per key. Missing keys are cached as bare and
    /// return null.
    /// </summary>
    public static string Get(string id, Language? overrideLanguage = null, bool applyParameters = false)
    {
        var localized = default(string);
        string overrideLang = null;
        if (overrideLanguage.HasValue)
            overrideLang = LanguageToString(overrideLanguage.Value);
        if (string.IsNullOrEmpty(id))
            id = "EMPTY";
        // The cache is shared across languages, so a category found for one language is reused for
        // override languages.
        if (keyMap.TryGetValue(id, out var localizeKey))
        {
            TryGetTrans(localizeKey.Item2, out localized, overrideLang, applyParameters);
            return localized?.Replace("\\n", "\n");
        }
        
        // When the bare id translates, control skips the category search and still caches it at
        // the end as ("", id). Example: "X" missing bare but found as "Menu/X" caches ("Menu",
        // "Menu/X") and returns at once.
        if (!TryGetTrans(id, out localized, overrideLang, applyParameters))
        {
            var categories = I2.Loc.LocalizationManager.GetCategories();
            foreach (var category in categories)
            {
                var categoryKey = category + "/" + id;
                if (TryGetTrans(categoryKey, out localized, overrideLang, applyParameters))
                {
                    keyMap[id] = new(category, categoryKey);
                    return localized.Replace("\\n", "\n");
                }
            }
        }
        
        keyMap[id] = new("", id);
        return localized?.Replace("\\n", "\n");

        // An empty translation counts as a miss, which moves the search on to the categories.
        static bool TryGetTrans(string term, out string translation, string overrideLang, bool applyParameters)
        {
            return I2.Loc.LocalizationManager.TryGetTranslation(term, out translation, overrideLanguage: overrideLang, applyParameters: applyParameters) && !string.IsNullOrEmpty(translation);
        }
    }
    
    /// <summary>
    /// Calls Get to fill the cache on a miss. An empty string means the term was cached bare.
    /// </summary>
    public static string GetCategory(string id)
    {
        if (!keyMap.TryGetValue(id, out var mapping))
        {
            Get(id);
            if (!keyMap.TryGetValue(id, out mapping))
                return string.Empty;
        }
        return mapping.Item1;
    }

	public static bool GetBool (LocalizationID id) {
		return Locale.GetBool (id, Language);
	}

	public static Texture2D GetTexture (LocalizationID id) {
		return Locale.GetTexture (id, Language);
	}

	public static AudioClip GetAudioClip (LocalizationID id) {
		return Locale.GetAudioClip (id, Language);
	}

	void Start()
	{
		if (instance == null) {
			instance = this;
			Initialize();
		} else if (instance != this) {
			// Multiple Localization Managers in scene.
			this.Warning("Multiple Localization Managers in scene.");
			Destroy(this);
		}
	}

    void Initialize()
    {
        Locale.EnsureExistence();
        language = LanguageConfig.Value;
        I2.Loc.LocalizationManager.CurrentLanguage = LanguageToString(language);
        // The lambda discards the returned ValueTask, so the font load and language switch run
        // unawaited. Each call to Initialize adds another subscription.
        LanguageConfig.OnValueSaved += (lang) => { HandleLanguageConfigApplied(lang); };
        transform.parent = ManagerRoot.PersistentRoot;
    }

    async ValueTask HandleLanguageConfigApplied(Language language)
    {
        // The language's font bundle finishes loading before SetLanguage switches the language.
        await LanguageToFonts.LoadBundleMapping(language);
        SetLanguage(language);
    }

    /// <summary>
    /// Does nothing when the language is unchanged. I2 is updated first, so if that throws, the
    /// field and event are left untouched and the exception is only logged.
    /// </summary>
    void SetLanguage(Language language)
    {
		if (this.language == language)
			return;
		try {
			I2.Loc.LocalizationManager.CurrentLanguage = LanguageToString(language);
			this.language = language;
			onLanguageChanged.Invoke();
		} catch (Exception e) {
			ZaldeLix.BedLog.Log($"{e}");
		}
	}

	// used for building a prototype; use carefully
	public static void AddOrUpdateTerm(string term, params (Language language, string text)[] list)
	{
		string matchTerm = term;
		string categoryTerm = GetCategory(matchTerm);
		if(!string.IsNullOrEmpty(categoryTerm))
        {
			matchTerm = $"{categoryTerm}/{matchTerm}";
        }

		TermData termData = null;
		LanguageSourceData data;
		if ((termData = I2.Loc.LocalizationManager.GetTermData(matchTerm, out data)) != null)
		{
			UpdateTerm(data, termData, list);
		}
		else
		{
			data = I2.Loc.LocalizationManager.Sources.FirstOrDefault();
			termData = data.AddTerm(matchTerm, eTermType.Text); // in older I2 versions don't use Auto because that has murky behavior
			if(termData != null)
				UpdateTerm(data, termData, list);
		}
	}
	
	static void UpdateTerm(LanguageSourceData sourceData, TermData termData, (Language language, string text)[] translations)
    {
		// Each language is mapped to its I2 name and index, and the source is marked dirty after
		// every translation.
		foreach((Language language, string text) translation in translations)
        {
			string langStr = LocalizationManager.LanguageToString(translation.language);
			var langIndex = sourceData.GetLanguageIndex(langStr);
			termData.SetTranslation(langIndex, translation.text);
            sourceData.Editor_SetDirty();
        }
	}
	
	/// <summary>
	/// Returns I2 language names. Farsi maps to "Persian", and any value not listed, English
	/// included, maps to "English [en-US]".
	/// </summary>
	public static string LanguageToString(Language language)
    {
	    switch (language)
		{
			case Language.Danish:
				return "Danish";
			case Language.French:
				return "French";
			case Language.Italian:
				return "Italian";
			case Language.German:
				return "German";
			case Language.Spanish:
				return "Spanish";
			case Language.Portuguese:
				return "Portuguese";
			case Language.Indonesian:
				return "Indonesian";
			case Language.Turkish:
				return "Turkish";
			case Language.Malay:
				return "Malay";
			case Language.Polish:
				return "Polish";
			case Language.Russian:
				return "Russian";
			case Language.Ukrainian:
				return "Ukrainian";
			case Language.Arabic:
				return "Arabic";
			case Language.Farsi:
				return "Persian";
			case Language.Korean:
				return "Korean";
			case Language.Japanese:
				return "Japanese";
			case Language.ChineseTraditional:
				return "Chinese (Traditional)";
			case Language.ChineseSimplified:
				return "Chinese (Simplified)";
			default:
				return "English [en-US]";
		}
	}
}
