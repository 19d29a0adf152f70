/*
 * Exposes a ControlledAudioSource's volume as the interpolation value T. Reads and writes go
 * straight through, with no remapping or clamping here.
 */
using UnityEngine;

public sealed class AudioSourceVolumeInterpolatee : MonoBehaviour, ITInterpolatee {
    public ControlledAudioSource audioSource;

    void Reset() {
        audioSource = GetComponent<ControlledAudioSource>();
    }

    public float T { 
        get { return audioSource.Volume; } 
        set { audioSource.Volume = value; }
    }
}
