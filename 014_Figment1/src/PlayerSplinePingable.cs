/*
 * Slides the player along a Bezier line for a fixed time and then fires completion triggers.
 * AppearPinged hands Evaluate, a rate of 1/duration and InvokeCompleted to
 * PlayerManager.Slide.Slide. Evaluate maps the slide's t through the interpolation between
 * entryPoint and exitPoint, samples the line at that point and raises it by yOffsetCurve.
 * InvokeCompleted fires onCompleted and sets wasInvoked, which is saved, restored and sent by
 * Propagate. Start registers the object as a sender with ActivatableManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;

/// <summary>
/// Animates the player along a spline curve over some time.
/// The player does not use the navmesh so this is useful for getting the player on and off the trampoline and similar.
/// </summary>
public sealed class PlayerSplinePingable : PingableStateBehaviour
{
    [Tooltip ("The entry t-value of the spline. Zero is at the beginning.")]
    [Range (0f, 1f)]
    public float entryPoint;

    [Range (0f, 1f)]
    [Tooltip ("The exit t-value of the spline. One is at the end.")]
    public float exitPoint = 1;

    [Tooltip ("The duration in seconds for the player to travel from the start of the curve to the end.")]
    public float duration = 2f;

    [Tooltip ("The interpolation used when moving the player.")]
    private ZaldeLix.Utility.Interpolation interpolation;

    [Tooltip ("The Bezier line the player will follow when this is pinged.")]
    public BezierLine bezierLine;

    [Tooltip ("Curve which offsets the y-position of the player. Only range 0..1 is used.")]
    public AnimationCurve yOffsetCurve;

    [Tooltip ("Interactables/Activatables to call when the player has completed the trip.")]
    public BehaviourTriggerCollection onCompleted = new BehaviourTriggerCollection ("On Completed");

    private bool wasInvoked;

    void Awake ()
    {
        // A missing line only logs an error; Awake goes on and the component stays active.
        if (bezierLine == null)
            this.Error ("Bezier line needs to be set on {0}", this.name);

        wasInvoked = false;
    }

    protected override void Start ()
    {
        base.Start ();
        ActivatableManager.RegisterSender (this);
    }

    public override void Propagate ()
    {
        onCompleted.Propagate (this, wasInvoked, 0f);
    }

    public override void Ping (ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.None)
            base.Ping (sender, parameter, animationDelay, index);
        else
            LogWrongTypeError (parameter);
    }

    public override void AppearPinged (ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.None)
            PlayerManager.Slide.Slide(Evaluate, 1f / duration, InvokeCompleted);
        else
            LogWrongTypeError (parameter);
    }

    private Vector3 Evaluate(float t)
    {
        // The remapped t, not the raw progress, is used for both the line position and the y
        // offset, so yOffsetCurve is sampled in spline t.
        t = Interpolate.Get(this.entryPoint, this.exitPoint, t, this.interpolation);
        return bezierLine.GetPosition (t).AddY (yOffsetCurve.Evaluate (t));
    }

    private void InvokeCompleted()
    {
        // The receivers are invoked before wasInvoked is set.
        onCompleted.Invoke(this, true, 0f);
        wasInvoked = true;
    }

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers => onCompleted.Receivers;

    /// <summary>
    /// Reads the single boolean that GetState writes.
    /// </summary>
    public override void SetState (IReader reader)
    {
        wasInvoked = reader.ReadBoolean ();
    }

    public override void GetState (IWriter writer)
    {
        writer.Write (wasInvoked);
    }
}
