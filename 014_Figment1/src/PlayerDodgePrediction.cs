/*
 * Predicts how far the dodge animation will move the player by mapping the animator's current
 * normalized time onto position curves. IsDodgingAt checks that the animator's current state on
 * layer 0 has the short name hash stateHash and that the predicted time is still inside the
 * curve's duration. GetLocalDodgeOffset samples the curve at two time offsets and returns their
 * difference. Curve time is normalized time times curve.duration, plus an offset in seconds.
 */
using UnityEngine;

/// <summary>
/// Helper script to calculate the predicted position of the player at certain timestamps
/// Useful for ensuring that enemies are close to the player in cutscenes
/// Requires animations to map position to rotation
/// </summary>
public sealed class PlayerDodgePrediction : MonoBehaviour
{
    public Animator animator;
    public int animatorLayer;
    /// <summary>
    /// Compared with the short name hash of the current state on animator layer 0 to decide whether
    /// a dodge is playing.
    /// </summary>
    public int stateHash;

    [System.Serializable]
    public class DodgePositionCurve
    {
        /// <summary>
        /// Length of the dodge in seconds. It scales normalized time into curve time and is the
        /// upper bound that IsDodgingAt checks.
        /// </summary>
        public float duration;
    
        [Header("Position")]
        public AnimationCurve positionCurveX;
        public AnimationCurve positionCurveY;
        public AnimationCurve positionCurveZ;

        public DodgePositionCurve(float duration, AnimationCurve positionCurveX, AnimationCurve positionCurveY, AnimationCurve positionCurveZ)
        {
            this.duration = duration;
            this.positionCurveX = positionCurveX;
            this.positionCurveY = positionCurveY;
            this.positionCurveZ = positionCurveZ;
        }

        public Vector3 GetPosition(float time)
        {
            // A null curve adds 0 on its axis, so a curve with only X and Z set gives a flat
            // offset.
            float x = positionCurveX?.Evaluate(time) ?? 0;
            float y = positionCurveY?.Evaluate(time) ?? 0;
            float z = positionCurveZ?.Evaluate(time) ?? 0;
            return new Vector3(x, y, z);
        }
    }
    

    public Transform root;

    public DodgePositionCurve curve;

    public bool IsDodgingAt (float timeOffset = 0)
    {
        var info = animator.GetCurrentAnimatorStateInfo(0);
        // Example: duration 0.8, normalized time 0.5 and offset 0.3 give 0.4 + 0.3 = 0.7, which is
        // below 0.8, so the dodge is still on; offset 0.5 gives 0.9 and returns false.
        return info.shortNameHash == stateHash && GetTargetAnimationTime(info, timeOffset) < curve.duration;
    }

    public Vector3 GetLocalDodgeOffset (float fromTimeOffset, float toTimeOffset)
    {
        Vector3 from = GetLocalOffsetAtTime(fromTimeOffset);
        Vector3 to = GetLocalOffsetAtTime(toTimeOffset);

        // The two samples are subtracted in the curve's local space; from 0 to 0.2 gives the
        // movement over the next 0.2 seconds.
        return to - from;
    }

    private Vector3 GetLocalOffsetAtTime(float timeOffset)
    {
        float targetTime = GetTargetAnimationTime(timeOffset);
        return curve.GetPosition(targetTime);
    }

    private float GetTargetAnimationTime(float timeOffset)
    {
        var info = animator.GetCurrentAnimatorStateInfo(0);
        return GetTargetAnimationTime(info, timeOffset);
    }

    private float GetTargetAnimationTime(AnimatorStateInfo info, float timeOffset)
    {
        float normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;

        // On a looping state the integer part of normalized time counts loops, so the result can
        // go past duration.
        return normalizedTime * curve.duration + timeOffset;
    }
}
