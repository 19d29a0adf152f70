/*
 * Prepares the main menu scene: it unpauses time, points the audio listener at the given target or
 * this object, and makes sure the input and trigger managers exist.
 */
using UnityEngine;

public sealed class MainMenuInitializer : MonoBehaviour {
    public Transform audioListenerTarget;

    private void Start() {
        TimeManager.Instance.UnPauseGame();

        AudioListenerManager.Target = audioListenerTarget != null ? audioListenerTarget : transform;

        InputManager.EnsureExistence();
        TriggerManager.EnsureExistence();
    }
}
