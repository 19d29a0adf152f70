/*
 * Maps each Language value to a LanguageMap of fonts and loads TMP font assets and materials for
 * it on demand. LanguageToFonts builds a per-language dictionary on first access, falling back to
 * defaultFont where no entry in languages matches. A font request goes through that dictionary to
 * a LanguageMap. The LanguageMap first awaits one shared bundle-loading task, then looks up the
 * Font entry by (TextType, TextStyle) and loads any missing asset or material by path from its
 * BundleMapping.
 */
using System;
using ZaldeLix.Assets;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System.Threading.Tasks;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;

[CreateAssetMenu(menuName = "aaa/aaa", fileName = "aaa")]
public class LanguageToFonts : ScriptableObject
{
	public LanguageMap defaultFont;
	
	/// <summary>
	/// Cache filled once by the LanguageMaps getter; later edits to languages or defaultFont are
	/// not picked up after the first access.
	/// </summary>
	private Dictionary<Language, LanguageMap> languageMaps;
	public Dictionary<Language, LanguageMap>  LanguageMaps
	{
		get
		{
			if(languageMaps == null)
			{
				languageMaps = new Dictionary<Language, LanguageMap>();

				// Every enum value gets an entry, starting as defaultFont. Any entry in languages
				// whose language counts as the same overwrites it, and the last match wins. For
				// example, with entries [Arabic, Farsi], both match Farsi, so Farsi maps to the
				// Farsi entry; with only an Arabic entry, Farsi maps to the Arabic one.
				foreach(Language lang in Enum.GetValues(typeof(Language)) as Language[])
				{
					languageMaps[lang] = defaultFont;
				
					foreach(LanguageMap map in languages)
					{
						if(IsSameLanguage(map.language, lang))
						{
							languageMaps[lang] = map;
						}
					}
				}
			}

			return languageMaps;
		}
	}
	
	public LanguageMap[]                      languages;

	/// <summary>
	/// Lets callers start and await the bundle load for a language ahead of the first GetFont call;
	/// it shares the same task that GetFont awaits.
	/// </summary>
	public async ValueTask LoadBundleMapping(Language language)
	{
		LanguageMaps.TryGetValue(language, out var languageMap);
		await languageMap.LoadBundleMapping();
	}

	/// <summary>
	/// Groups Arabic with Farsi, Simplified with Traditional Chinese, and Russian with Ukrainian.
	/// Within each pair the answer is the same in either order; every other language matches only
	/// itself.
	/// </summary>
	public bool IsSameLanguage(Language first, Language second)
	{
		switch(first)
		{
			case Language.Farsi:
			case Language.Arabic:
				return second == Language.Arabic || second == Language.Farsi;

			case Language.ChineseTraditional:
			case Language.ChineseSimplified:
				return second == Language.ChineseSimplified || second == Language.ChineseTraditional;
			
			case Language.Russian:
			case Language.Ukrainian:
				return second == Language.Ukrainian || second == Language.Russian;

			default:
				return second == first;
		}
	}

	public async ValueTask<(TMP_FontAsset, Material)> GetFont(Language language, TextType type, TextStyle style)
	{
		LanguageMaps.TryGetValue(language, out var languageMap);
		return await languageMap.GetFont(type, style);
	}
}

/// <summary>
/// Serializable, so each map's fonts, language and bundle mapping are stored and edited inside the
/// LanguageToFonts asset.
/// </summary>
[Serializable]
public class LanguageMap
{
	[Serializable]
	public class Font
	{
		public string         materialName;
		public string         fontName;
		public TextType       type;
		public TextStyle      style;
		public Material       material;
		public TMP_FontAsset  fontAsset;
	}
	
	public Font[] fonts;
	public Language language;
	public BundleMapping bundleMapping;
	
	Dictionary<(TextType, TextStyle), Font> fontsLookup;
	/// <summary>
	/// Built once from fonts, keyed by (type, style); when two entries share a key, the later one
	/// in the array wins.
	/// </summary>
	public Dictionary<(TextType, TextStyle), Font> FontsLookup
	{
		get
		{
			if(fontsLookup == null)
			{
				fontsLookup = new Dictionary<(TextType, TextStyle), Font>();
				foreach(Font font in fonts)
				{
					fontsLookup[(font.type, font.style)] = font;
				}
			}
			return fontsLookup;
		}
	}

	/// <summary>
	/// Holds the single LoadAllTask for this map, so the bundle load starts at most once and every
	/// caller awaits the same task, even after it has completed.
	/// </summary>
	Task loadtask;
	public async ValueTask LoadBundleMapping()
	{
		if(loadtask == null)
			loadtask = bundleMapping.LoadAllTask();

		await loadtask;
	}
	
	public async ValueTask<(TMP_FontAsset, Material)> GetFont(TextType type, TextStyle style)
	{
		if(loadtask == null)
			loadtask = bundleMapping.LoadAllTask();
		await loadtask;
		
		FontsLookup.TryGetValue((type, style), out var font);

		// If either reference is missing, both are loaded by their path names and written back
		// onto the shared Font entry, so later calls for the same key return the cached pair
		// without loading.
		if(font.material == null || font.fontAsset == null)
		{
			TMP_FontAsset newFontAsset = await bundleMapping.LoadAssetByPath<TMP_FontAsset>(font.fontName);
			font.fontAsset = newFontAsset;

			Material newMaterial = await bundleMapping.LoadAssetByPath<Material>(font.materialName);
			font.material = newMaterial;
		}
		

		return (font.fontAsset, font.material);
	}
}
