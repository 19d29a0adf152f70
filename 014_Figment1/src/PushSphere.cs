using UnityEngine;

/// <summary>
/// Radial push or pull zone; the collider radius and the visual geometry follow the current radius.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public class PushSphere : PushZone
{
	[Range(0.1f, 10f)]
	public float radius;

	private float maxRadius;

	public Transform geometry;

	[HideInInspector]
	public SphereCollider trigger;

	protected override void Start()
	{
		base.Start();
		// Runs the setter once at start so the geometry scale and interpolator target match the
		// serialized flag.
		Active = active;

		// Snaps the interpolator to its end state so the zone does not fade in when the scene
		// loads.
		if(interpolator != null) interpolator.SetT(Active ? 1 : 0);
	}

	public override bool Active
	{
		get => base.Active;
		set
		{
			base.Active = value;
			SetGeometryScale();
		}
	}

	private SphereCollider Trigger
	{
		get
		{
			if (trigger == null)
			{
				// Cache
				trigger = GetComponent<SphereCollider>();
				if (trigger == null)
				{
					trigger = gameObject.AddComponent<SphereCollider>();
				}

				trigger.isTrigger = true;
			}
			return trigger;
		}
	}

	protected override float PlayerSqrDistance
	{
		// Uses only the z and x components, so height has no effect and the zone behaves like a
		// vertical cylinder.
		get { return (PlayerManager.Position.zx() - transform.position.zx()).sqrMagnitude; }
	}

	public float NormalizedRadius
	{
		// Hold radius in parts of the maximum then simply multiply by the max when setting the actual radius, making the relationship scale aware
		get { return radius / (maxRadius / transform.lossyScale.Largest()); ; }
		set
		{
			// Clamped to at least 0.01, so the radius can never reach zero, which DoGravity would
			// divide by.
			radius = Mathf.Clamp(value, 0.01f, 1f) * maxRadius * transform.lossyScale.Largest(); ; // multiply to grow with scale
			SetGeometryScale();
		}
	}

	/// Unity

	protected void Awake()
	{
		// Cache
		maxRadius = radius;
	}

	protected override void FixedUpdate()
	{
		// Copied each physics step because NormalizedRadius can change the radius at runtime.
		Trigger.radius = radius;
		base.FixedUpdate();
	}

	protected void SetGeometryScale()
	{
		if (geometry != null)
		{
			// The divisor 3 assumes the geometry mesh's size; radius 3 at unit scale gives
			// geometry scale 1.
			Vector3 newRadius = transform.localScale * radius / 3f;
			geometry.localScale = newRadius;
		}
	}

	protected override void DoGravity()
	{
		float sqrDist = PlayerSqrDistance / (radius * radius);
		if (sqrDist < 1)
		{
			// Don't continue after a certain point so that it can taper off (assuming power is a curve (i.e. not linear))
			float amount = Mathf.Clamp01((1 - sqrDist) * power) * 10;
			Vector3 player = PlayerManager.Position;
			Vector3 point = transform.position;
			float scale = gravityMode == GravityMode.Pull ? -1 : 1;
			
			// Direction goes from the centre toward the player, so Push moves the player outward
			// and Pull's -1 moves them inward.
			PlayerManager.Movement.CompoundMoveByDelta((player - point).normalized * scale * amount * radius * Time.fixedDeltaTime);
		}
	}

	/// Editor

	private void OnValidate()
	{
		Trigger.radius = radius;
		SetGeometryScale();
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(2, 0, 0, 0.3f);
		Gizmos.DrawSphere(transform.position, radius);
		Gizmos.DrawWireSphere(transform.position, radius);

		Gizmos.color = new Color(2, 2, 0, 0.2f);
		Gizmos.DrawWireSphere(transform.position, power * radius);
		Gizmos.DrawSphere(transform.position, power * radius);
	}
}
