using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Brivono.Launcher
{
    public enum InputNavigation
    {
        Left,
        Right,
        Up,
        Down,
        Select,
        Back,
    }

    /// <summary>
    /// Turns a link string into its kind, icon name and an optional action to perform.
    /// </summary>
    public interface ILinkParser
    {
        /// <summary>
        /// Parse a uri term
        /// </summary>
        /// <param name="uri">mailto://... | https://... | [arbitrary string]</param>
        /// <returns>type | icon name | navigation action</returns>
        (LinkType type, string icon, Action action) Parse(string uri);
    }

    public interface ILauncherBridge
    {
        void ReturnToGame();
        HashSet<string> Tags { get; }
        CultureInfo Language { get; }
        string ServerPath { get; }

        AudioVolumes AudioVolumes { get; }

        /// <summary>
        /// By default: 
        /// 
        /// "mailto" => Application.OpenURL(uri),
        /// "http" | "https" => Application.OpenUrl(uri)
        /// _ => uri
        /// </summary>
        ILinkParser LinkParser { get; }

        /// <summary>
        /// If this is disabled, then the only way to launch bedswitch is by ctrl + shift + b
        /// </summary>
        bool IsLauncherEnabled { get; }

        event Action ActivateNews;
        event Action<InputNavigation> Navigate;
        Task<ILauncherBridge> Initialize();
    }
}
