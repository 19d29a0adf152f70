using ZaldeLix;
using ZaldeLix.Utility;
using InControl;
using System;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;

[Serializable]
public class TouchControlAnimation
{
    public TouchControlAnimationType Type;
    public int Priority;
    public float Duration;
    public AnimationCurve sizeCurve;
}

/// <summary>
/// Plays scale animations on a touch control that implements ITouchControlNonAlloc on the same
/// GameObject. StartAnimating picks an animation by type, refusing one of lower priority than the
/// current one, and sets an overall timer. Update scales the control each frame by the curve using
/// unscaled time, restarting the cycle every Duration seconds, and stops when the overall timer
/// runs out unless looping. Stop, also run on disable, restores the scale captured when the control
/// raised OnControlCreated.
/// </summary>
public class TouchControlAnimator : MonoBehaviour
{
    [SerializeField] private List<TouchControlAnimation> animationList;

    /// <summary>
    /// One animation per type; for duplicates the first in the list is kept and the rest are
    /// logged.
    /// </summary>
    private Dictionary<TouchControlAnimationType, TouchControlAnimation> animations;
    private TouchControlAnimation currentAnimation;
    private ITouchControlNonAlloc control;

    private bool isInitialized;
    private bool animating;
    private bool looping;

    private TimeValue animationTimer;
    private TimeValue overallTimer;

    private Dictionary<TouchSprite, Color> initialColors;

    private Vector3 initialScale;

    private void Awake()
    {
        control = GetComponent<ITouchControlNonAlloc>();
        initialColors = new Dictionary<TouchSprite, Color>();

        // Subscribing in Awake lets the initial scale be captured when the control finishes
        // CreateControl.
        control.OnControlCreated += OnControlCreated;

        animations = new Dictionary<TouchControlAnimationType, TouchControlAnimation>();
        foreach (TouchControlAnimation animation in animationList)
        {
            if (!animations.ContainsKey(animation.Type))
            {
                animations.Add(animation.Type, animation);
            }
            else
            {
                BedLog.LogError(this, "Found multiple animations with the same type");
            }
        }
    }

    private void OnDisable()
    {
        Stop();
    }

    private void Update()
    {
        if (!animating)
        {
            return;
        }

        // Only non-looping runs end on the timer; looping ones continue until Stop, a disable, or
        // a higher-priority start.
        if (overallTimer.TimeUntil <= 0 && !looping)
        {
            Stop();
            return;
        }

        // Restarts the cycle. With Duration 0.5, a frame at 0.6 s resets the timer, so the curve
        // is sampled again from 0.
        if (animationTimer.TimeSince >= currentAnimation.Duration)
        {
            animationTimer = new TimeValue(Time.unscaledTime, Clock.UnscaledTime);
        }
        float t = currentAnimation.sizeCurve.Evaluate(animationTimer.TimeSince / currentAnimation.Duration);

        // For example, a curve value of 1.2 with an initial scale of (1,1,1) gives (1.2,1.2,1.2).
        control.Transform.localScale = initialScale * t;

        foreach (KeyValuePair<TouchSprite, Color> kvp in initialColors)
        {
        }
    }

    public void StartAnimating(TouchControlAnimationType animationType, bool loopAnimation)
    {
        if (!SetCurrentAnimation(animationType))
        {
            return;
        }

        looping = loopAnimation;
        // The overall time equals one cycle, so a non-looping start plays the curve once.
        overallTimer = TimeValue.Delay(currentAnimation.Duration);

        StartAnimatingInternal();
    }

    private void StartAnimatingInternal()
    {
        animating = true;
        animationTimer = new TimeValue(Time.unscaledTime, Clock.UnscaledTime);
    }

    /// <summary>
    /// Runs for a given time, repeating the curve; a Duration of 0.5 over 2 s gives four cycles.
    /// </summary>
    public void StartAnimating(TouchControlAnimationType animationType, float animationDuration)
    {
        if (!SetCurrentAnimation(animationType))
        {
            return;
        }

        looping = false;
        overallTimer = TimeValue.Delay(animationDuration);

        StartAnimatingInternal();
    }

    private bool SetCurrentAnimation(TouchControlAnimationType newType)
    {
        if (animations.ContainsKey(newType))
        {
            TouchControlAnimation newAnimation = animations[newType];

            // Equal priority replaces the current animation, and lower priority is rejected.
            // currentAnimation is cleared by Stop, so once an animation ends any type can start.
            if (currentAnimation != null && currentAnimation.Priority > newAnimation.Priority)
            {
                return false;
            }

            currentAnimation = newAnimation;
            return true;
        }

        BedLog.Log(this, string.Format("Trying to play animation of type {0}, which doesn't exist on {1}", newType, gameObject));
        return false;
    }

    public void Stop()
    {
        animating = false;

        control.Transform.localScale = initialScale;
        currentAnimation = null;
    }

    private void OnControlCreated()
    {
        // Captured only on the first creation; later CreateControl calls reset the scale to one
        // anyway.
        if (!isInitialized)
        {
            initialScale = control.Transform.localScale;
            initialColors.Clear();
            foreach (TouchSprite touchSprite in control.TouchSprites)
            {
                initialColors.Add(touchSprite, touchSprite.IdleColor);
            }

            isInitialized = true;
        }
    }
}
