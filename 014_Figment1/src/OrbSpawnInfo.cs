using System;
using UnityEngine;
using UnityEngine.AI;
using ZaldeLix.Utility;

/// <summary>
///     Info for spawning an <see cref="Orb" />.
/// </summary>
[Serializable]
public sealed class OrbSpawnInfo
{
    /// <summary>
    ///     The offset from the Orb Spawn Pingable this orb will use as the destination.
    /// </summary>
    [Header("Curve")]
    [Tooltip("The offset from the Orb Spawn Pingable this orb will use as the destination.")]
    public Vector3 originOffset = new Vector3(0, 0, 1);
    /// <summary>
    ///     The height of the spawn curve. Watch the gizmo the observe the effect.
    /// </summary>
    [Tooltip("The height of the spawn curve. Watch the gizmo the observe the effect.")]
    public float height = 0.5f;

    /// <summary>
    ///     The orb to spawn.
    /// </summary>
    [Header("Orb")]
    [Tooltip("The orb to spawn.")]
    public Orb orbPrefab;
    /// <summary>
    ///     Maximum distance from the destination the orb can spawn at.
    /// </summary>
    [Tooltip("Maximum distance from the destination the orb can spawn at.")]
    public float randomRadius;

    /// <summary>
    ///     The interpolation used to move through the curve when spawning.
    /// </summary>
    [Header("Movement")]
    [Tooltip("The interpolation used to move through the curve when spawning.")]
    public ExtendedCurve moveInterpolation;
    /// <summary>
    ///     The duration in seconds for this orb to spawn.
    /// </summary>
    [Tooltip("The duration in seconds for this orb to spawn.")]
    public float moveDuration;
    
    /// <summary>
    ///     Use collision between triggers. Includes the triggers of the object and the triggers in the world.
    /// </summary>
    [Header("Spawn Collision Info")]
    [Tooltip("Use collision between triggers. Includes the triggers of the object and the triggers in the world.")]
    public QueryTriggerInteraction queryTriggerInteraction;
    /// <summary>
    ///     If true, overrides the layermask of the object when checking for spawn collisions.
    /// </summary>
    [Tooltip("If true, overrides the layermask of the object when checking for spawn collisions.")]
    public bool overrideSpawnLayermask;
    /// <summary>
    ///     The overriden layermask to use for spawn collision checking.
    /// </summary>
    [Tooltip("The overriden layermask to use for spawn collision checking.")]
    public LayerMask spawnLayerMask;
    /// <summary>
    ///     Gets the spawn layermask.
    ///     <para>Defaults to null, representing "object" value.</para>
    /// </summary>
    public LayerMask? LayerMask
    {
        get
        {
            if(overrideSpawnLayermask)
            {
                return spawnLayerMask;
            }
            return null;
        }
    }

    /// <summary>
    ///     Copies this instance.
    /// </summary>
    public OrbSpawnInfo Copy()
    {
        // Copy leaves out the collision settings (trigger query, layer mask override and mask), so
        // copies fall back to their defaults.
        return new OrbSpawnInfo()
        {
            orbPrefab = orbPrefab,
            originOffset = originOffset,
            height = height,
            randomRadius = randomRadius,
            moveInterpolation = moveInterpolation,
            moveDuration = moveDuration,
        };
    }
    /// <summary>
    ///     Wether or not this has a random destination.
    /// </summary>
    public bool HasRandomDestination
    {
        // Zero or negative radius means the destination is the fixed offset only; OnValidate
        // clamps the radius to zero or more.
        get { return randomRadius > 0; }
    }

    /// <summary>
    ///     Gets the destination.
    ///     <para> Origin is used as the center. </para>
    /// </summary>
    /// <param name="origin">Center of the probable orb destinations.</param>
    /// <param name="seed">The seed to guarantee the destinations to be the same each time (obvious) </param>
    public Vector3 GetDestination(Vector3 origin, int seed = 0)
    {
        Vector3 result = origin + originOffset;

        NavMeshHit hit;

        if (HasRandomDestination)
        {
            // sandbox setup.
            var state = UnityEngine.Random.state;
            // A seed of 0 means unseeded: the current global random sequence is used and moved
            // forward.
            if (seed != 0)
                UnityEngine.Random.InitState(seed);

            // The random offset lies in the horizontal plane only, up to randomRadius from the
            // offset point.
            Vector2 insideUnitCircle = UnityEngine.Random.insideUnitCircle * randomRadius;
            result += new Vector3(insideUnitCircle.x, 0, insideUnitCircle.y);

            // sandbox breakdown.
            if (seed != 0)
                UnityEngine.Random.state = state;
        }
        // what if failed, should orbs be allowed to spawn outside of navmesh surfaces? - YES.
        if (NavMesh.SamplePosition(result, out hit, Mathf.Infinity, NavMesh.AllAreas))
            return hit.position;

        return result;
    }

    public void OnValidate()
    {
        // A negative height or radius is clamped up to zero.
        height = Mathf.Clamp(height, 0f, float.MaxValue);
        randomRadius = Mathf.Clamp(randomRadius, 0f, float.MaxValue);
    }

    public OrbWrapper SpawnOrb(Vector3 origin)
    {
        return OrbWrapper.SpawnOrb(this, origin, null);
    }
    /// <summary>
    /// This overload passes an explicit value; the other passes null.
    /// </summary>
    public OrbWrapper SpawnOrb(Vector3 origin, int orbValue)
    {
        return OrbWrapper.SpawnOrb(this, origin, orbValue);
    }

    public void PreAllocate(int count = 1)
    {
        PoolManager.PreAllocate(this.orbPrefab, count);
    }
    /// <summary>
    ///     Gets the current jump position.
    /// </summary>
    public Vector3 GetJumpPosition(Vector3 origin, Vector3 destination, float t)
    {
        // t is eased through moveInterpolation before the arc between origin and destination is
        // evaluated.
        return Jump.JumpLerp(origin, destination, height, moveInterpolation.Get(t));
    }
}
