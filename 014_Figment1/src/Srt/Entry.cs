/*
 * Entry is one immutable subtitle cue: its number, start time, optional end time, localization ids
 * and dialogue events. GetText resolves the ids through LocalizationManager and keeps only lines
 * whose category matches the requested subtitle kinds. ToSRTEntry writes the cue back in SRT
 * layout, with events as bracketed names placed before the ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Srt
{
    public struct Entry : IEquatable<Entry>
    {
        public int Index { get; private set; }

        public float From { get; private set; }

        public float? To { get; private set; }

        /// <summary>
        /// Exposed read-only; the constructor copies the input sequences into new lists, so later
        /// changes to the caller's collections do not show here.
        /// </summary>
        public ReadOnlyCollection<string> Strings { get; private set; }

        public ReadOnlyCollection<DialogueEvent> Events { get; private set; }

        private List<DialogueEvent> eventsList { get; set; }

        public Entry(int index, float from, float? to, IEnumerable<string> strings, IEnumerable<DialogueEvent> events) : this()
        {
            Index = index;
            From = from;
            To = to;
            Strings = new List<string>(strings).AsReadOnly();

            eventsList = new List<DialogueEvent>(events);
            Events = eventsList.AsReadOnly();
        }

        public bool Contains(DialogueEvent dialogueEvent)
        {
            foreach (var e in eventsList)
            {
                if (e == dialogueEvent)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The caller's builder is cleared and reused. Localization types are tested as bit flags,
        /// so a line is kept when its type shares any bit with subtitleType.
        /// </summary>
        public string GetText(StringBuilder builder, LocalizationType subtitleType)
        {
            builder.Length = 0;
            for (int i = 0; i < Strings.Count; i++)
            {
                string s;
                var stringType = GetLocalizationType(Strings[i], out s);
                if ((subtitleType & stringType) > 0)
                    builder.AppendLine(s);
            }
            // Drops the last character, which belongs to the terminator written by the final
            // AppendLine.
            if (builder.Length > 0) builder.Length -= 1;
            return builder.ToString();
        }

        private LocalizationType GetLocalizationType(string s, out string result)
        {
            result = LocalizationManager.Get(s, null, false);

            var category = LocalizationManager.GetCategory(s);
            // Category prefixes are compared case-insensitively; any category not starting with
            // Songs or ClosedCaptions counts as plain Text.
            if (category.StartsWith("Songs", StringComparison.InvariantCultureIgnoreCase))
                return LocalizationType.Song;
            else if (category.StartsWith("ClosedCaptions", StringComparison.InvariantCultureIgnoreCase))
                return LocalizationType.ClosedCaption;
            else
                return LocalizationType.Text;
        }

        public string ToSRTEntry()
        {
            var fromTime = ToSRTTime(From);
            var toTime = string.Empty;
            if (To.HasValue)
                toTime = string.Format(" --> {0}", ToSRTTime(To.Value));

            StringBuilder builder = null;
            builder = AddToBuilder(builder, Events);
            builder = AddToBuilder(builder, Strings);

            var content = builder != null ? builder.ToString() : string.Empty;

            return string.Format("{0}\r\n{1}{2}\r\n{3}\r\n", Index, fromTime, toTime, content);
        }

        public static string ToSRTTime(float seconds)
        {
            var timeSpan = TimeSpan.FromSeconds(seconds);
            // Hours come from TotalHours, so they do not wrap at a day: 90000 seconds gives
            // 25:00:00,000.
            return string.Format("{0:00}:{1:00}:{2:00},{3:000}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
        }

        private static StringBuilder AddToBuilder(StringBuilder builder, IEnumerable<DialogueEvent> dialogueEvents)
        {
            foreach (var dialogueEvent in dialogueEvents)
            {
                builder = AddToBuilder(builder, "[{0}]", dialogueEvent.ToString());
            }
            return builder;
        }

        private static StringBuilder AddToBuilder(StringBuilder builder, IEnumerable<string> localizationIds)
        {
            foreach (var localizationId in localizationIds)
            {
                if (!string.IsNullOrEmpty(localizationId))
                    builder = AddToBuilder(builder, localizationId);
            }
            return builder;
        }

        /// <summary>
        /// The builder is created lazily, so ToSRTEntry still holds null and writes empty content
        /// when there are no events and no non-empty ids.
        /// </summary>
        private static StringBuilder AddToBuilder(StringBuilder builder, string format, params object[] args)
        {
            if (builder == null)
                builder = new StringBuilder();

            builder.AppendFormat(format, args);
            builder.AppendLine();
            return builder;
        }

        public bool Equals(Entry other)
        {
            return this.Index == other.Index && this.Strings == other.Strings;
        }
    }
}
