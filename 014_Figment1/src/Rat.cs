/*
 * Drives a burrowing enemy that hides inside its assigned dig areas, surfaces on a ring around the
 * player, turns to face them, winds up and sneezes a splat, then digs back down. Control is split
 * between FixedUpdate and animator callbacks. FixedUpdate polls the timed states: Surfacing,
 * Targeting, Windup and Pacified. State-enter listeners and named animation events move the rat
 * through the other states. Sword damage lowers health and pushes the rat away from the attacker;
 * on death it either ends its encounter or, when indestructible, waits pacified until a timed
 * respawn. GetState and SetState save and restore the same fields in one fixed, partly conditional
 * order, so the two must be changed together.
 */
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent (typeof(SphereCollider))]
public sealed class Rat : ErrorLessStateBehaviour, IHarmable, IActivationNode, ICombatant {
    /// <summary>
    /// Number of sneezes per surfacing before the rat is forced to burrow; HandleSneezing compares
    /// it with the sneezes counter, which BurrowedEnterHandler clears.
    /// </summary>
    public int sneezeCount = 1;

    /// <summary>
    /// Added to the collider centre in IsValidRatPosition so the overlap sphere sits 0.001 units
    /// above the candidate point.
    /// </summary>
    private static readonly Vector3 GROUND_OFFSET = new Vector3(0, 0.001f, 0);
    private const float ANIMATION_FPS = 30f;
    private const int ROTATE_ANIMATION_FRAME_COUNT = 15;
    private const float ROTATE_ANIMATION_ANGLE = 0.9250245f;
    /// <summary>
    /// Divisor in SetRotationForce that scales the remaining angle in radians per fixed step into
    /// the animator's TargetDirection blend value.
    /// </summary>
    private const float ROTATE_ANIMATION_SPEED = 1.850049f;
    /// <summary>
    /// With ANIMATION_FPS this gives 36 / 30 = 1.2 s, the lead HandleTargeting uses to start the
    /// wind-up before targetingDuration runs out.
    /// </summary>
    private const int WIND_UP_ANIMATION_FRAME_COUNT = 36;
    private const int SNEEZE_ANIMATION_FRAME = 8;

    /// <summary>
    /// Backing field for State; SetState assigns it directly, so the setter's health bar refresh
    /// happens later, in SetVariables.
    /// </summary>
    [SerializeField, ReadOnly] RatState state;

    [Tooltip("The controlled animator used for controlling this rat.")] public ControlledAnimator animator; 
    [Tooltip("The areas this rat will spawn within.")] public RatDigAreaPingable[] areas;
    [Tooltip("Minimum distance to the player when surfacing.")] public float minPlayerSurfacingDistance;
    [Tooltip("Maximum distance to the player when surfacing.")] public float maxPlayerSurfacingDistance;
    [Tooltip("Decelleration speed of rotation.")] public float rotationDecelleration;
    [Tooltip("Acceleration speed of rotation.")] public float rotationAccelleration;
    [Tooltip("Minimum time in seconds the rat must be burrowed before surfacing.")] public float minBurrowedDelay;
    [Tooltip("Maximum time in seconds the rat must be burrowed before surfacing.")] public float maxBurrowedDelay;
    [Tooltip("Duration in seconds the rat will be in \"Targeting mode\"")] public float targetingDuration;
    [Tooltip("Effect mask applied when the rat is struck.")] public BitStringEnumMask strikeEffects2 = new BitStringEnumMask(typeof(StrikeEffect2));
    [Tooltip("Distance in meters the rat will move when struck.")] public float coverDistance;
    [Tooltip("Duration in seconds used for the rat to move the cover distance.")] public float coverDuration;
    [Tooltip("Maximum health units the rat can posess (the rat will start at full health).")] public int maxHealth;
    public AudioSource ratAimAudioSource;
    public AudioSource ratFXAudioSource;
    public AudioSource ratScreamAudioSource;
    public AudioClip[] appearSounds;
    public AudioClip[] hitSounds;
    public AudioClip[] screamSounds;
    public AudioClip[] dieSounds;
    public AudioClip[] disappearSounds;
    public AudioClip[] sneezeSounds;
    public AudioClip aimingSound;
    [Tooltip("Blob shadow to be used for the rat.")] public BlobShadow blobshadowPrefab;
    [Tooltip("Splat used when the rat attacks.")] public Splat splatPrefab;
    [Tooltip("Particles used when the rat despawns due to damage.")] public DirectedParticleBurst ratDiePrefab;
    [Tooltip("Particles used when the rat is digging in the ground to burrow.")] public ParticleLoop digDownPrefab;
    [Tooltip("Particles used when the rat surfaces from the ground.")] public ParticleLoop digUpPrefab;
    [Tooltip("Ground effect while surfacing")] public RatacleGroundEffect groundEffect;
    [Tooltip("Particles used to represent shield.")] public GasShield shieldPrefab;
    [Tooltip("When defeated, rat will respawn again after some time")] public bool indestructible;
    [Tooltip("Seconds before respawning, when indestructible")] public float respawnTime;
    [Tooltip("Gas used while indestructible rats are passified")] public GameObject respawnGasPrefab;
    public CameraShake onDyingShake;
    [Tooltip("Optionally defined orb to spawn at death.")] public DeathOrbSpawner deathOrbSpawner;
    [Tooltip("Targets to be invoked when this rat dies")] public BehaviourTriggerCollection onDyingTargets = new BehaviourTriggerCollection("On Dying");
    public float timeScaleWhenDying = 0.5f;
    public float lengthOfTimeScale = 0.5f;

