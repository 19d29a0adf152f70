/*
 * Sets an interpolator's target from either the navigation selection or the view's active game,
 * depending on the serialized mode. The target is true when this item is not the selected object
 * (News mode), or when its downloadable is not the active game (Game mode).
 */
using UnityEngine;

namespace Brivono.Launcher
{
    internal class DarkenableItem : MonoBehaviour
    {
        [SerializeField]
        private DarkenMode _darkenMode;
        
        [SerializeField]
        private Interpolator _interpolator;
        
        private DownloadableItem _downloadableItem;

        public void Initialize(DownloadableItem downloadableItem, LauncherView view)
        {
            _downloadableItem = downloadableItem;
            
            // Only one event source is subscribed, so the mode must be set before Initialize runs.
            if (_darkenMode == DarkenMode.News)
            {
                Navigation.SelectionChanged += SelectionChanged;
            }
            else
            {
                view.ActiveGameChanged += ActiveGameChanged;
            }
        }
        
        private void OnDestroy()
        {
            Navigation.SelectionChanged -= SelectionChanged;
        }

        private void SelectionChanged(GameObject selection)
        {
            _interpolator.SetTarget(selection != gameObject);
        }

        private void ActiveGameChanged(Game game)
        {
            _interpolator.SetTarget(_downloadableItem.Downloadable != game);
        }

        private enum DarkenMode
        {
            News,
            Game
        }
    }
}
