/*
 * Describes an upright capsule by its center, height and radius, and works out the two end-sphere
 * centers that Unity capsule queries need. Both queries run with the capsule moved by a given
 * offset or origin.
 */
using UnityEngine;

#nullable enable

public struct Capsule
{
	public Vector3 Center { get; private set; }

	public float Height { get; private set; }

	public float Radius { get; private set; }

	public Vector3 StartPoint { get; private set; }

	public Vector3 EndPoint { get; private set; }

	public Vector3 Point1 { get; private set; }

	public Vector3 Point2 { get; private set; }

	public Capsule(Vector3 center, float height, float radius)
	{
		// In a struct constructor, the auto-property setters can't be called until every backing
		// field is assigned, so the struct is first cleared to its default.
		this = default(Capsule);
		Center = center;
		Height = height;
		Radius = radius;
		float halfHeight = height * 0.5f;
		StartPoint = center.ReplaceY(center.y - halfHeight);
		EndPoint = center.ReplaceY(center.y + halfHeight);
		// Each sphere center sits one radius inside its end. For example, with height 2 and radius
		// 0.5 the offset is 0.5, so Point1 and Point2 lie 0.5 below and above center.
		Vector3 sphereOffset = new Vector3(0f, halfHeight - radius, 0f);
		Point1 = center - sphereOffset;
		Point2 = center + sphereOffset;
	}

	public bool CheckCapsule(Vector3 offset, int layerMask)
	{
		return PhysicsReplacement.CheckCapsule(Point1 + offset, Point2 + offset, Radius, layerMask, QueryTriggerInteraction.UseGlobal);
	}

	public bool CapsuleCast(Vector3 origin, Vector3 direction, int layerMask)
	{
		RaycastHit hitInfo;
		return CapsuleCast(origin, direction, layerMask, out hitInfo);
	}

	public bool CapsuleCast(Vector3 origin, Vector3 direction, int layerMask, out RaycastHit hitInfo)
	{
		// The sweep has no distance limit and uses the physics default for hitting triggers.
		return Physics.CapsuleCast(Point1 + origin, Point2 + origin, Radius, direction, out hitInfo, Mathf.Infinity, layerMask);
	}
}
