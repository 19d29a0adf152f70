/*
 * Runs Unity's non-allocating ray, sphere, box and capsule casts into pooled hit arrays, one array
 * per bufferId, and returns a ReadOnlyArray over just the hits found. Each cast gets its array
 * from GetCreateRaycastBuffer. If the query fills that array completely, GetExpandRaycastBuffer
 * doubles it and the query runs again. The returned view points at the pooled array itself, so a
 * later cast with the same bufferId overwrites its contents; use Clone to keep results longer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class PhysicsUtility
	{
		#region Constants
		/// <summary>
		/// This is the starting size of each buffer.
		/// </summary>
		public const int DEFAULT_BUFFER_SIZE = 4;
		#endregion

		#region Variables
		/// <summary>
		/// Maps each bufferId to its current hit array. An entry is created at DEFAULT_BUFFER_SIZE
		/// on first use and replaced by a larger array when it grows. No shown code removes
		/// entries.
		/// </summary>
		private static readonly Dictionary<int, RaycastHit[]> RAYCAST_HIT_BUFFERS;
		#endregion


		#region Constructor
		static PhysicsUtility()
		{
			RAYCAST_HIT_BUFFERS = new Dictionary<int, RaycastHit[]>();
		}
		#endregion


		#region Methods
		public static ReadOnlyArray<RaycastHit> SpherecastVolatile(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, int bufferId = 0)
		{
			RaycastHit[] results = GetCreateRaycastBuffer(bufferId);

			int amt;
			// A count equal to the array length may mean hits were cut off, so the loop stops only
			// when the count is strictly smaller. Example: with a 4-slot buffer and 6 hits, the
			// first call returns 4, the buffer grows to 8, and the retry returns 6.
			while (results.Length <= (amt = Physics.SphereCastNonAlloc(origin, radius, direction, results, maxDistance, layerMask, queryTriggerInteraction)))
			{
				results = GetExpandRaycastBuffer(bufferId);
			}

			// Length is the hit count, not the buffer size, so slots past it, which may still hold
			// older hits, stay out of reach of the indexer and enumerator.
			return new ReadOnlyArray<RaycastHit>(results, amt);
		}

		public static ReadOnlyArray<RaycastHit> RaycastVolatile(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, int bufferId = 0)
		{
			RaycastHit[] pooledResults = GetCreateRaycastBuffer(bufferId);

			int amt;
			while (pooledResults.Length <= (amt = Physics.RaycastNonAlloc(ray, pooledResults, maxDistance, layerMask, queryTriggerInteraction)))
			{
				pooledResults = GetExpandRaycastBuffer(bufferId);
			}

			return new ReadOnlyArray<RaycastHit>(pooledResults, amt);
		}

		public static ReadOnlyArray<RaycastHit> RaycastVolatile(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, int bufferId = 0)
		{
			RaycastHit[] results = GetCreateRaycastBuffer(bufferId);

			int amt;
			while (results.Length <= (amt = Physics.RaycastNonAlloc(origin, direction, results, maxDistance, layerMask, queryTriggerInteraction)))
			{
				results = GetExpandRaycastBuffer(bufferId);
			}
			return new ReadOnlyArray<RaycastHit>(results, amt);
		}

		public static ReadOnlyArray<RaycastHit> BoxCastVolatile(Vector3 center, Vector3 halfExtents, Vector3 direction, float maxDistance = Mathf.Infinity, int layermask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, int bufferId = 0)
		{
			// Casts an unrotated box by passing the identity rotation to the overload below.
			return BoxCastVolatile(center, halfExtents, direction, QuaternionUtility.identity, maxDistance, layermask, queryTriggerInteraction, bufferId);
		}

		public static ReadOnlyArray<RaycastHit> BoxCastVolatile(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Mathf.Infinity, int layermask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, int bufferId = 0)
		{
			RaycastHit[] results = GetCreateRaycastBuffer(bufferId);

			int amt;
			while (results.Length <= (amt = Physics.BoxCastNonAlloc(center, halfExtents, direction, results, orientation, maxDistance, layermask, queryTriggerInteraction)))
			{
				results = GetExpandRaycastBuffer(bufferId);
			}
			return new ReadOnlyArray<RaycastHit>(results, amt);
		}

		public static ReadOnlyArray<RaycastHit> CapsuleCastVolatile(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,  int bufferId = 0)
		{
			RaycastHit[] results = GetCreateRaycastBuffer(bufferId);

			int amt;
			while (results.Length <= (amt = Physics.CapsuleCastNonAlloc(point1, point2, radius, direction, results, maxDistance, layerMask, queryTriggerInteraction)))
			{
				results = GetExpandRaycastBuffer(bufferId);
			}
			return new ReadOnlyArray<RaycastHit>(results, amt);
		}

		private static RaycastHit[] GetCreateRaycastBuffer(int bufferId)
		{
			RaycastHit[] results;
			if (!RAYCAST_HIT_BUFFERS.TryGetValue(bufferId, out results))
			{
				results = new RaycastHit[DEFAULT_BUFFER_SIZE];
				RAYCAST_HIT_BUFFERS.Add(bufferId, results);
			}
			return results;
		}
		private static RaycastHit[] GetExpandRaycastBuffer(int bufferId)
		{
			RaycastHit[] results = GetCreateRaycastBuffer(bufferId);
			Expand(ref results);
			// Array.Resize hands back a new array, so it must be stored back here. Without this,
			// the next call would fetch the small buffer and grow it again from the old size.
			RAYCAST_HIT_BUFFERS[bufferId] = results;
			return results;
		}

		private static void Expand<T>(ref T[] array)
		{
			// Doubling keeps retries few: a buffer goes 4, 8, 16 and so on.
			Array.Resize(ref array, array.Length * 2);
		}
		#endregion
	}
}
