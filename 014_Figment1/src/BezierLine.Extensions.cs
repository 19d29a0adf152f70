/*
 * Describes a progress point along a Bezier line whose triggers fire when passed in the flagged
 * directions; instances order by targetT.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

[Serializable]
public sealed class BezierLineActivationPoint : IComparable<BezierLineActivationPoint>
{
	[Range(0f, 1f)]
	public float targetT;

	[EnumFlag]
	public BezierLineActivationMode activationMode;

	public BehaviourTriggerCollection triggers = new BehaviourTriggerCollection("T Value Reached");

	public int CompareTo(BezierLineActivationPoint other)
	{
		return targetT.CompareTo(other.targetT);
	}
}
