/*
 * Each frame, places this object on the BezierLine at percentPosition. It then turns it either
 * along the curve, by looking at a point addedPercentLookat further on, or at lookatTarget. In
 * both cases a fixed local rotation follows.
 */
using UnityEngine;
using ZaldeLix.Utility;

///Preliminary SplineIK code.
///Calculates position of target object along spline, and calculates forward direction by getting the positions of the points ahead. 
public sealed class SplineIK : MonoBehaviour {
	
	public Vector3 upDirection = new Vector3(0f, 1f, 0f);
	public float addedPercentLookat = 0.01f;
	public bool lookatCurve = true;

	Vector3 rotationFix = new Vector3(-90f, 90f, 0f);

	Vector3 inverseTarget = new Vector3(0f, 0f, 0f);

	public Transform lookatTarget;

	public BezierLine splineRig;

	public float percentPosition;

	public bool endOfChain;

	// Use this for initialization
	void Start () {
	}

	void Update () {
		if(splineRig != null) {

			transform.position = splineRig.GetPosition(percentPosition);
			
			if(lookatCurve) {
				if(!endOfChain) {
					transform.LookAt(splineRig.GetPosition(percentPosition + addedPercentLookat), upDirection);
					transform.Rotate(rotationFix);
				}
				else {
					// At the chain's end, it mirrors the point behind it through its own position,
					// so it faces away from that point; lookatTarget is mirrored the same way
					// below.
					inverseTarget = -(splineRig.GetPosition(percentPosition - addedPercentLookat) - transform.position) + transform.position;
					transform.LookAt(inverseTarget, upDirection);
					transform.Rotate(rotationFix);
				}
			}
			else {
				if(!endOfChain) {
					transform.LookAt(lookatTarget, upDirection);
					transform.Rotate(rotationFix);
				}
				else {
					inverseTarget = -(lookatTarget.position - transform.position) + transform.position;
					transform.LookAt(inverseTarget, upDirection);
					transform.Rotate(rotationFix);
				}
			}
			
		}
	}

}
