/*
 * Runs overlap queries for a collider, or for every collider under a GameObject, as if it were
 * placed at a given position and rotation, and adds helpers that find a surface point with
 * downward raycasts, merge bounds and average contact points. The GameObject form collects child
 * colliders into a shared static buffer, moves each child relative to the root's new pose, and
 * sends each one to a sphere, capsule or box query, falling back to its world bounds. The shorter
 * overloads fill in the current transform, the object's own layer mask and UseGlobal trigger
 * handling. Both buffers are cleared before every return, so one call must finish before another
 * uses the same buffer.
 */
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;

public static class ColliderExtensions
{
	/// <summary>
	/// Created on first use and then reused, so repeated checks add no list allocations.
	/// </summary>
	private static List<Collider> ColliderBuffer
	{
		get
		{
			if (colliderBuffer is null)
			{
				colliderBuffer = new List<Collider>();
			}
			return colliderBuffer;
		}
	}

	private static List<KeyValuePair<float, Collider>> DistanceColliderBuffer
	{
		get
		{
			if (distanceColliderbuffer is null)
			{
				distanceColliderbuffer = new List<KeyValuePair<float, Collider>>();
			}
			return distanceColliderbuffer;
		}
	}

	private static List<Collider> colliderBuffer;
	private static List<KeyValuePair<float, Collider>> distanceColliderbuffer;

	/// <summary>
	/// Sorts the colliders by squared distance from the position to their bounds, then asks each
	/// one, nearest first, for a surface point and keeps the closest. Null entries are skipped, and
	/// the result is null when no collider gives a point.
	/// </summary>
	public static Vector3? GetClosePointOnSurface(this Collider[] colliders, Vector3 position, int maxIterations = 20, float precisionDistance = 0.01f)
	{
		if (colliders is null || colliders.Length < 1)
		{
			return null;
		}
		else if (colliders.Length == 1)
		{
			// A single collider needs no sorting, so the shared buffer is left untouched.
			return colliders[0].GetClosePointOnSurface(position, maxIterations, precisionDistance);
		}

		foreach (var collider in colliders)
		{
			if (collider != null)
			{
				var square = (collider.ClosestPointOnBounds(position) - position).sqrMagnitude;
				DistanceColliderBuffer.Add(new KeyValuePair<float, Collider>(square, collider));
			}
		}
		DistanceColliderBuffer.Sort((KeyValuePair<float, Collider> a, KeyValuePair<float, Collider> b) => a.Key.CompareTo(b.Key));

		var distance = float.PositiveInfinity;
		Vector3? result = default;
		foreach (var item in DistanceColliderBuffer)
		{
			// A collider's surface can be no nearer than its bounds, so once the bounds are
			// farther than the best point, no later entry can win. For example, with bound
			// distances 1, 4 and 9 and a first point at squared distance 2, the scan stops at the
			// entry with distance 4.
			if (item.Key > distance)
			{
				// The buffer is cleared on both exits so the next call starts with an empty list.
				DistanceColliderBuffer.Clear();
				return result;
			}

			var value = item.Value.GetClosePointOnSurface(position, maxIterations, precisionDistance);
			if (value != null)
			{
				var square = (value.Value - position).sqrMagnitude;
				if (square < distance)
				{
					distance = square;
					result = value;
				}
			}
		}

		DistanceColliderBuffer.Clear();
		return result;
	}

