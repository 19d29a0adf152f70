/*
 * A pooled component that copies another AudioSource's settings onto its own, plays once, and
 * returns itself to PoolManager when playback ends. A use runs SetSettings and then Play. Update
 * watches for the end and calls Stop, which frees the component. Allocate clears the playing flag,
 * and Free stops the audio.
 */
using UnityEngine;

[RequireComponent( typeof( AudioSource ) )]
public sealed class PlayOnceAudioSource : MonoBehaviour, IPoolable
{
    private AudioSource cachedAudioSource;
    public AudioSource CachedAudioSource
    {
        get
        {
            if( cachedAudioSource == null )
            {
                cachedAudioSource = GetComponent<AudioSource>();
            }
            return cachedAudioSource;
        }
    }

    void Update()
    {
        // The flag keeps a freshly allocated source, which is not playing yet, from being freed
        // before Play is called.
        if( isPlaying )
        {
            if( !CachedAudioSource.isPlaying )
            {
                Stop();
            }
        }
    }

    public void SetSettings( AudioSource audioSource )
    {
        CloneAudioSource( audioSource, CachedAudioSource );
    }

    bool isPlaying = false;

    public void Play()
    {
        isPlaying = true;
        CachedAudioSource.Play();
    }

    public void Stop()
    {
        PoolManager.Free( this );
    }

    public void Allocate()
    {
        // Only resets the flag. Settings from the previous use remain until SetSettings overwrites
        // them.
        isPlaying = false;
    }

    public void Free()
    {
        CachedAudioSource.Stop();
    }

    /// <summary>
    /// Copies the settings field by field. The clip is assigned before time and timeSamples, so the
    /// copy starts at the source's current position within that clip.
    /// </summary>
    static void CloneAudioSource( AudioSource source, AudioSource destination )
    {
        destination.bypassEffects = source.bypassEffects;
        destination.bypassListenerEffects = source.bypassListenerEffects;
        destination.bypassReverbZones = source.bypassReverbZones;
        destination.clip = source.clip;
        destination.dopplerLevel = source.dopplerLevel;
        destination.ignoreListenerPause = source.ignoreListenerPause;
        destination.ignoreListenerVolume = source.ignoreListenerVolume;
        destination.loop = source.loop;
        destination.maxDistance = source.maxDistance;
        destination.minDistance = source.minDistance;
        destination.mute = source.mute;
        destination.outputAudioMixerGroup = source.outputAudioMixerGroup;
        destination.panStereo = source.panStereo;
        destination.pitch = source.pitch;
        destination.playOnAwake = source.playOnAwake;
        destination.priority = source.priority;
        destination.reverbZoneMix = source.reverbZoneMix;
        destination.rolloffMode = source.rolloffMode;
        destination.spatialBlend = source.spatialBlend;
        destination.spread = source.spread;
        destination.time = source.time;
        destination.timeSamples = source.timeSamples;
        destination.velocityUpdateMode = source.velocityUpdateMode;
        destination.volume = source.volume;
    }
}
