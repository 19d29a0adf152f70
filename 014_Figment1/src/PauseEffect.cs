/*
 * Fades an image-effect interpolator to 1 when the game pauses and back to 0 when it resumes. When
 * `moveCamera` is set, it also registers a camera target with the camera controller during the
 * pause. Subscription to `TimeManager` is optional, so another caller can drive
 * `HandlePauseChanged` directly.
 */
using UnityEngine;

/// <summary>
/// Behaviour fading a material param to a high value to simulate a frosted glass behind it
/// </summary>
public sealed class PauseEffect : MonoBehaviour
{
    public TInterpolator imageEffectInterpolator;
    public CameraBehaviour cameraTarget;
    public bool moveCamera = false;
    public bool subscribeToPauseEvent = true;
    private int cameraTargetPriority = -1;

    private void Start()
    {
        if (subscribeToPauseEvent)
        {
            TimeManager.PauseStateChanged += HandlePauseChanged;
        }
    }

    public void HandlePauseChanged(bool state)
    {
        var targetValue = state ? 1f : 0f;

        if (moveCamera)
        {
            SetCameraBehaviour(state);
        }

        imageEffectInterpolator.SetTarget(targetValue);
    }

    private void SetCameraBehaviour(bool state)
    {
        if (state)
        {
            // Removing before adding means a repeated pause event leaves at most this one
            // registration.
            CameraManager.CameraController.RemoveCameraTarget(cameraTarget);
            CameraManager.CameraController.AddCameraTarget(this, cameraTarget, cameraTargetPriority);
        }
        else
        {
            CameraManager.CameraController.RemoveCameraTarget(cameraTarget);
        }
    }
}
