/*
 * Damages the player while they stay in the wave's trigger, unless a box cast from behind any
 * blocker, along the travel direction, hits the mask layers, which counts as shelter. Setup sizes
 * the trigger from the wave data and stores the blockers, scales and damage.
 */
using System;

using UnityEngine;

using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class DarknessColliders : MonoBehaviour
{
    private const float BLOCKER_SIZE = 2f, COLLIDER_CAST_DISTANCE = 80f, COLLIDER_SIZE_REDUCTION = 0.2f;

    public Transform[] blockers;
    public BoxCollider collider;
    public ColliderEvents colliderEvents;
    public LayerMask mask;
    [Range(0.01f, 1f)]
    public float damageTickSpeed = 0.35f;

    /// <summary>
    /// Static, so one damage cooldown is shared by every instance. It advances only when damage is
    /// actually dealt.
    /// </summary>
    private static float lastTick = 0f;
    private float[] blockerScales;
    private Vector3 direction;
    private int damage = 1;
    private bool initialized = false;

    private void Reset()
    {
        collider = GetComponentInChildren<BoxCollider>();
    }

    private void Start()
    {
        colliderEvents.TriggerStay += HandleTriggerStay;
    }

    public void Setup(Vector3 direction, DarknessSpawner.DarknessData data)
    {
        this.direction = direction;
        blockers = data.blockers;
        blockerScales = data.blockerScales;
        damage = data.damage;

        // Missing scales default to 1 for each blocker.
        if (blockerScales == null)
        {
            blockerScales = new float[blockers.Length];
            for (int i = 0; i < blockers.Length; i++)
            {
                blockerScales[i] = 1f;
            }
        }

        collider.size = new Vector3(data.size.x, 1f, data.size.y);

        float colliderZ = collider.size.z / 2f;
        // Mathf.Lerp clamps its factor, so the forward offset grows with depth up to 16 units. For
        // example, size.y 8 gives a half depth of 4 times 0.5, an offset of 2.
        colliderZ = Mathf.Lerp(0f, colliderZ, data.size.y / 16);
        collider.center = Vector3Utility.forward * colliderZ;

        initialized = true;
    }

    public void Free()
    {
        initialized = false;
    }

    public void HurtPlayer()
    {
        if (Time.time > lastTick + damageTickSpeed)
        {
            bool blocked = false;
            for (int i = 0; i < blockers.Length; i++)
            {
                if (blockers[i] == null) continue;

                // With a scale of 1 the box is 1.8 wide. It is cast with horizontal half extents
                // of 0.9 and a Y extent of 100, starting 1.8 units behind the blocker.
                float blockerSize = BLOCKER_SIZE * blockerScales[i] - COLLIDER_SIZE_REDUCTION;
                Vector3 size = (Vector3Utility.one * blockerSize * 0.5f).ReplaceY(100f);
                Vector3 pos = blockers[i].position - direction * blockerSize;

                if (Physics.BoxCast(pos, size, direction, QuaternionUtility.identity, COLLIDER_CAST_DISTANCE, mask))
                {
                    blocked = true;
                    break;
                }
            }

            if (!blocked)
            {
                PlayerManager.Health.Hit(damage, DamageType.Darkness, bypassEvent: true);
                lastTick = Time.time;
            }
        }
    }

    public void HandleTriggerStay(ColliderEvents trigger, Collider collider)
    {
        if (PlayerManager.IsPlayer(collider))
        {
            HurtPlayer();
        }
    }

    public void SetState(IReader reader) { }
    public void GetState(IWriter writer) { }
}
