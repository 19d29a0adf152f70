/*
 * Maps T straight onto a ControlledAudioSource's volume. When VolumeControlsPlayback is chosen,
 * playback starts once volume rises above zero and stops at zero or below.
 */
using UnityEngine;

/// <summary>
/// Controls the volume of the attached controlled audio source.
/// </summary>
[RequireComponent(typeof(ControlledAudioSource))]
public sealed class ControlledAudioSourceVolumeInterpolatee : MonoBehaviour, ITInterpolatee {
    public ControlledAudioSource controlledAudioSource;
    public enum PlaybackControl { None, VolumeControlsPlayback }
    public PlaybackControl playbackControl;

    void Reset() {
        controlledAudioSource = GetComponent<ControlledAudioSource>();
    }

    public float T {
        get { return controlledAudioSource.Volume; }
        set {
            controlledAudioSource.Volume = value;
            if(playbackControl == PlaybackControl.VolumeControlsPlayback) {
                SoftSetActive(value > 0);
            }
        }
    }

    /// <summary>
    /// Acts only when the playing state must change. Setting one positive volume after another
    /// never restarts a clip that is already playing.
    /// </summary>
    void SoftSetActive(bool active) {
        if(active && !controlledAudioSource.IsPlaying) {
            controlledAudioSource.Play();
        } else if(!active && controlledAudioSource.IsPlaying) {
            controlledAudioSource.Stop();
        }
    }
}
