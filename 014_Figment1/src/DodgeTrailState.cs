/*
 * Entering the animator state starts a dodge trail on the Player's DodgeTrailCreator, and exiting
 * fades out the oldest trail. Both steps are skipped when the Player has no such component.
 */
using UnityEngine;

public sealed class DodgeTrailState : StateMachineBehaviour
{
    #region Fields

    private DodgeTrailCreator trails;

    #endregion Fields

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        trails = GameObject.Find("Player").GetComponent<DodgeTrailCreator>();

        if (trails != null)
            trails.StartTrail();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (trails != null)
            trails.Unparent();
    }
}
