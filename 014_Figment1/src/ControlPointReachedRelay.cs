/*
 * Relays the train arriving at chosen track control points, each paired with a required movement
 * direction, to per-point trigger collections. Start subscribes OnDestinationReached to the
 * TrainManMovement singleton's DestinationReached event. Each matching TriggerPoint is invoked and
 * its slot in wasActivated is set, and Propagate later replays those flags to the triggers. The
 * transmit flag, changed by Bool pings, decides whether arrivals fire anything, and both transmit
 * and wasActivated are saved and restored through GetState and SetState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Audio;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class ControlPointReachedRelay : PingableStateBehaviour, IActivationNode
{
    /// <summary>
    /// Flattens the receivers of every point's trigger collection into one lazily yielded sequence,
    /// skipping null points and points whose collection is null.
    /// </summary>
    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            if (trackControlPointTrigger != null)
            {
                for (int i = 0; i < trackControlPointTrigger.Length; i++)
                {
                    var point = trackControlPointTrigger[i];
                    if (point != null && point.triggers != null)
                        foreach (var activationNode in point.triggers.Receivers)
                        {
                            yield return activationNode;
                        }
                }
            }
        }
    }

    [Serializable]
    public class TriggerPoint
    {
        [FormerlySerializedAs("targetControlPoint")] public Transform trackControlPoint;
        public MovementDirection movementDirection;
        public BehaviourTriggerCollection triggers = new BehaviourTriggerCollection("Track Control Point Reached");

        public void Invoke(ErrorLessStateBehaviour sender)
        {
            if (triggers != null)
                triggers.Invoke(sender, true, 0f);
        }

        public void Propagate(ErrorLessStateBehaviour sender, bool activated)
        {
            if (triggers != null)
                triggers.Propagate(sender, activated, 0f);
        }
    }

    private bool[] wasActivated;

    [Header("Events")]
    [FormerlySerializedAs("triggerPoints")]
    public TriggerPoint[] trackControlPointTrigger = new TriggerPoint[1];
    [Tooltip("If True, invokes On Ping When Satisfied target when pinged and the conditions are satisfied. If false, does not invoke targets.")]
    public bool transmit = true;

    private void Awake()
    {
        // wasActivated is indexed in parallel with trackControlPointTrigger and is sized only
        // here, so both arrays must keep the same length after Awake.
        wasActivated = new bool[trackControlPointTrigger.Length];
    }

    protected override void Start()
    {
        base.Start();
        // The handler is private and subscribed only here, so if no instance exists when Start
        // runs, arrivals never fire these triggers.
        if (TrainManMovement.instance != null)
        {
            TrainManMovement.instance.DestinationReached += OnDestinationReached;
        }

        ActivatableManager.RegisterSender(this);
    }

    private void OnDestinationReached(Transform transform, MovementDirection movementDirection)
    {
        if (transmit)
        {
            for (int i = 0; i < trackControlPointTrigger.Length; i++)
            {
                TriggerPoint trigger = trackControlPointTrigger[i];
                // Both the point and the direction must match: a point set to Forward does nothing
                // when the train arrives there moving Back. Every matching entry fires, not just
                // the first.
                if (trigger.trackControlPoint == transform && trigger.movementDirection == movementDirection)
                {
                    trigger.Invoke(this);
                    // Nothing in this class resets the flag except SetState, so a point stays
                    // marked as reached once it has fired.
                    wasActivated[i] = true;
                }
            }
        }
    }

    #region Propagate
    
    public override void Propagate()
    {
        base.Propagate();
        for (int i = 0; i < trackControlPointTrigger.Length; i++)
        {
            TriggerPoint trigger = trackControlPointTrigger[i];
            if (trigger != null)
            {
                // Receivers get activated as true for points already reached and false otherwise,
                // which lets them rebuild their state from the recorded arrivals.
                trigger.Propagate(this, wasActivated[i]);
            }
        }
    }
    
    #endregion
    
    #region PingableStateBehaviour
    
    public override void SetState(IReader reader)
    {
        transmit = reader.ReadBoolean();
        // The read order must mirror GetState: transmit first, then the flag array.
        reader.Read(wasActivated);
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(transmit);
        writer.Write(wasActivated);
    }
    
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Only Bool pings are forwarded to the base Ping. Any other type is logged and ignored.
        if (parameter.parameterType == PingParameterType.Bool)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else LogWrongTypeError(parameter);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            // Only the transmit gate changes here. No trigger is invoked.
            transmit = parameter.boolParameter;
        }
        else LogWrongTypeError(parameter);
    }
    
    #endregion
}
