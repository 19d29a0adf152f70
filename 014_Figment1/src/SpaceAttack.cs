/*
 * Keyboard test input for the Animator on this object: L fires the attack trigger, Left Shift
 * fires the dodge trigger, and any movement axis input sets ExitAttack.
 */
using UnityEngine;

public sealed class SpaceAttack : MonoBehaviour
{
	private Animator animator;

	void Start()
	{
		animator = GetComponent<Animator>();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.L))
		{
			animator.SetTrigger("AttackTrigger");
		}

		if(Input.GetKeyDown(KeyCode.LeftShift))
		{
			animator.SetTrigger("Dodge");
		}

		animator.SetBool("ExitAttack", (Input.GetAxis("Horizontal") != 0) || (Input.GetAxis("Vertical") != 0));
	}
}
