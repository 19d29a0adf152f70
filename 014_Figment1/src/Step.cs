/*
 * A trigger collection tied to an angle; sorting steps orders them by ascending angle.
 */
using System;

[Serializable]
public sealed class Step : IComparable<Step>
{
    public float angle;
    public BehaviourTriggerCollection triggers = new BehaviourTriggerCollection("Angle Reached");

    public int CompareTo(Step other)
    {
        return angle.CompareTo(other.angle);
    }
}
