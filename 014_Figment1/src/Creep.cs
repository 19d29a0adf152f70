/*
 * Runs a boss-like creature as a state machine that FixedUpdate advances each physics tick. Queued
 * actions move it between hiding, beat-timed crush attacks, landing, talking and singing. Animator
 * state-enter listeners, waits measured on the audio DSP clock or on game time, and damage
 * received all drive the state changes. Each state entry fires a named trigger collection whose
 * "was triggered" flag is kept for Propagate. GetState and SetState store and restore position,
 * state, flags, pending waits, queued actions, live projectiles and the shadow interpolator, and
 * both methods must read and write in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.AI;
using ZaldeLix.Audio;

public sealed class Creep : ErrorLessStateBehaviour, IHarmable, IActivationNode, IEnableable
{
    public void Propagate()
    {
        // Each collection is handed the flag that its matching Invoke method sets, so each trigger
        // is reported together with whether it has fired.
        loomTargets.Propagate(this, loomWasTriggered);
        crushStartTargets.Propagate(this, crushStartWasTriggered);
        crushHitTargets.Propagate(this, crushHitWasTriggered);
        struckInvulnerableTargets.Propagate(this, struckInvulnerableWasTriggered);
        hurtTargets.Propagate(this, hurtWasTriggered);
        descentTargets.Propagate(this, descentWasTriggered);
        landTargets.Propagate(this, landWasTriggered);
        hidingTargets.Propagate(this, hidingWasTriggered);
        shootTargets.Propagate(this, shootWasTriggered);
        flipToBackTargets.Propagate(this, flipToBackWasTriggered);
        flipToFeetTargets.Propagate(this, flipToFeetWasTriggered);
        crushVulnerableStartTargets.Propagate(this, crushVulnerableStartWasTriggered);
    }
    
    #region Activation Nodes
    
    #region Variables

    /// <summary>
    /// One collection per event. Receivers concatenates all twelve, and Propagate passes each one
    /// its own flag.
    /// </summary>
    public BehaviourTriggerCollection loomTargets = new BehaviourTriggerCollection("On Loom");

    public BehaviourTriggerCollection crushStartTargets = new BehaviourTriggerCollection("On Crush Start");

    public BehaviourTriggerCollection crushHitTargets = new BehaviourTriggerCollection("On Crush Hit");

    public BehaviourTriggerCollection struckInvulnerableTargets = new BehaviourTriggerCollection("On Struck Invulnerable");

    public BehaviourTriggerCollection hurtTargets = new BehaviourTriggerCollection("On Hurt");

    public BehaviourTriggerCollection descentTargets = new BehaviourTriggerCollection("On Start Descent");

    public BehaviourTriggerCollection landTargets = new BehaviourTriggerCollection("On Land");

    public BehaviourTriggerCollection hidingTargets = new BehaviourTriggerCollection("On Hiding");

    public BehaviourTriggerCollection shootTargets = new BehaviourTriggerCollection("On Shoot");

    public BehaviourTriggerCollection flipToBackTargets = new BehaviourTriggerCollection("On Flipped to back");

    public BehaviourTriggerCollection flipToFeetTargets = new BehaviourTriggerCollection("On Flipped to feet");

    public BehaviourTriggerCollection crushVulnerableStartTargets = new BehaviourTriggerCollection("On Crush Vulnerable Start");

    #endregion
    
    #region Invocation

    /// <summary>
    /// Every Invoke method follows the same pattern: it calls its collection's receivers first,
    /// then sets its flag, which stays set until SetState overwrites it.
    /// </summary>
    void InvokeLoomTargets()
    {
        loomTargets.Invoke(this);
        loomWasTriggered = true;
    }

    void InvokeCrushStartTargets()
    {
        crushStartTargets.Invoke(this);
        crushStartWasTriggered = true;
    }
    
    void InvokeCrushHitTargets()
    {
        crushHitTargets.Invoke(this);
        crushHitWasTriggered = true;
    }
    
    void InvokeStruckInvulnerableTargets()
    {
        struckInvulnerableTargets.Invoke(this);
        struckInvulnerableWasTriggered = true;
    }

    void InvokeHurtTargets()
    {
        hurtTargets.Invoke(this);
        hurtWasTriggered = true;
    }

    void InvokeDescentTargets()
    {
        descentTargets.Invoke(this);
        descentWasTriggered = true;
    }

    void InvokeLandTargets()
    {
        landTargets.Invoke(this);
        landWasTriggered = true;
    }

    void InvokeHidingTargets()
    {
        hidingTargets.Invoke(this);
        hidingWasTriggered = true;
    }

    void InvokeShootTargets()
    {
        shootTargets.Invoke(this);
        shootWasTriggered = true;
    }

    void InvokeFlipToBackTargets()
    {
        flipToBackTargets.Invoke(this);
        flipToBackWasTriggered = true;
    }

    void InvokeFlipToFeetTargets()
    {
        flipToFeetTargets.Invoke(this);
        flipToFeetWasTriggered = true;
    }

    void InvokeCrushVulnerableStartTargets()
    {
        crushVulnerableStartTargets.Invoke(this);
        crushVulnerableStartWasTriggered = true;
    }
    
    #endregion
    
    #endregion
    
    #region States
    /// <summary>
    /// Values are written as a single byte by GetState and cast back by SetState, so reordering
    /// members changes how saved data is read. States not handled in HandleState only change
    /// through SetStateImmediate calls from animator listeners, handlers or ReceiveDamage.
    /// </summary>
    public enum CreepState
    {
        Hidden,
        LoomingCrush,
        LoomingCrushVulnerable,
        LoomingEnd,
        CrushStart,
        CrushVulnerableStart,
        CrushHit,
        CrushHitProjectiles,
        Vulnerable,
        VulnerableEnd,
        GettingUp,
        GettingUpEnd,
        Hiding,
        Landing,
        Landed,
        StartTalk,
        Talk,
        StartSing,
        Sing
    }

    /// <summary>
    /// The numeric values are sent to the animator's GroundState integer parameter, so they must
    /// match the animator's conditions.
    /// </summary>
    private enum GroundState
    {
        None = 0,
        DropToGround = 1,
        Crush = 2,
        CrushVulnerable = 3
    }

    /// <summary>
    /// Sent to the animator's LandedState integer parameter; None, Talk and Sing select which
    /// landed animation plays.
    /// </summary>
    private enum LandedState
    {
        None = 0,
        Talk = 1,
        Sing = 2
    }
    #endregion
    
    #region Actions
    
    /// <summary>
    /// The values are explicit and not in declaration order, because each action is saved as its
    /// byte value; changing a number changes what saved queues mean.
    /// </summary>
    public enum CreepAction
    {
        CrushStanding = 0,
        CrushVulnerable = 3,
        Hide = 1,
        Land = 2,
        Sing = 4,
        Talk = 5
    }
    
    #endregion

    #region Duration and Normalized Time

    /// <summary>
    /// Fired together as one burst by FireProjectiles, and also the count preallocated in the pool
    /// at Start.
    /// </summary>
    private const int PROJECTILE_COUNT = 4;
    /// <summary>
    /// Size of the reused overlap buffer; OverlapSphereNonAlloc reports at most this many colliders
    /// per crush.
    /// </summary>
    private const int COLLIDER_BUFFER_COUNT = 32;

    // Crush Duration and Normalized Time
    private const float CRUSH_TO_VULNERABLE_DURATION = 1.867f;
    /// <summary>
    /// 1.867 × 0.45454547 ≈ 0.849 s. It is used both as the lead before the beat in the vulnerable
    /// crush and as the wait in CrushVulnerableStart, so the two offsets cancel.
    /// </summary>
    private const float CRUSH_TO_VULNERABLE_NORMALIZED = 0.45454547f;
    
    private const float CRUSH_TO_STANDING_DURATION = 1f;
    /// <summary>
    /// With a 1 s duration, the normalized value equals its time in seconds, 0.9 s. That is why it
    /// is passed straight to Wait and used as the beat offset.
    /// </summary>
    private const float CRUSH_TO_STANDING_NORMALIZED = 0.9f;

    // Normalized Time
    private const float GET_UP_DURATION = 1.333f;
    private const float GET_UP_END_NORMALIZED = 0.425f;

    #endregion
    
    #region Values
    
    public ControlledAnimator animator;

    public Transform model;
    public Transform landingTransform;
    public TInterpolator shadowInterpolator;
    public LayerMask attackMask;

    public DialogueEvent dialogueEvent;

    [Header("Crush Attack")]
    public float loomDuration;
    public float crushAttackRadius;
    public int crushDamage;

    [Header("Crush Knockback")]
    [Tooltip("Distance the player should be knocked back - the 'radius' of the knock back circle.")]
    public float knockbackMaxDistance;
    [Tooltip("Height in meters of the knock back jump.")]
    public float knockbackJumpHeight;
    [Tooltip("Speed in meters per second of the knock back jump.")]
    public float knockbackJumpSpeed;

    [Header("Projectiles")]
    public Vector3 projectileSpawnOffset;
    public CreepProjectile projectilePrefab;

    [Header("Vulnerable")]
    public Collider harmableCollider;
    public float vulnerableDuration;

    /// <summary>
    /// Flags recording which trigger collections have fired; GetTargetsWasTriggered packs these
    /// eight bits in this order.
    /// </summary>
    private bool loomWasTriggered, crushStartWasTriggered, crushHitWasTriggered, struckInvulnerableWasTriggered, hurtWasTriggered, descentWasTriggered, landWasTriggered, hidingWasTriggered, shootWasTriggered;

    private AnimatorParameterWrapper<CreepAnimatorParameter> animatorParameters;
    
    [Header("Debug")]
    public CreepState state;

    /// <summary>
    /// Absolute DSP-clock time the current wait ends; null means no DSP wait is pending.
    /// </summary>
    private double? dspWaitUntil;
    /// <summary>
    /// Absolute Time.time the current wait ends; null means no game-time wait is pending.
    /// </summary>
    private float? waitUntil;

    /// <summary>
    /// Pending actions. The head action stays queued until the state that completes it removes it,
    /// so one action can pass through several states.
    /// </summary>
    public Queue<CreepAction> actionQueue;

    private Renderer[] renderers;
    private Collider[] colliderBuffer;

    /// <summary>
    /// Live projectiles from this creep, kept so they can be saved and freed. Entries leave through
    /// HandleProjectileFree.
    /// </summary>
    private LinkedList<CreepProjectile> projectiles;

    /// <summary>
    /// One-shot override for the next crush location, consumed and cleared by StartCrushAttack.
    /// </summary>
    private Vector3? crushPosition;
    
    private bool flipToFeetWasTriggered, flipToBackWasTriggered, crushVulnerableStartWasTriggered;

    #endregion
    
    #region Getters and Setters

    /// <summary>
    /// Backing field for RenderersEnabled. It starts false, matching the renderers that Awake
    /// disables.
    /// </summary>
    private bool renderersEnabled;
    public BitStringEnumMask invulnerableStrikeEffect2 = new BitStringEnumMask(typeof(StrikeEffect2));
    public BitStringEnumMask vulnerableStrikeEffect2 = new BitStringEnumMask(typeof(StrikeEffect2));

    private bool RenderersEnabled
    {
        get => renderersEnabled;
        set
        {
            // Applied to every renderer found in Awake, including ones on inactive children,
            // before the field is updated.
            renderers.SetEnabled(value);
            renderersEnabled = value;
        }
    }

    /// <summary>
    /// Null when the queue is empty, so every Handle method does nothing until an action is
    /// enqueued.
    /// </summary>
    private CreepAction? CurrentAction => actionQueue.Count > 0 ? actionQueue.Peek() : (CreepAction?)null;

    private void RemoveCurrentAction()
    {
        // Queue.Dequeue throws on an empty queue; every caller first checks
        // CurrentAction.HasValue.
        actionQueue.Dequeue();
    }
    #endregion
    
    #region Unity Calls

    private void Awake()
    {
        projectiles = new LinkedList<CreepProjectile>();
        actionQueue = new Queue<CreepAction>();
        animatorParameters = new AnimatorParameterWrapper<CreepAnimatorParameter>(animator);
        // The true argument includes inactive children, so hidden parts are toggled by
        // RenderersEnabled too.
        renderers = GetComponentsInChildren<Renderer>(true);
        crushPosition = null;
        colliderBuffer = new Collider[COLLIDER_BUFFER_COUNT];
        
        loomWasTriggered = false;
        crushHitWasTriggered = false;
        crushStartWasTriggered = false;
        struckInvulnerableWasTriggered = false;
        hurtWasTriggered = false;
        descentWasTriggered = false;
        landWasTriggered = false;
        hidingWasTriggered = false;
        shootWasTriggered = false;
        // Starts invisible; the renderers turn on only when the animator leaves its Hidden state.
        renderers.SetEnabled(false);
    }

    protected override void Start()
    {
        base.Start();

        // Event listeners
        animator.AddStateEnterListener("CrushVulnerable", HandleCrushVulnerableEnter);
        // These listeners make the animator the source of truth for several states: entering each
        // named animator state or sub-state machine sets the matching CreepState.
        animator.AddStateEnterListener("CrushGetUp", HandleCrushGetUpEnter);
        
        animator.AddStateEnterListener("Hidden", HandleHiddenEnter);
        animator.AddStateExitListener("Hidden", HandleHiddenExit);
        
        animator.AddStateEnterListener("Hiding", HandleHidingEnter);
        animator.AddStateEnterListener("Landed", HandleLandedEnter);

        animator.AddStateMachineEnterListener("CrushToVulnerable", HandleCrushToVulnerableEnter);
        animator.AddStateEnterListener("CrushToStanding", HandleCrushToStandingEnter);
        
        animator.AddStateEnterListener("FleeUp", HandleFleeUp);
        
        animator.AddStateEnterListener("Talk", HandleTalkEnter);
        animator.AddStateEnterListener("Sing", HandleSingEnter);

        // Pooling
        PoolManager.PreAllocate(projectilePrefab, PROJECTILE_COUNT);

        // Harmable
        HarmableManager.Add(this, harmableCollider);

        // Activation
        ActivatableManager.RegisterSender(this);
    }

    private void FixedUpdate()
    {
        // The state machine advances on the physics tick. Every wait is compared against absolute
        // times, so the tick rate only affects how promptly a wait is noticed.
        HandleState();
    }
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        // Shows the crush radius as a circle and the first projectile spawn point as a small
        // sphere.
        GizmosUtility.DrawCircle(transform.position, crushAttackRadius, QuaternionUtility.identity);
        Gizmos.DrawSphere(transform.position + projectileSpawnOffset, 0.2f);
    }
    #endregion
    
    #region Event Listener Methods

    private void HandleCrushVulnerableEnter()
    {
        SetStateImmediate(CreepState.Vulnerable);
    }

    private void HandleCrushGetUpEnter()
    {
        SetStateImmediate(CreepState.GettingUp);
    }

    private void HandleHiddenEnter()
    {
        // Renderers go off before the state becomes Hidden, so the creep is invisible while
        // HandleHidden reads the next action.
        RenderersEnabled = false;
        SetStateImmediate(CreepState.Hidden);
    }

    private void HandleHiddenExit()
    {
        RenderersEnabled = true;
    }

    private void HandleHidingEnter()
    {
        SetStateImmediate(CreepState.Hiding);
    }

    private void HandleLandedEnter()
    {
        SetStateImmediate(CreepState.Landed);
    }
    
    private void HandleCrushToVulnerableEnter()
    {
        SetStateImmediate(CreepState.CrushVulnerableStart);
    }

    private void HandleCrushToStandingEnter()
    {
        SetStateImmediate(CreepState.CrushStart);
    }

    private void HandleFleeUp()
    {
        SetStateImmediate(CreepState.Hiding);
    }

    private void HandleTalkEnter()
    {
        SetStateImmediate(CreepState.Talk);
    }

    private void HandleSingEnter()
    {
        SetStateImmediate(CreepState.Sing);
    }

    /// <summary>
    /// Subscribed on every projectile this creep allocates, so a projectile freed anywhere also
    /// leaves the live list that GetState writes.
    /// </summary>
    private void HandleProjectileFree(CreepProjectile projectile)
    {
        projectiles.Remove(projectile);
    }

    #endregion

    #region State

    private void HandleState()
    {
        // Only states that wait on a timer or read the action queue need per-tick work; all other
        // states advance from outside.
        switch (state)
        {
            case CreepState.LoomingCrush:
            case CreepState.LoomingCrushVulnerable:
                // Both looming variants end the same way; which crush follows depends on the
                // GroundState already sent to the animator.
                SetStateIfDoneWaiting(CreepState.LoomingEnd);
                break;
            case CreepState.Hidden:
                HandleHidden();
                break;
            case CreepState.CrushStart:
                SetStateIfDoneWaiting(CreepState.CrushHit);
                break;
            case CreepState.CrushVulnerableStart:
                SetStateIfDoneWaiting(CreepState.CrushHitProjectiles);
                break;
            case CreepState.Vulnerable:
                SetStateIfDoneWaiting(CreepState.VulnerableEnd);
                break;
            case CreepState.Landed:
                HandleLanded();
                break;
            case CreepState.Sing:
                HandleSing();
                break;
            case CreepState.Talk:
                HandleTalk();
                break;
            case CreepState.StartSing:
                HandleStartSing();
                break;
        }
    }

    private void HandleStartSing()
    {
        // Re-sent every tick until the animator reports its Sing state, whose enter listener also
        // sets Sing.
        animatorParameters.SetInt(CreepAnimatorParameter.LandedState, (int) LandedState.Sing);
        if (animator.IsCurrentState("Sing"))
        {
            SetStateImmediate(CreepState.Sing);
        }
    }
    
    /// <summary>
    ///     Sets the state immediately without checking if the current state allows it.
    /// </summary>
    private void SetStateImmediate(CreepState state)
    {
        // The field is set before the switch, so anything the side effects trigger already sees
        // the new state.
        this.state = state;

        switch (state)
        {
            case CreepState.LoomingCrush:
                // The offset is negative, so WaitForBeat ends the loom 0.9 s before the chosen
                // beat, and CrushStart then waits that same 0.9 s.
                StartCrushAttack(GroundState.Crush, -CRUSH_TO_STANDING_NORMALIZED);
                break;
            case CreepState.LoomingCrushVulnerable:
                // Offset ≈ −0.849 s, matched by the ≈0.849 s wait in CrushVulnerableStart, so the
                // two waits add back to the beat time.
                StartCrushAttack(GroundState.CrushVulnerable, -(CRUSH_TO_VULNERABLE_DURATION * CRUSH_TO_VULNERABLE_NORMALIZED));
                break;
            case CreepState.LoomingEnd:
                // Lets the animator show the creep; the crush's own animator states then set
                // CrushStart or CrushVulnerableStart through their listeners.
                animatorParameters.SetBool(CreepAnimatorParameter.IsVisible, true);
                break;
            // The creep is crushing towards the ground, where the player is.
            case CreepState.CrushStart:
                InvokeCrushStartTargets();
                
                animatorParameters.SetBool(CreepAnimatorParameter.IsVisible, false);
                Wait(CRUSH_TO_STANDING_NORMALIZED);
                break;
            case CreepState.CrushVulnerableStart:
                InvokeCrushStartTargets();
                InvokeFlipToBackTargets();
                // Three collections fire here, compared with one for a standing crush, so
                // receivers can tell the vulnerable crush from the standing one.
                InvokeCrushVulnerableStartTargets();
                
                animatorParameters.SetBool(CreepAnimatorParameter.IsVisible, true);
                Wait(CRUSH_TO_VULNERABLE_DURATION * CRUSH_TO_VULNERABLE_NORMALIZED);
                break;
            // The creep crushes the ground, dealing damage and knocking back the player.
            case CreepState.CrushHit:
                CrushHit();
                break;
            case CreepState.CrushHitProjectiles:
                // The hit is dealt before the projectiles spawn, so the burst happens after the
                // area damage and knockback.
                CrushHit();
                FireProjectiles();
                break;
            case CreepState.Hiding:
                // Switched off first, so ReceiveDamage returns false from the moment hiding
                // begins.
                harmableCollider.enabled = false;
                if (shadowInterpolator != null)
                {
                    shadowInterpolator.SetTarget(0);
                }

                InvokeHidingTargets();
                animatorParameters.SetBool(CreepAnimatorParameter.IsVisible, false);
                break;
            // The creep gets back up vulnerable.
            case CreepState.Vulnerable:
                // Length of the window in which hits count as hurting; once it ends, HandleState
                // moves on to VulnerableEnd.
                Wait(vulnerableDuration);
                break;
            // The creep is done being vulnerable.
            case CreepState.VulnerableEnd:
                InvokeFlipToFeetTargets();
                animatorParameters.SetBool(CreepAnimatorParameter.IsVisible, false);
                break;
            case CreepState.GettingUp:
                Wait(CRUSH_TO_VULNERABLE_DURATION * CRUSH_TO_VULNERABLE_NORMALIZED);
                break;
            case CreepState.GettingUpEnd:
                break;
            case CreepState.Landing:
                InvokeDescentTargets();
                // Snaps to the landing pose before the animator drops the creep, so the descent
                // plays at the landing spot whatever crush position came before.
                transform.rotation = landingTransform.rotation;
                transform.position = landingTransform.position;
                if (shadowInterpolator != null)
                {
                    shadowInterpolator.SetTarget(1);
                }
                animatorParameters.SetInt(CreepAnimatorParameter.GroundState, (int) GroundState.DropToGround);
                animatorParameters.SetBool(CreepAnimatorParameter.IsVisible, true);
                break;
            case CreepState.Landed:
                InvokeLandTargets();
                // Resets the landed sub-animation, so Talk or Sing only play after a later
                // StartTalk or StartSing.
                animatorParameters.SetInt(CreepAnimatorParameter.LandedState, (int) LandedState.None);
                break;
            case CreepState.StartSing:
                animatorParameters.SetInt(CreepAnimatorParameter.LandedState, (int) LandedState.Sing);
                break;
            case CreepState.StartTalk:
                animatorParameters.SetInt(CreepAnimatorParameter.LandedState, (int) LandedState.Talk);
                break;
        }
    }

    private void CrushHit()
    {
        // Damage comes before knockback, so the player is hit at the creep's position before the
        // jump moves them away.
        HarmArea(crushAttackRadius, crushDamage);
        KnockbackArea(crushAttackRadius);
        InvokeCrushHitTargets();
        // Enabled last: from here the creep can be struck, since IsHarmable reads this flag, and
        // HarmArea's overlap query has already run.
        harmableCollider.enabled = true;
    }

    /// <summary>
    /// Moves the creep above the crush point, turns the shadow on, fires the loom trigger, sets the
    /// crush kind on the animator, and starts a beat-aligned wait.
    /// </summary>
    private void StartCrushAttack(GroundState groundState, float offset)
    {
        if (crushPosition.HasValue)
        {
            transform.position = crushPosition.Value;
            crushPosition = null;
        }
        else
        {
            // With no override set, the crush lands on the player's position at the moment the
            // loom starts, not where the player is at impact.
            transform.position = PlayerManager.Position;
        }

        if (shadowInterpolator != null)
        {
            shadowInterpolator.SetTarget(1);
        }

        InvokeLoomTargets();
        animatorParameters.SetInt(CreepAnimatorParameter.GroundState, (int) groundState);
        WaitForBeat(loomDuration, offset);
    }

    private void HandleHidden()
    {
        // Hidden is the only state that can start a crush. Hide is consumed here because reaching
        // Hidden completes it.
        if (CurrentAction.HasValue)
        {
            switch (CurrentAction.Value)
            {
                case CreepAction.CrushStanding:
                    RemoveCurrentAction();
                    SetStateImmediate(CreepState.LoomingCrush);
                    break;
                case CreepAction.CrushVulnerable:
                    RemoveCurrentAction();
                    SetStateImmediate(CreepState.LoomingCrushVulnerable);
                    break;
                case CreepAction.Hide:
                    RemoveCurrentAction();
                    break;
                case CreepAction.Land:
                case CreepAction.Sing:
                case CreepAction.Talk:
                    // Land, Sing and Talk stay queued: Land is removed once Landed is reached,
                    // while Sing and Talk pass on to the landed handlers.
                    SetStateImmediate(CreepState.Landing);
                    break;
            }
        }
    }

    private void SetStateIfDoneWaiting(CreepState state)
    {
        // The state changes on the first tick after both pending waits have passed, never partway
        // through a wait.
        if (IsDoneWaiting())
        {
            SetStateImmediate(state);
        }
    }

    private void FireProjectiles()
    {
        for (int i = 0; i < PROJECTILE_COUNT; i++)
        {
            // Rotates the spawn offset by 0°, 90°, 180° and 270° about up, giving four spawn
            // points spread evenly around the creep.
            Vector3 offset = Quaternion.AngleAxis(90 * i, Vector3Utility.up) * projectileSpawnOffset;
            FireProjectile(offset);
        }
        InvokeShootTargets();
    }

    private CreepProjectile FireProjectile(Vector3 offset)
    {
        CreepProjectile projectile = PoolManager.Allocate(projectilePrefab, transform.position + offset);
        projectile.OnFree += HandleProjectileFree;
        // The flight direction is the offset's horizontal part, so each projectile travels
        // straight out from the creep.
        projectile.Fire(offset.ReplaceY(0).normalized);
        projectiles.AddLast(projectile);
        return projectile;
    }

    private void HandleSing()
    {
        // From Sing, any other action first returns to Landed, where HandleLanded routes it. A
        // repeated Sing is simply consumed.
        if (CurrentAction.HasValue)
        {
            switch (CurrentAction.Value)
            {
                case CreepAction.CrushStanding:
                case CreepAction.Hide:
                case CreepAction.Land:
                case CreepAction.CrushVulnerable:
                    // The action is not removed, so Landed sees it on the next tick and handles it
                    // there.
                    SetStateImmediate(CreepState.Landed);
                    break;
                case CreepAction.Sing:
                    RemoveCurrentAction();
                    break;
                case CreepAction.Talk:
                    SetStateImmediate(CreepState.StartTalk);
                    break;
            }
        }
    }

    private void HandleTalk()
    {
        if (CurrentAction.HasValue)
        {
            switch (CurrentAction.Value)
            {
                // Mirrors HandleSing with Talk and Sing swapped: a repeated Talk is consumed and a
                // Sing request switches songs.
                case CreepAction.CrushStanding:
                case CreepAction.Hide:
                case CreepAction.Land:
                case CreepAction.CrushVulnerable:
                    SetStateImmediate(CreepState.Landed);
                    break;
                case CreepAction.Sing:
                    SetStateImmediate(CreepState.StartSing);
                    break;
                case CreepAction.Talk:
                    RemoveCurrentAction();
                    break;
            }
        }
    }

    private void HandleLanded()
    {
        if (CurrentAction.HasValue)
        {
            switch (CurrentAction.Value)
            {
                // Both crush actions and Hide go through Hiding without being removed. They are
                // handled once the animator reaches Hidden, where crushes can start.
                case CreepAction.CrushStanding:
                case CreepAction.Hide:
                case CreepAction.CrushVulnerable:
                    SetStateImmediate(CreepState.Hiding);
                    break;
                case CreepAction.Land:
                    RemoveCurrentAction();
                    break;
                case CreepAction.Sing:
                    SetStateImmediate(CreepState.StartSing);
                    break;
                case CreepAction.Talk:
                    SetStateImmediate(CreepState.StartTalk);
                    break;
            }
        }
    }
    #endregion

    #region Interactions

    private void HarmArea(float radius, int damage)
    {
        // Every overlapping collider on attackMask is collected, trigger colliders included.
        int numberOfColliders = Physics.OverlapSphereNonAlloc(transform.position, radius, colliderBuffer, attackMask.value, QueryTriggerInteraction.Collide);

        // The player is tested separately by horizontal distance only, so height never saves them:
        // the player is hit inside a vertical cylinder of the crush radius.
        if (VectorUtility.SquareDistanceXZ(PlayerManager.Position, transform.position) < radius * radius)
        {
            PlayerManager.Health.Hit(damage);
        }
        for (int i = 0; i < numberOfColliders; i++)
        {
            // One collider can map to several harmables, and each of them receives the full
            // damage.
            IList<IHarmable> harmables = HarmableManager.GetHarmables(colliderBuffer[i]);
            if (harmables != null)
            {
                for (int j = 0; j < harmables.Count; j++)
                {
                    harmables[j].ReceiveDamage(damage, this, DamageType.Physical);
                }
            }
        }
    }

    private void KnockbackArea(float radius)
    {
        // Uses the same horizontal-distance test as the player damage, so every player who is
        // damaged is also knocked back.
        if (VectorUtility.SquareDistanceXZ(PlayerManager.Position, Position) < radius * radius)
        {
            Jump jump = new Jump(PlayerManager.Position, GetPlayerJumpDestination(), knockbackJumpHeight, knockbackJumpSpeed);
            PlayerManager.Jumping.Jump(jump);
        }
    }

    /// <summary>
    /// Looks for a landing point knockbackMaxDistance from the creep, starting directly away from
    /// it. It returns the first candidate that has ground, a clear navmesh path from the player,
    /// and no player-cast hit; otherwise the player's own position, which makes the jump go
    /// nowhere.
    /// </summary>
    private Vector3 GetPlayerJumpDestination()
    {
        Vector2 playerVector2D = PlayerManager.Position.xz();
        Vector2 position2D = Position.xz();
        Vector2 difference = playerVector2D - position2D;

        Vector3 differenceVector = new Vector3(difference.x, 0, difference.y).normalized;

        // A player standing exactly on the creep's XZ position gives a zero direction. The fixed
        // +X direction keeps the fan search valid.
        if (differenceVector == Vector3Utility.zero)
        {
            differenceVector = new Vector3(1, 0, 0);
        }

        differenceVector *= knockbackMaxDistance;

        float angle = 0;

        for (int i = 0; i < 10; i++)
        {
            // Candidate angles come out as 0, 36, −36, 72, −72, 108, −108, 144, −144, 180, so the
            // search fans out on both sides of the push direction in 36° steps and covers the
            // whole circle.
            angle += (i % 2 * 2 - 1) * i * 36;
            Quaternion rotateAngle = Quaternion.AngleAxis(angle, Vector3Utility.up);
            Vector3 position = (rotateAngle * differenceVector) + Position;

            if (PlayerMovement.GroundSpherePosition(position, out Vector3 groundPosition))
            {
                // NavMesh.Raycast returns true when it hits a navmesh edge, so the negation
                // requires an unbroken walkable line from the player. The cast is lifted 0.1 m
                // above the ground point.
                if (!NavMesh.Raycast(PlayerManager.Position, groundPosition, out NavMeshHit _, NavMesh.AllAreas) && !PlayerManager.Cast(groundPosition + new Vector3(0, 0.1f, 0)))
                {
                    return groundPosition;
                }
            }
        }

        // Reached only when all ten directions fail.
        return PlayerManager.Position;
    }

    #endregion

    #region Timing

    private bool IsDoneWaiting()
    {
        // The DSP wait is checked first. While it is pending, the game-time wait is never looked
        // at or cleared.
        if (dspWaitUntil != null)
        {
            // The comparison is strict, so a wait ends only on a tick after its target time.
            if (DeprecatedAudioManager.DspTime > dspWaitUntil)
            {
                // Each clock's wait is cleared once it passes, so later calls skip that check and
                // return true until a new Wait or WaitForBeat.
                dspWaitUntil = null;
            }
            else
            {
                return false;
            }
        }

        if (waitUntil != null)
        {
            if (Time.time > waitUntil)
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
    
    private void WaitForBeat(float minimumDelay, float offset)
    {
        // Taking the larger of the minimum delay and −offset keeps nextBeat + offset from falling
        // in the past. For example, DspTime 10, loomDuration 0.5 and offset −0.9 give a minimum of
        // 10.9, so the wait ends no earlier than 10.0.
        float minimumDspTime = (float) (DeprecatedAudioManager.DspTime + Mathf.Max(minimumDelay, -offset));
        
        double? nextBeat = DialogueManager.Instance.GetNextEventTime(dialogueEvent, minimumDspTime);

        if (nextBeat != null)
        {
            // For example, a next beat at 12.5 with offset −0.9 makes the loom end at DSP time
            // 11.6.
            dspWaitUntil = nextBeat + offset;
        }
        else
        {
            // The fallback rounds up to the next even second: a minimum of 10.3 gives ceil(5.15) ×
            // 2 = 12, plus the offset.
            dspWaitUntil = Mathf.CeilToInt(minimumDspTime / 2) * 2 + offset;
            this.Error("Cannot get next beat.");
        }
    }

    private void Wait(float seconds)
    {
        // Uses Time.time, unlike WaitForBeat, so these waits follow game time and not the audio
        // clock.
        waitUntil = Time.time + seconds;
    }

    #endregion

    #region State

    /// <summary>
    /// Reads fields in exactly the order GetState writes them: position, animator, state, flags
    /// byte, trigger byte, the optional waits, actions, projectiles and the shadow.
    /// </summary>
    public override void SetState(IReader reader)
    {
        Position = reader.ReadVector3();

        // Projectiles and queued actions are removed before the read, so restoring never keeps old
        // entries alongside the saved ones.
        FreeProjectiles();
        actionQueue.Clear();
        animator.SetState(reader);
        // Assigned directly, not through SetStateImmediate, so no triggers, waits or animator
        // parameters are reapplied; the restored animator and waits carry that information.
        state = (CreepState) reader.ReadByte();
        byte flags = reader.ReadByte();
        SetTargetsWasTriggered(reader.ReadByte());
        if (BooleanPacker.Get(flags, 0))
        {
            // Present only when flag bit 0 was set on write. A missing bit leaves the current
            // value, not null.
            dspWaitUntil = reader.ReadSingle();
        }
        if (BooleanPacker.Get(flags, 1))
        {
            waitUntil = reader.ReadSingle();
        }
        // Bits 2–4 hold the three flags that do not fit in the trigger byte.
        flipToBackWasTriggered = BooleanPacker.Get(flags, 2);
        flipToFeetWasTriggered = BooleanPacker.Get(flags, 3);
        crushVulnerableStartWasTriggered = BooleanPacker.Get(flags, 4);

        int actionCount = reader.ReadByte();

        for (int i = 0; i < actionCount; i++)
        {
            actionQueue.Enqueue((CreepAction) reader.ReadByte());
        }

        int projectileCount = reader.ReadByte();

        for (int i = 0; i < projectileCount; i++)
        {
            // Restored projectiles are subscribed and tracked just as fired ones are, so they
            // leave the list when freed.
            CreepProjectile projectile = PoolManager.Allocate(projectilePrefab);
            projectile.OnFree += HandleProjectileFree;
            projectile.SetState(reader);
            projectiles.AddLast(projectile);
        }

        shadowInterpolator.SetState(reader);

        // Set last through the property, so every renderer matches the saved visibility after the
        // rest of the state is in place.
        RenderersEnabled = BooleanPacker.Get(flags, 5);
    }

    private void FreeProjectiles()
    {
        // The loop removes nothing itself. It ends only if PoolManager.Free leads to
        // HandleProjectileFree removing the first node, through the OnFree subscription made when
        // each projectile was allocated.
        while (projectiles.First != null)
        {
            PoolManager.Free(projectiles.First.Value);
        }
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(Position);
        animator.GetState(writer);
        writer.WriteByte((int) state);

        byte flags = 0;
        // Bits 0–1 record which waits exist, so SetState knows whether each optional float
        // follows.
        flags = BooleanPacker.Set(flags, 0, dspWaitUntil != null);
        flags = BooleanPacker.Set(flags, 1, waitUntil != null);
        flags = BooleanPacker.Set(flags, 2, flipToBackWasTriggered);
        flags = BooleanPacker.Set(flags, 3, flipToFeetWasTriggered);
        flags = BooleanPacker.Set(flags, 4, crushVulnerableStartWasTriggered);
        flags = BooleanPacker.Set(flags, 5, RenderersEnabled);

        writer.Write(flags);
        writer.Write(GetTargetsWasTriggered());
        if (dspWaitUntil != null)
        {
            // Waits are stored as floats, so SetState reads them back with ReadSingle.
            writer.Write((float) dspWaitUntil);
        }

        if (waitUntil != null)
        {
            writer.Write((float) waitUntil);
        }

        // Counts and actions are each written as one byte, matching the ReadByte calls in
        // SetState.
        writer.WriteByte(actionQueue.Count);

        foreach (CreepAction action in actionQueue)
        {
            writer.WriteByte((int) action);
        }
        writer.WriteByte(projectiles.Count);

        for (LinkedListNode<CreepProjectile> projectile = projectiles.First; projectile != null; projectile = projectile.Next)
        {
            projectile.Value.GetState(writer);
        }

        shadowInterpolator.GetState(writer);
    }

    /// <summary>
    /// Packs eight trigger flags into one byte, bits 0–7, in the same order SetTargetsWasTriggered
    /// unpacks them.
    /// </summary>
    private byte GetTargetsWasTriggered()
    {
        byte value = 0;
        value = BooleanPacker.Set(value, 0, loomWasTriggered);
        value = BooleanPacker.Set(value, 1, crushHitWasTriggered);
        value = BooleanPacker.Set(value, 2, struckInvulnerableWasTriggered);
        value = BooleanPacker.Set(value, 3, hurtWasTriggered);
        value = BooleanPacker.Set(value, 4, descentWasTriggered);
        value = BooleanPacker.Set(value, 5, landWasTriggered);
        value = BooleanPacker.Set(value, 6, hidingWasTriggered);
        value = BooleanPacker.Set(value, 7, shootWasTriggered);
        return value;
    }

    private void SetTargetsWasTriggered(byte value)
    {
        loomWasTriggered = BooleanPacker.Get(value, 0);
        crushHitWasTriggered = BooleanPacker.Get(value, 1);
        struckInvulnerableWasTriggered = BooleanPacker.Get(value, 2);
        hurtWasTriggered = BooleanPacker.Get(value, 3);
        descentWasTriggered = BooleanPacker.Get(value, 4);
        landWasTriggered = BooleanPacker.Get(value, 5);
        hidingWasTriggered = BooleanPacker.Get(value, 6);
        shootWasTriggered = BooleanPacker.Get(value, 7);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Drops every pending action, including one a state is still waiting to finish; the current
    /// state stays as it is.
    /// </summary>
    public void ClearQueue()
    {
        actionQueue.Clear();
    }

    public void EnqueueAction(CreepAction action)
    {
        actionQueue.Enqueue(action);
    }

    /// <summary>
    /// Applies only to the next crush; StartCrushAttack clears it after use.
    /// </summary>
    public void SetNextCrushPosition(Vector3 position)
    {
        crushPosition = position;
    }
    #endregion

    #region Interface Implementations

    /// <summary>
    /// Tied to the collider's enabled flag, which Hiding turns off and CrushHit turns on.
    /// </summary>
    public bool IsHarmable => harmableCollider.enabled;

    public BitStringEnumMask StrikeEffects
    {
        get
        {
            // Uses the same two states as ReceiveDamage, so the effect played matches whether the
            // hit hurts.
            return state == CreepState.Vulnerable || state == CreepState.VulnerableEnd ? vulnerableStrikeEffect2 : invulnerableStrikeEffect2;
        }
    }

    public Bounds Bounds => harmableCollider.bounds;

    /// <summary>
    /// Returns true for any hit while harmable, whether it hurt or struck invulnerably, and false
    /// once the collider is off.
    /// </summary>
    public bool ReceiveDamage(int amount, Component source, DamageType damageType)
    {
        if (IsHarmable)
        {
            if (state == CreepState.Vulnerable || state == CreepState.VulnerableEnd)
            {
                animatorParameters.SetTrigger(CreepAnimatorParameter.IsHurt);
                // Going to Hiding disables the collider at once, so a second hit in the same
                // window returns false.
                SetStateImmediate(CreepState.Hiding);
                InvokeHurtTargets();
            }
            else
            {
                InvokeStruckInvulnerableTargets();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Built lazily on each access from all twelve trigger collections, in the same order Propagate
    /// visits them.
    /// </summary>
    public IEnumerable<IActivationNode> Receivers => loomTargets.Receivers.Concat(crushStartTargets.Receivers).Concat(crushHitTargets.Receivers).Concat(struckInvulnerableTargets.Receivers).Concat(hurtTargets.Receivers).Concat(descentTargets.Receivers).Concat(landTargets.Receivers).Concat(hidingTargets.Receivers).Concat(shootTargets.Receivers).Concat(flipToBackTargets.Receivers).Concat(flipToFeetTargets.Receivers).Concat(crushVulnerableStartTargets.Receivers);

    public Vector3 Position
    {
        get => transform.position;
        set => transform.position = value;
    }

    public bool IsActive
    {
        // Active means visible: reading and writing go through RenderersEnabled, so setting it
        // shows or hides every renderer.
        get => RenderersEnabled;
        set => RenderersEnabled = value;
    }
    #endregion
}
