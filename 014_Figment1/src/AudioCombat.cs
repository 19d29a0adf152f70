/*
 * Plays the assigned audio source each time the combat manager reports entering combat; leaving
 * combat does nothing.
 */
using UnityEngine;

public sealed class AudioCombat : MonoBehaviour
{
    public ControlledAudioSource audioSource;

    void Start()
    {
        CombatManager.CombatChanged += HandleCombatChanged;
    }

    void HandleCombatChanged(CombatChangedEventArgs eventArgs)
    {
        if(eventArgs.InCombat)
        audioSource.Play();
    }
}
