/*
 * Maps item state changes onto a fade interpolator. None and Added snap it to 0 through SetT,
 * Presenting moves its target to 1, and Failed moves it back to 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal class FadeableItem : MonoBehaviour
    {
        [SerializeField]
        private Interpolator _interpolator;

        public void Initialize(DownloadableItem downloadableItem)
        {
            downloadableItem.StateChanged += DownloadableItemOnStateChanged;
        }

        private void DownloadableItemOnStateChanged(DownloadableItem.State state, IDownloadable downloadable)
        {
            // Downloading and Completed match no case, so the fade stays where it was.
            switch (state)
            {
                case DownloadableItem.State.None:
                case DownloadableItem.State.Added:
                    _interpolator.SetT(0);
                    break;
                case DownloadableItem.State.Presenting:
                    _interpolator.SetTarget(1);
                    break;
                case DownloadableItem.State.Failed:
                    _interpolator.SetTarget(0);
                    break;
            }
        }
    }
}
