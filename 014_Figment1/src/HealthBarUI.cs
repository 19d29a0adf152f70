/*
 * Health bar built on BarUI. Health increases wait for an in-flight orb and are applied when it
 * reaches the gauge top; decreases apply at once. Raising the bar starts a timed chain of
 * animation states through SequenceStart, SteamStart, SteamEnd and AnimationStart back to Idle,
 * which plays steam and animator triggers. Each frame it also eases the liquid colour toward the
 * normalized value, drives low-health filament blinking and loop volume, and keeps a hidden
 * world-space transform at the bar's position. Between pre-load and post-load, initialized is
 * false and value changes only resync lastValue.
 */
using UnityEngine;
using UnityEngine.UI;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

public sealed class HealthBarUI : BarUI
{
    public float fluidColorChangeDuration = 2f;
    public float maxHealthIncreaseGlowDuration = 1f;
    /// <summary>
    /// Health at or below this counts as low; with 2, both 2 and 1 are low.
    /// </summary>
    public int lowHealthThreshold = 2;

    [Header("HealthBar specific")]
    public HealthBarInspectorSetup healthSetup;
    
    /// <summary>
    /// Added to the gauge top's position to place the last bezier point of each orb path.
    /// </summary>
    public Vector3 orbTargetEndOffset;

    /// <summary>
    /// BarUIFading keeps the bars visible while this is anything other than Idle.
    /// </summary>
    public enum MaxHealthAnimationState
    {
        Idle,
        SequenceStart,
        SteamStart,
        SteamEnd,
        AnimationStart,
        AnimationEnd
    };

    [Header("Health increase animation")]
    public float steamStartWait = 1.0f;
    public float steamEndWait = 2.2f;
    public float barIncreaseAnimationWait = 0.3f;
    public float barIncreaseAnimationToIdleWait = 0.5f;

    [Header("Low health blinking curve")]
    public AnimationCurve blinkingCurve;

    public AnimationCurve blinkingCurveInCombat;
    public ExtendedCurve liquidAnimationCurveDownwards;

    [ReadOnly]
    public Transform worldSpacePoint;

    public Transform regenMaxPoint;

    [System.Serializable]
    public class HealthBarInspectorSetup
    {
        public XPSteam XPSteam;
        public XPBarUI XPBar;

        public OrbPaths paths;
        public RectTransform gaugeTop;

        public TInterpolator filamentFlash;
        public TInterpolator filamentThreadGlow;

        public ControlledAnimator steamAnimator;
        public ControlledAnimator increaseParticlesAnimator;
        public ControlledAnimator barContainerAnimator;

        public Image liquidSurface;
        public Image liquid;

        public ControlledAudioSource filamentSounds;
        public ControlledAudioSource lowHealthLoop;
        public ControlledAudioSourceClip healthBarSizeIncreaseAudio;
    }

    /// <summary>
    /// While set, HandleHealthChanged ignores health increases, so the bar rises only once the orb
    /// arrives.
    /// </summary>
    Orb currentOrb = null;
    /// <summary>
    /// Set by HandleMaxValueChange and cleared by the next HandleValueChange, which mutes audio for
    /// that one change.
    /// </summary>
    private bool maxHealthChanged;
    private bool lowHealth;
    private bool inCombat;

    private float filamentT;
    /// <summary>
    /// Ramps between 0 and 1 at one unit per second and is used directly as the low-health loop's
    /// volume.
    /// </summary>
    private float lowHealthT = 0;
    private float animationT = 0;
    /// <summary>
    /// Current liquid fill used for colour lookup; it trails NormalizedValue rather than jumping to
    /// it.
    /// </summary>
    private float liquidVal = 1;

    private MaxHealthAnimationState animationState = MaxHealthAnimationState.Idle;

    private AnimatorParameterWrapper<BarContainerAnimationStates> barContainerParameters;
    private AnimatorParameterWrapper<ParticleAnimationStates> particleParameters;

