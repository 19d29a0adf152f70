/*
 * When pinged without a parameter, jumps the player from its current position to this object along
 * an arc with configured height, speed and easing. When that jump completes, it sets
 * hasJumpCompleted and fires onJumpCompleted with true. Propagate republishes the flag to
 * receivers, and the flag is the whole save state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class PlayerJumpPingable : PingableStateBehaviour
{
    [Tooltip("Height of the jumpcurve. Effect is visible in gizmo.")]
    public float height = 2f;
    [Tooltip("Overall travel speed in meters per second")]
    public float speed = 20f;
    public ExtendedCurve interpolation = new ExtendedCurve();
    public BehaviourTriggerCollection onJumpCompleted = new BehaviourTriggerCollection("On Jump Completed");

    /// <summary>
    /// Reset in Awake, set by the completion callback and read from a save.
    /// </summary>
    private bool hasJumpCompleted = false;

    private void Awake()
    {
        hasJumpCompleted = false;
    }
    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
    }
    public override void Propagate()
    {
        base.Propagate();
        onJumpCompleted.Propagate(this, hasJumpCompleted);
    }
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Both Ping and AppearPinged accept only parameterless pings and log other parameter
        // types. AppearPinged is where the jump starts.
        if (parameter.parameterType == PingParameterType.None)
            base.Ping(sender, parameter, animationDelay, index);
        else
            LogWrongTypeError(parameter);
    }
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.None)
            PerformJump();
        else
            LogWrongTypeError(parameter);
    }
    private void PerformJump()
    {
        // Without a player nothing happens, so neither the flag nor onJumpCompleted changes.
        if (PlayerManager.PlayerExists) {
            Vector3 origin = PlayerManager.Position;
            Vector3 destination = CachedTransform.position;

            // Speed is divided by distance, so 20 units per second over a 10-unit jump becomes 2.
            PlayerManager.Jumping.Jump(new Jump(origin, destination, height, speed / Vector3.Distance(origin, destination), interpolation, InvokeJumpCompleted));
        }
    }
    private void InvokeJumpCompleted()
    {
        hasJumpCompleted = true;
        onJumpCompleted.Invoke(this, true);
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(hasJumpCompleted);
    }

    public override void SetState(IReader reader)
    {
        hasJumpCompleted = reader.ReadBoolean();
    }

    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return onJumpCompleted.Receivers;
        }
    }
}
