/*
 * Switches the spider between no collision, an agent capsule, a solid projectile sphere and a
 * trigger projectile sphere, and answers ground and placement queries for the active setup. A mode
 * is requested through ColliderMode and applied by SafeUpdateColliderMode, either at once or on a
 * later FixedUpdate once the spider fits where it stands. Initialize caches the layer masks and
 * the agent capsule; Awake runs it, and the AgentCapsule getter reruns it when the capsule is not
 * built yet.
 */
using System;

using ZaldeLix;
using ZaldeLix.State;
using ZaldeLix.Utility;

using UnityEngine;

public sealed class SpiderCollider : MonoBehaviour
{
    private const float PHYSICS_HEIGHT_OFFSET = 0.01f;
    private const string AGENT_LAYER_NAME = "Agent";
    private const string PLAYER_LAYER_NAME = "Player";

    public Action<Collider> OnTriggerEntered;
    public Action<Collision> OnCollisionEntered;

    public Rigidbody rigidbody;
    public CapsuleCollider agentCollider;
    public SphereCollider projectileCollider;
    public PushSphere pushBack;

    [NonSerialized] private int agentColliderMask;
    [NonSerialized] private int projectileColliderMask;
    [NonSerialized] private int agentMask;
    [NonSerialized] private int playerMask;

    /// <summary>
    /// currentColliderMode is what the colliders are set to; nextColliderMode is the requested mode
    /// that SafeUpdateColliderMode keeps trying to apply.
    /// </summary>
    public SpiderColliderMode currentColliderMode;
    public SpiderColliderMode nextColliderMode;

    public int AgentMask => agentMask;
    public int PlayerMask => playerMask;
    public int AgentColliderMask => agentColliderMask;
    public int ProjectileColliderMask => projectileColliderMask;

    public Bounds Bounds => ActiveCollider.bounds;
    public Collider ActiveCollider => ColliderMode switch {
        SpiderColliderMode.Projectile or SpiderColliderMode.ProjectileTrigger => projectileCollider,
        _ => agentCollider,
    };

    /// <summary>
    /// Mask of the applied mode; it is zero in NoCollision, so queries that use it then hit
    /// nothing.
    /// </summary>
    public int Mask => MaskForMode(ColliderMode);

    public float Radius => ColliderMode switch {
        SpiderColliderMode.Projectile or SpiderColliderMode.ProjectileTrigger => projectileCollider.radius,
        _ => agentCollider.radius,
    };

    /// <summary>
    /// Reading gives the applied mode, which can lag a set value while the spider does not fit;
    /// setting records the request and tries to apply it at once.
    /// </summary>
    public SpiderColliderMode ColliderMode {
        get => currentColliderMode;
        set {
            nextColliderMode = value;
            SafeUpdateColliderMode();
        }
    }

    private bool initialized;

    private Capsule agentCapsule;

    /// <summary>
    /// A zero radius marks the capsule as not built yet, so a read before Initialize has run builds
    /// it first.
    /// </summary>
    public Capsule AgentCapsule {
        get {
            if (agentCapsule.Radius == 0f) {
                Initialize(true);
            }
            return agentCapsule;
        }
        set => agentCapsule = value;
    }

    /// <summary>
    /// force rebuilds the cached masks and capsule even after a first run.
    /// </summary>
    public void Initialize(bool force = false) {
        if (!initialized || force) {
            initialized = true;
            agentMask = (1 << LayerMask.NameToLayer(AGENT_LAYER_NAME));
            playerMask = (1 << LayerMask.NameToLayer(PLAYER_LAYER_NAME));
            agentColliderMask = LayerUtility.LayerToMask(agentCollider.gameObject.layer);
            projectileColliderMask = LayerUtility.LayerToMask(projectileCollider.gameObject.layer);
            AgentCapsule = new Capsule(
                agentCollider.center,
                agentCollider.height,
                agentCollider.radius
            );
        }
    }

    private void Awake() {
        Initialize();
    }

    private void FixedUpdate() {
        SafeUpdateColliderMode();
    }

    private void OnTriggerEnter(Collider collider) {
        OnTriggerEntered?.Invoke(collider);
    }

    private void OnCollisionEnter(Collision collision) {
        OnCollisionEntered?.Invoke(collision);
    }

    /// <summary>
    /// Entering a colliding mode from NoCollision or ProjectileTrigger is held back while the
    /// spider would overlap something on the target mode's mask; for example, a request for Agent
    /// while overlapping a wall stays pending and is retried in FixedUpdate. Every other change
    /// applies at once.
    /// </summary>
    private void SafeUpdateColliderMode() {
        if (currentColliderMode == nextColliderMode) {
            return;
        }
        switch (nextColliderMode) {
            case SpiderColliderMode.Agent:
            case SpiderColliderMode.Projectile:
            case SpiderColliderMode.ProjectileTrigger:
                if (currentColliderMode is SpiderColliderMode.NoCollision or SpiderColliderMode.ProjectileTrigger && !CanFitAtPosition(rigidbody.position, MaskForMode(nextColliderMode))) {
                    return;
                }
                SetColliderMode(nextColliderMode);
                return;
            default:
                SetColliderMode(nextColliderMode);
                return;
        }
    }

