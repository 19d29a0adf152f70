/*
 * Null-tolerant helpers: one returns the component's transform or null, the other reports true
 * only when a component exists and has a rigidbody assigned.
 */
using UnityEngine;

namespace ZaldeLix.Identifiable
{
	public static class ControlledTransformExtensions
	{
		public static Transform GetTransform(this ControlledTransform controlledTransform)
		{
			if (controlledTransform == null)
			{
				return null;
			}
			return controlledTransform.transform;
		}
		
		public static bool RequiresFixedUpdate(this ControlledTransform controlledTransform)
		{
			return controlledTransform != null && controlledTransform.rigidbody != null;
		}
	}
}
