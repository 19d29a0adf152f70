/*
 * Fires the Animator trigger "TestingTrigger" on the frame keypad 1 is pressed.
 */
using UnityEngine;

public sealed class InstantAttack : MonoBehaviour {
    private Animator animator;
    
    void Start() {
        animator = GetComponent<Animator>();
    }
    
    void Update() {
        if (Input.GetKeyDown(KeyCode.Keypad1)) {
            animator.SetTrigger("TestingTrigger");
        }
    }
}
