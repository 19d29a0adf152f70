using System;

/// <summary>
/// Gives a feature type its unique id.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class Id : Attribute
{
    public enum Unique
    {
        BehaviourTriggerCollection,
    }

    public Unique Value { get; }

    public Id(Unique value)
    {
        Value = value;
    }
}
