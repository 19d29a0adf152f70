using System;
using System.Text;
using ZaldeLix.State;
using ZaldeLix.Interpolation;
using ZaldeLix.Utility;
using UnityEngine;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;

namespace ZaldeLix.Identifiable {
	/// <summary>
	/// The RequireComponent attribute makes Unity add an AudioSource when this component is added;
	/// the audioSource field is filled by Reset, by SetControlledObject, or by Awake when still empty.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class ControlledAudioSource : InterpolateableStateBehaviour, IControlledAudioSource {
		[Tooltip("The controlled audio source.")]
		public AudioSource audioSource;

		/// <summary>
		/// Clips to play. Play, index, etc. are all relative to this (i.e. Play(0) == clips[0]).
		/// </summary>
		[Tooltip("Target audio clips to play")]
		public AudioClip[] clips;

		/// <summary>
		/// Play sequence operation.
		/// </summary>
		[Tooltip("Play type")]
		public SequenceMode sequence;

		/// <summary>
		/// If true, will play audio at the source's position.
		/// If false, will play the audio from the source
		/// </summary>
		[Tooltip("If true, disconnect audio (Clone audio source at position). If false, play from audio source")]
		public bool disconnectAudioSource;


		/// <summary>
		/// The maximum volume of the audio source. Volume here should never go higher than this value (i.e. Volume = 2 when max is 0.5f sets it to 0.5f)
		/// </summary>
		[Tooltip("The maximum volume of the audio source. Volume is scaled to not go higher than this.")]
		[Range(0,1)]
		public float maxVolume = 1;

		/// <summary>
		/// This is built lazily by InternalClips. Outside play mode it is rebuilt on every read, so
		/// edits made in the inspector show up at once.
		/// </summary>
		AudioClip[] internalClips;
		/// <summary>
		/// This is created in Awake from InternalClips. ClipsLength, GetClipIndex, Play and the
		/// state methods all read it, so none of them may run before Awake.
		/// </summary>
		protected Sequence<AudioClip> clipSequence;
		/// <summary>
		/// This equals maxVolume. When maxVolume is 0, every set gives a source volume of 0.
		/// </summary>
		float volumeFactor;
		float startVolume;
		int cachedSampleTimeFrame;
		AudioClip cachedSampleTimeAudioClip;
		double cachedSampleTime;

		/// <summary>
		/// The event forwarder for checking for OnAudioFilterRead events.
		/// </summary>
		protected OnAudioFilterReadEventForwarder onAudioFilterReadEventForwarder;

		/// <summary>
		/// Gets the event forwarder for OnAudioFilterRead events. If none exists, it creates one on this gameObject
		/// </summary>
		protected virtual OnAudioFilterReadEventForwarder OnAudioFilterReadEventForwarder {
			// The forwarder is added on the first subscription only, so objects with no listeners
			// pay no cost for audio filter callbacks.
			get {
				if (onAudioFilterReadEventForwarder == null) {
					onAudioFilterReadEventForwarder = gameObject.AddComponent<OnAudioFilterReadEventForwarder>();
				}
				return onAudioFilterReadEventForwarder;
			}
		}

