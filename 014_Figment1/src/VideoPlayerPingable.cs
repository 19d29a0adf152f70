/*
 * Plays a video clip from the start when it receives a ping with no parameter. It waits until the
 * player is prepared and a minimum delay has passed. Reaching the end restarts playback, so the
 * clip loops. Update checks these conditions each frame, and no state is saved or loaded.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Video;

[Feature]
public sealed class VideoPlayerPingable : PingableStateBehaviour {
	public VideoPlayer videoPlayer;
	public float minimumDelayBeforePlay = 2f;
	private TimeValue minTimeBeforePlayTimer;
	private bool playWhenReady;
	public bool prepareOnAwake;
	
	private void Awake() {
		if (prepareOnAwake) {
			Prepare();
		}
		
		videoPlayer.loopPointReached += HandleEndReached;
		minTimeBeforePlayTimer = TimeValue.Delay(minimumDelayBeforePlay);
	}

	public void Prepare() {
		videoPlayer.Prepare();
		minTimeBeforePlayTimer = float.PositiveInfinity;
	}
	
	private void Update() {
		if (playWhenReady && videoPlayer.isPrepared && minTimeBeforePlayTimer.HasPassed) {
			playWhenReady = false;
			// Clearing the flag and pushing the timer to infinity makes each ping start playback
			// once.
			minTimeBeforePlayTimer = float.PositiveInfinity;
			Play();
		}
	}

	private void HandleEndReached(VideoPlayer vp) {
		Play();
	}
	
	private void PlayWhenReady() {
		if (!videoPlayer.isPrepared) {
			videoPlayer.Prepare();
		}
		minTimeBeforePlayTimer = minimumDelayBeforePlay;
		playWhenReady = true;
	}
	
	private void Play() {
		// Rewinds first, so both the first play and each restart from the end begin at time zero.
		videoPlayer.time = 0;
		videoPlayer.Play();
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {
		if (parameter.parameterType == PingParameterType.None) {
			PlayWhenReady();
		} else {
			LogWrongTypeError(parameter);
		}
	}
	
	public override void GetState(IWriter writer) {
	}
	
	public override void SetState(IReader reader) {
	}
}