    /// <summary>
    /// Typed access to the animator's triggers, bools and floats, keyed by RatAnimatorParameter.
    /// </summary>
    AnimatorParameterWrapper<RatAnimatorParameter> parameters;
    /// <summary>
    /// The animator's own transform, which is rotated and re-centred separately from the root; the
    /// root carries the world position.
    /// </summary>
    Transform modelTransform;
    SphereCollider cachedSphereCollider;
    Renderer cachedRenderer;
    ParticleLoop digDownParticles;
    public RatacleGroundEffect groundEffectInstance;
    HealthBar healthBar;
    /// <summary>
    /// Health recorded when the rat last left combat; UpdateHealthbarVisibility hides the bar while
    /// health still equals it.
    /// </summary>
    int lastEncounterHealth;
    /// <summary>
    /// Sneezes since the last burrow; BurrowedEnterHandler resets it to 0.
    /// </summary>
    int sneezes;
    /// <summary>
    /// True while any assigned area is triggered; it gates surfacing and is saved as bit 0 of the
    /// state bitmask.
    /// </summary>
    bool inCombat;
    GameObject respawnGasObject;

    /// <summary>
    /// Changing the state refreshes the health bar, because bar visibility depends on the state;
    /// assigning the same value does nothing.
    /// </summary>
    RatState State {
        get => state;

        set {
            if(state != value) {
                state = value;
                UpdateHealthbarVisibility();
            }
        }
    }

    /// <summary>
    /// The pattern binds before &amp;&amp;, so this reads as (one of five exposed states) and
    /// alive; Idle, Surfacing and Pacified are never harmable.
    /// </summary>
    public bool IsHarmable => State is RatState.Surfaced or RatState.Targeting or RatState.Windup or RatState.Sneezing or RatState.Digging && IsAlive;

    /// <summary>
    /// Start of the current timed phase: Targeting sets it, Windup measures from the same value,
    /// and the switch to Sneezing restarts it.
    /// </summary>
    float stateStartTime;
    /// <summary>
    /// Time at which a burrowed rat may surface; positive infinity means no surfacing is scheduled.
    /// </summary>
    float surfaceTime;
    int health;
    /// <summary>
    /// Current TargetDirection blend value, which SetRotationForce keeps within -1 to 1.
    /// </summary>
    float rotationForce;

    /// <summary>
    /// Mask of the rat's own layer, used for the overlap test when placing the rat.
    /// </summary>
    LayerMask ratLayerMask;

    /// <summary>
    /// Knockback state: HandleCover eases the root from coverOrigin to coverDestination over
    /// coverDuration seconds, starting at coverBegin.
    /// </summary>
    bool isCovering;
    float coverBegin;
    float coverT;
    Vector3 coverOrigin;
    Vector3 coverDestination;

    /// <summary>
    /// Unit vector from the last damage source to the rat; the death particles use it, and it is
    /// saved only while health is below 1.
    /// </summary>
    Vector3 lastStruckDirection;

    bool IsAlive => health > 0;

    BlobShadow blobShadow;

    /// <summary>
    /// Time an indestructible rat was pacified; HandleState revives it respawnTime seconds later.
    /// </summary>
    float timeOfDefeat;

    public Vector3 Position => CachedTransform.position;

    public IEnumerable<IActivationNode> Receivers => onDyingTargets.Receivers;

    void Awake() {
        // Sets full health, no scheduled surfacing and the Idle state before Start wires up the
        // health bar and areas.
        ResetVariables();

        parameters = new AnimatorParameterWrapper<RatAnimatorParameter>(animator);
        modelTransform = animator.transform;
        cachedSphereCollider = CachedTransform.GetComponent<SphereCollider>();
        cachedRenderer = GetComponentInChildren<Renderer>();
        // Only colliders on the rat's own layer count as blockers in the placement overlap test.
        ratLayerMask = LayerUtility.LayerToMask(CachedTransform.gameObject.layer);

        // Gives this renderer's material the spawn height as its dig cutoff; Renderer.material
        // returns a per-renderer copy, so other rats keep their own value.
        GetComponentInChildren<Renderer>().material.SetFloat("_DigCutoffHeight", CachedTransform.position.y);
    }

    protected override void Start() {
        base.Start();

        if (deathOrbSpawner == null) {
            deathOrbSpawner = GetComponent<DeathOrbSpawner>();
        }

        // The health bar comes from a child TargetMatcherCreator and is split into one chunk per
        // health unit.
        healthBar = CachedTransform.GetComponentInChildren<TargetMatcherCreator>().TargetMatcher as HealthBar;
        healthBar.SetChunks(maxHealth);

        // Must run before AddRatToAreas so that a fallback area found here also receives the rat.
        EnsureRatArea();

        HarmableManager.Add(this, cachedSphereCollider);
        // Both handlers receive animation events from this transform, and each reacts only to its
        // own event name.
        AnimationEventHandler.Subscribe(CachedTransform, HandleSneezing, this);
        AnimationEventHandler.Subscribe(CachedTransform, HandleJumping, this);
        ActivatableManager.RegisterSender(this);
        AddRatToAreas();
        // Animator state-enter callbacks drive the transitions that FixedUpdate does not poll.
        SubscribeStates();

        PoolManager.PreAllocate(ratDiePrefab);
        PoolManager.PreAllocate(digUpPrefab);
        PoolManager.PreAllocate(splatPrefab);
        PoolManager.PreAllocate(digDownPrefab);
        PoolManager.PreAllocate(groundEffect);
        PoolManager.PreAllocate(respawnGasObject);
    }

    /// <summary>
    /// Knockback runs last, so its interpolated position is the final root position of each fixed
    /// step.
    /// </summary>
    void FixedUpdate() {
        HandleRotation();
        HandleState();
        HandleCover();
    }

