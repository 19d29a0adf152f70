/*
 * Exposes a Canvas's enabled flag as IEnableable.IsActive; Reset fills in the canvas from the same
 * object when it is unassigned.
 */
using UnityEngine;

public sealed class CanvasEnabledToggle : MonoBehaviour, IEnableable {

	public Canvas canvas;

	void Reset() {
		if (canvas == null) {
			canvas = GetComponent<Canvas>();
		}
	}

	public bool IsActive {
		get {
			return canvas.enabled;
		}
		set {
			canvas.enabled = value;
		}
	}
}
