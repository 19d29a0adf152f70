/*
 * Drives the shared screen fader from bool pings and reports fade completion through two trigger
 * collections. A true ping fades to black and a false ping fades back in. Before either fade
 * starts, both triggers are set false, and the fader's completion callback sets the one for the
 * finished direction true. Propagate re-sends the current state, judged from the fader's T.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using LinqExtensions;
using UnityEngine;

public sealed class ScreenFadePingable : PingableStateBehaviour
{
    public ScreenFader.Settings settings;

    public BehaviourTriggerCollection onFadeInComplete;
    public BehaviourTriggerCollection onFadeOutComplete;

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        // The screen counts as faded out only when a fader exists and its T has reached 1 (fully
        // black); with no fader, the fade-in trigger is reported true.
        bool isOutCurrent = ScreenFadeManager.HasInstance && ScreenFadeManager.ScreenFader.T >= 1f;

        onFadeInComplete.Propagate(this, !isOutCurrent);
        onFadeOutComplete.Propagate(this, isOutCurrent);
    }

    private void OnFadeOutComplete()
    {
        onFadeOutComplete.Invoke(this, true);
    }

    private void OnFadeInComplete()
    {
        onFadeInComplete.Invoke(this, true);
    }

    private void Fade(bool fadeOut)
    {
        StartFade();

        if (fadeOut)
        {
            // The handler names match the calls: finishing a fade out fires
            // onFadeOutComplete, and finishing a fade in fires onFadeInComplete.
            ScreenFadeManager.ScreenFader.FadeOut(settings, OnFadeOutComplete);
        }
        else
        {
            ScreenFadeManager.ScreenFader.FadeIn(settings, OnFadeInComplete);
        }
    }

    private void StartFade()
    {
        onFadeInComplete.Invoke(this, false);
        onFadeOutComplete.Invoke(this, false);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Only bool parameters are handled; any other type is logged and ignored.
        if (parameter.parameterType == PingParameterType.Bool)
        {
            base.Ping(sender, parameter, animationDelay, index);
            return;
        }

        LogWrongTypeError(parameter);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            // True fades to black, false fades back to visible.
            Fade(parameter.boolParameter);
            return;
        }

        LogWrongTypeError(parameter);
    }

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return onFadeInComplete.Receivers.Concat(onFadeOutComplete.Receivers);
        }
    }

    public override void GetState(IWriter writer)
    {
    }

    public override void SetState(IReader reader)
    {
    }
}
