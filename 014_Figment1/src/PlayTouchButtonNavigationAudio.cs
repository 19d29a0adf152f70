/*
 * Plays the navigation sound only when the in-game UI type is not Player, so presses during normal
 * play stay silent.
 */
using UnityEngine;

public class PlayTouchButtonNavigationAudio : MonoBehaviour
{
    [SerializeField] private ControlledAudioSource navigationAudio;

    public void PlayNavigationAudio()
    {
        if (IngameUIManager.CurrentUIType != IngameUIManager.UIType.Player)
        {
            navigationAudio.Play();
        }
    }
}
