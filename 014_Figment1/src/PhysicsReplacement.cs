using UnityEngine;

/// <summary>
/// This class contains physics methods specifically designed to work around limitations in the physics engine,
/// as well as introducing more such methods.
/// </summary>
public static class PhysicsReplacement
{
	/// <summary>
	/// Shared scratch matrices avoid allocation per call, which makes these methods unsafe to call
	/// from several threads at once.
	/// </summary>
	private static readonly float[] ROTATION = new float[9];
	private static readonly float[] ROTATION_ABS = new float[9];
	private static readonly float[] ROTATION_BUFFER_A = new float[9];
	private static readonly float[] ROTATION_BUFFER_B = new float[9];

	/// <summary>
	/// Sphere pre-pass results are capped at 32 colliders; extra overlaps are dropped.
	/// </summary>
	private static readonly Collider[] SPHERECAST_COLLIDER_BUFFER = new Collider[32];

    private static readonly Collider[] CHECKBOX_COLLIDER_BUFFER = new Collider[32];
    /// <summary>
    /// One slot is enough because only whether anything was hit matters, not what.
    /// </summary>
    private static readonly RaycastHit[] RAYCAST_DUMMY_BUFFER = new RaycastHit[1];

	/// <summary>
	/// Checks if broadly anything intersected with a capsule or box that is rotated.
	/// </summary>
	public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion rotation, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
	{
		return Physics.CheckBox (center, halfExtents, rotation, layerMask, queryTriggerInteraction);
	}

	/// <summary>
	/// Casts a capsule over zero distance, which reports only what already overlaps it.
	/// </summary>
	private static bool CheckCapsuleInternal (Vector3 start, Vector3 end, float radius, int layermask, QueryTriggerInteraction queryTriggerInteraction)
	{
		Vector3 delta = end - start;

		// Direction has no effect at zero distance but must still be given to the cast.
		Vector3		dir = delta.normalized;

        // This is a replacement for Physics.CheckCapsule that can be AOT'd / Pre-Jit-Compiled
#pragma warning disable 0618
        return Physics.CapsuleCastNonAlloc(start, end, radius, dir, RAYCAST_DUMMY_BUFFER, 0f, layermask, queryTriggerInteraction) > 0;
#pragma warning restore 0618
    }
	
	/// <summary>
	/// Checks if broadly anything intersected with a capsule that is directed between two points.
	/// </summary>
	public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layermask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
	{
		return Physics.CheckCapsule (start, end, radius, layermask, queryTriggerInteraction);
	}

	/// <summary>
	/// Does a OverlapBox without allocation.
	/// </summary>
	public static int OverlapBoxNonAlloc (Vector3 center, Vector3 halfExtents, Quaternion rotation, Collider[] colliderStorage, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		return Physics.OverlapBoxNonAlloc(center, halfExtents, colliderStorage, rotation, layerMask.value, queryTriggerInteraction);
    }


