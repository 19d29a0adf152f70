/*
 * Each physics step, logs the animator's root-motion x offset and rotation delta through Debug.
 */
using UnityEngine;

public sealed class AnimatorDebugger : MonoBehaviour
{

	public Animator animator;

	void Start () {
		
	}
	
	void FixedUpdate () {
		this.Debug("Delta Position " + animator.deltaPosition.x);
		this.Debug("Delta Rotation " + animator.deltaRotation);
	}
}
