/*
 * Shows a three-row interaction prompt: a title, a "use item" row and a "use" row. Each row opens
 * and fades in or out as a hint is set. SetHint sets per-row targets of 0 or 1 and the localized
 * texts. Update moves each row's progress toward its target in unscaled time, then turns progress
 * into row height and alpha. When every row settles with at least one row shown, a pop sound plays
 * once for each nearest interactable. Event handlers re-localize the texts, swap the button icons
 * when bindings change, and drive a subtitle interpolator. Awake caches the child objects by name
 * before any of this runs.
 */
using System;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public sealed class ButtonHint : MonoBehaviour {
    /// <summary>
    /// Progress t runs from 0 to 1. The first half (0 to 0.5) grows the row's height and the second
    /// half (0.5 to 1) raises its alpha, so a row opens before its content fades in. Hiding runs
    /// the same steps in reverse.
    /// </summary>
    private const float VISIBILITY_START = 0.5f;
    private const float VISIBILITY_END = 1.0f;

    private const float SCALE_START = 0.0f;
    private const float SCALE_END = 0.5f;

    #region Serialized Fields
    public ScaleByText[] textScalers = Array.Empty<ScaleByText>();

    public ControlledAudioSource hintPopAudioSource;

    public SubtitleContainer subtitles;

    public TInterpolator subtitleAccomodationInterpolation;

    public float fadeInDuration;
    public float fadeOutDuration;
    #endregion

    #region Fields
    /// <summary>
    /// Each row's full preferred height, read once in Awake, is the maximum that the height is
    /// lerped toward.
    /// </summary>
    private float useLayoutPreferredHeight;
    private LayoutElement useLayoutElement;
    private CanvasGroup useCanvasGroup;

    private float useItemLayoutPreferredHeight;
    private LayoutElement useItemLayoutElement;
    private CanvasGroup useItemCanvasGroup;

    private CanvasGroup titleCanvasGroup;

    private TextMeshProUGUI interactTitle;
    private TextMeshProUGUI useTitle;
    private TextMeshProUGUI useItemTitle;

    private Transform useItemButton;
    private Transform useButton;

    private HintInfo hintInfo;

    /// <summary>
    /// Holds the interactable the pop sound last played for, so the sound does not repeat while the
    /// same one stays nearest.
    /// </summary>
    private Interactable popPlayedForInteractable;
    #endregion

    #region Properties
    private float useItemT;
    private float useItemTargetT;

    private float useT;
    private float useTargetT;

    private float titleT;
    private float titleTargetT;
    #endregion

    #region Lifecycle
    private void Start() {
        // These events can change which button icon or text belongs in each row.
        InputManager.BindingSourceTypeChanged += HandleBindingSourceTypeChanged;
        SaveManager.Configuration.GameActionSet.OnValueSaved += HandleBindingsChanged;

        LocalizationManager.OnLanguageChanged += HandleLanguageChanged;


        if (subtitles != null) {
            subtitles.OnSubtitleStateChanged += OnSubtitleStateChanged;
        }
    }

    private void HandleLanguageChanged() {
        // Only rows flagged in the current hint get new text. Hidden rows keep their old text.
        if (hintInfo.Hint.HasFlag(ButtonHintType.Title)) {
            interactTitle.text = LocalizationManager.Get(hintInfo.InteractTitle);
        }

        if (hintInfo.Hint.HasFlag(ButtonHintType.UseItem)) {
            useItemTitle.text = LocalizationManager.Get(hintInfo.UseItemTitle);
        }

        if (hintInfo.Hint.HasFlag(ButtonHintType.Use)) {
            useTitle.text = LocalizationManager.Get(hintInfo.UseTitle);
        }
    }

    private void OnSubtitleStateChanged(bool subtitlesActive) {
        if (subtitleAccomodationInterpolation != null) {
            // The interpolator is sent 1 while subtitles are shown and 0 otherwise.
            int target = subtitlesActive ? 1 : 0;
            subtitleAccomodationInterpolation.SetTarget(target);
        }
    }

    private void HandleBindingsChanged(string savedBindings) {
        UpdateButtons();
    }

    private void HandleBindingSourceTypeChanged(BindingSourceType newType) {
        UpdateButtons();
    }

    private void Awake() {
        var transform = GetComponent<Transform>();

        // Find use item stuff
        var useItemHintContent = transform.FindChildWithName("UseItemHintContent");
        useItemCanvasGroup = useItemHintContent.GetComponent<CanvasGroup>();
        useItemLayoutElement = useItemHintContent.GetComponent<LayoutElement>();
        useItemLayoutPreferredHeight = useItemLayoutElement.preferredHeight;
        // The children are found by these exact names, so renaming them in the prefab breaks this
        // lookup.
        useItemTitle = transform.FindChildWithName("UseItemHintTitle").GetComponent<TextMeshProUGUI>();
        useItemButton = transform.FindChildWithName("UseItemButton");

        // Find use stuff
        var useHintContent = transform.FindChildWithName("UseHintContent");
        useCanvasGroup = useHintContent.GetComponent<CanvasGroup>();
        useLayoutElement = useHintContent.GetComponent<LayoutElement>();
        useLayoutPreferredHeight = useLayoutElement.preferredHeight;
        useTitle = transform.FindChildWithName("UseHintTitle").GetComponent<TextMeshProUGUI>();
        useButton = transform.FindChildWithName("UseButton");

        // Find title stuff
        var titleHintContent = transform.FindChildWithName("TitleHintContent");
        titleCanvasGroup = titleHintContent.GetComponent<CanvasGroup>();
        interactTitle = transform.FindChildWithName("Title").GetComponent<TextMeshProUGUI>();

        useTitle.text = string.Empty;
        interactTitle.text = string.Empty;

        // All progress values start at 0, so this call collapses and hides every row before the
        // first frame.
        UpdateVisibility();
        popPlayedForInteractable = null;
    }

    private void UpdateButtons() {
        // Fetches the current button hint objects for the Use and OpenInventory actions and mounts
        // each one into its slot. A null lookup leaves that slot as it is.
        var useButton = ButtonHintUtility.GetButtonHint(InputManager.GameAction.Use);
        var useItemButton = ButtonHintUtility.GetButtonHint(InputManager.GameAction.OpenInventory);

        if (useButton != null) {
            SetChild(useButton, this.useButton);
        }

        if (useItemButton != null) {
            SetChild(useItemButton, this.useItemButton);
        }
    }

    private void SetChild(GameObject child, Transform parent) {
        if (child == null) {
            return;
        }

        // Remove all children
        if (parent.childCount > 0) {
            // Any icon already in the slot is returned to the pool before the new one is parented,
            // so each slot holds only the latest icon.
            foreach (Transform c in parent.GetChildrenArray()) {
                PoolManager.Free(c.gameObject);
            }
        }

        // Passing false keeps the child's local position, rotation and scale relative to the new
        // slot.
        child.transform.SetParent(parent, false);
    }

    private void Update() {
        UpdateT();
        UpdateVisibility();
    }

    private void UpdateT() {
        // The non-short-circuit & makes all three values advance every frame. With &&, a row still
        // in motion would freeze the rows after it. Unscaled time keeps the fades running when the
        // time scale is 0.
        if (MoveTowards(ref titleT, titleTargetT, TitleFadeSpeed * Time.unscaledDeltaTime) &
            MoveTowards(ref useItemT, useItemTargetT, UseItemFadeSpeed * Time.unscaledDeltaTime) &
            MoveTowards(ref useT, useTargetT, UseFadeSpeed * Time.unscaledDeltaTime)) {

            // The block is entered only once all three rows are settled. It plays the pop sound
            // only when at least one row is shown and there is a new nearest interactable.
            if (titleTargetT + useItemTargetT + useTargetT > 0f) {
                if (PlayerManager.Interact.NearestInteractable != null && popPlayedForInteractable != PlayerManager.Interact.NearestInteractable) {
                    if (hintPopAudioSource != null) {
                        hintPopAudioSource.Play();
                    }
                    
                    popPlayedForInteractable = PlayerManager.Interact.NearestInteractable;
                }
            }
        }
    }

    private bool MoveTowards(ref float value, float target, float speed) {
        value = Mathf.MoveTowards(value, target, speed);
        // Mathf.MoveTowards returns the target itself once it is within the step, so this exact
        // comparison becomes true on arrival.
        return value == target;
    }

    private void UpdateVisibility() {
        float scaleT, visibilityT;

        // Title
        GetScaleAndVisibility(titleT, out scaleT, out visibilityT);
        titleCanvasGroup.alpha = visibilityT;

        // Use item
        GetScaleAndVisibility(useItemT, out scaleT, out visibilityT);
        // Example: with a progress of 0.25, scaleT is 0.5, so the row is at half height, and
        // visibilityT is 0, so it is still transparent. Title height is not animated here; only
        // its alpha is.
        useItemLayoutElement.preferredHeight = Mathf.Lerp(0f, useItemLayoutPreferredHeight, scaleT);
        useItemCanvasGroup.alpha = visibilityT;

        // Use
        GetScaleAndVisibility(useT, out scaleT, out visibilityT);
        useLayoutElement.preferredHeight = Mathf.Lerp(0f, useLayoutPreferredHeight, scaleT);
        useCanvasGroup.alpha = visibilityT;
    }

    private void GetScaleAndVisibility(float t, out float scaleT, out float visibilityT) {
        scaleT = Mathf.InverseLerp(SCALE_START, SCALE_END, t);
        visibilityT = Mathf.InverseLerp(VISIBILITY_START, VISIBILITY_END, t);
    }

    private float GetTFromVisibility(float visibility) {
        return Mathf.Lerp(VISIBILITY_START, VISIBILITY_END, visibility);
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Setting force to true snaps every row straight to its target instead of fading.
    /// </summary>
    public void SetHint(ButtonHintType hint, string interactTitle, string useItemTitle, string useTitle, bool force = false) {
        SetHint(new HintInfo(hint, interactTitle, useItemTitle, useTitle), force);
    }
    #endregion

    #region Methods
    private void SetHint(HintInfo hintInfo, bool force) {
        // The buttons, targets and texts are refreshed only when the hint content differs, so
        // calling this every frame with the same hint costs little. The force snap below still
        // applies either way.
        if (this.hintInfo != hintInfo) {
            UpdateButtons();
            if (PlayerManager.Interact.NearestInteractable == null) {
                // Clearing this only when nothing is nearest means that coming back to the same
                // interactable later plays the pop again.
                popPlayedForInteractable = null;
            }

            bool interactNotEmpty = hintInfo.Hint.HasFlag(ButtonHintType.Title);
            titleTargetT = interactNotEmpty ? 1 : 0;

            if (interactNotEmpty) {
                interactTitle.text = LocalizationManager.Get(hintInfo.InteractTitle);
            }

            bool useItemNotEmpty = hintInfo.Hint.HasFlag(ButtonHintType.UseItem);
            useItemTargetT = useItemNotEmpty ? 1 : 0;

            if (useItemNotEmpty) {
                useItemTitle.text = LocalizationManager.Get(hintInfo.UseItemTitle);
            }

            bool useNotEmpty = hintInfo.Hint.HasFlag(ButtonHintType.Use);
            useTargetT = useNotEmpty ? 1 : 0;

            if (useNotEmpty) {
                useTitle.text = LocalizationManager.Get(hintInfo.UseTitle);
            }

            this.hintInfo = hintInfo;
            // The text scalers are resized after the texts change so the backgrounds fit the new
            // strings.
            RescaleBackgrounds();
        }

        if (force) {
            titleT = titleTargetT;
            useItemT = useItemTargetT;
            useT = useTargetT;
        }
    }

    private void RescaleBackgrounds() {
        for (int i = 0; i < textScalers.Length; ++i) {
            textScalers[i].Resize();
        }
    }

    private float UseItemFadeSpeed => useItemTargetT > 0f ? FadeInSpeed : FadeOutSpeed;
    private float UseFadeSpeed => useTargetT > 0f ? FadeInSpeed : FadeOutSpeed;
    private float TitleFadeSpeed => titleTargetT > 0f ? FadeInSpeed : FadeOutSpeed;

    /// <summary>
    /// The rate is per second over a full 0-to-1 transition. For example, a fadeInDuration of 0.25
    /// gives a speed of 4, so a row spends 0.125 seconds opening and 0.125 seconds fading in.
    /// </summary>
    private float FadeInSpeed => 1f / fadeInDuration;

    private float FadeOutSpeed => 1f / fadeOutDuration;

    private float TargetSize => useItemTargetT + useTargetT;

    private float CurrentSize => useItemT + useT;
    #endregion

    #region Nested Types
    /// <summary>
    /// The hint flags and the three localization keys, compared by value, so that SetHint can
    /// detect that nothing changed.
    /// </summary>
    private struct HintInfo {
        private ButtonHintType hint;
        private string interactTitle;
        private string useItemTitle;
        private string useTitle;

        public ButtonHintType Hint => hint;

        public string InteractTitle => interactTitle;

        public string UseItemTitle => useItemTitle;

        public string UseTitle => useTitle;

        public HintInfo(ButtonHintType hint, string interactTitle, string useItemTitle, string useTitle) {
            this.hint = hint;
            this.interactTitle = interactTitle;
            this.useItemTitle = useItemTitle;
            this.useTitle = useTitle;
        }

        public static bool Equals(HintInfo a, HintInfo b) {
            // String == compares text content, so keys built separately with equal text count as
            // equal.
            return a.hint == b.hint && a.interactTitle == b.interactTitle && a.useItemTitle == b.useItemTitle && a.useTitle == b.useTitle;
        }

        public static bool operator ==(HintInfo a, HintInfo b) {
            return Equals(a, b);
        }

        public static bool operator !=(HintInfo a, HintInfo b) {
            return !Equals(a, b);
        }

        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return hint.GetHashCode() ^ interactTitle.GetHashCode() ^ useItemTitle.GetHashCode() ^ useTitle.GetHashCode();
        }

        public override string ToString() {
            return hint.ToString();
        }
    }
    #endregion
}
