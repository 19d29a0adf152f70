/*
 * Transform controller: read-write position, rotation and local scale, a Rigidbody getter, and
 * separate warp methods.
 */
using UnityEngine;

namespace ZaldeLix.Identifiable
{
	public interface IControlledTransform : IController
	{
		Rigidbody Rigidbody { get; }
		Vector3 Position { get; set; }
		Quaternion Rotation { get; set; }
		Vector3 LocalScale { get; set; }

		void WarpPosition (Vector3 position);
		void WarpRotation (Quaternion rotation);
	}
}
