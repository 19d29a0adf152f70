/*
 * Plays sound effects for navigation clicks and highlights, and fades looping background music in
 * and out through an Interpolator. Initialize copies volumes from an AudioVolumes value and
 * subscribes handlers that OnDestroy removes. All effects share one AudioSource, so starting one
 * restarts it with the new clip. Both sources are muted while the application lacks focus.
 * PlayMusic does nothing until SetMusic has assigned a clip.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
	class AudioManager : MonoBehaviour {

		public void Initialize(AudioVolumes model) {
			_sfx.volume = model.Sfx;
			_musicInterpolatee.MaxVolume = model.Music;

			Application.focusChanged += ApplicationFocusChanged;

			// These static events are unsubscribed in OnDestroy, like the focus handler.
			Navigation.HighlightChanged += NavigationOnHighlightChanged;
			Navigation.SelectionChanged += NavigationOnSelectionChanged;
			Navigation.WasClicked += NavigationOnWasClicked;
		}

		void NavigationOnWasClicked(GameObject clicked) {
			// A DownloadableItem picks the game or news sound by its Downloadable's type; objects
			// with neither component make no sound.
			if (clicked.TryGetComponent(out DownloadableItem downloadableItem)) {
				Play(downloadableItem.Downloadable is Game ? SoundType.GameSelect : SoundType.NewsSelect);
			} else if (clicked.TryGetComponent(out StartGameItem _)) {
				Play(SoundType.ExitLauncher);
			}
		}

		void NavigationOnSelectionChanged(GameObject selection) {
			selection.TryGetComponent(out SelectableItem _);
		}

		void NavigationOnHighlightChanged(GameObject highlight) {
			if (highlight.TryGetComponent(out DownloadableItem downloadableItem)) {
				Play(downloadableItem.Downloadable is Game ? SoundType.GameHighlight : SoundType.NewsHighlight);
			} else {
				Play(SoundType.NewsHighlight);
			}
		}

		void Play(SoundType type) {
			// The first asset of the type wins. With none, null clips reach Play, which returns
			// silently.
			var asset = _assets.FirstOrDefault(t => t.Type == type);
			Play(asset?.Clips);
		}

		void ApplicationFocusChanged(bool hasFocus) {
			_sfx.mute = !hasFocus;
			_music.mute = !hasFocus;
		}

		public void SetMusic(AudioClip music) {
			_music.playOnAwake = false;
			_music.loop = true;
			// Volume starts at zero; PlayMusic moves the interpolator that drives
			// _musicInterpolatee.
			_music.volume = 0;
			_music.clip = music;
		}

		public async Task PlayMusic(bool state) {
			if(_music.clip == null)
				return;
			// Completes once the interpolator reaches the requested end.
			await _musicInterpolator.SetTarget(state);
		}

		[SerializeField] AudioSource _sfx, _music;
		[SerializeField] AudioSourceVolumeInterpolatee _musicInterpolatee;
		[SerializeField] Interpolator _musicInterpolator;

		enum SoundType { ExitLauncher, NewsHighlight, NewsSelect, GameHighlight, GameSelect, Scroll }

		[SerializeField] AudioAsset[] _assets = default;

		[System.Serializable]
		class AudioAsset {
			[SerializeField] AudioClip[] _clips = default;
			[SerializeField] SoundType _type = default;

			public AudioClip[] Clips => _clips;
			public SoundType Type => _type;
		}

		public void Play(AudioClip[] clips) {
			if (clips == null || clips.Length == 0)
				return;
			// Unity's integer Random.Range excludes the upper bound, so index lies in 0 to Length
			// - 1.
			var index = Random.Range(0, clips.Length);
			Play(clips[index]);
		}

		public void Play(AudioClip clip) {
			_sfx.clip = clip;
			_sfx.Play();
		}

		void OnDestroy() {
			Application.focusChanged -= ApplicationFocusChanged;
			Navigation.HighlightChanged -= NavigationOnHighlightChanged;
			Navigation.SelectionChanged -= NavigationOnSelectionChanged;
			Navigation.WasClicked -= NavigationOnWasClicked;
		}
	}
}
