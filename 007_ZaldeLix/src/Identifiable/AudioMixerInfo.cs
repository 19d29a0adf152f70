/*
 * Serializable record pairing an audio mixer with its snapshots, a default snapshot index and a
 * list of parameter names; the parameterless constructor delegates to the full one with empty
 * values.
 */
using ZaldeLix.Utility;
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Identifiable
{
	[Serializable]
	public class AudioMixerInfo
	{
		public AudioMixer audioMixer;
		public AudioMixerSnapshot[] snapshots;
		public int defaultSnapshotIndex;
		public string[] parameters;

		/// <summary>
		/// Starts with no mixer, empty arrays and an index of -1, which points at no snapshot.
		/// </summary>
		public AudioMixerInfo() : this(null, new AudioMixerSnapshot[0], -1, new string[0])
		{

		}

		public AudioMixerInfo(AudioMixer audioMixer, AudioMixerSnapshot[] snapshots, int defaultSnapshotIndex, string[] parameters)
		{
			this.audioMixer = audioMixer;
			this.snapshots = snapshots;
			this.defaultSnapshotIndex = defaultSnapshotIndex;
			this.parameters = parameters;
		}
	}
}
