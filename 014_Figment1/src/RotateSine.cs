using UnityEngine;
using ZaldeLix.Utility;

///Rotates from one quaternion to another following a sinusoidal path over given time.
public sealed class RotateSine : MonoBehaviour {
	
	public float speed = 1f;

	public Transform rotateTarget;

	Quaternion rotateOrig;

	// Use this for initialization
	void Start () {
		rotateOrig = transform.localRotation;
	}
	
	// Update is called once per frame
	void Update () {
		// Because it is unclamped, sin going negative swings the object past rotateOrig on the far
		// side, so the total swing covers twice the angle to the target. speed is in radians per
		// second.
		transform.localRotation = Quaternion.SlerpUnclamped(rotateOrig, rotateTarget.localRotation, Mathf.Sin(Time.time * speed));
	}

}
