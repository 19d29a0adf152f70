using UnityEngine;
using ZaldeLix.Utility;

/// <summary>
/// Pushes or pulls the player along the box's forward axis; strength falls off with distance from
/// the box's back face.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public sealed class PushField : PushZone
{
	/// <summary>
	/// Force at full strength is multiplied by this; PushSphere uses the same value of 10 written
	/// inline.
	/// </summary>
	private float powerMultiplier = 10;

	[HideInInspector]
	public BoxCollider trigger;

	private BoxCollider Trigger
	{
		get
		{
			if (trigger == null)
			{
				// Cache
				trigger = GetComponentInChildren<BoxCollider>();
			}

			return trigger;
		}
	}

	private Vector3 BoxSize
	{
		// Trigger size in local space scaled by the transform, giving the box's size in world
		// units.
		get { return Vector3.Scale(transform.localScale, Trigger.size); }
	}

	protected override float PlayerSqrDistance
	{
		get // Keeping these calculations in the getter because you don't know when the player position will change or where the box will move
		{
			Vector3 boxOrigin = transform.position - transform.rotation * (BoxSize * 0.5f); // Center of the right edge of the quad locally (left for pulling)
			Ray boxRay = new Ray(boxOrigin, transform.right); // local right direction
			// Have to cross the two vectors to get up vector ()
			return Vector3.Cross(boxRay.direction, PlayerManager.Position - boxRay.origin).sqrMagnitude;
		}
	}

	protected override void DoGravity()
	{
		// The box depth along z is the reach; at depth 5 a player 2.5 units from the edge has
		// normalized distance 0.25.
		float radius = BoxSize.z;
		float sqrDist = PlayerSqrDistance / (radius * radius);
		if (sqrDist < 1)
		{
			// Don't continue after a certain point so that it can taper off (assuming power is a curve (i.e. not linear))
			float amount = Mathf.Clamp01((1 - sqrDist) * power) * powerMultiplier;
			float scale = gravityMode == GravityMode.Pull ? -1 : 1;
			PlayerManager.Movement.CompoundMoveByDelta(transform.forward * scale * amount * radius * Time.fixedDeltaTime);
		}
	}

	private void OnDrawGizmosSelected()
	{
		Vector3 boxOrigin = transform.position - transform.rotation * (BoxSize * 0.5f); // Center of the right edge of the quad locally
		float scale = BoxSize.z;
		// Shifts the arrows by half the fractional width so they stay centred on a box whose width
		// is not a whole number.
		Vector3 originOffset = transform.right * (((int) BoxSize.x) - BoxSize.x) * 0.5f;
		for (int i = 0; i < BoxSize.x; i++)
		{
			Gizmos.color = new Color(1, 1, 1, 0.5f);
			Vector3 origin = boxOrigin - originOffset + transform.right * i;
			GizmosUtility.DrawArrow(origin, transform.forward * scale, 0.25f);
			Gizmos.color = new Color(2, 0, 0, 1);
			GizmosUtility.DrawArrow(origin, transform.forward * (scale * -(power * (power - 2))), 1);
		}
	}
}
