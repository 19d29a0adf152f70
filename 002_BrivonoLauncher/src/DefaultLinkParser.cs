/*
 * Classifies a link by its file extension as an embedded video or a browser link. It also picks an
 * icon name and returns an action that opens the link.
 */
using System;
using System.Linq;

namespace Brivono.Launcher
{
    public class DefaultLinkParser : ILinkParser
    {
        public (LinkType, string, Action) Parse(string uri)
        {
            var linkType = LinkType.Browser;
            string icon = null;
            // Takes the text after the last dot, lowercased. A query string after the extension,
            // as in "clip.mp4?x=1", matches nothing, so such links stay Browser links.
            switch (uri.Split('.').LastOrDefault()?.ToLower()) {
                case "avi":
                case "ts":
                case "m4v":
                case "mov":
                case "mkv":
                case "webm":
                case "3gp":
                case "mp4":
                    linkType = LinkType.EmbeddedVideo;
                    icon = "video";
                    break;
            }

            // The icon is guessed from the prefix only for non-video links. The returned action
            // opens the link when invoked, not now.
            return (linkType, icon ?? TryGuessIcon(uri), () => Open(uri));
        }

        protected virtual void Open(string uri) => UnityEngine.Application.OpenURL(uri);

        string TryGuessIcon(string uri)
        {
            // Prefix checks run in order and are case-sensitive; anything unmatched gets the
            // generic "link" icon.
            switch (uri) {
                case var _ when uri.StartsWith("itms-apps:"):
                case var _ when uri.StartsWith("itms:"):
                    return "app-store";
                case var _ when uri.StartsWith("market:") || uri.StartsWith("http://play.google.com/store"):
                    return "play-store";
                case var _ when uri.StartsWith("https://store.steampowered.com"):
                    return "steam";
                case var _ when uri.StartsWith("https://www.epicgames.com/store"):
                    return "epic";
                default:
                    return "link";
            }
        }
    }
}
