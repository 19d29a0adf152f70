/*
 * Describes one news item belonging to a game: localized text, a YouTube value, a link, an icon
 * and a thumbnail fetched on demand. Items are ordered by their position in the parent game's
 * child list, and Dispose releases the downloaded thumbnail.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
    internal class News : IDownloadable, System.IComparable<News>, System.IDisposable
    {
        private readonly RawData _rawData;

        public News(string name, RawData rawData, Game parent, int index)
        {
            Index = index;
            Parent = parent;
            Name = name;
            _rawData = rawData;
            Uri = rawData.uri;
            Text = Localizations.GetTextContent(rawData.text);
            Youtube = rawData.youtube;
            Link = rawData.link;
            Icon = rawData.icon;
            // The thumbnail URL is relative to this item's own Uri, not the parent game's.
            Thumbnail = new RemoteValue<Visual>(Uri + "/" + rawData.thumbnail);
        }

        public int Index { get; }

        public Game Parent { get; }

        public string Youtube { get; }
        public RemoteValue<Visual> Thumbnail { get; }
        public TextContent Text { get; }
        public string Link { get; }
        public string Name { get; }
        public string Icon { get; }

        public async Task Download()
        {
            var tasks = new List<Task>
            {
                Thumbnail.Download()
            };

            await Task.WhenAll(tasks);
            IsReady = true;
        }

        public string Uri { get; }
        
        public bool IsReady { get; private set; }

        public int CompareTo(News other)
        {
            // Comparisons against a null other become false, so both tests fail and null compares
            // as equal (0).
            if (Index > other?.Index)
                return 1;
            if (other?.Index > Index)
                return -1;
            return 0;
        }
        
        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            // CleanUp clears the cached thumbnail, so a later Download fetches it again and sets
            // IsReady once more.
            IsReady = false;
            Thumbnail?.CleanUp();
        }
    }
}
