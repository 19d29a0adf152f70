// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): plain value holder with no video decoder; playing a
// clip or URL reports errorReceived at the frame's end, as Unity does for a source it cannot open.
using System;

namespace UnityEngine.Video
{
	public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
	public enum VideoSource { VideoClip, Url }
	public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

	public sealed partial class VideoClip : Object { }

	public sealed partial class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);
		public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

		public event EventHandler prepareCompleted, loopPointReached, started;
		public event ErrorEventHandler errorReceived;
		public event FrameReadyEventHandler frameReady;

		// Serialized like Unity's own, so Instantiate copies the source.
		[field: SerializeField] public VideoSource source { get; set; }
		[field: SerializeField] public string url { get; set; }
		[field: SerializeField] public VideoClip clip { get; set; }
		public VideoRenderMode renderMode { get; set; }
		public Camera targetCamera { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		public bool playOnAwake { get; set; } = true;
		public bool waitForFirstFrame { get; set; } = true;
		public bool skipOnDrop { get; set; } = true;
		public bool isLooping { get; set; }
		public bool sendFrameReadyEvents { get; set; }
		/// <summary>
		/// Fixed at false, since Prepare only posts an error; in Unity this turns true once
		/// preparation succeeds.
		/// </summary>
		public bool isPrepared => false;
		public bool isPlaying { get; private set; }
		public bool isPaused => !isPlaying;
		public double time { get; set; }
		public long frame { get; set; }
		public Texture texture => null;

		readonly bool[] m_Muted = new bool[8];
		readonly bool[] m_AudioEnabled = { true, true, true, true, true, true, true, true };
		public void EnableAudioTrack(ushort trackIndex, bool enabled) => m_AudioEnabled[trackIndex] = enabled;
		public bool IsAudioTrackEnabled(ushort trackIndex) => m_AudioEnabled[trackIndex];
		public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_Muted[trackIndex] = mute;
		public bool GetDirectAudioMute(ushort trackIndex) => m_Muted[trackIndex];
		/// <summary>
		/// The volume is discarded, while Unity applies it to that direct audio track.
		/// </summary>
		public void SetDirectAudioVolume(ushort trackIndex, float volume) { }

		public void Prepare() => Fail();
		/// <summary>
		/// isPlaying never becomes true here, unlike Unity during playback.
		/// </summary>
		public void Play() => Fail();
		public void Pause() => isPlaying = false;
		public void Stop() { isPlaying = false; time = 0; }

		void Fail()
		{
			if (string.IsNullOrEmpty(url) && clip == null) return;
			var what = string.IsNullOrEmpty(url) ? clip.name : url;
			FramePump.Post(() => { if (this) errorReceived?.Invoke(this, "Can't play movie [" + what + "]: no video decoder in this stand-in"); });
		}
	}
}
