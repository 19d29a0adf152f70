/*
 * Pooled world-space health bar with two modes chosen by epicHealthBar. In the plain mode,
 * SetHealth pulls in the right edge of the Health rect at once, and the DelayedHealth rect follows
 * after a delay, driven by UpdateDelayedHealth. In the epic mode, health is an image fill; each
 * drop flashes a chip bar, plays particles, shakes the pivot and punches the size, which
 * UpdateScale eases back. Both modes fade a CanvasGroup toward a visibility target, and GetState
 * and SetState pack health, delay and fade into a compact stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class HealthBar : TargetMatcher 
{
    [ReadOnly]
    public string desription = "Enables Chips and Chunk features";
    
    [Header("Basic Settings")]
    public bool bossHealthBar;
    public bool epicHealthBar;
    
    [Header("Health Bar")]
    public Image healthBar;
    
    [Header("Chip Health")]
    public Image chipBar;
    public Image chipBarMask;
    public float chipDuration = 0.1f;
    /// <summary>
    /// PositiveInfinity means no chip hide is pending; SetHealthBarChip sets a real deadline.
    /// </summary>
    TimeValue chipTimer;
    float chipFill = 1;
    float chipMaskFill = 1;
    
    
    [Header("Chunks")]
    public bool doChunks;
    public HealthBarChunk chunk;
    List<HealthBarChunk> chunks = new List<HealthBarChunk>();
    public float chunkWidth;
    Transform chunkHolder;
    
    [Header("Scale")]
    public bool doScale;
    public RectTransform scaleRect;
    public float scaleFactor = 1.5f;
    public ExtendedCurve scaleCurve = new ExtendedCurve(Interpolation.EaseInOut);
    public float scaleDuration = 0.25f;
    float scaleT = 1;
    Vector2 originalSizeDelta;

    [Header("Shake")]
    public bool doShake = false;
    public RectTransform shakeRect;
    public float shakeAmount = 0.1f; 
    public float shakeDuration = 0.1f;
    Vector2 shakePivot;

    [Header("Particle System")]
    public ParticleSystem particle;
    
    [Header("Delayed Health"), Tooltip("Delay in seconds from the time health is lost to the time the delayed health starts depleting.")]
    public float delayedHealthDelay = 0.15f;
    [Tooltip("The speed at which the delayed health bar will deplete (t / s).")]
    public float delayedHealthSpeed = 0.6f;
    [Tooltip("Smoothing time in seconds for the delayed health bar to start and stop moving.")]
    public float delayedHealthSmoothing = 0.5f;

    [Tooltip("Curve used for fading the health bar from invisible to visible.")]
    [Header("Fading")]
    public ExtendedCurve fadeInCurve = new ExtendedCurve(Interpolation.EaseOut);
    [Tooltip("Duration in seconds to fade the health bar from invisible to visible.")]
    public float fadeInDuration = 0.8f;
    [Tooltip("Curve used for fading the health bar from visible to invisible.")]
    public ExtendedCurve fadeOutCurve = new ExtendedCurve(Interpolation.Linear);
    [Tooltip("Duration in seconds to fade the health bar from visible to invisible.")]
    public float fadeOutDuration = 0.5f;
    
    RectTransform delayedHealthTransform;
    RectTransform healthTransform;
    CanvasGroup canvasGroup;
    Canvas canvas;
    float rectWidth;
    float maxHealth = 0.1f;
    
    
    float health;
    float delayedHealth;
    float nextDelayedHealthMove;
    float delayedHealthVelocity;
    float chipHealth;
    float fadeTargetT;
    float fadeT;

    // Utility properties
    public float FadeSpeed => 1 / (fadeTargetT == 0 ? fadeOutDuration : fadeInDuration);
    public ExtendedCurve FadeCurve => fadeTargetT == 0 ? fadeOutCurve : fadeInCurve;

    private float GetSpeed(float duration)
    {
        return 1 / duration;
    }

    // Unity methods
    protected override void Awake()
    {
        base.Awake();
        
        var transform = GetComponent<Transform>();
        // Read once here; SetTransformHealth multiplies by it to turn a 0..1 health into a pixel
        // offset.
        rectWidth = transform.GetComponent<RectTransform>().rect.width;
        canvasGroup = transform.GetComponent<CanvasGroup>();
        canvas = transform.GetComponent<Canvas>();
        if (!epicHealthBar)
        {
            // Only the plain mode looks these children up. In the epic mode both rects stay null
            // and SetTransformHealth ignores them.
            delayedHealthTransform = transform.FindChildWithName("DelayedHealth").GetComponent<RectTransform>();
            healthTransform = transform.FindChildWithName("Health").GetComponent<RectTransform>();
        }

        chipTimer = float.PositiveInfinity;
        
        if (epicHealthBar)
        {
            chunkHolder = transform.FindChildWithName("Chunks").GetComponent<RectTransform>();

            // Boss healthbar size
            if(bossHealthBar)
            {
                var rectTransform = GetComponent<RectTransform>();
                rectTransform.localScale = new Vector3(0.0035f, 0.005f, 0.0035f);
            }
            // Transform initial values
            if (scaleRect != null)
                originalSizeDelta = scaleRect.sizeDelta;
            if (shakeRect != null)
                shakePivot = shakeRect.pivot;
        }
    }

    void Start()
    {
        // connect controller's camera to health bar canvas
        canvas.worldCamera = CameraManager.Camera;
    }

    protected override void Update()
    {
        base.Update();

        // Runs in both modes; in the epic mode the delayed rect is null, so only the values
        // change.
        UpdateDelayedHealth();
        if (epicHealthBar)
        {
            UpdateChipHealth();
            UpdateScale();
        }
        UpdateVisibility();
    }

    void Initialize()
    {
        // Full health and hidden, both applied instantly; this runs on every Allocate and Free so
        // pooled bars start from the same state.
        SetHealth(1, true);
        SetVisible(false, true);
    }

    // Update methods
    void UpdateDelayedHealth()
    {
        if (delayedHealth == health) return;

        // Nothing moves until the delay set by SetHealth has passed. If health has risen above the
        // delayed value, the delayed value snaps up and its velocity is dropped. Otherwise it
        // moves down: linearly at delayedHealthSpeed when smoothing is off (0.6 per second covers
        // 0.3 of the bar in 0.5 s), or by SmoothDamp capped at that speed.
        if (Time.time >= nextDelayedHealthMove)
        {
            if (delayedHealth < health)
            {
                delayedHealth = health;
                delayedHealthVelocity = 0;
            }

            if (delayedHealthSmoothing <= 0)
            {
                delayedHealth = Mathf.MoveTowards(delayedHealth, health, delayedHealthSpeed * Time.deltaTime);
            }
            else
            {
                delayedHealth = Mathf.SmoothDamp(delayedHealth, health, ref delayedHealthVelocity,
                    delayedHealthSmoothing, delayedHealthSpeed, Time.deltaTime);
            }

            SetTransformHealth(delayedHealthTransform, delayedHealth);
        }
    }

    void UpdateChipHealth()
    {
        // Once the timer passes, this hides the chip bar and its mask and clears the deadline, so
        // it fires once per hit.
        if (chipBar != null && chipTimer.HasPassed && chipBar.gameObject.activeSelf)
        {
            chipTimer = float.PositiveInfinity;
            chipBar.gameObject.SetActive(false);
            chipBarMask.gameObject.SetActive(false);
        }
    }

    void UpdateScale()
    {
        if (!doScale || scaleT == 1) return;
        // scaleT runs from 0 to 1 at 1/scaleDuration per second (4 per second for 0.25 s). The
        // size factor eases from scaleFactor back to 1 along scaleCurve.
        scaleT = Mathf.MoveTowards(scaleT, 1, Time.deltaTime * GetSpeed(scaleDuration));
        SetScale(Mathf.Lerp(scaleFactor, 1, scaleCurve.Get(scaleT)));
    }
    void SetScale(float t)
    {
        scaleRect.sizeDelta = originalSizeDelta * t;
    }

    void UpdateVisibility()
    {
        if (fadeT == fadeTargetT) return;

        fadeT = Mathf.MoveTowards(fadeT, fadeTargetT, FadeSpeed * Time.deltaTime);
        canvasGroup.alpha = FadeCurve.Get(fadeT);
    }

    // Non-interface set methods
    void SetTransformHealth(RectTransform transform, float health)
    {
        if (transform == null) return;
        var offsetMax = transform.offsetMax;

        // Health 1 leaves the right edge in place; with a 200-wide rect, health 0.25 gives x =
        // -150, pulling the edge 150 units left.
        transform.offsetMax = new Vector2((health - 1) * rectWidth, offsetMax.y);
    }

    void SetHealthBar(Image healthBar, float fill)
    {
        if (fill == healthBar.fillAmount) return;
        // Lerp(0, 1, x) is x, so the fill is the clamped health plus half a chunk width: 0.5 with
        // chunkWidth 0.02 gives 0.51. The early return compares the raw value with this padded
        // fill.
        healthBar.fillAmount = Mathf.Lerp(0, 1, Mathf.Clamp01(fill + chunkWidth / 2));
    }

    void SetHealthBarChip(float maskFill, float chipFill)
    {
        if(chipBar == null || chipBarMask == null)
        {
            return;
        }
        
        chipBar.gameObject.SetActive(true);
        // Old health 0.8 and new health 0.6 give a chip fill of 0.4 and a mask fill of 0.8; each
        // hit restarts the hide timer.
        chipBar.fillAmount = 1 - chipFill;
        chipBarMask.gameObject.SetActive(true);
        chipBarMask.fillAmount = maskFill;
        chipTimer = TimeValue.Delay(chipDuration, Clock.Normal);
    }

    void SetParticleSystem(float t)
    {
        if (!epicHealthBar) return;
        if (particle == null) return;
        // Maps 0..1 to x from -227 to 227. SetHealth passes the midpoint of old and new health, so
        // a drop from 0.8 to 0.6 gives 0.7 and x = 90.8.
        particle.transform.localPosition = new Vector3(Mathf.Lerp(-227, 227, t), 0, 0);
        particle.Play();
    }

    // Set methods
    public void SetHealth(float health, bool force = false)
    {
        // Only a drop triggers the chip, particles, shake and scale punch; a rise just sets the
        // fill.
        if (epicHealthBar)
        {
            SetHealthBar(healthBar, health);
            if (health < this.health)
            {
                SetHealthBarChip(this.health, health);
                SetParticleSystem(Mathf.Lerp(this.health, health, 0.5f));
                SetShake();
                scaleT = 0;
                // Scale jumps to scaleFactor and then eases back to full size through UpdateScale.
                SetScale(scaleFactor);
            }
            this.health = health;
        }
        else
        {
            // The delay restarts only once the delayed bar has caught up, so hits landing while it
            // is still moving do not push its start back.
            if (!force && Mathf.Abs(this.health - delayedHealth) < 0.01f)
            {
                nextDelayedHealthMove = Time.time + delayedHealthDelay;
            }

            SetTransformHealth(healthTransform, health);

            // force moves both rects at once and skips the catch-up animation.
            if (force)
            {
                delayedHealth = health;
                SetTransformHealth(delayedHealthTransform, delayedHealth);
            }
        }
        this.health = health;
    }

    public void SetVisible(bool visible, bool force = false)
    {
        fadeTargetT = visible ? 1 : 0;

        if (force)
        {
            fadeT = fadeTargetT;
            canvasGroup.alpha = FadeCurve.Get(fadeT);
        }
    }
    
    [InspectorButton(bindings: PlayTime.Default)]
    public void SetChunks(float maxHealth)
    {
        if (!epicHealthBar) return;
        if (!doChunks) return;
        this.maxHealth = maxHealth;
        // Create healthbar chunks
        foreach (HealthBarChunk chunk in chunks)
            PoolManager.Free(chunk);
        chunks.Clear();

        // Previous dividers go back to the pool first, then one divider is placed per whole health
        // step. maxHealth 4 gives dividers at 0.25, 0.5 and 0.75; a value of 1 or less gives none.
        for(float i=1; i<maxHealth; i++)
        {
            var newChunk = PoolManager.Allocate(chunk);
            newChunk.transform.parent = chunkHolder;
            newChunk.SetAnchor(i / maxHealth, chunkWidth);
            chunks.Add(newChunk);
        }
    }

    void SetShake()
    {
        if (!epicHealthBar) return;
        if (!doShake || shakeRect == null) return;

        StartCoroutine(RectPivotShake());
    }
    /// <summary>
    /// Moves the pivot by a random offset of up to shakeAmount each frame for shakeDuration
    /// seconds, then restores the pivot captured in Awake.
    /// </summary>
    IEnumerator RectPivotShake()
    {
        float elapsedTime = 0f;
        Vector2 originalPivot = GetOriginalPivot();

        while (elapsedTime < shakeDuration)
        {
            elapsedTime += Time.deltaTime;
            Vector2 shakeOffset = UnityEngine.Random.insideUnitCircle * shakeAmount;
            shakeRect.pivot = new Vector2(originalPivot.x + shakeOffset.x, originalPivot.y + shakeOffset.y);

            yield return null;
        }

        shakeRect.pivot = originalPivot;
    }
    Vector2 GetOriginalPivot()
    {
        return shakePivot;
    }

    public override void Allocate()
    {
        base.Allocate();
        Initialize();
    }

    public override void Free()
    {
        base.Free();
        Initialize();
    }

    public void GetState(IWriter writer)
    {
        // The first byte holds four flags: bit 0 is delayed equals health, bit 1 is delay passed,
        // bit 2 is fading toward visible, and bit 3 is fade settled. Health always follows.
        // Delayed health, remaining delay and fadeT are written only when their flag is false,
        // with the delay stored as time left. SetState must read in this order.
        bool delayEqual = delayedHealth == health;
        bool movable = Time.time >= nextDelayedHealthMove;
        bool fadeEqual = fadeT == fadeTargetT;

        byte flags = 0;
        flags = BooleanPacker.Set(flags, 0, delayEqual);
        flags = BooleanPacker.Set(flags, 1, movable);
        flags = BooleanPacker.Set(flags, 2, fadeTargetT >= 1);
        flags = BooleanPacker.Set(flags, 3, fadeEqual);

        writer.Write(flags);
        writer.Write(health);
        if (!delayEqual) writer.Write(delayedHealth);
        if (!movable) writer.Write(nextDelayedHealthMove - Time.time);
        if (!fadeEqual) writer.Write(fadeT);
    }

    public void SetState(IReader reader)
    {
        // Omitted values are rebuilt from the flags, and the alpha and both rects are applied at
        // once; chip, scale and shake state are not in the stream.
        var flags = reader.ReadByte();
        
        health = reader.ReadSingle();
        
        if (BooleanPacker.Get(flags, 0))
            delayedHealth = health;
        else
            delayedHealth = reader.ReadSingle();

        if (BooleanPacker.Get(flags, 1))
            nextDelayedHealthMove = Time.time;
        else
            nextDelayedHealthMove = reader.ReadSingle() + Time.time;
        
        fadeTargetT = BooleanPacker.Get(flags, 2) ? 1 : 0;
        
        if (BooleanPacker.Get(flags, 3))
            fadeT = fadeTargetT;
        else
            fadeT = reader.ReadSingle();
        
        canvasGroup.alpha = FadeCurve.Get(fadeT);
        
        SetTransformHealth(healthTransform, health);
        SetTransformHealth(delayedHealthTransform, delayedHealth);
    }

    [InspectorButton(bindings: PlayTime.Default)]
    public void MakeVisible()
    {
        SetVisible(true);
        SetHealth(1);
    }
    
    [InspectorButton(bindings: PlayTime.Default)]
    public void TakeDamage()
    {
        // Removes one chunk's worth of health: with maxHealth 4 that is 0.25.
        SetHealth(health - 1 / maxHealth);
    }
    
}
