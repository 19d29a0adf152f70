/*
 * Blends the player's arm and head animator layers in while talking and back out afterwards, using
 * the isTalking flag from the base TalkingAnimator, whose Update runs first.
 */
using ZaldeLix.Identifiable;

using UnityEngine;

public sealed class PlayerTalk : TalkingAnimator
{
    [Range(0.1f, 1f)]
    public float armPower;
    [Range(0.1f, 1f)]
    public float headPower;
    public float transitionSpeed = 5f;

    private int armLayer = 1;
    private int headLayer = 2;

    public ControlledAnimator Animator
    {
        get
        {
            return PlayerManager.ControlledAnimator;
        }
    }

    protected override void Update()
    {
        base.Update();
        // Each frame moves each layer weight a fraction of the way toward its target. With
        // transitionSpeed 5 and deltaTime 0.02 the factor is 0.1, so an arm weight of 0 heading to
        // 0.5 becomes 0.05.
        float currentArmPower = Animator.GetLayerWeight(armLayer);
        float currentHeadPower = Animator.GetLayerWeight(headLayer);
        float targetArmPower = isTalking ? armPower : 0;
        float targetHeadPower = isTalking ? headPower : 0;
        float newArmPower = Mathf.Lerp(currentArmPower, targetArmPower, Time.deltaTime * transitionSpeed);
        float newHeadPower = Mathf.Lerp(currentHeadPower, targetHeadPower, Time.deltaTime * transitionSpeed);
        // Skips writing once talking has stopped and both weights are already at 0.
        if (isTalking || currentArmPower > 0 || currentHeadPower > 0)
        {
            Animator.SetLayerWeight(armLayer, newArmPower);
            Animator.SetLayerWeight(headLayer, newHeadPower);
        }
    }
}
