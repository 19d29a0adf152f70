/*
 * Tracks the player's health, max health and collected XP, and runs hits, regeneration, death and
 * respawn. The XP setter raises max health by one when a threshold from XPNeededAtLevel is
 * crossed. The Health setter clamps the value and fires death, damage effects or pickup triggers,
 * plus the change event. Hit applies damage and sets both an immunity window and the time
 * regeneration may start, while Update regenerates, finishes the respawn fade and times cough
 * audio. Death fades out and reloads the save asynchronously, and SetState then picks respawn
 * health from the last saved health or the regen cap.
 */
using ZaldeLix;
using ZaldeLix.Async;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using LinqExtensions;
using UnityEngine;
using System;
using System.Collections.Generic;
using ZaldeLix.Audio;

public sealed class PlayerHealth : ErrorLessStateBehaviour, IStateClearable, IActivationNode
{
    /// <summary>
    /// SetState pushes damageTime this far ahead, so CanBeHit stays false for two seconds after any
    /// load.
    /// </summary>
    private const float RESPAWN_GRACE_DURATION = 2f;
    /// <summary>
    /// CheckCough plays the first-cough voice once this many seconds after a cough starts, and
    /// stops the cough voice after COUGH_STOP_TIME.
    /// </summary>
    private const float COUGH_REACTION_TIME = 0.2f;
    private const int COUGH_STOP_TIME = 1;

    public BehaviourTriggerCollection onHealthPickup;
    public BehaviourTriggerCollection onXPPickup;
    public BehaviourTriggerCollection onLevelUp;

    /// <summary>
    /// These flags are saved and replayed by Propagate, so pickup and level-up triggers keep their
    /// state across loads.
    /// </summary>
    private bool wasHealthPickedUp;
    private bool wasXPPickedUp;
    private bool wasLevelUp;

    private bool haveCoughed;

    [ReadOnly]
    public int maxHealth;
    [ReadOnly]
    public int XPNeededNext;
    /// <summary>
    /// Every public event forwards add and remove to a private SafeAction, and that SafeAction is
    /// what the code invokes.
    /// </summary>
    public event Action OnPreLoadState
    {
        add
        {
            onPreLoadState.Subscribe(value);
        }

        remove
        {
            onPreLoadState.Unsubscribe(value);
        }
    }

    public event Action<int> HealthChanged
    {
        add
        {
            healthChanged.Subscribe(value);
        }

        remove
        {
            healthChanged.Unsubscribe(value);
        }
    }

    public event Action WasHit
    {
        add
        {
            wasHit.Subscribe(value);
        }

        remove
        {
            wasHit.Unsubscribe(value);
        }
    }

    public event Action<int> MaxHealthChanged
    {
        add
        {
            maxHealthChanged.Subscribe(value);
        }

        remove
        {
            maxHealthChanged.Unsubscribe(value);
        }
    }

    public event Action<int> BaublesChanged
    {
        add
        {
            baublesChanged.Subscribe(value);
        }

        remove
        {
            baublesChanged.Unsubscribe(value);
        }
    }

    public event Action<int> BaublesNeededChanged
    {
        add
        {
            baublesNeededChanged.Subscribe(value);
        }

        remove
        {
            baublesNeededChanged.Unsubscribe(value);
        }
    }

    public event Action OnDeath
    {
        add
        {
            onDeath.Subscribe(value);
        }

        remove
        {
            onDeath.Unsubscribe(value);
        }
    }

    public bool CanBeHit
    {
        get
        {
            // damageTime holds the end of the current immunity window: hit time plus
            // hitImmunityDuration, or load time plus the respawn grace.
            return Time.time > damageTime;
        }
    }

    public bool AtFullHealth
    {
        get
        {
            // Health is clamped to maxHealth, so equality is the only full-health case.
            return Health == maxHealth;
        }
    }