    /// <summary>
    /// ProjectileTrigger clears the player layer bits from the projectile mask; NoCollision and any
    /// other value give 0.
    /// </summary>
    private int MaskForMode(SpiderColliderMode mode) => mode switch {
        SpiderColliderMode.ProjectileTrigger => projectileColliderMask & ~playerMask,
        SpiderColliderMode.Projectile => projectileColliderMask,
        SpiderColliderMode.Agent => agentColliderMask,
        _ => 0,
    };

    /// <summary>
    /// Applies a mode without a fit check; CanFitAtPosition also uses it to switch colliders off
    /// and back, which leaves nextColliderMode untouched.
    /// </summary>
    private void SetColliderMode(SpiderColliderMode colliderMode) {
        currentColliderMode = colliderMode;
        switch (colliderMode) {
            case SpiderColliderMode.NoCollision:
                agentCollider.enabled = false;
                projectileCollider.enabled = false;
                pushBack.Active = false;
                return;
            case SpiderColliderMode.Agent:
                projectileCollider.enabled = false;
                agentCollider.enabled = true;
                pushBack.Active = true;
                return;
            case SpiderColliderMode.ProjectileTrigger:
                projectileCollider.isTrigger = true;
                agentCollider.enabled = false;
                projectileCollider.enabled = true;
                pushBack.Active = true;
                return;
            case SpiderColliderMode.Projectile:
                projectileCollider.isTrigger = false;
                agentCollider.enabled = false;
                projectileCollider.enabled = true;
                pushBack.Active = true;
                return;
        }
    }

    public bool IsGroundBeneath(Vector3 position) {
        return Physics.Raycast(position.AddY(PHYSICS_HEIGHT_OFFSET), Vector3Utility.down, float.PositiveInfinity, Mask, QueryTriggerInteraction.Ignore);
    }

    public bool CanFitAtPosition(Vector3 position) {
        return CanFitAtPosition(position, Mask);
    }

    /// <summary>
    /// All own colliders and the push sphere are off during the test so the capsule does not hit
    /// the spider itself, and the previous mode is restored afterwards. The agent collider's offset
    /// from this transform places the capsule where it would be with the spider standing at
    /// position.
    /// </summary>
    public bool CanFitAtPosition(Vector3 position, int mask) {
        SpiderColliderMode previousColliderMode = currentColliderMode;
        SetColliderMode(SpiderColliderMode.NoCollision);

        bool result = !AgentCapsule.CheckCapsule(
            agentCollider.transform.position - transform.position + position + new Vector3(0f, PHYSICS_HEIGHT_OFFSET, 0f),
            mask
        );

        SetColliderMode(previousColliderMode);
        return result;
    }

    public bool GroundSpherePosition(Vector3 position, out Vector3 groundedPosition, int mask) {
        return GroundSpherePosition(position, out groundedPosition, out _, mask);
    }

    /// <summary>
    /// Sweeps a sphere of the capsule radius down from half the capsule height above position and
    /// returns the sphere's lowest point at contact; origin y 1.01, hit distance 0.5 and radius 0.3
    /// give y 0.21.
    /// </summary>
    public bool GroundSpherePosition(Vector3 position, out Vector3 groundedPosition, out RaycastHit hitInfo, int mask) {
        position = position.AddY(PHYSICS_HEIGHT_OFFSET);
        groundedPosition = default;
        Vector3 origin = position.AddY(AgentCapsule.Height * 0.5f);
        if (Physics.SphereCast(origin, AgentCapsule.Radius, Vector3Utility.down, out hitInfo, float.PositiveInfinity, mask, QueryTriggerInteraction.Ignore)) {
            groundedPosition = origin.AddY(-hitInfo.distance - AgentCapsule.Radius);
            return true;
        }
        return false;
    }

    public bool GroundPosition(Vector3 position, out RaycastHit hitInfo) {
        return GroundPosition(position, out _, out hitInfo, Mask);
    }

    public bool GroundPosition(Vector3 position, out RaycastHit hitInfo, int mask) {
        return GroundPosition(position, out _, out hitInfo, mask);
    }

    /// <summary>
    /// Casts from position offset by the capsule's Point2, with the agent layer removed so other
    /// agents are not taken as ground.
    /// </summary>
    public bool GroundPosition(Vector3 position, out Vector3 groundedPosition, out RaycastHit hitInfo, int mask) {
        position = position.AddY(PHYSICS_HEIGHT_OFFSET);
        groundedPosition = default;
        if (Physics.Raycast(position + AgentCapsule.Point2, Vector3Utility.down, out hitInfo, float.PositiveInfinity, mask & ~agentMask, QueryTriggerInteraction.Ignore)) {
            groundedPosition = hitInfo.point;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the mode byte and then the push sphere state, the order GetState writes them; the mode
    /// goes through the ColliderMode setter, so it may stay pending if the spider does not fit.
    /// </summary>
    public void SetState(IReader reader) {
        ColliderMode = (SpiderColliderMode)reader.ReadByte();
        pushBack.SetState(reader);
    }

    public void GetState(IWriter writer) {
        writer.WriteByte((int)ColliderMode);
        pushBack.GetState(writer);
    }
}
