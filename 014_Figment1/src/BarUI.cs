/*
 * Drives a vertical glass-style bar built from a bottom cap, repeated middle sections and a top
 * cap, with a liquid gauge that animates toward a value between 0 and a maximum. Subclasses supply
 * HookupEvents, InheritedAwake and RefreshAppearance, and feed values in through HandleValueChange
 * and HandleMaxValueChange. The value handler clamps the value, picks a gain or loss direction,
 * may play a clip and restarts the gauge animation that Update advances each frame. SetupSections
 * lays out and sizes the sections, which also fixes the bar height that ValueToHeight maps values
 * onto. Two flags, for a max-value change and a move-up request, are saved through GetState and
 * SetState and replayed through Propagate, and audio is muted around save loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.UI;

public abstract class BarUI : PingableStateBehaviour
{
    /// <summary>
    /// Inspector references to the bar's pieces; barSection is the template cloned for each middle
    /// section and is hidden in Awake.
    /// </summary>
    [Serializable]
    public class InspectorSetup
    {
        public RectTransform sectionParent;
        public Image barBottom;
        public Image barSection;
        public Image barTop;
        public LayoutElement gauge;
        public TInterpolator fluidGlowInterpolator;
    }


    protected RectTransform cachedRectTransform;

    public InspectorSetup setup;
    [Header("Glass section setup")]
    public float offsetPerSection = 0;
    public float offsetTop = 0;
    public float offsetBottom = 0;
    public float offsetGauge = 0;

    [Header("Gauge controls")]
    public ExtendedCurve liquidCurveGaining;
    public ExtendedCurve liquidCurveLosing;
    public Gradient fluidColor;
    public Gradient fluidGlowColor;

    [Range(0.1f, 10f)]
    public float liquidDurationGaining = 1;
    [Range(0.1f, 10f)]
    public float liquidDurationLosing = 1;
    /// <summary>
    /// Added to the snapped gauge height unless the bar is full; used only when snapGaugeToSections
    /// is set.
    /// </summary>
    public float gaugeSnapOffset;

    public ControlledAudioSource valueChangeAudio;
    
    public bool playAudioOnIncrease;
    public bool playAudioOnDecrease;

    public BehaviourTriggerCollection onMaxValueIncreased;
    public BehaviourTriggerCollection onShouldMoveBarUp;

    /// <summary>
    /// Indexed by position: slot 0 holds the bottom cap, slot sections − 1 the top cap and the
    /// slots between them the middle sections; Awake pads it with nulls up to maxPossibleSections
    /// so slots can be assigned by index.
    /// </summary>
    public List<RectTransform> sectionContainer = new List<RectTransform>();

    /// <summary>
    /// Also the starting maximum value set in Awake, and the fallback count for out-of-range
    /// section requests.
    /// </summary>
    protected int minimumPossibleSections = 3;
    private int sections;
    private Vector2 sectionDimensions;
    private const int maxPossibleSections = 20;
    /// <summary>
    /// Top cap index from the previous layout; it starts at 0, so the first SetupSections neither
    /// destroys sections nor clears an old slot.
    /// </summary>
    private int lastTopIndex;
    /// <summary>
    /// Gauge position captured in Awake; its negated y is added to heights measured from the gauge
    /// anchor.
    /// </summary>
    private Vector2 gaugeAnchorPosition;

    public event Action<float, float> OnSectionsRebuilt;

    /// <summary>
    /// Non-null while a glow flash is held; UpdateGauge clears it and fades the glow out once the
    /// hold has run out.
    /// </summary>
    private float? fluidGlowHoldTime;
    /// <summary>
    /// Time of the glow interpolator's latest state change, from which the hold is measured.
    /// </summary>
    private float fluidGlowTime;

    /// <summary>
    /// Starts true, so value changes during startup play no clip until HandlePostLoad's delayed
    /// unmute.
    /// </summary>
    protected bool muteAudioEffects = true;

    /// <summary>
    /// Gauge animation progress, advanced by GaugeSpeed per second; the animation stops updating
    /// once it passes 1.
    /// </summary>
    protected float gaugeT;

    protected bool initialized;
    protected LiquidDirection liquidDirection;

    protected int internalMaxValue;
    protected float lastValue;

    private bool wasBarShouldMoveUpInvoked;
    private bool wasMaxValueIncreased;

    private float _internalValue;

    public virtual void TryMoveBarUp()
    {
        // The flag is kept so Propagate and the saved state can replay the request later.
        wasBarShouldMoveUpInvoked = true;

        onShouldMoveBarUp.Invoke(this, wasBarShouldMoveUpInvoked);
    }

    /// <summary>
    /// Spreads values over the audio source's clips. Example: 5 clips, max 6, value 3 → round(4 ×
    /// 0.5) = 2. With one clip or a max of 0 the index is 0.
    /// </summary>
    public int GetAudioIndexForValue(int value)
    {
        int clipCount = valueChangeAudio.ClipCount - 1;
        if (clipCount > 0 && internalMaxValue > 0)
        {
            float fraction = (float)value / internalMaxValue;

            return Mathf.RoundToInt(clipCount * fraction);
        }

        return 0;
    }

    public float NormalizedValue
    {
        get { return InternalValue / internalMaxValue; }
    }

    public float InternalValue
    {
        get
        {
            return _internalValue;
        }

        // Each assignment moves the previous value into lastValue, which HandleValueChangeInternal
        // compares against to choose the liquid direction.
        set
        {
            lastValue = _internalValue;
            _internalValue = value;
        }
    }

    /// <summary>
    /// When set and the bar is initialized, the gauge target becomes the top edge of a section
    /// instead of a proportional height.
    /// </summary>
    public bool snapGaugeToSections;

    public float GetGaugeHeight()
    {
        float height = InternalValue != 0 ? ValueToHeight(InternalValue, true) : 0f;
        if (snapGaugeToSections && initialized)
        {
            // Example: 5 sections at 60 % full → floor(0.6 × 4) = 2, so the gauge reaches the top
            // edge of slot 2, measured from the gauge anchor; a full bar lands on the top cap at
            // slot 4.
            int index = (int)Mathf.Floor(NormalizedValue * (sections - 1));

            height = sectionContainer[index].anchoredPosition.y + sectionContainer[index].rect.size.y;
            height += -gaugeAnchorPosition.y;

            if (NormalizedValue != 1f)
            {
                height += gaugeSnapOffset;
            }
        }
        return height;
    }

    public ExtendedCurve Curve
    {
        get
        {
            return liquidDirection == LiquidDirection.Gaining ? liquidCurveGaining : liquidCurveLosing;
        }
    }

    public float GaugeSpeed
    {
        get
        {
            // A 2 s duration gives 0.5 per second, so gaugeT goes from 0 to 1 in 2 s.
            return 1f / (liquidDirection == LiquidDirection.Gaining ? liquidDurationGaining : liquidDurationLosing);
        }
    }

    private IEnumerator MuteEffects(bool state, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        muteAudioEffects = state;
    }

    /// <summary>
    /// Unmutes value-change audio 2 seconds later, so value changes right after a load stay silent.
    /// </summary>
    protected virtual void HandlePostLoad()
    {
        StartCoroutine(MuteEffects(false, 2f));
    }

    /// <summary>
    /// Mutes as soon as a load begins; HandlePostLoad lifts the mute again.
    /// </summary>
    protected virtual void HandlePreLoad()
    {
        muteAudioEffects = true;
    }

    /// <summary>
    /// Re-fires both trigger collections with the recorded flags, such as after SetState has
    /// restored them.
    /// </summary>
    public override void Propagate()
    {
        onMaxValueIncreased.Propagate(this, wasMaxValueIncreased);
        onShouldMoveBarUp.Propagate(this, wasBarShouldMoveUpInvoked);
    }

    protected void StartGaugeAnimation()
    {
        // The new animation starts from the height currently displayed, so an interrupted
        // animation continues from where it is instead of jumping.
        lastGaugeHeight = setup.gauge.preferredHeight;
        lastGaugeT = 0;
        gaugeT = 0;
    }

    private void Update()
    {
        UpdateGauge();
    }

    /// <summary>
    /// Accumulates frame time and returns true once it exceeds duration, then resets to 0 and drops
    /// the excess. Example: duration 1 with two 0.6 s frames reaches 1.2 on the second frame, which
    /// returns true.
    /// </summary>
    protected bool Timer(ref float timer, float duration)
    {
        timer += Time.deltaTime;

        if (timer > duration)
        {
            timer = 0;

            return true;
        }
        return false;
    }

    [ContextMenu("Recalc sections")]
    public void RecalculateSections()
    {
        SetupSections(sections);
    }

    [ContextMenu("flash")]
    public void SetFluidGlow(float holdTime = 0.3f)
    {
        fluidGlowHoldTime = holdTime;
        setup.fluidGlowInterpolator.SetTarget(1f);
    }

    abstract protected void HookupEvents();

    abstract protected void InheritedAwake();

    protected virtual void Awake()
    {
        wasBarShouldMoveUpInvoked = false;
        wasMaxValueIncreased = false;
        if (setup.fluidGlowInterpolator != null)
        {
            setup.fluidGlowInterpolator.SetTarget(0f);
        }
        // The maximum starts at minimumPossibleSections until HandleMaxValueChange sets another.
        internalMaxValue = minimumPossibleSections;

        var t = setup.gauge.transform as RectTransform;
        gaugeAnchorPosition = t.anchoredPosition;
        cachedRectTransform = gameObject.GetComponent<RectTransform>();
        for (int i = 0; i < maxPossibleSections; i++)
        {
            sectionContainer.Add(null);
        }
        // The template stays hidden; only its clones are shown.
        setup.barSection.gameObject.SetActive(false);
        InheritedAwake();
        // ResizeSection reads cachedRectTransform's width, so it has to run after that field is
        // assigned above.
        sectionDimensions = ResizeSection(setup.barSection);

        if (setup.fluidGlowInterpolator != null)
        {
            setup.fluidGlowInterpolator.OnStateChanged += OnFluidGlowInterpolatorStateChange;
        }
    }

    protected override void Start()
    {
        base.Start();
        SaveManager.OnPostLoad += HandlePostLoad;
        SaveManager.OnPreLoad += HandlePreLoad;
        HookupEvents();
        // Also called once here, so audio unmutes 2 seconds after startup even when no load
        // happens.
        HandlePostLoad();
    }

    private bool isApplicationQuitting = false;

    private void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    private void OnDestroy()
    {
        // Unsubscribes from the static SaveManager events unless the application is quitting.
        if (!isApplicationQuitting)
        {
            SaveManager.OnPostLoad -= HandlePostLoad;
            SaveManager.OnPreLoad -= HandlePreLoad;
        }
    }
    
    protected float lastGaugeHeight;
    protected float lastGaugeT;

    protected virtual void UpdateGauge()
    {
        if (fluidGlowHoldTime != null)
        {
            // The hold and the interpolator's durationIn are both counted from its last state
            // change.
            if (Time.time - fluidGlowTime > fluidGlowHoldTime + setup.fluidGlowInterpolator.durationIn)
            {
                fluidGlowHoldTime = null;
                setup.fluidGlowInterpolator.SetTarget(0f);
            }
        }

        // GetGaugeHeight is read again every frame, so value or layout changes during the
        // animation move its target.
        if (gaugeT <= 1f)
        {
            gaugeT += Time.deltaTime * GaugeSpeed;
            float height = Mathf.Lerp(lastGaugeHeight, GetGaugeHeight(), Curve.Get(gaugeT));
            setup.gauge.preferredHeight = height;
        }

        var pos = setup.sectionParent.anchoredPosition;
        // Pins the section parent's x to 0 every frame.
        pos.x = 0;
        setup.sectionParent.anchoredPosition = pos;
    }

    private void OnFluidGlowInterpolatorStateChange(TInterpolator changedInterpolator, TInterpolatorState state)
    {
        fluidGlowTime = Time.time;
    }

    protected virtual void HandleValueChange(int newValue)
    {
        HandleValueChangeInternal(newValue, false);
    }

    protected virtual void HandleValueChangeInternal(int newValue, bool silent)
    {
        InternalValue = Mathf.Clamp(value: newValue, 0, internalMaxValue);
        // The value is clamped to 0..internalMaxValue first (max 10, input 14 → 10); an unchanged
        // value counts as Gaining. A clip plays only when audio is unmuted and the flag for that
        // direction is set.
        liquidDirection = InternalValue < lastValue ? LiquidDirection.Losing : LiquidDirection.Gaining;
        if (!muteAudioEffects && valueChangeAudio != null)
        {

            if (playAudioOnIncrease && liquidDirection == LiquidDirection.Gaining
               || (playAudioOnDecrease && liquidDirection == LiquidDirection.Losing))
            {
                int audioIndex = GetAudioIndexForValue((int)InternalValue);
                valueChangeAudio.Play(audioIndex);
            }
        }
        StartGaugeAnimation();
    }

    protected virtual void HandleMaxValueChange(int newMaxValue)
    {
        HandleMaxValueChangeInternal(newMaxValue, false);
    }

    protected virtual void HandleMaxValueChangeInternal(int newMaxValue, bool silent)
    {
        // Any change of the maximum, up or down, sets the flag and fires onMaxValueIncreased; the
        // move-up request follows only when not silent. An unchanged maximum does nothing.
        if (internalMaxValue != newMaxValue)
        {
            internalMaxValue = newMaxValue;
            wasMaxValueIncreased = true;

            onMaxValueIncreased.Invoke(this, wasMaxValueIncreased);

            if (!silent)
            {
                TryMoveBarUp();
            }
        }
    }

    protected void SetupSectionsByHeight(float height)
    {
        // Subtracts both caps and offsets from the height and divides by one section step.
        // Example: caps 30 each, no offsets, step 40, height 260 → (260 − 60) / 40 = 5.
        float sectionHeight = offsetPerSection + sectionDimensions.y;
        float baseHeight = setup.barTop.rectTransform.rect.height + setup.barBottom.rectTransform.rect.height + offsetBottom + offsetTop;
        int numSections = (int)Mathf.Round((height - baseHeight) / sectionHeight);

        SetupSections(numSections);
    }

    public float ValueToHeight(float val, bool fromGaugeAnchor = false)
    {
        // Linear map onto the bar height, optionally extended by the gauge anchor offset and
        // offsetGauge. Example: value 3 of 6 on a 200-unit bar with no offset → 100.
        float offset = fromGaugeAnchor ? -gaugeAnchorPosition.y + offsetGauge : 0;
        return val / internalMaxValue * (cachedRectTransform.sizeDelta.y + offset);
    }

    protected void SetupSections(int amount)
    {
        // Out-of-range counts fall back to the minimum rather than being clamped: 25 and 2 both
        // give 3.
        if (amount < minimumPossibleSections || amount > maxPossibleSections)
        {
            amount = minimumPossibleSections;
        }

        int topIndex = amount - 1;

        sections = amount;

        // When shrinking, destroys the sections in slots topIndex through lastTopIndex − 1; slot
        // topIndex is then taken by the top cap.
        if (topIndex < lastTopIndex)
        {
            int amountToRemove = lastTopIndex - topIndex;

            for (int i = lastTopIndex - 1; i >= lastTopIndex - amountToRemove; i--)
            {
                if (sectionContainer[i] != null)
                {
                    Destroy(sectionContainer[i].gameObject);
                }
            }
        }

        // Passing lastTopIndex empties the old top slot, so it can take a middle section when the
        // bar grows.
        Vector2 topPosition = PositionSection(setup.barTop.rectTransform, topIndex, lastTopIndex);
        topPosition += offsetTop * Vector2Utility.up;
        sectionContainer[0] = setup.barBottom.rectTransform;
        sectionContainer[topIndex] = setup.barTop.rectTransform;
        sectionContainer[topIndex].anchoredPosition = topPosition;

        // Middle slots 1 to topIndex − 1 reuse an existing section, or get a clone of the template
        // in an empty slot, parented under sectionParent when one is set and otherwise under this
        // bar.
        for (int i = 1; i < topIndex; i++)
        {
            RectTransform sectionClone = sectionContainer[i];

            if (sectionContainer[i] == null)
            {
                sectionClone = Instantiate(setup.barSection.gameObject).GetComponent<RectTransform>();
            }

            sectionClone.SetParent(setup.sectionParent != null ? setup.sectionParent : transform, false);
            sectionClone.anchoredPosition = PositionSection(sectionClone, i);
            sectionContainer[i] = sectionClone;
            RefreshSizeDelta();
            sectionClone.gameObject.SetActive(true);
        }

        lastTopIndex = topIndex;
        // Listeners receive the current value and maximum after each layout.
        if (OnSectionsRebuilt != null)
        {
            OnSectionsRebuilt(_internalValue, internalMaxValue);
        }
    }

    public abstract void RefreshAppearance();

    /// <summary>
    /// Resizes both caps and the section's Image to the bar width, then steps up from the bottom
    /// cap. Example: step 40, offsetBottom 5 → index 2 sits 85 above the bottom cap.
    /// </summary>
    protected Vector2 PositionSection(RectTransform section, int index, int oldIndex = -1)
    {
        if (oldIndex > 0)
        {
            sectionContainer[oldIndex] = null;
        }

        setup.barBottom.rectTransform.sizeDelta = ResizeSection(setup.barBottom);
        setup.barTop.rectTransform.sizeDelta = ResizeSection(setup.barTop);
        Image img = section.GetComponent<Image>();
        if (img != null)
        {
            section.sizeDelta = ResizeSection(img);
        }

        float step = sectionDimensions.y + offsetPerSection;
        return setup.barBottom.rectTransform.anchoredPosition + Vector2Utility.up * offsetBottom + Vector2Utility.up * step * index;
    }

    private void RefreshSizeDelta()
    {
        float step = sectionDimensions.y + offsetPerSection;

        var dim = cachedRectTransform.sizeDelta;
        // Bar height = step × (sections − 1) + both cap heights + both offsets.
        dim.y = step * (sections - 1) + setup.barTop.rectTransform.rect.height + setup.barBottom.rectTransform.rect.height;
        dim.y += offsetBottom + offsetTop;
        cachedRectTransform.sizeDelta = dim;
    }

    /// <summary>
    /// Keeps the sprite's aspect at the bar's width. Example: a 100×50 sprite on an 80-wide bar →
    /// (80, 40). Without a sprite it logs an error and returns zero.
    /// </summary>
    public Vector2 ResizeSection(Image img)
    {
        if (img.sprite != null)
        {
            Rect rect = img.sprite.rect;
            float ratio = rect.width / rect.height;

            var correctDimensions = new Vector2();
            correctDimensions.x = cachedRectTransform.rect.width;
            correctDimensions.y = correctDimensions.x / ratio;

            return correctDimensions;
        }

        UnityExtensions.Error(this, "tried to resize Bar section without an image");
        return Vector2Utility.zero;
    }

    protected enum LiquidDirection
    {
        Gaining,
        Losing
    }

    public override void GetState(IWriter writer)
    {
        // The flags are written through writer directly while the BooleanWriter is opened and
        // closed around them; SetState reads them back the same way.
        var bw = new BooleanWriter(writer);

        writer.Write(wasBarShouldMoveUpInvoked);
        writer.Write(wasMaxValueIncreased);

        bw.Close();
    }

    public override void SetState(IReader reader)
    {
        // Reads the flags in the order GetState writes them.
        wasBarShouldMoveUpInvoked = reader.ReadBoolean();
        wasMaxValueIncreased = reader.ReadBoolean();
    }

    public override IIdentifiableStateType StateBehaviourType
    {
        // The lower enum value of the two trigger collections' state types wins; each is asked
        // with NoSaveStateAndNoIdentifier as its default.
        get { return (IIdentifiableStateType)Mathf.Min((int)onShouldMoveBarUp.GetStateType(IIdentifiableStateType.NoSaveStateAndNoIdentifier), (int)onMaxValueIncreased.GetStateType(IIdentifiableStateType.NoSaveStateAndNoIdentifier)); }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        PingParameterType parameterType = parameter.parameterType;
        // Only Reset and Float reach the base ping; other types are logged.
        switch (parameterType)
        {
            case PingParameterType.Reset:
            case PingParameterType.Float:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        PingParameterType parameterType = parameter.parameterType;
        // Reset redraws the bar; Float uses the ping's value as the glow hold time.
        switch (parameterType)
        {
            case PingParameterType.Reset:
                RefreshAppearance();
                break;
            case PingParameterType.Float:
                SetFluidGlow(parameter.floatParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
}