    /// <summary>
    /// Performs an overlap box calculation with the given paramters.
    /// </summary>
    /// <returns></returns>
    private static int OverlapBoxNonAllocInternal (Vector3 center, Vector3 halfExtents, Quaternion rotation, Collider[] colliderStorage, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
	{
		// Calculating the sphere radius that encloses halfextents.
		float maxHalfExtent = halfExtents.magnitude * 0.5f;
		// Cheap sphere query first to get candidates, then each one is tested exactly against the
		// box.
		int collisions = Physics.OverlapSphereNonAlloc (center, maxHalfExtent, SPHERECAST_COLLIDER_BUFFER, layerMask.value, queryTriggerInteraction);

		int resultCount = 0;
	
		// We only check collisions that have been just overlapping with their maximum overlap sphere with the actual box.
		for (int i = 0; i < Mathf.Clamp(collisions, 0, colliderStorage.Length); i++)
		{
			// Getting the respective collider.
			// This one overlaps with the maximum overlap sphere, now we need to check the actual box collision.
			Collider collider = SPHERECAST_COLLIDER_BUFFER [i];

			// We do not need to check for settable box collider, because that one will always fill out at least the maximum overlap half extends after construction.
			BoxCollider boxCollider = collider.GetComponent<BoxCollider>();
			// Colliders without a BoxCollider are approximated as a box half their lossy scale.
			Vector3 tHalfExtends = boxCollider != null 
				? HalfExtentsFromBoxCollider (boxCollider)
				: collider.transform.lossyScale * 0.5f;
	
			// Getting position in world space
			Vector3 center2 = collider.bounds.center;

			// Doing an intersection check
			if (BoxIntersection (center, halfExtents, rotation, center2, tHalfExtends, collider.transform.rotation))
			{
				// Accepted colliders are packed from the start of the storage array; the return
				// value tells how many are valid.
				colliderStorage [resultCount++] = SPHERECAST_COLLIDER_BUFFER [i];
			}
		}

		return resultCount;
	}

	public static Vector3 HalfExtentsFromBoxCollider (BoxCollider boxCollider)
	{
		// Half size is scaled by world scale, so a size of 2 under a scale of 3 gives a half
		// extent of 3.
		return Vector3.Scale (boxCollider.size * 0.5f, boxCollider.transform.lossyScale);
	}

	/// <summary>
	/// Performs an Intersection check between the two boxes.
	/// http://answers.unity3d.com/questions/861719/a-fast-accurate-algorithm-for-oriented-bounding-bo.html
	/// </summary>
	public static bool BoxIntersection (Vector3 aPos, Vector3 aSize, Quaternion aQuat, Vector3 bPos, Vector3 bSize, Quaternion bQuat)
	{
		// Separating axis test for two oriented boxes; sizes are half extents, and any axis that
		// separates them returns false early.
		float ra, rb;

		// Compute rotation matrix expressing b in a's coordinate frame
		QuaternionToFloatArray (aQuat, ROTATION_BUFFER_A);
		QuaternionToFloatArray (bQuat, ROTATION_BUFFER_B);

		Vector3 ra3;
		Vector3 rb3;

		int i = 0;
		int j = 0;
		while (i < 3)
		{
			// Row i of A dotted with each row of B gives entry (i, j) of the relative rotation
			// matrix.
			ra3 = new Vector3 (ROTATION_BUFFER_A[j], ROTATION_BUFFER_A[j + 1], ROTATION_BUFFER_A[j + 2]);

			int j2 = 0;
			int k = 0;
			while (j2 < 3)
			{
				rb3 = new Vector3 (ROTATION_BUFFER_B[k], ROTATION_BUFFER_B[k + 1], ROTATION_BUFFER_B[k + 2]);

				ROTATION[j + j2] = Vector3.Dot (ra3, rb3);
				j2++;
				k += 3;
			}
			i++;
			j += 3;
		}

		// Compute translation vector t
		Vector3 t = bPos - aPos;

		// Bring translation into a's coordinate frame
		Vector3 t1 = new Vector3 (ROTATION_BUFFER_A[0], ROTATION_BUFFER_A[1], ROTATION_BUFFER_A[2]);
		Vector3 t2 = new Vector3 (ROTATION_BUFFER_A[3], ROTATION_BUFFER_A[4], ROTATION_BUFFER_A[5]);
		Vector3 t3 = new Vector3 (ROTATION_BUFFER_A[6], ROTATION_BUFFER_A[7], ROTATION_BUFFER_A[8]);

		// Translation is projected on each of A's axes so the tests can work in A's frame.
		t = new Vector3 (Vector3.Dot (t, t1), Vector3.Dot (t, t2), Vector3.Dot (t, t3));

		// Compute common subexpressions, adding a small epsilon to counteract
		// arithmetic errors when two edges are nearly parallel.
		int m;
		// Adding 0.001 keeps nearly parallel edges from producing a false separating axis.
		for (m = 0; m < 9; m++)
			ROTATION_ABS[m] = Mathf.Abs (ROTATION[m]) + 0.001f;

		// Test axes L = A0, L = A1, L = A2
		int l = 0;
		int k_ = 0;
		while (l < 3)
		{
			// Projected radius of A on its own axis is just its half extent on that axis.
			ra = aSize[l];
			rb = (bSize[0] * ROTATION_ABS[k_]) + (bSize[1] * ROTATION_ABS[k_ + 1]) + (bSize[2] * ROTATION_ABS[k_ + 2]);
			if (Mathf.Abs (t[l]) > ra + rb)
			{
				return false;
			}
			l++;
			k_ += 3;
		}

		// L = B0, L = B1, L = B2
		for (int n = 0; n < 3; n++)
		{
			// Reads a column of the relative rotation, giving B's axis in A's frame.
			ra = (aSize[0] * ROTATION_ABS[n]) + (aSize[1] * ROTATION_ABS[n + 3]) + (aSize[2] * ROTATION_ABS[n + 6]);
			rb = bSize[n];
			if (Mathf.Abs ((t[0] * ROTATION[n]) + (t[1] * ROTATION[n + 3]) + (t[2] * ROTATION[n + 6])) > ra + rb)
			{
				return false;
			}
		}

		// Test axis L = A0 x B0
		ra = (aSize[1] * ROTATION_ABS[6]) + (aSize[2] * ROTATION_ABS[3]);
		rb = (bSize[1] * ROTATION_ABS[2]) + (bSize[2] * ROTATION_ABS[1]);
		if (Mathf.Abs ((t[2] * ROTATION[3]) - (t[1] * ROTATION[6])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A0 x B1
		ra = (aSize[1] * ROTATION_ABS[7]) + (aSize[2] * ROTATION_ABS[4]);
		rb = (bSize[0] * ROTATION_ABS[2]) + (bSize[2] * ROTATION_ABS[0]);
		if (Mathf.Abs ((t[2] * ROTATION[4]) - (t[1] * ROTATION[7])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A0 x B2
		ra = (aSize[1] * ROTATION_ABS[8]) + (aSize[2] * ROTATION_ABS[5]);
		rb = (bSize[0] * ROTATION_ABS[1]) + (bSize[1] * ROTATION_ABS[0]);
		if (Mathf.Abs ((t[2] * ROTATION[5]) - (t[1] * ROTATION[8])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A1 x B0
		ra = (aSize[0] * ROTATION_ABS[6]) + (aSize[2] * ROTATION_ABS[0]);
		rb = (bSize[1] * ROTATION_ABS[5]) + (bSize[2] * ROTATION_ABS[4]);
		if (Mathf.Abs ((t[0] * ROTATION[6]) - (t[2] * ROTATION[0])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A1 x B1
		ra = (aSize[0] * ROTATION_ABS[7]) + (aSize[2] * ROTATION_ABS[1]);
		rb = (bSize[0] * ROTATION_ABS[5]) + (bSize[2] * ROTATION_ABS[3]);
		if (Mathf.Abs ((t[0] * ROTATION[7]) - (t[2] * ROTATION[1])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A1 x B2
		ra = (aSize[0] * ROTATION_ABS[8]) + (aSize[2] * ROTATION_ABS[2]);
		rb = (bSize[0] * ROTATION_ABS[4]) + (bSize[1] * ROTATION_ABS[3]);
		if (Mathf.Abs ((t[0] * ROTATION[8]) - (t[2] * ROTATION[2])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A2 x B0
		ra = (aSize[0] * ROTATION_ABS[3]) + (aSize[1] * ROTATION_ABS[0]);
		rb = (bSize[1] * ROTATION_ABS[8]) + (bSize[2] * ROTATION_ABS[7]);
		if (Mathf.Abs ((t[1] * ROTATION[0]) - (t[0] * ROTATION[3])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A2 x B1
		ra = (aSize[0] * ROTATION_ABS[4]) + (aSize[1] * ROTATION_ABS[1]);
		rb = (bSize[0] * ROTATION_ABS[8]) + (bSize[2] * ROTATION_ABS[6]);
		if (Mathf.Abs ((t[1] * ROTATION[1]) - (t[0] * ROTATION[4])) > ra + rb)
		{
			return false;
		}

		// Test axis L = A2 x B2
		ra = (aSize[0] * ROTATION_ABS[5]) + (aSize[1] * ROTATION_ABS[2]);
		rb = (bSize[0] * ROTATION_ABS[7]) + (bSize[1] * ROTATION_ABS[6]);
		if (Mathf.Abs ((t[1] * ROTATION[2]) - (t[0] * ROTATION[5])) > ra + rb)
		{
			return false;
		}

		// Since no separating axis is found, the OBBs must be intersecting
		return true;
	}

	/// <summary>
	/// Converts a matrix to a float array (GC-OPTIMIZED)
	/// </summary>
	private static float[] QuaternionToFloatArray (Quaternion aQuat, float[] aFlatMatrix3x3)
	{
		// Fills a row-major 3x3 rotation matrix from a unit quaternion; a non-normalised
		// quaternion gives a scaled, incorrect matrix.
		aFlatMatrix3x3[0] = 1.0f - (2.0f * (aQuat.y * aQuat.y)) - (2.0f * (aQuat.z * aQuat.z));
		aFlatMatrix3x3[1] = (2.0f * (aQuat.x * aQuat.y)) + (2.0f * (aQuat.w * aQuat.z));
		aFlatMatrix3x3[2] = (2.0f * (aQuat.x * aQuat.z)) - (2.0f * (aQuat.w * aQuat.y));

		aFlatMatrix3x3[3] = (2.0f * (aQuat.x * aQuat.y)) - (2.0f * (aQuat.w * aQuat.z));
		aFlatMatrix3x3[4] = 1.0f - (2.0f * (aQuat.x * aQuat.x)) - (2.0f * (aQuat.z * aQuat.z));
		aFlatMatrix3x3[5] = (2.0f * (aQuat.y * aQuat.z)) + (2.0f * (aQuat.w * aQuat.x));

		aFlatMatrix3x3[6] = (2.0f * (aQuat.x * aQuat.z)) + (2.0f * (aQuat.w * aQuat.y));
		aFlatMatrix3x3[7] = (2.0f * (aQuat.y * aQuat.z)) - (2.0f * (aQuat.w * aQuat.x));
		aFlatMatrix3x3[8] = 1.0f - (2.0f * (aQuat.x * aQuat.x)) - (2.0f * (aQuat.y * aQuat.y));

		return aFlatMatrix3x3;
	}
}
