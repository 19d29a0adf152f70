/*
 * Drives the player's sword combat and dodging from input, animator state callbacks and timers.
 * Update reads the buttons into pressed flags, and it applies hits whose time has come.
 * FixedUpdate then consumes those flags once, choosing dodge over attack and attack over starting
 * a special charge. Animator state enter, exit and normalized-time listeners registered in Start
 * add and remove the Attacking and Dodging player states and queue input during dodges. The same
 * listeners fire RaycastAttack, which sweeps rays across an arc and stores timed Hit entries that
 * ApplyHits later turns into damage, strike effects, knockback and slow motion. Timers use
 * float.PositiveInfinity to mean that nothing is running.
 */
using ZaldeLix.State;
using ZaldeLix.Utility;
using Platforms.Stadia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

/// <summary>
/// Component that enables fighting capabilities of the player. Stores both the parameters for all fight states, as well as the logic behind enabling the state.
/// </summary>
[RequireComponent(typeof(Animator))]
public sealed class PlayerFight : MonoBehaviour
{
    #region Attack times
    private const float ATTACK01_TIME = .24f;
    private const float ATTACK02_TIME = 0.16f;
    private const float ATTACK03_TIME = .2f;
    private const float ATTACK_SPECIAL_TIME = .4f;
    #endregion

    #region Parameters
    #region Raycasting
    public Vector2 attack01Time = new Vector2(.35f, .22f); //start, duration in normalized time: check attack state 1
    /// <summary>
    /// Same layout as attack01Time, for the Attack02 state; attack03Time drives AttackFinal and
    /// attack04Time drives ChargeAttack. The x value is read once at Start to set each listener's
    /// trigger point, so later changes only affect the delay that RaycastAttack computes; y is read
    /// on every sweep.
    /// </summary>
    public Vector2 attack02Time = new Vector2(.14f, .28f);
    public Vector2 attack03Time = new Vector2(.21f, .28f);
    public Vector2 attack04Time = new Vector2(.1f, .3f);

    /// <summary>
    /// Sweep bounds in degrees, turned about the world up axis from attackDirection. RaycastAttack
    /// casts one ray per two degrees between them, so bounds of -60 and 60 give 60 rays. For the
    /// charge attack the left bound is replaced by a full turn past the right bound.
    /// </summary>
    public int sweepPointLeft;
    public int sweepPointRight;
    public Transform attackOrigin;

    /// <summary>
    /// Set to true to enable the weapon, and fight state.
    /// </summary>
    public bool attackable = true;

    /// <summary>
    /// Pending hits waiting for their timestamp. Hit equality is by harmable and attack state, so
    /// each target is stored at most once per attack state, and the first ray that reaches it fixes
    /// its time.
    /// </summary>
    private HashSet<Hit> currentHits = new HashSet<Hit>();
    /// <summary>
    /// Scratch list for ApplyHits: due hits are collected here and removed after the loop, because
    /// a HashSet may not be changed while it is being enumerated.
    /// </summary>
    private List<Hit> toRemove = new List<Hit>(32);
    #endregion

    #region Dodge
    /// <summary>
    /// dodgeCooldown is counted from the moment the player leaves the Dodging state, not from the
    /// press. queuePossibleNormalizedTime is read only once, when Register adds the listener.
    /// </summary>
    [Header("Dodge")]
    /// <summary>
    /// Determines if the player can dodge.
    /// </summary>
    public bool dodgeEnabled = true;

    /// <summary>
    /// Determines if the player can dodge backward without moving at all.
    /// </summary>
    public bool canDodgeWithoutMoving = true;

    /// <summary>
    /// The normalized time in the dodge animation from which input can be queued.
    /// </summary>
    [Tooltip("The normalized time threshold for being able to queue an attack during a dodge animation")]
    [Range(0f, 1f)]
    public float queuePossibleNormalizedTime = 0.45f;

    /// <summary>
    /// The cooldown between dodges.
    /// </summary>
    public float dodgeCooldown;

    /// <summary>
    /// The speed of the player rotation during a dodge.
    /// </summary>
    public float dodgeRotationSpeed;
    #endregion

    #region Attack
    /// <summary>
    /// weaponMask filters the sweep rays in GetHarmables, and those rays also collide with trigger
    /// colliders.
    /// </summary>
    [Header("Attack")]
    /// <summary>
    /// Determines if the player can attack.
    /// </summary>
    public bool attackEnabled = true;

    /// <summary>
    /// The defined layers to Interact while attacking.
    /// </summary>
    public LayerMask weaponMask;

    /// <summary>
    /// The origin for the OverlapBox while attacking.
    /// </summary>
    public Transform weaponOrigin;

    /// <summary>
    /// The origin Transform for the attack.
    /// </summary>
    public Transform armOrigin;

    /// <summary>
    /// The origin Transform for the attack priority checker.
    /// </summary>
    public Transform priorityChecker;
    #endregion

    #region Auto Aim
    /// <summary>
    /// autoAimDotThreshold.y is the forward cone: a combatant whose flat direction has a dot above
    /// it keeps the swing straight ahead. x is the side limit: if the best dot found is below it,
    /// no turn happens. With 0.75 and -0.9, a combatant at right angles (dot 0) becomes the target.
    /// </summary>
    [Header("Auto Aim")]
    /// <summary>
    /// Determines if the player has autoaim attacks
    /// </summary>
    public bool autoAim = true;

    /// <summary>
    /// The Dot product threshold of choosing an external Combatant as target.
    /// </summary>
    [MinMaxSlider(-1.0f, 1.0f)]
    public Vector2 autoAimDotThreshold = new Vector2(-0.9f, 0.75f);

    /// <summary>
    /// The turn speed when using autoaim to turn towards the target.
    /// </summary>
    public float autoAimTurnSpeed = 2f;
    #endregion

    #region Special Attack Charging
    /// <summary>
    /// Determines the time needed before starting special attack charging
    /// </summary>
    [Tooltip("The time needed before starting special attack charging")]
    public float holdUntilChargeTime = .4f;

    /// <summary>
    /// The time it takes to fully charge and visualize a special attack
    /// </summary>
    [Header("Special Attack Charging")]
    [Tooltip("The time it takes to fully charge and visualize a special attack")]
    public float chargeUpDuration = 1.6f;

