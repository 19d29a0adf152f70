using UnityEngine;
using ZaldeLix.Utility;
using MathUtility = ZaldeLix.Utility.MathUtility;

///Scales object over time using a curve, and starts off at a certain offset.
public sealed class ScaleMultiplyCurve : MonoBehaviour {
	
	public float speed = 1f, offset;

	public AnimationCurve curve;

	Vector3 initScale;

	// Use this for initialization
	void Start () {
		initScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		// The curve is read at raw time, so it must loop or be clamped by its wrap mode to keep
		// going after its last key. The result multiplies the starting scale.
		transform.localScale = initScale * curve.Evaluate((Time.time + offset)*speed);
	}

}
