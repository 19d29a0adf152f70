/*
 * Moves a ControlledTransform along a jump arc from its current pose to this object's position
 * when pinged with None, optionally rotating it to this object's rotation. PerformJump records the
 * origin and start time, and FixedUpdate advances progress as elapsed time over duration until it
 * reaches 1. The IsJumping setter fires onBegin and onComplete on each change. The save state
 * keeps the flags and, mid-jump, the elapsed time and origin, so a load resumes partway.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using ZaldeLix.State;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

public sealed class TransformJumpPingable : PingableStateBehaviour
{
    private bool IsJumping
    {
        get
        {
            return isJumping;
        }
        set
        {
            // Acts only on a real change, so repeated sets fire no triggers.
            if (isJumping != value)
            {
                isJumping = value;
                // hasCompleted latches true after the first finished jump and is cleared only by
                // loading state.
                hasCompleted |= !isJumping;//Set hasCompleted to true if going from true to false.
                InvokeIsJumpingChanged(isJumping);
            }
        }
    }
    private float T
    {
        get
        {
            // For example start 10, duration 1 and time 10.25 give 0.25; values above 1 occur on
            // the last step.
            return (Time.time - jumpStartTime) / duration;
        }
    }

    [FormerlySerializedAs("toMove")]
    [Tooltip("The Controlled Transform to move/rotate during the jump")]
    public ControlledTransform controlledTransform;
    [Tooltip("Height of the jumpcurve. Effect is visible in gizmo.")]
    public float height = 2;
    [Tooltip("Overall travel duration")]
    public float duration = 1;
    [Tooltip("Should the transform align its rotation with the rotation of this")]
    public bool rotateToTarget = false;

    public bool visualizeFakeJumpOrigin = false;
    public ExtendedCurve interpolation;
    public BehaviourTriggerCollection onBegin;
    public BehaviourTriggerCollection onComplete;

    [HideInInspector]
    public Vector3 roughJumpOrigin;

    private bool isJumping;
    private bool hasCompleted;
    private float jumpStartTime;

    private Vector3 originPosition;
    private Quaternion originRotation;

    private void Awake()
    {
        isJumping = false;

        jumpStartTime = 0;

        originPosition = Vector3Utility.zero;
        originRotation = QuaternionUtility.identity;
    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        // onComplete reports true only once a jump has ended and no new one is running.
        onBegin.Propagate(this, isJumping);
        onComplete.Propagate(this, hasCompleted && !isJumping);
    }

    #region Tick
    private void FixedUpdate()
    {
        if (IsJumping)
        {
            // Moves before checking completion, so the step that reaches T >= 1 still positions
            // the transform.
            MoveRotate();
            UpdateIsCompleted();
        }
    }

    private void UpdateIsCompleted()
    {
        if (T >= 1)
        {
            IsJumping = false;
        }
    }

    private void MoveRotate()
    {
        float t = interpolation.Get(T);
        // Passes the origin, this object's position, the arc height and the eased progress to the
        // jump interpolation.
        controlledTransform.Position = Jump.JumpLerp(originPosition, Position, height, t);

        if (rotateToTarget)
        {
            controlledTransform.Rotation = Quaternion.Slerp(originRotation, transform.rotation, t);
        }
    }
    #endregion Tick

    #region Ping
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                PerformJump();
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    #endregion

    private void PerformJump()
    {
        jumpStartTime = Time.time;
        originPosition = controlledTransform.Position;
        originRotation = controlledTransform.Rotation;
        IsJumping = true;
    }

    private void InvokeIsJumpingChanged(bool isJumping)
    {
        onBegin.Invoke(this, isJumping);
        // Starting a jump sends true to onBegin and false to onComplete; ending does the opposite.
        onComplete.Invoke(this, !isJumping);
    }

    #region Save
    public override void GetState(IWriter writer)
    {
        var booleanWriter = new BooleanWriter(writer);
        booleanWriter.Write(isJumping);
        booleanWriter.Write(hasCompleted);
        booleanWriter.Close();

        if (isJumping)
        {
            // Stores the start time relative to now: a jump started at 10 and saved at 10.4 writes
            // -0.4, and loading at time 3 sets the start to 2.6, which resumes at T = 0.4.
            writer.Write(jumpStartTime - Time.time);
            writer.Write(originPosition);
            // Rotation is written only with rotateToTarget, so SetState must see the same setting
            // to stay aligned.
            if (rotateToTarget)
            {
                writer.Write(originRotation);
            }
        }
    }

    public override void SetState(IReader reader)
    {
        var booleanReader = new BooleanReader(reader);
        // Read order must match the write order in GetState.
        isJumping = booleanReader.Read();
        hasCompleted = booleanReader.Read();

        if (isJumping)
        {
            jumpStartTime = reader.ReadSingle() + Time.time;
            originPosition = reader.ReadVector3();
            if (rotateToTarget)
            {
                originRotation = reader.ReadQuaternion();
            }
        }
    }

    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return onComplete.Receivers.Concat(onBegin.Receivers);
        }
    }
    #endregion Save
}
