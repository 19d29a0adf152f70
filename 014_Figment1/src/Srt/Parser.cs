/*
 * Parses SRT-style subtitle text into an EntryGroup. The text is split into lines, and
 * ParseEntryGroup reads entries until the input runs out or a line holds only an identifier. Each
 * entry is an index line, a time-range line, and one or more event or text lines ended by a blank
 * line. Any malformed entry logs the failing line and makes ReadGroup return null instead of a
 * partial group. The character-level helpers share one convention: they advance a ref index on
 * success and put it back where they started on failure, so a caller can try another reading of
 * the same position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Figment;

namespace Srt
{
    public static class Parser
    {
        private const char XML_BEGIN = '<';
        private const char XML_END = '>';
        private const string FONT_TAG = "font";
        private const string BOLD_TAG = "b";
        private const string ITALIC_TAG = "i";
        private const string UNDERLINED_TAG = "u";
        private const char EVENT_BEGIN = '[';
        private const char EVENT_END = ']';
        /// <summary>
        /// Named colors accepted by ParseColor; keys use the dictionary's default case-sensitive
        /// comparer, so "Red" is not found here.
        /// </summary>
        private static readonly Dictionary<string, Color> COLORS = new Dictionary<string, Color>()
        {
            {"black",  Color.black},
            {"blue",  Color.blue},
            {"clear",  Color.clear},
            {"cyan",  Color.cyan},
            {"gray",  Color.gray},
            {"green",  Color.green},
            {"grey",  Color.grey},
            {"magenta",  Color.magenta},
            {"red",  Color.red},
            {"white",  Color.white},
            {"yellow", Color.yellow}
        };

        private static readonly HashSet<char> TEXT_CHARACTER_WHITE_LIST = new HashSet<char>(new char[] { });
        /// <summary>
        /// Besides letters and digits, identifiers may contain underscore, hyphen and dot, so
        /// W01_BEAT is a valid identifier.
        /// </summary>
        private static readonly HashSet<char> IDENTIFIER_CHARACTER_WHITE_LIST = new HashSet<char>(new char[] { '_', '-', '.' });

        public static EntryGroup ReadGroup(string name, string value)
        {
            return ReadGroup(name, new StringReader(value));
        }

        /// <summary>
        /// Reads the whole reader into memory before parsing; ReadLine splits on line feeds,
        /// carriage returns or both, so either line ending parses the same.
        /// </summary>
        public static EntryGroup ReadGroup(string name, TextReader reader)
        {
            var lines = new List<string>();

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                lines.Add(line);
            }

            return ReadGroup(name, lines.ToArray());
        }

        /// <summary>
        /// Returns null when any entry fails; errors are logged rather than thrown.
        /// </summary>
        public static EntryGroup ReadGroup(string name, string[] lines)
        {
            EntryGroup group;
            if (!ParseEntryGroup(name, lines, out group))
                return null;
            return group;
        }

        private static bool ParseEntryGroup(string name, string[] lines, out EntryGroup group)
        {
            group = null;

            var index = 0;
            var entries = new List<Entry>();

            // Blank lines before the first entry and between entries are skipped.
            EatWhiteSpace(lines, ref index);

            string identifier;
            // A non-blank line that is only an identifier ends the group. Entry numbers never
            // match, because identifiers may not begin with a digit: "12" keeps parsing, while
            // "Chapter_2" stops it and the remaining lines are ignored.
            while (HasRemainingCharacters(lines, index) && !ParseIdentifier(lines[index], out identifier))
            {
                Entry entry;
                if (!ParseSrtEntry(lines, ref index, out entry))
                {
                    // index has been reset to the entry's first line, so the reported one-based
                    // line is where the failing entry starts.
                    LogError("Error parsing entry line: {0} from {1}", index + 1, name);

                    return false;
                }
                else
                    entries.Add(entry);

                EatWhiteSpace(lines, ref index);
            }

            group = new EntryGroup(name, entries);

            return true;
        }

        /// <summary>
        /// Layout: an integer line, a time-range line directly after it, then lines until a blank
        /// line or the end. The first line after the time range is taken whether or not it is
        /// blank. Each line that is exactly a bracketed event name becomes an event, and every
        /// other line is kept verbatim as a localization id.
        /// </summary>
        private static bool ParseSrtEntry(string[] lines, ref int index, out Entry entry)
        {
            var startIndex = index;
            entry = new Entry();

            int Index;
            TimeSpan fromTimeSpan;
            TimeSpan? toTimeSpan;
            var strings = new List<string>();
            var events = new List<DialogueEvent>();

            if (!ParseInteger(lines[index], out Index))
            {
                LogError("Error parsing integer at line: {0}", index + 1);
                index = startIndex;
                return false;
            }
            ++index;

            if (!ParseTimeRange(lines[index], out fromTimeSpan, out toTimeSpan))
            {
                LogError("Error parsing time range at line: {0}", index + 1);
                index = startIndex;
                return false;
            }
            ++index;

            // An entry must have at least one line after its time range.
            if (index >= lines.Length)
            {
                LogError("Expected text at line: {0}", index + 1);
                index = startIndex;
                return false;
            }

            do
            {
                DialogueEvent dialogueEvent;
                if (ParseEvent(lines[index], out dialogueEvent))
                {
                    events.Add(dialogueEvent);
                    ++index;
                    continue;
                }

                strings.Add(lines[index]);
                ++index;
            } while (index < lines.Length && !IsWhiteSpace(lines[index]));

            // Times are stored as float seconds; a missing end time stays null.
            entry = new Entry(Index, (float)fromTimeSpan.TotalSeconds,
                toTimeSpan.HasValue ? (float)toTimeSpan.Value.TotalSeconds : (float?)null,
                strings, events);

            return true;
        }

        /// <summary>
        /// Recognises an opening &lt;b&gt;, &lt;i&gt;, &lt;u&gt; or &lt;font color="name"&gt; tag,
        /// with optional spaces between most parts, and sets the matching flag or color. Anything
        /// else rewinds index and fails.
        /// </summary>
        private static bool ParseSrtSubStringBeginXml(string line, ref int index, out string tag, ref bool bold, ref bool italic, ref bool underlined, ref string color)
        {
            tag = null;

            var startIndex = index;
            if (!Eat(line, ref index, XML_BEGIN))
                return false;

            EatWhiteSpace(line, ref index);

            if (!ParseIdentifier(line, ref index, out tag))
            {
                index = startIndex;
                return false;
            }

            EatWhiteSpace(line, ref index);

            // Tag names compare case-sensitively, so <B> is rejected.
            switch (tag)
            {
                case BOLD_TAG:
                    bold = true;
                    break;
                case ITALIC_TAG:
                    italic = true;
                    break;
                case UNDERLINED_TAG:
                    underlined = true;
                    break;
                case FONT_TAG:
                    // Only the color attribute is understood, and its value must be quoted.
                    if (!Eat(line, ref index, "color"))
                    {
                        index = startIndex;
                        return false;
                    }

                    EatWhiteSpace(line, ref index);

                    if (!Eat(line, ref index, '='))
                    {
                        index = startIndex;
                        return false;
                    }
                    EatWhiteSpace(line, ref index);

                    if (!Eat(line, ref index, '"'))
                    {
                        index = startIndex;
                        return false;
                    }

                    if (!ParseIdentifier(line, ref index, out color))
                    {
                        index = startIndex;
                        return false;
                    }

                    if (!Eat(line, ref index, '"'))
                    {
                        index = startIndex;
                        return false;
                    }

                    EatWhiteSpace(line, ref index);
                    break;
                default:
                    index = startIndex;
                    return false;
            }

            if (!Eat(line, ref index, XML_END))
            {
                index = startIndex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches a closing tag for the given name, such as &lt;/ b &gt;; no space is allowed
        /// between &lt; and /.
        /// </summary>
        private static bool ParseSrtSubStringEndXml(string line, ref int index, string tag)
        {
            var startIndex = index;

            if (!Eat(line, ref index, XML_BEGIN))
                return false;

            if (!Eat(line, ref index, '/'))
            {
                index = startIndex;
                return false;
            }

            EatWhiteSpace(line, ref index);

            if (!Eat(line, ref index, tag))
            {
                index = startIndex;
                return false;
            }

            EatWhiteSpace(line, ref index);

            if (!Eat(line, ref index, XML_END))
            {
                index = startIndex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries a named color first, then a hex form; a failed lookup or a bad hex pair logs a
        /// warning and returns null, while null input returns null silently.
        /// </summary>
        private static Color? ParseColor(string color)
        {
            if (color == null)
                return null;

            Color colorValue;
            if (COLORS.TryGetValue(color, out colorValue))
                return colorValue;

            // Hex needs '#' and at least six digits. Example: #FF8000 gives red 1, green 128/255,
            // blue 0 and alpha 1; #FF800080 sets alpha to 128/255. Other lengths still read the
            // leading pairs but log a format warning.
            if (color.Length > 0 && color[0] == '#' && color.Length > 6)
            {
                var ci = CultureInfo.InvariantCulture;
                var ns = NumberStyles.HexNumber;

                byte r;
                if (!byte.TryParse(color.Substring(1, 2), ns, ci, out r))
                {
                    LogWarning("Could not parse color {0}", color);
                    return null;
                }
                var red = r / 255f;

                byte g;
                if (!byte.TryParse(color.Substring(3, 2), ns, ci, out g))
                {
                    LogWarning("Could not parse color {0}", color);
                    return null;
                }
                var green = g / 255f;

                byte b;
                if (!byte.TryParse(color.Substring(5, 2), ns, ci, out b))
                {
                    LogWarning("Could not parse color {0}", color);
                    return null;
                }
                var blue = b / 255f;

                byte a = 255;
                // A fourth pair is read only when at least eight characters follow the '#'.
                if (color.Length > 8)
                {
                    if (!byte.TryParse(color.Substring(7, 2), ns, ci, out a))
                    {
                        LogWarning("Could not parse color {0}", color);
                        return null;
                    }
                }
                var alpha = a / 255f;

                if (color.Length != 7 && color.Length != 9)
                {
                    LogWarning("Color {0} is in an incorrect format", color);
                }

                return new Color(red, green, blue, alpha);
            }

            LogWarning("Could not parse color {0}", color);
            return null;
        }

        private static bool ParseLocalizationId(string line, out LocalizationID localizationId)
        {
            localizationId = LocalizationID.EMPTY;

            return true;
        }

        /// <summary>
        /// Accepts lines of the form [EventName] with optional leading whitespace only; no space is
        /// allowed inside the brackets or after the closing one, and the name must be accepted by
        /// DialogueEventUtility.TryParse. Callers rely only on the return value, not on the out
        /// value after a failure.
        /// </summary>
        private static bool ParseEvent(string line, out DialogueEvent dialogueEvent)
        {
            dialogueEvent = DialogueEvent.ToothFall;

            var index = 0;
            EatWhiteSpace(line, ref index);
            if (!Eat(line, ref index, EVENT_BEGIN))
                return false;

            string identifier;
            if (!ParseIdentifier(line, ref index, out identifier))
                return false;

            if (!DialogueEventUtility.TryParse(identifier, out dialogueEvent))
                return false;

            if (!Eat(line, ref index, EVENT_END))
                return false;

            return !HasRemainingCharacters(line, index);
        }

        /// <summary>
        /// Example: "00:00:01,500 --&gt; 00:00:04,000" gives 1.5 s and 4 s. Spaces around the arrow
        /// are optional, but anything after the second time, even a trailing space, fails the line.
        /// </summary>
        private static bool ParseTimeRange(string line, out TimeSpan from, out TimeSpan? to)
        {
            from = new TimeSpan();
            to = null;

            var index = 0;
            EatWhiteSpace(line, ref index);

            if (!ParseTimeSpan(line, ref index, out from))
            {
                ExpectedTimeSpan();
                return false;
            }

            EatWhiteSpace(line, ref index);

            // A line holding only the start time is accepted.
            if (!HasRemainingCharacters(line, index))
                return true;

            if (!Eat(line, ref index, "-->"))
            {
                Expected("-->");
                return false;
            }

            EatWhiteSpace(line, ref index);

            TimeSpan timeSpan;
            if (!ParseTimeSpan(line, ref index, out timeSpan))
            {
                ExpectedTimeSpan();
                return false;
            }
            to = timeSpan;

            return !HasRemainingCharacters(line, index);
        }

        /// <summary>
        /// Expects hours:minutes:seconds,milliseconds with no spaces. The parts are combined
        /// arithmetically rather than range-checked, so 00:90:00,000 is an hour and a half; the
        /// catch covers totals too large for a TimeSpan.
        /// </summary>
        private static bool ParseTimeSpan(string line, ref int index, out TimeSpan timeSpan)
        {
            int hours;
            int minutes;
            int seconds;
            int milliseconds;

            var startIndex = index;
            timeSpan = new TimeSpan();

            if (!ParseInteger(line, ref index, out hours))
            {
                index = startIndex;
                return false;
            }

            if (!Eat(line, ref index, ':'))
            {
                index = startIndex;
                return false;
            }

            if (!ParseInteger(line, ref index, out minutes))
            {
                index = startIndex;
                return false;
            }

            if (!Eat(line, ref index, ':'))
            {
                index = startIndex;
                return false;
            }

            if (!ParseInteger(line, ref index, out seconds))
            {
                index = startIndex;
                return false;
            }

            if (!Eat(line, ref index, ','))
            {
                index = startIndex;
                return false;
            }

            if (!ParseInteger(line, ref index, out milliseconds))
            {
                index = startIndex;
                return false;
            }

            try
            {
                timeSpan = new TimeSpan(0, hours, minutes, seconds, milliseconds);
            }
            catch (Exception)
            {
                index = startIndex;
                return false;
            }

            return true;
        }

        private static bool ParseIdentifier(string line, out string value)
        {
            value = null;

            var index = 0;
            EatWhiteSpace(line, ref index);

            if (!ParseIdentifier(line, ref index, out value))
                return false;

            return !HasRemainingCharacters(line, index);
        }

        /// <summary>
        /// Reads the longest run of identifier characters and refuses a digit in first place.
        /// Example: at "W01_BEAT]" it returns W01_BEAT and leaves index on ']'; at "2x" it returns
        /// false with index unchanged.
        /// </summary>
        private static bool ParseIdentifier(string line, ref int index, out string value)
        {
            value = null;

            var startIndex = index;
            var expectChar = true;
            var builder = new StringBuilder(line.Length - index);
            while (index < line.Length && IsIdentifierCharacter(line[index]))
            {
                if (expectChar && Char.IsDigit(line[index]))
                    break;

                builder.Append(line[index]);
                ++index;

                if (expectChar)
                    expectChar = false;
            }

            if (builder.Length > 0)
            {
                value = builder.ToString();
                return true;
            }

            index = startIndex;
            return false;
        }

        /// <summary>
        /// Collects characters up to the first angle or square bracket, or up to any character that
        /// is not a letter, digit, punctuation or whitespace.
        /// </summary>
        private static bool ParseText(string line, ref int index, out string value)
        {
            value = null;

            var startIndex = index;
            var builder = new StringBuilder(line.Length - index);
            while (index < line.Length && IsTextCharacter(line[index]))
            {
                builder.Append(line[index]);
                ++index;
            }

            if (builder.Length > 0)
            {
                value = builder.ToString();
                return true;
            }

            index = startIndex;
            return false;
        }

        private static bool IsTextCharacter(char c)
        {
            switch (c)
            {
                case XML_BEGIN:
                case XML_END:
                case EVENT_BEGIN:
                case EVENT_END:
                    return false;
            }

            // Math and currency symbols such as + or $ are not punctuation, so they end a text
            // run.
            return Char.IsLetterOrDigit(c) || Char.IsPunctuation(c) || Char.IsWhiteSpace(c)
                || TEXT_CHARACTER_WHITE_LIST.Contains(c);
        }

        private static bool IsIdentifierCharacter(char c)
        {
            return Char.IsLetterOrDigit(c) || IDENTIFIER_CHARACTER_WHITE_LIST.Contains(c);
        }

        /// <summary>
        /// Char.IsNumber also accepts non-ASCII numerals. If int.TryParse rejects the collected
        /// run, including an empty run or one too large for an int, index is rewound.
        /// </summary>
        private static bool ParseInteger(string line, ref int index, out int value)
        {
            var startIndex = index;

            var builder = new StringBuilder();
            while (index < line.Length && Char.IsNumber(line[index]))
            {
                builder.Append(line[index]);
                ++index;
            }

            if (int.TryParse(builder.ToString(), out value))
                return true;

            index = startIndex;
            return false;
        }

        /// <summary>
        /// The whole line must be the integer: leading whitespace is skipped, but any trailing
        /// character, including a space, fails.
        /// </summary>
        private static bool ParseInteger(string line, out int value)
        {
            value = 0;

            var index = 0;
            EatWhiteSpace(line, ref index);

            if (!ParseInteger(line, ref index, out value))
                return false;

            return !HasRemainingCharacters(line, index);
        }

        /// <summary>
        /// All-or-nothing: on a partial match, such as "--x" against "--&gt;", index returns to
        /// where it started.
        /// </summary>
        private static bool Eat(string line, ref int index, string s)
        {
            var startIndex = index;
            for (var i = 0; i < s.Length; i++)
            {
                if (index >= line.Length || line[index] != s[i])
                {
                    index = startIndex;
                    return false;
                }
                ++index;
            }
            return true;
        }

        /// <summary>
        /// A single character either matches and advances or leaves index untouched, so no rewind
        /// is needed.
        /// </summary>
        private static bool Eat(string line, ref int index, char c)
        {
            if (index < line.Length && line[index] == c)
            {
                ++index;
                return true;
            }
            return false;
        }

        private static void EatWhiteSpace(string[] lines, ref int index)
        {
            while (index < lines.Length && IsWhiteSpace(lines[index]))
            {
                ++index;
            }
        }

        private static void EatWhiteSpace(string line, ref int index)
        {
            while (index < line.Length && Char.IsWhiteSpace(line[index]))
            {
                ++index;
            }
        }

        /// <summary>
        /// A null line counts as blank, as does an empty one.
        /// </summary>
        private static bool IsWhiteSpace(string line)
        {
            if (line == null)
                return true;

            for (var i = 0; i < line.Length; i++)
            {
                if (!Char.IsWhiteSpace(line[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True when any line at or after index is non-blank; index itself is not moved.
        /// </summary>
        private static bool HasRemainingCharacters(string[] lines, int index)
        {
            while (index < lines.Length)
            {
                if (!IsWhiteSpace(lines[index]))
                    return true;

                ++index;
            }
            return false;
        }

        /// <summary>
        /// Unlike the array version, trailing whitespace here counts as remaining characters.
        /// </summary>
        private static bool HasRemainingCharacters(string line, int index)
        {
            return index < line.Length;
        }

        private static void ExpectedEndOfLine()
        {
            Expected("eof");
        }

        private static void ExpectedTimeSpan()
        {
            Expected("timespan");
        }

        /// <summary>
        /// The text passed in is a format string for string.Format, so Expected("--&gt;") logs
        /// "Expected --&gt;".
        /// </summary>
        private static void Expected(string format, params object[] args)
        {
            LogError("Expected " + string.Format(format, args));
        }

        private static void ArgumentsOutOfRange()
        {
            LogError("Arguments are out of range.");
        }

        private static void LogError(string format, params object[] args)
        {
            Log.ErrorNoContext(string.Format(format, args));
        }

        private static void LogWarning(string format, params object[] args)
        {
            Log.WarningNoContext(string.Format(format, args));
        }
    }
}