    /// <summary>
    /// Passes whether the rat is dead on to the on-dying receivers.
    /// </summary>
    public void Propagate() => onDyingTargets.Propagate(this, !IsAlive);

    /// <summary>
    /// When no area is assigned, falls back to the single dig area nearest on the XZ plane. It logs
    /// an error and leaves areas unchanged if the scene has none, and logs a warning otherwise.
    /// </summary>
    void EnsureRatArea() {
        if (AreAreasAssigned()) {
            return;
        }

        Vector2 position = Position.xz();
        RatDigAreaPingable result = null;
        float squareDistance = float.PositiveInfinity;
        // Compares squared distances, which order the same way as true distances without a square
        // root.
        foreach (var ratDigAreaPingable in FindObjectsOfType<RatDigAreaPingable>()) {
            var squareDistanceForThisIteration = VectorUtility.SquareDistance(position, ratDigAreaPingable.GetComponent<Transform>().position.xz());
            if (squareDistanceForThisIteration < squareDistance) {
                result = ratDigAreaPingable;
                squareDistance = squareDistanceForThisIteration;
            }
        }

        if (result == null) {
            this.Error("Missing rat area.");
            return;
        }

        areas = new[] { result };
        this.Warning("No rat area assigned.");
    }

    /// <summary>
    /// True when the array is non-empty and holds at least one non-null entry; an array of only
    /// nulls counts as unassigned.
    /// </summary>
    bool AreAreasAssigned() => areas is { Length: > 0 } && areas.Any(area => area != null);

    void SubscribeStates() {
        animator.AddStateEnterListener("Burrowed", BurrowedEnterHandler);
        animator.AddStateEnterListener("BeginDigging", BeginDiggingEnterHandler);
        animator.AddStateEnterListener("Burrowing", BurrowingEnterHandler);
        animator.AddStateEnterListener("Targeting", TargetingEnterHandler);
        animator.AddStateEnterListener("Dead", DeadEnterHandler);
    }

    /// <summary>
    /// Null entries are skipped, so a partly filled array still registers the rat with every valid
    /// area.
    /// </summary>
    void AddRatToAreas() {
        if (areas == null)
            return;

        for (int i = 0; i < areas.Length; ++i) {
            if (areas[i] != null) {
                areas[i].AddRat(this);
            }
        }
    }

    /// <summary>
    /// Applies the animator's rotation delta to the model only; the root keeps its orientation.
    /// </summary>
    void HandleRotation() {
        modelTransform.rotation *= animator.DeltaRotation;
    }

    /// <summary>
    /// Only the timed states are polled here; the other states advance through animator callbacks.
    /// </summary>
    void HandleState() {
        switch (State) {
            case RatState.Surfacing:
                HandleSurfacing();
                break;
            case RatState.Targeting:
                HandleTargeting();
                // Targeting and Windup keep turning the rat toward the player while their timers
                // run.
                UpdateRotationForce();
                break;
            case RatState.Windup:
                HandleWindup();
                UpdateRotationForce();
                break;
            case RatState.Pacified:
                // Respawn sequence: clear the gas, then restore full health and reset the
                // animator. Re-checking the areas puts the rat back in combat if an area is still
                // triggered. Finally it starts digging and shows the dig particles directly.
                if (Time.time - timeOfDefeat > respawnTime) {
                    DeactivateRespawnGas();
                    DoReset(maxHealth);
                    UpdateTriggered();
                    parameters.SetTrigger(RatAnimatorParameter.DigBack);
                    BeginDiggingEnterHandler();
                }
                break;
        }
    }

    /// <summary>
    /// The bar shows only while the rat is harmable, damaged, changed since its last encounter, and
    /// not Surfaced. For example, with maxHealth 4, a rat that escaped at 3 and surfaces again
    /// stays hidden until a hit drops it to 2.
    /// </summary>
    void UpdateHealthbarVisibility() => healthBar.SetVisible(IsHarmable && health < maxHealth && health != lastEncounterHealth && State != RatState.Surfaced, force: true);

    /// <summary>
    /// Waits until the rat is alive, in combat and past surfaceTime. A failed placement leaves
    /// surfaceTime in the past, so the next fixed step tries again. Success sets surfaceTime to
    /// infinity, so the rat surfaces only once.
    /// </summary>
    void HandleSurfacing() {
        if (!IsAlive || !inCombat || Time.time < surfaceTime) {
            return;
        }

        if (GetValidSurfacingPosition(out var position)) {
            // Clears any offset the model picked up, so it sits exactly on the new root position.
            modelTransform.localPosition = Vector3.zero;
            CachedTransform.position = position;

            // Turns the model to face the player on the horizontal plane only.
            Vector2 directionToPlayer = PlayerManager.Position.xz() - Position.xz();
            modelTransform.rotation = Quaternion.LookRotation(new Vector3(directionToPlayer.x, 0, directionToPlayer.y));

            parameters.SetTrigger(RatAnimatorParameter.Surface);
            surfaceTime = float.PositiveInfinity;

            if (IsAlive) {
                ratFXAudioSource.PlayOneShot(appearSounds[Random.Range(0, appearSounds.Length)]);
                State = RatState.Surfaced;
                SetDigUpParticles();
                // The collider is on only while the rat is exposed; BurrowingEnterHandler turns it
                // off again.
                cachedSphereCollider.enabled = true;
                SetBlobShadowVisible(true);
                SetGroundEffect(true);
            }
        }
    }

