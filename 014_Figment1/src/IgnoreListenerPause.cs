/*
 * Keeps this object's AudioSource playing while the audio listener is paused.
 */
using UnityEngine;

public sealed class IgnoreListenerPause : MonoBehaviour {
    private void Awake() {
        GetComponent<AudioSource>().ignoreListenerPause = true;
    }
}
