/*
 * While enabled, spawns pooled falling teeth at random intervals up to a cap, and lands each one
 * either on the player or on a random point in one of its active areas. Update checks the
 * live-teeth count and the time since the last spawn. SpawnTooth then allocates a tooth, picks a
 * destination with a start point fallingHeight above it, and subscribes to its landing callback.
 * That callback removes the tooth from the tracked set once it lands or hits the player, freeing a
 * slot under the cap. Awake clamps negative tuning values to zero.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using UnityEngine;

public sealed class FallingTeethZone : ActivatableStateBehaviour
{
    [Tooltip("Target prefab to use for teeth spawning")]
    public FallingTooth toothPrefab;
    [Tooltip("The areas where teeth may fall for this zone")]
    public FallingTeethArea[] fallingTeethAreas;
    [Range(0, 100)]
    [Tooltip("Chance, in percent, that a given tooth will target the players' location")]
    public int chanceOfHittingPlayer;
    [Tooltip("Time from tooth spawning to impact, in seconds")]
    public float timeToLocation;
    [Tooltip("Falling height for teeth within this zone, in meters")]
    public float fallingHeight;
    [Tooltip("Maximum number of teeth that can exist at a time")]
    public int maxSimultaneousTeeth;
    [Tooltip("Minimum delay, in seconds, between teeth falling")]
    public float minimumDelayBetweenTeeth;
    [Tooltip("Maximum delay, in seconds, between teeth falling")]
    public float maximumDelayBetweenTeeth;
    [Tooltip("Amount of damge to the player, if hit")]
    public int damagePerHit;
    [Tooltip("Snap allowed hit points to the NavMesh")]
    public bool snapToNavMesh;

    /// <summary>
    /// Teeth currently in flight; its count is compared with maxSimultaneousTeeth to hold back
    /// spawns.
    /// </summary>
    private HashSet<FallingTooth> fallingTeeth;

    private float lastSpawnTime;
    /// <summary>
    /// Starts at 0, so the first tooth can spawn on the first enabled frame. After that it holds a
    /// fresh random delay between the minimum and maximum.
    /// </summary>
    private float currentDelay;
    private Vector3 fallingOffset;

    protected override void Awake()
    {
        base.Awake();
        fallingTeeth = new HashSet<FallingTooth>();

        if (fallingTeethAreas == null)
        {
            fallingTeethAreas = new FallingTeethArea[0];
        }

        if (timeToLocation < 0)
        {
            timeToLocation = 0;
        }

        if (maxSimultaneousTeeth < 0)
        {
            maxSimultaneousTeeth = 0;
        }

        if (minimumDelayBetweenTeeth < 0)
        {
            minimumDelayBetweenTeeth = 0;
        }

        if (maximumDelayBetweenTeeth < 0)
        {
            maximumDelayBetweenTeeth = 0;
        }

        if (fallingHeight < 0)
        {
            fallingHeight = 0;
        }
        // Vertical offset cached once, used when a tooth targets the player directly.
        fallingOffset = new Vector3(0, fallingHeight, 0);
    }

    protected override void Start()
    {
        base.Start();
        // Fills the pool with as many tooth instances as can be alive at once.
        PoolManager.PreAllocate(toothPrefab.gameObject, maxSimultaneousTeeth);
    }

    private void Update()
    {
        if (!Enabled)
        {
            return;
        }

        // With minimum 0.5 and maximum 1.5, suppose the delay drawn is 1.2 s: the next tooth
        // spawns once more than 1.2 s has passed, and only while fewer than maxSimultaneousTeeth
        // are tracked.
        if (fallingTeeth.Count < maxSimultaneousTeeth && Time.time - lastSpawnTime > currentDelay)
        {
            SpawnTooth();
            currentDelay = Random.Range(minimumDelayBetweenTeeth, maximumDelayBetweenTeeth);
            lastSpawnTime = Time.time;
        }
    }

    private void SpawnTooth()
    {
        var tooth = PoolManager.Allocate(toothPrefab.gameObject).GetComponent<FallingTooth>();
        tooth.TimeToLocation = timeToLocation;
        tooth.Damage = damagePerHit;

        Vector3 fallingPosition, fallingDestination;
        int weight = chanceOfHittingPlayer;

        // chanceOfHittingPlayer is a percentage. Random.Range(0, 100) yields 0 to 99, so a value
        // of 30 targets the player on 30 of 100 draws, 0 never does and 100 always does.
        if (weight != 0 && Random.Range(0, 100) < weight)
        {
            // Save performance by reusing the player range search
            if (GetAreaNearPlayer(out var area))
            {
                // Reached when the player stands inside an active area, so the tooth lands on the
                // player's exact position. If the player is outside every area it falls on a
                // random point in the nearest area instead; if no areas are active the tooth goes
                // back to the pool.
                fallingPosition = PlayerManager.Transform.position + fallingOffset;
                fallingDestination = PlayerManager.Transform.position;
            }
            else
            {
                if (area == null)
                {
                    PoolManager.Free(tooth);
                    return;
                }
                GetRandomFallingLocation(area, out fallingDestination);
                fallingPosition = new Vector3(fallingDestination.x, fallingDestination.y + fallingHeight, fallingDestination.z);
            }
        }
        else
        {
            var randomArea = GetRandomArea();
            if (randomArea == null)
            {
                PoolManager.Free(tooth);
                return;
            }
            GetRandomFallingLocation(randomArea, out fallingDestination);
            fallingPosition = new Vector3(fallingDestination.x, fallingDestination.y + fallingHeight, fallingDestination.z);
        }

        // The transform and StartingPosition are both set, so the tooth's interpolation begins
        // where it is first drawn.
        tooth.CachedTransform.position = fallingPosition;
        tooth.StartingPosition = fallingPosition;
        tooth.FallingDestination = fallingDestination;
        // The tooth clears its subscribers in Free, so each pooled reuse needs this fresh
        // subscription.
        tooth.OnDestinationReached += ToothDestinationReached;
        fallingTeeth.Add(tooth);
    }

    private void ToothDestinationReached(FallingTooth tooth)
    {
        fallingTeeth.Remove(tooth);
    }

    private List<FallingTeethArea> GetActiveAreas()
    {
        var activeAreas = new List<FallingTeethArea>();

        for (int i = 0; i < fallingTeethAreas.Length; i++)
        {
            if (fallingTeethAreas[i] != null && fallingTeethAreas[i].enabled)
            {
                activeAreas.Add(fallingTeethAreas[i]);
            }
        }

        return activeAreas;
    }

    /// <summary>
    /// Walks the active areas in order and returns true for the first whose horizontal distance to
    /// the player is under its radius. Otherwise it returns false with the horizontally nearest
    /// area, or with null when none are active. Only x and z are compared, so height differences
    /// are ignored.
    /// </summary>
    private bool GetAreaNearPlayer(out FallingTeethArea area)
    {
        float closestDistanceSqr = float.MaxValue;
        FallingTeethArea closestArea = null;

        foreach (var teethArea in GetActiveAreas())
        {
            var playerPos = PlayerManager.Position.xz();
            var directionToTarget = teethArea.CachedTransform.position.xz() - playerPos;
            float distanceSqr = directionToTarget.sqrMagnitude;
            if (distanceSqr < closestDistanceSqr)
            {
                closestDistanceSqr = distanceSqr;
                closestArea = teethArea;
            }

            if (distanceSqr < teethArea.fallRadius * teethArea.fallRadius)
            {
                area = teethArea;
                return true;
            }
        }

        area = closestArea;
        return false;
    }

    private FallingTeethArea GetRandomArea()
    {
        var activeAreas = GetActiveAreas();
        if (activeAreas.Count == 0)
        {
            return null;
        }
        return activeAreas[Random.Range(0, activeAreas.Count)];
    }

    /// <summary>
    /// Picks a uniform point in the area's disc at the area's height, moving it to the nearest
    /// NavMesh position when snapToNavMesh is set; it always returns true.
    /// </summary>
    private bool GetRandomFallingLocation(FallingTeethArea area, out Vector3 location)
    {
        var circleOffset = Random.insideUnitCircle * area.fallRadius;
        var groundPoint = new Vector3(area.CachedTransform.position.x + circleOffset.x, area.CachedTransform.position.y, area.CachedTransform.position.z + circleOffset.y);

        if (snapToNavMesh)
        {
            groundPoint = NavMeshUtility.GetClosestPosition(groundPoint);
        }

        location = groundPoint;
        return true;
    }

    /// <summary>
    /// Nothing extra happens on enable changes, because Update reads Enabled directly every frame.
    /// </summary>
    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
    }
}