    public int XPNeededForNextLevel
    {
        get
        {
            // int.MaxValue is the fallback once every level has been reached, which stops further
            // level-ups.
            var nextLevelXP = int.MaxValue;
            // The level index is the number of hearts gained over the base; with base 4 and
            // maxHealth 6 it reads XPNeededAtLevel[2].
            var leveledUpAmount = maxHealth - baseMaxHealth;
            if (leveledUpAmount < XPNeededAtLevel.Length)
            {
                // The clamp only matters when maxHealth is below the base, and in that case it
                // uses entry 0.
                var safeMaxDiff = Mathf.Clamp(leveledUpAmount, 0, XPNeededAtLevel.Length - 1);
                nextLevelXP = XPNeededAtLevel[safeMaxDiff];
            }

            // Caches the result in the read-only inspector field each time it is read.
            XPNeededNext = nextLevelXP;
            return nextLevelXP;
        }
    }

    public int XP
    {
        get
        {
            return xp;
        }

        set
        {
            var oldMaxHealth = maxHealth;
            // An increase fires the XP pickup trigger; a decrease or an equal value does not.
            if (value > xp)
            {
                wasXPPickedUp = true;
                onXPPickup.Invoke(this, wasXPPickedUp);
            }
            xp = value;

            // baublesChanged receives the value as it was set, before any level-up subtraction.
            baublesChanged.Invoke(xp);

            // At most one level-up happens per set. Example: need 10, xp 8, set to 12, so xp
            // becomes 2 and maxHealth goes from 4 to 5.
            if (XP >= XPNeededForNextLevel)
            {
                // This is read before maxHealth++, so it subtracts the threshold just crossed; the
                // read at the next event comes after the increment and reports the next threshold.
                xp -= XPNeededForNextLevel;
                maxHealth++;
                maxHealthChanged.Invoke(maxHealth);
                baublesNeededChanged.Invoke(XPNeededForNextLevel);
                wasLevelUp = true;
                onLevelUp.Invoke(this, wasLevelUp);
            }
            // A new heart is filled as well; without a level-up the difference is 0, and the
            // setter then does nothing.
            Health += maxHealth - oldMaxHealth;
        }
    }

    public int Health
    {
        get
        {
            return health;
        }

        private set
        {
            var oldHealth = health;
            // Clamps to 0..maxHealth, and everything below runs only when the stored value
            // actually changes.
            health = Mathf.Clamp(value, 0, maxHealth);
            if (health != oldHealth)
            {
                // Die fires only on the step from positive health to zero, so further hits at zero
                // cannot call it again.
                if (health <= 0 && oldHealth > 0)
                {
                    Die();
                }

                // The lethal step also counts as a decrease and plays the damage effects. Any
                // increase, including regeneration and level-up hearts, fires the health pickup
                // trigger.
                if (health < oldHealth)
                {
                    takeDamage.SetT(0f);
                    takeDamage.SetTarget(1f);
                    PlayerManager.Vibration.VibrateHurt();
                }
                else
                {
                    wasHealthPickedUp = true;
                    onHealthPickup.Invoke(this, wasHealthPickedUp);
                }

                healthChanged.Invoke(health);
            }
        }
    }
    
    public Vector3 Position
    {
        get
        {
            return CachedTransform.position;
        }
    }

    public IEnumerable<IActivationNode> Receivers
    {
        get
        {
            // Exposes the receivers of all three pickup triggers together as this node's outputs.
            return onHealthPickup.Receivers.Concat(onXPPickup.Receivers.Concat(onLevelUp.Receivers));
        }
    }

    public int RegenHealthMax
    {
        get
        {
            // With maxHealth 5 and factor 0.5 the cap is ceil(2.5) = 3; the factor is clamped to
            // 0..1 first.
            return (int)Mathf.Ceil(maxHealth * Mathf.Clamp01(regenHealthFactor));
        }
    }

    [Header("Health")]
    [TooltipAttribute("The base maximum health of the player.")]
    public int baseMaxHealth = 4;

    [TooltipAttribute("The XP the player must collect in order to gain one additional max health.")]
    public int[] XPNeededAtLevel = new int[9];

    [TooltipAttribute("Amount of total health the player should respawn with. 1 is full health, 0.5 is 50% health etc.")]
    [Header("Respawn Health")]
    public float respawnHealthFactor = 0.5f;

    [TooltipAttribute("Minimum health the player spawns with. If this value is higher than max health times Respawn Health Factor, then this value is for determining health at respawn.")]
    public int minimumRespawnHealth = 1;

    [TooltipAttribute("Amount of total health the player should regen to. 1 is full health, 0.5 is 50% health etc.")]
    public float regenHealthFactor = 0.5f;