    public MaxHealthAnimationState AnimationState
    {
        get
        {
            return animationState;
        }
    }
    
    public void RegisterOrb(HealthOrb orb)
    {
        currentOrb = orb;

        var path = healthSetup.paths.GetPath();
        var points = path.BezierPoints;
        
        // Moves the endpoint of the chosen path itself, so the orb ends beside the gauge top
        // wherever the bar currently is.
        points[points.Length - 1].CachedTransform.position = healthSetup.gaugeTop.position + orbTargetEndOffset;
        orb.Move(path, HandleOrbDestinationReached, healthSetup.gaugeTop);
    }

    private void HandleOrbDestinationReached(Orb orb)
    {
        currentOrb = null;
        // Reads the current health rather than a value stored at registration, so changes made
        // during the flight are included.
        HandleValueChange(PlayerManager.Health.Health);
    }

    public void HandleHealthBarMaxSizeIncrease()
    {
        SetupSections(PlayerManager.Health.maxHealth);
        HandleValueChange(PlayerManager.Health.Health);

        // When muted, neither the size-increase sound nor the fluid glow plays.
        if (!muteAudioEffects)
        {
            healthSetup.healthBarSizeIncreaseAudio.SafePlay();
            SetFluidGlow(maxHealthIncreaseGlowDuration);
        };
    }

    void Update()
    {
        if (!PlayerManager.PlayerExists) return;

        UpdateGauge();
        UpdateBlinking();
        UpdateLiquid();
        HandleAnimationState();
    }

    public override void TryMoveBarUp()
    {
        base.TryMoveBarUp();
        // Starts the state chain; with the default waits, the stages sum to 1.0 + 2.2 + 0.3 + 0.5
        // = 4.0.
        SetAnimationState(MaxHealthAnimationState.SequenceStart);
    }

    /// <summary>
    /// Each stage waits on Timer with animationT, which SetAnimationState resets to zero, so every
    /// stage gets a fresh wait. Idle has no case and stays put.
    /// </summary>
    void HandleAnimationState()
    {
        switch (animationState)
        {
            case MaxHealthAnimationState.SequenceStart:

                if (Timer(ref animationT, steamStartWait))
                {
                    SetAnimationState(MaxHealthAnimationState.SteamStart);
                }
                break;
            case MaxHealthAnimationState.SteamStart:

                if (Timer(ref animationT, steamEndWait))
                {
                    SetAnimationState(MaxHealthAnimationState.SteamEnd);
                }
                break;
            case MaxHealthAnimationState.SteamEnd:

                if (Timer(ref animationT, barIncreaseAnimationWait))
                {
                    SetAnimationState(MaxHealthAnimationState.AnimationStart);
                }

                break;

            case MaxHealthAnimationState.AnimationStart:

                if (Timer(ref animationT, barIncreaseAnimationToIdleWait))
                {
                    SetAnimationState(MaxHealthAnimationState.Idle);
                }
                break;
        }
    }

    void SetAnimationState(MaxHealthAnimationState newState)
    {
        animationT = 0;
        animationState = newState;

        switch (newState)
        {
            case MaxHealthAnimationState.SteamStart:
                healthSetup.XPSteam.Play();
                break;

            case MaxHealthAnimationState.SteamEnd:
                healthSetup.XPSteam.Stop(ParticleSystemStopBehavior.StopEmitting);
                break;

            // Both bars refresh here, so the new size appears together with the container and
            // particle triggers. RefreshAppearance also runs HandleHealthBarMaxSizeIncrease, which
            // plays audio unless muted.
            case MaxHealthAnimationState.AnimationStart:
                RefreshAppearance();
                healthSetup.XPBar.RefreshAppearance();
                barContainerParameters.SetTrigger(BarContainerAnimationStates.Increase);
                particleParameters.SetTrigger(ParticleAnimationStates.HPParticles);
                break;
        }
    }

    void LateUpdate()
    {
        // Runs after Update so the point follows the bar's latest position.
        UpdateWorldPoint();
    }

