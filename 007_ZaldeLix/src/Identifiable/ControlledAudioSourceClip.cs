using System;
using System.Text;
using ZaldeLix.Utility;
using UnityEngine;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;

namespace ZaldeLix.Identifiable
{
	/// <summary>
	/// Controlled audio source clip. Holder for controlling a specific index (or default)
	/// for a ControlledAudioSource.
	/// </summary>
	[Serializable]
	public class ControlledAudioSourceClip : IErrorCheck
	{
		/// <summary>
		/// The controlled audio source.
		/// </summary>
		public ControlledAudioSource controlledAudioSource;
		/// <summary>
		/// The index of the clip to play. 0 (or invalid) plays the default clip.
		/// </summary>
		public int index;

		/// <summary>
		/// The name of the clip.
		/// </summary>
		public string ClipName {
			get {
				// ClipIndex is index minus 1. For example, index 2 names clips entry 1, and index
				// 0 means the default sequence play.
				if (UseClip && controlledAudioSource != null && controlledAudioSource.IsInRange(ClipIndex)) {
					return controlledAudioSource[ClipIndex].name;
				}
				return null;
			}
		}
		/// <summary>
		/// Whether or not the clip is playing.
		/// </summary>
		public bool IsPlaying {
			get {
				if (controlledAudioSource == null) {
					return false;
				}
				if (UseClip) {
					return controlledAudioSource.IsPlayingClip(ClipIndex);
				}
				return controlledAudioSource.IsPlaying;
			}
		}

		/// <summary>
		/// Wrapper to determine if a clip is possibly assigned as an index clip (index > 0)
		/// </summary>
		public bool UseClip {
			get {
				return index > 0;
			}
		}

		/// <summary>
		/// Internal clip index for the controlled audio source.
		/// </summary>
		/// <remarks>Must be 1 less than the specified index, since index = 0 is the default clip.</remarks>
		int ClipIndex {
			get {
				return index - 1;
			}
		}

		/// <summary>
		/// Plays the specified clip in the controlled audio source.
		/// </summary>
		public void Play() {
			if (controlledAudioSource != null) {
				if (UseClip) {
					if (controlledAudioSource.IsInRange(ClipIndex)) {
						// Play(int) goes through the sequence. Range is checked against
						// InternalClips, so the two must agree in size.
						controlledAudioSource.Play(ClipIndex);
					} else {
						Debug.LogErrorFormat("Cannot play index {0} of {1}.", ClipIndex, controlledAudioSource.name);
					}
				} else {
					controlledAudioSource.Play();
				}
			}
		}

		/// <summary>
		/// Stops the controlled audio source.
		/// </summary>
		public bool Stop() {
			if (controlledAudioSource != null) {
				controlledAudioSource.Stop();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deterimes if the the controlled audio source clip has errors and stores the error message in the passed in StringBuilder.
		/// </summary>
		/// <param name="builder">The StringBuilder used to store the error message.</param>
		public StringBuilder ErrorCheck(StringBuilder builder) {
			builder = builder.AddToBuilder(controlledAudioSource);
			if (UseClip) {
				// A positive index needs both a source and an in-range slot. Index 0 or below is
				// never reported as an error.
				if (ErrorCheckUtility.IsNull(controlledAudioSource) || !controlledAudioSource.IsInRange(ClipIndex)) {
					builder = builder.AddToBuilderFormat("Invalid clip is selected");
				}
			}
			return builder;
		}
	}

	/// <summary>
	/// Extensions class for SafePlay() on controlled audio source clips since ControlledVariable can't determine extension methods.
	/// </summary>
	public static class ControlledAudioSourceClipExtensions {
		/// <summary>
		/// Safe play for the specified clip (null checks).
		/// </summary>
		/// <param name="clip">The clip.</param>
		public static void SafePlay(this ControlledAudioSourceClip clip) {
			if (clip != null) {
				clip.Play();
			}
		}

		/// <summary>
		/// Safe is playing for the specified clip (null checks).
		/// </summary>
		/// <param name="clip">The clip.</param>
		public static bool SafeIsPlaying(this ControlledAudioSourceClip clip) {
			return clip != null && clip.IsPlaying;
		}

		/// <summary>
		/// Safe stop for the specified clip (null checks).
		/// </summary>
		/// <param name="clip">The clip.</param>
		public static bool SafeStop(this ControlledAudioSourceClip clip) {
			// When the clip is null this returns false. It also returns false when the clip has no
			// source.
			return clip != null && clip.Stop();
		}
	}
}
