/*
 * Shows the player's health as a row of pieces, each fading toward full or empty, and fades the
 * whole indicator in while in combat or hurt, then out after a hang delay. SetHealth sets each
 * piece's target and the indicator's hide time. Update then advances the flicker factor, the piece
 * fades and the indicator fade each frame. Each fade moves a 0 to 1 value at a speed taken from
 * its duration and maps it through a curve into CanvasGroup alpha. Combat changes recompute the
 * hide time, and save loads reapply health with force so nothing animates.
 */
using System.Security.Permissions;
using LinqExtensions;
using UnityEngine;
using System;
using ZaldeLix.Utility;

public sealed class HealthIndicator : MonoBehaviour {

    [Header("Indicator")]
    public ControlledAudioSource healthbarFadeOutSound;
    public float indicatorHangDelay;
    public float indicatorFadeInDuration;
    public ExtendedCurve indicatorFadeInCurve;

    public float indicatorFadeOutDuration;
    public ExtendedCurve indicatorFadeOutCurve;


    [Header("Health Piece")]
    public float healthPieceFadeInDuration;
    public ExtendedCurve healthPieceFadeInCurve;

    public float healthPieceFadeOutDuration;
    public ExtendedCurve healthPieceFadeOutCurve;

    [UnityEngine.HeaderAttribute("Health Flicker")]
    public AnimationCurve flickerCurve;

    /// <summary>
    /// 1 while the current time is before indicatorHideTime, 0 after. PositiveInfinity keeps the
    /// indicator shown, and the NegativeInfinity set in Awake keeps it hidden.
    /// </summary>
    float TargetT { get { return Time.time < indicatorHideTime ? 1 : 0; } }
    /// <summary>
    /// Speed is 1 / duration, so the value crosses the whole 0 to 1 range in that duration; a 0.5 s
    /// fade-in gives 2 per second.
    /// </summary>
    float IndicatorFadeSpeed { get { return 1.0f / (TargetT == 0.0f ? indicatorFadeOutDuration : indicatorFadeInDuration); } }
    ExtendedCurve IndicatorCurve { get { return TargetT == 0.0f ? indicatorFadeOutCurve : indicatorFadeInCurve; } }
	/// <summary>
	/// A piece uses the fade-out settings when its target is 0 and the fade-in settings otherwise.
	/// </summary>
	float GetHealthPieceFadeSpeed(int index) { return 1.0f / (healthPieces[index].healthTargetT == 0.0f ? healthPieceFadeOutDuration : healthPieceFadeInDuration); }
	ExtendedCurve GetHealthPieceCurve(int index) { return healthPieces[index].healthTargetT == 0.0f ? healthPieceFadeOutCurve : healthPieceFadeInCurve; }

    /// <summary>
    /// FullHealth reads targets, not faded values, so the show or hide decision follows a health
    /// change at once.
    /// </summary>
    bool DisplayHealth { get { return CombatManager.InCombat || !FullHealth; } }
    bool FullHealth {
        get {
            for(int i = 0; i < healthPieces.Length; i++) {
                if(healthPieces[i].healthTargetT != 1.0f) {
                    return false;
                }
            }
            return true;
        }
    }

    float t;
    float indicatorHideTime;
    HealthPiece[] healthPieces;
    CanvasGroup cachedCanvasGroup;
    RectTransform cachedTransform;
    float flickerFactor;

    struct HealthPiece {
        public RectTransform rectTransform;
        public CanvasGroup canvasGroup;
        public ControlledAudioSource audioSource;
        public float healthT;
        public float healthTargetT;
    }

    void Awake() {
        cachedTransform = GetComponent<RectTransform>();
        cachedCanvasGroup = GetComponent<CanvasGroup>();
        // Pieces are sorted by name, and the piece at index i stands for health point i + 1.
        // Sorting is by string order, so "Piece10" comes before "Piece2".
        RectTransform[] pieces = GetSortedChildren(cachedTransform.FindChildWithName("HealthIndicator"));
        healthPieces = new HealthPiece[pieces.Length];
        for(int i = 0; i < healthPieces.Length; i++) {
            RectTransform rectTransform = pieces[i];
            healthPieces[i] = new HealthPiece {
                rectTransform = rectTransform,
                audioSource = rectTransform.GetComponent<ControlledAudioSource>(),
                canvasGroup = rectTransform.GetComponent<CanvasGroup>(),
                healthT = 1.0f,
                healthTargetT = 1.0f
            };
        }

        t = 0.0f;
        // Starts hidden, with t at 0, until combat or a health change moves the hide time.
        indicatorHideTime = float.NegativeInfinity;
    }

