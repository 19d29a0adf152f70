/*
 * Spawns pooled Ratacles across a list of areas when pinged and keeps the living ones in a list.
 * Each death fires onDeath, removes that Ratacle from the list, fires onAllDead with whether none
 * are left, and returns it to the pool. Propagate re-sends both triggers from the stored flags.
 * The saved state is the died flag, a byte count, and each Ratacle's own state in list order.
 */
using System;
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using LinqExtensions;
using UnityEngine;

public sealed class RatacleSpawnerPingable : PingableStateBehaviour
{
	public Ratacle prefab;
	public int amount = 1;
	public List<Transform> areas = new List<Transform>();

	public bool overrideRadius;

	[Optional("overrideRadius")]
	public float radius;

	public BehaviourTriggerCollection onDeath;
	public BehaviourTriggerCollection onAllDead;

	private bool anyRatacleDied;

	/// Computed Properties

	private float? OverrideRadius
	{
		get
		{
			// A null result means each Ratacle uses its own spawn radius.
			return overrideRadius ? new float?(radius) : null;
		}
	}

	public override IEnumerable<IActivationNode> Receivers
	{
		get { return onDeath.Receivers.Concat(onAllDead.Receivers); }
	}

	//// Unity

	private void Awake()
	{
		// With no areas assigned, the spawner's own transform is used, so SetAreas always gets at
		// least one area.
		if (areas.Count < 1)
		{
			areas.Add(transform);
		}

		anyRatacleDied = false;
	}

	protected override void Start()
	{
		base.Start();
		// At least one instance is preallocated even when amount is 0 or negative.
		PoolManager.PreAllocate(prefab, Mathf.Max(1, amount));
		ActivatableManager.RegisterSender(this);
	}
	
	/// IActivationSender
	
	public override void Propagate()
	{
		onDeath.Propagate(this, anyRatacleDied);
		// All-dead requires at least one death, so an empty list before any spawn doesn't count as
		// all dead.
		onAllDead.Propagate(this, anyRatacleDied && ratacles.Count < 1);
	}

	/// Logic

	void SpawnRatacles()
	{
		SpawnRatacles(amount);
	}
	
	void SpawnRatacles(int amount)
	{
		// A count of 0 or less spawns nothing and leaves onAllDead unchanged.
		if (amount > 0)
		{
			for (int i = 0; i < amount; i++)
			{
				ratacles.Add(SpawnRatacle());
			}
			// Live Ratacles now exist, so onAllDead is set to false.
			onAllDead.Invoke(this, false);
		}
	}

	Ratacle SpawnRatacle()
	{
		Ratacle ratacle = PoolManager.Allocate<Ratacle>(prefab);
		ratacle.SetAreas(areas, OverrideRadius);
		ratacle.OnDeath += OnRatacleDeath;
		// Each Ratacle checks candidate positions through the spawner, which can see every
		// sibling.
		ratacle.externalSpaceCheck = IsSpaceAvailable;
		ratacle.transform.parent = transform;
		
		return ratacle;
	}
	
	/// <summary>
	/// A position is rejected if another live Ratacle lies strictly inside the radius; for example,
	/// with radius 2 a sibling 1.5 away gives false, while one exactly 2 away is allowed.
	/// </summary>
	private bool IsSpaceAvailable(Ratacle ratacle, Vector3 position, float radius)
	{
		float sqrRadius = radius * radius;
		for (int i = 0; i < ratacles.Count; i++)
		{
			if (ratacles[i] != ratacle) // dont check itself
			{
				float sqrDist = (ratacles[i].transform.position - position).sqrMagnitude;
				if (sqrDist < sqrRadius)
				{
					return false;
				}
			}
		}

		return true;
	}
	
	private void OnRatacleDeath(Ratacle ratacle)
	{
		anyRatacleDied = true;
		onDeath.Invoke(this, true);
		// The dead Ratacle is removed from the list first, so the count here excludes it.
		ratacles.Remove(ratacle);
		onAllDead.Invoke(this, ratacles.Count < 1);
		
		// Freeing comes after both events, so listeners still get a live Ratacle during the
		// callbacks.
		PoolManager.Free(ratacle);
	}

	/// IState

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
			case PingParameterType.Int:
				base.Ping(sender, parameter, animationDelay, index);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
				SpawnRatacles();
				break;
			case PingParameterType.Int:
				SpawnRatacles(parameter.intParameter);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	public override void SetState(IReader reader)
	{
		// Current Ratacles go back to the pool first, so loading replaces the live set instead of
		// adding to it.
		ClearRatacles();
		
		anyRatacleDied = reader.ReadBoolean();
		int count = reader.ReadByte();
		for (int i = 0; i < count; i++)
		{
			// SpawnRatacle doesn't add to the list, so each one is added here after its state is
			// read. Unlike SpawnRatacles, loading does not invoke onAllDead.
			Ratacle ratacle = SpawnRatacle();
			ratacle.SetState(reader);
			ratacles.Add(ratacle);
		}
	}

	private void ClearRatacles()
	{
		foreach (Ratacle ratacle in ratacles)
		{
			PoolManager.Free(ratacle);
		}
		ratacles.Clear();
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(anyRatacleDied);
		writer.WriteByte(ratacles.Count);
		for (int i = 0; i < ratacles.Count; i++)
		{
			ratacles[i].GetState(writer);
		}
	}
	
	/// Editor
	
	private List<Ratacle> ratacles = new List<Ratacle>();

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		if (areas.Count < 1)
		{
			return;
		}

		foreach (Transform area in areas)
		{
			// A circle is drawn at each area, using the override radius when it is set and the
			// prefab's spawn radius otherwise.
			GizmosUtility.DrawCircle(area.position, overrideRadius ? radius : prefab.spawnRadius,
				QuaternionUtility.identity);
		}
	}
}
