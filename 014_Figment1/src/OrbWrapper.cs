using System;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Wraps an orb that's in transit in a spawn
/// </summary>
public sealed class OrbWrapper
{
    //A bitmask to detect collision from
    private static int blockOrbsMask = 1 << LayerMask.NameToLayer("BlockOrbs");

    //The orb instance that's been spawned
    private Orb orb;

    //The progress of moving towards the target (0 to 1)
    private float t;
    //The spawn position that has been found for the orb to seek
    private Vector3 destination;

    //The spawn info with details on the spawn of the orb
    private OrbSpawnInfo spawnInfo;

    /// <summary>
    /// Subscribers run once; the list is cleared after the despawn is dispatched, so a pooled orb
    /// reused later does not call stale handlers.
    /// </summary>
    private SafeAction<OrbWrapper> onDespawned = new SafeAction<OrbWrapper>();
    /// <summary>
    /// An event that gets dispatched when the orb gets despawned. Will be cleared after dispatch
    /// </summary>
    public event Action<OrbWrapper> OnDespawned
    {
        add => onDespawned.Subscribe(value);
        remove => onDespawned.Unsubscribe(value);
    }

    //The actual speed at which it should progress
    private float TSpeed => 1.0f / spawnInfo.moveDuration;

    private OrbWrapper(Orb orb, float t, Vector3 destination, OrbSpawnInfo spawnInfo, int? orbValue = null)
    {
        this.orb = orb;
        this.t = t;
        this.destination = destination;
        this.spawnInfo = spawnInfo;

        if (orbValue != null)
            this.orb.valuePoints = orbValue.Value;

        // The wrapper is kept until the orb despawns; through this handler the owner learns when
        // to drop it from its list.
        orb.OnDespawned += HandleOrbDespawned;
    }

    private void HandleOrbDespawned()
    {
        //Inform the listeners of the despawn
        onDespawned.Invoke(this);
        onDespawned.Clear();
    }

    /// <summary>
    /// Spawn an orb with the given spawn info and position
    /// </summary>
    /// <param name="spawnInfo">The information about the spawn of the orb</param>
    /// <param name="origin">The origin of the spawn</param>
    /// <param name="orbValue">If set, overwrite the value of the orb</param>
    public static OrbWrapper SpawnOrb(OrbSpawnInfo spawnInfo, Vector3 origin, int? orbValue = null)
    {
        //Get the destination, which stays at the origin if no empty space is found
        Vector3 destination = origin;
        // Without this reset the offset would keep a value from an earlier attempt that failed.
        Vector3 positionOffset = Vector3Utility.zero;

        //Try to search for empty space with many different attempted destinations
        for (int tries = 0; tries < SearchDestinationTries; tries++)
        {
            //Get the potential destination
            Vector3 potentialDestination = spawnInfo.GetDestination(origin, 0);

            //Don't bother with searching if there's collision around the destination position because it's faster
            if (!Physics.CheckSphere(potentialDestination, SearchDestinationSize, blockOrbsMask, QueryTriggerInteraction.Collide)
                && SearchUtility.PositionCircleSearch(GetChecker(spawnInfo.orbPrefab, potentialDestination, spawnInfo.LayerMask, spawnInfo.queryTriggerInteraction),
                    SearchDestinationSize, 16, 8, out positionOffset))
            {
                //Finish
                destination = potentialDestination + positionOffset;
                // The first destination that passes both checks wins; after 8 failures the orb
                // jumps in place at the origin.
                break;
            }
        }

        // The orb starts at the origin with t at 0 and gets to the destination through Update.
        Orb resultOrb = PoolManager.Allocate(spawnInfo.orbPrefab, origin);
        return new OrbWrapper(resultOrb, 0, destination, spawnInfo, orbValue);
    }

    //The size of the area to search around the destination
    private const float SearchDestinationSize = 2;
    //The amount of tries to find an empty space around the origin
    private const int SearchDestinationTries = 8;

    /// <summary>
    /// Get a check position method for a game object
    /// </summary>
    private static Func<Vector3, bool> GetChecker(Orb prefab, Vector3 destination, LayerMask? layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        return (Vector3 p) =>
        {
            // The search passes offsets relative to the destination, so the destination is added
            // back before checking.
            return !prefab.gameObject.Check(p + destination, layerMask, queryTriggerInteraction);
        };
    }

    /// <summary>
    /// Destroys the orb
    /// </summary>
    public void Free()
    {
        PoolManager.Free(orb);
    }

    /// <summary>
    /// Updates the orb simulation given the origin
    /// </summary>
    /// <param name="origin">The origin position</param>
    public void Update(Vector3 origin)
    {
        //Only simulate if the t is less than 1
        if (t >= 1)
            return;

        // With a 0.5 second moveDuration, TSpeed is 2, so t goes from 0 to 1 in half a second of
        // frames.
        t = MathUtility.MoveTowards(t, 1, TSpeed * Time.deltaTime);
        orb.Position = spawnInfo.GetJumpPosition(origin, destination, t);

        //Update the collection status
        orb.CanBeCollected |= t >= 1;
    }

    public void Write(IWriter writer)
    {
        //Write the t
        byte packed = 0;

        // Bit 0 is set when t is exactly at an end (0 or 1), and then t itself is not written.
        bool isAtEnd = t <= 0 || t >= 1;
        packed = BooleanPacker.Set(packed, 0, isAtEnd);

        // Bit 1 tells which end it was: set means t is 1 and clear means t is 0.
        bool isAtOne = t > 0;
        packed = BooleanPacker.Set(packed, 1, isAtOne);

        writer.Write(packed);

        if (!isAtEnd)
        {
            writer.Write(t);
        }

        //Write the destination
        if (spawnInfo.HasRandomDestination)
            writer.Write(destination);

        //Write the orb
        orb.GetState(writer);
    }

    public static OrbWrapper Read(IReader reader, Vector3 origin, OrbSpawnInfo spawnInfo)
    {
        //Read the t
        byte packed = reader.ReadByte();

        float t;
        bool isAtEnd = BooleanPacker.Get(packed, 0);
        if (isAtEnd)
        {
            // Bit 1 set gives t = 1; clear gives t = 0, which matches the two packed bits from
            // Write.
            t = BooleanPacker.Get(packed, 1) ? 1 : 0;
        }
        else
        {
            t = reader.ReadSingle();
        }

        //Read the destination
        Vector3 destination;
        if (spawnInfo.HasRandomDestination)
        {
            destination = reader.ReadVector3();
        }
        else
        {
            // This has to match how GetDestination places fixed destinations, or restored orbs
            // will land somewhere else.
            destination = origin + spawnInfo.originOffset;
        }

        //Spawn the orb
        Orb orb = PoolManager.Allocate(spawnInfo.orbPrefab, spawnInfo.GetJumpPosition(origin, destination, t));

        //Read orb
        orb.SetState(reader);

        // orbValue is left out here because orb.SetState has already restored the orb's own state.
        return new OrbWrapper(orb, t, destination, spawnInfo);
    }
}
