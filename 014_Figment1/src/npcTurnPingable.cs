/*
 * Turns a character in place toward faceTarget by driving an animator float parameter and applying
 * the animator's root motion deltas to a ControlledTransform itself. A toggle or Bool ping sets
 * the Activated state. Each animator move applies the deltas, then eases the parameter toward the
 * sign of the yaw error scaled by directionOffset. Once the yaw error drops under the threshold,
 * it invokes onReached with true and winds down through DeactivatedSmooth until the parameter
 * reaches zero. The two angle thresholds form a hysteresis band. Start must run to hook the
 * animator event and hash the parameter name.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class NpcTurnPingable : PingableStateBehaviour
{
    [Tooltip("If true, will modify animation parameter to face transform target. If false, does nothing")]
    public bool active;

    [Header("Transform")]
    [Tooltip("The transform which should face the target when pinged")]
    public ControlledTransform controlledTransform;
    [Tooltip("The properties of the controlled transform to affect by the animator")]
    public ControlledTransform.AnimatorTransformType animatorInfluence = 
        ControlledTransform.AnimatorTransformType.Position | ControlledTransform.AnimatorTransformType.Rotation;


    [Header("Animator")]
    [Tooltip("The animator with the rotation speed parameter to modify")]
    public ControlledAnimator animator;
    [Tooltip("Animator float parameter controlling the rotation speed in max speed per second. Maximum is 1, minimum is -1")]
    [FormerlySerializedAs("animationParameter")]
    public string animatorRotationSpeedParameterName = "TurnOnSpot";
    [Tooltip("Rotation acceleration in max speed per second per second")]
    public float rotationSpeedAcceleration = 5;
    [Tooltip("Rotation decceleration in max speed per second per second")]
    public float rotationSpeedDecceleration = 5;
    [Tooltip("Direction multiplier. Forwards is 1. Backwards is -1")]
    public MovementDirection directionOffset = MovementDirection.Back;

    [Header("Target")]
    [Tooltip("Transform to face")]
    [FormerlySerializedAs("target")]
    public Transform faceTarget;
    [Tooltip("The allowed amount of difference in degrees between the face target and the current facing before the" +
        " target is considered reached")]
    public float faceTargetReachedAngleThreshold = 5;
    [Tooltip("The allowed amount of difference in degrees between the face target and the current facing before the" +
        " target is no longer considered reached")]
    public float faceTargetMovedAngleThreshold = 10;
    [Tooltip("If true, stops facing the target when the target has been reached. If false, will continue to face the " +
        "target even after reaching")]
    public bool deactivateOnTargetReached = true;
    [Tooltip("Targets to invoke when this component has reached the desired facing")]
    public BehaviourTriggerCollection onReached;

    public bool Active
    {
        get => state == TurnState.Activated;
        set
        {
            // Activating always resets targetReached and tells targets false, even when already
            // active. Deactivating from Activated passes through DeactivatedSmooth so the speed
            // parameter eases to zero. Deactivating in any other state changes nothing.
            if (value) //active
            {
                targetReached = false;
                state = TurnState.Activated;
                onReached.Invoke(this, false);
            }
            else if (state == TurnState.Activated)
            {
                state = TurnState.DeactivatedSmooth;
            }
            // Mirrors the resulting state into the serialized field.
            active = Active;
        }
    }

    /// <summary>
    /// Hash of the parameter name, set in Start.
    /// </summary>
    private int animatorRotationSpeedParameter;
    /// <summary>
    /// Also selects which of the two angle thresholds applies.
    /// </summary>
    private bool targetReached;
    private TurnState state;

    protected override void Start()
    {
        base.Start();
        animator.OnAnimatorMove += HandleAnimatorMoves;
        animatorRotationSpeedParameter = Animator.StringToHash(animatorRotationSpeedParameterName);
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate() => onReached.Propagate(this, targetReached);

    private void OnValidate()
    {
        // Keeps the moved threshold at or above the reached one; for example, reached 5 with moved
        // 3 sets moved to 5.
        faceTargetReachedAngleThreshold = MathUtility.ClampPositiveOrZero(faceTargetReachedAngleThreshold);
        faceTargetMovedAngleThreshold = Mathf.Max(faceTargetMovedAngleThreshold, faceTargetReachedAngleThreshold);
    }

    private void OnEnable()
    {
        // Checks run only in play mode; a missing parameter, overlapping influence on the same
        // animator, or any exception logs an error and disables the component.
        if (Application.isPlaying)
        {
            try
            {
                if (!animator.HasParameter(Animator.StringToHash(animatorRotationSpeedParameterName)))
                {

                    Debug.LogErrorFormat("No parameter named {0} was found on {1}", animatorRotationSpeedParameterName, animator);
                    enabled = false;
                }

                if (animator != null && controlledTransform.controlledAnimator == animator && 
                    (animatorInfluence & controlledTransform.animatorInfluence) != 0)
                {
                    Debug.LogErrorFormat("Controlled transform is being directly controlled by the animator AND this component");
                    enabled = false;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                enabled = false;
            }
        }
    }

    private void HandleAnimatorMoves(GameObject obj)
    {
        // With deactivateOnTargetReached false, facing is rechecked on every move and the turn
        // restarts once the error exceeds the threshold. Each such frame sets Active again, which
        // invokes onReached with false.
        if(!deactivateOnTargetReached)
        {
            targetReached = TargetAngleDistance < Threshold;
            if (!targetReached)
            {
                Active = true;
            }
        }

        // Deltas are applied and the speed updated in Activated and DeactivatedSmooth; in
        // Deactivated the animator's deltas are not applied here at all.
        if(state != TurnState.Deactivated)
        {
            Move();
            Rotate();
            UpdateRotationSpeed();
        }

        if(state == TurnState.Activated)
        {
            // On reaching, the state winds down smoothly and targets receive true.
            targetReached = TargetAngleDistance < Threshold;
            if (targetReached)
            {
                state = TurnState.DeactivatedSmooth;
                onReached.Invoke(this, true);
            }
        }
    }

    private void Move()
    {
        if ((animatorInfluence & ControlledTransform.AnimatorTransformType.Position) != 0)
            controlledTransform.Position += animator.DeltaPosition;
    }

    private void Rotate()
    {
        if ((animatorInfluence & ControlledTransform.AnimatorTransformType.Rotation) != 0)
            controlledTransform.Rotation *= animator.DeltaRotation;
    }

    private Vector3 TargetDirection => faceTarget.position - controlledTransform.Position;
    /// <summary>
    /// Yaw error measured on the xz plane; the result is multiplied by Rad2Deg, so SignedAngle is
    /// treated as returning radians.
    /// </summary>
    private float SignedTargetAngleDistance => VectorUtility.SignedAngle(controlledTransform.Forward.xz().normalized,
        TargetDirection.xz().normalized) * Mathf.Rad2Deg;
    private float TargetAngleDistance => Mathf.Abs(SignedTargetAngleDistance);
    /// <summary>
    /// Hysteresis: with thresholds of 5 and 10, turning ends within 5 degrees, and the target
    /// counts as reached until the error passes 10.
    /// </summary>
    private float Threshold => targetReached ? faceTargetMovedAngleThreshold : faceTargetReachedAngleThreshold;

    private void UpdateRotationSpeed()
    {
        float speed = animator.GetFloat(animatorRotationSpeedParameter);
        // The target speed is the sign of the yaw error times directionOffset cast to int, or 0
        // once inactive or reached.
        float direction = Active && !targetReached 
            ? (int)directionOffset * Mathf.Sign(SignedTargetAngleDistance) : 0;
        // Example: a rate of 5 over a 0.02 s frame moves the parameter by 0.1, so going from 0 to
        // full speed takes 10 frames.
        float rate = direction == 0 ? rotationSpeedDecceleration : rotationSpeedAcceleration;
        float newSpeed = Mathf.MoveTowards(speed, direction, Time.deltaTime * rate);
        SetRotationSpeed(newSpeed);

        // MoveTowards lands exactly on 0, so DeactivatedSmooth becomes Deactivated once the
        // wind-down finishes.
        if (state == TurnState.DeactivatedSmooth && newSpeed == direction)
            state = TurnState.Deactivated;
    }

    private void SetRotationSpeed(float rotationSpeed) => animator.SetFloat(animatorRotationSpeedParameter, rotationSpeed);

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            //toggle
            case PingParameterType.None:
                // A parameterless ping toggles the turn; a Bool ping sets it directly.
                Active = !Active;
                break;
            case PingParameterType.Bool:
                Active = parameter.boolParameter;
                break;
            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        // Read in the order GetState writes: the state byte, then the reached flag; TurnState
        // values are stored as bytes, so their order matters.
        state = (TurnState)reader.ReadByte();
        targetReached = reader.ReadBoolean();
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        writer.WriteByte((byte)state);
        writer.Write(targetReached);
    }

    public override IEnumerable<IActivationNode> Receivers => onReached.Receivers;

    public enum TurnState
    {
        Deactivated,
        DeactivatedSmooth,
        Activated
    }
}
