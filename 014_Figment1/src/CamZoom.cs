/*
 * Scroll wheel input changes a target orthographic size clamped to min and max, and the camera
 * eases toward it each physics step. Holding keypad Enter ramps the target to maxSize over
 * buttonZoomTime seconds.
 */
using System.Collections;
using UnityEngine;

public sealed class CamZoom : MonoBehaviour {
	
	public float size = 2;
	public float sensitivityDistance = 1f;
    public float damping = 10f;
	public float minSize = 1f, maxSize = 5f;
	public float buttonZoomTime = 10;

	private void Update () {
		size -= Input.GetAxis("Mouse ScrollWheel") * sensitivityDistance;
		size = Mathf.Clamp(size, minSize, maxSize);

		if (Input.GetKey(KeyCode.KeypadEnter)) 
		{
			StartCoroutine (ZoomTime (buttonZoomTime));
		}
	}

    void FixedUpdate () 
	{
        GetComponent<Camera>().orthographicSize = Mathf.Lerp(GetComponent<Camera>().orthographicSize, size, Time.deltaTime * damping);
	}

    private IEnumerator ZoomTime (float t)
	{
		float delta = 0;
		float curSize = GetComponent<Camera> ().orthographicSize;
		
		while (delta < t) 
		{
			delta += Time.deltaTime;
			yield return new WaitForEndOfFrame ();
			// The ramp overwrites scroll input until it ends; with t 10, after 5 seconds the
			// target is halfway from the starting size to maxSize.
			size = Mathf.Lerp (curSize, maxSize, delta / t);
		}

	}
}
