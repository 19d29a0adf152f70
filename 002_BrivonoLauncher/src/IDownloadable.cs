/*
 * Content fetched with Download, which then exposes a thumbnail, text, icon name and link.
 */
using System.Threading.Tasks;

namespace Brivono.Launcher
{
    interface IDownloadable
    {
        Task Download();
        bool IsReady { get; }
        RemoteValue<Visual> Thumbnail { get; }
        TextContent Text { get; }
        string Icon { get; }
        string Link { get; }
    }
}
