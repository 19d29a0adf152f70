using UnityEngine;
using ZaldeLix.Utility;
using System.Collections;

///Faces the star towards the camera, spins it, and repeatedly scales it up along a curve.
public sealed class InteractStar : MonoBehaviour {

	/// <summary>
	/// scaleSpeed is in curve lengths per second, so one growth pass lasts 1/scaleSpeed seconds;
	/// intervalTime is the hidden gap between passes.
	/// </summary>
	public float scaleSize = 1f, scaleSpeed = 1f, rotateSpeed = 1f,intervalTime = 1f;

	///Curve to be used for scaling the star.
	public AnimationCurve scaleCurve;

	private Vector3 _scaleSize;
	void Start() {
		// The facing is set once here, so the star stops facing the camera if the camera turns
		// later.
		this.transform.forward = CameraManager.Camera.transform.forward;
		_scaleSize = new Vector3(scaleSize, scaleSize, scaleSize);
		StartCoroutine(ScaleStar());
	}

	void Update() {
		transform.Rotate(Vector3Utility.forward, -rotateSpeed * Time.deltaTime, Space.Self);
	}

	IEnumerator ScaleStar() {
		transform.localScale = Vector3Utility.zero;
		// The random first wait staggers stars that start in the same frame so they don't pulse in
		// step.
		yield return new WaitForSeconds(Random.Range(0f, intervalTime));

		while (true) {
			float timer = 0f;

			while (timer < 1f) {
				transform.localScale = Vector3.Lerp(Vector3Utility.zero, _scaleSize, scaleCurve.Evaluate(timer));
				yield return null;
				timer += Time.deltaTime * scaleSpeed;
			}

			// Each pass ends at zero scale whatever the curve's last value, so the star is hidden
			// during the wait.
			transform.localScale = Vector3Utility.zero;
			yield return new WaitForSeconds(intervalTime);
		}

	}

}
