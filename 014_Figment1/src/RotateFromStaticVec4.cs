using UnityEngine;
using ZaldeLix.Utility;

///Relies on ShaderVariables to rotate game object.
public sealed class RotateFromStaticVec4 : MonoBehaviour {

	public Vector4 vectorInfluence = new Vector4(1f, 0f, 0f, 0f);

	public Transform rotateTarget;

	Quaternion rotateOrig;
	float lerpParam;

	// Use this for initialization
	void Start () {
		rotateOrig = transform.localRotation;
	}
	
	// Update is called once per frame
	void Update () {
		if(rotateTarget != null) {
			var vec = DialogueEventShaderCurve.InstanceVector;
			// Dot product of the shared shader vector with vectorInfluence. It picks one channel
			// with the default (1,0,0,0) and can blend channels.
			lerpParam = vec.x * vectorInfluence.x + vec.y * vectorInfluence.y + vec.z * vectorInfluence.z + vec.w * vectorInfluence.w;
			// Unclamped: values outside 0..1 rotate past the original or the target rotation.
			transform.localRotation = Quaternion.SlerpUnclamped(rotateOrig, rotateTarget.localRotation, lerpParam);
		}
	}

}
