/*
 * Drives a pooled bomb, adding animation, material and ground-splat handling on top of
 * GenericBombProjectile. When the pool hands it out, OnAllocate fills in any missing component
 * references, sets the state to Idle, registers the collider with HarmableManager and listens for
 * the animator leaving its Landing state. OnFree removes those animator listeners, so reuse does
 * not stack them. Each state set through SetBombState is copied into the animator's integer
 * parameter.
 */
using UnityEngine;
using ZaldeLix.Utility;

[RequireComponent(typeof(Rigidbody))]
public sealed class BombProjectile : GenericBombProjectile, IHarmable, IPoolable
{
	private static readonly int ANIMATION_STATE = Animator.StringToHash("State");

	public Animator cachedAnimator;

	protected override void Start()
	{
		base.Start();

		// One splat is reserved in the pool up front.
		PoolManager.PreAllocate(bombSplat, 1);
	}

	private void OnPostLoad()
	{
		PoolManager.Free(this);
	}

	protected override void DoReset()
	{
		base.DoReset();

		material.SetFloat(COLOR_FADE_PROPERTY, 0.0f);
	}

	protected override void SetBombState(BombState newState)
	{
		base.SetBombState(newState);

		cachedAnimator.SetInteger(ANIMATION_STATE, (int)state);
	}

	private void CreateSplat()
	{
		// The ray starts 1 unit above the bomb, so a bomb resting on the ground, or slightly sunk
		// into it, still finds it. With no groundLayer surface below, no splat is made.
		if (!Physics.Raycast(transform.position.AddY(1.0f), Vector3Utility.down, out RaycastHit hit, Mathf.Infinity, groundLayer))
			return;

		Splat splat = PoolManager.Allocate<Splat>(bombSplat);
		Transform splatTransform = splat.GetComponent<Transform>();
		splatTransform.position = hit.point;
		splatTransform.rotation = transform.rotation;
		splat.Activate();
	}

	protected override void OnAllocate()
	{
		if (cachedMeshRenderer == null)
		{
			cachedMeshRenderer = GetComponentInChildren<MeshRenderer>();
		}

		if (cachedCollider == null)
		{
			cachedCollider = GetComponentInChildren<CapsuleCollider>();
		}

		if (trailParticles == null)
		{
			Transform trail = transform.FindChildWithName("Trail");
			if (trail != null)
			{
				trailParticles = trail.GetComponent<ParticleSystem>();
			}
		}

		if (landParticles == null)
		{
			Transform land = transform.FindChildWithName("Land");
			if (land != null)
			{
				landParticles = land.GetComponent<ParticleSystem>();
			}
		}

		if (cachedAnimator == null)
		{
			cachedAnimator = GetComponentInChildren<Animator>();
		}

		state = BombState.Idle;

		if (cachedRigidbody == null)
		{
			cachedRigidbody = GetComponent<Rigidbody>();
		}

		if (material == null)
		{
			material = transform.Find("Model/PlagueBomb").GetComponent<Renderer>().material;
		}

		HarmableManager.Add(this, cachedCollider);

		// Paired with RemoveStateListeners in OnFree, so each allocation registers the Landing
		// handler once.
		cachedAnimator.AddStateExitListener("Landing", HandleLanded);

		DoReset();
	}

	protected override void OnFree()
	{
		cachedAnimator.RemoveStateListeners();
	}

	private void SetVisibility(bool visible)
	{
		cachedMeshRenderer.enabled = visible;
		cachedCollider.enabled = visible;
	}
}
