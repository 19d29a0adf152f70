/*
 * Fetches an icon once the item's download reaches Completed and shows it on the RawImage. The
 * texture is cleared when no icon content comes back.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal class IconItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage _image;
        
        public void Initialize(DownloadableItem downloadableItem)
        {
            // The lambda adapts the Task-returning handler to the event's signature; the task is
            // not awaited.
            downloadableItem.StateChanged += (s,d) => DownloadableStateChanged(s,d);
        }

        private async Task DownloadableStateChanged(DownloadableItem.State state, IDownloadable downloadable)
        {
            if (state != DownloadableItem.State.Completed)
                return;

            var result = await IconUtility.GetIcon(downloadable);

            if (result != null && result.HasContent)
            {
                _image.texture = result.Texture;
            }
            else
            {
                _image.texture = null;
            }
        }
    }
}
