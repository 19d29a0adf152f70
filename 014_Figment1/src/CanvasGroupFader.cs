/*
 * Moves a CanvasGroup's alpha toward 1 or 0 a step at a time in Update, using unscaled time so
 * fades still run when the time scale is zero. FadeIn and FadeOut set the target and add an
 * optional callback to one shared delegate. That delegate fires once: when alpha reaches the
 * target, when the fade is reversed partway, or at once if alpha is already at the target. After
 * OnDestroy, every call is ignored.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class CanvasGroupFader : MonoBehaviour
{
    [Tooltip("The canvas group to control alpha of.")]
    public CanvasGroup canvasGroup;

    [Header("Fade In")]
    [Tooltip("The curve used when fading the canvas group in.")]
    public ExtendedCurve fadeInCurve;
    [Tooltip("Duration in seconds to fade the canvas group in.")]
    public float fadeInDuration;

    [Header("Fade Out")]
    [Tooltip("The curve used when fading the canvas group out.")]
    public ExtendedCurve fadeOutCurve;
    [Tooltip("Duration in seconds to fade the canvas group out.")]
    public float fadeOutDuration;

    private bool isFading = false;
    private bool isDying = false;
    private float targetT = 0f;

    private System.Action callback;

    private float FadeDuration
    {
        // Any positive target counts as fading in, and only 0 and 1 are ever assigned.
        get { return targetT > 0f ? fadeInDuration : fadeOutDuration; }
    }
    private float FadeSpeed
    {
        // A zero duration makes this infinite, so MoveTowards reaches the target in a single step.
        get { return 1f / FadeDuration; }
    }

    private void Awake()
    {
        if (canvasGroup == null)
            this.Error("Missing Canvas Group");

        targetT = 0f;
        isFading = false;
    }
    private void Update()
    {
        UpdateTarget();
    }

    private void UpdateTarget()
    {
        if (!isFading || isDying)
            return;

        // With fadeInDuration 0.5 the step is 2 × unscaledDeltaTime, about 0.033 per frame at 60
        // fps, so 0 reaches 1 in half a second.
        float alpha = Mathf.MoveTowards(canvasGroup.alpha, targetT, Time.unscaledDeltaTime * FadeSpeed);
        canvasGroup.alpha = alpha;

        isFading = alpha != targetT;
        if (!isFading)
            InvokeCallback();
    }

    public void FadeIn(System.Action callback = null)
    {
        if (isDying)
            return;
        // Reversing a fade completes its pending callbacks early. A repeated FadeIn while already
        // fading in keeps them and adds the new one.
        if (isFading && targetT != 1f)
            InvokeCallback();

        if (callback != null)
            this.callback += callback;
        targetT = 1f;
        isFading = canvasGroup.alpha != targetT;
        if (!isFading)
            InvokeCallback();
    }
    public void FadeOut(System.Action callback = null)
    {
        if (isDying)
            return;
        if (isFading && targetT != 0f)
            InvokeCallback();

        if (callback != null)
            this.callback += callback;
        targetT = 0f;
        isFading = canvasGroup.alpha != targetT;
        if (!isFading)
            InvokeCallback();
    }

    private void InvokeCallback()
    {
        // The delegate is cleared before it runs, so a callback that starts another fade registers
        // into an empty slot instead of being wiped afterwards.
        System.Action temp = callback;
        if (temp != null) {
            callback = null;
            temp();
        }
    }

    private void OnDestroy()
    {
        isDying = true;
    }
}
