/*
 * Drives a child Slider from a float config value and writes slider edits back. It can snap edits
 * to a sorted list of allowed values and can append the value to the button label. Awake and
 * OnActivate make sure the snap list holds the infinity marker and the stored value, and widen the
 * slider range to cover them; UpdateVisuals then pushes the stored value into the slider.
 * SliderModified snaps, stores the value and refreshes the label. A throttled change sound plays
 * only after the first UpdateVisuals since the last enable.
 */
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConfigFloatMenuComponent : ConfigMenuComponent
{
    public float minTimeBetweenAudio = .5f;

    [ReadOnly]
    [SerializeField]
    private Slider slider;
    public bool playAudioWhileHighlighted = true;
    public ControlledAudioSourceClip sliderChangedAudio;
    public bool showValue = false;

    public float[] snapValues = new float[0];
    /// <summary>
    /// Marker value that the label shows as ∞. Awake adds it to any non-empty snap list, and with
    /// the default of -1 it sorts to the front.
    /// </summary>
    public float infinity = -1f;

    private ValueStore<float> configuration;
    private float? originalMaxValue = null;
    private float nextPlayTime;
    private bool initialized = false;

    private Slider Slider
    {
        get {
            if (slider == null) {
                slider = GetComponentInChildren<Slider>();
            }

            return slider;
        }
    }

    /// <summary>
    /// Computed on first read: it raises the slider maximum to the largest snap value and caches
    /// the result. A stored value above it widens the slider further in OnActivate, but the cached
    /// value does not change.
    /// </summary>
    private float OriginalMaxValue
    {
        get {
            if (!originalMaxValue.HasValue) {
                if (snapValues.Length > 0) {
                    foreach (float v in snapValues) {
                        if (Slider.maxValue < v) {
                            Slider.maxValue = v;
                        }
                    }
                }

                originalMaxValue = Slider.maxValue;
            }

            return originalMaxValue.Value;
        }
    }

    ///--------------------------------------------------------
    /// Startup
    ///--------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        // SelectionSort keeps the list ascending, which SnapValue's neighbour stepping and the
        // slider minimum rely on. For example, {0.5, 1, 2} with infinity -1 becomes {-1, 0.5, 1,
        // 2}.
        if (snapValues.Length > 0 && !snapValues.AOTContains(infinity)) {
            ArrayUtility.Add(ref snapValues, infinity);
        }
        snapValues.SelectionSort();
    }

    ///--------------------------------------------------------
    /// MenuComponent
    ///--------------------------------------------------------
    protected override void OnActivate()
    {
        base.OnActivate();

        configuration = Config as ValueStore<float>;
        // Without a float store the entry is deactivated and the rest of activation is skipped;
        // UpdateVisuals also returns early in that case.
        if (configuration == null) {
            gameObject.SetActive(false);
            return;
        }
        // A stored value that is not a snap value is inserted so snapping can return to it. For
        // example, a stored 0.75 joins {-1, 0.5, 1, 2} between 0.5 and 1.
        if (snapValues.Length > 0 && !snapValues.AOTContains(configuration.Value)) {
            ArrayUtility.Add(ref snapValues, configuration.Value);
            snapValues.SelectionSort();
        }
        if (configuration.Value > OriginalMaxValue) {
            Slider.maxValue = configuration.Value;
        }
        // With snap values, the minimum becomes the smallest entry, which is the infinity marker
        // whenever that marker sorts lowest.
        Slider.minValue = snapValues.Length > 0 ? snapValues[0] : Slider.minValue;

        UpdateVisuals();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        initialized = false;
    }

    protected override void Update() {
        base.Update();
        // PlaySliderSound throttles itself, so calling it every frame starts the clip at most once
        // per clip length.
        if (playAudioWhileHighlighted && Highlighted) {
            PlaySliderSound();
        }
    }

    protected override void UpdateVisuals(bool instant = false)
    {
        if (configuration == null) {
            return;
        }

        base.UpdateVisuals(instant);

        if (Slider != null && Slider.value != configuration.Value) {
            Slider.value = configuration.Value;
            if (showValue) {
                SetButtonText();
            }
        }

        // Marks the first visual sync. Sounds stay muted until then, so setting the slider during
        // activation makes no sound.
        initialized = true;
    }

    public override void SetButtonText(Localization term)
    {
        string buttonText = LocalizationManager.Get(term);
        if (showValue && Slider != null) {
            // For example, the label "Volume" with value 0.5 reads "Volume (0.5)", and the
            // infinity value reads "Volume (∞)".
            buttonText = buttonText + " (" + ValueToText(Slider.value) + ")";
        }

        if (!string.IsNullOrEmpty(buttonText)) {
            ButtonText.SetText(buttonText);
        }
    }

    ///--------------------------------------------------------
    /// Controls
    ///--------------------------------------------------------
    public override void OnButtonClick()
    {
        base.OnButtonClick();
        EventSystem.current.SetSelectedGameObject(this.gameObject);
        PlaySliderSound();
    }

    public void SliderModified()
    {
        if (Slider != null) {
            if (Slider.value != configuration.Value) {
                // If we're using snap values, snap the resulting value to one of our snap values
                if (snapValues.Length > 0) {
                    // While the left mouse button is held, the value only snaps to the nearest
                    // entry. Otherwise it may step to the next entry in the direction of the
                    // change.
                    bool snapToNextValue = !Input.GetMouseButton(0);
                    Slider.value = SnapValue(Slider.value, snapValues, snapToNextValue);
                }

                configuration.Value = Slider.value;
                if (showValue) {
                    SetButtonText();
                }

                // Calls the base version directly, which only updates the dirty indicator, so the
                // slider is not set again from the store mid-edit.
                base.UpdateVisuals();
            }
        }

        PlaySliderSound();
    }

    public void PlaySliderSound()
    {
        if (!initialized) { return; }

        float time = Time.time;
        // A new play starts only after nextPlayTime has passed and the clip is not already
        // playing; nextPlayTime then moves one clip length ahead.
        if (time > nextPlayTime) {
            if (!sliderChangedAudio.SafeIsPlaying()) {
                sliderChangedAudio.SafePlay();
                nextPlayTime = time + sliderChangedAudio.SafeCurrentClipLength();
            }
        }
    }

    public override void ApplyConfig()
    {
        base.ApplyConfig();
        sliderChangedAudio.SafeStop();
    }

    private string ValueToText(float value)
    {
        if (value == infinity) {
            return "∞";
        }

        return value.ToString();
    }

    /// <summary>
    /// Picks the nearest snap value, with ties going to the lower index. When snapToNextValue is
    /// set and that nearest value did not move past the stored value in the direction of the
    /// change, it steps one entry further in that direction.
    /// </summary>
    private float SnapValue(float value, float[] snapValues, bool snapToNextValue = true)
    {
        float snapped = value;
        float minDistance = float.PositiveInfinity;

        // Find the closest value to our current value
        int closestValue = 0;
        for (int i = 0; i < snapValues.Length; i++) {
            float distance = Mathf.Abs(snapValues[i] - value);
            if (distance < minDistance) {
                minDistance = distance;
                closestValue = i;
            }
        }

        // Initially snap to that value
        snapped = snapValues[closestValue];

        // If we are choosing to snap to the next value and we're done dragging the slider, snap to the next value coinciding with where the user is dragging
        if (snapToNextValue) {
            float previous = configuration.Value;
            // Example with snap values {0, 0.5, 1} and a stored 0.5: a slider value of 0.6 is
            // nearest to 0.5, which is not above 0.5, so the result becomes 1.
            if (value > previous && snapped <= previous && (closestValue + 1) < snapValues.Length) {
                snapped = snapValues[closestValue + 1];
            }
            else if (value < previous && snapped >= previous && (closestValue - 1) >= 0) {
                snapped = snapValues[closestValue - 1];
            }
        }

        return snapped;
    }
}
