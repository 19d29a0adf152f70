/*
 * Controller over audio playback with a set of clips. Clips are reachable by index, and Play and
 * IsPlayingClip accept either an index or an AudioClip. Volume, TimeSamples and
 * IgnoreListenerPause are the only writable properties.
 */
using UnityEngine;

namespace ZaldeLix.Identifiable
{
	public interface IControlledAudioSource : IController
	{
        AudioClip this[int index] { get; }

		AudioClip Clip { get; }
		int ClipCount { get; }
		float ClipLength { get; }
		string ClipName { get; }
		int ClipsLength { get; }
		bool IgnoreListenerPause { get; set; }
        bool IsPlaying { get; }
        bool Loop { get; }
        bool PlayOnAwake { get; }
        float Time { get; }
		int TimeSamples { get; set; }
		float Volume { get; set; }

		int GetClipIndex ();
        bool IsInRange(int clipIndex);
		bool IsPlayingClip (int index);
		bool IsPlayingClip (AudioClip clip);
		void Play ();
		void Play (int index);
		void Play (AudioClip clip);
		void Stop ();
		string ToString ();
	}
}
