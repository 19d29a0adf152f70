/*
 * Parses inline subtitle text, including a round trip through ToSRTEntry and the null result for
 * malformed timing lines, then checks localization lookups and a subtitle shown while a voice clip
 * plays. The CSV tests write a table and read it back, with the default characters and with custom
 * quote and separator characters.
 */
using System.IO;
using System.Linq;
using Srt;
using TMPro;
using UnityEngine;
using Xunit;

namespace UnityTests.Game
{
    /// <summary>
    /// The subtitle (.srt) parser the DialogueManager feeds, the shipped text it looks up, and the
    /// CSV reader/writer.
    /// </summary>
    [Collection("game")]
    public class TextFormatTests
    {
        [Fact]
        public void SrtGroup_ReadsEventAndTextLines_AndWritesThemBack()
        {
            // Timings convert to seconds: 00:00:01,500 is 1.5, 00:00:03,250 is 3.25 and
            // 00:01:02,000 is 62; the second entry has no arrow, so its end is null, and the
            // leading newline does not stop index 1 from being read.
            const string srt = "\n1\n00:00:01,500 --> 00:00:03,250\n[SpiderlingEvent]\nINTRO_LINE_A\n\n2\n00:01:02,000\nINTRO_LINE_B\n[Filament] trailing\n";

            EntryGroup group = Parser.ReadGroup("Intro", srt);

            Assert.Equal(2, group.Entries.Count);
            Entry first = group.Entries[0];
            Assert.Equal((1, 1.5f, (float?)3.25f), (first.Index, first.From, first.To));
            Assert.Equal(new[] { DialogueEvent.SpiderlingEvent }, first.Events);
            Assert.True(first.Contains(DialogueEvent.SpiderlingEvent));
            Assert.Equal(new[] { "INTRO_LINE_A" }, first.Strings);
            Entry second = group.Entries[1];
            Assert.Null(second.To);
            Assert.Equal(62f, second.From);
            // Text after the closing bracket makes the line ordinary text, not an event.
            Assert.Equal(new[] { "INTRO_LINE_B", "[Filament] trailing" }, second.Strings);
            Assert.Empty(second.Events);

            // ToSRTEntry output is parsed as a group of its own, whose single entry must match
            // index, times, events and text.
            Entry reread = Parser.ReadGroup("Again", first.ToSRTEntry()).Entries.Single();
            Assert.Equal((first.Index, first.From, first.To), (reread.Index, reread.From, reread.To));
            Assert.Equal(first.Events, reread.Events);
            Assert.Equal(first.Strings, reread.Strings);
        }

        [Fact]
        public void SrtGroup_MalformedEntryOrUnknownEvent()
        {
            // A time without milliseconds, or a single-dash arrow, makes the whole group null.
            Assert.Null(Parser.ReadGroup("Bad", "1\n00:00:01 --> 00:00:02\nLINE\n"));
            Assert.Null(Parser.ReadGroup("Bad", "1\n00:00:01,000 -> 00:00:02,000\nLINE\n"));
            // An unknown event name is kept as a text line; a bare identifier line ends the group.
            EntryGroup group = Parser.ReadGroup("Odd", "1\n00:00:01,000\n[NoSuchEvent]\n\nEND\n\n2\n00:00:02,000\nLATER\n");
            // Only the first entry comes back, holding the unknown event as its one string; entry
            // 2 after END is not read.
            Assert.Equal("[NoSuchEvent]", group.Entries.Single().Strings.Single());
        }

