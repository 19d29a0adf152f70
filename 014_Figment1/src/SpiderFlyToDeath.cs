/*
 * Throws the spider along a jump arc in a given direction until it reaches the end or hits
 * something other than the player, then hides it and raises OnDone. Fly sets up the arc,
 * FixedUpdate advances it through HandleFlying, and Explode ends it; explosion particles spawn
 * only on a collision. GetState and SetState save and restore an arc in progress.
 */
using System;

using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

using UnityEngine;

public sealed class SpiderFlyToDeath : MonoBehaviour
{
    public ControlledTransform controlledTransform;
    public SphereCollider projectileCollider;
    public LayerMask layerMask;

    [Header("Movement")]
    public ExtendedCurve jumpMoveInterpolation;
    public float jumpMoveSpeed;
    public float jumpHeight;
    public float jumpFlatDistance;
    public ParticleSystem movementParticles;

    [Header("Explosion")]
    public OneShotParticles explosionParticlesPrefab;
    public ControlledAudioSource explosionSound;

    private Spider spider;

    private SafeAction onDone = new SafeAction();
    private FlyToDeathState state;
    private float jumpT;
    private Vector3 jumpOrigin;
    private Vector3 jumpDestination;
    private float normalizedJumpMoveSpeed;

    public event Action OnDone {
        add => onDone.Subscribe(value);
        remove => onDone.Unsubscribe(value);
    }

    private void Awake() {
        spider = GetComponentInChildren<Spider>(true);
        // Overwrites any inspector value with the projectile collider's own layer, which the
        // landing check uses.
        layerMask = LayerUtility.LayerToMask(projectileCollider.gameObject.layer);
    }

    private void Start() {
        // Prepares the pool for the explosion prefab that OnCollisionEnter allocates.
        PoolManager.PreAllocate(explosionParticlesPrefab);
    }

    private void FixedUpdate() {
        HandleState();
    }

    /// <summary>
    /// The destination lies jumpFlatDistance away along the flat direction; if no ground is under
    /// it, the destination is moved 10 units lower.
    /// </summary>
    public void Fly(Vector2 direction) {
        Vector3 movement = new Vector3(direction.x, 0f, direction.y).normalized;
        jumpT = 0f;
        jumpOrigin = controlledTransform.Position;
        jumpDestination = jumpOrigin + movement * jumpFlatDistance;
        if (!GetGroundedPosition(jumpDestination, out Vector3 _)) {
            jumpDestination += new Vector3(0f, -10f, 0f);
        }
        normalizedJumpMoveSpeed = GetNormalizedJumpMoveSpeed();
        SetStateImmediate(FlyToDeathState.Flying);
    }

    /// <summary>
    /// Turns world speed into progress per second along the arc; jumpMoveSpeed 4 over an arc 8 long
    /// gives 0.5, so the flight lasts two seconds.
    /// </summary>
    private float GetNormalizedJumpMoveSpeed() {
        return jumpMoveSpeed / GetJumpDistance(jumpOrigin, jumpDestination, jumpHeight);
    }

    /// <summary>
    /// Approximates the arc length by ten straight segments between samples of the jump curve.
    /// </summary>
    private static float GetJumpDistance(Vector3 origin, Vector3 destination, float height) {
        float result = 0f;
        Vector3 previous = Jump.JumpLerp(origin, destination, height, 0f);
        const int RESOLUTION = 10;
        for (int i = 1; i <= RESOLUTION; i++) {
            Vector3 current = Jump.JumpLerp(origin, destination, height, i * 0.1f);
            result += Vector3.Distance(current, previous);
            previous = current;
        }
        return result;
    }

    /// <summary>
    /// Starts the sphere with its bottom just above origin, so ground at origin's height still
    /// counts as a hit.
    /// </summary>
    private bool GetGroundedPosition(Vector3 origin, out Vector3 position) {
        position = default;
        const float OFFSET = 0.01f;
        float radius = projectileCollider.radius;
        if (Physics.SphereCast(origin + new Vector3(0f, radius + OFFSET, 0f), radius, Vector3Utility.down, out RaycastHit hit, float.PositiveInfinity, layerMask, QueryTriggerInteraction.Ignore)) {
            position = hit.point;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ends the flight whether it reached the arc end or collided: hides the spider and raises
    /// OnDone through the state change.
    /// </summary>
    private void Explode() {
        projectileCollider.enabled = false;
        spider.SetOpacity(0f);
        movementParticles.SafeStop();
        SetStateImmediate(FlyToDeathState.None);
    }

    private void SetStateImmediate(FlyToDeathState state) {
        this.state = state;
        switch (state) {
            case FlyToDeathState.None:
                onDone.Invoke();
                return;
            case FlyToDeathState.Flying:
                projectileCollider.enabled = true;
                movementParticles.SafePlay();
                return;
        }
    }

    private void HandleState() {
        switch (state) {
            case FlyToDeathState.Flying:
                HandleFlying();
                return;
        }
    }

    /// <summary>
    /// Moves by the change between two arc samples rather than to the arc point itself, so other
    /// displacement of the transform is kept. In FixedUpdate, Time.deltaTime is the fixed step.
    /// </summary>
    private void HandleFlying() {
        Vector3 previousPosition = Jump.JumpLerp(jumpOrigin, jumpDestination, jumpHeight, jumpT);
        jumpT = Mathf.MoveTowards(jumpT, 1f, normalizedJumpMoveSpeed * Time.deltaTime);
        Vector3 change = Jump.JumpLerp(jumpOrigin, jumpDestination, jumpHeight, jumpT) - previousPosition;
        controlledTransform.Position += change;
        if (jumpT >= 1f) {
            Explode();
        }
    }

    private void OnCollisionEnter(Collision collision) {
        if (state == FlyToDeathState.Flying && !PlayerManager.IsPlayer(collision.transform)) {
            OneShotParticles explosionParticles = PoolManager.Allocate<OneShotParticles>(explosionParticlesPrefab, true, collision.contacts.GetPosition());
            // The extra rotation maps the particles' up axis onto the contact normal.
            explosionParticles.Rotation = Quaternion.LookRotation(collision.contacts.GetNormal()) * Quaternion.FromToRotation(Vector3Utility.up, Vector3Utility.forward);
            explosionParticles.Play();
            Explode();
        }
    }

    /// <summary>
    /// Writes the state, then the arc only while flying, then the sound state if a sound is set;
    /// SetState reads in the same order and recomputes the speed from the arc.
    /// </summary>
    public void GetState(IWriter writer) {
        writer.WriteByte((int)state);
        if (state == FlyToDeathState.Flying) {
            writer.Write(jumpT);
            writer.Write(jumpOrigin);
            writer.Write(jumpDestination);
        }
        if (explosionSound != null) {
            explosionSound.GetState(writer);
        }
    }

    public void SetState(IReader reader) {
        state = (FlyToDeathState)reader.ReadByte();
        switch (state) {
            // Restoring None stops the effects without raising OnDone.
            case FlyToDeathState.None:
                projectileCollider.enabled = false;
                movementParticles.SafeStop();
                break;
            case FlyToDeathState.Flying:
                jumpT = reader.ReadSingle();
                jumpOrigin = reader.ReadVector3();
                jumpDestination = reader.ReadVector3();
                normalizedJumpMoveSpeed = GetNormalizedJumpMoveSpeed();
                projectileCollider.enabled = true;
                movementParticles.SafePlay();
                break;
        }
        if (explosionSound != null) {
            explosionSound.SetState(reader);
        }
    }

    private enum FlyToDeathState
    {
        None,
        Flying
    }
}