    void UpdateWorldPoint()
    {
        if (worldSpacePoint != null)
        {
            if (!CameraManager.Camera.transform.position.IsNan())
            {
                // Treats the bar's transform position as a screen point and converts it through
                // the main camera.
                worldSpacePoint.position = CameraManager.Camera.ScreenToWorldPoint(transform.position);
            }
            else
            {
                BedLog.Log(this, "HOLY SHIT THE CAMERA IS OUT IN SPACE!");
            }
        }
    }

    void UpdateLiquid()
    {
        float target = NormalizedValue; // 0 to 1
        // Rate per second is 1 / fluidColorChangeDuration; with 2, a change from full to empty
        // takes two seconds.
        float amt = (1 / fluidColorChangeDuration) * Time.deltaTime;

        liquidVal = Mathf.MoveTowards(liquidVal, target, amt);

        // Blends the normal and glow colour gradients by the base setup's glow interpolator.
        Color col = Color.Lerp(fluidColor.Evaluate(liquidVal), fluidGlowColor.Evaluate(liquidVal), setup.fluidGlowInterpolator.T);
        healthSetup.liquidSurface.color = col;
        healthSetup.liquid.material.color = col;
    }

    protected override void InheritedAwake()
    {
        healthSetup.filamentFlash.OnStateChanged += OnInterpolatorStateChange;
        healthSetup.filamentThreadGlow.OnStateChanged += OnInterpolatorStateChange;

        healthSetup.XPBar.XPMaxChanged += HandleHealthBarMaxSizeIncrease;

        // The hidden object is neither shown in the hierarchy nor saved with the scene.
        worldSpacePoint = new GameObject().transform;
        worldSpacePoint.gameObject.hideFlags = HideFlags.HideAndDontSave;
    }

    void UpdateBlinking()
    {
        inCombat = CombatManager.InCombat;

        float dt = Time.deltaTime;

        // The volume only rises while in combat and at low health; otherwise it falls back to zero
        // at the same rate.
        lowHealthT = (inCombat && lowHealth ? lowHealthT + dt : lowHealthT - dt);
        lowHealthT = Mathf.Clamp01(lowHealthT);

        healthSetup.lowHealthLoop.Volume = lowHealthT;

        AnimationCurve currentBlinkingCurve = inCombat ? blinkingCurveInCombat : blinkingCurve;
        // Uses the time of the curve's last key as the blink cycle's length.
        float totalBlinkDuration = currentBlinkingCurve[currentBlinkingCurve.length - 1].time;

        filamentT += dt;
        // In combat at low health, the cycle restarts after its end. Otherwise it clamps, holding
        // the curve's final value; with a length of 1.5, a time of 1.6 becomes 0 in the first case
        // and 1.5 in the second.
        filamentT = lowHealth && inCombat && filamentT > totalBlinkDuration ? 0 : Mathf.Clamp(filamentT, 0, totalBlinkDuration);

        float blinkingAmount = currentBlinkingCurve.Evaluate(filamentT);

        healthSetup.filamentThreadGlow.SetT(blinkingAmount);
    }

    public void ResetFilament()
    {
        // Outside combat, a dialogue filament event replays one blink cycle from the start, with
        // its sound.
        if (lowHealth && !inCombat)
        {
            filamentT = 0;
            healthSetup.filamentSounds.Play();
        }
    }

    protected override void Start()
    {
        base.Start();
        barContainerParameters = new AnimatorParameterWrapper<BarContainerAnimationStates>(healthSetup.barContainerAnimator);
        particleParameters = new AnimatorParameterWrapper<ParticleAnimationStates>(healthSetup.increaseParticlesAnimator);
    }