	/// <summary>
	/// Casts a ray straight down at the XZ of the nearest bounds point and returns the hit. On a
	/// miss it casts from above the bounds center. It then bisects in XZ between that hit and the
	/// miss, and returns the last hit found.
	/// </summary>
	public static Vector3? GetClosePointOnSurface(this Collider collider, Vector3 position, int maxIterations = 20, float precisionDistance = 0.01f)
	{
		if (collider == null)
		{
			return default;
		}

		var square = precisionDistance * precisionDistance;
		// One unit above the top of the bounds keeps each ray's origin outside the collider,
		// because a raycast does not detect a collider it starts inside.
		var yLine = collider.bounds.max.y + 1f;
		var closePoint = collider.ClosestPointOnBounds(position).ReplaceY(yLine);
		if (collider.Raycast(new Ray(closePoint, Vector3Utility.down), out var hit, float.PositiveInfinity))
		{
			return hit.point;
		}

		var vertical = collider.bounds.center.ReplaceY(yLine);
		// If even the ray through the bounds center misses, there is no hit to bisect from, so the
		// result is null.
		if (!collider.Raycast(new Ray(vertical, Vector3Utility.down), out hit, float.PositiveInfinity))
		{
			return default;
		}

		var last = hit.point;
		var top = vertical;
		var bottom = closePoint;
		// The loop keeps this invariant: a downward ray from top always hits and one from bottom
		// always misses. With a 1 m gap and precision 0.01, seven halvings bring the gap to about
		// 0.0078 and the loop stops, unless maxIterations is reached first.
		for (var i = 0; i < maxIterations && top.SquareDistanceXZ(bottom) > square; i++)
		{
			var center = Vector3.LerpUnclamped(top, bottom, 0.5f);
			if (collider.Raycast(new Ray(center, Vector3Utility.down), out hit, float.PositiveInfinity))
			{
				top = center;
				last = hit.point;
			}
			else
			{
				bottom = center;
			}
		}

		return last;
	}

	/// <summary>
	/// Returns a default Bounds (zero center and size) for a null or empty array; otherwise it
	/// starts from the first collider's bounds and grows to enclose the rest.
	/// </summary>
	public static Bounds GetBounds(this Collider[] colliders)
	{
		var result = new Bounds();
		if (colliders != null)
		{
			if (colliders.Length > 0)
			{
				result = colliders[0].bounds;
			}

			for (var i = 1; i < colliders.Length; i++)
			{
				result.Encapsulate(colliders[i].bounds);
			}
		}
		return result;
	}

	/// <summary>
	/// With several contacts the normals are summed and normalized. For example, (0,1,0) and
	/// (1,0,0) give about (0.707,0.707,0). Normals that cancel out give a near-zero sum, which
	/// normalizes to zero.
	/// </summary>
	public static Vector3 GetNormal(this ContactPoint[] contacts)
	{
		if (contacts is null || contacts.Length < 1)
		{
			return Vector3Utility.zero;
		}
		else if (contacts.Length == 1)
		{
			return contacts[0].normal;
		}

		var sum = Vector3Utility.zero;
		for (var i = 0; i < contacts.Length; i++)
		{
			sum += contacts[i].normal;
		}
		return sum.normalized;
	}

	/// <summary>
	/// The result is the plain mean of the contact points. For example, (0,0,0) and (2,0,0) give
	/// (1,0,0).
	/// </summary>
	public static Vector3 GetPosition(this ContactPoint[] contacts)
	{
		if (contacts is null || contacts.Length < 1)
		{
			return Vector3Utility.zero;
		}
		else if (contacts.Length == 1)
		{
			return contacts[0].point;
		}

		var sum = Vector3Utility.zero;
		for (var i = 0; i < contacts.Length; i++)
		{
			sum += contacts[i].point;
		}
		return sum / contacts.Length;
	}

	public static bool Check(this GameObject gameObject)
	{
		return gameObject.Check(gameObject.transform.position);
	}

	public static bool Check(this GameObject gameObject, Vector3 position)
	{
		return gameObject.Check(position, gameObject.transform.rotation);
	}

	/// <summary>
	/// A null mask is passed on as null, which later means each collider's own layer mask.
	/// </summary>
	public static bool Check(this GameObject gameObject, Vector3 position, LayerMask? layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		return gameObject.Check(position, gameObject.transform.rotation, layerMask.HasValue ? (int?)layerMask.Value.value : null, queryTriggerInteraction);
	}

	public static bool Check(this GameObject gameObject, Vector3 position, Quaternion orientation)
	{
		return gameObject.Check(position, orientation, default(int?));
	}