    /// <summary>
    /// Waits while the player cannot be attacked. The wind-up starts 1.2 s before targetingDuration
    /// ends, so with targetingDuration 3 it triggers 1.8 s after targeting began.
    /// </summary>
    void HandleTargeting() {
        if (!PlayerManager.CanBeAttacked) {
            return;
        }
        if (Time.time > stateStartTime + targetingDuration - WIND_UP_ANIMATION_FRAME_COUNT / ANIMATION_FPS) {
            parameters.SetTrigger(RatAnimatorParameter.WindUp);
            State = RatState.Windup;
        }
    }

    /// <summary>
    /// Measured from the same stateStartTime as targeting, so the sneeze triggers 1.2 s after the
    /// wind-up; stateStartTime then restarts for Sneezing.
    /// </summary>
    void HandleWindup() {
        if (Time.time > stateStartTime + targetingDuration) {
            stateStartTime = Time.time;
            parameters.SetTrigger(RatAnimatorParameter.Sneeze);
            State = RatState.Sneezing;
        }
    }

    /// <summary>
    /// The counter rises for each event this handler receives, ahead of the Pacified and name
    /// checks. On a "Sneeze" event of a living rat the splat is spawned. Once sneezes reaches
    /// sneezeCount, ForceBurrow is set and the rat starts digging; before that, ForceBurrow is
    /// cleared. With sneezeCount 2, the first sneeze clears it and the second sets it.
    /// </summary>
    void HandleSneezing(AnimationEvent animationEvent) {
        sneezes++;

        if (State == RatState.Pacified) {
            return;
        }

        if (animationEvent.stringParameter == "Sneeze" && IsAlive) {
            Sneeze();
            if (sneezes >= sneezeCount) {
                parameters.SetBool(RatAnimatorParameter.ForceBurrow, true);
                State = RatState.Digging;
                return;
            }

            parameters.SetBool(RatAnimatorParameter.ForceBurrow, false);
        }
    }

    /// <summary>
    /// A "Jump" event on a living, non-pacified rat returns it to Idle.
    /// </summary>
    void HandleJumping(AnimationEvent animationEvent) {
        if (State == RatState.Pacified) {
            return;
        }

        if (animationEvent.stringParameter == "Jump" && IsAlive) {
            State = RatState.Idle;
        }
    }

    /// <summary>
    /// Indestructible rats keep their ground effect through death. The death burst is placed at the
    /// root and aimed with lastStruckDirection.
    /// </summary>
    void DeadEnterHandler() {
        if (!indestructible) {
            SetGroundEffect(false);
        }

        DeactivateDigDownParticles();
        cachedRenderer.enabled = false; // The particles in play tend to look a little better without the rat model presenting itself.
        var ratDieParticles = PoolManager.Allocate(ratDiePrefab);
        Transform instanceTransform = ratDieParticles.GetComponent<Transform>();
        instanceTransform.position = CachedTransform.position;
        instanceTransform.rotation = CachedTransform.rotation;
        ratDieParticles.Activate(lastStruckDirection);
    }

    /// <summary>
    /// Clears effects and the sneeze count, then schedules surfacing after a random delay between
    /// minBurrowedDelay and maxBurrowedDelay. Only in combat does the state move to Surfacing;
    /// otherwise the time is set but nothing polls it.
    /// </summary>
    void BurrowedEnterHandler() {
        SetGroundEffect(false);

        sneezes = 0;
        SetBlobShadowVisible(false);
        DeactivateDigDownParticles();
        surfaceTime = Time.time + Random.Range(minBurrowedDelay, maxBurrowedDelay);

        if (inCombat)
            State = RatState.Surfacing;
    }

    /// <summary>
    /// Ignored while pacified. The aiming sound plays only if the player can be attacked, but the
    /// targeting timer starts either way.
    /// </summary>
    void TargetingEnterHandler() {
        if (State == RatState.Pacified) {
            return;
        }

        if (PlayerManager.CanBeAttacked && IsAlive) {
            ratAimAudioSource.PlayOneShot(aimingSound);
        }

        stateStartTime = Time.time;
        State = RatState.Targeting;
    }

    /// <summary>
    /// Burrowing removes the collider, so a burrowing rat cannot be hit.
    /// </summary>
    void BurrowingEnterHandler() {
        cachedSphereCollider.enabled = false;
        if (IsAlive) {
            ratFXAudioSource.PlayOneShot(disappearSounds[Random.Range(0, disappearSounds.Length)]);
        }
    }

    void BeginDiggingEnterHandler() => ActivateDigDownParticles();

    /// <summary>
    /// SignedAngle yields radians in [-π, π) between the model's facing and the player on XZ. Below
    /// 0.05 rad (about 2.9°) the target is zero, so the blend value eases back.
    /// </summary>
    void UpdateRotationForce() {
        float angle = SignedAngle(modelTransform.forward.xz(), PlayerManager.Position.xz() - modelTransform.position.xz());
        if (Mathf.Abs(angle) > 0.05f) {
            SetRotationForce(angle);
        } else {
            SetRotationForce(0f);
        }
    }

    void SetDigUpParticles() {
        var instance = PoolManager.Allocate(digUpPrefab);
        Transform instanceTransform = instance.GetComponent<Transform>();
        instanceTransform.position = CachedTransform.position;
        instanceTransform.rotation = CachedTransform.rotation;
        instance.Activate();
    }

    /// <summary>
    /// Public entry point that re-reads the areas' triggered flags; dead rats ignore it. Leaving
    /// combat reports an Escape to the combat manager and records lastEncounterHealth.
    /// </summary>
    public void UpdateTriggered() {
        if (!IsAlive) {
            return;
        }

        inCombat = AnyAreaTriggered();
        if (inCombat) {
            AddToCombat();
        }
        else {
            RemoveFromCombat(CombatExitType.Escape);
        }

        parameters.SetBool(RatAnimatorParameter.InCombat, inCombat);
    }

