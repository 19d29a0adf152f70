using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.Audio;

/// <summary>
/// Plays clips one after another with no gap by alternating two audio sources and scheduling each
/// next clip on the DSP clock.
/// </summary>
public class ControlledAudioSequence : ControlledAudioSource
{
    public double[] bufferDurations;
    private AudioSource lastAudioSource;
    private int sample;
    private int clipSamples;
    private int bufferSamples;

    [ReadOnly]
    [SerializeField]
    private bool running = false;
    private double dspTime;

    public override bool IsPlaying
    {
        get
        {
            // lastAudioSource may still be finishing the previous clip after the switch.
            return running || base.IsPlaying || lastAudioSource.isPlaying;
        }
    }

    protected override void Awake()
    {
        running = false;
        // Both sources have to stay connected to swap them, so disconnection is turned off.
        if (disconnectAudioSource)
        {
            this.Warning("ControlledAudioSequence does not support disconnected audio source.");
            disconnectAudioSource = false;
        }

        base.Awake();
        lastAudioSource = CreateCopyAudioSource();
    }

    private AudioSource CreateCopyAudioSource()
    {
        if (GetComponent<IgnoreListenerPause>() != null)
        {
            // The flag is set on the original before cloning, so the copy inherits it.
            CachedAudioSource.ignoreListenerPause = true;
        }
        AudioSource copyAudioSource = gameObject.AddComponent<AudioSource>();
        AudioUtility.CloneAudioSource(CachedAudioSource, copyAudioSource);

        return copyAudioSource;
    }

    protected override void Update()
    {
        base.Update();
        if (running)
        {
            UpdateSequence();
        }
    }

    protected override void UpdateEnabled()
    {
        // no audio source pausing while playing sequence
    }

    public override void Play(PrioritizedAudioClip clip)
    {
        PlayNext(clip, 0);
        dspTime = DeprecatedAudioManager.DspTime;
        running = true;
    }

    public override void Stop()
    {
        running = false;
        base.Stop();
        lastAudioSource.Stop();
    }

    // ======================================================================
    // INTERNAL
    // ======================================================================

    private void UpdateSequence()
    {
        int currentSample = CachedAudioSource.timeSamples;
        int remainingSamples = clipSamples - currentSample;

        // Switches once the remaining samples, less the buffer, are no more than the samples
        // played since last frame, so the next clip is scheduled about one frame early. For
        // example, with 1000 samples left, a buffer of 100 and 950 played last frame, 900 <= 950
        // and it switches.
        if (remainingSamples - bufferSamples <= Mathf.Max(currentSample - sample, 0))
        {
            AudioSource switchTemp = lastAudioSource;
            lastAudioSource = CachedAudioSource;
            CachedAudioSource = switchTemp;

            // Calculate time in between samples. Should be quite accurate, compared to timeSamples only, but assumes constant samples passed between frames.
            double timeStepBetweenSamples = (DeprecatedAudioManager.DspTime - dspTime) / (currentSample - sample);
            // The next clip starts exactly where the current one ends: now plus the remaining
            // samples times the seconds per sample.
            PlayNext(clipSequence.Get(sequence), DeprecatedAudioManager.DspTime + (remainingSamples * timeStepBetweenSamples));
        }

        sample = currentSample;
        dspTime = DeprecatedAudioManager.DspTime;
    }

    protected virtual void PlayNext(PrioritizedAudioClip clip, double time)
    {
        // A null clip or a failed registration leaves the source idle while running stays true.
        if (clip != null && DeprecatedAudioManager.RegisterPlaying(clip))
        {
            StopInternal();
            CachedAudioSource.clip = clip.clip;
            clipSamples = CachedAudioSource.clip.samples;
            // Calculate bufferDuration in samples, instead of seconds: Shorten remaining samples to check previously as early as one (of 1000) sample before actual remaining samples (which for some reason may cause annoying delay breaks)
            bufferSamples = System.Convert.ToInt32(GetBufferDuration(GetClipIndex(CachedAudioSource.clip)) * (clipSamples / CachedAudioSource.clip.length));

            // With looping a one-shot clip, we might exceed the length. Thus reset it to zero if this happens.
            // Otherwise it would bracket us to the ramainig time - which most likely is less than the length of the clip
            // and thus the sequence would immediately restart. 	
            if (CachedAudioSource.time > CachedAudioSource.clip.length)
            {
                CachedAudioSource.time = 0;
            }
            CachedAudioSource.PlayScheduled(time);
            sample = 0;
        }
    }

    protected int GetClipIndex(AudioClip clip)
    {
        for (int c = 0; c < clipSequence.Count; c++)
        {
            if (clipSequence[c].clip == clip)
            {
                return c;
            }
        }
        // -1 means the clip is not in the sequence, and it then gets no buffer.
        return -1;
    }

    private double GetBufferDuration(int index)
    {
        if (index >= 0 && index < bufferDurations.Length)
        {
            return bufferDurations[index];
        }

        return 0;
    }
}
