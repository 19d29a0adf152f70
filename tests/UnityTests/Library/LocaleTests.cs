/*
 * Tests the locale loader against JSON files written into a temp Resources folder. Each test
 * writes a languages file and value files, then sets the dirty flags so the loader reads them
 * again. It checks the sorted languages and values and which entries were dropped; a repeated
 * language code marks the languages faulty.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZaldeLix.Localization;

namespace UnityTests.Library
{
    using Locale = ZaldeLix.Localization.Locale;
    /// <summary>
    /// Makes a temp folder the only Resources root (UNITY_STANDIN_ROOT) for the test's
    /// duration; tests that change that variable share this collection so they never overlap.
    /// </summary>
    [Collection("UNITY_STANDIN_ROOT")]
    public class LocaleTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "locale-" + Guid.NewGuid().ToString("N"));
        readonly string previous = System.Environment.GetEnvironmentVariable("UNITY_STANDIN_ROOT");

        public LocaleTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Resources", "Localization", "values"));
            System.Environment.SetEnvironmentVariable("UNITY_STANDIN_ROOT", root);
        }

        public void Dispose()
        {
            System.Environment.SetEnvironmentVariable("UNITY_STANDIN_ROOT", previous);
            Directory.Delete(root, true);
        }

        void Write(string path, string json)
        {
            // Single quotes in the test strings become double quotes, so the files hold valid
            // JSON.
            File.WriteAllText(Path.Combine(root, "Resources", "Localization", path), json.Replace('\'', '"'));
        }

        static string Entry(string language, string value) => "{'language':'" + language + "','value':'" + value + "'}";

        static string Value(string name, string type, string group, params string[] entries) =>
            "{'name':'" + name + "','type':'" + type + "','group':'" + group + "','entries':[" + string.Join(",", entries) + "]}";

        [Fact]
        public void LooksUpValuesByLanguage()
        {
            Write("languages.json", "{'languages':[{'name':'English','code':'en','systemLanguage':'English'},{'name':'Deutsch','code':'de','systemLanguage':'German'}]}");
            Write("values/menu.json", "{'values':[" + Value("menu.start", "Text", "Menu", Entry("en", "Start"), Entry("de", "Los")) + ","
                + Value("menu.bad", "Colour", "Menu", Entry("en", "x")) + "," + Value("menu.twice", "Text", "Menu", Entry("en", "a"), Entry("en", "b")) + "]}");
            Write("values/hud.json", "{'values':[" + Value("hud.score", "Text", "Hud", Entry("en", "Score")) + "]}");
            Write("values/dup.json", "{'values':[" + Value("dup", "Text", "Dup", Entry("en", "1")) + "," + Value("dup", "Text", "Dup", Entry("en", "2")) + "]}");
            // Setting both flags makes the next access reload languages and values from the files
            // just written.
            Locale.IsLanguagesDirty = true;
            Locale.IsValuesDirty = true;

            Assert.False(Locale.IsLanguagesFaulty);
            // Languages come back sorted by code, so Deutsch comes first although it is listed
            // second.
            Assert.Equal(new[] { "de", "en" }, Locale.Languages.Select(l => l.Code));
            Assert.Equal(UnityEngine.SystemLanguage.German, Locale.Languages[0].SystemLanguage);
            // An unknown type, a doubled language and a file with a repeated name drop out.
            Assert.Equal(new[] { "hud.score", "menu.start" }, Locale.Values.Select(v => v.Name));
            // Groups list only Hud and Menu; Dup is missing along with its file.
            Assert.Equal(new[] { "Hud", "Menu" }, Locale.Groups);
            // Index 1 is menu.start after sorting by name; Get takes a language or its code and
            // gives null for a language with no entry.
            var start = Locale.Values[1];
            Assert.Equal("Los", start.Get(Locale.Languages[0]));
            Assert.Equal("Start", start.Get("en"));
            Assert.Null(start.Get("fr"));
        }

        [Fact]
        public void RepeatedLanguageCodeMarksLanguagesFaulty()
        {
            // Two languages sharing the code en are enough to mark the list faulty.
            Write("languages.json", "{'languages':[{'name':'English','code':'en','systemLanguage':'English'},{'name':'British','code':'en','systemLanguage':'English'}]}");
            Locale.IsLanguagesDirty = true;

            Assert.True(Locale.IsLanguagesFaulty);
        }
    }
}
