/*
 * Plays a clip sequence gaplessly by alternating between two AudioSources. While one plays, each
 * frame checks whether the end of the clip, minus a per-clip buffer, will arrive before the next
 * frame's worth of samples. If so, the sources are swapped and the next clip is scheduled on the
 * DSP clock at the estimated end time. Subtitles are stopped and restarted for each clip.
 */
using UnityEngine;
using ZaldeLix.Audio;

public sealed class SubtitledAudioSequence : SubtitledAudioSource {
    /// <summary>
    /// Seconds of lead time per clip index; indices past the array's end use 0.
    /// </summary>
    public double[] bufferDurations;

    [ReadOnly]
    [SerializeField]
    private bool running;

    private AudioSource lastAudioSource;
    private int sample;
    private int clipSamples;
    private int bufferSamples;
    private double dspTime;

    public override bool IsPlaying { get { return running || base.IsPlaying || lastAudioSource.isPlaying; } }

    protected override void Awake() {
        running = false;
        // Forced off before base.Awake so the base class never sets up the unsupported mode.
        if (disconnectAudioSource) {
            this.Warning("ControlledAudioSequence does not support disconnected audio source.");
            disconnectAudioSource = false;
        }
        base.Awake();

        // Created after base.Awake so the clone copies the configured source's settings.
        lastAudioSource = CreateCopyAudioSource();
    }

    private AudioSource CreateCopyAudioSource() {
        AudioSource result = gameObject.AddComponent<AudioSource>();
        AudioUtility.CloneAudioSource(CachedAudioSource, result);
        return result;
    }

    protected override void Update() {
        base.Update();

        if (running) UpdateSequence();
    }

    public override void Play(PrioritizedAudioClip clip) {
        PlayNext(clip, 0);
        dspTime = DeprecatedAudioManager.DspTime;
        running = true;
    }

    public override void Stop() {
        running = false;
        base.Stop();
        lastAudioSource.Stop();
    }

    private void UpdateSequence() {
        int timeSamples = CachedAudioSource.timeSamples;
        int remaining = clipSamples - timeSamples;
        // Triggers when the samples still to play, less the buffer, fit within the samples
        // advanced last frame. Example: 30000 remaining, 22050 buffer, 1000 advanced gives 7950 >
        // 1000, so there is no swap yet.
        if (timeSamples != sample && remaining - bufferSamples <= System.Math.Max(timeSamples - sample, 0)) {

            // swap audio source
            AudioSource swapSource = lastAudioSource;
            lastAudioSource = CachedAudioSource;
            CachedAudioSource = swapSource;

            // Estimates DSP seconds per sample from the last frame and converts the remaining
            // samples into a start time. The swap waits for a frame in which samples advanced.
            double dspPerSample = (DeprecatedAudioManager.DspTime - dspTime) / (timeSamples - sample);
            PlayNext(clipSequence.Get(sequence), DeprecatedAudioManager.DspTime + remaining * dspPerSample);
        }
        // Recorded every frame so the next check can measure per-frame sample and DSP progress.
        sample = timeSamples;
        dspTime = DeprecatedAudioManager.DspTime;
    }

    private void PlayNext(PrioritizedAudioClip clip, double time) {
        DialogueManager.StopSubtitle(this);

        // Nothing is stopped or scheduled if the clip is null or the manager refuses to register
        // it.
        if (clip != null && DeprecatedAudioManager.RegisterPlaying(clip)) {
            StopInternal();
            CachedAudioSource.clip = clip.clip;

            clipSamples = CachedAudioSource.clip.samples;
            // Buffer seconds times samples per second. For example, 441000 samples over 10 s with
            // a 0.5 s buffer gives 22050 samples.
            bufferSamples = (int) (GetBufferDuration(GetClipIndex(CachedAudioSource.clip)) * (clipSamples / CachedAudioSource.clip.length));

            CachedAudioSource.PlayScheduled(time);
            // Resets the progress baseline for the newly scheduled clip.
            sample = 0;

            DialogueManager.PlaySubtitle(this);
        }
    }

    private int GetClipIndex(AudioClip clip) {
        for (int i = 0; i < clipSequence.Count; i++) {
            if (clipSequence[i].clip == clip) return i;
        }
        // -1 means the clip is not in the sequence, which GetBufferDuration maps to a 0 buffer.
        return -1;
    }

    private double GetBufferDuration(int index) {
        if (index >= 0 && index < bufferDurations.Length)
            return bufferDurations[index];
        else
            return 0;
    }
}
