/*
 * Shows the downloadable's thumbnail and plays or stops its visual according to Navigation's
 * selection and activation. The thumbnail download starts when the item enters Downloading, and it
 * sets the image texture and the aspect ratio of every listed fitter. On Presenting, the current
 * highlight and selection are applied. Playback needs the item to be selected, and on activation
 * changes it also needs Navigation to be active.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal class VisualItem : MonoBehaviour
    {
        [SerializeField]
        private List<AspectRatioFitter> _aspectRatioFitters;
        
        [SerializeField]
        private RawImage _image;

        private DownloadableItem _downloadableItem;
        private Visual _visual;

        public void Initialize(DownloadableItem downloadableItem)
        {
            _downloadableItem = downloadableItem;
            _downloadableItem.StateChanged += DownloadableStateChanged;
        }
        
        private void Awake()
        {
            Navigation.HighlightChanged += HighlightChanged;
            Navigation.SelectionChanged += SelectionChanged;
            Navigation.ActivationChanged += NavigationActivationChanged;
        }

        private void OnDestroy()
        {
            Navigation.HighlightChanged -= HighlightChanged;
            Navigation.SelectionChanged -= SelectionChanged;
            Navigation.ActivationChanged -= NavigationActivationChanged;
        }

        private void NavigationActivationChanged(bool active)
        {
            // Plays only when Navigation is active and this item is the selection; the ?. skips
            // items whose visual has not loaded yet.
            _visual?.Play(active && Navigation.Selection == _downloadableItem.gameObject);
        }

        private void SelectionChanged(GameObject selection)
        {
            // Items without a SelectableItem ignore selection changes, so their visual keeps its
            // current playback.
            if (!_downloadableItem.Selectable)
                return;

            var playing = selection == _downloadableItem.gameObject;
            _visual?.Play(playing);
        }

        private void HighlightChanged(GameObject highlight)
        {
            if (!_downloadableItem.Highlightable)
                return;
        }
        
        private void OnPresent()
        {
            HighlightChanged(Navigation.Highlight);
            SelectionChanged(Navigation.Selection);
        }

        private void DownloadableStateChanged(DownloadableItem.State state, IDownloadable downloadable)
        {
            switch (state)
            {
                case DownloadableItem.State.Downloading:
                    // Not awaited, so the thumbnail loads alongside the item's own download, and
                    // the null checks on _visual cover the time before it arrives.
                    SetVisual(downloadable);
                    break;
                case DownloadableItem.State.Presenting:
                    OnPresent();
                    break;
                default:
                    break;
            }
        }

        private async Task SetVisual(IDownloadable downloadable)
        {
            _visual = await downloadable.Thumbnail.Download();
            _image.texture = _visual.Texture;
            _image.color = Color.white;

            foreach (var ratioFitter in _aspectRatioFitters)
            {
                // For example, a 1920 by 1080 texture gives about 1.78. The cast to float avoids
                // integer division, which would give 1.
                ratioFitter.aspectRatio = (float) _image.texture.width / _image.texture.height;
            }
        }
    }
}
