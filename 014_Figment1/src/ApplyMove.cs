/*
 * Feeds the animator's root-motion delta into CharacterController.Move, so collisions limit the
 * motion, and logs the frame time.
 */
using UnityEngine;

public sealed class ApplyMove : MonoBehaviour
{

    Animator animator;
    CharacterController controller;

	void Start () {
        animator = transform.GetComponent<Animator>();
        controller = transform.GetComponent<CharacterController>();
	}

    void OnAnimatorMove()
    {
        controller.Move(animator.deltaPosition);

        this.Debug(Time.deltaTime.ToString());
    }
}