		/// <summary>
		/// Event for an OnAudioFilterRead event. Automatically subscribes to the forwarder.
		/// </summary>
		public event System.Action<GameObject, float[], int> OnAudioFilterRead {
			add {
				OnAudioFilterReadEventForwarder.AudioFilterRead += value;
			}
			remove {
				// The private field is checked here rather than the property, so that removing a
				// handler never creates a forwarder just to unsubscribe from it.
				if (onAudioFilterReadEventForwarder != null) {
					OnAudioFilterReadEventForwarder.AudioFilterRead -= value;
					// Once the last handler is gone, the forwarder component is destroyed. Destroy
					// is deferred, so the field is cleared at once and the next subscription
					// creates a new forwarder.
					if (OnAudioFilterReadEventForwarder.SubscriberCount < 1) {
						Destroy(OnAudioFilterReadEventForwarder);
						onAudioFilterReadEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// The controlled object (as object) for the IController interface.
		/// </summary>
		public object ControlledObject {
			get {
				return audioSource;
			}
			set {
				SetControlledObject(value);
			}
		}

		/// <summary>
		/// The number of clips available. If no clips are referenced, a reference to the internalClips (this includes the AudioSource's clip) is used.
		/// </summary>
		public int ClipCount {
			get {
				if (InternalClips == null) {
					return 0;
				}
				return InternalClips.Length;
			}
		}

		/// <summary>
		/// Indexer for arrays. Gets the clip at the index specified. If no clips are referenced, a reference to the internalClips (this includes the AudioSource's clip) is used.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public AudioClip this[int index] {
			get {
				return InternalClips[index];
			}
		}

		AudioClip[] InternalClips {
			get {
				// Once play mode starts, the first array built is cached and kept. Later changes
				// to clips or to audioSource.clip are not picked up.
				if (internalClips == null || !Application.isPlaying) {
					// When the source's own clip is null or already in clips, clips is used as is,
					// so internalClips can be null when clips is null.
					if (audioSource.clip == null || (clips != null && clips.Contains(audioSource.clip))) {
						internalClips = clips;
					} else {
						int len = clips != null?clips.Length:0;
						// The source's clip is appended after the listed clips. For example, with
						// three clips and a separate source clip, the source clip ends up at index
						// 3.
						internalClips = new AudioClip[len + 1];
						for (int i = 0; i < len; i++) {
							internalClips[i] = clips[i];
						}
						internalClips[internalClips.Length - 1] = audioSource.clip;
					}
				}
				return internalClips;
			}
		}

		/// <summary>
		/// The current time samples of the audio clip or -1 if the current clip is null.
		/// </summary>
		public int TimeSamples {
			get {
				if (audioSource.clip != null) {
					return audioSource.timeSamples;
				}
				return -1;
			}
			set {
				SetTimeSamples(value);
			}
		}

		/// <summary>
		/// The cached sample time (in seconds). This makes it so only one SampleTime is calculated per frame per clip.
		/// </summary>
		public double CachedSampleTime {
			get {
				var frameCount = UnityEngine.Time.frameCount;
				var clip = Clip;
				// The value is recomputed when the frame changes or when a different clip is
				// assigned within the same frame.
				if (cachedSampleTimeFrame != frameCount || cachedSampleTimeAudioClip != clip) {
					cachedSampleTimeFrame = frameCount;
					cachedSampleTimeAudioClip = clip;
					cachedSampleTime = SampleTime;
				}
				return cachedSampleTime;
			}
		}

		/// <summary>
		/// The playback position of the current clip in seconds, computed from the time samples, or -1 if there is no clip.
		/// </summary>
		public double SampleTime {
			get {
				if (Clip != null) {
					// This is seconds per sample. For example, a 2 s clip with 88200 samples gives
					// about 0.0000227 s per sample, so timeSamples 44100 reads as 1.0 s.
					double clipSampleTime = ((double)Clip.length / (double)Clip.samples);
					return audioSource.timeSamples * clipSampleTime;
				}
				return -1;
			}
			set {
				if (Clip != null) {
					// This is samples per second. The result is rounded, so setting 1.0 on the
					// clip above writes timeSamples 44100.
					double sampleTime = (double)Clip.samples / (double)Clip.length;
					audioSource.timeSamples = (int)System.Math.Round(sampleTime * value);
				}
			}
		}

		/// <summary>
		/// The time of the clip's playback in seconds (from 0 to the clip length).
		/// </summary>
		public float Time {
			get {
				if (audioSource.clip != null) {
					return audioSource.time;
				}
				return -1;
			}
		}

		/// <summary>
		/// The length of the clip in samples.
		/// </summary>
		public int ClipSamples {
			get {
				if (audioSource.clip != null) {
					return audioSource.clip.samples;
				}
				return -1;
			}
		}

		/// <summary>
		/// The number of clips in the clip sequence.
		/// </summary>
		public int ClipsLength {
			get {
				return clipSequence.Count;
			}
		}

		/// <summary>
		/// Resets the audio source component to this one.
		/// </summary>
		void Reset() {
			audioSource = GetComponent<AudioSource>();
		}

		void OnValidate() {
			maxVolume = MathUtility.Clamp01(maxVolume);
		}

		/// <summary>
		/// Unity Awake. Caches the starting volume for get/set state. Create the sequence for shuffled/loop sequences.
		/// </summary>
		protected virtual void Awake() {
			if (audioSource == null) {
				audioSource = GetComponent<AudioSource>();
			}
			// Volume divides by this factor. With maxVolume 0.5, the factor is 0.5, and a source
			// volume of 0.5 reads as Volume 1.
			volumeFactor = maxVolume;
			// This has to run after volumeFactor is set, because the Volume getter divides by it.
			startVolume = Volume;
			clipSequence = new Sequence<AudioClip>(InternalClips, sequence);
		}

		/// <summary>
		/// Unity Start, play on awake if audio source states it to.
		/// </summary>
		protected override void Start() {
			base.Start();
			if (audioSource.playOnAwake) {
				Play();
			}
		}

		/// <summary>
		/// Returns true if this ControlledAudioSource is playing the specific audio clip.
		/// Returns false if no audio clip is playing or if a different audio clip is playing.
		/// </summary>
		/// <param name="clip"></param>
		/// <returns></returns>
		public bool IsPlayingClip(AudioClip clip) { 
			return IsPlaying && Clip == clip;
		}

		/// <summary>
		/// Returns true if this ControlledAudioSource is playing the specific audio clip by index.
		/// Returns false if no audio clip is playing or if a different audio clip is playing.
		/// </summary>
		/// <param name="clip"></param>
		/// <returns></returns>
		public bool IsPlayingClip(int index) {
			return IsPlaying && GetClipIndex() == index;
		}

		/// <summary>
		/// Internal set time samples function. Catches exception if the requested timeSamples value exceeds the clip length.
		/// </summary>
		/// <param name="timeSamples"></param>
		protected virtual void SetTimeSamples(int timeSamples) {
			if (audioSource.clip != null) {
				try {
					audioSource.timeSamples = timeSamples;
				} catch (System.Exception e) {
					string name = audioSource != null ? audioSource.name : "Null";
					string clipName = audioSource != null && audioSource.clip != null ? audioSource.clip.name : "Null";
					string clipLength = audioSource != null && audioSource.clip != null ? audioSource.clip.samples.ToString() : "Null";
					string timeSamplesTo = timeSamples.ToString();
					BedLog.LogError(this, "Setting " + name + " with clip " + clipName + " to " + timeSamplesTo + " of " + clipLength);
					BedLog.LogError(this, e);
				}
			}
		}

		/// <summary>
		/// Plays the specified audio clip. Does not check if the controlled audio source includes the clip.
		/// </summary>
		/// <param name="clip"></param>
		public virtual void Play(AudioClip clip) {
			// Stopping first means a replay always restarts the clip, even when it is the same
			// clip.
			StopInternal();
			if (audioSource.clip != clip) {
				audioSource.clip = clip;
				audioSource.timeSamples = 0;
			}
			// When disconnectAudioSource is true, nothing starts playing here; a subclass override
			// is left to handle playback.
			if (!disconnectAudioSource) {
				audioSource.Play();
			}
			// The position is reset after Play so that a clip that was paused mid-way still starts
			// from the beginning.
			audioSource.timeSamples = 0;
		}

		/// <summary>
		/// Plays the audio clip by index relative to the clips referenced. Uses internal clips if no clips are referenced.
		/// (i.e. Play(0) == clips[0]).
		/// </summary>
		/// <param name="index"></param>
		public virtual void Play(int index) {
			// The meaning of index depends on Sequence.Get in the current sequence mode, not only
			// on a direct lookup into clips.
			AudioClip clip = clipSequence.Get(index, sequence);
			Play(clip);
		}

		/// <summary>
		/// Plays a random audio clip. Uses internal clips if no clips are referenced.
		/// </summary>
		public void Play() {
			AudioClip clip = clipSequence.Get(sequence);
			Play(clip);
		}

		/// <summary>
		/// Stops the audio's current playback.
		/// </summary>
		public virtual void Stop() {
			StopInternal();
		}

		/// <summary>
		/// More encapsulated stop function. Is called when Stop() is called. Automatically called by Unity.
		/// </summary>
		protected virtual void StopInternal() {
			audioSource.Stop();
		}

		/// <summary>
		/// Determines if this audio source has an clip at the specified index.
		/// </summary>
		/// <param name="clipIndex"></param>
		/// <returns></returns>
		public bool IsInRange(int clipIndex) {
			return ArrayUtility.IsInRange(InternalClips, clipIndex);
		}

		/// <summary>
		/// If the audio source is currently playing a clip.
		/// </summary>
		public bool IsPlaying {
			get {
				return audioSource.isPlaying;
			}
		}

		/// <summary>
		/// The detailed play state of the audio source.
		/// </summary>
		/// <value>The state of the play.</value>
		public PlayState PlayState {
			get {
				if (audioSource.isPlaying) {
					return PlayState.Playing;
				}

				int timeSamples = TimeSamples;
				// A clip that is not playing but has its position strictly between 0 and the end
				// counts as paused. A missing clip gives -1 and is reported as stopped.
				if (timeSamples > 0 && timeSamples < ClipSamples) {
					return PlayState.Paused;
				}
				return PlayState.Stopped;
			}
		}

		/// <summary>
		/// The time of the clip in seconds.
		/// </summary>
		public float ClipLength {
			get {
				return audioSource.clip.length;
			}
		}

		/// <summary>
		/// If the audio source starts playing on awake.
		/// </summary>
		public bool PlayOnAwake {
			get {
				return audioSource.playOnAwake;
			}
		}

		/// <summary>
		/// If the audio source loops.
		/// </summary>
		public bool Loop {
			get {
				return audioSource.loop;
			}
		}

		/// <summary>
		/// The current volume of the audio source, scaled by the volume factor.
		/// </summary>
		public float Volume {
			get {
				// The getter reverses the scaling used by the setter. The input is clamped to 0–1
				// before scaling, so the source never receives more than 1 times the factor.
				return volumeFactor > 0 ? audioSource.volume / volumeFactor : 0;
			}
			set {
				audioSource.volume = Mathf.Clamp01(value) * volumeFactor;
			}
		}

		/// <summary>
		/// If the audio source will ignore the game being paused.
		/// </summary>
		public bool IgnoreListenerPause {
			get {
				return audioSource.ignoreListenerPause;
			}
			set {
				audioSource.ignoreListenerPause = value;
			}
		}

		/// <summary>
		/// Returns the name of the clip currently playing 
		/// Returns null if the audio source is null or no clip is playing.
		/// </summary>
		public string ClipName {
			get {
				if (Clip != null) {
					return Clip.name;
				}
				return null;
			}
		}

		/// <summary>
		/// Indexer for the current audio clip playing. This always is a direct reference to the audio source's clip.
		/// </summary>
		/// <value>The audio clip playing currently (audioSource.clip).</value>
		/// <seealso cref="clips"/>
		public AudioClip Clip {
			get {
				if (audioSource != null) {
					return audioSource.clip;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the index of the audio clip in the sequence.
		/// </summary>
		/// <returns>The clip index. Returns -1 if the clip is not found.</returns>
		public int GetClipIndex() {
			return clipSequence.IndexOf(audioSource.clip);
		}

		/// <summary>
		/// Gets the state of the ControlledAudioSource. Useful for loading in/out of levels or any other serialization.
		/// </summary>
		/// <param name="writer"></param>
		public override void GetState(IWriter writer) {
			int timeSamples = TimeSamples;
			bool playing = IsPlaying;
			float volume = Volume;
			// Exact float comparisons are intended here: the volume is written to the stream only
			// when it is neither the start value, 0, nor 1.
			bool volumeStart = volume == startVolume;
			bool volumeStopped = volume == 0 || volume == 1;
			// This flag is true when the volume is above 0. SetState reads it back as "1 rather
			// than 0".
			bool audible = volume > 0;
			var bw = new BooleanWriter(writer);
			bw.Write(playing);
			bw.Write(volumeStart);
			bw.Write(volumeStopped);
			bw.Write(audible);
			// The four flags are read back in this exact order by SetState. Reordering them on
			// either side corrupts the stream.
			bw.Close();

			int index = GetClipIndex();

			// This is written as a signed byte, so -1 marks "no clip". It assumes the sequence
			// holds at most 128 clips.
			writer.WriteSByte(index);
			clipSequence.GetState(writer);
			if (playing && index >= 0) {
				// timeSamples is written only when the clip is playing and has a valid index.
				// SetState must mirror this condition exactly, or later fields will be misread.
				writer.Write(timeSamples);
			}
			if (!volumeStart && !volumeStopped) {
				writer.Write(volume);
			}
		}

		/// <summary>
		/// Sets the state of the ControlledAudioSource. Useful for loading in/out of levels or any other serialization.
		/// </summary>
		/// <param name="reader"></param>
		public override void SetState(IReader reader) {
			var br = new BooleanReader(reader);

			bool playing = br.Read();
			bool volumeStart = br.Read();
			bool volumeStopped = br.Read();
			bool audible = br.Read();
			// The read order must match GetState: flags, then index, then sequence state, then
			// optional timeSamples, then optional volume.
			int index = reader.ReadSByte();
			clipSequence.SetState(reader);
			if (playing && index >= 0) {
				Play(index);
				// The position is set after Play, because Play resets timeSamples to 0.
				TimeSamples = reader.ReadInt32();
			} else {
				Stop();
			}

			if (volumeStart) {
				Volume = startVolume;
			} else if (volumeStopped) {
				Volume = audible ? 1 : 0;
			} else {
				Volume = reader.ReadSingle();
			}
		}

		/// <summary>
		/// Returns the current status of the ControlledAudioSource. Ex: Playing: Clip1 (volume: 1.0)
		/// </summary>
		/// <returns>The current status of the ControlledAudioSource.</returns>
		public override string ToString() {
			if (Application.isPlaying) {
				if (audioSource.mute) {
					return "Muted";
				} else if (IsPlaying) {
					return string.Format("Playing: {0} (Volume: {1})", audioSource.clip, audioSource.volume);
				} else {
					return "Stopped";
				}
			}
			return base.ToString();
		}

		/// <summary>
		/// Error checks the ControlledAudioSource. Adds no errors.
		/// </summary>
		/// <returns>The check.</returns>
		override public StringBuilder ErrorCheck(StringBuilder builder) {
			return builder;
		}

		/// <summary>
		/// Gets the interpolatees. (Volume)
		/// </summary>
		/// <returns>The interpolatees.</returns>
		protected override IInterpolateeCollection GetInterpolatees() {
			// Key 0 identifies the Volume interpolatee. Tweens drive Volume, so they are clamped
			// and scaled like any other set.
			return new InterpolateeDictionary {
				{0, new DelegateInterpolatee("Volume", () => Volume, v => Volume = v)}
			};
		}

		/// <summary>
		/// Sets the object this controller controls.
		/// </summary>
		/// <returns><c>true</c>, if the object could be set, <c>false</c> otherwise.</returns>
		/// <param name="controlledObject">Controlled object.</param>
		public bool SetControlledObject(object controlledObject) {
			if (controlledObject == null) {
				audioSource = null;
				return true;
			}
			AudioSource newAudioSource = controlledObject as AudioSource;
			if (newAudioSource != null) {
				audioSource = newAudioSource;
				return true;
			}
			return false;
		}
	}
}