    /// <summary>
    /// The blob shadow is created once per encounter and freed in ExitCombat; it is visible only
    /// while the rat is harmable.
    /// </summary>
    void AddToCombat() {
        if (blobShadow == null) {
            blobShadow = BlobShadow.AddBlobShadow(blobshadowPrefab, gameObject, false);
        }
        SetBlobShadowVisible(IsHarmable);
        UpdateHealthbarVisibility();
        CombatManager.Instance.AddCombatant(this);
    }

    void RemoveFromCombat(CombatExitType exitType) {
        ExitCombat();
        CombatManager.Instance.RemoveCombatant(this, exitType);
    }

    /// <summary>
    /// Snapshotting health here makes UpdateHealthbarVisibility hide the bar in the next encounter
    /// until the rat takes new damage.
    /// </summary>
    void ExitCombat() {
        inCombat = false;

        if (blobShadow != null) {
            SetBlobShadowVisible(false);
            PoolManager.Free(blobShadow);
            blobShadow = null;
        }

        UpdateHealthbarVisibility();
        lastEncounterHealth = health;
    }

    /// <summary>
    /// Enabling spawns a pooled instance at the root position when a prefab is set; disabling hides
    /// the current instance and drops the reference.
    /// </summary>
    void SetGroundEffect(bool state) {
        if (state) {
            if(groundEffect != null) {
                groundEffectInstance = PoolManager.Allocate(groundEffect, transform.position);
            }
        } else {
            if(groundEffectInstance != null) {
                groundEffectInstance.Hide();
                groundEffectInstance = null;
            }
        }
    }

    void SetBlobShadowVisible(bool visible) {
        if (blobShadow != null) {
            blobShadow.Visible = visible;
        }
    }

