using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Instantiates a visual trail, matching the position of its pivot and end transform to
/// the transforms specified and optionally deactivates the trail according to an animator state.
/// </summary>
public sealed class AnimationTrailCreator : MonoBehaviour
{
    [Tooltip("The trail prefab to instantiate from.")]
    public VisualTrail animationTrailPrefab;

    [Tooltip("The transform representing the pivot point of the trail.")]
    public Transform pivot;

    [Tooltip("The transform representing the end of the trail.")]
    public Transform end;

    [Tooltip("The animator which triggers the trail.")]
    public Animator animator;

    [Tooltip("The name of the animator state which triggers the trail.")]
    public string animatorState;

    [Tooltip("If true, trail activation/deactivation is triggered by animation events.")]
    public bool useAnimationEvents;

    [Tooltip("Duration in seconds for a trail to disappear.")]
    public float fadeOutDuration;

    private VisualTrail currentTrail;

    private bool inAnimatorState;
    private bool isActivated;

    // Register whenever we enter/exit state of the animator component or any of its layer
    private void Awake()
    {
        inAnimatorState = false;
        isActivated = false;
        // The listeners are registered in Awake, so animator and animatorState must already be set
        // there.
        animator.AddStateEnterListener(animatorState, AnimatorStateEnterHandler);
        animator.AddStateExitListener(animatorState, AnimatorStateExitHandler);
    }

    private void Start()
    {
        // One trail is pre-allocated so the first slash does not have to instantiate one.
        PoolManager.PreAllocate(animationTrailPrefab, 1);
    }

    /// <summary>
    /// Animation events are honoured only inside the configured state; a non-zero value enables the
    /// trail and zero disables it.
    /// </summary>
    public void TrailAnimationEventHandler(int enable)
    {
        // If we use animation events to control the trails, this handler extends the animator event.
        if (!useAnimationEvents || !inAnimatorState)
        {
            return;
        }

        if (enable != 0)
        {
            EnableTrail();
        }
        else
        {
            DisableTrail();
        }
    }

    private void AnimatorStateEnterHandler()
    {
        // If we don't use animation events we intercept the animator enter and exit events to control the trails
        if (!useAnimationEvents)
        {
            EnableTrail();
        }

        inAnimatorState = true;
    }

    /// <summary>
    /// Leaving the state always disables the trail, even when animation events control it.
    /// </summary>
    private void AnimatorStateExitHandler()
    {
        DisableTrail();
        inAnimatorState = false;
    }

    private void EnableTrail()
    {
        if (isActivated)
        {
            return;
        }

        // isActivated is false at this point, so this call returns at once; the trail is allocated
        // fresh below.
        DisableTrail();

        currentTrail = PoolManager.Allocate<VisualTrail>(animationTrailPrefab);
        currentTrail.targetPivot = pivot;
        currentTrail.targetEnd = end;
        currentTrail.Activate();

        isActivated = true;
    }

    /// <summary>
    /// The trail fades out over fadeOutDuration and is then returned to the pool by VisualTrail
    /// itself.
    /// </summary>
    private void DisableTrail()
    {
        if (!isActivated)
        {
            return;
        }

        if (currentTrail != null)
        {
            currentTrail.Deactivate(fadeOutDuration);
            currentTrail = null;
        }

        isActivated = false;
    }
}