    public bool regenInCombat = true;

    [TooltipAttribute("Shake effect applied to the camera when the player is hit.")]
    [Header("Damage")]
    public CameraShake gettingHitShake;
    [EnumFlag]
    [TooltipAttribute("Mask for the types of damage which should be ignored while dodging.")]
    public DamageType ignoredDamageWhenDodging;
    [TooltipAttribute("Minimum delay in seconds between the player taking damage (damage immunity after hit).")]
    public float hitImmunityDuration;

    [Header("Regeneration")]
    [TooltipAttribute("Delay in seconds from the player is no longer in combat until regeneration starts.")]
    public float delayBeforeRegenerating;
    [TooltipAttribute("Delay in seconds from having regeneraed a heart until the next heart regens.")]
    public float delayBetweenHeartRegen;

    [TooltipAttribute("Prefab spawned at the player position when the player dies")]
    [Header("Death")]
    public DirectedParticleBurst playerDieSmokePrefab;
    [TooltipAttribute("Delay in seconds from the moment the screen has faded to black during death until it should start fading in.")]
    public float deathDelay;
    [TooltipAttribute("Minimum health the player spawns with. If this value is higher than max health times Respawn Health Factor, then this value is for determining health at respawn.")]
    public bool isInvulnerable;

    [Header("Audio")]
    public ControlledAudioSource coughVoice;
    public ControlledAudioSource firstCoughVoice;
    public ControlledAudioSource hurtVoices;
    public ControlledAudioSource deathVoices;
    public ControlledAudioSource invulnVoices;
    public AudioMixerSnapshotState deathSnapshot;

    [Header("Take Damage Effects")]
    public TInterpolator takeDamage;

    private SafeAction<int> healthChanged = new SafeAction<int>();
    private SafeAction<int> maxHealthChanged = new SafeAction<int>();
    private SafeAction<int> baublesChanged = new SafeAction<int>();
    private SafeAction<int> baublesNeededChanged = new SafeAction<int>();
    private SafeAction onDeath = new SafeAction();
    private SafeAction wasHit = new SafeAction();
    private SafeAction onPreLoadState = new SafeAction();

    private int xp;
    private bool justDied;
    private int health;
    private float regenTime;
    private float damageTime;
    private float combatExitTime;
    private float heartRegenTime;
    private float coughStartTime;
    private bool coughing;
    private float fadeInTime;

    public int incomingHealth;
    private AsyncResult<bool> loadResult;
    /// <summary>
    /// Set to the current health on every GetState, then read on respawn after a death.
    /// </summary>
    private int lastCheckPointHP;
    public override short Identifier
    {
        get
        {
            return -26;
        }
    }

