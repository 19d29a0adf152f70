/*
 * Binds a menu entry to a boolean config value. A click flips the value, and a horizontal move
 * sets it. A child interpolator is then driven toward 1 for on or 0 for off, and an on or off
 * sound plays. The value store is taken from Config in OnActivate; until then, reads give false
 * and writes are dropped.
 */
using ZaldeLix.Persistence;
using UnityEngine;

public class ConfigBoolMenuComponent : ConfigMenuComponent
{
    private ValueStore<bool> configuration;
    private TInterpolator interpolator;

    public ControlledAudioSourceClip toggleOnAudio;
    public ControlledAudioSourceClip toggleOffAudio;

    protected virtual bool configurationValue {
        get {
            // Subclasses override this pair to map other store types onto a bool, as the float
            // toggle does.
            return configuration?.Value ?? false;
        }
        set {
            if (configuration != null) {
                configuration.Value = value;
            }
        }
    }

    private TInterpolator Interpolator {
        get {
            if (interpolator == null) {
                interpolator = GetComponentInChildren<TInterpolator>();
            }

            return interpolator;
        }
    }

    public override void OnButtonClick()
    {
        base.OnButtonClick();
        Toggle();
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        configuration = Config as ValueStore<bool>;
        UpdateVisuals(true);
    }

    protected override void UpdateVisuals(bool instant = false)
    {
        base.UpdateVisuals(instant);
        int target = configurationValue ? 1 : 0;
        if (Interpolator != null) {
            // Instant jumps are used on activation and on language change, so the toggle shows its
            // state without animating.
            if (instant) {
                Interpolator.SetT(target);
            }
            else {
                Interpolator.SetTarget(target);
            }
        }
    }

    public virtual void Toggle()
    {
        Toggle(!configurationValue);
    }

    public void Toggle(bool state)
    {
        // Setting the current state again does nothing, so no sound plays when pushing right on a
        // toggle that is already on.
        if (state != configurationValue) {
            configurationValue = state;
            UpdateVisuals();
            if (state) {
                toggleOnAudio.SafePlay();
            }
            else {
                toggleOffAudio.SafePlay();
            }
        }
    }

    protected override bool OnMove(Vector2 axis)
    {
        base.OnMove(axis);
        if (axis.x != 0) {
            // Right means on and left means off, rather than flipping, so repeated moves in one
            // direction settle on one state.
            bool on = axis.x > 0;
            Toggle(on);
            return true;
        }

        return false;
    }
}
