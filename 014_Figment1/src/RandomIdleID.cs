/*
 * On entering the state machine, sets the Animator integer "IdleID" to a random value from 0 to
 * `numOfIdleStates` − 1.
 */
using UnityEngine;

public sealed class RandomIdleID : StateMachineBehaviour
{
    public int numOfIdleStates;
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        animator.SetInteger("IdleID", Random.Range(0, numOfIdleStates));
    }
}
