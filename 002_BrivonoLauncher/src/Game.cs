/*
 * Holds one game entry built from fetched raw data: localized text, link, an optional colour and
 * particles, and thumbnail, logo, background and music that are fetched on demand. Download
 * fetches the visual assets together and then marks the game ready; music is not part of that
 * batch.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brivono.Launcher
{
    internal class Game : IDownloadable
    {
        private readonly string _youtube;
        private readonly RawData _rawData;

        public Game(string name, RawData rawData, bool isHomeGame, int index)
        {
            Index = index;
            IsHomeGame = isHomeGame;
            Name = name;
            _rawData = rawData;
            Uri = rawData.uri;
            // Text is resolved at once against the static localization table, so that table must
            // already be loaded when a game is constructed.
            Text = Localizations.GetTextContent(rawData.text);
            Link = rawData.link;
            
            // Each asset URL is the game's Uri, a slash and the relative path from the raw data;
            // construction only records the URL and downloads nothing.
            Thumbnail = new RemoteValue<Visual>(Uri + "/" + rawData.thumbnail);
            Logo = new RemoteValue<Visual>(Uri + "/" + rawData.logo);
            Background = new RemoteValue<Visual>(Uri + "/" + rawData.background);
            Music = new RemoteValue<AudioClip>(Uri + "/" + rawData.music);

            _youtube = rawData.youtube;
            Icon = rawData.icon;
            
            // Particles are kept only when a texture path is given; otherwise Particles stays null
            // and Download puts an already completed null task in the sprite sheet's place.
            if (string.IsNullOrEmpty(rawData.particles?.texturePath) == false)
            {
                rawData.particles.SpriteSheet = new RemoteValue<Visual>(Uri + "/" + rawData.particles.texturePath);
                Particles = rawData.particles;
            }

            // Accepts HTML-style colour strings such as "#FF8800" or "red"; when parsing fails,
            // Color stays null.
            if (ColorUtility.TryParseHtmlString(rawData.color, out var color))
                Color = color;
        }

        public string Icon { get; }
        public Color? Color { get; }
        public Particles Particles { get; }
        public int Index { get; }

        public bool IsHomeGame { get; }

        public RemoteValue<Visual> Thumbnail { get; }
        public TextContent Text { get; }

        public RemoteValue<Visual> Background { get; }
        public RemoteValue<Visual> Logo { get; }
        public RemoteValue<AudioClip> Music { get; }
        public string Link { get; }
        public string Name { get; }

        public async Task Download()
        {
            var tasks = new List<Task>
            {
                Thumbnail.Download(),
                Logo.Download(),
                Background.Download(),
                Particles?.SpriteSheet.Download() ?? Task.FromResult<Visual>(null)
            };

            // RemoteValue.Download logs and swallows its own failures, so IsReady still becomes
            // true when an asset fails, and that asset's Value is null.
            await Task.WhenAll(tasks);
            IsReady = true;
        }

        public string Uri { get; }

        public bool IsReady { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
