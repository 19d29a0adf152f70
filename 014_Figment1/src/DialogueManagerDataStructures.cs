/*
 * Value types that DialogueManager uses to track playback. SubtitlePlayer pairs an audio source
 * with its parsed subtitle group and the clip time reached on the last update, which bounds the
 * next event check. ActiveEntry points at one entry of a group through its list and index, ranks
 * itself by the source's priority, and compares equal for the same source and entry so that the
 * manager can skip duplicates.
 */
using System.Collections.Generic;

using ZaldeLix.Utility;

partial class DialogueManager
{
    private struct SubtitlePlayer
    {
        public double LastTime { get { return lastTime; } set { lastTime = value; } }
        public SubtitledAudioSource SubtitledAudioSource { get { return subtitledAudioSource; } }
        public Srt.EntryGroup EntryGroup { get { return entryGroup; } }

        public SubtitlePlayer(SubtitledAudioSource subtitledAudioSource, Srt.EntryGroup entryGroup)
        {
            this.subtitledAudioSource = subtitledAudioSource;
            this.entryGroup = entryGroup;

            // Starting at 0 means entries from the clip's start up to the first checked time fire
            // on the first update.
            this.lastTime = 0;
        }

        private SubtitledAudioSource subtitledAudioSource;
        private Srt.EntryGroup entryGroup;

        private double lastTime;
    }

    public struct ActiveEntry : System.IComparable<ActiveEntry>, System.IEquatable<ActiveEntry>
    {
        public SubtitledAudioSource AudioSource { get { return audioSource; } }
        /// <summary>
        /// Reads the list at index on each access, so it reflects the group's current element
        /// rather than a stored copy.
        /// </summary>
        public Srt.Entry Entry { get { return entries[index]; } }

        public double DisplayTime { get { return displayTime; } set { displayTime = value; } }

        private static int Compare(SubtitledAudioSource a, SubtitledAudioSource b)
        {
            if (ReferenceEquals(a, b))
                return 0;

            // A null source sorts after any non-null one; otherwise lower priority values come
            // first.
            if (a == null)
                return 1;

            if (b == null)
                return -1;

            return a.priority.CompareTo(b.priority);
        }

        public ActiveEntry(SubtitledAudioSource audioSource, List<Srt.Entry> entries, int index)
        {
            this.audioSource = audioSource;
            this.entries = entries;
            this.index = index;

            this.displayTime = double.PositiveInfinity;
        }

        public int CompareTo(ActiveEntry other)
        {
            return Compare(audioSource, other.audioSource);
        }

        public bool Equals(ActiveEntry other)
        {
            // Two entries match only if they share the same audio source and have equal Srt.Entry
            // values.
            if (audioSource == other.audioSource)
                return Entry.Equals(other.Entry);

            return false;
        }

        private SubtitledAudioSource audioSource;
        private List<Srt.Entry> entries;
        private double displayTime;
        private int index;
    }
}
