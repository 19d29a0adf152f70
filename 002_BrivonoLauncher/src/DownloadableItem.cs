/*
 * Holds one IDownloadable, downloads it, and announces each state step through StateChanged to the
 * icon, text, visual, darkening and fade components wired up in Initialize. Those components must
 * be initialized before SetDownloadable runs, or they miss the Downloading and Presenting steps.
 * The object stays inactive until its download finishes.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
    internal class DownloadableItem : MonoBehaviour
    {
        private IDownloadable _downloadable;

        [SerializeField]
        private IconItem _iconItem;

        [SerializeField]
        private TextItem _textItem;

        [SerializeField]
        private VisualItem _visualItem;

        [SerializeField]
        private DarkenableItem _darkenableItem;
        
        [SerializeField]
        private FadeableItem _fadeableItem;

        private State _currentState;

        public event Action<State, IDownloadable> StateChanged;

        public State CurrentState
        {
            get => _currentState;
            set
            {
                // Assigning the same state again raises nothing, so listeners see each change
                // once; the event carries the current downloadable along with the state.
                if (_currentState == value)
                    return;

                _currentState = value;
                StateChanged?.Invoke(value, _downloadable);
            }
        }

        public IDownloadable Downloadable => _downloadable;
        public bool IsReady => _downloadable?.IsReady ?? false;

        public bool Selectable => TryGetComponent(out SelectableItem _);
        public bool Highlightable => TryGetComponent(out HighlightableItem _);

        public async Task SetDownloadable(IDownloadable downloadable)
        {
            // The previous downloadable is disposed only when it is replaced by a non-null one and
            // implements IDisposable.
            if (downloadable != null && _downloadable != null)
            {
                if (_downloadable is IDisposable disposable)
                    disposable.Dispose();
            }

            _downloadable = downloadable;
            
            if (_downloadable == null)
            { 
                CurrentState = State.None;
                
                gameObject.SetActive(false);
                return;
            }
            
            gameObject.SetActive(false);
            CurrentState = State.Downloading;
            await downloadable.Download();
            
            // A newer SetDownloadable call may have replaced the downloadable during the await.
            // This stale download then stops here, so it cannot mark the newer item Completed or
            // show it.
            if (downloadable != _downloadable)
                return;

            // Completed is raised while the object is still inactive, and Presenting right after
            // activation, so listeners always see them in that order.
            CurrentState = State.Completed;
            
            gameObject.SetActive(true);
            CurrentState = State.Presenting;
        }

        private void Start()
        {
            gameObject.SetActive(false);
        }

        public void Initialize(LauncherView launcherView)
        {
            if (_textItem != null)
            {
                _textItem.Initialize(this);
            }

            if (_visualItem != null)
            {
                _visualItem.Initialize(this);
            }

            if (_iconItem != null)
            {
                _iconItem.Initialize(this);
            }
            
            if (_darkenableItem != null)
            {
                _darkenableItem.Initialize(this, launcherView);
            }
            
            if (_fadeableItem != null)
            {
                _fadeableItem.Initialize(this);
            }
        }

        public enum State
        {
            None,
            Added,
            Downloading,
            Completed,
            Presenting,
            Failed
        }
    }
}
