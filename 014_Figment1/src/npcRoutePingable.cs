/*
 * Builds a fixed path of world positions from the child transforms, sorted by name. A
 * parameterless ping queues the whole path on the NpcAnimationWalk together with a completion
 * callback. When the walker calls back, onPathReached targets are invoked with true and a reached
 * flag is set. That flag is saved, restored and reported by Propagate. Gizmos draw the children as
 * spheres joined by lines.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using LinqExtensions;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class NpcRoutePingable : PingableStateBehaviour, IActivationNode
{
    private Vector3[] path;

    [Tooltip("Target NpcAnimationWalk to handle movement of the character.")]
    public NpcAnimationWalk walker;
    public BehaviourTriggerCollection onPathReached;

    private bool wasPathReached = false;

    private void Awake()
    {
        // Children are ordered by name with string.CompareTo, so a child named P10 sorts before
        // P2. Positions are copied once here, so moving children later does not change the path.
        Transform[] transformsTemp = transform.GetChildren().ToArray();
        Array.Sort(transformsTemp, (a, b) => a.name.CompareTo(b.name));
        path = transformsTemp.Select(t => t.position).ToArray();

        wasPathReached = false;
    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate() => onPathReached.Propagate(this, wasPathReached);


    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Vector3? previous = null;
        // Gizmos follow hierarchy order, which can differ from the name-sorted order the walker
        // follows.
        foreach (var child in transform.GetChildren().Select(t => t.position))
        {
            if (previous != null)
                Gizmos.DrawLine(previous.Value, child);

            Gizmos.DrawSphere(child, 0.25f);

            previous = child;
        }
    }

    public override IIdentifiableStateType StateBehaviourType => onPathReached.GetStateType(IIdentifiableStateType.NoSaveStateAndNoIdentifier);

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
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
            case PingParameterType.None:
                // Each ping enqueues the full path again along with the callback.
                walker.EnqueueTarget(path, OnPathReached);
                break;
            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    private void OnPathReached()
    {
        // Targets are invoked before the flag is set.
        onPathReached.Invoke(this, true);
        wasPathReached = true;
    }

    public override IEnumerable<IActivationNode> Receivers => Enumerable.Concat(base.Receivers, onPathReached.Receivers);

    /// <summary>
    /// The only saved state is the reached flag, one boolean.
    /// </summary>
    public override void SetState(ZaldeLix.State.IReader reader) => wasPathReached = reader.ReadBoolean();

    public override void GetState(ZaldeLix.State.IWriter writer) => writer.Write(wasPathReached);
}
