/*
 * When the animator enters this state, the Player's AttackTrails plays the trail at index
 * thisTrail.
 */
using UnityEngine;

public sealed class AttackTrailsState : StateMachineBehaviour
{
    #region Fields

    public int thisTrail;

    private AttackTrails trails;

    #endregion Fields

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        trails = GameObject.Find("Player").GetComponent<AttackTrails>();
        trails.SetTrails(thisTrail);
    }
}