    private void Awake()
    {
        // Resets to base values before any saved state can be loaded.
        ClearState();
    }

    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IIdentifiableStateType.Managed;
        }
    }

    public int LastCheckPointHP
    {
        get
        {
            // The clamp keeps respawn health at least 1, even if the player was saved at 0.
            return Mathf.Clamp(lastCheckPointHP, 1, 100);
        }
    }

    protected override void Start()
    {
        base.Start();

        CombatManager.CombatChanged += UpdateCombat;
        SaveManager.Configuration.CheatInvulnerability.OnValueChanged += HandleInvulnerabilityCheat;
        isInvulnerable = SaveManager.Configuration.CheatInvulnerability;
        ActivatableManager.RegisterSender(this);
        // Preallocating one smoke instance means a death can take it from the pool.
        PoolManager.PreAllocate(playerDieSmokePrefab, 1);
    }

    private void HandleInvulnerabilityCheat(bool invulnerable)
    {
        isInvulnerable = invulnerable;
        // Plays clip 0 when invulnerability turns on and clip 1 when it turns off.
        invulnVoices.Play(invulnerable ? 0 : 1);
    }

    private void Update()
    {
        RegenerateHealth();
        UpdateFadeIn();
        CheckCough();
    }

    private void OnValidate()
    {
        // Editor-side validation keeps the minimum respawn health at 1 or more.
        minimumRespawnHealth = Mathf.Clamp(minimumRespawnHealth, 1, int.MaxValue);
    }

    private void Die()
    {
        DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(deathSnapshot);
        deathVoices.Play();
        PlayerManager.AddState(PlayerState.Dying);
        CameraManager.CameraController.PlayDeathZoom();
        // The fade-out callback continues the death sequence once the screen is black.
        ScreenFadeManager.ScreenFader.FadeOut(HandleFadedOut, false);
        SetRendererVisible(false);
        SpawnDeathSmoke();
        PlayerManager.Vibration.VibrateDeath();
        // SetState reads this flag to choose respawn health instead of full health.
        justDied = true;
        AnalyticsManager.SendEvent(Analytic.Death);

        onDeath.Invoke();
    }

    private void SpawnDeathSmoke()
    {
        var inst = PoolManager.Allocate(playerDieSmokePrefab);
        inst.Position = PlayerManager.Position;
        inst.Activate(Vector3Utility.up);
    }

    private void SetRendererVisible(bool visible)
    {
        var renderers = PlayerManager.Renderers;
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = visible;
            }
        }
    }

    private void UpdateFadeIn()
    {
        // fadeInTime is infinite except after a death, so this check only does work between
        // HandleFadedOut and the completed fade-in.
        if (Time.time > fadeInTime)
        {
            if (loadResult != null)
            {
                // Fade-in waits for both the death delay and the asynchronous load. A failed load
                // is logged, but the player is still released from Waiting.
                if (loadResult.IsCompleted)
                {
                    ScreenFadeManager.ScreenFader.FadeIn(null, false);
                    PlayerManager.RemoveState(PlayerState.Waiting);
                    if (loadResult.Result == false)
                    {
                        Debug.LogError("Error during load");
                    }
                    loadResult = null;
                    // Setting fadeInTime back to infinity disarms the check until the next death.
                    fadeInTime = float.PositiveInfinity;
                }
            }
        }
    }

    private void HandleFadedOut()
    {
        fadeInTime = Time.time + deathDelay;
        CameraManager.CameraController.StopDeathZoom();
        // The renderers are shown again while the screen is still black, so they are visible after
        // the reload.
        SetRendererVisible(true);
        PlayerManager.AddState(PlayerState.Waiting);
        loadResult = SaveManager.Instance.LoadAsync();
    }

    private void RegenerateHealth()
    {
        // Nothing regenerates at full health or, when regenInCombat is off, during combat.
        if (Health != maxHealth)
        {
            if (!regenInCombat && CombatManager.InCombat)
            {
                return;
            }

            // regenTime is the earliest start, pushed ahead by each hit and by leaving combat.
            if (Time.time > regenTime)
            {
                // Adds one point per delayBetweenHeartRegen up to the cap, so with max 5 and cap
                // 3, health goes 1, 2, 3 and stops. Health at or above the cap but below max does
                // not regenerate.
                if (Health < RegenHealthMax)
                {
                    if (Time.time - heartRegenTime > delayBetweenHeartRegen)
                    {
                        Health = Health + 1;
                        heartRegenTime = Time.time;
                    }
                }
                else
                {
                    regenTime = 0f;
                }
            }
        }
    }

    public void Hit(int damageAmount, DamageType damageType = DamageType.PlayerSword, bool overrideDamageTime = false, bool bypassEvent = false)
    {
        // Invulnerability or zero health blocks every hit; overrideDamageTime only skips the
        // immunity window.
        if (!isInvulnerable && Health > 0 && ((CanBeHit) || overrideDamageTime))
        {
            if (!PlayerManager.InState(PlayerState.Dodging) || CanDamageWhileDodging(damageType))
            {
                // Damage goes through the Health setter, so it is clamped and can trigger Die. The
                // immunity window and regen delay start afterwards.
                Health -= damageAmount;
                damageTime = Time.time + hitImmunityDuration;
                regenTime = Time.time + delayBeforeRegenerating;
                // The flash component is optional on the player object, and a hit without it just
                // skips the flash.
                var playerFlash = PlayerManager.Transform.GetComponent<PlayerFlash>();
                if (playerFlash != null)
                {
                    playerFlash.Flash();
                }

                hurtVoices.Play();
                CameraManager.CameraController.SetCameraShake(gettingHitShake, this);

                // bypassEvent suppresses only the wasHit event; the sound, shake, flash and
                // animation trigger still run.
                if (!bypassEvent) wasHit.Invoke();
                PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.GetHit);
            }
        }
    }

    private bool CanDamageWhileDodging(DamageType type)
    {
        // A type passes if it has any flag outside the ignored mask. With ignored = A|B, type A is
        // ignored, type C hits, and A|C also hits.
        return (~ignoredDamageWhenDodging & type) != 0;
    }

    public void Heal(int healAmount)
    {
        // Healing goes through the setter, so it is clamped to maxHealth, fires the pickup
        // trigger, and leaves the hit timers alone.
        Health += healAmount;
    }

    private void CheckCough()
    {
        if (coughing)
        {
            // Once a second has passed since the last Cough, the cough voice stops. Between 0.2 s
            // and 1 s, the first-cough voice plays once per save, because haveCoughed is
            // persisted.
            if (Time.time - coughStartTime > COUGH_STOP_TIME)
            {
                coughVoice.Stop();
                coughing = false;
            }
            else if (Time.time - coughStartTime > COUGH_REACTION_TIME)
            {
                if (!haveCoughed)
                {
                    firstCoughVoice.Play();
                }
                haveCoughed = true;
            }
        }
    }

    public void Cough()
    {
        // The damage is subject to immunity, dodging and invulnerability, but the cough timing and
        // audio below start either way.
        Hit(1, DamageType.PlayerSword);
        // Each Cough restarts the timer, which pushes the stop time back while coughs keep coming.
        coughStartTime = Time.time;
        coughing = true;
        if (!coughVoice.IsPlaying)
        {
            coughVoice.Play();
        }
    }

    private void UpdateCombat(CombatChangedEventArgs eventArgs)
    {
        if (!eventArgs.InCombat)
        {
            // Leaving combat restarts the regeneration delay.
            regenTime = Time.time + delayBeforeRegenerating;
        }
    }

    public override void SetState(IReader reader)
    {
        // Listeners are notified before any field is overwritten.
        onPreLoadState.Invoke();
        // The read order must match GetState: four packed booleans, then xp, then maxHealth.
        var booleanReader = new BooleanReader(reader);
        wasHealthPickedUp = booleanReader.Read();
        wasXPPickedUp = booleanReader.Read();
        wasLevelUp = booleanReader.Read();
        haveCoughed = booleanReader.Read();
        xp = reader.ReadInt32();
        maxHealth = reader.ReadInt32();
        // Health is not saved. After a death it is the larger of the checkpoint health and the
        // regen cap, for example max(2, 3) = 3 with max 6 and factor 0.5; otherwise it is full.
        if (justDied)
        {
            // Writing the backing field skips the setter, so loading fires no death, damage or
            // pickup effects.
            health = Mathf.Max(LastCheckPointHP, RegenHealthMax);
        }
        else
        {
            health = maxHealth;
        }
        justDied = false;
        damageTime = Time.time + RESPAWN_GRACE_DURATION;
        incomingHealth = 0;
    }

    public override void GetState(IWriter writer)
    {
        // Every save records the current health as the checkpoint value used for the next respawn.
        lastCheckPointHP = health;
        // The using block closes the boolean writer before the integers are written, which keeps
        // the layout SetState reads.
        using (var booleanWriter = new BooleanWriter(writer))
        {
            booleanWriter.Write(wasHealthPickedUp);
            booleanWriter.Write(wasXPPickedUp);
            booleanWriter.Write(wasLevelUp);
            booleanWriter.Write(haveCoughed);
        }

        writer.Write(xp);
        writer.Write(maxHealth);
    }

    public void ClearState()
    {
        xp = 0;
        // Health is reset through its field, so no events fire, and fadeInTime returns to
        // infinity, which disarms the fade-in check.
        maxHealth = baseMaxHealth;
        health = baseMaxHealth;
        fadeInTime = float.PositiveInfinity;
        haveCoughed = false;

        wasHealthPickedUp = false;
        wasXPPickedUp = false;
        wasLevelUp = false;
    }

    public void Propagate()
    {
        // Replays the stored flags to the triggers so receivers can match the loaded state.
        onHealthPickup.Propagate(this, wasHealthPickedUp);
        onXPPickup.Propagate(this, wasXPPickedUp);
        onLevelUp.Propagate(this, wasLevelUp);
    }
}