    /// <summary>
    /// Null entries are ignored; a null array means the rat is never in combat.
    /// </summary>
    bool AnyAreaTriggered() {
        if (areas != null) {
            for (int i = 0; i < areas.Length; ++i) {
                if (areas[i] != null && areas[i].Triggered) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the model's position and rotation rather than the root's, since the model carries the
    /// facing toward the player.
    /// </summary>
    void CreateSplat() {
        var instance = PoolManager.Allocate(splatPrefab);
        Transform instanceTransform = instance.GetComponent<Transform>();
        instanceTransform.position = modelTransform.position;
        instanceTransform.rotation = modelTransform.rotation;
        instance.Activate();
    }

    bool IsValidSplatPosition(ref Vector3 position) {
        Vector2 direction = position.xz() - Position.xz();
        if (!Physics.Raycast(Position.AddY(0.01f), new Vector3(direction.x, 0.01f, direction.y), direction.magnitude + 0.7f, ratLayerMask) && Physics.Raycast(position.AddY(0.01f), Vector3Utility.down, out RaycastHit hit, float.PositiveInfinity, ratLayerMask)) {
            position = hit.point;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Any previous instance is stopped first so only one is active; the new one follows the root.
    /// </summary>
    void ActivateDigDownParticles() {
        DeactivateDigDownParticles();
        digDownParticles = PoolManager.Allocate(digDownPrefab);
        digDownParticles.target = CachedTransform;
        digDownParticles.matchPosition = true;
        digDownParticles.Activate();
    }

    void DeactivateDigDownParticles() {
        if (digDownParticles != null) {
            digDownParticles.Deactivate();
            digDownParticles = null;
        }
    }

    /// <summary>
    /// Same single-instance rule, here for the gas shown while an indestructible rat is pacified.
    /// </summary>
    void ActivateRespawnGas() {
        DeactivateRespawnGas();
        respawnGasObject = PoolManager.Allocate(respawnGasPrefab, base.transform.position);
    }

    void DeactivateRespawnGas() {
        if (respawnGasObject != null) {
            PoolManager.Free(respawnGasObject);
            respawnGasObject = null;
        }
    }

    /// <summary>
    /// Makes up to three attempts, each in a randomly chosen triggered area. A null area is skipped
    /// with a warning, but a failed ring computation ends the search at once. The height comes from
    /// the area's transform, and a valid point is also written to the root.
    /// </summary>
    bool GetValidSurfacingPosition(out Vector3 position) {
        position = new Vector3();
        for (int i = 0; i < 3; ++i) {
            var area = GetRandomArea();
            if (area == null) {
                this.Warning("Unassigned rat dig area.");
                continue;
            }

            if (!GetRandomSurfacingLocation(area, out Vector2 location)) {
                return false;
            }

            position = new Vector3(location.x, area.transform.position.y, location.y);

            if (IsValidRatPosition(position)) {
                CachedTransform.position = position;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Valid when the collider sphere at that point overlaps nothing on the rat layer, and the
    /// nearest navmesh position lies within about 0.2 m horizontally, since 0.04 is compared with a
    /// squared distance.
    /// </summary>
    bool IsValidRatPosition(Vector3 position) => !Physics.CheckSphere(position + cachedSphereCollider.center + GROUND_OFFSET, cachedSphereCollider.radius, ratLayerMask) && VectorUtility.SquareDistanceXZ(NavMeshUtility.GetClosestPosition(position), position) < 0.040000003f;

    /// <summary>
    /// Two passes pick uniformly among triggered, non-null areas: count them, draw an index, then
    /// walk to the match. With none triggered, Random.Range(0, 0) returns 0, nothing matches and
    /// null is returned.
    /// </summary>
    RatDigAreaPingable GetRandomArea() {
        int triggeredAreas = 0;
        for (int i = 0; i < areas.Length; ++i) {
            if (areas[i] != null && areas[i].Triggered) {
                triggeredAreas++;
            }
        }

        int randomIndex = Random.Range(0, triggeredAreas);

        for (int i = 0, index = 0; i < areas.Length; ++i) {
            if (areas[i] != null && areas[i].Triggered) {
                if (index == randomIndex) {
                    return areas[i];
                }

                index++;
            }
        }

        return null;
    }

    /// <summary>
    /// Stops whatever the effects source was playing so that the sneeze sound is heard on its own.
    /// </summary>
    void Sneeze() {
        if (IsAlive) {
            ratFXAudioSource.Stop();
            ratFXAudioSource.PlayOneShot(sneezeSounds[Random.Range(0, sneezeSounds.Length)]);
        }
        CreateSplat();
    }

    /// <summary>
    /// Picks a random distance from the player, then an angle on that ring that falls inside the
    /// dig circle. CalculateA gives the half-width of that arc by the law of cosines. With
    /// digRadius 3, distance 4 and the centre 5 away, acos((16 + 25 - 9) / 40) = acos(0.8) ≈
    /// 36.87°, so the offset is drawn from ±36.87° around the direction to the centre. A ring whose
    /// cosine ratio gives 0 or NaN fails.
    /// </summary>
    bool GetRandomSurfacingLocation(RatDigAreaPingable area, out Vector2 location) {
        if (!PlayerManager.PlayerExists) {
            location = new Vector2();
            return false;
        }

        float distance = Random.Range(minPlayerSurfacingDistance, maxPlayerSurfacingDistance);
        Vector2 playerPosition = PlayerManager.Position.xz();
        Vector2 digCenter = area.DigCenter.xz() - playerPosition;
        float rotation = CalculateA(area.digRadius, distance, digCenter.magnitude) * Mathf.Rad2Deg;

        if (rotation == 0f || float.IsNaN(rotation)) {
            location = new Vector2();
            return false;
        }

        // Direction to the dig centre as an angle from up, in degrees, which the random offset
        // then widens.
        float angle = CounterClockwiseAngle(Vector2Utility.up, digCenter) * Mathf.Rad2Deg;
        location = playerPosition + VectorExtensions.Rotate(Vector2Utility.up, angle + Random.Range(-rotation, rotation)) * distance;
        return true;
    }

    /// <summary>
    /// Converts the remaining angle into a desired per-step rate and moves the blend value toward
    /// it. It uses rotationDecelleration when the target is smaller in magnitude than the current
    /// value, and rotationAccelleration otherwise. With angle 0.1 rad and a 0.02 s step, the target
    /// is 0.1 / (1.850049 × 0.02) ≈ 2.70, so the value climbs toward the clamp of 1.
    /// </summary>
    void SetRotationForce(float angle) {
        float angularSpeed = angle / (ROTATE_ANIMATION_SPEED * Time.deltaTime);
        float accelleration;
        if (Mathf.Abs(angularSpeed) < Mathf.Abs(rotationForce)) {
            accelleration = rotationDecelleration;
        }
        else {
            accelleration = rotationAccelleration;
        }

        rotationForce = Mathf.Clamp(Mathf.MoveTowards(rotationForce, angularSpeed, accelleration * Time.deltaTime), -1f, 1f);
        parameters.SetFloat(RatAnimatorParameter.TargetDirection, rotationForce);
    }

    /// <summary>
    /// Ranges over (0, 2π] radians; only the surfacing ring uses it.
    /// </summary>
    static float CounterClockwiseAngle(Vector2 a, Vector2 b) => Mathf.PI * 2 - ClockwiseAngle(a, b);

    /// <summary>
    /// Difference of the two atan2 headings, shifted by 2π and wrapped, so the result lies in [0,
    /// 2π) radians.
    /// </summary>
    static float ClockwiseAngle(Vector2 a, Vector2 b) => (Mathf.Atan2(a.y, a.x) - Mathf.Atan2(b.y, b.x) + Mathf.PI * 2) % (Mathf.PI * 2);

    /// <summary>
    /// Leaves [0, π) unchanged and shifts [π, 2π) down by 2π, giving [-π, π); for example, 3π/2
    /// becomes -π/2.
    /// </summary>
    static float SignedAngle(Vector2 a, Vector2 b) {
        float angle = ClockwiseAngle(a, b);
        return angle - Mathf.FloorToInt(angle / Mathf.PI) * Mathf.PI * 2;
    }

    void DrawCircleSegment(Vector3 center, float radius, float angleStart, float angle, int points, Quaternion rotation) {
        points = Mathf.Clamp(points, 3, int.MaxValue);

        Vector3 point = Quaternion.AngleAxis(angleStart, Vector3Utility.up) * (Vector3Utility.forward * radius);
        Quaternion rotationQuaternion = Quaternion.AngleAxis(-angle / points, Vector3Utility.up);

        Vector3 tempPoint = point;
        Vector3 nextPoint;
        for (int i = 0; i < points; ++i) {
            nextPoint = rotationQuaternion * tempPoint;
            Debug.DrawLine(rotation * nextPoint + center, rotation * tempPoint + center, Color.green, 3f);
            tempPoint = nextPoint;
        }
    }

    /// <summary>
    /// Law of cosines: the angle opposite side a in a triangle with sides b and c. Acos returns NaN
    /// when the ratio leaves [-1, 1].
    /// </summary>
    float CalculateA(float a, float b, float c) => Mathf.Acos((b * b + c * c - a * a) / (2 * b * c));

    /// <summary>
    /// Returns false for zero damage, non-sword damage or a rat that is not harmable; otherwise
    /// applies the hit and returns true.
    /// </summary>
    public bool ReceiveDamage(int amount, Component source, DamageType damageType) {
        if (amount == 0) {
            return false;
        }

        if (damageType is not(DamageType.PlayerSword or DamageType.PlayerWindupSword) || !IsHarmable) {
            return false;
        }

        if (IsAlive) {
            // The hit sounds play before health drops, so they also play on the killing blow.
            ratFXAudioSource.PlayOneShot(hitSounds[Random.Range(0, hitSounds.Length)]);
            ratScreamAudioSource.PlayOneShot(screamSounds[Random.Range(0, screamSounds.Length)]);
        }

        // Clamped into 0..maxHealth; for example, 2 health and 5 damage gives 0.
        health = Mathf.Clamp(health - amount, 0, maxHealth);
        SetHealthDisplayHealth(health);

        parameters.SetBool(RatAnimatorParameter.Alive, IsAlive);

        // Collider and shadow follow IsHarmable, so both go off once health reaches 0.
        cachedSphereCollider.enabled = IsHarmable;

        SetBlobShadowVisible(IsHarmable);

        EnemyHitManager.RegisterHit(new EnemyHitManager.EnemyHit(this, amount, !IsAlive, damageType));

        var sourceTransform = source.GetComponent<Transform>();
        // Direction away from the attacker, kept for the death burst and the save data.
        lastStruckDirection = (Position - sourceTransform.position).normalized;

        if (!IsAlive) {
            // Indestructible rats enter Pacified with the respawn gas; HandleState revives them
            // respawnTime seconds later.
            if (indestructible) {
                timeOfDefeat = Time.time;
                State = RatState.Pacified;
                ActivateRespawnGas();
            }

            ratFXAudioSource.Stop();
            ratFXAudioSource.PlayOneShot(dieSounds[Random.Range(0, dieSounds.Length)]);
            CameraManager.CameraController.SetCameraShake(onDyingShake, this);
            onDyingTargets.Invoke(this, true);
            TimeManager.Instance.SetTimeScale(timeScaleWhenDying, lengthOfTimeScale);
            if (deathOrbSpawner != null) {
                deathOrbSpawner.SpawnOrb();
            }

            // A kill ends the encounter as a Victory and skips the knockback.
            RemoveFromCombat(CombatExitType.Victory);
            return true;
        }

        Cover(sourceTransform);

        return true;
    }

    void SetHealthDisplayHealth(int health, bool force = false) {
        // The float cast avoids integer division: 3 of 4 gives 0.75, not 0.
        healthBar.SetHealth((float) health / maxHealth, force);
        UpdateHealthbarVisibility();
    }

    /// <summary>
    /// Pushes the rat coverDistance away from the attacker along the full 3D direction; if the
    /// destination is not a valid rat position, the rat stays put.
    /// </summary>
    void Cover(Transform source) {
        Vector3 targetPosition = source.position;
        Vector3 myPosition = CachedTransform.position;

        Vector3 targetDelta = (myPosition - targetPosition).normalized;
        Vector3 newPosition = myPosition + targetDelta * coverDistance;
        if (!IsValidRatPosition(newPosition)) {
            return;
        }

        coverT = 0f;
        coverBegin = Time.time;
        coverOrigin = myPosition;
        coverDestination = newPosition;
        isCovering = true;
    }

    /// <summary>
    /// Progress is elapsed time over coverDuration, eased in and out. With coverDuration 0.25 the
    /// rat is halfway after 0.125 s, and covering stops once progress reaches 1.
    /// </summary>
    void HandleCover() {
        if (!isCovering) {
            return;
        }

        coverT = (Time.time - coverBegin) / coverDuration;
        CachedTransform.position = Interpolate.Get(coverOrigin, coverDestination, coverT, Interpolation.EaseInOut);
        isCovering = coverT < 1f;
    }

    /// <summary>
    /// Leaves combat without an exit type and restores the variables, then applies the given health
    /// and resets the animator. The collider stays off until the rat surfaces, and the model shows
    /// only if health is above 0.
    /// </summary>
    void DoReset(int health) {
        ExitCombat();

        CombatManager.Instance.RemoveCombatant(this);
        ResetVariables();
        this.health = health;
        healthBar.SetVisible(false, true);
        SetHealthDisplayHealth(health, force: true);

        animator.DoReset();
        parameters.SetBool(RatAnimatorParameter.Alive, health > 0);
        cachedRenderer.enabled = IsAlive;
        cachedSphereCollider.enabled = false;
        if (digDownParticles != null) {
            digDownParticles.Kill();
        }
    }

    /// <summary>
    /// Sets health to maxHealth; DoReset overwrites it with its argument afterwards.
    /// </summary>
    void ResetVariables() {
        State = RatState.Idle;
        inCombat = false;
        surfaceTime = float.PositiveInfinity;
        isCovering = false;
        health = maxHealth;
        lastEncounterHealth = health;
    }

    /// <summary>
    /// Reads exactly what GetState writes, in the same order. Times were saved relative to the
    /// writer's clock and are rebased on the current Time.time, so an infinite time stays infinite.
    /// </summary>
    public override void SetState(IReader reader) {
        animator.DoReset();
        animator.SetState(reader);

        float time = Time.time;

        // Assigned to the field, bypassing the State setter; SetVariables refreshes the health bar
        // at the end.
        state = (RatState) reader.ReadByte();
        stateStartTime = reader.ReadSingle() + time;
        health = reader.ReadInt32();

        // Bits: 0 in combat, 1 respawn gas active, 2 covering, 3 dig-down particles active, 4
        // ground effect present.
        var bitmask = reader.ReadByte();
        inCombat = BooleanPacker.Get(bitmask, 0);

        if (BooleanPacker.Get(bitmask, 1)) {
            ActivateRespawnGas();
        }
        else {
            DeactivateRespawnGas();
        }
        isCovering = BooleanPacker.Get(bitmask, 2);

        if (BooleanPacker.Get(bitmask, 3)) {
            ActivateDigDownParticles();
        } else {
            DeactivateDigDownParticles();
        }

        surfaceTime = float.PositiveInfinity;
        rotationForce = 0f;
        timeOfDefeat = float.PositiveInfinity;
        // At most one extra float follows, and which one depends on the restored state. Surfacing
        // draws a new burrow delay without reading. Every other state leaves surfaceTime and
        // timeOfDefeat at infinity and rotationForce at 0.
        switch (state) {
            case RatState.Idle:
                surfaceTime = reader.ReadSingle() + time;
                break;
            case RatState.Surfacing:
                surfaceTime = time + Random.Range(minBurrowedDelay, maxBurrowedDelay);
                break;
            case RatState.Targeting:
            case RatState.Windup:
                rotationForce = reader.ReadSingle();
                break;
            case RatState.Pacified:
                timeOfDefeat = reader.ReadSingle() + time;
                break;
        }

        // Idle rats carry no saved position; every other state restores the root position.
        if (state != RatState.Idle) {
            CachedTransform.position = reader.ReadVector3();
        }

        // The strike direction is stored only for a dead rat.
        if (health < 1) {
            lastStruckDirection = reader.ReadVector3();
        } else {
            lastStruckDirection = Vector3Utility.zero;
        }

        // lastEncounterHealth is stored only while out of combat.
        if (!inCombat) {
            lastEncounterHealth = reader.ReadInt32();
        }

        if (isCovering) {
            coverBegin = reader.ReadSingle() + time;
            coverT = reader.ReadSingle();
            coverOrigin = reader.ReadVector3();
            coverDestination = reader.ReadVector3();
        } else {
            coverBegin = float.PositiveInfinity;
            coverT = 0f;
            coverOrigin = Vector3Utility.zero;
            coverDestination = Vector3Utility.zero;
        }

        sneezes = reader.ReadInt32();

        if (deathOrbSpawner != null) {
            deathOrbSpawner.SetState(reader);
        }

        // Any current ground effect goes back to the pool before the saved one, if there is one,
        // is rebuilt and restored from the stream.
        if(groundEffectInstance != null) {
            PoolManager.Free(groundEffectInstance);
            groundEffectInstance = null;
        }
        if (BooleanPacker.Get(bitmask, 4)) {
            groundEffectInstance = PoolManager.Allocate(groundEffect, transform.position);
            groundEffectInstance.SetState(reader);
        }

        SetVariables();
    }

    /// <summary>
    /// The renderer shows only when the rat is alive. The collider is on only in the exposed states
    /// plus Pacified, and only when alive.
    /// </summary>
    void SetVariables() {
        SetHealthDisplayHealth(health, force: true);
        cachedRenderer.enabled = IsAlive;
        switch (State) {
            case RatState.Surfaced or RatState.Targeting or RatState.Windup or RatState.Sneezing or RatState.Digging or RatState.Pacified:
                cachedSphereCollider.enabled = IsAlive;
                break;
            default:
                cachedSphereCollider.enabled = false;
                break;
        }
    }

    /// <summary>
    /// Writes the animator first, then the rat's fields. Every conditional block mirrors a read in
    /// SetState, so adding or reordering a field needs the same change on both sides.
    /// </summary>
    public override void GetState(IWriter writer) {
        animator.GetState(writer);
        float time = Time.time;

        writer.WriteByte((byte) state);
        // Times are written as offsets from now; Surfacing writes no extra float, because SetState
        // draws a new delay.
        writer.Write(stateStartTime - time);
        writer.Write(health);

        byte bitmask = 0;
        bitmask = BooleanPacker.Set(bitmask, 0, inCombat);
        bitmask = BooleanPacker.Set(bitmask, 1, respawnGasObject != null);
        bitmask = BooleanPacker.Set(bitmask, 2, isCovering);
        bitmask = BooleanPacker.Set(bitmask, 3, digDownParticles != null);
        bitmask = BooleanPacker.Set(bitmask, 4, groundEffectInstance != null);

        writer.Write(bitmask);

        switch (state) {
            case RatState.Idle:
                writer.Write(surfaceTime - time);
                break;
            case RatState.Targeting or RatState.Windup:
                writer.Write(rotationForce);
                break;
            case RatState.Pacified:
                writer.Write(timeOfDefeat - time);
                break;
        }

        if (state != RatState.Idle) {
            writer.Write(transform.position);
        }

        if (health < 1) {
            writer.Write(lastStruckDirection);
        }

        if (!inCombat) {
            writer.Write(lastEncounterHealth);
        }

        if (isCovering) {
            writer.Write(coverBegin - time);
            writer.Write(coverT);
            writer.Write(coverOrigin);
            writer.Write(coverDestination);
        }

        writer.Write(sneezes);

        if (deathOrbSpawner != null) {
            deathOrbSpawner.GetState(writer);
        }

        if (groundEffectInstance != null) {
            groundEffectInstance.GetState(writer);
        }
    }

    public BitStringEnumMask StrikeEffects => strikeEffects2;

    public Bounds Bounds => cachedSphereCollider.bounds;

    public CombatantType CombatantType => CombatantType.Rat;

    public Transform Transform => transform;

    /// <summary>
    /// Values are saved as a single byte, so reordering them changes how saved data is read back.
    /// </summary>
    enum RatState {
        Idle,
        Surfacing,
        Surfaced,
        Targeting,
        Windup,
        Sneezing,
        Digging,
        Pacified
    }
}
