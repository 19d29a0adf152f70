// Stand-in for Unity's audio (Unity engine): AudioClip, AudioSource and AudioType as plain value holders, no sound.
namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

	public sealed partial class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };

		float[] m_Data;
		/// <summary>Copies interleaved samples from offsetSamples on; a clip nothing was set on holds silence.</summary>
		public bool GetData(float[] data, int offsetSamples)
		{
			System.Array.Clear(data, 0, data.Length);
			if (m_Data != null)
				for (int i = 0, j = offsetSamples * channels; i < data.Length && j < m_Data.Length; i++, j++) data[i] = m_Data[j];
			return true;
		}
		public bool SetData(float[] data, int offsetSamples)
		{
			if (m_Data == null) m_Data = new float[samples * System.Math.Max(1, channels)];
			for (int i = 0, j = offsetSamples * channels; i < data.Length && j < m_Data.Length; i++, j++) m_Data[j] = data[i];
			return true;
		}
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public int timeSamples { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerPause { get; set; }
		public bool isPlaying { get; private set; }
		public float time { get => clip != null && clip.frequency > 0 ? (float)timeSamples / clip.frequency : 0f; set => timeSamples = clip != null ? (int)(value * clip.frequency) : 0; }
		public void Play() => isPlaying = clip != null;
		public void Stop() => isPlaying = false;
		public void Pause() => isPlaying = false;
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
		/// <summary>Starts at the given audio-clock time; with no sound output it counts as playing at once.</summary>
		public void PlayScheduled(double time) => Play();
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public int priority { get; set; } = 128;
		public float panStereo { get; set; }
		public float spatialBlend { get; set; }
		public float reverbZoneMix { get; set; } = 1f;
		public float dopplerLevel { get; set; } = 1f;
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
		public bool bypassEffects { get; set; }
		public bool bypassListenerEffects { get; set; }
		public bool bypassReverbZones { get; set; }
		public bool ignoreListenerVolume { get; set; }
	}

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	/// <summary>The audio clock: seconds since start-up, as the audio system counts them.</summary>
	public static partial class AudioSettings
	{
		public static double dspTime => Time.realtimeSinceStartupAsDouble;
	}

	/// <summary>The ears of the scene; pause holds all sources not set to ignore it.</summary>
	public partial class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}

namespace UnityEngine.Audio
{
	/// <summary>Exposed parameters as plain values; a snapshot transition sets no parameters.</summary>
	public class AudioMixer : Object
	{
		private readonly System.Collections.Generic.Dictionary<string, float> exposed = new System.Collections.Generic.Dictionary<string, float>();

		public bool SetFloat(string name, float value) { exposed[name] = value; return true; }
		public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
	}

	/// <summary>A group (bus) of a mixer that sources route into.</summary>
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; set; }
		public void TransitionTo(float timeToReach) { }
	}
}
