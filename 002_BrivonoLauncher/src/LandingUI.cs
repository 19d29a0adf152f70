/*
 * Builds the landing screen from the model's home game: localized labels, background, logo, side
 * colours, particles and music. SetActive then fades the screen in or out and starts or stops the
 * music. Initialize must finish before SetActive, because SetActive uses the audio manager that
 * Initialize stores. All Initialize calls share one TaskCompletionSource, so the setup runs once
 * and later callers get the same result or exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Brivono.Launcher
{
    internal class LandingUI : MonoBehaviour, IDisposable
    {
        [SerializeField]
        private List<Image> _sides;

        [SerializeField]
        private RawImage _background;

        [SerializeField]
        private RawImage _logo;

        [SerializeField]
        private Interpolator _canvasGroup;

        [SerializeField]
        private TextMeshProUGUI _startText;

        [SerializeField]
        private TextMeshProUGUI _newsTitle;

        [SerializeField]
        private TextMeshProUGUI _gamesTitle;

        [SerializeField]
        private ParticlesController _particles;

        private TaskCompletionSource<LandingUI> _initTask;
        private AudioManager _audioManager;
        private bool _isDisposing;

        public async Task<LandingUI> Initialize(LauncherModel model,
            AudioManager audioManager)
        {
            // A later call awaits the first call's task instead of repeating the setup, and
            // rethrows its exception if that call failed.
            if (_initTask != null)
                return await _initTask.Task;
            
            _initTask = new TaskCompletionSource<LandingUI>();
            _audioManager = audioManager;
            
            try
            {
                await model.GetRoot();

                _startText.SetText(Localizations.GetString("start"));
                _newsTitle.SetText(Localizations.GetString("news"));
                _gamesTitle.SetText(Localizations.GetString("our-games"));
                
                var game = await model.GetHomeGame();

                // The game and its music download in parallel, and both must finish before any of
                // their assets are used below.
                await Task.WhenAll(game.Download(),
                    game.Music.Download()
                );

                _particles.Initialize(game.Particles);
                _audioManager.Initialize((await model.GetBridge()).AudioVolumes);
                _audioManager.SetMusic(game.Music);
                
                Utils.SetTextureAndAspect(_background, game.Background);
                _background.color = Color.white;
                Utils.SetTextureAndAspect(_logo, game.Logo);
                _logo.color = Color.white;
                // A side keeps its current colour when the game has no colour.
                _sides.ForEach(g => g.color = game.Color ?? g.color);
            }
            catch (Exception e)
            {
                // The exception is stored for callers waiting on the shared task and also rethrown
                // to this caller.
                _initTask.TrySetException(e);
                throw;
            }
            _initTask.TrySetResult(this);
            return this;
        }

        public async Task SetActive(bool active)
        {
            await Task.WhenAll(_canvasGroup.SetTarget(active), _audioManager.PlayMusic(active));
        }

        public void Dispose()
        {
            _isDisposing = true;
            _canvasGroup.Dispose();
        }
    }
}
