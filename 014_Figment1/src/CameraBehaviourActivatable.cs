using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Triggers sub-cameras to switch to an other behaviour (Free Look, Zooming) to that of this camera behaviour. Is activated by an Activator.
/// </summary>
public sealed class CameraBehaviourActivatable : ActivatableStateBehaviour
{
    public CameraBehaviour cameraTarget = new CameraBehaviour();
    public float priority;
    
    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// The camera target follows appearance only, so enabling alone does not add or remove it.
    /// </summary>
    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
        // Do Nothing - Only Appearances change the Camera Behaviour.
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        SetActive(enabled);
    }

    public override void SetState(IReader reader)
    {
        base.SetState(reader);
        // After loading, the controller is made to match the restored Enabled value.
        SetActive(Enabled);
    }

    private void SetActive(bool active)
    {
        // With no camera controller, nothing happens and the request is not kept for later.
        if (CameraManager.CameraController != null)
        {
            if (active)
                CameraManager.CameraController.AddCameraTarget(this, cameraTarget, priority);
            else
                CameraManager.CameraController.RemoveCameraTarget(cameraTarget);
        }
    }

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return cameraTarget.Recievers;
        }
    }
}
