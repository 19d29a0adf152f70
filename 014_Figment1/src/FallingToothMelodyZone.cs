/*
 * Spawns one pooled falling tooth each time the dialogue system raises the ToothFall event. It
 * cycles through the ToothNote children of this object in order, or picks one at random. The
 * chosen note decides where the tooth lands: a zone mode using the same area and player-chance
 * logic as the timed teeth zone, a point ahead of the player, a fixed world position, or by
 * default a random point in a disc around the player. The subscription is made in Start. Restoring
 * state frees every falling tooth, splintering tooth and tooth particle found in the scene.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class FallingToothMelodyZone : ActivatableStateBehaviour
{
    public FallingTooth toothPrefab;
    public FallingTeethArea[] fallingTeethAreas;
    [Tooltip("Time from tooth spawning to impact, in s")]
    public float timeToLocation;
    [Tooltip("Amount of damage to the player, if hit")]
    public int damagePerHit;
    public bool chooseRandomNote;

    /// <summary>
    /// One note per child, in child order, each read with GetComponent; Awake clamps any negative
    /// radius or fallingHeight to zero.
    /// </summary>
    ToothNote[] toothNotes;
    /// <summary>
    /// Index of the next note in sequence. It advances after every completed spawn, even when notes
    /// are chosen at random.
    /// </summary>
    int toothIndex = 0;

    protected override void Awake()
    {
        base.Awake();
        toothNotes = new ToothNote[CachedTransform.childCount];
        for (int i = 0; i < toothNotes.Length; i++)
        {
            toothNotes[i] = CachedTransform.GetChild(i).GetComponent<ToothNote>();
            if (toothNotes[i].radius < 0f)
            {
                toothNotes[i].radius = 0;
            }
            if (toothNotes[i].fallingHeight < 0f)
            {
                toothNotes[i].fallingHeight = 0f;
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        DialogueManager.Instance.AddSubscriber(SpawnTooth, DialogueEvent.ToothFall);
    }

    public void SpawnTooth()
    {
        // A disabled zone, or one with no child notes, spawns nothing and leaves the index
        // unchanged.
        if (!Enabled || toothNotes.Length == 0)
        {
            return;
        }
        var tooth = PoolManager.Allocate(toothPrefab.gameObject).GetComponent<FallingTooth>();
        tooth.TimeToLocation = timeToLocation;
        tooth.Damage = damagePerHit;

        Vector3 fallingPosition, fallingDestination;

        ToothNote toothNote;

        if (chooseRandomNote)
        {
            toothNote = toothNotes[Random.Range(0, toothNotes.Length)];
        }
        else
        {
            toothNote = toothNotes[toothIndex];
        }

        Vector3 fallingOffset = new Vector3(0, toothNote.fallingHeight, 0);

        switch (toothNote.fallMode)
        {
            case FallMode.Zone:
                // Uses the same percentage rule as the timed zone: a chanceOfHittingPlayer of 25
                // targets the player whenever Random.Range(0, 100) comes out below 25.
                int weight = toothNote.chanceOfHittingPlayer;
                if (weight != 0 && Random.Range(0, 100) < weight)
                {
                    // Save performance by reusing the player range search
                    if (GetAreaNearPlayer(out var area))
                    {
                        // Reached when the player is inside an active area, so the tooth lands on
                        // the player. Otherwise the nearest area is used, and with no active areas
                        // the tooth is freed and the index does not advance.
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
                        fallingPosition = new Vector3(fallingDestination.x, fallingDestination.y + toothNote.fallingHeight, fallingDestination.z);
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
                    fallingPosition = new Vector3(fallingDestination.x, fallingDestination.y + toothNote.fallingHeight, fallingDestination.z);
                }
                break;

            case FallMode.PlayerDirection:
                // Lands offset units along the player's facing at the player's height; an offset
                // of 3 puts it three units in front.
                var direction = PlayerManager.Transform.forward * toothNote.offset;
                fallingDestination = PlayerManager.Transform.position + direction;
                fallingPosition = fallingDestination + fallingOffset;
                break;

            case FallMode.StaticLocation:
                // staticLocation is used directly as a world position.
                fallingDestination = toothNote.staticLocation;
                fallingPosition = fallingDestination + fallingOffset;
                break;

            default:
                // Any other mode lands within toothNote.radius of the player on the horizontal
                // plane, at the player's height.
                fallingDestination = GetRandomFallingLocation(toothNote);
                fallingPosition = fallingDestination + fallingOffset;
                break;
        }

        tooth.CachedTransform.position = fallingPosition;
        tooth.StartingPosition = fallingPosition;
        tooth.FallingDestination = fallingDestination;

        // Wraps to 0 after the last note, so four notes play 0, 1, 2, 3, 0 in sequence mode.
        toothIndex++;

        if (toothIndex > toothNotes.Length - 1)
        {
            toothIndex = 0;
        }
    }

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

    private System.Collections.Generic.List<FallingTeethArea> GetActiveAreas()
    {
        var activeAreas = new System.Collections.Generic.List<FallingTeethArea>();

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
    /// This version never snaps to the NavMesh, and it always returns true.
    /// </summary>
    private bool GetRandomFallingLocation(FallingTeethArea area, out Vector3 location)
    {
        var circleOffset = Random.insideUnitCircle * area.fallRadius;
        var groundPoint = new Vector3(area.CachedTransform.position.x + circleOffset.x, area.CachedTransform.position.y, area.CachedTransform.position.z + circleOffset.y);

        location = groundPoint;
        return true;
    }

    private Vector3 GetRandomFallingLocation(ToothNote toothNote)
    {
        var circleOffset = Random.insideUnitCircle * toothNote.radius;
        var groundPoint = new Vector3(PlayerManager.Transform.position.x + circleOffset.x, PlayerManager.Transform.position.y, PlayerManager.Transform.position.z + circleOffset.y);
        return groundPoint;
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

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
    }

    /// <summary>
    /// After the base restore, every FallingTooth, SplinteringTooth, FallingToothDisappearParticle
    /// and FallingToothImpactParticle found in the scene is freed, including ones spawned by other
    /// zones. FindObjectsOfType returns only active objects, so inactive pooled instances are left
    /// alone.
    /// </summary>
    public override void SetState(IReader reader)
    {
        base.SetState(reader);
        foreach (var tooth in FindObjectsOfType<FallingTooth>())
        {
            if (tooth != null)
            {
                PoolManager.Free(tooth);
            }
        }

        foreach (var splinteringTooth in FindObjectsOfType<SplinteringTooth>())
        {
            if (splinteringTooth != null)
            {
                PoolManager.Free(splinteringTooth);
            }
        }

        foreach (var disappearParticle in FindObjectsOfType<FallingToothDisappearParticle>())
        {
            if (disappearParticle != null)
            {
                PoolManager.Free(disappearParticle);
            }
        }

        foreach (var impact in FindObjectsOfType<FallingToothImpactParticle>())
        {
            if (impact != null)
            {
                PoolManager.Free(impact);
            }
        }
    }

}
