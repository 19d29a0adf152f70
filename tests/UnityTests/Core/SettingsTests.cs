/*
 * Checks that ValueStore<T> saves to and loads from the shared SessionStorage.Instance, and that
 * the INI parser and writer round-trip text. SessionStorage.Instance keeps its keys across tests,
 * so every key comes from Key, which appends a fresh GUID: "core.volume." followed by 32 hex
 * digits.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using ZaldeLix.Persistence;

namespace UnityTests.Core
{
    public enum Quality { Low, High }

    /// <summary>
    /// Settings: ValueStore over the session Storage backend, and the INI reader/writer.
    /// </summary>
    public class SettingsTests
    {
        private static string Key(string name) => "core." + name + "." + Guid.NewGuid().ToString("N");

        [Fact]
        public void ValueStoreSavesReadsBackAndResets()
        {
            string key = Key("volume");
            var store = new ValueStore<int>(key, 5, SessionStorage.Instance);
            int changed = 0;
            store.OnValueChanged += v => changed = v;

            // Setting Value raises OnValueChanged at once. Save writes the value, so the second
            // store with the same key reads 7 from storage instead of its own default.
            store.Value = 7;
            store.Save();
            var reread = new ValueStore<int>(key, 5, SessionStorage.Instance);
            int readBack = reread.Value;
            // Resetting with save writes the default 5 back to storage. A third store whose
            // default is 0 therefore still reads 5, and the key stays listed.
            reread.ResetToDefaultValue(save: true);

            Assert.Equal(7, changed);
            Assert.Equal(7, readBack);
            Assert.Equal(5, new ValueStore<int>(key, 0, SessionStorage.Instance).Value);
            Assert.Contains(key, SessionStorage.Instance.GetKeys());
        }

        [Fact]
        public void ValueStoreTypesFollowTheirStorageRules()
        {
            string f = Key("f"), e = Key("e"), v = Key("v"), d = Key("d");
            // Floats keep two decimals by cutting off the rest: 1.239 reads back as 1.23, not the
            // rounded 1.24.
            new ValueStore<float>(f, 0f, SessionStorage.Instance) { Value = 1.239f }.Save();
            // Enums are stored by name, so the raw stored string is "High".
            new ValueStore<Quality>(e, Quality.Low, SessionStorage.Instance) { Value = Quality.High }.Save();
            new ValueStore<Vector3>(v, Vector3.zero, SessionStorage.Instance) { Value = new Vector3(1, 2, 3) }.Save();
            // With writeDefaults off, saving true writes the key, and then saving the default
            // false removes the key instead of storing it.
            var noDefaults = new ValueStore<bool>(d, false, SessionStorage.Instance, writeDefaults: false) { Value = true };
            noDefaults.Save();
            noDefaults.Value = false;
            noDefaults.Save();

            Assert.Equal(1.23f, new ValueStore<float>(f, 0f, SessionStorage.Instance).Value);
            Assert.Equal("High", SessionStorage.Instance.GetString(e));
            Assert.Equal(Quality.High, new ValueStore<Quality>(e, Quality.Low, SessionStorage.Instance).Value);
            Assert.Equal(new Vector3(1, 2, 3), new ValueStore<Vector3>(v, Vector3.zero, SessionStorage.Instance).Value);
            Assert.False(SessionStorage.Instance.HasKey(d));
            Assert.DoesNotContain(d, SessionStorage.Instance.GetKeys());
        }

        [Fact]
        public void IniParsesAndWritesRoundTrip()
        {
            var ini = new INI();
            // The text covers the parser's rules. Lines starting with ';' are comments. '#' ends a
            // value but the spaces before it stay ("Player One  "). Keys before any section go to
            // the default section. "[ Video ]" becomes "Video". A key containing a space, such as
            // "bad name", is skipped.
            ini.ParseINI(new StringReader("; settings\nname = Player One  # trailing\n\n[ Video ]\nwidth=1920\nbad name = x\n[Audio]\nvolume = 8\n"));

            var copy = new INI();
            // Parsing the written text again checks that everything kept survives ToINIString.
            copy.ParseINI(new StringReader(ini.ToINIString()));

            Assert.True(copy.TryGetValue("name", out string name));
            Assert.Equal("Player One  ", name);
            Assert.True(copy.TryGetValue("width", "Video", out string width));
            Assert.Equal("1920", width);
            Assert.True(copy.HasKey("volume", "Audio"));
            Assert.False(copy.HasKey("bad", "Video"));
            // SetKey refuses a key containing a space by returning false. Delete returns true for
            // a key that existed and removes it from the output.
            Assert.False(copy.SetKey("two words", "x"));
            Assert.True(copy.Delete("volume", "Audio"));
            Assert.DoesNotContain("volume", copy.ToINIString());
        }

        [Fact]
        public void IniReadsBackWhatSetKeyAccepted()
        {
            var ini = new INI();
            // A key with a digit and a value starting with '-' must come back unchanged after
            // writing and parsing.
            Assert.True(ini.SetKey("level2", "-1"));

            var copy = new INI();
            copy.ParseINI(new StringReader(ini.ToINIString()));

            Assert.True(copy.TryGetValue("level2", out string level));
            Assert.Equal("-1", level);
        }
    }
}
