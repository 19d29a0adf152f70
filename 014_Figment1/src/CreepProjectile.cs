/*
 * Flies a pooled projectile along an arc, explodes it, and optionally scatters split children of
 * the same type. Fire sets the origin and a ground-snapped destination. FixedUpdate then advances
 * the projectile until it arrives or touches a solid collider, and Explode deals damage, plays
 * particles and fires the children. Once exploded, the projectile keeps polling until its
 * particles stop and every child has been freed, then returns itself to the pool. GetState and
 * SetState save this tree recursively.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class CreepProjectile : MonoBehaviour, IPoolable
{
	/* Private */

	private enum ProjectileState
	{
		Frozen,
		Moving,
		Exploded
	}

	private const int COLLIDER_BUFFER_COUNT = 8;

	/// <summary>
	/// Shared by every projectile, so one explosion sees at most 8 colliders from the overlap
	/// query.
	/// </summary>
	private static readonly Collider[] COLLIDER_BUFFER = new Collider[COLLIDER_BUFFER_COUNT];

	/// <summary>
	/// Subscribers are invoked and then cleared on each Free, so a parent's handler lasts for only
	/// one use of this pooled instance.
	/// </summary>
	private SafeAction<CreepProjectile> onFree = new SafeAction<CreepProjectile>();

	private float moveT;

	private Rigidbody rigidbody;
	private Renderer[] renderers;
	private BlobShadowCreator blobShadowCreator;

	/// <summary>
	/// Children fired and not yet freed. This is null when splitProjectileCount is 0, which
	/// HasActiveSplitProjectile and FreeSplitProjectiles allow for.
	/// </summary>
	private LinkedList<CreepProjectile> splitProjectiles;
	private ProjectileState state;

	private Vector3 moveOrigin;
	private Vector3 moveDestination;

	private Action<CreepProjectile> splitProjectileFreeHandler;

	/// <summary>
	/// Progress per second: a moveDuration of 2 gives 0.5, so the arc takes 2 seconds.
	/// </summary>
	private float Speed => 1.0f / moveDuration;
	private bool HasActiveSplitProjectile => splitProjectiles != null && splitProjectiles.Count > 0;

	private void Awake()
	{
		if (splitProjectileCount > 0)
		{
			splitProjectiles = new LinkedList<CreepProjectile>();
		}

		renderers = GetComponentsInChildren<MeshRenderer>(true);

		rigidbody = GetComponent<Rigidbody>();
		splitProjectileFreeHandler = HandleSplitProjectileFree;

		blobShadowCreator = GetComponentInChildren<BlobShadowCreator>();
	}

	private void Start()
	{
		PoolManager.PreAllocate(splitProjectilePrefab, splitProjectileCount);
	}

	private void FixedUpdate()
	{
		HandleState();
	}

	private void OnTriggerEnter(Collider collider)
	{
		// Only a projectile in flight reacts, and trigger volumes are ignored, so early explosions
		// come only from solid colliders.
		if (state != ProjectileState.Moving)
		{
			return;
		}

		if (collider.isTrigger)
		{
			return;
		}

		Explode();
	}

	private void HandleSplitProjectileFree(CreepProjectile projectile)
	{
		splitProjectiles.Remove(projectile);
		CheckFree();
	}

	private void SetRenderersVisible(bool visible)
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].enabled = visible;
		}

		if (blobShadowCreator != null)
		{
			blobShadowCreator.Initialize();
			blobShadowCreator.CurrentBlobShadow.Visible = visible;
		}
	}

	/* Public */

	public event Action<CreepProjectile> OnFree
	{
		add
		{
			onFree.Subscribe(value);
		}
		remove
		{
			onFree.Unsubscribe(value);
		}
	}

	[Header("Movement")]
	public ExtendedCurve moveInterpolation;
	public float curveHeight;

	public float moveDistance;
	public float moveDuration;

	[Header("Explosion")]
	public bool useCameraShake;
	public CameraShake cameraShake;

	public int explosionDamage;
	public float explosionRadius;

	public LayerMask explosionCollisionMask;

	public ParticleSystemCollection explosionParticles;

	[Header("Splitprojectiles")]
	public CreepProjectile splitProjectilePrefab;
	public int splitProjectileCount;

	public void Fire(Vector3 moveDirection)
	{
		SetRenderersVisible(true);

		moveOrigin = transform.position;
		// The destination is moveDistance along moveDirection. If the ray finds a surface, its
		// height is replaced with the height of that surface.
		moveDestination = moveOrigin + (moveDirection * moveDistance);

		// Find ground level at destination
		if (Physics.Raycast(moveDestination, Vector3Utility.down, out var hit, Mathf.Infinity, explosionCollisionMask))
		{
			moveDestination.y = hit.point.y;
		}

		state = ProjectileState.Moving;
	}

	public void Explode()
	{
		if (useCameraShake)
		{
			CameraManager.CameraController.SetCameraShake(cameraShake, this);
		}

		SetRenderersVisible(false);

		// The player takes damage through PlayerManager. Any other collider damages every
		// IHarmable registered for it, each once.
		int hitCount = Physics.OverlapSphereNonAlloc(rigidbody.position, explosionRadius, COLLIDER_BUFFER, explosionCollisionMask);
		for (int i = 0; i < hitCount; i++)
		{
			Collider collider = COLLIDER_BUFFER[i];

			if (PlayerManager.IsPlayer(collider))
			{
				PlayerManager.Health.Hit(explosionDamage, DamageType.Environment);
			}
			else
			{
				List<IHarmable> harmables = HarmableManager.GetHarmables(collider);
				if (harmables != null)
				{
					for (int j = 0; j < harmables.Count; j++)
					{
						harmables[j].ReceiveDamage(explosionDamage, this, DamageType.Environment);
					}
				}
			}
		}

		SpawnParticles();
		SpawnChildProjectiles();

		state = ProjectileState.Exploded;
	}

	private void SpawnChildProjectiles()
	{
		// Children are spread evenly around the up axis, offset by half a step. With 4 children
		// the step is 90 degrees and the angles are 45, 135, 225 and 315. With a count of 0 the
		// loop does not run.
		float angleStep = 360.0f / splitProjectileCount;
		float angleOffset = angleStep * 0.5f;

		for (int i = 0; i < splitProjectileCount; i++)
		{
			Quaternion rotation = Quaternion.AngleAxis(angleOffset + (angleStep * i), Vector3Utility.up);
			CreepProjectile child = PoolManager.Allocate<CreepProjectile>(splitProjectilePrefab, rigidbody.position);
			child.OnFree += splitProjectileFreeHandler;
			child.transform.rotation = rotation;
			child.Fire(rotation * Vector3Utility.forward);
			splitProjectiles.AddLast(child);
		}
	}

	private void SpawnParticles()
	{
		explosionParticles.Play();
	}

	private void HandleState()
	{
		switch (state)
		{
			case ProjectileState.Moving:
			{
				HandleMoving();
				break;
			}

			case ProjectileState.Exploded:
			{
				HandleExploded();
				break;
			}
		}
	}

	private void HandleMoving()
	{
		// MoveTowards caps moveT at 1, which is also when the projectile explodes.
		moveT = Mathf.MoveTowards(moveT, 1.0f, Speed * Time.deltaTime);

		Vector3 moveTarget = Jump.JumpLerp(moveOrigin, moveDestination, curveHeight, moveT);
		rigidbody.MovePosition(moveTarget);

		if (moveT >= 1.0f)
		{
			Explode();
		}
	}

	private void HandleExploded()
	{
		CheckFree();
	}

	private void CheckFree()
	{
		// Even with no particles, or after they finish, the projectile waits until every split
		// child is freed.
		if (explosionParticles == null || !explosionParticles.IsPlaying)
		{
			if (HasActiveSplitProjectile == false)
			{
				PoolManager.Free(this);
			}
		}
	}

	public void Allocate()
	{
		SetRenderersVisible(false);

		state = ProjectileState.Frozen;
		moveT = 0.0f;
	}

	public void Free()
	{
		InvokeOnFree();
	}

	private void InvokeOnFree()
	{
		onFree.Invoke(this);
		onFree.Clear();
	}

	public void SetState(IReader reader)
	{
		// Existing children are unsubscribed and freed first, so the restored list holds only what
		// the reader describes.
		FreeSplitProjectiles();

		state = (ProjectileState)reader.ReadByte();

		switch (state)
		{
			case ProjectileState.Frozen:
			case ProjectileState.Exploded:
			{
				SetRenderersVisible(false);
				break;
			}

			case ProjectileState.Moving:
			{
				SetRenderersVisible(true);
				break;
			}
		}

		switch (state)
		{
			case ProjectileState.Moving:
			{
				transform.position = reader.ReadVector3();
				moveOrigin = reader.ReadVector3();
				moveDestination = reader.ReadVector3();
				moveT = reader.ReadSingle();
				break;
			}

			case ProjectileState.Exploded:
			{
				if (splitProjectileCount > 0)
				{
					// The count is one byte written by GetState. Each child then reads its own
					// nested state from the same reader.
					int count = reader.ReadByte();

					for (int i = 0; i < count; i++)
					{
						CreepProjectile child = PoolManager.Allocate<CreepProjectile>(splitProjectilePrefab);
						child.OnFree += splitProjectileFreeHandler;
						child.SetState(reader);
						splitProjectiles.AddLast(child);
					}
				}
				break;
			}
		}
	}

	public void GetState(IWriter writer)
	{
		// Layout: the state byte, then for Moving the position, origin, destination and moveT. For
		// Exploded with splitting enabled, a count byte follows, then each child's state in list
		// order.
		writer.WriteByte((byte)state);

		switch (state)
		{
			case ProjectileState.Moving:
			{
				writer.Write(transform.position);
				writer.Write(moveOrigin);
				writer.Write(moveDestination);
				writer.Write(moveT);
				break;
			}

			case ProjectileState.Exploded:
			{
				if (splitProjectileCount > 0)
				{
					writer.WriteByte(splitProjectiles.Count);
					for (var node = splitProjectiles.First; node != null; node = node.Next)
					{
						node.Value.GetState(writer);
					}
				}
				break;
			}
		}
	}

	private void FreeSplitProjectiles()
	{
		if (splitProjectiles != null)
		{
			while (splitProjectiles.First != null)
			{
				CreepProjectile child = splitProjectiles.First.Value;
				splitProjectiles.RemoveFirst();
				child.OnFree -= splitProjectileFreeHandler;
				PoolManager.Free(child);
			}
		}
	}
}