        [Fact]
        public void ShippedText_ForATerm_AndForTheIntroSubtitlesWhilePlaying()
        {
            using var home = new TempHome();
            Player.Scene();
            LocalizationManager.EnsureExistence();
            Assert.Equal("W01 L01", LocalizationManager.Get("W01_L01"));

            // The audio, input and in-game UI managers (one subtitle line), and a voice with the
            // clip named as the subtitle file, their fields set before Awake.
            Player.Audio();
            var input = new GameObject("InputManager").AddComponent<InputManager>();
            input.touchManager = input.gameObject.AddComponent<InControl.TouchManager>();
            var ui = new GameObject("IngameUIManager").AddComponent<IngameUIManager>();
            var line = ui.gameObject.AddComponent<SubtitleText>();
            line.texts = new TextMeshProUGUI[] { ui.gameObject.AddComponent<TextMeshProUGUI>() };
            ui.gameObject.AddComponent<SubtitleContainer>().subtitles = new[] { line };
            var voiceObject = new GameObject("Voice");
            voiceObject.SetActive(false);
            var voice = voiceObject.AddComponent<SubtitledAudioSource>();
            // 44100 × 6 samples at 44100 Hz on one channel make a six-second clip named Intro, so
            // a position of 4 seconds lies inside it.
            var clip = new PrioritizedAudioClip(AudioClip.Create("Intro", 44100 * 6, 1, 44100, false), 0);
            voice.prioritizedClips = new PrioritizedAudioClipCollection { collection = new[] { clip } };
            voiceObject.SetActive(true);
            // One frame runs before Play and another after moving SampleTime to 4, so the subtitle
            // for that time is in slot 0 when the assertion reads it.
            PlayerLoopRunner.RunFrame();
            voice.Play();
            voice.SampleTime = 4;
            PlayerLoopRunner.RunFrame();

            Assert.Equal("Intro line 02", IngameUIManager.Subtitles[0]);
        }

        [Fact]
        public void Localization_TermWithNoTranslation_GivesNull()
        {
            // Looked up twice: the second call takes the cached key.
            Assert.Null(LocalizationManager.Get("NO_SUCH_TERM"));
            Assert.Null(LocalizationManager.Get("NO_SUCH_TERM"));
        }

        [Fact]
        public void Csv_WriteThenRead_KeepsQuotedFieldsAndDropsShortRows()
        {
            // Two header columns fix every row's length at two.
            var csv = new CSV(new[] { "id", "text" });
            csv.AddRow(new[] { "1", "plain" });
            csv.AddRow(new[] { "2", "a, b" });
            // Rows 3 to 6 hold quotes, commas, newlines and a lone inch mark, so writing must
            // quote and escape them for the read to return them unchanged.
            csv.AddRow(new[] { "3", "\"quoted\", with comma" });
            csv.AddRow(new[] { "4", "two\nlines, here" });
            csv.AddRow(new[] { "5", "6\" tall" });
            csv.AddRow(new[] { "6", "two\nlines" });
            // A one-field row against two columns throws.
            Assert.Throws<CSV.InvalidRowLengthException>(() => csv.AddRow(new[] { "7" }));

            string text = csv.WriteString();
            CSV read = CSV.Read(text);

            Assert.Equal(new[] { "id", "text" }, read.Header.ToArray());
            Assert.Equal(csv.Select(r => r.ToArray()), read.Select(r => r.ToArray()));
            // Header a,b; rows 1,2 and 4,5 are kept and the short row 3 is dropped, giving a Count
            // of 2 data rows.
            Assert.Equal(2, CSV.Read("a,b\n1,2\n3\n4,5").Count);
        }

        [Fact]
        public void Csv_CustomDelimiters_AndEqualDelimitersRejected()
        {
            // The custom characters ' and ; each appear inside a field, as 1;2 and 'y, so both
            // must be escaped on write to come back unchanged.
            var csv = new CSV(new[] { "k", "v" }, new[] { new[] { "x", "1;2" }, new[] { "'y", "z" } });
            var stream = new MemoryStream();
            csv.Write(stream, true, '\'', ';');
            stream.Position = 0;

            // Read is given the same two characters that Write used.
            CSV read = CSV.Read(stream, '\'', ';');

            Assert.Equal(new[] { "1;2", "'y" }, new[] { read[0][1], read[1][0] });
            Assert.Throws<CSV.EqualDelimitersException>(() => CSV.Read("a;b", ';', ';'));
        }
    }
}