    /// <summary>
    /// Set the normalized leniency threshold for when a special charge should be usable
    /// </summary>
    [Range(0f, 1f)]
    [Tooltip("Set the normalized leniency threshold for when a special charge should be usable")]
    public float chargeUpThreshold = 1.0f;

    /// <summary>
    /// Set to true to have the sword be covered in  glow when using the special attack.
    /// </summary>
    public bool glowOnSpecialHit = true;
    /// <summary>
    /// Applies the shakeEffect camera shake when a charge attack hit shows a HitIndicator.
    /// </summary>
    public bool screenShakeOnSpecialHit = true;
    #endregion

    #region Hit Pauses
    /// <summary>
    /// The final-attack values are passed to TimeManager.SetTimeScale when a hit with a
    /// HitIndicator lands while the final attack is engaged; that check comes before the charge
    /// attack check.
    /// </summary>
    [Range(0f, 1f)]
    [Header("Third Hit Slowmotion")]
    public float timeScaleFinalAttack = 0.2f;
    public float lengthOfFinalAttackTimeScale = 0.2f;

    /// <summary>
    /// Slow-motion values for a charge attack hit with a HitIndicator, used only when the final
    /// attack flag is not set.
    /// </summary>
    [Range(0f, 1f)]
    [Header("Special Attack Slowmotion")]
    public float timeScaleChargeAttack = 0.25f;
    public float lengthOfChargeAttackTimeScale = 0.5f;
    #endregion

    /// <summary>
    /// When true, a harmable that has only the KnockBack effect cannot repel the player while
    /// CombatManager reports combat; CombatKnockBack is not affected.
    /// </summary>
    public bool combatKnockbackDisable = true;
    #endregion

    #region Members
    /// <summary>
    /// Length of each sweep ray. The normal length also limits which combatants AutoAim considers.
    /// </summary>
    public float weaponLengthNormalAttack;
    public float weaponLengthSpecialAttack;

    #region Hide
    /// <summary>
    /// Damage for attack states 1 and 2 and for any unlisted state; thirdAttackDamage is used for
    /// state 3 and specialDamage for state 4.
    /// </summary>
    public int damage;
    public int specialDamage;
    public int thirdAttackDamage;
    #endregion

    #region Camera Controllers
    /// <summary>
    /// Shake profile handed to the camera controller on charge attack hits.
    /// </summary>
    public CameraShake shakeEffect;
    #endregion

    #region Auto Aim
    /// <summary>
    /// Set by AutoAim when a side target was chosen. While it is true, Update turns the player
    /// toward attackDirection until HandleEndAttack clears it.
    /// </summary>
    public bool autoAimTurnToTarget;
    /// <summary>
    /// Centre direction of the sweep in RaycastAttack. Only AutoAim writes it, so with autoAim off
    /// the sweep keeps the last direction AutoAim set.
    /// </summary>
    private Vector3 attackDirection;
    #endregion

    #region Special Attack Charging
    /// <summary>
    /// Time the attack button went down, or infinity while it is up or after the charge has begun.
    /// FixedUpdate starts charging once Time.time passes this value plus holdUntilChargeTime;
    /// infinity plus 0.4 stays infinity, so the test never passes then.
    /// </summary>
    private float holdTimePointEvent = float.PositiveInfinity;
    /// <summary>
    /// Start time of the current charge, or infinity when no charge is running.
    /// </summary>
    private float chargeUpPointEvent = float.PositiveInfinity;

    /// <summary>
    /// Fraction of chargeUpDuration elapsed since the charge began, clamped to 0..1. With no
    /// charge, Time.time minus infinity is negative infinity, which clamps to 0. With a 1.6 s
    /// duration, 0.8 s after the start gives 0.5.
    /// </summary>
    public float SpecialCharge => Mathf.Clamp01((Time.time - chargeUpPointEvent) / chargeUpDuration);
    /// <summary>
    /// True as soon as any time has passed since the charge began, and still true at 1, until
    /// chargeUpPointEvent is reset to infinity.
    /// </summary>
    public bool IsCharging => SpecialCharge > 0 ? true : false;
    #endregion

    #region Events
    /// <summary>
    /// Held in SafeAction objects and exposed through the custom add and remove accessors below;
    /// onBeginAttack fires in HandleBeginAttack and onEndAttack in HandleEndFight.
    /// </summary>
    private SafeAction onBeginAttack = new SafeAction();
    private SafeAction onEndAttack = new SafeAction();

    public event Action OnBeginAttack
    {
        add { onBeginAttack.Subscribe(value); }
        remove { onBeginAttack.Unsubscribe(value); }
    }

    public event Action OnEndAttack
    {
        add { onEndAttack.Subscribe(value); }
        remove { onEndAttack.Unsubscribe(value); }
    }
    #endregion

    #region Priority
    private Collider[] priorityColliders = new Collider[8];
    /// <summary>
    /// A harmable is taken out of this list when it knocks the player back in PerformStrikeEffects.
    /// </summary>
    private List<IHarmable> priorityHarmables = new List<IHarmable>(32);
    #endregion

    #region Audio
    /// <summary>
    /// AttackSoundAnimationHandler picks the swing sounds by attack state; the two dodge sources
    /// play on every dodge that starts.
    /// </summary>
    [Header("Audio")]
    public ControlledAudioSource lightSwingSounds;
    public ControlledAudioSource hardSwingSounds;
    public ControlledAudioSource specialAttackSwingSounds;
    public ControlledAudioSequence specialAttackChargeSounds;
    public ControlledAudioSource specialAttackChargeReadySound;

    public ControlledAudioSource dodgeVoices;
    public ControlledAudioSource dodgeEffects;
    #endregion

    #region Internal members
    /// <summary>
    /// Press flags set in Update and consumed, then cleared, at the end of the next FixedUpdate.
    /// </summary>
    private bool attackPressed;
    private bool dodgePressed;
    /// <summary>
    /// Inputs remembered during a dodge after the queue point; HandleStopDodge replays them when
    /// the Dodge state exits.
    /// </summary>
    private bool queuedAttack;
    private bool queuedDodge;
    /// <summary>
    /// Knockback is blocked while a charge attack is engaged or while any priority collision is
    /// counted.
    /// </summary>
    private bool CanBeKnockedBack { get { return !chargeAttackEngaged && priorityCollisions == 0; } }
    /// <summary>
    /// True when combat knockback suppression is off or no combat is running.
    /// </summary>
    private bool CanBeKnockedBackInCombat { get { return !combatKnockbackDisable || !CombatManager.InCombat; } }
    private bool canQueueInput;

