/*
 * Each frame turns a camera's orthographic size into a value and pushes it to a list of components
 * through ITInterpolatee.T. The size is clamped to the min and max range, normalized to 0 to 1,
 * passed through the curve and then subtracted from 1. If the camera is missing or not
 * orthographic, Start deactivates the object so Update never runs.
 */
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class CameraSizeToValue : MonoBehaviour {

	public Camera camera;
	public float minDistance;
	public float maxDistance;

	[ReadOnly]
	public float size;
	[ReadOnly]
	public float t;

	public List<MonoBehaviour> interpolatees;
	public ExtendedCurve interpolation;

	ITInterpolatee[] TInterpolatees;

	void OnValidate() {
		// Entries are collected first and removed afterwards because removing from the list while
		// enumerating it would throw; null entries are left in place.
		var invalidEntries = new List<MonoBehaviour>();
		//Remove objects that should be interpolated but do not implement "ITInterpolatee":
		foreach (var mb in interpolatees) {
			if (mb == null) continue;

			if (!(mb is ITInterpolatee)) {
				invalidEntries.Add(mb);
			}
		}

		foreach (var mb in invalidEntries) {
			interpolatees.Remove(mb);
		}
	}

	void Reset() {
		camera = GetComponent<Camera>();
	}

	void Start() {
		TInterpolatees = new ITInterpolatee[interpolatees.Count];
		for (int i = 0; i < interpolatees.Count; i++) {
			TInterpolatees[i] = interpolatees[i] as ITInterpolatee;
		}

		if (camera == null) {
			gameObject.SetActive(false);
			Debug.LogError("No camera found");
			return;
		}

		if (!camera.orthographic) {
			gameObject.SetActive(false);
			Debug.LogError("Camera is not orthographic");
			return;
		}
	}

	void Update() {
		size = camera.orthographicSize;
		size = Mathf.Clamp(size, minDistance, maxDistance);

		// E.g. with min 5, max 15 and size 10: (10 - 5) * 0.1 = 0.5, so t = 1 -
		// interpolation.Get(0.5).
		t = 1f - interpolation.Get((size - minDistance) * (1f / (maxDistance - minDistance)));
		foreach (var tInterpolatee in TInterpolatees) {
			if (tInterpolatee == null) continue;
			tInterpolatee.T = t;
		}
	}
}
