/*
 * Moves a marker to the health-bar section whose index is the player's regen maximum, each time
 * the bar rebuilds its sections. If the fade interpolator is partly visible, it first fades out
 * and moves once BackwardsReached fires; otherwise it moves at once. The move eases from the
 * current position to the section over moveDuration using a TimeValue deadline, then fades back
 * in.
 */
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.UI;

public sealed class HealthRegenMaxUI : MonoBehaviour
{
    public float moveDuration = 3.0f;
    public HealthBarUI healthBar;
    public TInterpolator fadeInterpolator;
    public ExtendedCurve interpolation;

    Vector3 target;
    TimeValue? timeValue = null;

    float normalizedValue;

    Vector3 startPosition;

    void Start()
    {
        healthBar.OnSectionsRebuilt += HandleSectionsRebuilt;

        if (fadeInterpolator != null)
        {
            fadeInterpolator.OnStateChanged += HandleInterpolatorStateChanged;
        }

        startPosition = transform.position;
    }

    void Update()
    {
        if (timeValue.HasValue)
        {
            // Progress is elapsed over total. With moveDuration 3 and 1.2 seconds left, (3 - 1.2)
            // / 3 = 0.6.
            normalizedValue = (moveDuration - Mathf.Clamp(timeValue.Value.TimeUntil, 0.001f, moveDuration)) / moveDuration;
            transform.position = Vector3.Lerp(startPosition, target, interpolation.Get(normalizedValue));

            // Once the deadline passes, the timer clears and the marker stops updating.
            if (timeValue.Value.TimeUntil < 0)
            {
                timeValue = null;
            }
        }
    }

    void HandleInterpolatorStateChanged(TInterpolator changedInterpolator, TInterpolatorState state)
    {
        switch (state)
        {
            case TInterpolatorState.Stopped:
            case TInterpolatorState.MovingForward:
            case TInterpolatorState.MovingBackwards:
            case TInterpolatorState.ForwardReached:
                break;

            case TInterpolatorState.BackwardsReached:
                SetPosition();
                break;
        }
    }

    void HandleSectionsRebuilt(float value, float maxValue)
    {
        TryFadeAndMove();
    }

    void TryFadeAndMove()
    {
        // A nonzero T means the marker is at least partly shown, so it hides first and moves in
        // the state handler.
        if (fadeInterpolator != null && fadeInterpolator.T != 0)
        {
            fadeInterpolator.SetTarget(0);
        } else
        {
            SetPosition();
        }
    }

    void SetPosition()
    {
        int regenMax = PlayerManager.Health.RegenHealthMax;

        // A regen maximum of zero or outside the section list leaves the marker where it is and
        // does not fade it back in.
        if (regenMax > 0 && regenMax < healthBar.sectionContainer.Count)
        {
            RectTransform current = healthBar.sectionContainer[regenMax];

            startPosition = transform.position;
            target = current.position;

            timeValue = new TimeValue(Time.time + moveDuration, Clock.Normal);

            if (fadeInterpolator != null)
            {
                fadeInterpolator.SetTarget(1);
            }
        }
    }
}