	public static bool Check(this GameObject gameObject, Vector3 position, Quaternion orientation, int? layerMask)
	{
		return gameObject.Check(position, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
	}

	public static bool Check(this GameObject gameObject, Vector3 position, Quaternion orientation, int? layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		// Inactive children are included unless the longest overload is called with false.
		return gameObject.Check(position, orientation, layerMask, queryTriggerInteraction, true);
	}

	/// <summary>
	/// Returns false as soon as one child collider's query returns false, and true only when every
	/// tested collider's query returns true or no collider is tested.
	/// </summary>
	public static bool Check(this GameObject gameObject, Vector3 position, Quaternion orientation, int? layerMask, QueryTriggerInteraction queryTriggerInteraction, bool includeInactive)
	{
		var center = gameObject.transform.position;
		// The relative rotation turns the object's current rotation into the requested one and is
		// applied to each child's offset and rotation. For example, a root at the origin with
		// identity rotation, a child at (1,0,0), position (5,0,0) and a 90° Y turn test the child
		// at (5,0,-1).
		var relative = orientation * Quaternion.Inverse(gameObject.transform.rotation);
		gameObject.GetComponentsInChildren(includeInactive, ColliderBuffer);
		for (var i = 0; i < ColliderBuffer.Count; i++)
		{
			var collider = ColliderBuffer[i];
			// Trigger colliders are skipped only when Ignore is requested.
			if (!collider.isTrigger || queryTriggerInteraction != QueryTriggerInteraction.Ignore)
			{
				// With no mask given, each collider is tested against the mask of its own
				// GameObject's layer.
				if (!collider.Check(relative * (collider.transform.position - center) + position, relative * collider.transform.rotation, layerMask.HasValue ? layerMask.Value : collider.gameObject.layer.LayerToMask(), queryTriggerInteraction))
				{
					// The buffer is emptied before the early return, so no colliders are left in
					// it for the next call.
					ColliderBuffer.Clear();
					return false;
				}
			}
		}

		ColliderBuffer.Clear();
		return true;
	}

	public static bool Check(this Collider collider)
	{
		return collider.Check(collider.transform.position);
	}

	public static bool Check(this Collider collider, int layerMask)
	{
		return collider.Check(collider.transform.position, collider.transform.rotation, layerMask);
	}

	public static bool Check(this Collider collider, Vector3 position)
	{
		return collider.Check(position, collider.transform.rotation);
	}

	public static bool Check(this Collider collider, Vector3 position, Quaternion orientation)
	{
		return collider.Check(position, orientation, collider.gameObject.layer.LayerToMask());
	}

	public static bool Check(this Collider collider, Vector3 position, Quaternion orientation, int layerMask)
	{
		return collider.Check(position, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
	}

	/// <summary>
	/// The orientation is the collider's world rotation at the tested pose. Other collider types
	/// fall back to their current world bounds, so position
	/// and orientation are ignored for them.
	/// </summary>
	public static bool Check(this Collider collider, Vector3 position, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		// The type tests pick the sphere, capsule or box overload, which takes the narrower static
		// type, so these calls do not loop back into this method.
		if (collider is SphereCollider sphereCollider)
		{
			return sphereCollider.Check(position, orientation, layerMask, queryTriggerInteraction);
		}
		else if (collider is CapsuleCollider capsuleCollider)
		{
			return capsuleCollider.Check(position, orientation, layerMask, queryTriggerInteraction);
		}
		else if (collider is BoxCollider boxCollider)
		{
			return boxCollider.Check(position, orientation, layerMask, queryTriggerInteraction);
		}
		else
		{
			return collider.bounds.Check(layerMask, queryTriggerInteraction);
		}
	}

	public static bool Check(this CapsuleCollider collider)
	{
		return collider.Check(collider.transform.position);
	}

	public static bool Check(this CapsuleCollider collider, Vector3 position)
	{
		return collider.Check(position, collider.transform.rotation);
	}

	public static bool Check(this CapsuleCollider collider, Vector3 position, Quaternion orientation)
	{
		return collider.Check(position, orientation, collider.gameObject.layer.LayerToMask());
	}

	public static bool Check(this CapsuleCollider collider, Vector3 position, Quaternion orientation, int layerMask)
	{
		return collider.Check(position, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
	}

	public static bool Check(this CapsuleCollider collider, Vector3 position, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		// Gets the centers of the two end hemispheres at the tested pose.
		collider.GetPoints(position, orientation, out var point1, out var point2);

		DebugUtility.DrawCapsule(position + orientation * collider.center, collider.radius, collider.height, orientation, Color.yellow);

		return PhysicsReplacement.CheckCapsule(point1, point2, collider.radius, layerMask, queryTriggerInteraction);
	}

	/// <summary>
	/// The two points lie at the centers of the capsule's end hemispheres. The distance from the
	/// center to each is half the height minus the radius, never below zero. For example, height 2
	/// and radius 0.5 give 0.5 on each side of the center.
	/// </summary>
	public static void GetPoints(this CapsuleCollider collider, Vector3 position, Quaternion orientation, out Vector3 point1, out Vector3 point2)
	{
		var radius = collider.radius;
		var halfLength = Mathf.Max(0f, collider.height * 0.5f - radius);

		Vector3 direction;
		// The direction values 0, 1 and 2 select the local X, Y and Z axes; any other value falls
		// back to Y.
		switch (collider.direction)
		{
			case 0:
				direction = Vector3Utility.right;
				break;

			case 1:
				direction = Vector3Utility.up;
				break;

			case 2:
				direction = Vector3Utility.forward;
				break;

			default:
				direction = Vector3Utility.up;
				break;
		}
		var endOffset = direction * halfLength;
		// The offset is added in the collider's local space, then rotated by the orientation and
		// moved to the position.
		point1 = orientation * (endOffset + collider.center) + position;
		point2 = orientation * (-endOffset + collider.center) + position;
	}

	public static bool Check(this BoxCollider collider)
	{
		return collider.Check(collider.transform.position);
	}

	public static bool Check(this BoxCollider collider, Vector3 position)
	{
		return collider.Check(position, collider.transform.rotation);
	}

	public static bool Check(this BoxCollider collider, Vector3 position, Quaternion orientation)
	{
		return collider.Check(position, orientation, collider.gameObject.layer.LayerToMask());
	}

	public static bool Check(this BoxCollider collider, Vector3 position, Quaternion orientation, int layerMask)
	{
		return collider.Check(position, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
	}

	/// <summary>
	/// The box is placed at the tested pose rather than the collider's current one.
	/// </summary>
	public static bool Check(this BoxCollider collider, Vector3 position, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		// The center is scaled and rotated by the orientation, like the capsule and sphere checks.
		var boxCenter = position + orientation * Vector3.Scale(collider.center, collider.transform.lossyScale);
		DebugUtility.DrawBox(boxCenter, Vector3.Scale(collider.size * 0.5f, collider.transform.lossyScale), orientation, Color.red, 10);
		// The half extents are half the size scaled per axis by the world scale. For example, size
		// (2,2,2) and scale (1,3,1) give half extents (1,3,1).
		return PhysicsReplacement.CheckBox(boxCenter, Vector3.Scale(collider.size * 0.5f, collider.transform.lossyScale), orientation, layerMask, queryTriggerInteraction);
	}

	public static bool Check(this Bounds bounds, int layerMask)
	{
		return bounds.Check(layerMask, QueryTriggerInteraction.UseGlobal);
	}

	/// <summary>
	/// Bounds are axis-aligned, so the box uses identity rotation, and the extents are already
	/// half-sizes.
	/// </summary>
	public static bool Check(this Bounds bounds, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		DebugUtility.DrawBox(bounds.center, bounds.extents, QuaternionUtility.identity, Color.blue);

		return PhysicsReplacement.CheckBox(bounds.center, bounds.extents, QuaternionUtility.identity, layerMask, queryTriggerInteraction);
	}

	public static bool Check(this SphereCollider collider)
	{
		return collider.Check(collider.transform.position);
	}

	public static bool Check(this SphereCollider collider, Vector3 position)
	{
		return collider.Check(position, collider.transform.rotation);
	}

	public static bool Check(this SphereCollider collider, Vector3 position, Quaternion orientation)
	{
		return collider.Check(position, orientation, collider.gameObject.layer.LayerToMask());
	}

	public static bool Check(this SphereCollider collider, Vector3 position, Quaternion orientation, int layerMask)
	{
		return collider.Check(position, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
	}

	public static bool Check(this SphereCollider collider, Vector3 position, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		var scale = collider.transform.lossyScale;
		// The radius is scaled by the largest world-scale component, and negative maxima clamp to
		// zero. For example, scale (1,2,0.5) with radius 0.5 gives 1.
		var trueRadius = Mathf.Max(0f, Mathf.Max(scale.x, scale.y, scale.z)) * collider.radius;

		DebugUtility.DrawSphere(position + orientation * collider.center, trueRadius, orientation, Color.green);

		return Physics.CheckSphere(position + orientation * collider.center, trueRadius, layerMask, queryTriggerInteraction);
	}
}
