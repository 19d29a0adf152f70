/*
 * A named, ordered list of parsed subtitle entries; Identifier is settable and is not set by the
 * constructor.
 */
using System.Collections.Generic;

namespace Srt
{
    public sealed class EntryGroup
    {
        public int Identifier { get; set; }
        public string Name { get; private set; }
        public List<Entry> Entries { get; private set; }

        public EntryGroup(string name, IEnumerable<Entry> entries)
        {
            Name = name;
            Entries = new List<Entry>(entries);
        }
    }
}