    void Start() {
        CombatManager.CombatChanged += HandleCombatChanged;
        SaveManager.OnPostLoad += HandlePostLoad;
        if(!PlayerManager.PlayerExists) { 
            this.Warning("Healthindicator was unable to sign up to healthchanged event."); 
        }
    }

    void Update() {
        UpdateFlicker();
        UpdateHealthPieceFade();
        UpdateIndicatorFade();
    }

    void UpdateFlicker() {
        flickerFactor = flickerCurve.Evaluate(Time.time);
    }

    void HandleCombatChanged(CombatChangedEventArgs eventArgs) {
        UpdateIndicatorHideTime();
    }

    void HandleHealthChanged(int currentHealth, int previousHealth) { 
        SetHealth(currentHealth); 
    }

    void HandlePostLoad() {
        if(PlayerManager.PlayerExists) {
            SetHealth(PlayerManager.Health.Health, true);
        }
    }

    /// <summary>
    /// While health is shown, the hide time is infinite. Otherwise, a call at 10 s with a 2 s hang
    /// delay hides at 12 s, then fades out over indicatorFadeOutDuration.
    /// </summary>
    void UpdateIndicatorHideTime(bool force = false) {
        if(DisplayHealth) {
            indicatorHideTime = float.PositiveInfinity;
        }
        else {
            indicatorHideTime = Time.time;
            if(!force) {
                indicatorHideTime += indicatorHangDelay;
            }
            else {
                // With force, the hide time equals now, so TargetT is already 0; t snaps to it and
                // the alpha applies this frame.
                t = TargetT;
                UpdateIndicatorFade();
            }
        }
    }

    float[] GetFloatArray(int count, float init) {
        float[] floatArray = new float[count];
        for(int i = 0; i < count; i++) {
            floatArray[i] = init;
        }
        return floatArray;
    }

    RectTransform[] GetSortedChildren(Transform transform) {
        RectTransform[] children = transform.GetChildren().Select(t => t.GetComponent<RectTransform>()).ToArray();
        Array.Sort(children, (a,b) => a.name.CompareTo(b.name));
        return children;
    }

    public void SetHealth(int health, bool force = false) {
        for(int i = 0; i < healthPieces.Length; i++) {
            // With 5 pieces and health 3, pieces 0 to 2 target 1 and pieces 3 and 4 target 0.
            // Health at or below 0 empties every piece, and health above the count fills every
            // piece.
            float healthPieceTargetT = i < health ? 1 : 0;
            // The refill sound plays only when a piece's target goes from empty to full outside a
            // forced update, so loading a save stays silent.
            if(!force && healthPieces[i].healthTargetT == 0.0f && healthPieceTargetT == 1.0f) {
                healthPieces[i].audioSource.Play();
            }
            healthPieces[i].healthTargetT = healthPieceTargetT;
            if(force) {
                healthPieces[i].healthT = healthPieces[i].healthTargetT;
                // Snapping healthT and rerunning the fade applies the alphas at once instead of
                // animating them.
                UpdateHealthPieceFade();
            }
        }

        UpdateIndicatorHideTime(force);
    }

    private void UpdateIndicatorFade() {
        float prev = t;

        t = Mathf.MoveTowards(t, TargetT, IndicatorFadeSpeed * Time.deltaTime);
        cachedCanvasGroup.alpha = IndicatorCurve.Get(t);

        // Fires once, on the first frame t drops below full, which is when the fade-out begins.
        if(prev >= 1.0f && t < prev)
        {
            healthbarFadeOutSound.Play();
        }
    }

    private void UpdateHealthPieceFade() {
        for(int i = 0; i < healthPieces.Length; i++) {
            healthPieces[i].healthT = Mathf.MoveTowards(healthPieces[i].healthT, healthPieces[i].healthTargetT, GetHealthPieceFadeSpeed(i) * Time.deltaTime);
            // The flicker factor scales every piece's alpha uniformly, on top of that piece's fade
            // curve.
            healthPieces[i].canvasGroup.alpha = this.flickerFactor * GetHealthPieceCurve(i).Get(healthPieces[i].healthT);
        }
    }
}
