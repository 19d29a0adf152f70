/*
 * Spawns death orbs at a recorded position, tracks the live ones, and raises OnOrbsCleared when
 * the last one despawns. FixedUpdate passes the current Position to each live orb every physics
 * step. Saved state holds only whether orbs exist, how many, and the death position. Restoring
 * instantly respawns that many orbs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ZaldeLix.State;
using ZaldeLix.Utility;
using LinqExtensions;

public sealed class DeathOrbSpawner : MonoBehaviour
{
	private SafeAction<DeathOrbSpawner> orbsCleared = new SafeAction<DeathOrbSpawner>();

	private HashSet<OrbWrapper> spawnedOrbs = new HashSet<OrbWrapper>();

	public event Action<DeathOrbSpawner> OnOrbsCleared
	{
		add
		{
			orbsCleared.Subscribe(value);
		}
		remove
		{
			orbsCleared.Unsubscribe(value);
		}
	}

	[Header("Orb dropping options")]
	public int deathOrbAmount;
	public int deathOrbValue;
	public Vector3? deathPosition;

	[Tooltip("Optionally defined orb to spawn at death.")]
	public OrbSpawnInfo orbToSpawn;

	public bool HasActiveOrbs
	{
		get
		{
			return spawnedOrbs.Count > 0;
		}
	}

	private void Start()
	{
		// At least one orb is reserved even when deathOrbAmount is 0.
		orbToSpawn.PreAllocate(Mathf.Max(deathOrbAmount, 1));
	}

	private void FixedUpdate()
	{
		HandleOrb();
	}

	private void HandleOrb()
	{
		if (spawnedOrbs.Count != 0)
		{
			foreach (OrbWrapper spawnedOrb in spawnedOrbs)
			{
				spawnedOrb.Update(Position);
			}
		}
	}

	public void SpawnOrb(Vector3 deathPosition)
	{
		this.deathPosition = deathPosition;
		SpawnOrb();
	}

	public void SpawnOrb(bool instant = false, int? amount = null)
	{
		if (orbToSpawn.orbPrefab != null)
		{
			OrbSpawnInfo info = orbToSpawn;

			if (instant)
			{
				// Instant spawns use a copy, so orbToSpawn keeps its own moveDuration.
				info = orbToSpawn.Copy();
				info.moveDuration = 0.0f;
			}

			int count = amount ?? deathOrbAmount;
			// This tops up to count rather than adding count new orbs: with 2 alive and a count of
			// 5, three are spawned.
			for (int i = spawnedOrbs.Count; i < count; i++)
			{
				OrbWrapper orb = info.SpawnOrb(Position, deathOrbValue);
				orb.OnDespawned += HandleOrbDespawn;
				spawnedOrbs.Add(orb);
			}
		}
	}

	private void HandleOrbDespawn(OrbWrapper orb)
	{
		spawnedOrbs.Remove(orb);
		if (spawnedOrbs.Count == 0)
		{
			orbsCleared.Invoke(this);
		}
	}

	public void GetState(IWriter writer)
	{
		// Bit 0 marks live orbs and bit 1 a stored position. The count byte and the position
		// follow only when their bit is set.
		byte packed = 0;

		bool hasOrbs = spawnedOrbs.Count > 0;

		packed = BooleanPacker.Set(packed, 0, hasOrbs);

		bool hasPosition = deathPosition.HasValue;
		packed = BooleanPacker.Set(packed, 1, hasPosition);

		writer.Write(packed);

		if (hasOrbs)
		{
			writer.WriteByte(spawnedOrbs.Count);
		}

		if (hasPosition)
		{
			writer.Write((Vector3)deathPosition);
		}
	}

	public void SetState(IReader reader)
	{
		Reset();

		byte packed = reader.ReadByte();

		bool hasOrbs = BooleanPacker.Get(packed, 0);
		bool hasPosition = BooleanPacker.Get(packed, 1);

		int orbCount = 0;
		if (hasOrbs)
		{
			orbCount = reader.ReadByte();
		}

		if (hasPosition)
		{
			deathPosition = reader.ReadVector3();
		}

		// The count is passed explicitly, so a state with no orbs spawns none instead of falling
		// back to deathOrbAmount.
		SpawnOrb(true, orbCount);
	}

	public Vector3 Position
	{
		get
		{
			if (!deathPosition.HasValue)
			{
				return transform.position;
			}

			return deathPosition.Value;
		}
	}

	public void Reset()
	{
		// Reset also drops every OnOrbsCleared subscriber and the death position, so Position
		// falls back to the transform.
		orbsCleared.Clear();

		deathPosition = null;
		List<OrbWrapper> allSpawned = spawnedOrbs.ToList();
		for (int i = 0; i < allSpawned.Count; i++)
		{
			allSpawned[i].Free();
		}

		spawnedOrbs.Clear();
	}
}
