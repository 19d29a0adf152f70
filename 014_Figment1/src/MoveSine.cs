using UnityEngine;
using ZaldeLix.Utility;

/// Animates an objects position back and forth depending on its start position, and a movement amount.
public sealed class MoveSine : MonoBehaviour {

	public float speed = 1f, timeOffset;

	public bool worldSpace;

	public Vector3 moveAmount = Vector3Utility.zero;
	
	Vector3 origLocalPos;
	Vector3 newPos;

	// Use this for initialization
	void Start () {
		origLocalPos = transform.localPosition;
		// moveAmount is read once here, so changes made after Start have no effect.
		newPos = origLocalPos + moveAmount;
	}
	
	// Update is called once per frame
	void Update () {
		// The sine is mapped from -1..1 to 0..1, so the object swings between its start position
		// and start plus moveAmount; speed is in radians per second.
		transform.localPosition = Vector3.Lerp(
			origLocalPos, newPos,
			(Mathf.Sin((Time.time + timeOffset) * speed) + 1f) * 0.5f
		);
	}

}