    /// <summary>
    /// Mirrors the Repelled animator state; Attack ignores input while it is set.
    /// </summary>
    private bool isRepelling;
    /// <summary>
    /// Earliest time of the next dodge: negative infinity after Awake, the exit time plus
    /// dodgeCooldown after a dodge, and the current time after a save preload.
    /// </summary>
    private float nextDodge;
    private Quaternion dodgeRotation;

    /// <summary>
    /// Count of Attack states entered but not yet exited; the Attacking player state is removed
    /// only when this drops to 0.
    /// </summary>
    private int currentAttackEvents;
    /// <summary>
    /// Which special attack is in progress. Both flags are cleared on each Attack state entry; they
    /// select the slow-motion values in PerformStrikeEffects, and chargeAttackEngaged also selects
    /// the ray length through WeaponLength.
    /// </summary>
    private bool finalAttackEngaged;
    private bool chargeAttackEngaged;

    private bool canSpecialAttack;
    private int priorityCollisions;
    private int priorityLayer;
    /// <summary>
    /// Number of Update calls still to skip after unpausing.
    /// </summary>
    private int waitFrames;

    private int attackID;
    /// <summary>
    /// Ray length for the sweep: the special length while a charge attack is engaged, the normal
    /// length otherwise.
    /// </summary>
    private float WeaponLength => chargeAttackEngaged ? weaponLengthSpecialAttack : weaponLengthNormalAttack;
    #endregion

    #region Accessors
    /// <summary>
    /// Setting this to false also drops any queued attack or dodge, so a queued input cannot
    /// outlive the window that allowed it; setting it to true leaves queued inputs untouched.
    /// </summary>
    public bool CanQueueInput
    {
        get => canQueueInput;
        set
        {
            if (!value)
            {
                queuedAttack = value;
                queuedDodge = value;
            }

            canQueueInput = value;
        }
    }

