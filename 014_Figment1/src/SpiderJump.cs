/*
 * Moves a spider along a jump arc through SpiderMovement, one physics step at a time, and raises
 * OnDone when the arc finishes. JumpBySpeed or JumpByDuration starts a jump, FixedUpdate advances
 * it in HandleJumping, and Move picks the grounded or free mover with a mask that ignores agents
 * and players. Collisions on this object are forwarded through OnCollisionEntered.
 */
using System;

using ZaldeLix;
using ZaldeLix.State;
using ZaldeLix.Utility;

using UnityEngine;

public sealed class SpiderJump : MonoBehaviour
{
    public SpiderMovement movement;
    public SpiderCollider collider;

    private SafeAction onDone = new SafeAction();
    private SafeAction<Collision> onCollisionEntered = new SafeAction<Collision>();

    private JumpState state;
    private bool onGround;
    private float jumpT;
    private float jumpHeight;
    private Vector3 jumpOrigin;
    private Vector3 jumpDestination;
    private float normalizedJumpMoveSpeed;

    public event Action OnDone {
        add => onDone.Subscribe(value);
        remove => onDone.Unsubscribe(value);
    }

    public event Action<Collision> OnCollisionEntered {
        add => onCollisionEntered.Subscribe(value);
        remove => onCollisionEntered.Unsubscribe(value);
    }

    /// <summary>
    /// Follows the collider's current mode, so in NoCollision it is zero.
    /// </summary>
    private int Mask => collider.Mask & ~collider.AgentMask & ~collider.PlayerMask;

    private void FixedUpdate() {
        HandleState();
    }

    private void OnCollisionEnter(Collision collision) {
        InvokeCollisionEnter(collision);
    }

    private void HandleState() {
        switch (state) {
            case JumpState.Jumping:
                HandleJumping();
                return;
        }
    }

    /// <summary>
    /// Each step applies the arc's change to the current position. With stayOnGround and no ground
    /// under the new position, or when the full move fails, only the height changes and the
    /// horizontal position stays.
    /// </summary>
    private void HandleJumping() {
        Vector3 previousPosition = Jump.JumpLerp(jumpOrigin, jumpDestination, jumpHeight, jumpT);
        jumpT = Mathf.MoveTowards(jumpT, 1f, normalizedJumpMoveSpeed * Time.deltaTime);
        Vector3 change = Jump.JumpLerp(jumpOrigin, jumpDestination, jumpHeight, jumpT) - previousPosition;
        Vector3 newPosition = movement.Position + change;
        if (!onGround || collider.IsGroundBeneath(newPosition)) {
            if (!Move(newPosition)) {
                Move(movement.Position.ReplaceY(newPosition.y));
            }
        } else {
            Move(movement.Position.ReplaceY(newPosition.y));
        }
        // The state returns to None before OnDone, so a handler that starts a new jump is not
        // overwritten.
        if (jumpT >= 1f) {
            SetStateImmediate(JumpState.None);
            InvokeDone();
        }
    }

    /// <summary>
    /// A flat jump, with height zero or less, uses the grounded mover; any arc uses the free mover.
    /// </summary>
    private bool Move(Vector3 position) {
        if (jumpHeight <= 0f) {
            return movement.SafeMoveGrounded(position, Mask);
        } else {
            return movement.SafeMove(position, Mask);
        }
    }

    private void InvokeDone() {
        onDone.Invoke();
    }

    private void InvokeCollisionEnter(Collision collision) {
        onCollisionEntered.Invoke(collision);
    }

    /// <summary>
    /// Ignores a repeat of the current state.
    /// </summary>
    private void SetStateImmediate(JumpState state) {
        if (this.state == state) {
            return;
        }
        this.state = state;
        switch (state) {
            case JumpState.None:
                return;
        }
    }

    /// <summary>
    /// Divides world speed by the arc length to get progress per second; speed 6 over an arc 3 long
    /// gives 2, so the jump takes half a second.
    /// </summary>
    public void JumpBySpeed(Vector3 destination, float height, bool stayOnGround, float speed) {
        Vector3 jumpOrigin = movement.Position;
        JumpByNormalizedMoveSpeed(jumpOrigin, destination, height, stayOnGround, speed / GetJumpDistance(jumpOrigin, destination, height));
    }

    /// <summary>
    /// Progress per second is 1 / duration, so duration 0.5 advances jumpT by 2 each second.
    /// </summary>
    public void JumpByDuration(Vector3 destination, float height, bool stayOnGround, float duration) {
        JumpByNormalizedMoveSpeed(movement.Position, destination, height, stayOnGround, 1f / duration);
    }

    private void JumpByNormalizedMoveSpeed(Vector3 origin, Vector3 destination, float height, bool stayOnGround, float normalizedMoveSpeed) {
        jumpT = 0f;
        jumpOrigin = origin;
        jumpDestination = destination;
        jumpHeight = height;
        onGround = stayOnGround;
        normalizedJumpMoveSpeed = normalizedMoveSpeed;
        SetStateImmediate(JumpState.Jumping);
    }

    /// <summary>
    /// Sums ten straight segments between samples of the arc to approximate its length.
    /// </summary>
    public static float GetJumpDistance(Vector3 origin, Vector3 destination, float height) {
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
    /// Only a jump in progress writes its data, including the stored speed, and SetState reads it
    /// back in this order; a None state writes just the byte.
    /// </summary>
    public void GetState(IWriter writer) {
        writer.WriteByte((int)state);
        switch (state) {
            case JumpState.Jumping:
                writer.Write(onGround);
                writer.Write(jumpT);
                writer.Write(jumpHeight);
                writer.Write(jumpOrigin);
                writer.Write(jumpDestination);
                writer.Write(normalizedJumpMoveSpeed);
                return;
        }
    }

    public void SetState(IReader reader) {
        state = (JumpState)reader.ReadByte();
        switch (state) {
            case JumpState.Jumping:
                onGround = reader.ReadBoolean();
                jumpT = reader.ReadSingle();
                jumpHeight = reader.ReadSingle();
                jumpOrigin = reader.ReadVector3();
                jumpDestination = reader.ReadVector3();
                normalizedJumpMoveSpeed = reader.ReadSingle();
                return;
        }
    }

    private enum JumpState
    {
        None,
        Jumping
    }
}
