/*
 * Keeps localized strings in a static table built from a CSV. The first row lists culture names
 * after a key column, and each later row gives a key followed by one text per culture. Lookups use
 * the language passed to Create and fall back to English, returning null when neither has text.
 * The table and the language are static, so all instances share them, and Dispose on any instance
 * clears them for everyone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;

namespace Brivono.Launcher
{
    internal class Localizations : System.IDisposable
    {
        private static CultureInfo _englishFallback = CultureInfo.GetCultureInfo("en");
        
        private class Localization
        {
            private string _key;
            private Dictionary<CultureInfo, string> _localizations = new Dictionary<CultureInfo, string>();

            public Localization(string key)
            {
                Key = key;
            }

            public string Key
            {
                set => _key = value;   
            }

            public void AddLocalization(CultureInfo info, string text)
            {
                // Unknown cultures and empty cells are not stored, so lookups for them fall
                // through to the English fallback.
                if (info == null || string.IsNullOrEmpty(text)) return;
                Localizations[info] = text;
            }

            public Dictionary<CultureInfo, string> Localizations => _localizations;
        }

        private static Dictionary<string, Localization> _data = new Dictionary<string, Localization>();
        private static CultureInfo _currentLanguage;

        public static string GetString(string key)
        {
            // For example, with current culture de and a row holding only en text, this returns
            // the en text; with neither, or with an unknown key, it returns null.
            if (_data.TryGetValue(key, out var localization) ==false) return null;

            if (localization.Localizations.TryGetValue(_currentLanguage, out var localizationString) == false)
            {
                return localization.Localizations.TryGetValue(_englishFallback, out localizationString)
                    ? localizationString
                    : null;
            }

            return localizationString;
        }

        /// <summary>
        /// Lookups are deferred until enumeration; GetTextContent triggers them at once by copying
        /// the results into a list.
        /// </summary>
        public static IEnumerable<string> GetStrings(IEnumerable<string> keys)
        {
            foreach (var k in keys)
            {
                yield return GetString(k);
            }
        }

        public static TextContent GetTextContent(IEnumerable<string> keys)
        {
            return new TextContent(GetStrings(keys));
        }

        public static async Task<Localizations> Create(string csv, CultureInfo language)
        {
            Localizations result = new Localizations();
            _currentLanguage = language;

            var config = new Csv.CsvOptions()
            {
                NewLine = "\r\n",
                AllowNewLineInEnclosedFieldValues = true
            };
            
            var lines = Csv.CsvReader.ReadFromText(csv, config).ToList();
            // The first row is the header, so the CSV must contain at least one row.
            var header = lines[0];
            
            var cultures = new List<CultureInfo>();

            // Column 0 holds the keys. Columns 1..n map to cultures, and an unparseable name
            // stores null so that column positions still line up with cultures indices.
            for (var v = 1; v < header.ColumnCount; v++)
            {
                var cultureName = header.Values[v];

                try
                {
                    cultures.Add(CultureInfo.GetCultureInfo(cultureName));
                }
                catch (Exception e)
                {
                    Utils.Log($"{e}");
                    cultures.Add(null);
                }
            }

            for (var i = 1; i < lines.Count; i++)
            {
                var line = lines[i];
                var key = line.Values[0];
                var entry = new Localization(key);

                for (var s = 0; s < cultures.Count; s++)
                {
                    // Value s + 1 pairs each culture with its column; a later row with the same
                    // key replaces the earlier entry.
                    entry.AddLocalization(cultures[s], line.Values[s + 1]);
                    _data[key] = entry;
                }
            }

            return result;
        }

        public void Dispose()
        {
            _englishFallback = CultureInfo.GetCultureInfo("en");
            _data.Clear();
            _currentLanguage = null;
        }
    }
}
