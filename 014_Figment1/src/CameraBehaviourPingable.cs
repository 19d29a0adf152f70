/*
 * Makes its CameraBehaviour an active camera target on CameraManager's controller while switched
 * on. Ping accepts no value or a bool, and AppearPinged toggles or sets the state to match.
 * SetActive adds or removes the target at this component's priority and records the new state. The
 * active flag is what GetState saves and what Propagate passes on to the reached-or-lost-focus
 * triggers.
 */
using UnityEngine;
using ZaldeLix.Identifiable;

/// <summary>
/// The Camera Behaviour allows for making this an additional pan target for the camera.
/// It defines an additional zoom target, including that the camera moves towards that target itself.
/// It adds a seperate point of interest to the camera.
/// </summary>
public sealed class CameraBehaviourPingable : PingableStateBehaviour
{
    public CameraBehaviour cameraTarget = new CameraBehaviour();
    [Tooltip("Priority of the camera target.")]
    public float priority;

    private bool active;

    private void Awake()
    {
        active = false;
    }

    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);

        // Only checks and logs; null entries stay in the target list.
        foreach (Transform target in cameraTarget.target.TargetTransforms)
        {
            if (target == null)
            {
                Debug.LogErrorFormat("A camera target for {0} is null! Fix it!", gameObject.name);
            }
        }
    }

    public override void Propagate()
    {
        cameraTarget.onTargetReachedOrLostFocus.Propagate(this, active, 0f);
    }

    #region PingableBehaviour Overrides

    public override void Ping(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // A ping with no value flips the current state.
                SetActive(!active);
                break;
            case PingParameterType.Bool:
                SetActive(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    #endregion
    
    #region BitwiseSerializable Overrides

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        active = reader.ReadBoolean();
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        writer.Write(active);
    }

    #endregion

    private void SetActive(bool active)
    {
        if (CameraManager.CameraController != null)
        {
            if (active)
            {
                // Removing first means a repeated activation replaces the earlier registration
                // with one at the current priority instead of adding a second.
                CameraManager.CameraController.RemoveCameraTarget(cameraTarget);
                CameraManager.CameraController.AddCameraTarget(this, cameraTarget, priority);
            }
            else
            {
                CameraManager.CameraController.RemoveCameraTarget(cameraTarget);
            }

            // Without a controller nothing is registered and active stays unchanged, so the flag
            // never reports a target that was not added.
            this.active = active;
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
