/*
 * Runs a pooled spider enemy through a state machine that covers spawning, flanking, beat-timed
 * small jumps, attack jumps or projectile volleys, knockback, weakness, death and despawn.
 * FixedUpdate applies a queued NextState only after a 1.2 s delay and then runs the current
 * state's behaviour. SetStateImmediate skips that delay and applies the movement, collider and
 * animator effects of the new state. Many transitions come back from animator state callbacks and
 * from SpiderJump, SpiderFlyToDeath and SpiderMovement events, which are wired in
 * SubscribeEventHandlers. Waits are held either in game time or in audio DSP time lined up with
 * the next music beat from DialogueManager. The pool brings a spider in through Allocate and
 * Activate and tears it down through Free, and GetState/SetState save and restore the whole
 * machine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;
using ZaldeLix.Audio;

/// <summary>
/// A combat enemy that takes damage and lives in a pool; RequireComponent makes Unity add a
/// NavMeshAgent to the object if one is missing.
/// </summary>
[SelectionBase]
[RequireComponent(typeof(NavMeshAgent))]
public sealed class Spider : MonoBehaviour, ICombatant, IHarmable, IPoolable
{
    #region [Inner Types]

    /// <summary>
    /// A timed jump that waits until a point in an animation and then moves the spider along a
    /// straight line from origin to destination during a normalized part of that animation. Call
    /// Start once, then call Update each tick until it returns true. Finished also waits until the
    /// whole animation length has passed after the move began.
    /// </summary>
    private struct Jump
    {
        #region Fields And Properties

        /// <summary>
        /// Path endpoints. The constructor takes origin from the movement position and leaves
        /// destination at zero for the caller to set before Start.
        /// </summary>
        public Vector3 origin;
        public Vector3 destination;

        /// <summary>
        /// When true, HandleMoving passes SafeMove the collider mask without the player layer; when
        /// false, it calls SafeMove with no mask.
        /// </summary>
        private bool collide;
        /// <summary>
        /// Full animation length in seconds; startNormalized and endNormalized are fractions of it.
        /// For beat-timed jumps, SetMultiplier overwrites it with the time until the next beat.
        /// </summary>
        private float animationDuration;
        private float startNormalized;
        private float endNormalized;
        private SpiderMovement movement;
        private SpiderCollider collider;
        /// <summary>
        /// Receives the animation speed multiplier for beat-timed jumps. It is null for jumps built
        /// with an explicit duration, and those keep that duration.
        /// </summary>
        private Action<float> jumpSpeedSetter;

        private JumpState state;
        /// <summary>
        /// Time.time at which movement begins, derived in Start from the duration and
        /// startNormalized.
        /// </summary>
        private float moveStartTime;
        /// <summary>
        /// Progress along the path, from 0 to 1, as of the last HandleMoving step.
        /// </summary>
        private float t;

        public bool MoveHasStarted => Time.time >= moveStartTime;

        public bool Finished
        {
            get
            {
                // The getter advances DoneMoving to Finished once the full animation length has
                // passed since movement began. For example, with moveStartTime at 10 s and a
                // duration of 0.85 s, it finishes after 10.85 s. Because the getter writes state,
                // reading it on a copy of this struct updates only that copy.
                if (state == JumpState.DoneMoving && Time.time > moveStartTime + animationDuration)
                {
                    state = JumpState.Finished;
                }

                return state == JumpState.Finished;
            }
        }

        #endregion [Fields And Properties]

        #region [Methods]

        #region Constructors

        /// <summary>
        /// Beat-timed jump. Its duration starts at zero and is replaced in Start by the time until
        /// the next spider beat.
        /// </summary>
        public Jump(SpiderMovement movement, SpiderCollider collider, float startNormalized, float endNormalized, Action<float> jumpSpeedSetter)
            : this(movement, collider, 0f, startNormalized, endNormalized, false, jumpSpeedSetter) { }

        /// <summary>
        /// Jump with a fixed animation duration and no speed setter.
        /// </summary>
        public Jump(SpiderMovement movement, SpiderCollider collider, float animationDuration, float startNormalized, float endNormalized)
            : this(movement, collider, animationDuration, startNormalized, endNormalized, true, null) { }

        private Jump(SpiderMovement movement, SpiderCollider collider, float animationDuration, float startNormalized, float endNormalized, bool ignoreCollisions, Action<float> jumpSpeedSetter)
        {
            // A struct constructor must assign every field. Resetting to default covers
            // moveStartTime and the other fields not set below.
            this = default(Jump);

            state = JumpState.None;

            this.movement = movement;
            this.collider = collider;
            this.jumpSpeedSetter = jumpSpeedSetter;

            origin = movement.Position;
            destination = Vector3Utility.zero;

            this.animationDuration = animationDuration;
            this.startNormalized = startNormalized;
            this.endNormalized = endNormalized;

            collide = ignoreCollisions;

            t = 0f;
        }

        #endregion

        /// <summary>
        /// SetMultiplier runs first because it may replace animationDuration, and the start time
        /// depends on that value. Example: a duration of 0.85 s with startNormalized 0.28 starts
        /// movement 0.238 s from now.
        /// </summary>
        public void Start()
        {
            SetMultiplier();

            moveStartTime = Time.time + animationDuration * startNormalized;

            state = JumpState.WaitingToMove;
            t = 0f;
        }

        private void SetMultiplier()
        {
            if (jumpSpeedSetter is null)
            {
                return;
            }

            var now = DeprecatedAudioManager.DspTime;

            // Asks for the first spider beat at least SMALL_JUMP_MINIMUM_DURATION (0.4 s) ahead on
            // the DSP clock. If there is none, the jump lasts exactly that minimum.
            var next = DialogueManager.Instance.GetNextSpiderBeat(now + SMALL_JUMP_MINIMUM_DURATION);

            float timeTillBeat = (float)(next.HasValue ? next.Value - now : SMALL_JUMP_MINIMUM_DURATION);

            // Scales the clip so that its movement end, SMALL_JUMP_DURATION (17/30 s, about 0.567
            // s), fills the time until the beat. A beat 0.85 s away gives a multiplier of about
            // 0.667, which slows the animation. A zero gap gives +infinity, which
            // SetSmallJumpSpeedMultiplier clamps.
            float multiplier = SMALL_JUMP_DURATION / timeTillBeat;

            this.animationDuration = timeTillBeat;

            jumpSpeedSetter(multiplier);
        }

        public bool Update()
        {
            return HandleState();
        }

        #region Handle State

        /// <summary>
        /// Returns true once movement is over (DoneMoving or Finished). In None it does nothing and
        /// returns false until Start sets WaitingToMove.
        /// </summary>
        private bool HandleState()
        {
            switch (state)
            {
                case JumpState.WaitingToMove:
                    HandleWaitingToMove();
                    break;
                case JumpState.Moving:
                    HandleMoving();
                    break;
                case JumpState.DoneMoving:
                case JumpState.Finished:
                    return true;
            }

            return false;
        }

        private void HandleWaitingToMove()
        {
            if (MoveHasStarted)
            {
                state = JumpState.Moving;
            }
        }

        private void HandleMoving()
        {
            float lastT = t;
            // Progress is measured over the moving window only, which lasts (endNormalized -
            // startNormalized) * animationDuration seconds. With start 0.28, end 0.68 and a
            // duration of 0.85 s, the window is 0.34 s, so 0.17 s after moveStartTime t is 0.5.
            t = Mathf.Clamp01((Time.time - moveStartTime) / ((endNormalized - startNormalized) * animationDuration));

            // Only the change in path position since the last step is applied, and it is added to
            // the current position. Any displacement from collisions or other movement is
            // therefore kept, and the spider does not snap back onto the line.
            Vector3 delta = Vector3.Lerp(origin, destination, t) - Vector3.Lerp(origin, destination, lastT);

            Vector3 moveTarget = movement.Position + delta;

            if (collide)
            {
                movement.SafeMove(moveTarget, collider.Mask & ~collider.PlayerMask);
            }
            else
            {
                movement.SafeMove(moveTarget);
            }

            // after it collides, it might hit the ground and exit with t less than 1f...
            if (t >= 1f)
            {
                state = JumpState.DoneMoving;
            }
        }

        #endregion [Handle State]

        #region [Serialization]

        /// <summary>
        /// Fields are written in the order Read consumes them. The move start is stored relative to
        /// the current Time.time, so it stays correct when restored against a different clock. Only
        /// the presence of the speed setter is saved, not the delegate itself.
        /// </summary>
        public void Write(IWriter writer)
        {
            writer.Write(origin);
            writer.Write(destination);
            writer.Write(animationDuration);
            writer.Write(startNormalized);
            writer.Write(endNormalized);
            writer.WriteByte((int)state);
            writer.Write(moveStartTime - Time.time);
            writer.Write(t);

            writer.Write(jumpSpeedSetter != null);
        }

        /// <summary>
        /// Rebuilds the jump with the caller's movement, and with the caller's speed setter if one
        /// was saved. The stored offset is added to the current Time.time to give moveStartTime.
        /// </summary>
        public static Jump Read(IReader reader, SpiderMovement movement, Action<float> jumpSpeedSetter)
        {
            return new Jump
            {
                origin = reader.ReadVector3(),
                destination = reader.ReadVector3(),
                animationDuration = reader.ReadSingle(),
                startNormalized = reader.ReadSingle(),
                endNormalized = reader.ReadSingle(),
                state = (JumpState)reader.ReadByte(),
                moveStartTime = reader.ReadSingle() + Time.time,
                t = reader.ReadSingle(),
                jumpSpeedSetter = reader.ReadBoolean() ? jumpSpeedSetter : null,
                movement = movement
            };
        }

        #endregion [Serialization]

        #endregion [Methods]

        #region [Types]

        /// <summary>
        /// The states follow this order. Write stores the value as a byte, so the numbers must stay
        /// stable for saved data to read back.
        /// </summary>
        public enum JumpState
        {
            None = 0,
            WaitingToMove = 1,
            Moving = 2,
            DoneMoving = 3,
            Finished = 4
        }

        #endregion [Types]
    }

    /// <summary>
    /// Read in HandleJumping once smallJumpCount small jumps are done: Jump leads to PreAttackJump,
    /// and Spit sets the animator's IsShooting flag.
    /// </summary>
    public enum AttackMode
    {
        Jump = 0,
        Spit = 1,
    }

    /// <summary>
    /// GetState writes these values as bytes and SetState reads them back, so existing numbers must
    /// not change. PreAttackJump takes 28, after Despawned.
    /// </summary>
    public enum SpiderState
    {
        Frozen = 0,
        Idle = 1,

        PreSpawning = 2,

        Spawning = 3,
        SpawnVulnerable = 4,

        Flanking = 5,

        Jumping = 6,
        AttackJumping = 7,

        SpitTargeting = 8,
        PreSpit = 9,
        Spitting = 10,
        PostSpit = 11,

        Vulnerable = 12,

        RecoveringVulnerable = 13,

        Recovering = 14,

        HidingOnGround = 15,

        Hiding = 16,
        Hidden = 17,

        PreKnockback = 18,
        Knockback = 19,

        Blocking = 20,

        FlyingToWeak = 21,
        Weak = 22,
        RecoverFromWeak = 23,

        FlyingToDeath = 24,

        Escaping = 25,

        Orb = 26,

        Despawned = 27,

        PreAttackJump = 28,
    }

    #endregion [Types]

    #region [Constants]

    private const string OPACITY_PROPERTY = "_Cutout";
    private const string AGENT_LAYER_NAME = "Agent";

    /// <summary>
    /// Minimum seconds between transitions that UpdateState applies from NextState;
    /// SetStateImmediate ignores it.
    /// </summary>
    private const float STATE_CHANGE_DELAY = 1.2f;

    #region Blocking

    /// <summary>
    /// If the candidate is further away than this then they can't block
    /// </summary>
    private const float BLOCK_MAX_DISTANCE = 12f;

    private const float BLOCK_TARGET_MINIMUM_VELOCITY = 0.1f;
    /// <summary>
    /// Squared (0.01) so that it can be compared with sqrMagnitude without a square root.
    /// </summary>
    private const float BLOCK_TARGET_MINIMUM_VELOCITY_SQUARED = BLOCK_TARGET_MINIMUM_VELOCITY * BLOCK_TARGET_MINIMUM_VELOCITY;

    #endregion [Blocking]

    #region Animation Timings

    // Animation Lengths

    private const float SMALL_JUMP_MINIMUM_DURATION = 0.4f;

    /// <summary>
    /// Clip timings are written in thirtieths of a second. The small jump clip lasts 25/30 s, and
    /// its start and end fractions reduce to 7/25 = 0.28 and 17/25 = 0.68, so movement runs from
    /// 7/30 s to 17/30 s into the clip.
    /// </summary>
    private const float SMALL_JUMP_ANIMATION_DURATION = 25.0f / 30.0f;
    private const float SMALL_JUMP_START_NORMALIZED = 7.0f / SMALL_JUMP_ANIMATION_DURATION * (1.0f / 30.0f);
    private const float SMALL_JUMP_END_NORMALIZED = 17.0f / SMALL_JUMP_ANIMATION_DURATION * (1.0f / 30.0f);

    /// <summary>
    /// End of movement in seconds, 17/30 ≈ 0.567 s. SetMultiplier uses it as the base length when
    /// fitting the clip to a beat.
    /// </summary>
    private const float SMALL_JUMP_DURATION = SMALL_JUMP_END_NORMALIZED * SMALL_JUMP_ANIMATION_DURATION;

    /// <summary>
    /// SetAttackJump moves during the first 40% of this 50/30 s clip, which is about 0.667 s.
    /// </summary>
    private const float ATTACK_JUMP_ANIMATION_DURATION = 50.0f / 30.0f;
    private const float ATTACK_JUMP_START_NORMALIZED = 0f;
    private const float ATTACK_JUMP_END_NORMALIZED = 0.4f;

    private const float WEB_ATTACK_ANIMATION_DURATION = 32.5f / 30.0f;
    /// <summary>
    /// 20/30 ≈ 0.667 s into the 32.5/30 s clip. It is both the Spitting wait and the lead time in
    /// PredictRotate.
    /// </summary>
    private const float WEB_ATTACK_START_NORMALIZED = 20 / WEB_ATTACK_ANIMATION_DURATION * (1 / 30f);

    private const float RECOVER_ANIMATION_DURATION = 55.0f / 30.0f;
    /// <summary>
    /// The recover states wait 30/30 = 1 s into the 55/30 s clip before moving on.
    /// </summary>
    private const float RECOVER_START_NORMALIZED = 30.0f / RECOVER_ANIMATION_DURATION * (1.0f / 30.0f);

    private const float HIDE_ANIMATION_DURATION = 70.0f / 30.0f;
    /// <summary>
    /// HidingOnGround waits 20/71 of 70/30 s, which is about 0.657 s.
    /// </summary>
    private const float HIDE_START_NORMALIZED = 20.0f / 71.0f;

    private const float KNOCKBACK_ANIMATION_DURATION = 0.866f;
    private const float KNOCKBACK_START_NORMALIZED = 0f;
    private const float KNOCKBACK_END_NORMALIZED = 0.26666f;

    /// <summary>
    /// About 0.231 s; used as both the knockback jump length and its wait.
    /// </summary>
    private const float KNOCKBACK_DURATION = KNOCKBACK_END_NORMALIZED * KNOCKBACK_ANIMATION_DURATION;

    /// <summary>
    /// Normalized times in the Spawn clip. At 0.5 the spider enters SpawnVulnerable; at 0.8 the
    /// landing effect plays and isVulnerable is set.
    /// </summary>
    private const float SPAWN_VULNERABLE_START = 0.5f;
    private const float SPAWN_DUST_TIME = 0.8f;

    /// <summary>
    /// The Escaping state waits this long (about 2.333 s) before despawning.
    /// </summary>
    private const float ESCAPE_ANIMATION_DURATION = 70f / 30f;

    #endregion

    #endregion [Constants]

    #region [Fields And Properties]

    public SpiderCollider collider;
    public SpiderJump spiderJump;
    public SpiderFlyToDeath flyToDeath;
    public SpiderMovement spiderMovement;
    public ControlledAnimator controlledAnimator;
    public ControlledTransform controlledTransform;
    [Tooltip("The health bar matcher for this spider.")]
    public TargetMatcherCreator healthbarCreator;

    #region Behaviour

    [Header("Behaviour")]
    [Tooltip("If enabled the spider will attempt to block the player's path.")]
    public bool canBlock;
    [Tooltip("If enabled the spider can be knocked back.")]
    public bool canBeKnockedBack;
    [Tooltip("If enabled the spider may attack.")]
    public bool canAttack;
    [Tooltip("If enabled spider predicts the future location of the player when making attacks.")]
    public bool canPredict;
    [Tooltip("Interpolator for the blob shadow.")]
    public TInterpolator shadowInterpolator;
    [Tooltip("Particle burst used when the spider is despawned.")]
    public OneShotParticles deathParticles;

    #endregion

    #region Attack

    [Header("Attack")]
    [Tooltip("If spit, the spider will attack by firing projectiles. If jump, the spider will attack by jumping to the player.")]
    public AttackMode attackMode;

    #region Spit

    [Header("Attack - Spit")]
    public GenericProjectile projectilePrefab;
    [Tooltip("Transform on the model from where the particles are fired from")]
    public Transform projectileFiringPoint;
    [Tooltip("Particles that are played from the firing point on every shot")]
    public ControlledParticleSystem spitFireParticles;
    [Tooltip("Delay in seconds between shots")]
    public float delayBetweenProjectiles;
    [Tooltip("Projectiles fired when attacking")]
    public int projectileAmount;
    [Tooltip("Duration in seconds the spider will be vulnerable.")]
    [SerializeField] private float vulnerableDuration;
    [Tooltip("Duration in seconds the spider will be hidden after being vulnerable.")]
    [SerializeField] private float hiddenDuration;

    #endregion

    #region Jump

    [Header("Attack - Jump")]
    [Tooltip("Duration in seconds the spider will be weak after losing all its health.")]
    public float weakDuration;
    [Tooltip("Height in meters the spider will jump when losing all health.")]
    public float weakFallbackHeight;
    [Tooltip("Maximum distance the spider will jump when losing all its health.")]
    public float weakFallbackDistance;
    [Tooltip("The duration in seconds for the spider to do a fallback jump.")]
    public float weakFallbackDuration;
    [Tooltip("Maximum height of the attack jump.")]
    public float attackHeight;
    [Tooltip("The distance the spider will jump.")]
    public float attackDistance;
    [Tooltip("Higher values increases the distance of the small eager jumps.")]
    public float minJumpDistance;
    [Tooltip("Higher values increases the distance of the small eager jumps.")]
    public float maxJumpDistance;
    [Tooltip("The delay in seconds from the moment the spider hits the player until damage is resolved.")]
    public float jumpDamageDelay;
    [Tooltip("Particles activated when the spider lands for the first time during its spawning.")]
    public ControlledParticleSystem spawningLandingParticles;
    [Tooltip("Duratioln in seconds for the opacity of the spider to fade.")]
    public float opacityFadeDuration;

    #endregion
    #endregion

    #region Movement

    [Header("Movement")]
    [Tooltip("Rotation speed of the spider in degrees per second")]
    public float rotationSpeed;
    [Tooltip("The distance the spider will be knocked back when struck by the player.")]
    public float knockbackDistance;
    [Tooltip("Minimum range to the player which causes spider to flank/attack.")]
    public float aggroRange;
    [Tooltip("Maximum range the spider will continue to chase the player.")]
    public float targetLostRange;

    /// <summary>
    /// Delay and offset pairs passed to WaitForBeat: the pre-jump pair before an attack jump, and
    /// the small-jump pair between eager jumps. The delay skips beats that come too soon, and the
    /// offset shifts the wake time relative to the chosen beat.
    /// </summary>
    [Header("Beat timings")]
    public float spiderPreJumpDelay;
    public float spiderPreJumpOffset;
    public float smallJumpDelay;
    public float smallJumpOffset;

    #endregion

    #region Health

    [Header("Health")]
    public int maxHealth;
    [Tooltip("Orb to spawn when the spider is defeated.")]
    public DeathOrbSpawner deathOrbSpawner;

    #endregion

    #region Defend

    /// <summary>
    /// StrikeEffects picks between these two masks depending on whether the spider can currently be
    /// hurt.
    /// </summary>
    [Header("Defend")]
    public BitStringEnumMask
        strikeEffectsInvulnerable2 = new BitStringEnumMask(typeof(StrikeEffect2));
    public BitStringEnumMask strikeEffectsVulnerable2 = new BitStringEnumMask(typeof(StrikeEffect2));

    #endregion

    #region Audio

    [Header("Audio")]
    [Tooltip("Audio clip played when the spider begins its attack jump.")]
    public ControlledAudioSourceClip attackAudioClip;
    [Tooltip("Audio clip played when the spider begins to descend/spawn.")]
    public ControlledAudioSourceClip descendAudioClip;
    [Tooltip("Audio clip played when the spider explodes.")]
    public ControlledAudioSourceClip explodeAudioClip;
    [Tooltip("Audio clip played when the spider is harmed.")]
    public ControlledAudioSourceClip getHitAudioClip;
    [Tooltip("Audio clip played when the spider is struck while in the air, causing it to be defeated instantly.")]
    public ControlledAudioSourceClip getHitInAirAudioClip;
    [Tooltip("Audio clip played when the spider (attempts to) deals damage to the player.")]
    public ControlledAudioSourceClip hitPlayerAudioClip;
    [Tooltip("Audio clip played when the spider lands after spawn or after an attack jump.")]
    public ControlledAudioSourceClip attackJumpLandAudioClip;
    [Tooltip("Audio clip played when the spider begins a small jump.")]
    public ControlledAudioSourceClip smallJumpAudioClip;
    [Tooltip("Played when flying to death")]
    public ControlledAudioSourceClip flyToDeathAudioClip;

    #endregion

    #region General

    [Tooltip("The damage done to the player if hit by an attack jump.")]
    public int jumpDamage = 2;
    [Tooltip("The number of eager jumps made before an attack.")]
    [FormerlySerializedAs("jumpsBeforeAttack")]
    public int smallJumpCount = 2;

    [Tooltip("Higher values increases the height of the small eager jumps.")]
    public float extraSmallJumpHeight = 1.0f;
    public float extraSmallJumpDuration = 1.0f;

    /// <summary>
    /// Typed wrapper over controlledAnimator, built in Awake. Every trigger, bool and float that
    /// the state machine sets goes through it.
    /// </summary>
    AnimatorParameterWrapper<SpiderAnimatorParameter> animatorParameter;

    // State vars
    [SerializeField] private SpiderState
        state = default(SpiderState),
        nextState;
    /// <summary>
    /// Earliest Time.time at which UpdateState may apply a queued NextState. It is pushed 1.2 s
    /// ahead after each such transition.
    /// </summary>
    [SerializeField] private float nextStateChange;
    /// <summary>
    /// Small jumps done in the current sequence. HandleSmallJumpStart increments it, and
    /// HandleJumping compares it with smallJumpCount.
    /// </summary>
    private int smallJumpIndex;
    /// <summary>
    /// Nav mesh point chosen by Knockback. The Knockback state uses it as its jump target, and
    /// GetState saves it while in PreKnockback.
    /// </summary>
    private Vector3 knockbackTarget;
    /// <summary>
    /// Wait deadline on the audio DSP clock, used for beat timing; null means no wait.
    /// IsDoneWaiting clears it once it has passed, and HandleJumping relies on that to act once per
    /// beat.
    /// </summary>
    private double? dspWaitUntil;
    /// <summary>
    /// Wait deadline in Time.time seconds, set by Wait. Both deadlines must pass before
    /// IsDoneWaiting returns true.
    /// </summary>
    private float? waitUntil;

    /// <summary>
    /// Current hit points, reset to maxHealth in Allocate and in RecoverFromWeak. GetState saves it
    /// as a single byte, so it must fit in 0..255 to be restored.
    /// </summary>
    private int health;

    /// <summary>
    /// ReceiveDamage checks this together with IsHarmable for ordinary damage. It is set on spawn
    /// landing and in Vulnerable, and cleared in Recovering.
    /// </summary>
    public bool isVulnerable;

    /// <summary>
    /// Every projectile fired since the last Allocate or SetState, which return them to the pool.
    /// Its count also ends each volley in Update.
    /// </summary>
    private List<GenericProjectile> projectiles = new List<GenericProjectile>();

    /// <summary>
    /// Listeners are told of every SetStateImmediate. DoReset clears them, so subscribers are
    /// dropped each time the spider is reset.
    /// </summary>
    private SafeAction<Spider, SpiderState> onStateChanged = new SafeAction<Spider, SpiderState>();

    public event Action<Spider, SpiderState> OnStateChanged
    {
        add => onStateChanged.Subscribe(value);
        remove => onStateChanged.Unsubscribe(value);
    }

    /// <summary>
    /// Both attack modes map to Jumping. The split between spitting and jumping happens later, in
    /// HandleJumping, after the small jumps.
    /// </summary>
    public SpiderState AttackState
    {
        get
        {
            switch (attackMode)
            {
                default:
                    return SpiderState.Jumping;
            }
        }
    }

    public SpiderState NextState
    {
        get { return nextState; }
        set
        {
            if (nextState != value)
            {
                nextState = value;
            }
        }
    }

    public SpiderState State
    {
        get { return state; }
        set { state = value; }
    }

    /// <summary>
    /// WaitForBeat searches these in order and uses the first one that has an upcoming event time.
    /// </summary>
    public DialogueEvent[] beatEvents = new DialogueEvent[] { DialogueEvent.SpiderlingEvent, DialogueEvent.SpiderlingEventHalfTime,
                                                             DialogueEvent.SpiderQueenEvent, DialogueEvent.SpiderQueenEventSpecial,
                                                             DialogueEvent.ClockworkChorusEvent, DialogueEvent.TentacleBeat, DialogueEvent.PathwayLightning};

    public HealthBar healthbar;

    /// <summary>
    /// Time.time at which a pending attack-jump hit damages the player; +infinity means no hit is
    /// pending.
    /// </summary>
    private float nextJumpDamage;
    /// <summary>
    /// Update fades the material's cutout value toward this value.
    /// </summary>
    private float opacityTarget;
    private Material opacityMaterial;
    private Renderer renderer;
    // Cache the property id instead of setting it by name each time
    private int opacityProperty;
    // Shooting
    private float projectileTimer;
    private bool isShooting;
    /// <summary>
    /// True while the player is inside the trigger after contact that began during Jumping;
    /// HandleConstraints reads it.
    /// </summary>
    private bool touchingPlayer;
    /// <summary>
    /// Centre for the next small jump after a pathfinding failure. A zero vector means none is set,
    /// and the current position is used instead.
    /// </summary>
    private Vector3 smallJumpDestination;
    #endregion
    #endregion

    #region [MonoBehaviour Methods]

    /// <summary>
    /// In spit mode, reserves projectileAmount projectiles in the pool before the first volley.
    /// </summary>
    private void Start()
    {
        if (attackMode == AttackMode.Spit)
        {
            PoolManager.PreAllocate(projectilePrefab, projectileAmount);
        }
    }

    /// <summary>
    /// Sets the value Update fades toward and turns the renderer on. With force set, the value is
    /// written to the material at once instead of fading.
    /// </summary>
    public void SetOpacity(float target, bool force = false)
    {
        opacityTarget = target;

        RendererActive(true);

        if (force)
        {
            SetMaterialOpacity(target);
        }
    }
    private void SetMaterialOpacity(float opacity)
    {
        opacityMaterial.SetFloat(opacityProperty, opacity);
    }

    #endregion [MonoBehaviour Methods]

    #region [ICombatant Properties]

    public Vector3 PlayerOffset
    {
        get
        {
            return spiderMovement.PlayerOffset;
        }
        set
        {
            spiderMovement.PlayerOffset = value;
        }
    }

    /// <summary>
    /// Fade amount per second. A 0.5 s opacityFadeDuration gives 2, so going from 0 to 1 takes 0.5
    /// s.
    /// </summary>
    private float OpacityFadeSpeed => 1f / opacityFadeDuration;

    public CombatantType CombatantType => CombatantType.Spider;

    public Transform Transform => transform;

    #endregion [ICombatant Properties]

    #region [ICombatant Methods]

    private void Awake()
    {
        dspWaitUntil = null;
        isVulnerable = false;
        // Frozen is set through SetStateImmediate so that the collider and movement modes match it
        // from the start.
        SetStateImmediate(SpiderState.Frozen);

        if (deathOrbSpawner is null)
        {
            deathOrbSpawner = GetComponent<DeathOrbSpawner>();
        }

        this.animatorParameter = new AnimatorParameterWrapper<SpiderAnimatorParameter>(controlledAnimator);

        this.renderer = GetComponentInChildren<Renderer>(true);
        // Reading Renderer.material gives this renderer its own material instance, so opacity
        // changes do not reach other objects that share the asset.
        this.opacityMaterial = renderer.material;
        // No force, so this only sets the target; Update then fades the material toward it.
        SetOpacity(0f);
        opacityProperty = Shader.PropertyToID(OPACITY_PROPERTY);
    }

    /// <summary>
    /// Wires the animator state callbacks and component events that drive most transitions.
    /// UnsubscribeEventHandlers runs first so that calling this from both Allocate and SetState
    /// does not attach the C# event handlers twice.
    /// </summary>
    private void SubscribeEventHandlers()
    {
        UnsubscribeEventHandlers();
        // Small jump motion starts 0.28 of the way into the SmallJump clip, which matches
        // SMALL_JUMP_START_NORMALIZED.
        controlledAnimator.AddStateNormalizedTimeListener("SmallJump", SMALL_JUMP_START_NORMALIZED, HandleSmallJumpStart);

        controlledAnimator.AddStateEnterListener("Spawn", HandleSpawnEnter);
        controlledAnimator.AddStateEnterListener("WebAttack", HandleWebAttack);
        controlledAnimator.AddStateExitListener("Spawn", HandleSpawnExit);

        controlledAnimator.AddStateExitListener("Frozen", HandleFrozenExit);
        controlledAnimator.AddStateEnterListener("Hidden", HandleHiddenEnter);

        controlledAnimator.AddStateExitListener("RecoverFromWeak", HandleRecoverFromWeakExit);
        controlledAnimator.AddStateEnterListener("Knockback", HandleKnockbackEnter);

        controlledAnimator.AddStateEnterListener("Escape", HandleEscapeEnter);
        // Despawns near the end of the Escape clip. The Escaping state's own 2.333 s wait also
        // leads to Despawned, whichever comes first.
        controlledAnimator.AddStateNormalizedTimeListener("Escape", 0.99f, EscapeFinishedHandler);

        controlledAnimator.AddStateNormalizedTimeListener("Spawn", SPAWN_VULNERABLE_START, HandleSpawnVulnerable);
        controlledAnimator.AddStateNormalizedTimeListener("Spawn", SPAWN_DUST_TIME, HandleSpawnLanding);

        flyToDeath.OnDone += HandleExploded;

        spiderJump.OnDone += HandleJumpDone;
        spiderJump.OnCollisionEntered += HandleCollisionEnter;

        spiderMovement.OnPathfindingFailed += HandlePathfindingFailed;
    }

    private void EscapeFinishedHandler(string stateName, float normalizedTime)
    {
        SetStateImmediate(SpiderState.Despawned);
    }

    private void UnsubscribeEventHandlers()
    {
        flyToDeath.OnDone -= HandleExploded;

        spiderJump.OnDone -= HandleJumpDone;
        spiderJump.OnCollisionEntered -= HandleCollisionEnter;

        spiderMovement.OnPathfindingFailed -= HandlePathfindingFailed;
    }

    /// <summary>
    /// Called when SpiderJump finishes any jump, and the current state decides what follows. If the
    /// player cannot be attacked, Idle is only queued, so it takes effect through UpdateState's
    /// delay. In Jumping, the spider waits for the next beat before the next small jump. States not
    /// listed, such as Knockback, ignore the landing.
    /// </summary>
    private void HandleJumpDone()
    {
        if (!PlayerManager.CanBeAttacked)
        {
            NextState = SpiderState.Idle;

            return;
        }

        switch (State)
        {
            case SpiderState.AttackJumping:
            case SpiderState.PostSpit:
                SetStateImmediate(SpiderState.Flanking);
                attackJumpLandAudioClip.SafePlay();
                break;
            case SpiderState.Jumping:
                WaitForBeat(smallJumpDelay, smallJumpOffset);
                break;
            case SpiderState.FlyingToWeak:
                SetStateImmediate(SpiderState.Weak);
                break;
        }
    }

    private void HandleRecoverFromWeakExit()
    {
        // Moves on only if nothing else has changed the state while the recover clip played.
        if (State == SpiderState.RecoverFromWeak)
        {
            SetStateImmediate(SpiderState.Flanking);
        }
    }

    /// <summary>
    /// Picks a random offset from RandomUtility.InsideRing with minJumpDistance and
    /// maxJumpDistance. The offset is centred on smallJumpDestination if one is set, otherwise on
    /// the current position, and the result is snapped to the nearest nav mesh point. The
    /// destination is then cleared, so it steers only one jump.
    /// </summary>
    private void HandleSmallJumpStart(string sender, float time)
    {
        Vector2 jumpAmount = RandomUtility.InsideRing(minJumpDistance, maxJumpDistance);

        Vector3 jumpTarget = NavMeshUtility.GetClosestPosition((smallJumpDestination != Vector3Utility.zero
            ? smallJumpDestination
            : controlledTransform.Position) +
            new Vector3(jumpAmount.x, 0f, jumpAmount.y));

        spiderJump.JumpByDuration(jumpTarget, extraSmallJumpHeight, true, extraSmallJumpDuration + 0.22666667f);
        smallJumpIndex++;
        smallJumpAudioClip.SafePlay();
        smallJumpDestination = Vector3Utility.zero;
    }

    private void HandleVulnerableEnter()
    {
        SetStateImmediate(SpiderState.Vulnerable);
    }

    private void HandleSpawnEnter()
    {
        SetOpacity(1f);
        descendAudioClip.SafePlay();
    }

    /// <summary>
    /// In spit mode the index is set to smallJumpCount. When the spider is next in Jumping with the
    /// index unchanged, HandleJumping goes straight to shooting instead of doing small jumps.
    /// </summary>
    private void HandleSpawnLanding(string state, float time)
    {
        SpawningLandEffect();

        isVulnerable = true;

        if (attackMode == AttackMode.Spit)
        {
            smallJumpIndex = smallJumpCount;
            WaitForBeat(smallJumpDelay, smallJumpOffset);
        }
    }

    /// <summary>
    /// Leaves alone the states reached by being struck, escaping or despawning during the spawn
    /// clip; any other state becomes Idle.
    /// </summary>
    private void HandleSpawnExit()
    {
        switch (State)
        {
            case SpiderState.FlyingToWeak:
            case SpiderState.FlyingToDeath:
            case SpiderState.Escaping:
            case SpiderState.Despawned:
                return;
            default:
                SetStateImmediate(SpiderState.Idle);
                break;
        }
    }

    private void HandleFrozenExit()
    {
        SetOpacity(1f);
    }

    private void HandleHiddenEnter()
    {
        SetStateImmediate(SpiderState.Hidden);
    }

    private void HandleWebAttack()
    {
        SetStateImmediate(SpiderState.Spitting);
    }

    private void HandleHide()
    {
        SetStateImmediate(SpiderState.HidingOnGround);
    }

    /// <summary>
    /// Fires when the fly-to-death motion completes. The spider stays as Orb if its spawner has
    /// orbs to give, otherwise it despawns at once. HandleOrbsGone later despawns an Orb spider.
    /// </summary>
    private void HandleExploded()
    {
        if (deathOrbSpawner != null && deathOrbSpawner.deathOrbAmount > 0)
        {
            SetStateImmediate(SpiderState.Orb);
        }
        else
        {
            SetStateImmediate(SpiderState.Despawned);
        }

        flyToDeathAudioClip.SafeStop();

        if (explodeAudioClip != null)
        {
            explodeAudioClip.SafePlay();
            explodeAudioClip.SafeStop();
            
            DeprecatedAudioManager.PlayOnce(explodeAudioClip.audioSource.CachedAudioSource);
        }
    }

    private void HandleKnockbackEnter()
    {
        SetStateImmediate(SpiderState.Knockback);
    }

    /// <summary>
    /// Pool entry point. It resets state, the animator and leftover projectiles, hooks up events,
    /// registers the agent collider for damage and restores full health. The spider stays Frozen
    /// until Activate moves it to PreSpawning.
    /// </summary>
    public void Allocate()
    {
        DoReset();
        controlledAnimator.DoReset();

        if (healthbarCreator != null)
        {
            healthbar = healthbarCreator.TargetMatcher as HealthBar;
        }

        if (deathOrbSpawner != null)
        {
            deathOrbSpawner.OnOrbsCleared += HandleOrbsGone;
        }

        for (int i = 0; i < projectiles.Count; i++)
        {
            PoolManager.Free(projectiles[i]);
        }

        projectiles.Clear();

        SubscribeEventHandlers();

        HarmableManager.Add(this, collider.agentCollider);

        health = maxHealth;
    }

    /// <summary>
    /// Queues the attack instead of applying it, so it starts through UpdateState after the
    /// state-change delay. Ignored while escaping.
    /// </summary>
    public void Attack()
    {
        if (State == SpiderState.Escaping)
        {
            return;
        }

        NextState = AttackState;
    }

    /// <summary>
    /// Counterpart of Allocate. It resets, detaches handlers, frees the health bar, unregisters
    /// from damage and tells SpiderManager the spider is no longer active.
    /// </summary>
    public void Free()
    {
        DoReset();
        UnsubscribeEventHandlers();

        if (healthbarCreator != null)
        {
            healthbarCreator.Free();
        }

        HarmableManager.Remove(this);

        SpiderManager.Instance.DeactivateSpider(this);
        health = 0;
    }

    /// <summary>
    /// No collision while hidden or out of play, a normal agent collider on the ground, projectile
    /// collision for attack jumps and the death flight, and a trigger projectile for FlyingToWeak.
    /// SpawnVulnerable, Escaping and PreAttackJump are not listed, so they keep whatever mode was
    /// set before.
    /// </summary>
    private void SetColliderModeByState(SpiderState state)
    {
        switch (state)
        {
            case SpiderState.Frozen:
            case SpiderState.Idle:
            case SpiderState.PreSpawning:
            case SpiderState.Hiding:
            case SpiderState.Hidden:
            case SpiderState.Orb:
            case SpiderState.Despawned:
                collider.ColliderMode = SpiderColliderMode.NoCollision;
                break;

            case SpiderState.Spawning:
            case SpiderState.Flanking:
            case SpiderState.Jumping:
            case SpiderState.SpitTargeting:
            case SpiderState.PreSpit:
            case SpiderState.Spitting:
            case SpiderState.PostSpit:
            case SpiderState.Vulnerable:
            case SpiderState.RecoveringVulnerable:
            case SpiderState.Recovering:
            case SpiderState.HidingOnGround:
            case SpiderState.PreKnockback:
            case SpiderState.Knockback:
            case SpiderState.Blocking:
            case SpiderState.Weak:
            case SpiderState.RecoverFromWeak:
                collider.ColliderMode = SpiderColliderMode.Agent;
                break;

            case SpiderState.AttackJumping:
            case SpiderState.FlyingToDeath:
                collider.ColliderMode = SpiderColliderMode.Projectile;
                break;

            case SpiderState.FlyingToWeak:
                collider.ColliderMode = SpiderColliderMode.ProjectileTrigger;
                break;
        }
    }

    #endregion [ICombatant Methods]

    #region [ICreatable Methods]

    private void DoReset()
    {
        // DoReset sets Frozen through the property rather than SetStateImmediate, so no listeners
        // or entry actions run. The collider mode is therefore set directly below. Both Allocate
        // and Free call DoReset.
        onStateChanged.Clear();

        if (deathOrbSpawner != null)
        {
            deathOrbSpawner.Reset();
        }

        State = SpiderState.Frozen;
        nextState = State;
        nextStateChange = 0f;
        // +infinity marks that no jump damage is pending.
        nextJumpDamage = float.PositiveInfinity;
        smallJumpIndex = 0;
        knockbackTarget = default(Vector3);
        dspWaitUntil = null;
        waitUntil = null;
        spiderMovement.State = SpiderMovement.MovementState.None;

        collider.ColliderMode = SpiderColliderMode.NoCollision;

        if (shadowInterpolator != null)
        {
            shadowInterpolator.SetT(0f);
        }
        RendererActive(false);
        spiderMovement.DoReset();
    }

    #endregion [ICreatable Methods]

    #region [IPoolable Methods]

    public void Activate()
    {
        SpiderManager.Instance.ActivateSpider(this);
        // PreSpawning makes HandlePreSpawning place the spider on the ground and start Spawning.
        SetStateImmediate(SpiderState.PreSpawning);
    }
    #endregion [IPoolable Methods]

    #region [Public/Internal Methods]

    /// <summary>
    /// Sets the animator's Escape flag and drops pending jump and web-attack triggers so that none
    /// of them fires first. The spider's own state does not change until the Escape clip's enter
    /// callback switches it to Escaping.
    /// </summary>
    public void Escape()
    {
        smallJumpIndex = 0;
        isShooting = false;

        animatorParameter.SetBool(SpiderAnimatorParameter.Escape, true);
        animatorParameter.ResetTrigger(SpiderAnimatorParameter.AttackJump);
        animatorParameter.ResetTrigger(SpiderAnimatorParameter.SmallJump);
        animatorParameter.ResetTrigger(SpiderAnimatorParameter.WebAttack);

        animatorParameter.SetBool(SpiderAnimatorParameter.Weak, false);
        animatorParameter.SetBool(SpiderAnimatorParameter.IsShooting, false);
    }

    /// <summary>
    /// Runs every frame. It fades the material toward opacityTarget and, while shooting, fires one
    /// projectile each time delayBetweenProjectiles is exceeded.
    /// </summary>
    private void Update()
    {
        opacityMaterial.SetFloat(OPACITY_PROPERTY, MathUtility.MoveTowards(
            opacityMaterial.GetFloat(OPACITY_PROPERTY),
            opacityTarget,
            OpacityFadeSpeed,
            Time.deltaTime));

        if (isShooting)
        {
            // PostSpit sets the timer to +infinity, so the first frame fires at once. The count
            // check runs after firing, so the volley stops when the list length reaches a multiple
            // of projectileAmount. With an amount of 3 and an empty list, shots 1 to 3 fire and
            // StopShooting runs on the frame of the third. The list is not cleared between
            // volleys, so later volleys stop at 6, 9 and so on.
            projectileTimer += Time.deltaTime;
            if (projectileTimer > delayBetweenProjectiles)
            {
                projectileTimer = 0f;
                FireProjectile();
            }
            if (projectiles.Count % projectileAmount == 0)
            {
                StopShooting();
            }
        }
    }

    /// <summary>
    /// Ends the volley and queues Jumping with the index reset, so a fresh small-jump sequence
    /// follows after the state-change delay.
    /// </summary>
    private void StopShooting()
    {
        isShooting = false;
        animatorParameter.SetBool(SpiderAnimatorParameter.IsShooting, false);
        NextState = SpiderState.Jumping;

        smallJumpIndex = 0;
    }

    /// <summary>
    /// Order per physics tick: apply a queued state if its delay has passed, run the current
    /// state's behaviour, update the movement constraints, then deliver any jump damage that is
    /// due. Inside FixedUpdate, Unity's Time.deltaTime is the fixed step, and the rotation code
    /// uses it.
    /// </summary>
    private void FixedUpdate()
    {
        UpdateState();
        HandleState();
        HandleConstraints();

        // Damage is dealt once, because the deadline goes back to +infinity right after.
        if (Time.time >= nextJumpDamage)
        {
            PlayerManager.Health.Hit(jumpDamage, DamageType.Physical, false);
            nextJumpDamage = float.PositiveInfinity;
            hitPlayerAudioClip.SafePlay();
        }
    }

    /// <summary>
    /// Aims along the flat direction to the player. If prediction is enabled both in SpiderManager
    /// and on this spider, it aims along FindDirectionToPlayer's estimate over the attack jump's
    /// distance and clip length instead. Each projectile is given the spider's own collider and is
    /// kept in projectiles.
    /// </summary>
    private GenericProjectile FireProjectile()
    {
        Vector2 direction;
        if (SpiderManager.Instance.attackPredictionEnabled && canPredict)
        {
            direction = FindDirectionToPlayer(
                    controlledTransform.Position.xz(), attackDistance, ATTACK_JUMP_ANIMATION_DURATION);
        }
        else
        {
            direction = (PlayerManager.Position.xz() - controlledTransform.Position.xz()).normalized;
        }

        var projectile = PoolManager.Allocate(projectilePrefab, projectileFiringPoint.position);
        projectiles.Add(projectile);
        projectile.Fire(direction, collider.agentCollider);

        if (spitFireParticles != null)
        {
            spitFireParticles.Play();
        }

        attackAudioClip.SafePlay();

        return projectile;
    }

    private void OnTriggerEnter(Collider col)
    {
        // Only contact that begins during Jumping counts; leaving the trigger clears the flag in
        // any state.
        if (State == SpiderState.Jumping && PlayerManager.IsPlayer(col))
        {
            touchingPlayer = true;
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (PlayerManager.IsPlayer(col))
        {
            touchingPlayer = false;
        }
    }

    private void ConstrainMovement(bool state)
    {
        if (state)
        {
            controlledTransform.Constraints |= RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        }
        else
        {
            controlledTransform.Constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);
        }
    }

    /// <summary>
    /// Freezes X and Z only while Jumping and touching the player. This is checked again every
    /// tick, so the freeze lifts as soon as either condition ends.
    /// </summary>
    private void HandleConstraints()
    {
        bool stateCond = false;
        switch (State)
        {
            case SpiderState.Jumping:
                stateCond = true;
                break;
            default:
                break;
        }
        ConstrainMovement(stateCond && touchingPlayer);
    }

    /// <summary>
    /// A player hit during an attack jump schedules damage jumpDamageDelay seconds later instead of
    /// applying it now. ReceiveDamage resets that deadline, so striking the spider first cancels
    /// the hit. With knockback enabled, the spider is pushed along the contact normal.
    /// </summary>
    private void HandleCollisionEnter(Collision collision)
    {
        if (PlayerManager.IsPlayer(collision.transform) && State == SpiderState.AttackJumping)
        {
            nextJumpDamage = Time.time + jumpDamageDelay;

            if (canBeKnockedBack)
            {
                Knockback(collision.contacts.GetNormal());
            }
        }
    }

    private void HandleEscapeEnter()
    {
        SetStateImmediate(SpiderState.Escaping);
    }

    private void HandleSpawnVulnerable(string state, float time)
    {
        SetStateImmediate(SpiderState.SpawnVulnerable);
    }

    private void HandleOrbsGone(DeathOrbSpawner spawner)
    {
        if (State == SpiderState.Orb)
        {
            SetStateImmediate(SpiderState.Despawned);
        }
    }

    /// <summary>
    /// Except while an orb or escaping, restarts a small-jump sequence. The first jump is centred
    /// on the target that could not be reached.
    /// </summary>
    private void HandlePathfindingFailed(Vector3 lastTarget)
    {
        if (State == SpiderState.Orb || State == SpiderState.Escaping)
        {
            return;
        }

        smallJumpDestination = lastTarget;

        NextState = SpiderState.Jumping;

        smallJumpIndex = 0;
    }

    #endregion [Public/Private Methods]



    #region [Knockback]

    /// <summary>
    /// The target is knockbackDistance along the flat direction, at the current height, snapped to
    /// the nav mesh. For example, direction (3,0,4) with a distance of 2 gives a point 1.2 along X
    /// and 1.6 along Z. A zero direction normalizes to zero and leaves the target at the current
    /// position. PreKnockback stops movement and triggers the clip, and the Knockback clip's enter
    /// callback then performs the jump.
    /// </summary>
    public void Knockback(Vector3 direction)
    {
        if (State == SpiderState.Despawned)
        {
            return;
        }

        Vector2 knockbackTargetViewXZ = Position.xz() + direction.xz().normalized * knockbackDistance;
        knockbackTarget = NavMeshUtility.GetClosestPosition(new Vector3(knockbackTargetViewXZ.x, Position.y, knockbackTargetViewXZ.y));
        SetStateImmediate(SpiderState.PreKnockback);
    }

    #endregion [Knockback]

    #region [State]

    /// <summary>
    /// Applies a queued NextState no sooner than 1.2 s after the previous change applied here. A
    /// change at 10.0 s means the next queued change waits until after 11.2 s. Immediate changes do
    /// not move this deadline.
    /// </summary>
    private void UpdateState()
    {
        if (State != nextState && Time.time > nextStateChange)
        {
            SetStateImmediate(nextState);
            nextStateChange = Time.time + STATE_CHANGE_DELAY;
        }
    }

    /// <summary>
    /// Sets both State and NextState, so any queued change is dropped. Listeners are told before
    /// the movement and collider modes update, and then the entry actions run. Several of those
    /// actions set a wait that HandleState later checks through SetStateIfDoneWaiting.
    /// </summary>
    private void SetStateImmediate(SpiderState state)
    {
        State = state;
        nextState = state;

        onStateChanged.Invoke(this, state);

        SetMovementState(state);
        SetColliderModeByState(state);

        switch (state)
        {
            case SpiderState.Spawning:
                if (shadowInterpolator != null)
                {
                    shadowInterpolator.SetT(0f);
                    shadowInterpolator.SetTarget(1f);
                }
                animatorParameter.SetTrigger(SpiderAnimatorParameter.Spawn);

                // On spawning, the health bar is shown only if the spider is already damaged.
                if (healthbar != null && health < maxHealth)
                {
                    healthbar.SetVisible(true, false);
                }
                break;
            case SpiderState.Flanking:
                SpiderManager.Instance.ActivateSpider(this);
                break;
            case SpiderState.Jumping:
                // The index is reset only in jump mode. In spit mode a value set elsewhere, such
                // as smallJumpCount at spawn landing, carries into this state.
                if (attackMode == AttackMode.Jump)
                {
                    smallJumpIndex = 0;
                }
                WaitForBeat(smallJumpDelay, smallJumpOffset);
                break;
            case SpiderState.PreAttackJump:
                WaitForBeat(spiderPreJumpDelay, spiderPreJumpOffset);
                break;
            case SpiderState.AttackJumping:
                SetAttackJump();
                break;
            case SpiderState.SpitTargeting:
            case SpiderState.PreSpit:
                break;
            case SpiderState.Spitting:
                // About 0.667 s before PostSpit starts the volley.
                Wait(WEB_ATTACK_START_NORMALIZED * WEB_ATTACK_ANIMATION_DURATION);
                break;
            case SpiderState.PostSpit:
                isShooting = true;
                // +infinity makes the very next Update fire the first projectile.
                projectileTimer = float.PositiveInfinity;
                break;
            case SpiderState.Vulnerable:
                isVulnerable = true;
                Wait(vulnerableDuration);
                break;
            case SpiderState.RecoveringVulnerable:
                animatorParameter.SetTrigger(SpiderAnimatorParameter.Recover);
                Wait(RECOVER_START_NORMALIZED * RECOVER_ANIMATION_DURATION);
                break;
            case SpiderState.Recovering:
                isVulnerable = false;
                break;
            case SpiderState.HidingOnGround:
                Wait(HIDE_START_NORMALIZED * HIDE_ANIMATION_DURATION);
                break;
            case SpiderState.Hiding:
                if (healthbar != null)
                {
                    healthbar.SetVisible(false, false);
                }
                if (shadowInterpolator != null)
                {
                    shadowInterpolator.SetTarget(0f);
                }
                break;
            case SpiderState.Hidden:
                SetOpacity(0f);
                Wait(hiddenDuration);
                break;
            case SpiderState.PreKnockback:
                spiderMovement.State = SpiderMovement.MovementState.None;
                animatorParameter.SetTrigger(SpiderAnimatorParameter.Knockback);
                break;
            case SpiderState.Knockback:
                // A low 0.2 jump over about 0.231 s, with a wait of the same length before
                // returning to Flanking.
                spiderJump.JumpByDuration(knockbackTarget, 0.2f, true, KNOCKBACK_DURATION);
                Wait(KNOCKBACK_DURATION);
                break;
            case SpiderState.Blocking:
                break;
            case SpiderState.FlyingToWeak:
                StartFlyToWeak();
                animatorParameter.SetBool(SpiderAnimatorParameter.Weak, true);
                break;
            case SpiderState.Weak:
                Wait(weakDuration);
                break;
            case SpiderState.RecoverFromWeak:
                // Weakness ends with full health restored and the bar refreshed.
                health = maxHealth;

                UpdateHealthbar();

                animatorParameter.SetBool(SpiderAnimatorParameter.Weak, false);
                Wait(RECOVER_START_NORMALIZED * RECOVER_ANIMATION_DURATION);
                break;
            case SpiderState.FlyingToDeath:
                SetupDying();
                if (shadowInterpolator != null)
                {
                    shadowInterpolator.SetTarget(0f);
                }
                break;
            case SpiderState.Escaping:
                Wait(ESCAPE_ANIMATION_DURATION);
                break;
            case SpiderState.Orb:
                RendererActive(false);
                break;
            case SpiderState.Despawned:
                // Hands the spider back to the pool.
                PoolManager.Free(this);
                break;

            case SpiderState.SpawnVulnerable:
                break;
        }
    }

    /// <summary>
    /// Per-tick behaviour. Most timed states call SetStateIfDoneWaiting to move on once the wait
    /// set on entry has passed. Flanking, Jumping, PreAttackJump, AttackJumping and Blocking keep
    /// turning toward the player. States with empty cases advance only through animator or
    /// component callbacks.
    /// </summary>
    private void HandleState()
    {
        switch (State)
        {
            case SpiderState.Frozen:
                break;
            case SpiderState.Idle:
                HandleIdle();
                break;
            case SpiderState.PreSpawning:
                HandlePreSpawning();
                break;
            case SpiderState.Spawning:
                break;
            case SpiderState.Flanking:
                Rotate();
                if (ShouldBlock())
                {
                    // Queued rather than immediate, so blocking is subject to the state-change
                    // delay.
                    NextState = SpiderState.Blocking;
                }
                break;
            case SpiderState.Jumping:
                Rotate();
                HandleJumping();
                break;
            case SpiderState.PreAttackJump:
                Rotate();

                SetStateIfDoneWaiting(SpiderState.AttackJumping);

                break;
            case SpiderState.AttackJumping:
                Rotate();
                break;
            case SpiderState.SpitTargeting:
                TargetRotate();

                SetStateIfDoneWaiting(SpiderState.PreSpit);

                break;
            case SpiderState.PreSpit:
                TargetRotate();

                SetStateIfDoneWaiting(SpiderState.Spitting);

                break;
            case SpiderState.Spitting:
                SetStateIfDoneWaiting(SpiderState.PostSpit);
                break;
            case SpiderState.PostSpit:
                TargetRotate();
                break;
            case SpiderState.Vulnerable:
                SetStateIfDoneWaiting(SpiderState.RecoveringVulnerable);
                break;
            case SpiderState.RecoveringVulnerable:
                SetStateIfDoneWaiting(SpiderState.Recovering);
                break;
            case SpiderState.HidingOnGround:
                SetStateIfDoneWaiting(SpiderState.Hiding);
                break;
            case SpiderState.Hidden:
                SetStateIfDoneWaiting(SpiderState.PreSpawning);
                break;
            case SpiderState.Knockback:
                SetStateIfDoneWaiting(SpiderState.Flanking);
                break;
            case SpiderState.Blocking:
                Rotate();
                // Returns to flanking only if nothing else has been queued in the meantime.
                if (!ShouldBlock() && NextState == SpiderState.Blocking)
                {
                    NextState = SpiderState.Flanking;
                }
                break;
            case SpiderState.FlyingToWeak:
                break;
            case SpiderState.Weak:
                SetStateIfDoneWaiting(SpiderState.RecoverFromWeak);
                break;
            case SpiderState.RecoverFromWeak:
                break;
            case SpiderState.FlyingToDeath:
                break;
            case SpiderState.Escaping:
                SetStateIfDoneWaiting(SpiderState.Despawned);
                break;
            case SpiderState.Despawned:
                break;
            default:
                break;
        }
    }
    #endregion [State]

    #region [FX]

    private void RendererActive(bool state)
    {
        renderer.enabled = state;
    }

    /// <summary>
    /// Restarts the landing particles from time zero so that a repeat landing plays them in full.
    /// </summary>
    private void SpawningLandEffect()
    {
        if (spawningLandingParticles != null)
        {
            spawningLandingParticles.Time = 0f;
            spawningLandingParticles.Play();
        }

        attackJumpLandAudioClip.SafePlay();
    }
    #endregion [FX]

    #region [Jump]

    /// <summary>
    /// Jump height scales with how far away the chosen point is. With weakFallbackDistance 8 and a
    /// point 4 away, the height is half of weakFallbackHeight, and the jump always takes
    /// weakFallbackDuration.
    /// </summary>
    private void StartFlyToWeak()
    {
        Vector3 position = GetFlyToWeakPosition();

        float length = Vector3.Distance(Position, position);

        float lengthT = (length / weakFallbackDistance);

        spiderJump.JumpByDuration(position, weakFallbackHeight * lengthT,
                                   true, weakFallbackDuration);
    }

    /// <summary>
    /// Searches for a reachable landing point away from the player. It tries up to 8 distances,
    /// from the full weakFallbackDistance down by an eighth each time, and 12 headings at each
    /// distance. Each candidate is raised by weakFallbackHeight, grounded onto the nav mesh while
    /// ignoring the player layer, and kept only if it can be reached. If none of the 96 candidates
    /// works, the spider stays where it is.
    /// </summary>
    private Vector3 GetFlyToWeakPosition()
    {
        float distanceBetweenAttempts = weakFallbackDistance * 0.125f;

        Vector2 playerDirection = (Position.xz() - PlayerManager.Position.xz()).normalized;

        Vector3 direction = new Vector3(playerDirection.x, 0f, playerDirection.y);

        // This shouldn't be possible for weak falling
        if (direction == Vector3Utility.zero)
        {
            // Picks a random flat heading when the spider and the player share the same XZ
            // position.
            direction = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3Utility.up) * Vector3Utility.forward;
        }

        for (int attempt = 0; attempt < 8; attempt++)
        {
            float angleDegrees = 0f;

            float distance = weakFallbackDistance - attempt * distanceBetweenAttempts;

            for (int angleAttempt = 0; angleAttempt < 12; angleAttempt++)
            {
                // The sign alternates and the step grows, so the heading sweeps outward on both
                // sides: 0, 30, -30, 60, -60, 90, -90, 120, -120, 150, -150, 180 degrees.
                int multiplier = (angleAttempt % 2) * 2 - 1;

                angleDegrees += multiplier * angleAttempt * 30f;

                Vector3 delta = Quaternion.AngleAxis(angleDegrees, Vector3Utility.up) * (direction * distance);

                Vector3 destination = Position + delta + new Vector3(0f, weakFallbackHeight, 0f);

                if (spiderMovement.GetNavMeshGroundedPosition(destination, out Vector3 nextPosition, collider.Mask & ~collider.PlayerMask)
                    && NavMeshUtility.CanReach(Position, nextPosition))
                {
                    return nextPosition;
                }
            }
        }

        return Position;
    }

    /// <summary>
    /// Jumps attackDistance toward the player, or toward the predicted intercept, snapped to the
    /// nav mesh. The jump lasts 0.4 of the 50/30 s clip, about 0.667 s.
    /// </summary>
    private void SetAttackJump()
    {
        animatorParameter.SetTrigger(SpiderAnimatorParameter.AttackJump);

        if (!PlayerManager.Health.CanBeHit)
        {
            SetStateImmediate(SpiderState.Flanking);
        }

        Vector2 direction;
        if (SpiderManager.Instance.attackPredictionEnabled && canPredict)
        {

            direction = FindDirectionToPlayer(
                    controlledTransform.Position.xz(), attackDistance, ATTACK_JUMP_ANIMATION_DURATION);
        }
        else
        {
            direction = (PlayerManager.Position.xz() - controlledTransform.Position.xz()).normalized;
        }

        Vector3 target = NavMeshUtility.GetClosestPosition(
                        controlledTransform.Position + new Vector3(direction.x, 0f, direction.y) * attackDistance);

        float length = Vector3.Distance(target, Position);
        // Height scales with the actual length of the jump. A target that the nav mesh shortens to
        // half of attackDistance gives half of attackHeight.
        float lengthT = (length / attackDistance);

        spiderJump.JumpByDuration(target, attackHeight * lengthT,
                                   true, (ATTACK_JUMP_END_NORMALIZED - ATTACK_JUMP_START_NORMALIZED) * ATTACK_JUMP_ANIMATION_DURATION);

        attackAudioClip.SafePlay();
    }

    #endregion [Jump]

    #region [Dying]

    /// <summary>
    /// Hides the health bar, marks the animator as not alive, reports a victory exit to
    /// SpiderManager and drops orbs at the current position.
    /// </summary>
    private void SetupDying()
    {
        if (healthbar != null)
        {
            healthbar.SetVisible(false, false);
        }

        animatorParameter.SetBool(SpiderAnimatorParameter.Alive, false);

        SpiderManager.Instance.DeactivateSpider(this, CombatExitType.Victory);

        if (deathOrbSpawner != null)
        {
            deathOrbSpawner.SpawnOrb(transform.position);
        }

        flyToDeathAudioClip.SafePlay();
    }

    #endregion [Dying]

    #region [Movement]

    /// <summary>
    /// Only Flanking and Blocking move the spider on its own; every other state stops
    /// SpiderMovement.
    /// </summary>
    private void SetMovementState(SpiderState state)
    {
        switch (state)
        {
            case SpiderState.Flanking:
                spiderMovement.State = SpiderMovement.MovementState.ExpandToFlank;
                break;
            case SpiderState.Blocking:
                spiderMovement.State = SpiderMovement.MovementState.ExpandToBlock;
                break;
            default:
                spiderMovement.State = SpiderMovement.MovementState.None;
                break;
        }
    }

    /// <summary>
    /// Zero when there is no player controller, so blocking and predicted aiming treat the player
    /// as standing still.
    /// </summary>
    private Vector3 PlayerVelocity
    {
        get
        {
            if (PlayerManager.Controller != null)
            {
                return PlayerManager.Controller.velocity;
            }
            else
            {
                return Vector3Utility.zero;
            }
        }
    }

    /// <summary>
    /// Returns whether the transition happened, so callers can tell a finished wait from a pending
    /// one.
    /// </summary>
    private bool SetStateIfDoneWaiting(SpiderState state)
    {
        if (IsDoneWaiting())
        {
            SetStateImmediate(state);

            return true;
        }

        return false;
    }

    private bool ShouldBlock()
    {
        // No blocking when Idle, Jumping or Despawned is queued, or when the current state is one
        // that must not be interrupted.
        switch (NextState)
        {
            case SpiderState.Idle:
            case SpiderState.Jumping:
            case SpiderState.Despawned:
                return false;
        }

        switch (State)
        {
            case SpiderState.Idle:
            case SpiderState.Jumping:
            case SpiderState.PreKnockback:
            case SpiderState.Knockback:
            case SpiderState.Despawned:
                return false;
        }

        if (!SpiderManager.Instance.blockingEnabled || !canBlock)
        {
            return false;
        }

        Vector2 fromPlayer = controlledTransform.Position.xz() - PlayerManager.Position.xz();
        float distanceToPlayer = fromPlayer.magnitude;

        // Only a player within 12 units who is moving faster than 0.1 units per second can be
        // blocked.
        if (distanceToPlayer > BLOCK_MAX_DISTANCE || PlayerVelocity.sqrMagnitude <= BLOCK_TARGET_MINIMUM_VELOCITY_SQUARED)
        {
            return false;
        }

        // The required alignment between the player's facing and the direction from the player to
        // the spider grows with distance. At 0 units the dot product only has to be at least -0.2,
        // at 6 units at least 0.3, and at 12 units at least 0.8.
        return Vector2.Dot(fromPlayer.normalized, PlayerManager.Forward.xz()) >=
            Mathf.Lerp(-0.2f, 0.8f, distanceToPlayer / BLOCK_MAX_DISTANCE);
    }

    /// <summary>
    /// Only a flanking or blocking spider that has finished its expand movement and has canAttack
    /// set can be told to attack.
    /// </summary>
    public bool CanAttack
    {
        get
        {
            switch (State)
            {
                case SpiderState.Flanking:
                case SpiderState.Blocking:
                    return !spiderMovement.IsExpanding && canAttack;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Runs every tick while PreSpawning. It finds the ground under the spider with a downward ray,
    /// grounds that point on the nav mesh, moves the spider there and starts Spawning. If no
    /// attempt succeeds, the state stays and it tries again on the next tick.
    /// </summary>
    private void HandlePreSpawning()
    {
        const int ATTEMPTS = 10;
        for (int i = 0; i < ATTEMPTS; i++)
        {
            if (GetRandomPoint(out Vector3 point)
                && spiderMovement.GetNavMeshGroundedPosition(point, out Vector3 groundedPosition, collider.AgentColliderMask))
            {
                transform.position = groundedPosition;
                SetStateImmediate(SpiderState.Spawning);

                break;
            }
        }
    }

    /// <summary>
    /// Casts straight down, with unlimited range, from one unit above the current position against
    /// the agent collider mask. The point is the hit, or the unchanged position when nothing is
    /// hit.
    /// </summary>
    private bool GetRandomPoint(out Vector3 point)
    {
        point = transform.position;

        if (Physics.Raycast(point + Vector3Utility.up, Vector3Utility.down, out RaycastHit hit,
            float.PositiveInfinity, collider.AgentColliderMask))
        {
            point = hit.point;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Acts only once per beat wait, because IsDoneWaiting clears dspWaitUntil when it passes and
    /// HandleJumpDone sets a new one after each landing. While jumps remain, it triggers the
    /// SmallJump clip, whose callback performs the jump. After the last one, jump mode goes to
    /// PreAttackJump and spit mode turns on the animator's shooting flag.
    /// </summary>
    private void HandleJumping()
    {
        if (dspWaitUntil.HasValue && IsDoneWaiting())
        {
            if (smallJumpIndex < smallJumpCount)
            {
                animatorParameter.SetTrigger(SpiderAnimatorParameter.SmallJump);
            }
            else if (smallJumpIndex >= smallJumpCount)
            {
                if (attackMode == AttackMode.Jump)
                {
                    SetStateImmediate(SpiderState.PreAttackJump);
                }
                else
                {
                    animatorParameter.SetBool(SpiderAnimatorParameter.IsShooting, true);
                }

                smallJumpIndex = 0;
            }
        }
    }

    /// <summary>
    /// Starts flanking at once, bypassing the delay, when the player exists, can be attacked and is
    /// within aggroRange on the XZ plane. Squared distances avoid a square root.
    /// </summary>
    private void HandleIdle()
    {
        if (PlayerManager.PlayerExists && PlayerManager.CanBeAttacked &&
                VectorUtility.SquareDistanceXZ(Position, PlayerManager.Position) < aggroRange * aggroRange)
        {
            SetStateImmediate(SpiderState.Flanking);
        }
    }

    /// <summary>
    /// A flanking spider whose player is beyond targetLostRange on the XZ plane reports an escape
    /// exit and queues Idle.
    /// </summary>
    private void UpdateTargetLost()
    {
        if (State == SpiderState.Flanking &&
            PlayerManager.PlayerExists &&
            VectorUtility.SquareDistanceXZ(Position, PlayerManager.Position) > targetLostRange * targetLostRange)
        {
            SpiderManager.Instance.DeactivateSpider(this, CombatExitType.Escape);
            NextState = SpiderState.Idle;
        }
    }

    /// <summary>
    /// +infinity comes from a zero gap before the beat and becomes float.MaxValue before it reaches
    /// the animator.
    /// </summary>
    private void SetSmallJumpSpeedMultiplier(float multiplier)
    {
        if (float.IsPositiveInfinity(multiplier))
        {
            multiplier = float.MaxValue;
        }

        animatorParameter.SetFloat(SpiderAnimatorParameter.SmallJumpSpeedMultiplier, multiplier);
    }
    #endregion [Movement]

    #region Calculation

    /// <summary>
    /// Computes the direction the persuer should travel in order to intercept the target based on their current velocity.
    /// </summary>
    private Vector2 FindDirectionToPlayer(Vector2 persuerOrigin, float persuerLength, float attackDuration)
    {
        // Smaller is better
        float bestSquareDistance = float.PositiveInfinity;
        Vector2 bestDirection = Vector2Utility.zero;

        const int ATTEMPTS = 50;

        // Calculations here are in XZ - a direction in XZ can be applied to Y
        for (int i = 0; i < ATTEMPTS; i++)
        {
            // Samples 50 evenly spaced times from 0 up to 49/50 of attackDuration. With the attack
            // jump's 50/30 s clip, that is one sample every 1/30 s up to about 1.63 s.
            float time = i * (1.0f / ATTEMPTS) * attackDuration;
            Vector2 candidatePosition = PlayerManager.Movement.PredictPosition(time).xz();

            Vector2 candidateDirection = (candidatePosition - persuerOrigin).normalized;

            /* How close the persuer gets to the target by traveling in the candidate direction
               i.e. if the candidate target is directly behind, travelling in the candidate direction will fail
               and distance will be large.
            */
            float distance = VectorUtility.SquareDistance(candidateDirection * persuerLength, candidatePosition);

            // Keeps the candidate with the smallest squared distance; ties keep the earlier
            // sample.
            if (distance < bestSquareDistance)
            {
                bestDirection = candidateDirection;
                bestSquareDistance = distance;
            }
        }

        // Correct it if it's behind the spider
        if (Vector2.Dot(bestDirection, PlayerManager.Position.xz() - persuerOrigin) < 0f)
        {
            bestDirection = -bestDirection;
        }

        return bestDirection;
    }

    private float GetPlayerSquareDistance()
    {
        return VectorUtility.SquareDistanceXZ(controlledTransform.Position, PlayerManager.Position);
    }
    #endregion [Calculation]

    #region Rotation
    private void Rotate()
    {
        // Turns toward the player on the flat plane by at most rotationSpeed degrees per second,
        // scaled by the step time.
        Quaternion rotation =
            Quaternion.LookRotation((PlayerManager.Position - controlledTransform.Position).ReplaceY(0f));
        controlledTransform.Rotation = Quaternion.RotateTowards(controlledTransform.Rotation, rotation, rotationSpeed * Time.deltaTime);
    }

    private void TargetRotate()
    {
        if (canPredict)
        {
            PredictRotate();
            return;
        }
        Rotate();
    }

    private void PredictRotate()
    {
        // Looks ahead by the time left on the current wait plus the web attack's 0.667 s. With 0.3
        // s left, it aims at where the player's current velocity puts them 0.967 s from now.
        float time = (waitUntil.HasValue ? waitUntil.Value : Time.time) - Time.time + WEB_ATTACK_START_NORMALIZED * WEB_ATTACK_ANIMATION_DURATION;

        Quaternion rotation =
            Quaternion.LookRotation((PlayerManager.Position + PlayerVelocity * time - controlledTransform.Position).ReplaceY(0f));
        controlledTransform.Rotation = Quaternion.RotateTowards(controlledTransform.Rotation, rotation, rotationSpeed * Time.deltaTime);
    }


    #endregion
    #region Methods - ICombatant

    public Vector3 Position => controlledTransform.Position;

    #endregion

    #region Methods - Public

    /// <summary>
    /// Sets this spider to the dieing state
    /// </summary>
    public void FlyToDeath(Transform awayFrom)
    {
        // Direction is away from awayFrom on the XZ plane.
        FlyToDeath(((transform.position - awayFrom.position).xz()).normalized);
    }

    /// <summary>
    /// Sets this spider to the dieing state
    /// </summary>
    public void FlyToDeath(Vector2 direction)
    {
        // Health is zeroed before the flight so that nothing reads the spider as still alive
        // during it.
        health = 0;
        flyToDeath.Fly(direction);
        SetStateImmediate(SpiderState.FlyingToDeath);
    }

    #endregion

    #region Methods - IHarmable

    /// <summary>
    /// Always reports the hit as received. During an attack jump, while Weak, or in Knockback with
    /// jump damage still pending, any hit kills the spider outright by flying it off along the
    /// player's facing. Otherwise damage counts only when both IsHarmable and isVulnerable hold. In
    /// every case a pending jump hit on the player is cancelled.
    /// </summary>
    public bool ReceiveDamage(int amount, Component source, DamageType damageType)
    {
        // Killing the spider in the air
        if (State == SpiderState.AttackJumping || State == SpiderState.Weak || (State == SpiderState.Knockback && !float.IsPositiveInfinity(nextJumpDamage)))
        {
            EnemyHitManager.RegisterHit(new EnemyHitManager.EnemyHit(this, amount, true, damageType));
            FlyToDeath(PlayerManager.Forward.xz());
            if (State == SpiderState.AttackJumping)
            {
                getHitInAirAudioClip.SafePlay();
            }
            else
            {
                getHitAudioClip.SafePlay();
            }
        }
        else if (IsHarmable && isVulnerable)
        {
            // Clamped to 0..maxHealth: with health 2 and a 3-point hit, health becomes 0 and the
            // spider goes to FlyingToWeak. A surviving spider may be knocked back away from the
            // source.
            health = Mathf.Clamp(health - amount, 0, maxHealth);

            UpdateHealthbar();

            EnemyHitManager.RegisterHit(new EnemyHitManager.EnemyHit(this, amount, false, damageType));

            if (health <= 0)
            {
                SetStateImmediate(SpiderState.FlyingToWeak);
            }
            else if (canBeKnockedBack)
            {
                Knockback(Position - source.GetComponent<Transform>().position);
            }

            getHitAudioClip.SafePlay();
        }

        nextJumpDamage = float.PositiveInfinity;
        return true;
    }

    /// <summary>
    /// Shows the bar and sets its fraction, for example 3 of 5 health gives 0.6.
    /// </summary>
    private void UpdateHealthbar()
    {
        if (healthbar != null)
        {
            healthbar.SetVisible(true, false);
            if (health <= 0)
            {
                healthbar.SetHealth(0f, false);
            }
            else
            {
                healthbar.SetHealth((float)health / maxHealth, false);
            }
        }
    }

    /// <summary>
    /// States in which ordinary damage applies. Weak is absent because ReceiveDamage handles it
    /// first as an instant kill.
    /// </summary>
    public bool IsHarmable
    {
        get
        {
            switch (State)
            {
                default:
                    return false;
                case SpiderState.Idle:
                case SpiderState.SpawnVulnerable:
                case SpiderState.Flanking:
                case SpiderState.Jumping:
                case SpiderState.AttackJumping:
                case SpiderState.SpitTargeting:
                case SpiderState.PreSpit:
                case SpiderState.Spitting:
                case SpiderState.PostSpit:
                case SpiderState.Vulnerable:
                case SpiderState.RecoveringVulnerable:
                case SpiderState.Recovering:
                case SpiderState.PreKnockback:
                case SpiderState.Knockback:
                case SpiderState.Blocking:
                case SpiderState.RecoverFromWeak:
                case SpiderState.PreAttackJump:
                    return true;
            }
        }
    }
    #endregion Methods

    #region State

    /// <summary>
    /// Checks the DSP deadline first, then the game-time deadline. Each one is cleared once passed,
    /// and any one still pending returns false. With neither set, the result is true at once.
    /// </summary>
    private bool IsDoneWaiting()
    {
        if (dspWaitUntil.HasValue)
        {
            if (DeprecatedAudioManager.DspTime > dspWaitUntil.Value)
            {
                dspWaitUntil = null;
            }
            else
            {
                return false;
            }
        }
        if (waitUntil.HasValue)
        {
            if (Time.time > waitUntil.Value)
            {
                waitUntil = null;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Will cause any state transitions to be ignored until the specified number of seconds have passed.
    /// </summary>
    private void Wait(float seconds)
    {
        waitUntil = Time.time + seconds;
    }

    /// <summary>
    /// Will cause any state transitions to be ignored until the next spider beat has passed.
    /// Specify a minimum delay to skip beats that are too soon.
    /// </summary>
    /// <param name="minimumDelay">Prevents the jump from occuring too early when coming off back to back beats.</param>
    private void WaitForBeat(float minimumDelay, float offset)
    {
        // The start is pushed ahead by minimumDelay or by -offset, whichever is larger. For
        // example, with a delay of 0.3 and an offset of -0.5, the search starts 0.5 s ahead; a
        // beat 0.9 s ahead then gives a wake time 0.4 s from now.
        double beginTime = DeprecatedAudioManager.DspTime + Mathf.Max(minimumDelay, -offset);

        double? next = default(double?);
        for (int i = 0; i < beatEvents.Length; i++)
        {
            next = DialogueManager.Instance.GetNextEventTime(beatEvents[i], beginTime);

            if (next != null)
            {
                break;
            }
        }

        if (next != null)
        {
            dspWaitUntil = next + offset;
        }
        else
        {
            // With no beat from any event, the wait ends at the search start instead.
            dspWaitUntil = beginTime;
            Debug.LogWarning("Cannot get next beat.");
        }
    }
    #endregion State

    #region [ISerializableState]

    /// <summary>
    /// Writes a flags byte, then only the values those flags say are present, in the exact order
    /// SetState reads them. Bits: 0 means NextState equals State, 1 means the state-change delay
    /// has passed, 2 and 3 mean a DSP or game-time wait exists, 4 is isVulnerable, 5 means jump
    /// damage is pending, and 6 is shooting. The state-change and wait deadlines are written as
    /// time remaining.
    /// </summary>
    public void GetState(IWriter writer)
    {
        float time = Time.time;
        double dspTime = DeprecatedAudioManager.DspTime;

        bool same = NextState == State;
        bool finished = time > nextStateChange;
        bool dsp = dspWaitUntil.HasValue, normal = waitUntil.HasValue;
        bool useJumpDamage = !float.IsInfinity(nextJumpDamage);

        byte packed = 0;
        packed = BooleanPacker.Set(packed, 0, same);
        packed = BooleanPacker.Set(packed, 1, finished);
        packed = BooleanPacker.Set(packed, 2, dsp);
        packed = BooleanPacker.Set(packed, 3, normal);
        packed = BooleanPacker.Set(packed, 4, isVulnerable);
        packed = BooleanPacker.Set(packed, 5, useJumpDamage);
        packed = BooleanPacker.Set(packed, 6, isShooting);

        writer.Write(packed);
        writer.WriteByte((int)State);

        if (!same)
        {
            writer.WriteByte((int)NextState);
        }
        if (!finished)
        {
            writer.Write(nextStateChange - time);
        }
        if (dsp)
        {
            writer.Write(dspWaitUntil.Value - (float)dspTime);
        }
        if (normal)
        {
            writer.Write(waitUntil.Value - time);
        }
        if (useJumpDamage)
        {
            writer.Write(nextJumpDamage);
        }

        // Health is saved as one byte.
        writer.WriteByte(health);

        // Extra data is written for the two states that need it: the small-jump index and the
        // knockback target.
        switch (State)
        {
            case SpiderState.Jumping:
                writer.WriteSByte(smallJumpIndex);
                break;
            case SpiderState.PreKnockback:
                writer.Write(knockbackTarget);
                break;
        }

        // Orb and Frozen skip the sub-component states, and SetState uses the same test, so both
        // sides stay in step.
        if (State != SpiderState.Orb && State != SpiderState.Frozen)
        {
            controlledTransform.GetState(writer);
            if (healthbar != null)
            {
                healthbar.GetState(writer);
            }
            controlledAnimator.GetState(writer);
            spiderMovement.GetState(writer);
            flyToDeath.GetState(writer);
        }

        collider.GetState(writer);

        if (deathOrbSpawner != null)
        {
            deathOrbSpawner.GetState(writer);
        }
    }

    /// <summary>
    /// Reads in GetState's order and rebuilds deadlines against the current clocks.
    /// </summary>
    public void SetState(IReader reader)
    {
        float time = Time.time;
        double dspTime = DeprecatedAudioManager.DspTime;

        byte packed = reader.ReadByte();

        State = (SpiderState)reader.ReadByte();
        if (BooleanPacker.Get(packed, 0))
        {
            nextState = State;
        }
        else
        {
            nextState = (SpiderState)reader.ReadByte();
        }

        // A delay that had finished is restored as now, so a queued change can go through on a
        // later tick.
        nextStateChange = time;
        if (!BooleanPacker.Get(packed, 1))
        {
            nextStateChange += reader.ReadSingle();
        }

        // The DSP deadline always gets a value here. When none was saved it is the current DSP
        // time, which IsDoneWaiting treats as passed once the DSP clock moves on.
        dspWaitUntil = dspTime;
        if (BooleanPacker.Get(packed, 2))
        {
            dspWaitUntil += reader.ReadDouble();
        }

        if (BooleanPacker.Get(packed, 3))
        {
            waitUntil = reader.ReadSingle() + time;
        }
        else
        {
            waitUntil = null;
        }

        isVulnerable = BooleanPacker.Get(packed, 4);

        if (BooleanPacker.Get(packed, 5))
        {
            nextJumpDamage = reader.ReadSingle();
        }
        else
        {
            nextJumpDamage = float.PositiveInfinity;
        }

        isShooting = BooleanPacker.Get(packed, 6);

        health = reader.ReadByte();
        // The renderer is turned on first, and the switch then sets the opacity or hides it again
        // for Orb.
        RendererActive(true);

        switch (State)
        {
            case SpiderState.Jumping:
                smallJumpIndex = reader.ReadSByte();
                SetOpacity(1f);
                break;
            case SpiderState.PreKnockback:
                knockbackTarget = reader.ReadVector3();
                SetOpacity(1f);
                break;
            case SpiderState.Frozen:
            case SpiderState.Hiding:
                SetOpacity(0f);
                break;
            case SpiderState.Orb:
                RendererActive(false);
                if (shadowInterpolator != null)
                {
                    shadowInterpolator.SetT(0f);
                }
                break;
            default:
                SetOpacity(1f);
                break;
        }

        if (State != SpiderState.Orb && State != SpiderState.Frozen)
        {
            controlledTransform.SetState(reader);
            if (healthbar != null)
            {
                healthbar.SetState(reader);
            }
            controlledAnimator.SetState(reader);
            spiderMovement.SetState(reader);
            flyToDeath.SetState(reader);

            // Any spider restored into an active state registers with SpiderManager again.
            SpiderManager.Instance.ActivateSpider(this);
        }

        collider.SetState(reader);

        // Handlers are attached after the component states are restored.
        SubscribeEventHandlers();

        for (int i = 0; i < projectiles.Count; i++)
        {
            PoolManager.Free(projectiles[i]);
        }

        projectiles.Clear();

        // A volley interrupted by the save is not resumed: projectiles go back to the pool and
        // shooting stops. StopShooting queues Jumping, but SetStateImmediate then overwrites
        // NextState, so the spider restarts the spit sequence from PreSpit.
        if (isShooting || animatorParameter.GetBool(SpiderAnimatorParameter.IsShooting))
        {
            StopShooting();

            SetStateImmediate(SpiderState.PreSpit);
        }

        if (deathOrbSpawner != null)
        {
            deathOrbSpawner.SetState(reader);
            // The orb-cleared callback is hooked again so that a restored Orb spider still
            // despawns when its orbs are gone.
            deathOrbSpawner.OnOrbsCleared += HandleOrbsGone;
        }

        smallJumpDestination = Vector3Utility.zero;
    }

    /// <summary>
    /// A spider that is vulnerable or currently harmable reports the vulnerable strike effects;
    /// otherwise it reports the invulnerable set.
    /// </summary>
    public BitStringEnumMask StrikeEffects => isVulnerable || IsHarmable ? strikeEffectsVulnerable2 : strikeEffectsInvulnerable2;

    public Bounds Bounds => collider.Bounds;
    #endregion
}
