/*
 * Plays a ControlledAudioSource at start. If time is paused at that moment, playback waits for the
 * next pause-state change. If unassigned, the source is taken from the same object, both when the
 * component is added and at Awake.
 */
using UnityEngine;

public sealed class PlayAudioOnStart : MonoBehaviour {

    [Tooltip("The audio source to play on start.")]
    public ControlledAudioSource audioSource;

    private void Awake() {
        LoadAudioSource();
    }

    private void Start() {
        if (TimeManager.IsPaused) {
            TimeManager.PauseStateChanged += HandlePauseChanged;
        } else {
            Play();
        }
    }

    private void Reset() {
        LoadAudioSource();
    }

    private void LoadAudioSource() {
        if (audioSource == null) audioSource = GetComponent<ControlledAudioSource>();
    }

    private void HandlePauseChanged(bool isPaused) {
        // Unsubscribes first, so playback happens only once, on whichever pause change comes next.
        TimeManager.PauseStateChanged -= HandlePauseChanged;
        Play();
    }

    private void Play() {
        if (audioSource != null) audioSource.Play();
    }
}
