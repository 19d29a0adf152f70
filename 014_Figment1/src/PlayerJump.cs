/*
 * Moves the player along a Jump in FixedUpdate by advancing t from 0 to 1 at jump.speed per
 * second. Jump() starts it only when PlayerManager allows jumping. The landing animation is
 * triggered slightly before t reaches 1. At t = 1, the trail is freed, the Jumping state is
 * removed, the jump's callback runs, and landing audio and particles play.
 */
using UnityEngine;

public sealed class PlayerJump : MonoBehaviour {
    private const int LAND_FRAMES = 8;
    private const int FPS = 30;
    /// <summary>
    /// Eight animation frames at 30 fps gives a lead time of about 0.267 s.
    /// </summary>
    private const float PRE_LAND_TIME = LAND_FRAMES / (float)FPS;

    public AnimationCurve jumpSpeed;
    [Tooltip("Audio used at the beginning of a jump.")]
    public ControlledAudioSource jumpAudioSource;
    [Tooltip("Audio used at the en of a jump.")]
    public ControlledAudioSource landAudioSource;

    [Tooltip("Prefab of particles used when landing.")]
    public OneShotParticles landParticlesPrefab;

    [Tooltip("Prefab of dodge trail used when jumping.")]
    public DodgeTrail dodgeTrailPrefab;
    [Tooltip("Spawn location used for dodge trails")]
    public Transform trailParent;
    private DodgeTrail jumpTrail;

    private Jump jump;

    private float t;

    private void Start() {
        SaveManager.OnPostLoad += HandlePostLoad;
        PoolManager.PreAllocate(landParticlesPrefab, 1);
    }

    /// <summary>
    /// After a load, clears jump triggers and the Jumping state and returns any live trail to the
    /// pool.
    /// </summary>
    private void HandlePostLoad() {
        PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.JumpEnd);
        PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.JumpStart);
        PlayerManager.RemoveState(PlayerState.Jumping);
        if (jumpTrail != null) {
            PoolManager.Free(jumpTrail);
        }
    }

    private void FixedUpdate() {
        HandleJumping();
    }

    public void Jump(Jump jump) {
        if (PlayerManager.CanJump) {
            jumpAudioSource.Play();
            jumpTrail = DodgeTrail.AddDodgeTrail(dodgeTrailPrefab, trailParent);
            PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.JumpStart);
            PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.Slam);
            PlayerManager.AddState(PlayerState.Jumping);
            this.jump = jump;
            t = 0f;
        }
    }

    private void HandleJumping() {
        if (PlayerManager.State.IsAny(PlayerState.Jumping)) {
            float previousT = t;
            // Inside FixedUpdate, Time.deltaTime is the fixed step.
            t = Mathf.MoveTowards(t, 1f, jump.speed * Time.deltaTime);

            // The JumpEnd trigger fires on the first step where less than PRE_LAND_TIME remains;
            // the previousT != 0 exception still lets it fire when the very first step already
            // qualifies. Example: at speed 2, the landing threshold is t > 1 - 0.533 = 0.467.
            if (ShouldLand(t) && !(ShouldLand(previousT) && previousT != 0f)) {
                PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.JumpEnd);
            }

            if (t >= 1f) {
                PoolManager.Free(jumpTrail);
                PlayerManager.RemoveState(PlayerState.Jumping);
                PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.Slam);
                jump.InvokeCallback();
                landAudioSource.Play();
                PoolManager.Allocate(landParticlesPrefab, PlayerManager.Position).Play();
            }

            // The position is set after the end check, so the final step places the player exactly
            // at JumpLerp(1).
            PlayerManager.Position = jump.JumpLerp(t);
            PlayerManager.Rotation = Quaternion.RotateTowards(PlayerManager.Rotation, jump.playerRotation,
                PlayerManager.Movement.movingTurnSpeed * Time.deltaTime);
        }
    }

    private bool ShouldLand(float t) {
        return t + PRE_LAND_TIME * jump.speed > 1f;
    }

    private float RemainingTime() {
        return 1f / jump.speed * (1f - t);
    }
}
