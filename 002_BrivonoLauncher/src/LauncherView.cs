/*
 * Coordinates the launcher UI. Initialize wires the landing screen, icon lookup, video viewer,
 * game and news distributors and navigation to the model, then waits for the home game and makes
 * it active. ActiveGame changes are broadcast through ActiveGameChanged, SetActive shows or hides
 * the landing screen, and layout rebuilds asked for through RefreshCanvas are batched into the
 * next Update.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal class LauncherView : MonoBehaviour, System.IDisposable
    {
        private LandingUI Landing { get; set; }
        private LauncherModel Model { get; set; }
        private LauncherController Controller { get; set; }
        private AudioManager AudioManager { get; set; }
        private IconUtility IconUtility { get; } = new IconUtility();

        [SerializeField]
        private GameObject _firstSelection;
        [SerializeField]
        private NewsDistributor _newsDistributor;
        [SerializeField]
        private DownloadableDistributor _gameDistributor;
        [SerializeField]
        private VideoViewer _videoViewer;
        
        private bool _canvasRefreshQueued;
        private bool _isDisposing;
        
        private Game _activeGame;
        public Game ActiveGame
        {
            get => _activeGame;
            private set
            {
                _activeGame = value;
                // Fires on every assignment, even when the same game is set again.
                ActiveGameChanged?.Invoke(value);
            }
        }
        public Action<Game> ActiveGameChanged;

        public async Task Initialize(LauncherController launcherController, LauncherModel model)
        {
            Controller = launcherController;
            Model = model;
            
            AudioManager = FindObjectOfType<AudioManager>();
            
            Landing = FindObjectOfType<LandingUI>();
            Landing.Initialize(Model, AudioManager);
            
            IconUtility.Initialize(Model);
            
            _videoViewer.Initialize(model.WebHelper, AudioManager);
            _gameDistributor.Initialize(this, Model);
            _newsDistributor.Initialize(this, Model, _videoViewer);
            
            Navigation.Initialize(this, _firstSelection);

            // Can wait indefinitely when no home game exists; once it resumes, a view disposed in
            // the meantime stops here.
            ActiveGame = await Model.GetHomeGame();
            if (_isDisposing)
                return;
        }

        #region Methods

        public async Task SetActive(bool active)
        {
            // Once the view is disposed, show and hide requests return without touching the UI.
            if (_isDisposing) return;
            // The landing screen is initialized again on every show or hide, before navigation and
            // the landing state change.
            await Landing.Initialize(Model, AudioManager);
            Navigation.SetActive(active);
            await Landing.SetActive(active);
        }

        public void Navigate(InputNavigation inputNavigation)
        {
            Navigation.Navigate(inputNavigation);
            _videoViewer.Navigate(inputNavigation);
        }

        public void Exit()
        {
            Controller.Exit();
        }

        public void SetGame(Game game)
        {
            ActiveGame = game;
        }

        public void Dispose()
        {
            _isDisposing = true;
            
            Landing?.Dispose();
            IconUtility.Dispose();
        }
        #endregion

        private void Update()
        {
            if (_canvasRefreshQueued)
            {
                // Forces pending canvas updates, then turns each LayoutGroup off and on so that
                // its layout is rebuilt; doing this once per frame merges several RefreshCanvas
                // calls into one pass.
                Canvas.ForceUpdateCanvases();
                
                foreach (var layoutGroup in FindObjectsOfType<LayoutGroup>())
                {
                    layoutGroup.enabled = false;
                    layoutGroup.enabled = true;
                }
               
                _canvasRefreshQueued = false;
            }
        }

        public void RefreshCanvas()
        {
            _canvasRefreshQueued = true;
        }
    }
}
