/*
 * Turns t into a controller vibration through the configured Vibration on each set, and sends a
 * silent value instead while the game is paused.
 */
using ZaldeLix.Utility;
using InControl.ControlsUtility;
using UnityEngine;

public sealed class VibrationInterpolatee : MonoBehaviour, ITInterpolatee
{
    public Vibration vibration;

    #region Private
    [SerializeField, ReadOnly]
    float t;
    #endregion

    public float T
    {
        get => t;
        set
        {
            t = value;

            if (!TimeManager.IsPaused)
                InputManager.Vibrate(vibration.GetValue(t));
            else
                InputManager.Vibrate(Vibration.VibrationValue.CreateSilent());
        }
    }
}
