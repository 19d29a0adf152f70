/*
 * Copies the playback, mixing and 3D settings of one AudioSource onto another, one property at a
 * time, so the destination behaves like the source. It holds no state and only copies settings:
 * the destination is not started here, so the caller must call Play itself.
 */
using UnityEngine;
using UnityEngine.Audio;

public static class AudioUtility {

    public static void CloneAudioSource(AudioSource source, AudioSource destination)
    {
        destination.bypassEffects = source.bypassEffects;
        destination.bypassListenerEffects = source.bypassListenerEffects;
        destination.bypassReverbZones = source.bypassReverbZones;
        // The clip is assigned before the playback position below, so time and timeSamples refer
        // to the copied clip.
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
        // time and timeSamples both set the playback position, so this later sample-based
        // assignment is the one that takes effect.
        destination.timeSamples = source.timeSamples;
        destination.velocityUpdateMode = source.velocityUpdateMode;
        destination.volume = source.volume;
    }

}
