/*
 * Flips the spider's DanceMove animator flag in time with the dialogue's spiderling events,
 * measured on the audio DSP clock; the flag starts at a random value.
 */
using ZaldeLix;
using ZaldeLix.Identifiable;

using UnityEngine;
using ZaldeLix.Audio;

public sealed class SpiderDance : MonoBehaviour
{
    public ControlledAnimator controlledAnimator;
    public float minimumDelay;
    private AnimatorParameterWrapper<SpiderAnimatorParameter> animationParameter;
    private float nextTime;

    private void Start() {
        animationParameter = new AnimatorParameterWrapper<SpiderAnimatorParameter>(controlledAnimator);
        animationParameter.SetBool(SpiderAnimatorParameter.DanceMove, UnityEngine.Random.value > 0.5f);
    }

    /// <summary>
    /// nextTime starts at 0, so the first Update already flips.
    /// </summary>
    private void Update() {
        if (DeprecatedAudioManager.DspTime >= nextTime) {
            animationParameter.SetBool(SpiderAnimatorParameter.DanceMove, !animationParameter.GetBool(SpiderAnimatorParameter.DanceMove));
            nextTime = GetNextTime(0f);
        }
    }

    /// <summary>
    /// Picks the next event at least minimumDelay from now; with no event it waits one second,
    /// since every call here passes offset 0.
    /// </summary>
    private float GetNextTime(float offset) {
        double time = DeprecatedAudioManager.DspTime + Mathf.Max(minimumDelay, -offset);
        double? nextTime = DialogueManager.Instance.GetNextEventTime(DialogueEvent.SpiderlingEvent, time);
        if (nextTime != null) {
            return (float)nextTime.Value + offset;
        }
        return (float)DeprecatedAudioManager.DspTime + Mathf.Max(offset, 1f);
    }
}
