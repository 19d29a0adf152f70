using UnityEngine;

/// <summary>
/// Component that acts as logic to control an animated character.
/// </summary>
public sealed class CharControl : MonoBehaviour {
    /// <summary>
    /// The animator to control.
    /// </summary>
    public Animator anim;
    
    /// <summary>
    /// Whether to set input as a boolean.
    /// </summary>
    public bool hasInputBool;

    /// <summary>
    /// Overrides any animator assigned in the inspector with the one on this object.
    /// </summary>
    private void Start() {
        anim = GetComponent<Animator>();
    }
	
    private void FixedUpdate() {
        float direction = Input.GetAxis("Horizontal");
        float speed = Input.GetAxis("Vertical");

        if (Input.GetKey(KeyCode.LeftShift)) {
            // Holding left shift doubles the forward value, so Speed can reach 2.
            speed *= 2;
        }
        
        // Input is set true while either axis is nonzero, and is touched only when hasInputBool is
        // set.
        if (direction != 0f && hasInputBool || speed != 0f && hasInputBool) {
            anim.SetBool("Input", true);
        }
        else if (hasInputBool) {
            anim.SetBool("Input", false);
        }

        anim.SetFloat("Speed", speed);
        anim.SetFloat("Direction", direction);
    }
}
