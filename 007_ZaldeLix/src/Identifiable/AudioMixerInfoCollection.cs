/*
 * Asset holding an array of audio mixer records; entries are built and appended one at a time by
 * Add, and Clear resets the array.
 */
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Identifiable
{
	public class AudioMixerInfoCollection : ScriptableObject
	{
		public AudioMixerInfo[] audioMixers;
		
		public void Clear()
		{
			ArrayUtility.Clear(ref audioMixers);
		}

		public void Add(AudioMixer audioMixer, AudioMixerSnapshot[] snapshots, int defaultSnapshotIndex, string[] parameters)
		{
			ArrayUtility.Add(ref audioMixers, new AudioMixerInfo(audioMixer, snapshots, defaultSnapshotIndex, parameters));
		}
	}
}
