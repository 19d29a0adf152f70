/*
 * Keeps key/value pairs grouped by section in memory, with the empty section name "" holding keys
 * that appear before any header. ParseINI reads text line by line, classifies each line with the
 * character-by-character state machine in TryParseLine, and passes each key to SetKey under the
 * most recent header, so parsed keys go through the same checks as direct calls. Write and
 * ToINIString produce the unnamed section's keys first, then each named section after a blank line
 * and a bracketed header, one "name = value" per line. Rejected keys and unparsable lines are
 * logged through Unity's error log rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ZaldeLix.Persistence{
    public class INI
    {
        /// <summary>
        /// Anchored at both ends, so the whole name must be one or more word characters; "a b" or
        /// "" fail.
        /// </summary>
        readonly Regex validIdentifier;
        /// <summary>
        /// Maps a section name to its keys; the one-argument overloads all work on the "" entry.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, string>> sectionMap;

        /// <summary>
        /// Whitespace also covers comment-only lines, because a ';' or '#' seen while still
        /// searching ends the scan in the Search state.
        /// </summary>
        enum LineType
        {
            Whitespace,
            Key,
            Section,
            Error
        }

        /// <summary>
        /// Only Search, SectionEnd and ParseValue count as a complete line when the characters run
        /// out; every other end state is an Error.
        /// </summary>
        enum ParseState
        {
            Search,
            SearchSection,
            ParseSection,
            SearchSectionEnd,
            SectionEnd,
            ParseName,
            SearchEquals,
            SearchValue,
            ParseValue
        }

        public INI()
        {
            sectionMap = new Dictionary<string, Dictionary<string, string>>();
            validIdentifier = new Regex(@"^\w+$");
        }

        /// <summary>
        /// Lists only the unnamed section; keys under a named header are reached only through the
        /// overloads that take a section.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            Dictionary<string, string> keys;
            if (sectionMap.TryGetValue("", out keys))
            {
                foreach (string key in keys.Keys)
                {
                    yield return key;
                }
            }
        }

        /// <summary>
        /// The empty section passes IsValidSection because its loop runs zero times.
        /// </summary>
        public bool SetKey(string name, string value)
        {
            return SetKey(name, value, "");
        }
        
        /// <summary>
        /// Returns false and logs when the name fails the identifier pattern, the section holds
        /// anything but letters and digits, or the value is null, empty, starts with whitespace or
        /// contains a line break, ';' or '#'; an existing key is overwritten.
        /// </summary>
        public bool SetKey(string name, string value, string section)
        {
            // All three checks run before any dictionary is touched, so a rejected call leaves the
            // map unchanged.
            if (!(this.IsValidIdentifier(name) && IsValidValue(value) && IsValidSection(section)))
            {
                LogError("Could not add {0} = {1} ({2})", name, value, section);
                return false;
            }

            Dictionary<string, string> keys;
            // A section's map is created on its first key and is never removed, even after Delete
            // empties it, so Write still emits its header.
            if (!sectionMap.TryGetValue(section, out keys))
            {
                keys = new Dictionary<string, string>();
                sectionMap.Add(section, keys);
            }

            // The indexer replaces an existing value instead of throwing on a duplicate name.
            keys[name] = value;
            return true;
        }

        public bool HasKey(string name)
        {
            return HasKey(name, "");
        }
        
        /// <summary>
        /// False when the section itself is absent, without creating it.
        /// </summary>
        public bool HasKey(string name, string section)
        {
            Dictionary<string, string> keys;
            return sectionMap.TryGetValue(section, out keys) && keys.ContainsKey(name);
        }

        public bool TryGetValue(string name, out string value)
        {
            return TryGetValue(name, "", out value);
        }
        
        /// <summary>
        /// If the section exists but the key does not, Dictionary.TryGetValue sets value to null as
        /// well.
        /// </summary>
        public bool TryGetValue(string name, string section, out string value)
        {
            Dictionary<string, string> keys;
            if (sectionMap.TryGetValue(section, out keys))
            {
                return keys.TryGetValue(name, out value);
            }

            value = null;
            return false;
        }

        public bool Delete(string name)
        {
            return Delete(name, "");
        }
        
        /// <summary>
        /// Returns false when the section or the key is missing; an emptied section stays in the
        /// map.
        /// </summary>
        public bool Delete(string name, string section)
        {
            Dictionary<string, string> keys;
            return sectionMap.TryGetValue(section, out keys) && keys.Remove(name);
        }

        private bool IsValidIdentifier(string identifier)
        {
            return validIdentifier.IsMatch(identifier);
        }

        private static bool IsValidSection(string section)
        {
            for (int i = 0; i < section.Length; ++i)
            {
                // Letters and digits only, so unlike names a section cannot contain '_'.
                if (!char.IsLetterOrDigit(section[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same \w class as validIdentifier, so any name the parser collects also passes
        /// SetKey's identifier check.
        /// </summary>
        private static bool IsNameChar(char c)
        {
            return Regex.IsMatch(c.ToString(), @"\w");
        }

        private static bool IsValidValue(string value)
        {
            // A leading space would be skipped by the parser before the value starts, so it could
            // not be read back.
            if (string.IsNullOrEmpty(value) || char.IsWhiteSpace(value[0]))
            {
                return false;
            }

            for (int i = 0; i < value.Length; ++i)
            {
                // ';' and '#' start a comment in TryParseLine and line breaks would split the
                // line, so values holding them would not read back intact.
                if (value[i] == '\n' || value[i] == '\r' || value[i] == ';' || value[i] == '#')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Existing keys are not cleared first; parsed keys are added to and overwrite what is
        /// already held.
        /// </summary>
        public void ParseINI(TextReader reader)
        {
            string line;
            // Keys before the first header land in the unnamed section that the one-argument
            // overloads use.
            string currentSection = "";
            while ((line = reader.ReadLine()) != null)
            {
                string name, value, section;
                switch (TryParseLine(line, out name, out value, out section))
                {
                    case LineType.Key:
                        // The result is not checked; a rejected key is logged by SetKey itself.
                        SetKey(name, value, currentSection);
                        break;
                    case LineType.Section:
                        // The header stays in effect for all following lines until the next
                        // header.
                        currentSection = section;
                        break;
                    case LineType.Error:
                        // A bad line is logged and skipped; parsing continues with the next line.
                        LogError("Could not parse \"{0}\"", line);
                        break;
                }
            }
        }

        /// <summary>
        /// Trace of "  volume = 0.8 ; x": spaces skipped in Search, 'v' moves to ParseName,
        /// "volume" collects, a space stores the name and moves to SearchEquals, '=' to
        /// SearchValue, the space is skipped, '0' enters ParseValue, ".8 " is appended, ';' stops
        /// the scan, and the line returns Key with value "0.8 " including its trailing space.
        /// </summary>
        private static LineType TryParseLine(string line, out string name, out string value, out string section)
        {
            name = null;
            value = null;
            section = null;

            ParseState state = ParseState.Search;
            StringBuilder tempString = new StringBuilder();

            for (int i = 0; i < line.Length; ++i)
            {
                // This check comes before the state switch, so a comment character ends the line
                // in every state, even inside a value or an unclosed header like "[abc;", which
                // then ends as Error.
                if (line[i] == ';' || line[i] == '#')
                {
                    break;
                }

                switch (state)
                {
                    case ParseState.Search:
                        if (char.IsWhiteSpace(line[i]))
                        {
                            continue;
                        }

                        // Names use the same word characters (letters, digits, underscore) that
                        // SetKey accepts.
                        if (IsNameChar(line[i]))
                        {
                            tempString.Append(line[i]);
                            state = ParseState.ParseName;
                            continue;
                        }

                        if (line[i] == '[')
                        {
                            state = ParseState.SearchSection;
                            continue;
                        }

                        // Any other first character, such as '=' or ']', makes the line an error.
                        return LineType.Error;
                    case ParseState.SearchSection:
                        if (char.IsWhiteSpace(line[i]))
                        {
                            continue;
                        }

                        if (char.IsLetterOrDigit(line[i]))
                        {
                            tempString.Append(line[i]);
                            state = ParseState.ParseSection;
                            continue;
                        }

                        return LineType.Error;
                    case ParseState.ParseSection:
                        if (char.IsWhiteSpace(line[i]))
                        {
                            // Whitespace ends the section name, so "[a b]" fails when 'b' reaches
                            // SearchSectionEnd.
                            section = tempString.ToString();
                            state = ParseState.SearchSectionEnd;
                            continue;
                        }

                        if (char.IsLetterOrDigit(line[i]))
                        {
                            tempString.Append(line[i]);
                            continue;
                        }

                        if (line[i] == ']')
                        {
                            section = tempString.ToString();
                            state = ParseState.SectionEnd;
                            continue;
                        }

                        return LineType.Error;
                    case ParseState.SearchSectionEnd:
                        if (char.IsWhiteSpace(line[i]))
                        {
                            continue;
                        }

                        if (line[i] == ']')
                        {
                            state = ParseState.SectionEnd;
                            continue;
                        }

                        return LineType.Error;

                    case ParseState.SectionEnd:
                        // After ']' only whitespace or a comment may follow.
                        if (char.IsWhiteSpace(line[i]))
                        {
                            continue;
                        }

                        return LineType.Error;
                    case ParseState.ParseName:
                        if (char.IsWhiteSpace(line[i]))
                        {
                            name = tempString.ToString();
                            // A fresh builder is used so the value starts empty instead of
                            // continuing the name.
                            tempString = new StringBuilder();
                            state = ParseState.SearchEquals;
                            continue;
                        }

                        if (IsNameChar(line[i]))
                        {
                            tempString.Append(line[i]);
                            continue;
                        }

                        // Handles "key=value" with no spaces by skipping SearchEquals.
                        if (line[i] == '=')
                        {
                            name = tempString.ToString();
                            tempString = new StringBuilder();
                            state = ParseState.SearchValue;
                            continue;
                        }

                        return LineType.Error;
                    case ParseState.SearchEquals:
                        if (char.IsWhiteSpace(line[i]))
                        {
                            continue;
                        }

                        if (line[i] == '=')
                        {
                            state = ParseState.SearchValue;
                            continue;
                        }

                        return LineType.Error;
                    case ParseState.SearchValue:
                        if (char.IsWhiteSpace(line[i]))
                        {
                            continue;
                        }

                        // The value begins at the first non-whitespace character; after that any
                        // character is taken verbatim.
                        if (!char.IsWhiteSpace(line[i]))
                        {
                            tempString.Append(line[i]);
                            state = ParseState.ParseValue;
                            continue;
                        }

                        return LineType.Error;
                    case ParseState.ParseValue:
                        // Every character is kept from here on, so "a = b = c" gives the value "b
                        // = c".
                        tempString.Append(line[i]);
                        continue;
                }
            }

            // End states map to results: blank or comment-only lines stay in Search, "[abc]" ends
            // in SectionEnd, "k = v" ends in ParseValue; "k", "k =" or "[abc" end elsewhere and
            // are errors.
            switch (state)
            {
                case ParseState.Search:
                    return LineType.Whitespace;
                case ParseState.SectionEnd:
                    return LineType.Section;
                case ParseState.ParseValue:
                    value = tempString.ToString();
                    return LineType.Key;
                default:
                    return LineType.Error;
            }
        }

        public string ToINIString()
        {
            string content = string.Empty;
            // Disposing the StringWriter after ToString keeps the text already read out.
            using (StringWriter writer = new StringWriter())
            {
                Write(writer);
                content = writer.ToString();
            }

            return content;
        }

        public void Write(TextWriter writer)
        {
            Dictionary<string, string> keys;
            // Unnamed keys are written first and without a header, because any header written
            // before them would capture them when the text is parsed again.
            if (sectionMap.TryGetValue("", out keys))
            {
                WriteKeys(writer, keys);
            }

            // Named sections follow in the dictionary's enumeration order.
            foreach (KeyValuePair<string, Dictionary<string, string>> kvp in sectionMap)
            {
                if (kvp.Key != "")
                {
                    WriteSection(writer, kvp.Key);
                    WriteKeys(writer, kvp.Value);
                }
            }

            writer.Flush();
        }

        private void WriteSection(TextWriter writer, string section)
        {
            // The blank line before each header only separates sections; the parser treats it as
            // Whitespace.
            writer.WriteLine();
            writer.WriteLine("[{0}]", section);
        }

        private void WriteKeys(TextWriter writer, Dictionary<string, string> keys)
        {
            foreach (KeyValuePair<string, string> kvp in keys)
            {
                WriteKey(kvp, writer);
            }
        }

        private static void WriteKey(KeyValuePair<string, string> key, TextWriter writer)
        {
            WriteKey(key.Key, key.Value, writer);
        }

        private static void WriteKey(string name, string value, TextWriter writer)
        {
            // The spaces around '=' are skipped by the parser, so this form reads back to the same
            // name and value.
            writer.WriteLine("{0} = {1}", name, value);
        }

        static void LogError(string format, params object[] args)
        {
            // The message is formatted first and passed as the single argument, so braces inside
            // the logged values are not read as format items a second time.
            UnityEngine.Debug.LogErrorFormat("[INI] {0}", string.Format(format, args));
        }
    }
}
