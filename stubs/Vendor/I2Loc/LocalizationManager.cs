// Stand-in for I2 Localization (I2.Loc: LocalizationManager, LanguageSourceData, LanguageSourceAsset, TermData): terms looked up in the sources, loaded on first use from the
// Resources asset I2Languages (a LanguageSourceAsset); a term no source holds is not found (null).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
	public enum eTermType
	{
		Text
	}

	public class TermData
	{
		public string Term;
		public eTermType TermType;
		public string[] Languages = new string[0];

		public void SetTranslation(int idx, string translation)
		{
			Languages[idx] = translation;
		}
	}

	/// <summary>A table of terms, one translation per language.</summary>
	public class LanguageSourceData
	{
		public List<string> mLanguages = new List<string>();
		public List<TermData> mTerms = new List<TermData>();

		public int GetLanguageIndex(string language) => mLanguages.IndexOf(language);

		public TermData GetTermData(string term) => mTerms.FirstOrDefault(t => t.Term == term);

		public TermData AddTerm(string term, eTermType termType)
		{
			TermData data = GetTermData(term);
			if (data == null)
			{
				data = new TermData { Term = term, TermType = termType, Languages = new string[mLanguages.Count] };
				mTerms.Add(data);
			}
			return data;
		}

		/// <summary>Marks the asset changed for the Unity editor; nothing to do outside it.</summary>
		public void Editor_SetDirty()
		{
		}
	}

	/// <summary>A language source kept as an asset in Resources.</summary>
	public class LanguageSourceAsset : ScriptableObject
	{
		public LanguageSourceData mSource = new LanguageSourceData();
	}

	public static class LocalizationManager
	{
		static List<LanguageSourceData> sources;

		public static List<LanguageSourceData> Sources => sources ??= Resources.LoadAll<LanguageSourceAsset>("I2Languages").Select(a => a.mSource).ToList();

		public static string CurrentLanguage { get; set; }

		/// <summary>The category parts ("Category/Term") of every term in the sources.</summary>
		public static List<string> GetCategories()
		{
			return Sources.SelectMany(s => s.mTerms)
				.Where(t => t.Term.Contains('/'))
				.Select(t => t.Term.Substring(0, t.Term.LastIndexOf('/')))
				.Distinct().ToList();
		}

		public static TermData GetTermData(string term, out LanguageSourceData source)
		{
			foreach (LanguageSourceData s in Sources)
			{
				TermData data = s.GetTermData(term);
				if (data != null)
				{
					source = s;
					return data;
				}
			}
			source = null;
			return null;
		}

		/// <summary>
		/// The term's text in the current (or given) language; false and null when no source
		/// holds it. The RTL and parameter options are accepted and left unapplied.
		/// </summary>
		public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			Translation = null;
			TermData data = GetTermData(Term, out LanguageSourceData source);
			if (data == null)
				return false;
			int index = source.GetLanguageIndex(overrideLanguage ?? CurrentLanguage);
			if (index < 0 || index >= data.Languages.Length)
				return false;
			Translation = data.Languages[index];
			return true;
		}
	}
}
