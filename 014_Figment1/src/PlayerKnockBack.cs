/*
 * Pushes the player along an offset when Knockback is called, then holds a stun. In each
 * FixedUpdate while the KnockedBack player state is set, the player turns to face back along the
 * push and moves along knockbackInterpolation from start to destination. When the move ends or
 * stalls, the state becomes Stunned. The stun lasts until minimumDuration has passed since the
 * knockback began, and then the player state is removed.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class PlayerKnockBack : MonoBehaviour {

    private enum KnockbackState {
        None,
        KnockedBack,
        Stunned
    }

    /// <summary>
    /// Captured once per knockback from the player's current ground position, with x and z mapped
    /// into a Vector2.
    /// </summary>
    private readonly struct KnockbackInfo {
        public readonly Vector2 direction;
        public readonly Vector2 origin;
        public readonly Vector2 destination;
        public readonly float startTime;
        public readonly float minimumDuration;
        public readonly float distance;
        public readonly Quaternion playerTargetRotation;

        public KnockbackInfo(Vector2 offset, float minimumKnockbackDuration) {
            direction = offset.normalized;
            origin = PlayerManager.Position.xz();
            destination = origin + offset;
            startTime = Time.time;
            minimumDuration = minimumKnockbackDuration;
            distance = offset.magnitude;
            // The negated direction makes the player face the side the push came from.
            playerTargetRotation = Quaternion.LookRotation(- new Vector3(direction.x, 0, direction.y));
        }
    }

    public float knockbackSpeed = 8;

    public ExtendedCurve knockbackInterpolation;

    private KnockbackState state = KnockbackState.None;
    private KnockbackInfo currentKnockback;

    /// <summary>
    /// Converts world speed into a t rate; a distance of 4 at speed 8 gives 2 per second, or 0.5 s
    /// of travel. A zero offset makes it infinite, so t reaches 1 on the first step.
    /// </summary>
    private float TSpeed {
        get => knockbackSpeed / currentKnockback.distance;
    }

    private float t = 0f;
    /// <summary>
    /// Hold the previous step's start point and target; HandleMovement uses them to detect a
    /// stalled move.
    /// </summary>
    private Vector2 origin;
    private Vector2 destination;

    #region MonoBehaviour Messages

    private void Awake() {
        DoReset();
        state = KnockbackState.None;
    }
    private void FixedUpdate() {
        HandleState();
    }

    #endregion

    #region Handle State
    private void HandleState() {
        // If another system removes the KnockedBack state, this stops advancing and the internal
        // state remains as it was.
        if (!PlayerManager.InState(PlayerState.KnockedBack)) {
            return;
        }

        switch (state) {
            case KnockbackState.KnockedBack:
                HandleKnockedBack();
                break;
            case KnockbackState.Stunned:
                HandleStunned();
                break;
        }
    }

    #region Knocked Back
    private void HandleKnockedBack() {
        HandleRotation();
        if (!HandleMovement()) {
            state = KnockbackState.Stunned;
            HandleStunned();
        }
    }

    private void HandleRotation() {
        PlayerManager.Rotation = Quaternion.RotateTowards(
            PlayerManager.Rotation,
            currentKnockback.playerTargetRotation,
            Time.deltaTime * PlayerManager.Movement.stationaryTurnSpeed);
    }

    private bool HandleMovement() {
        Vector2 current = PlayerManager.Position.xz();

        // The move ends at t = 1, or when the player is still closer to the last step's start than
        // to its target, which means the step was blocked. After DoReset both points are zero, so
        // the stall test is skipped on the first step.
        if (t >= 1f || origin != destination && VectorUtility.SquareDistance(current, origin) <
            VectorUtility.SquareDistance(current, destination)) {
            return false;
        }
        t = Mathf.MoveTowards(t, 1f, TSpeed * Time.deltaTime);

        origin = PlayerManager.Position.xz();
        destination = knockbackInterpolation.Get(currentKnockback.origin, currentKnockback.destination, t);
        PlayerManager.Movement.MoveByDelta(ToVector3(destination - origin));
        return true;
    }

    private static Vector3 ToVector3(Vector2 vector) => new Vector3(vector.x, 0f, vector.y);
    #endregion

    /// <summary>
    /// Time is measured from the knockback start, so a push that outlasts minimumDuration ends the
    /// stun on its first stunned step.
    /// </summary>
    private void HandleStunned() {
        if (Time.time - currentKnockback.startTime >= currentKnockback.minimumDuration) {
            state = KnockbackState.None;
            PlayerManager.RemoveState(PlayerState.KnockedBack);
        }
    }

    #endregion

    #region External Control
    /// <summary>
    /// A new knockback replaces any running one and restarts the interpolation from the player's
    /// current position.
    /// </summary>
    public void Knockback(Vector2 offset, float minimumDuration) {
        currentKnockback = new KnockbackInfo(offset, minimumDuration);
        DoReset();
        state = KnockbackState.KnockedBack;
        PlayerManager.AddState(PlayerState.KnockedBack);
    }
    #endregion

    /// <summary>
    /// Setting origin and destination equal disables the stall test for the next step.
    /// </summary>
    private void DoReset() {
        t = 0f;
        origin = Vector2Utility.zero;
        destination = Vector2Utility.zero;
    }
}
