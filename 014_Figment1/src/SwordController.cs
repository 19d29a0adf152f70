/*
 * Runs the player's sword: whether it is parented to the hand or the spine, whether its renderers
 * show, and how strongly its materials glow. Update fades the glow, counts down a random delay
 * before sheathing again, and eases the SwordSheathed animator float toward its target. SetSheath
 * only sets animator triggers; the normalized-time listeners registered in Start do the
 * reparenting partway through the sheathe and unsheathe states. The nullable ForceSheath and
 * ForceVisibility overrides win over the normal flags, and GetState and SetState save them in one
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

// ReSharper disable ArrangeThisQualifier

public sealed class SwordController : MonoBehaviour
{
    /// <summary>
    /// Normalized time, here half of the state, at which the sword is reparented during the sheathe
    /// animation.
    /// </summary>
    private const float SHEATH_ANIMATION_TIME = 0.5f;
    private const float UNSHEATH_ANIMATION_TIME = 0.5f;

    [Tooltip("The gameobject representing the sword.")] public GameObject sword;
    public GameObject unsheathedPoint;
    public GameObject sheathedPoint;

    [Header("Glow")] public Renderer[] renderers;

    public PlayerFight playerFight;
    public ExtendedCurve swordGlowInterpolation;
    /// <summary>
    /// Lower bound in seconds of the random delay before sheathing again. A new delay is drawn each
    /// time the sword goes to the hand.
    /// </summary>
    [Header("SwordSheathing")] public float sheathWaitMin = 4f;
    public float sheathWaitMax = 7f;
    public float fadeOutSpeed = 7f;
    /// <summary>
    /// The glow fades at a Lerp factor of deltaTime / fadeOutDuration per frame; 2.5 gives 0.4 *
    /// deltaTime.
    /// </summary>
    public float fadeOutDuration = 2.5f;
    float glowAmt;

    /// <summary>
    /// Value the glow eases toward when the player is not charging: 1 during the final attack, then
    /// 0 once it or a charge attack ends.
    /// </summary>
    float glowTargetT;
    /// <summary>
    /// How long to wait before attempting to sheathe after locomotion stops
    /// </summary>
    float sheathWaitTimer;
    /// <summary>
    /// Lerp progress toward sheathFloatTarget. SetSheathFloat resets it to 0, and it rises by
    /// sheathFloatChangeSpeed per second.
    /// </summary>
    public float sheathFloatT = 1;
    public float sheathFloatTarget = 1;
    public float sheathFloatChangeSpeed = 5;
    float lastGlowValue = -1f;
    /// <summary>
    /// True while the sword hangs on the spine; the object starts sheathed.
    /// </summary>
    bool isSheathed = true;
    /// <summary>
    /// Null means no override; a value forces the renderers on or off.
    /// </summary>
    private bool? forceVisibility = null;
    private bool isSwordVisible;
    /// <summary>
    /// Null means normal behaviour. A value pins Sheathed and stops both SetSheath and the
    /// auto-sheath timer.
    /// </summary>
    private bool? forceSheath = null;
    /// <summary>
    /// Auto-sheathing needs usable controls, none of the listed busy states and no stored special
    /// charge.
    /// </summary>
    public bool CanSheath => PlayerManager.CanUseControls 
        && !PlayerManager.State.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Attacking, PlayerState.Interacting)
        && PlayerManager.Fight.SpecialCharge <= 0;
    
    /// <summary>
    /// HandleIdleEnter sets it and HandleIdleExit clears it; while it is true the sheath timer does
    /// not count.
    /// </summary>
    private bool idling;
    private float glowOverride;

    public void SetSheathInstant(bool sheathed)
    {
        // Reparents at once with no animation. The unsheathed path also restarts the sheath timer
        // and fires SwordSheathBreak.
        if (sheathed)
        {
            SetParentSheathed();
        }
        else
        {
            SetParentUnsheathed();
        }
    }

    public void SetSheath(bool sheathed)
    {
        // The call is skipped when the sword is already in the requested state, when it is hidden,
        // or while ForceSheath pins it. Otherwise only a trigger is set, and the state listeners
        // reparent the sword later.
        if (sheathed == Sheathed || !Visible || ForceSheath != null)
        {
            return;
        }

        PlayerManager.Parameters.SetTrigger(sheathed ? (int) PlayerAnimatorParameter.SwordSheath : (int) PlayerAnimatorParameter.SwordUnsheath);
    }

    public bool Visible
    {
        // A forced false hides the sword even when isSwordVisible is true, and a forced true
        // cannot make this read true while isSwordVisible is false.
        get => isSwordVisible && (forceVisibility == null || forceVisibility.Value);
        set
        {
            // The renderers change only when the flag changes, and SetVisible still ignores a
            // value that disagrees with a forced one.
            if (isSwordVisible == value)
            {
                return;
            }

            isSwordVisible = value;
            SetVisible(isSwordVisible);
        }
    }


    public bool? ForceSheath
    {
        get => forceSheath;
        set
        {
            if (value.HasValue)
            {
                // Forcing reparents through SetSheathInstant, which also overwrites isSheathed.
                // Clearing the force therefore re-applies the last forced position, not the one
                // from before the force.
                SetSheathInstant(value.Value);
                forceSheath = value;
            }
            else
            {
                forceSheath = null;
                SetSheathInstant(isSheathed);
            }
        }
    }

    public bool? ForceVisibility
    {
        get => forceVisibility;
        set
        {
            if (value.HasValue)
            {
                // The field is stored before SetVisible so that SetVisible's guard compares
                // against the new value. Clearing it re-applies isSwordVisible.
                forceVisibility = value;
                SetVisible(value.Value);
            }
            else
            {
                forceVisibility = value;
                SetVisible(isSwordVisible);
            }
        }
    }

    public bool Sheathed
    {
        // A forced false always reads as unsheathed, and a forced true reads as sheathed only if
        // isSheathed agrees, which forcing makes it do.
        get { return isSheathed && (forceSheath == null || forceSheath.Value); }
        set
        {
            if (isSheathed == value)
            {
                return;
            }

            isSheathed = value;
        }
    }

    public float GlowOverride { get => glowOverride; set => glowOverride = value; }

    /// <summary>
    /// Turns a duration into a per-second rate; duration 0 gives infinity.
    /// </summary>
    private float GetSpeed(float duration) => 1f / duration;

    void Awake()
    {
        // Only renderers that are enabled at Awake are cached. SetVisible and SetGlow touch just
        // these, so renderers that start disabled stay hidden.
        this.renderers = this.GetVisibleRenderers();
        this.isSwordVisible = true;
    }

    void Update()
    {
        this.HandleGlow();
        this.HandleSheathTimer();
        this.HandleSheathFloat();
    }
    
    public void ForceSheathAnimated(bool sheathed)
    {
        // The animation starts first because SetSheath returns early once forceSheath is set. The
        // field is then written directly, so the setter's instant reparent is skipped.
        SetSheath(sheathed);
        forceSheath = sheathed;
    }
    
    private void HandleSheathFloat()
    {
        var parameter = PlayerAnimatorParameter.SwordSheathed;
        float param = PlayerManager.Parameters.GetFloat((int) parameter);
        // The float lerps from its current value with a growing factor. Once sheathFloatT reaches
        // 1 it lands exactly on the target and the updates stop; at speed 5 that takes 0.2
        // seconds.
        if (param != this.sheathFloatTarget)
        {
            this.sheathFloatT += Time.deltaTime * sheathFloatChangeSpeed;
            param = Mathf.Lerp(param, sheathFloatTarget, this.sheathFloatT);
            PlayerManager.Parameters.SetFloat((int) parameter, param);
        }
    }

    private void HandleSheathTimer()
    {
        // The timer counts only while nothing forces the sheath, the player is not idling, there
        // is no combat and CanSheath holds. It pauses otherwise without resetting, and it fires
        // once when it drops below zero.
        if (ForceSheath == null && sheathWaitTimer > 0f && !idling && !CombatManager.InCombat && CanSheath)
        {
            sheathWaitTimer -= Time.deltaTime;

            if (sheathWaitTimer < 0f)
            {
                this.SetSheath(sheathed: true);
            }
        }
    }

    private void HandleGlow()
    {
        // While charging, the glow follows the curve of the charge directly, with GlowOverride as
        // a floor on the curve's input.
        if (playerFight.IsCharging)
        {
            glowAmt = swordGlowInterpolation.Get(Mathf.Max(playerFight.SpecialCharge, GlowOverride));
            SetGlow(glowAmt);
        }
        else if (glowAmt != glowTargetT)
        {
            // Otherwise the glow eases toward glowTargetT, floored at GlowOverride. At 60 frames
            // per second and fadeOutDuration 2.5, each step covers about 0.7% of the remaining
            // gap.
            glowAmt = Mathf.Lerp(glowAmt, glowTargetT, Time.deltaTime * this.GetSpeed(this.fadeOutDuration));
            glowAmt = Mathf.Max(glowAmt, GlowOverride);
            SetGlow(glowAmt);
        }
    }

    private void SetGlow(float amt)
    {
        for (int i = 0; i < this.renderers.Length; i++)
        {
            // Renderer.material gives each renderer its own material instance, so the glow does
            // not reach other objects that share the material.
            this.renderers[i].material.SetFloat("_GlowAmt", amt);
        }
    }

    void Start()
    {
        PlayerManager.SubscribeStateHandler(HandleInteraction, PlayerState.Interacting);
        PlayerManager.ControlledAnimator.AddStateEnterListener("SwordSheathed", HandleSwordSheathEnter); 
        PlayerManager.ControlledAnimator.AddStateEnterListener("SwordUnsheathed", HandleSwordUnsheathEnter);
        PlayerManager.ControlledAnimator.AddStateEnterListener("Idle", HandleIdleEnter);
        PlayerManager.ControlledAnimator.AddStateEnterListener("Idle", HandleIdleExit);
        // These two listeners do the reparenting that SetSheath's triggers start; the state-enter
        // listeners above them clear triggers and retarget the sheath float.
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("SwordSheathed", SHEATH_ANIMATION_TIME, AnimHandleSwordSheathed);
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("SwordUnsheathed", UNSHEATH_ANIMATION_TIME,AnimHandleSwordUnsheathed);
        PlayerManager.SubscribeStateHandler(HandleAttacking, PlayerState.Attacking);
        
        PlayerManager.AddStateEnterListener("AttackFinal", HandleAttackFinalEnter);
        PlayerManager.AddStateExitListener("AttackFinal", HandleAttackFinalExit);
        PlayerManager.AddStateExitListener("ChargeAttack", HandleChargeAttackExit);
    }

    private void HandleAttackFinalEnter()
    {
        // Jumps the glow to full at once and holds it there until an exit handler sets the target
        // back to 0.
        this.glowAmt = 1f;
        this.glowTargetT = 1f;
        SetGlow(glowAmt);
    }
    private void HandleAttackFinalExit()
    {
        this.glowTargetT = 0f;
    }
    
    private void HandleChargeAttackExit()
    {
        this.glowTargetT = 0f;
    }

    private void HandleIdleExit()
    {
        idling = false;
        // Leaving idle puts an unsheathed sword back into the hand and restarts the sheath timer.
        if (!isSheathed)
        {
            SetParentUnsheathed();
        }
    }

    private void HandleIdleEnter()
    {
        idling = true;
    }

    private void HandleSwordUnsheathEnter()
    {
        // Clears the pending triggers so that a queued break or unsheathe does not fire again
        // after this state is entered.
        PlayerManager.Parameters.ResetTrigger((int) PlayerAnimatorParameter.SwordSheathBreak);
        PlayerManager.Parameters.ResetTrigger((int) PlayerAnimatorParameter.SwordUnsheath);
        this.SetSheathFloat(0);
    }
    
    private void HandleSwordSheathEnter()
    {
        PlayerManager.Parameters.ResetTrigger((int) PlayerAnimatorParameter.SwordSheathBreak);
        PlayerManager.Parameters.ResetTrigger((int) PlayerAnimatorParameter.SwordSheath);
        this.SetSheathFloat(1);
    }

    private void HandleAttacking(PlayerState state, PlayerState previousState)
    {
        // Any attack puts the sword into the hand at once, without the unsheathe animation.
        SetParentUnsheathed();
    }

    #region Third person methods

    

    /// <summary>
    /// Parents the sword to the hand of the player.
    /// </summary>
    private void SetParentUnsheathed()
    {
        // Each unsheathe draws a new delay between sheathWaitMin and sheathWaitMax, 4 to 7 seconds
        // by default.
        sheathWaitTimer = UnityEngine.Random.Range(sheathWaitMin, sheathWaitMax);
        // worldPositionStays false keeps the sword's local position and rotation relative to the
        // new parent.
        sword.transform.SetParent(unsheathedPoint.transform, false);
        PlayerManager.Parameters.SetTrigger((int) PlayerAnimatorParameter.SwordSheathBreak);
        Sheathed = false;
        SetSheathFloat(0);
    }

    private void SetSheathFloat(float target)
    {
        this.sheathFloatTarget = target;
        // Resetting the progress to 0 makes HandleSheathFloat ease from the float's current value
        // instead of jumping.
        sheathFloatT = 0f;
    }

    /// <summary>
    /// Parents the sword to the spine of the player.
    /// </summary>
    private void SetParentSheathed()
    {
        sword.transform.SetParent(sheathedPoint.transform, false);
        // Unlike the unsheathed path, this sets no trigger, does not touch the sheath float and
        // leaves the timer alone.
        Sheathed = true;
    }

    private void AnimHandleSwordUnsheathed(string stateName, float normalizedTime)
    {
        this.SetParentUnsheathed();
    }

    private void AnimHandleSwordSheathed(string stateName, float normalizedTime)
    {
        this.SetParentSheathed();
    }
    #endregion Third person methods

    #region On state/appearance changed handlers

    private void HandleInteraction(PlayerState newState, PlayerState oldState)
    {
        UseType useType = (UseType)PlayerManager.Parameters.GetInt((int)PlayerAnimatorParameter.InteractState);
        // Talk, PushButton and every use type from WakeUp to Poke hide the weapon. That range
        // depends on the order in which the enum declares its values.
        bool hideWeapon = useType == UseType.Talk || useType == UseType.PushButton ||
                          (useType >= UseType.WakeUp && useType <= UseType.Poke);

        // The sword is hidden only when entering Interacting with the sword drawn and a use type
        // that hides it. Any other state change shows it again.
        if(newState == PlayerState.Interacting && !Sheathed)
        {
            if(hideWeapon)
                Visible = false;
        }
        else
            Visible = true;
    }

    #endregion On state/appearance changed handlers

    #region General utility functions

    private Renderer[] GetVisibleRenderers()
    {
        Renderer[] all = this.sword.GetComponentsInChildren<Renderer>();

        var r = new List<Renderer>(all.Length);
        for (int i = 0; i < all.Length; i++)
        {
            if (!all[i].enabled)
            {
                continue;
            }

            r.Add(all[i]);
        }

        return r.ToArray();
    }

    private void SetVisible(bool visible)
    {
        // A call that contradicts a forced value is ignored, so ForceVisibility wins over Visible.
        if (forceVisibility != null && visible != forceVisibility.Value)
        {
            return;
        }

        for (int i = 0; i < this.renderers.Length; i++)
        {
            this.renderers[i].enabled = visible;
        }
    }

    #endregion General utility functions
    
    
    #region Serialization
    public void SetState(IReader reader)
    {
        var packed = reader.ReadByte();
        // Slot 0 says whether a visibility force exists and slot 1 holds its value; slots 2 and 3
        // do the same for the sheath. Because the setters are used, loading also reparents the
        // sword and updates the renderers.
        this.ForceVisibility = BooleanPacker.Get(packed, 0) ? BooleanPacker.Get(packed, 1) : (bool?) null;
        this.ForceSheath = BooleanPacker.Get(packed, 2) ? BooleanPacker.Get(packed, 3) : (bool?) null;
    }

    public void GetState(IWriter writer)
    {
        // A value slot stays false when no force is set. For example, forced hidden with no sheath
        // force stores only slot 0 as true.
        byte packed = 0;
        packed = BooleanPacker.Set(packed, 0, ForceVisibility != null);
        if(ForceVisibility != null)
            packed = BooleanPacker.Set(packed, 1, ForceVisibility.Value);
        packed = BooleanPacker.Set(packed, 2, ForceSheath != null);
        if(ForceSheath != null)
            packed = BooleanPacker.Set(packed, 3, ForceSheath.Value);
        writer.Write(packed);
    }
    #endregion Serialization
}
