/*
 * Every secondsBetweenSync seconds, copies the playback position of syncSource to each AudioSource
 * on this object or its children that has a clip. This keeps them aligned to one reference.
 */
using UnityEngine;

public sealed class SyncAudio : MonoBehaviour {
    public AudioSource syncSource;
    public float secondsBetweenSync;

    private AudioSource[] localAudioSources;
    private float lastSync;

    private void Awake() {
        localAudioSources = transform.GetComponentsInChildren<AudioSource>();
    }

    // Update is called once per frame
    private void Update() {
        // lastSync starts at 0, so the first sync happens once game time exceeds the interval.
        if (Time.time - lastSync > secondsBetweenSync) {
            lastSync = Time.time;

            if (localAudioSources != null && syncSource != null && syncSource.clip != null) {
                foreach (AudioSource audioSource in localAudioSources) {
                    if (audioSource != null && audioSource.clip != null) {
                        // Copies raw sample positions, so they line up in time only when clips
                        // share a sample rate.
                        audioSource.timeSamples = syncSource.timeSamples;
                    }
                }
            }
        }
    }
}
