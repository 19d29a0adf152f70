/*
 * Drives the intro logo screen. A countdown started from outside makes advancing possible, which
 * shows and fades in a prompt. A click or any mouse button then moves the logo, hides the prompt
 * and blocks further input. The logo's state callback fades the prompt out and sets LogoFadeDone.
 */
using System.Collections;
using UnityEngine;

public sealed class LogoMenuComponent : NavigationMenuComponent {
    public bool canAdvance;
    public TInterpolator logoInterpolator;
    public TInterpolator introText;
    public TInterpolator introButtonHint;

    private bool textActivated;

    public float initialWaitTime = 2f;
    private float t;
    private TInterpolator buttonHintInterpolator;

    public bool LogoFadeDone { get; private set; }

    protected override void OnActivate() {
        // Navigation is forced to Any before the base activation, which also makes
        // ButtonHintInterpolator choose introText.
        navigationType = Navigation.Any;

        base.OnActivate();

        logoInterpolator.OnStateChanged += HandleLogoStateChanged;
    }

    private void HandleLogoStateChanged(TInterpolator changedInterpolator, TInterpolatorState state) {
        if (state == TInterpolatorState.MovingForward
        || state == TInterpolatorState.ForwardReached) {
            // Fires when the logo starts moving forward or reaches its end, and may run for both
            // states.
            ButtonHintInterpolator.SetTarget(0);

            LogoFadeDone = true;
        }
    }

    /// <summary>
    /// Chosen once on first access from navigationType and then cached, so later changes to
    /// navigationType have no effect.
    /// </summary>
    private TInterpolator ButtonHintInterpolator {
        get {
            if (buttonHintInterpolator == null) {
                if (navigationType == Navigation.Any) {
                    buttonHintInterpolator = introText;
                } else {
                    buttonHintInterpolator = introButtonHint;
                }
            }

            return buttonHintInterpolator;
        }
    }

    public void ActivateCanAdvaceWaitTimer() => t = initialWaitTime;

    public override void HandleNavigationEvent(Navigation type, bool active) {
        // Overridden to prevent base class behavior
    }

    public override void SetButtonTextInternal(string text) {
        // Overridden to prevent base class behavior
    }

    protected override void Update() {
        base.Update();

        // The countdown uses unscaled time, so it keeps running while time is scaled. With
        // initialWaitTime 2, CanAdvance is set on the first frame t drops below zero. A value of
        // exactly zero stops the countdown without setting it.
        if (t > 0) {
            t -= Time.unscaledDeltaTime;

            if (t < 0) {
                CanAdvance = true;
            }
        }

        if (IsInteractable && InputManager.AnyMouseButtonWasPressed) {
            OnButtonClick();
        }
    }

    public bool CanAdvance {
        get {
            return canAdvance;
        }
        set {
            canAdvance = value;

            // Setting true activates the prompt object and fades it in. Setting false leaves the
            // prompt as it is.
            if (canAdvance) {
                ButtonHintInterpolator.gameObject.SetActive(true);
                ButtonHintInterpolator.SetTarget(1f);
            }
        }
    }

    public override void OnButtonClick() {
        if (TryMoveLogo()) {
            base.OnButtonClick();

            IsInteractable = false;
        }
    }

    /// <summary>
    /// When advancing is allowed but the component is not interactable, this returns true without
    /// starting the move. Only the case where both are true starts the coroutine.
    /// </summary>
    public bool TryMoveLogo() {
        if (CanAdvance
        && IsInteractable) {
            StartCoroutine(StartMoveLogo());
            return true;
        } else {
            return CanAdvance;
        }
    }

    private IEnumerator StartMoveLogo() {
        // T is nudged just off zero, and the target of 1 is only set after the frame ends.
        logoInterpolator.SetT(0.0001f);

        yield return new WaitForEndOfFrame();

        logoInterpolator.SetTarget(1);
        ButtonHintInterpolator.SetTarget(0);
    }
}