    protected override void HookupEvents()
    {
        // Gives this bar its own material copy, so the colour writes in UpdateLiquid do not touch
        // other images that share the material.
        healthSetup.liquid.material = Instantiate(healthSetup.liquid.material);

        if (PlayerManager.PlayerExists)
        {
            PlayerManager.Health.MaxHealthChanged += HandleMaxValueChange;
            PlayerManager.Health.HealthChanged += HandleHealthChanged;
            PlayerManager.Health.OnPreLoadState += HandlePreLoad;
        }

        DialogueManager.Instance.AddSubscriber(ResetFilament, DialogueEvent.Filament);
    }

    private void HandleHealthChanged(int value)
    {
        // A drop always applies. A rise applies only with no orb in flight; otherwise
        // HandleOrbDestinationReached applies it on arrival.
        if (value < lastValue || currentOrb == null)
        {
            HandleValueChange(value);
        }
    }

    protected override void HandlePreLoad()
    {
        base.HandlePreLoad();
        // While false, HandleValueChange only resyncs lastValue and skips flashes and glows until
        // post-load.
        initialized = false;
    }

    protected override void HandlePostLoad()
    {
        base.HandlePostLoad();

        if (PlayerManager.PlayerExists)
        {
            // Rebuilds from the loaded maximum and health. lowHealth is set directly, because the
            // value change above ran while initialized was still false.
            HandleMaxValueChangeInternal(PlayerManager.Health.maxHealth, true);
            HandleHealthBarMaxSizeIncrease();

            HandleValueChange(PlayerManager.Health.Health);

            lowHealth = PlayerManager.Health.Health <= lowHealthThreshold;
            initialized = true;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    protected override void HandleMaxValueChange(int newMaxValue)
    {
        maxHealthChanged = true;
        base.HandleMaxValueChange(newMaxValue);
    }

    protected override void HandleValueChange(int newValue)
    {
        // Forces mute when the maximum just changed, and restores the caller's setting on both
        // exits.
        var muteSetting = muteAudioEffects;
        muteAudioEffects = maxHealthChanged || muteAudioEffects;

        base.HandleValueChange(newValue);

        if (!initialized)
        {
            // Makes the first change after loading compare against the loaded value instead of
            // stale data.
            lastValue = InternalValue;
            maxHealthChanged = false;
            muteAudioEffects = muteSetting;
            return;
        }

        lowHealth = newValue <= lowHealthThreshold;

        // On a drop, the flash pulses from 0. The thread glow only targets 1 above low health,
        // because at low health UpdateBlinking drives it.
        if (InternalValue < lastValue)
        {
            if (!lowHealth)
            {
                healthSetup.filamentThreadGlow.SetTarget(1);
            }
            healthSetup.filamentFlash.SetT(0);
            healthSetup.filamentFlash.SetTarget(1);
        }
        else
        {
            healthSetup.filamentThreadGlow.SetTarget(0);
        }

        // An equal value triggers neither flash nor glow, but the else branch above still targets
        // the thread glow to 0.
        if (InternalValue > lastValue)
        {
            SetFluidGlow(0.3f);
        }

        maxHealthChanged = false;
        muteAudioEffects = muteSetting;
    }

    public void OnInterpolatorStateChange(TInterpolator interpolator, TInterpolatorState state)
    {
        switch (state)
        {
            // Reversing at the forward end makes the flash, and the thread glow above low health,
            // each play as a single pulse.
            case TInterpolatorState.ForwardReached:

                if (!lowHealth && interpolator == healthSetup.filamentThreadGlow)
                {
                    healthSetup.filamentThreadGlow.SetTarget(0);
                }
                else if (interpolator == healthSetup.filamentFlash)
                {
                    healthSetup.filamentFlash.SetTarget(0);
                }

                break;
        }
    }

    /// <summary>
    /// Refreshing reruns the max-size path, which rebuilds sections, reapplies health and may play
    /// audio and glow.
    /// </summary>
    public override void RefreshAppearance()
    {
        HandleHealthBarMaxSizeIncrease();
    }

    private enum BarContainerAnimationStates
    {
        Increase
    }

    private enum ParticleAnimationStates
    {
        HPParticles,
        XPParticles
    }
}