    /// <summary>
    /// The setter plays the ready sound only on a change from false to true, but copies the value
    /// into the animator parameter on every set, even when it is unchanged.
    /// </summary>
    public bool CanSpecialAttack
    {
        get
        {
            return canSpecialAttack;
        }
        set
        {
            if (value && !canSpecialAttack)
            {
                specialAttackChargeReadySound.Play();
            }

            canSpecialAttack = value;
            PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.CanSpecialAttack, canSpecialAttack);
        }
    }
    #endregion

    public bool IsRepelling { get => isRepelling; set { isRepelling = value; } }
    public bool ChargeAttackEngaged => chargeAttackEngaged;
    public int CurrentAttackEvents { get => currentAttackEvents; set => currentAttackEvents = value; }
    #endregion

    #region Debugging
    /// <summary>
    /// Shows the two sweep bounds from the player's forward direction, not from attackDirection, at
    /// the current WeaponLength; Debug.DrawRay lines appear in the Scene view.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        var center = transform;
        var forwardVector = transform.forward;
        var left = Quaternion.AngleAxis(sweepPointLeft, Vector3.up) * forwardVector;
        var right = Quaternion.AngleAxis(sweepPointRight, Vector3.up) * forwardVector;

        Debug.DrawRay(center.position, left * WeaponLength);
        Debug.DrawRay(center.position, right * WeaponLength);
    }
    #endregion

    #region Mono
    /// <summary>
    /// Negative infinity lets the first dodge pass the Time.time &gt;= nextDodge test at once.
    /// </summary>
    private void Awake()
    {
        nextDodge = Mathf.NegativeInfinity;
    }

    private void Start()
    {
        Register();

        PlayerManager.Health.WasHit += HandleWasHit;
        TimeManager.PauseStateChanged += HandlePauseStateChanged;
        // Builds a one-bit layer mask from the index of the layer named Unignorable.
        priorityLayer = 1 << LayerMask.NameToLayer("Unignorable");
    }
    #endregion

    #region Registry
    /// <summary>
    /// On resume, Update skips two frames before reading input again, so no attack, dodge or hit is
    /// processed in the frames right after unpausing.
    /// </summary>
    private void HandlePauseStateChanged(bool isPaused)
    {
        if (!isPaused)
        {
            waitFrames = 2;
        }
    }

    /// <summary>
    /// Wires animator states to handlers by name. Entering Attack, AttackFinal or ChargeAttack sets
    /// the attack bookkeeping, the normalized-time listeners fire RaycastAttack with states 1 to 4,
    /// and the exit listeners undo state. Trigger times are read here once, so later edits to the
    /// timing vectors or to queuePossibleNormalizedTime do not move them.
    /// </summary>
    private void Register()
    {
        PlayerManager.SubscribeStateHandler(StateUpdated, PlayerState.Dodging);

        // attack
        PlayerManager.AddStateEnterListener("Attack", HandleBeginAttack);

        // final attack
        PlayerManager.AddStateEnterListener("AttackFinal", HandleBeginFinalAttack);
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("AttackFinal", 0.46f, (_, __) => HandleImpactFinalAttack());
        PlayerManager.AddStateExitListener("AttackFinal", HandleEndFinalAttack);

        // charge attack
        PlayerManager.AddStateEnterListener("ChargeAttack", HandleBeginChargeAttack);

        // raycast attack hits
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("Attack01", attack01Time.x, (_, __) => RaycastAttack(1));
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("Attack02", attack02Time.x, (_, __) => RaycastAttack(2));
        // AttackFinal is hit state 3, which also turns on the final-attack camera when its hits
        // land.
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("AttackFinal", attack03Time.x, (_, __) => RaycastAttack(3));
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("ChargeAttack", attack04Time.x, (_, __) => RaycastAttack(4));

        // repelled attack
        PlayerManager.AddStateEnterListener("Repelled", HandleBeginRepelled);
        PlayerManager.AddStateExitListener("Repelled", HandleEndRepelled);

        PlayerManager.AddStateExitListener("Attack", HandleEndAttack);
        PlayerManager.AddStateExitListener("Dodge", HandleStopDodge);
        PlayerManager.AddStateExitListener("ChargeAttackReady", HandleEndChargeReady);
        // Leaving the whole Fight state machine resets the charge and attack bookkeeping in
        // HandleEndFight.
        PlayerManager.AddStateMachineExitListener("Fight", HandleEndFight);

        PlayerManager.AddStateEnterListener("ChargeAttackReady", HandleBeginChargeReady);
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("Dodge", queuePossibleNormalizedTime, HandleDodgeQueueTime);

        SaveManager.OnPreLoad += HandlePreLoad;
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Stops the charge audio and passes setHard as true when stopping the charge zoom.
    /// </summary>
    private void HandleEndChargeReady()
    {
        specialAttackChargeSounds.Stop();
        SetChargeCamera(false, true);
    }

    /// <summary>
    /// Restarts the charge clock when the ready state is entered, and clears any pending
    /// BreakChargeAttack trigger so it cannot fire on the new charge.
    /// </summary>
    private void HandleBeginChargeReady()
    {
        PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.BreakChargeAttack);
        chargeUpPointEvent = Time.time;
    }

    /// <summary>
    /// Opens the input queue at the configured point of the Dodge animation; from then on, presses
    /// are stored in queuedAttack or queuedDodge.
    /// </summary>
    private void HandleDodgeQueueTime(string stateName, float normalizedTime)
    {
        CanQueueInput = true;
    }

    private void HandleBeginRepelled() => IsRepelling = true;
    private void HandleEndRepelled() => IsRepelling = false;
    #endregion

    #region Reset
    /// <summary>
    /// Before a save loads, this allows an immediate dodge and drops pending hits so none land
    /// after the load. It also clears presses that have not been consumed.
    /// </summary>
    private void HandlePreLoad()
    {
        nextDodge = Time.time;
        currentHits.Clear();
        ResetActionPressed();
    }
    #endregion

    #region Update
    /// <summary>
    /// The order matters: charge readiness is checked first, then input is sampled, then due hits
    /// are applied and the auto-aim turn runs. The pause check returns before the waitFrames
    /// countdown, so the skipped frames are counted only while unpaused.
    /// </summary>
    private void Update()
    {
        if (TimeManager.IsPaused)
        {
            return;
        }

        if (waitFrames > 0)
        {
            waitFrames--;
            return;
        }

        // Becomes ready once charge progress reaches chargeUpThreshold. SpecialCharge is clamped to
        // 0..1.
        if (!CanSpecialAttack && IsCharging && SpecialCharge >= chargeUpThreshold)
        {
            // Example: a chargeUpDuration of 1.6 and a threshold of 1.0 make this fire 1.6 s after
            // charging began; a threshold of 0.75 would make it 1.2 s.
            CanSpecialAttack = true;
        }

        UpdateActionPressed();
        ApplyHits();
        AutoAimTurnToTarget();
    }

    /// <summary>
    /// Starts the dodge cooldown only on the move out of Dodging, so a state change that keeps
    /// Dodging set does not restart it.
    /// </summary>
    private void StateUpdated(PlayerState stateTo, PlayerState stateFrom)
    {
        if (stateFrom.IsAny(PlayerState.Dodging))
        {
            if (!stateTo.IsAny(PlayerState.Dodging))
            {
                nextDodge = Time.time + dodgeCooldown;
            }
        }
    }

    /// <summary>
    /// Samples input into press flags for FixedUpdate and mirrors whether the attack button is held
    /// into the AttackPressed animator bool. Releasing the button cancels a pending hold-to-charge
    /// by resetting holdTimePointEvent.
    /// </summary>
    private void UpdateActionPressed()
    {
        var button = InputManager.GameAction.Attack;
        var attackButtonPressed = button.IsPressed;
        if(!attackButtonPressed)
        {
            holdTimePointEvent = float.PositiveInfinity;
        }

        // A dodge press is recorded only when both PlayerManager and this component allow dodging.
        if (PlayerManager.CanDodge && dodgeEnabled)
        {
            if (InputManager.GameAction.Dodge.WasPressed)
            {
                dodgePressed = true;
            }
        }

        if (PlayerManager.CanAttack)
        {
            if (attackEnabled)
            {
                if (InputManager.GameAction.Attack.WasPressed)
                {
                    attackPressed = true;
                    // The hold timer starts on the frame of the press; if the button is still down
                    // holdUntilChargeTime later, FixedUpdate begins charging.
                    holdTimePointEvent = Time.time;
                }
            }
        }
        else if(PlayerManager.Parameters.GetBool(PlayerAnimatorParameter.AttackPressed))
        {
            // When attacks are not allowed but the animator still reads the button as held,
            // pending presses are dropped, the held value sent to the animator becomes false, and
            // the charge audio stops.
            attackPressed = false;
            dodgePressed = false;
            attackButtonPressed = false;

            specialAttackChargeSounds.Stop();
        }

        PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.AttackPressed, attackButtonPressed);
    }

    /// <summary>
    /// Dodge rotation is advanced first. Then at most one action runs: dodge takes priority over
    /// attack, and attack over starting a charge. The press flags are cleared afterwards whether or
    /// not the action went through.
    /// </summary>
    private void FixedUpdate()
    {
        HandleDodging();

        if (dodgePressed)
        {
            Dodge();
        }
        else if (attackPressed)
        {
            Attack();
        }
        else if(Time.time > holdTimePointEvent + holdUntilChargeTime)
        {
            SpecialAttackBeginCharge();
        }

        ResetActionPressed();
    }
    #endregion

    #region Action
    /// <summary>
    /// Does nothing unless attacks are allowed. Otherwise it clears readiness and disarms the hold
    /// timer so one hold starts only one charge. It then stamps the charge start, fires the
    /// animator trigger, marks the player Attacking and starts the charge zoom.
    /// </summary>
    public void SpecialAttackBeginCharge()
    {
        if(!PlayerManager.CanAttack)
        {
            return;
        }

        CanSpecialAttack = false;
        holdTimePointEvent = float.PositiveInfinity;

        chargeUpPointEvent = Time.time;

        PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.ChargeAttackTrigger);
        PlayerManager.AddState(PlayerState.Attacking);

        SetChargeCamera(true);
    }

    private void ResetActionPressed()
    {
        attackPressed = false;
        dodgePressed = false;
    }

    /// <summary>
    /// Clears both the pending animator attack trigger and the held-button bool.
    /// </summary>
    private void ResetAttackTrigger()
    {
        PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.AttackTrigger);
        PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.AttackPressed, false);
    }

    /// <summary>
    /// While Dodging, turns the player toward the rotation chosen when the dodge started, at most
    /// dodgeRotationSpeed degrees per second.
    /// </summary>
    private void HandleDodging()
    {
        if (PlayerManager.InState(PlayerState.Dodging))
        {
            PlayerManager.Transform.rotation = GetDodgeRotation(PlayerManager.Transform.rotation, Time.deltaTime);
        }
    }

    /// <summary>
    /// Returns the corrected dodge rotation.
    /// </summary>
    /// <param name="rotation"></param>
    /// <param name="deltaTime"></param>
    /// <returns></returns>
    public Quaternion GetDodgeRotation(Quaternion rotation, float deltaTime)
    {
        // RotateTowards never overshoots: with a speed of 720 and a step of 0.02 s, one call turns
        // at most 14.4 degrees.
        return Quaternion.RotateTowards(rotation, dodgeRotation, dodgeRotationSpeed * deltaTime);
    }

    /// <summary>
    /// During a dodge, a press only queues, and only after the queue point. Otherwise the dodge
    /// needs the cooldown to have passed and PlayerManager to allow it. It cancels the charge audio
    /// and zoom before checking for movement, so a dodge refused for standing still still ends the
    /// charge effects.
    /// </summary>
    private void Dodge()
    {
        if (PlayerManager.InState(PlayerState.Dodging))
        {
            if (CanQueueInput)
            {
                queuedDodge = true;
            }

            return;
        }

        if (Time.time >= nextDodge && PlayerManager.CanDodge)
        {
            // Closing the queue here also discards anything queued during the previous dodge.
            CanQueueInput = false;

            // handle charge attack sound and camera close down.
            specialAttackChargeSounds.Stop();
            SetChargeCamera(false);

            if (!canDodgeWithoutMoving &&!InputManager.PrimaryVelocityActive)
            {
                return;
            }

            // Without movement input the dodge goes along the player's forward; with input it
            // follows the stick direction, turned from camera space into the world by the camera's
            // flat rotation.
            var dodgeDirection = PlayerManager.Forward;
            if (InputManager.PrimaryVelocityActive)
            {
                dodgeDirection = (CameraManager.FlatRotation * InputManager.PrimaryVelocity);
            }

            var normalizedDodgeDirection = dodgeDirection.normalized;
            dodgeVoices.Play();
            dodgeEffects.Play();

            dodgeRotation = Quaternion.LookRotation(normalizedDodgeDirection);
            // Taken back into camera space, the dot with Vector3Utility.left gives the sideways
            // part of the dodge, which drives the dodge vibration; it uses the unnormalized
            // direction.
            var cameraSpaceDirection = Quaternion.Inverse(CameraManager.FlatRotation) * dodgeDirection;

            var angle = Vector3.Dot(cameraSpaceDirection, Vector3Utility.left);
            PlayerManager.Vibration.VibrateDodge(angle);

            // Pending hits are dropped, so a dodge cancels swings that have not landed yet.
            currentHits.Clear();

            // Stale Repelled and attack triggers are cleared so that only DodgeStart drives the
            // animator.
            PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.Repelled);
            PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.AttackTrigger);
            PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.DodgeStart);
            PlayerManager.AddState(PlayerState.Dodging);

            // Increments the platform's dodge counter stat.
            StadiaPlayerStats.IncrementStat(StadiaStatIds.numberOfDodges);
        }
    }

    /// <summary>
    /// Queues during a dodge like Dodge does and ignores input while repelled. Otherwise it aims
    /// and fires the attack trigger; the animator decides which combo state plays.
    /// </summary>
    private void Attack()
    {
        if (PlayerManager.InState(PlayerState.Dodging))
        {
            if (CanQueueInput)
            {
                queuedAttack = true;
            }

            return;
        }

        if(IsRepelling)
        {
            return;
        }

        if (PlayerManager.CanAttack)
        {
            if (autoAim)
            {
                AutoAim();
            }

            CanQueueInput = false;
            PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.AttackTrigger);
        }
    }

    /// <summary>
    /// Chooses the sweep direction. Combatants count only if they are within
    /// weaponLengthNormalAttack in 3D; their directions are then compared on the flat plane. A
    /// combatant inside the forward cone ends the search at once, with no turn. Otherwise the
    /// highest dot wins unless it is below the side limit. Example with the defaults: dots of 0.2
    /// and -0.5 give no early return, 0.2 wins and the player turns.
    /// </summary>
    private void AutoAim()
    {
        var combatants = CombatManager.Instance.Combatants;
        List<Transform> combatantsInRange = new List<Transform>();

        foreach (var combatant in combatants)
        {
            var distance = Vector3.Distance(PlayerManager.Position, combatant.Transform.position);
            if(distance < weaponLengthNormalAttack)
            {
                combatantsInRange.Add(combatant.Transform);
            }
        }

        // With no one in reach the attack goes straight ahead, and autoAimTurnToTarget keeps
        // whatever value it had.
        if (combatantsInRange.Count == 0)
        {
            attackDirection = transform.forward;
            return;
        }

        // Because the search starts at -1, a combatant exactly behind the player (dot -1) is never
        // chosen.
        var highestDot = -1.0f;
        var nearestDirection = Vector3.zero;
        var playerPosition = PlayerManager.Position.x0z();

        foreach (var combatant in combatantsInRange)
        {
            var combatantPosition = combatant.position.x0z();
            var direction = (combatantPosition - playerPosition).normalized;
            // first, if a combatant is already roughly ahead, keep attacking forward
            var nearestDot = Vector3.Dot(PlayerManager.Forward, direction);
            if (nearestDot > autoAimDotThreshold.y)
            {
                attackDirection = transform.forward;
                return;
            }

            // second, keep the combatant closest to the forward direction
            if (nearestDot > highestDot)
            {
                attackDirection = direction;
                highestDot = nearestDot;
            }
        }

        // last, check if the combatant is too far to the left or right combatant should not be taken as a target
        if (highestDot < autoAimDotThreshold.x)
        {
            attackDirection = transform.forward;
            return;
        }

        // Reached only when a side target was chosen, so Update now turns toward attackDirection.
        autoAimTurnToTarget = true;
    }

    /// <summary>
    /// Turns the player on each Update while the flag is set, and pauses the turn during dodges;
    /// autoAimTurnSpeed scales the direction vector passed to RotateByVelocity.
    /// </summary>
    private void AutoAimTurnToTarget()
    {
        if (!autoAimTurnToTarget || PlayerManager.InState(PlayerState.Dodging))
        {
            return;
        }

        PlayerManager.Rotation = PlayerManager.Movement.RotateByVelocity(PlayerManager.Rotation, attackDirection * autoAimTurnSpeed);
    }

    /// <summary>
    /// Points from the combatant to the player, not the other way round, and is not normalized.
    /// </summary>
    public Vector3 CombatantDirection(Vector3 combatantPosition)
    {
        return PlayerManager.Position - combatantPosition;
    }

    /// <summary>
    /// Marks the charge attack so that WeaponLength, knockback and slow motion use the charge
    /// values.
    /// </summary>
    private void HandleBeginChargeAttack()
    {
        chargeAttackEngaged = true;
        PlayerManager.Vibration.VibrateSwordSpinAttack();
    }

    private void HandleBeginFinalAttack()
    {
        finalAttackEngaged = true;
        PlayerManager.Vibration.VibrateFinalAttack();
    }

    private void HandleImpactFinalAttack()
    {
    }

    /// <summary>
    /// The final-attack zoom turned on by a state-3 hit is stopped when AttackFinal exits.
    /// </summary>
    private void HandleEndFinalAttack()
    {
        SetFinalAttackCamera(false);
    }

    /// <summary>
    /// Each Attack state entry clears both special flags; a later AttackFinal or ChargeAttack entry
    /// sets them again. The counter rises even when attacking is not allowed, but the stat, the
    /// Attacking state and OnBeginAttack happen only when it is.
    /// </summary>
    private void HandleBeginAttack()
    {
        PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.Repelled);
        PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.SwordUnsheath);
        finalAttackEngaged = false;
        chargeAttackEngaged = false;
        ++CurrentAttackEvents;

        PlayerManager.Vibration.VibrateAttack();

        if (PlayerManager.CanAttack)
        {
            StadiaPlayerStats.IncrementStat(StadiaStatIds.numberOfTotalSwings);
            PlayerManager.AddState(PlayerState.Attacking);
            onBeginAttack.Invoke();
        }
    }

    /// <summary>
    /// Decrements without going below zero. Overlapping combo states keep Attacking set until the
    /// last one exits, and only then does the auto-aim turn stop.
    /// </summary>
    private void HandleEndAttack()
    {
        CurrentAttackEvents = Mathf.Max(CurrentAttackEvents - 1, 0);
        if (CurrentAttackEvents <= 0)
        {
            autoAimTurnToTarget = false;
            PlayerManager.RemoveState(PlayerState.Attacking);
        }
    }

    /// <summary>
    /// Any call that is not an allowed activation stops the zoom, so passing true while attacks are
    /// blocked also stops it.
    /// </summary>
    public void SetChargeCamera(bool active, bool setHard = false)
    {
        if (active && PlayerManager.CanAttack)
        {
            CameraManager.CameraController.PlaySpinChargeZoom();
            return;
        }

        CameraManager.CameraController.StopSpinChargeZoom(setHard);
    }

    public void SetFinalAttackCamera(bool active)
    {
        if (active && PlayerManager.CanAttack)
        {
            CameraManager.CameraController.PlayFinalAttackZoom();
            return;
        }

        CameraManager.CameraController.StopFinalAttackZoom();
    }

    /// <summary>
    /// Schedules the hits of one swing instead of applying them. It casts a fan of rays across the
    /// sweep bounds around attackDirection and stores each harmable that is hit, with the time its
    /// part of the swing should land. The state selects the timing, and state 4 also selects a
    /// full-turn sweep.
    /// </summary>
    private void RaycastAttack(int state)
    {
        float sweepPointRightDirection = sweepPointRight;
        float sweepPointLeftDirection = sweepPointLeft;
        var duration = 0.0f;
        var normalizedTime = 0.0f;
        attackID = state;

        switch (state)
        {
            case 1:
                duration = attack01Time.y;
                normalizedTime = attack01Time.x;
                break;
            case 2:
                duration = attack02Time.y;
                normalizedTime = attack02Time.x;
                break;
            case 3:
                duration = attack03Time.y;
                normalizedTime = attack03Time.x;
                break;
            case 4:
                // Charge attack: the left bound is set one full turn beyond the right bound, so
                // with a right bound of 60 the sweep runs from 420 to 60, a complete circle.
                sweepPointLeftDirection = sweepPointRightDirection + 360.0f * Mathf.Sign(sweepPointRightDirection);
                duration = attack04Time.y;
                normalizedTime = attack04Time.x;
                break;
        }

        var armPosition = attackOrigin.position;
        // One ray per two degrees, so bounds of -60 and 60 give 60 rays and the full circle gives
        // 180. interval spaces them so that i times interval runs from 0 to 1 inclusive.
        var numberOfIntervals = (int)(0.5f * Mathf.Abs(sweepPointLeftDirection - sweepPointRightDirection));
        var interval = 1.0f / (numberOfIntervals - 1);

        // A start of 1 reverses the sweep for Attack02: Abs(1 - normalized) runs from 1 to 0, so
        // its rays go from the right bound to the left.
        int start = state == 2 ? 1 : 0;

        for (int i = 0; i < numberOfIntervals; ++i)
        {
            var normalized = interval * i;

            var alpha = Mathf.Lerp(sweepPointLeftDirection, sweepPointRightDirection, Mathf.Abs(start - normalized));
            var weaponRotation = Quaternion.LookRotation(Quaternion.AngleAxis(alpha, Vector3.up) * attackDirection);

            var harmables = GetHarmables(armPosition, weaponRotation, WeaponLength);
            foreach (var harmable in harmables)
            {
                // The delay grows along the sweep. Example for state 1 with (0.35, 0.22): a ray at
                // normalized 0.5 lands at Time.time + 0.35 + 0.11 = Time.time + 0.46.
                var delay = normalizedTime + Time.time + (normalized * duration);
                var hit = new Hit(delay, harmable.Item2, harmable.Item1, state);
                // Add keeps the first entry for a harmable and state and ignores later rays, so
                // each target is hit once per swing, at the earliest ray's time.
                currentHits.Add(hit);
            }
        }
    }

    /// <summary>
    /// Runs on each Update. It deals damage for every pending hit whose time has come and turns on
    /// the final-attack camera for state-3 hits. Then it removes the hits it applied.
    /// </summary>
    private void ApplyHits()
    {
        foreach (var hit in currentHits)
        {
            if (Time.time >= hit.timeStamp)
            {
                toRemove.Add(hit);

                AttackTarget(hit.harmable, hit.raycastHit, hit.hitState);

                if(hit.hitState == 3)
                {
                    SetFinalAttackCamera(true);
                }
            }
        }

        foreach (var hit in toRemove)
        {
            currentHits.Remove(hit);
        }

        toRemove.Clear();
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method unless UNITY_EDITOR is defined; the
    /// line is drawn without a depth test.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) => Debug.DrawLine(start, start + dir, color, duration, false);

    /// <summary>
    /// Leaving the Fight state machine ends any charge, zeros the attack counter and removes
    /// Attacking even if Attack states are still open. It then signals OnEndAttack and clears the
    /// attack trigger.
    /// </summary>
    private void HandleEndFight()
    {
        // handle end charge if interrupted via damage.
        specialAttackChargeSounds.Stop();
        chargeUpPointEvent = float.PositiveInfinity;
        CanSpecialAttack = false;

        // handle charge event values
        CurrentAttackEvents = 0;
        PlayerManager.RemoveState(PlayerState.Attacking);
        onEndAttack.Invoke();
        ResetAttackTrigger();
    }

    /// <summary>
    /// Dodging is removed first so that the replayed Attack and Dodge are not queued again. A
    /// queued attack runs before a queued dodge, and both can run.
    /// </summary>
    private void HandleStopDodge()
    {
        PlayerManager.RemoveState(PlayerState.Dodging);
        if (queuedAttack)
        {
            Attack();
        }

        if (queuedDodge)
        {
            Dodge();
        }
    }
    
    /// <summary>
    /// Taking damage cancels every stage of charging: readiness, the charge clock, the hold timer,
    /// the charge trigger (replaced by BreakChargeAttack), the audio and the zoom.
    /// </summary>
    private void HandleWasHit()
    {
        CanSpecialAttack = false;
        chargeUpPointEvent = float.PositiveInfinity;
        holdTimePointEvent = float.PositiveInfinity;
        PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.AttackPressed, false);
        PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.ChargeAttackTrigger);
        PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.BreakChargeAttack);
        specialAttackChargeSounds.Stop();
        SetChargeCamera(false);
    }
    #endregion

    /// <summary>
    /// Maps an attack state to its swing sound. State 5 starts the charge sequence only if it is
    /// not already playing, so repeated calls do not restart it; other values do nothing.
    /// </summary>
    private void AttackSoundAnimationHandler(int state)
    {
        switch (state)
        {
            case 1:
            case 2:
                lightSwingSounds.Play();
                break;
            case 3:
                hardSwingSounds.Play();
                break;
            case 4:
                specialAttackSwingSounds.Play();
                break;
            case 5:
                if (!specialAttackChargeSounds.IsPlaying)
                {
                    specialAttackChargeSounds.Play();
                }
                break;
        }
    }

    private void AttackEnableAnimationHandler(int damageType)
    {
        
    }

    #region Attacking
    /// <summary>
    /// Lazily yields each harmable behind each ray hit on weaponMask, trigger colliders included.
    /// One collider can map to several harmables, and colliders with no mapping are skipped.
    /// </summary>
    private IEnumerable<(IHarmable, RaycastHit)> GetHarmables(Vector3 position, Quaternion rotation, float weaponLength)
    {
        Vector3 direction = rotation * Vector3Utility.forward;
        var hits = PhysicsUtility.RaycastVolatile(position, direction, weaponLength, weaponMask, QueryTriggerInteraction.Collide);
        foreach (var hit in hits)
        {
            if(hit.collider == null)
            {
                continue;
            }

            var objects = HarmableManager.GetHarmables(hit.collider);
            if (objects != null)
            {
                foreach (var harmable in objects)
                {
                    yield return (harmable, hit);
                }
            }
        }
    }

    /// <summary>
    /// Picks damage and damage type by attack state; unknown states fall back to damage and
    /// PlayerSword. Strike effects play only when the harmable reports that it took the damage.
    /// </summary>
    private bool AttackTarget(IHarmable harmable, RaycastHit? hit, int attackState)
    {
        int damage = this.damage;

        var damageType = DamageType.PlayerSword;
        switch (attackState)
        {
            case 1:
            case 2:
                damage = this.damage;
                break;
            case 3:
                damage = thirdAttackDamage;
                break;
            case 4:
                damageType = DamageType.PlayerWindupSword;
                damage = specialDamage;
                break;
        }

        if(harmable.ReceiveDamage(damage, this, damageType))
        {
            PerformStrikeEffects(harmable, hit);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Plays every effect flagged in the harmable's mask, in this fixed order, and returns true
    /// only when the player was knocked back.
    /// </summary>
    private bool PerformStrikeEffects(IHarmable harmable, RaycastHit? hit)
    {
        var strikeEffect = harmable.StrikeEffects;
        var isRepelled = false;

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleLilacDrops))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleLilacDrops, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleOliveGreenDrops))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleOliveGreenDrops, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleBrownSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleBrownSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleYellowSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleYellowSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleDarkBlueSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleDarkBlueSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleTurquoiseSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleTurquoiseSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleBeigeSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleBeigeSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleOrangeSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleOrangeSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleGreySplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleGreySplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleWebSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleWebSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleTealSplinters))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleTealSplinters, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleRedSparks))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleRedSparks, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleRedDrops))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleRedDrops, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleGreenDrops))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleGreenDrops, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitStone))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitStone, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitFlower))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitFlower, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitTree))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitTree, hit, harmable);
        }

        // only allow knock back when combat is not in progress for small enemies
        if (CanBeKnockedBack)
        {
            // Because && binds tighter than ||, CombatKnockBack alone qualifies, while KnockBack
            // also needs CanBeKnockedBackInCombat. Either one plays the KnockBack effect, removes
            // the Attacking state and clears the attack trigger.
            if (HasEffect(strikeEffect, StrikeEffect2.CombatKnockBack) || HasEffect(strikeEffect, StrikeEffect2.KnockBack) && CanBeKnockedBackInCombat)
            {
                for (var i = 0; i < priorityHarmables.Count; ++i)
                {
                    if(priorityHarmables[i] == harmable)
                    {
                        priorityHarmables.Remove(harmable);
                    }
                }

                PlayStrikeEffect(StrikeEffect2.KnockBack, hit, harmable);
                PlayerManager.RemoveState(PlayerState.Attacking);
                isRepelled = true;
                ResetAttackTrigger();
            }
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ScreenShakeSmall))
        {
            PlayStrikeEffect(StrikeEffect2.ScreenShakeSmall, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.HitIndicator))
        {
            PlayStrikeEffect(StrikeEffect2.HitIndicator, hit, harmable);

            // Slow motion follows the HitIndicator flag. The final attack takes precedence; the
            // charge attack also adds the optional shake and sword glow.
            if (finalAttackEngaged)
            {
                TimeManager.Instance.SetTimeScale(timeScaleFinalAttack, lengthOfFinalAttackTimeScale);
            }
            else if(chargeAttackEngaged)
            {
                TimeManager.Instance.SetTimeScale(timeScaleChargeAttack, lengthOfChargeAttackTimeScale);

                // handle screenshake and glow effect
                if(screenShakeOnSpecialHit)
                {
                    CameraManager.CameraController.SetCameraShake(shakeEffect, this);
                }

                if(glowOnSpecialHit)
                {
                    PlayerManager.PlayerAppearance.glow.Glow();
                }
            }
        }

        if (HasEffect(strikeEffect, StrikeEffect2.HitSpark))
        {
            PlayStrikeEffect(StrikeEffect2.HitSpark, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.Vibration))
        {
            PlayStrikeEffect(StrikeEffect2.Vibration, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticlesMusicNotes))
        {
            PlayStrikeEffect(StrikeEffect2.ParticlesMusicNotes, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticlesBlueSplinter))
        {
            PlayStrikeEffect(StrikeEffect2.ParticlesBlueSplinter, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitUkulele))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitUkulele, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitTrumpet))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitTrumpet, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitWood))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitWood, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitMetal))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitMetal, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitOrganic))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitOrganic, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitPlastic))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitPlastic, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleFlowerSmoke))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleFlowerSmoke, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.ParticleDust))
        {
            PlayStrikeEffect(StrikeEffect2.ParticleDust, hit, harmable);
        }


        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitSmallTree))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitSmallTree, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitMushroom))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitMushroom, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitWeb))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitWeb, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitTin))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitTin, hit, harmable);
        }

        if (HasEffect(strikeEffect, StrikeEffect2.SoundHitCardboard))
        {
            PlayStrikeEffect(StrikeEffect2.SoundHitCardboard, hit, harmable);
        }

        return isRepelled;
    }

    /// <summary>
    /// Places the effect at the ray's hit point, or at the player's position when there is no hit,
    /// and faces it along the hit normal. For small harmables (squared bounds size under 25, a
    /// diagonal under 5 units), a point near the bounds centre, shifted up to 0.49 toward or away
    /// from the player, is used when there is no hit or the hit is close.
    /// </summary>
    private void PlayStrikeEffect(StrikeEffect2 strikeEffect, RaycastHit? hit, IHarmable harmable = null)
    {
        var position = hit.HasValue ? hit.Value.point : transform.position;
        if(harmable != null)
        {
            var bounds = harmable.Bounds;
            var size = bounds.size;
            if (size.sqrMagnitude < 25f)
            {
                var vectorToImpactPoint = position - transform.position;
                // Example: a hit point 1.5 from the player gives 1.5 - 0.98 = 0.52, which is under
                // 0.98, so the offset position is used; a hit farther than 1.96 keeps the hit
                // point.
                var distanceToImpactPoint = vectorToImpactPoint.magnitude - 0.98f;
                var maxDistanceToShow = 0.98f;
                var offsetPosition = harmable.Bounds.center + (transform.position - harmable.Bounds.center).normalized * UnityEngine.Random.Range(-0.49f, 0.49f);
                if (!hit.HasValue || distanceToImpactPoint < maxDistanceToShow)
                {
                    position = offsetPosition;
                }
            }
        }

        PlayerManager.StrikeEffect.PlayStrikeEffect(strikeEffect, position, hit.HasValue ? Quaternion.LookRotation(hit.Value.normal) : QuaternionUtility.identity);
    }

    /// <summary>
    /// Tests the effect's integer value against the harmable's mask.
    /// </summary>
    private static bool HasEffect(BitStringEnumMask mask, StrikeEffect2 strike)
    {
        return mask.Contains((int)strike);
    }
    #endregion

    #region Pooling
    #region Writer
    /// <summary>
    /// Retrieves and stores internal data for states into the given IWriter.
    /// </summary>
    /// <param name="writer">The IWriter to store the internal data in.</param>
    public void GetState(IWriter writer)
    {
        // Packs the three switches into bits 0 to 2 of one byte; SetState must read the same bits
        // in the same order.
        byte flags = 0;
        flags = BooleanPacker.Set(flags, 0, attackEnabled);
        flags = BooleanPacker.Set(flags, 1, dodgeEnabled);
        flags = BooleanPacker.Set(flags, 2, attackable);

        writer.Write(flags);
    }
    #endregion

    #region Reader
    /// <summary>
    /// Retrieves and sets internal data for states from the given IReader.
    /// </summary>
    /// <param name="reader">The IReader that contains the internal data for states.</param>
    public void SetState(IReader reader)
    {
        byte flags = reader.ReadByte();
        attackEnabled = BooleanPacker.Get(flags, 0);
        dodgeEnabled = BooleanPacker.Get(flags, 1);
        attackable = BooleanPacker.Get(flags, 2);

        // Loading state also drops pending hits, so none from before the load are applied.
        currentHits.Clear();
    }
    #endregion

    /// <summary>
    /// A scheduled strike: when it lands, what the ray hit, which harmable it hits and which attack
    /// state caused it. Equality and hashing use only the harmable and the state, so the timestamp
    /// and ray data do not tell entries apart.
    /// </summary>
    private struct Hit : IEquatable<Hit>
    {
        public readonly float timeStamp;
        public readonly RaycastHit raycastHit;
        public readonly IHarmable harmable;
        public readonly int hitState;

        public Hit(float timeStamp, RaycastHit raycastHit, IHarmable harmable, int hitState)
        {
            this.timeStamp = timeStamp;
            this.raycastHit = raycastHit;
            this.harmable = harmable;
            this.hitState = hitState;
        }

        public bool Equals(Hit other)
        {
            return other.GetHashCode() == GetHashCode() && other.hitState == hitState;
        }

        public override int GetHashCode()
        {
            // harmable must not be null here, since calling GetHashCode through a null reference
            // throws.
            return harmable.GetHashCode();
        }
    }
    #endregion
}
