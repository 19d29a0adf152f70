/*
 * Full-screen video player for news items. PlayVideo turns off launcher navigation, fades in the
 * background, fetches the video and then starts it with the control bar; HidePlayer reverses all
 * of that and turns navigation back on. Keyboard input moves ActiveControl, and Select runs that
 * control's action, while pointer hover and clicks feed the same paths. The control bar fades out
 * after _controlsBarHoldTime without interaction. _isCanceled lets an Exit during the fetch stop
 * PlayVideo from starting the player afterwards.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Brivono.Launcher
{

    class VideoViewer : MonoBehaviour
    {
        [SerializeField] RawImage _image;
        [SerializeField] Interpolator _backgroundInterpolator;
        [SerializeField] Interpolator _pauseDarkenInterpolator;
        [SerializeField] Interpolator _controlsInterpolator;
        [SerializeField] Interpolator _frameInterpolator;
        [SerializeField] AspectRatioFitter _aspectRatioFitter;

        [SerializeField] float _controlsBarHoldTime = 4f;

        [SerializeField] Spinner _spinner;

        string _youtubeLink;

        VideoPlayer _player;
        WebHelper _webHelper;

        VideoControl[] _controls;

        AudioManager _audioManager;

        /// <summary>
        /// Set by HidePlayer and cleared by PlayVideo; checked after PlayVideo's awaits.
        /// </summary>
        bool _isCanceled;

        public int ActiveControl
        {
            get => _activeControl;
            private set
            {
                // Wraps around: below 0 goes to the last control and past the end goes to 0; for
                // example, with 4 controls, decrementing from 0 gives 3.
                if (value < 0)
                {
                    value = _controls.Length - 1;
                }
                else if (value >= _controls.Length)
                {
                    value = 0;
                }

                //Activate timer so its visible for x seconds
                UpdateInteractTimer();

                // With the same index there is nothing to re-hover, but the timer above has
                // already been refreshed.
                if (_activeControl == value)
                    return;

                // Clears the old control's hover before the index moves.
                _controls[_activeControl].Hover(false);

                _activeControl = value;

                _controls[value].Hover(true);
            }
        }
        int _activeControl;

        float _lastInteractTime;

        private void Update()
        {
            if(Time.unscaledTime > _lastInteractTime)
            {
                //Handle this to stop updating it when its not visible and has done its job
                _lastInteractTime = float.NegativeInfinity;
                _controlsInterpolator.SetTarget(false);
            }
        }

        /// <summary>
        /// Must be called before PlayVideo. It collects the controls, including inactive ones,
        /// subscribes to their events and to focus changes, and starts hidden.
        /// </summary>
        public void Initialize(WebHelper webHelper, AudioManager audioManager)
        {
            _audioManager = audioManager;
            _webHelper = webHelper;

            _controls = GetComponentsInChildren<VideoControl>(true);
            gameObject.SetActive(false);
            foreach (var control in _controls)
            {
                control.PointerClicked += ControlPointerClicked;
                control.PointerHover += ControlPointerHover;
            }

            Application.focusChanged += ApplicationFocusChanged;
        }

        void ApplicationFocusChanged(bool hasFocus)
        {
            // Any focus change while playing, whether gaining or losing, runs TogglePause.
            if (_player != null && _player.isPlaying)
                TogglePause();
        }

        void ControlPointerHover(VideoControl control, bool state)
        {
            //sets ActiveControl when we point at it, so we can also use keyboard controls while we hover over different things
            if (state)
            {
                // IndexOf returns -1 for an unknown control, which the setter wraps to the last
                // control.
                ActiveControl = System.Array.IndexOf(_controls, control);
            }
        }

        void ControlPointerClicked(VideoControl control)
        {
            PerformControlAction(control.ActiveControlType);
        }

        string CreateUri(string path, string link)
        {
            // Absolute http or https links are used as they are; others are joined to path with
            // one slash, so "/media/" and "clip.mp4" give "media/clip.mp4".
            if (link.StartsWith("http"))
                return link;

            return path.Trim('/') + "/" + link;
        }

        void ResetControls()
        {
            // The index resets to the first control, then each control returns to its first type.
            ActiveControl = 0;

            foreach (var control in _controls)
                control.ResetControl();

            UpdateInteractTimer();
        }

        /// <summary>
        /// Pause/Play
        /// </summary>
        public void TogglePause()
        {
            if (_player == null)
                return;

            // Always acts through the first control, so that control's type list decides what
            // toggling does.
            ActiveControl = 0;

            PerformControlAction(_controls[ActiveControl].ActiveControlType);
        }

        /// <summary>
        /// Closes player and deletes the video from our memory
        /// </summary>
        public void Exit()
        {
            _ = HidePlayer();
        }

        async Task HidePlayer()
        {
            // Tells a PlayVideo still in progress to stop after its awaits.
            _isCanceled = true;
            _spinner.SetActive(false);
            _youtubeLink = null;

            _audioManager.PlayMusic(true);

            //HANDLE DISPOSAL OF VIDEO RESOURCE

            if (_player != null)
            {
                // Rewinds and stops the player, then drops the reference, so later control actions
                // return early.
                _player.time = 0;
                _player.Stop();
                _player = null;
            }

            var bg = _backgroundInterpolator.SetTarget(false);
            var frame = _frameInterpolator.SetTarget(false);

            // Navigation and deactivation wait until both fade-outs have finished.
            await Task.WhenAll(bg, frame);

            Navigation.SetActive(true);

            gameObject.SetActive(false);
        }

        public void UpdateInteractTimer()
        {
            // Pushes the hide deadline forward; Update fades the bar out once unscaled time passes
            // it.
            _lastInteractTime = Time.unscaledTime + _controlsBarHoldTime;
            _controlsInterpolator.SetTarget(true);
        }

        /// <summary>
        /// Perform the action of the given control type. Used for mouse inputs
        /// </summary>
        void PerformControlAction(VideoControl.ControlType type)
        {
            // With no player (still fetching, or after Exit) the input is ignored and the
            // control's type does not advance.
            if (_player == null) return;
            
            switch (type)
            {
                case VideoControl.ControlType.Pause:
                    _player.Pause();
                    _pauseDarkenInterpolator.SetTarget(true);
                    break;
                case VideoControl.ControlType.Play:
                    _player.Play();
                    _pauseDarkenInterpolator.SetTarget(false);
                    break;
                //Mute == audio, backwards to match with their icons.
                case VideoControl.ControlType.Mute:
                    _player.SetDirectAudioMute(0, false);
                    break;
                case VideoControl.ControlType.Unmute:
                    _player.SetDirectAudioMute(0, true);
                    break;
                case VideoControl.ControlType.Youtube:
                    PerformYoutubeAction(_youtubeLink);
                    break;
                case VideoControl.ControlType.Minimize:
                    Exit();
                    break;
            }

            // After the action the control moves to its next type, so a [Pause, Play] control
            // flips between the two on each press.
            _controls[ActiveControl].ChangeType();
            UpdateInteractTimer();
        }

        void PerformYoutubeAction(string youtubeLink)
        {
            // A null or empty link does nothing, which is the case whenever the news item had no
            // Youtube value.
            if (string.IsNullOrEmpty(youtubeLink))
                return;

            _webHelper.ParseLink(youtubeLink).action?.Invoke();
        }

        public void Navigate(InputNavigation inputNavigation)
        {
            // Video input is accepted only while launcher navigation is off, meaning while the
            // viewer is shown; Up and Down are ignored.
            if (Navigation.IsActive) return;
            switch (inputNavigation)
            {
                case InputNavigation.Left:
                    ActiveControl--;
                    break;
                case InputNavigation.Right:
                    ActiveControl++;
                    break;
                case InputNavigation.Select:
                    PerformControlAction(_controls[ActiveControl].ActiveControlType);
                    break;
                case InputNavigation.Back:
                    Exit();
                    break;
            }
        }

        public async Task PlayVideo(News news)
        {
            // Rewinds any player still held before the new load begins.
            if(_player != null)
                _player.time = 0;

            _isCanceled = false;

            _spinner.SetActive(true);

            Navigation.SetActive(false);

            gameObject.SetActive(true);

            _audioManager.PlayMusic(false);

            // Darkening, frame and background all start at 0 so the fades begin from a known
            // state.
            _pauseDarkenInterpolator.SetT(0);

            ResetControls();

            //Locking the order of these sets so we can do all at once
            _frameInterpolator.SetT(0);
            _backgroundInterpolator.SetT(0);

            // The background fade and the video fetch run at the same time, and both are awaited
            // before continuing.
            var bg = _backgroundInterpolator.SetTarget(true);
            var visual = await _webHelper.GetVideo(CreateUri(news.Uri, news.Link));
            await bg;

            // An Exit during the awaits sets _isCanceled; returning here keeps that video from
            // starting.
            if (_isCanceled)
                return;

            // With no content, the viewer exits, restoring music and navigation.
            if (!visual.HasContent)
            {
                Exit();
                return;
            }

            _spinner.SetActive(false);

            _youtubeLink = news.Youtube;
            foreach (var control in _controls)
            {
                // Only controls whose list contains Youtube react, hiding when there is no link.
                control.YoutubeActive = !string.IsNullOrEmpty(_youtubeLink);
            }

            _frameInterpolator.SetTarget(true);

            _player = visual.Video;
            _player.isLooping = false;
            _player.skipOnDrop = false;

            // Removing before adding keeps a single subscription if the same player object is
            // reused.
            _player.loopPointReached -= VideoEndReached;
            _player.loopPointReached += VideoEndReached;

            // Track 0 is enabled and unmuted on each play, clearing any mute left from a previous
            // video.
            _player.EnableAudioTrack(0, true);
            _player.SetDirectAudioMute(0, false);

            _image.texture = visual.Texture;
            _image.color = Color.white;
            _player.Play();

            // The aspect ratio comes from the texture's pixel size; for example, 1920x1080 gives
            // about 1.78.
            _aspectRatioFitter.aspectRatio = ((float)_image.texture.width / _image.texture.height);

            UpdateInteractTimer();
        }

        /// <summary>
        /// Looping is switched off, so reaching the end closes the viewer.
        /// </summary>
        void VideoEndReached(VideoPlayer source)
        {
            Exit();
        }

        private void OnDestroy()
        {
            // Removes the static focus handler added in Initialize so a destroyed viewer is not
            // called.
            Application.focusChanged -= ApplicationFocusChanged;
        }
    }
}
