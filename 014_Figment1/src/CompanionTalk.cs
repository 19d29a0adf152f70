/*
 * Drives a mouth blend shape from an interpolator while talking. After the base update, Update
 * compares the animator's Talking bool with isTalking. On a mismatch it switches the interpolator
 * between ping-ponging toward 1 and settling to 0. The interpolator's T then sets the weight of
 * blend shape index 1.
 */
using UnityEngine;

public sealed class CompanionTalk : TalkingAnimator
{
    private const string ANIMATOR_TALK_STRING = "Talking";

    public TInterpolator interpolator;
    public Animator animator;
    /// The amount of extra mouth movement a word should include.
    [Range(0.01f, 1)]
    public float talkPower;
    /// <summary>
    /// The weight is T times this factor times talkPower. For example, T 1 and talkPower 0.5 give a
    /// weight of 50.
    /// </summary>
    private float weightFactor = 100;

    private SkinnedMeshRenderer renderer;
    public SkinnedMeshRenderer Renderer {
        get {
            // Looked up lazily and cached once a child renderer is found.
            if (renderer == null)
                renderer = this.GetComponentInChildren<SkinnedMeshRenderer>();
            return renderer;
        }
    }

    private void SetPlayState(bool playState)
    {
        if (playState)
        {
            // Writing the bool makes the mismatch check in Update false from the next frame, so
            // this runs once per change.
            animator.SetBool(ANIMATOR_TALK_STRING, isTalking);
            interpolator.autoReverseOnForwardCompletion = true;
            interpolator.autoReverseOnBackwardsCompletion = true;
            // A T of 1 becomes 0.98 and a T of 0 becomes Epsilon, so T never sits exactly on an
            // end when the new target is set.
            interpolator.SetT(interpolator.T * 0.98f + Mathf.Epsilon);
            interpolator.SetTarget(1);
        }
        else
        {
            animator.SetBool(ANIMATOR_TALK_STRING, isTalking);
            interpolator.autoReverseOnForwardCompletion = false;
            interpolator.autoReverseOnBackwardsCompletion = false;
            interpolator.SetT(interpolator.T * 0.98f + Mathf.Epsilon);
            interpolator.SetTarget(0);
        }
    }

    protected override void Update()
    {
        // Update target
        base.Update();

        // Step play state if not in correct play state
        if (animator.GetBool(ANIMATOR_TALK_STRING) != isTalking)
            SetPlayState(isTalking);

        // Update blend shape
        var mouthClosedWeight = interpolator.T * weightFactor * talkPower;
        Renderer.SetBlendShapeWeight(1, mouthClosedWeight);
    }
}
