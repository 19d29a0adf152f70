/*
 * Blends a named color property of a Renderer's material between two colors by T. The color is
 * applied at Start if setAtStart is set.
 */
using UnityEngine;

public sealed class MaterialColorInterpolatee : MonoBehaviour, ITInterpolatee {
    [Tooltip("The image for which to control the color.")]
    public Renderer renderer;

    [Tooltip("The color at t equals zero.")]
    public Color originColor;

    [Tooltip("The color at t equals one.")]
    public Color destinationColor;

    [Tooltip("The starting/current t-value.")]
    public float t;

    [Tooltip("If true, sets the color of the image at start. If false, does not set the color until changed by the interpolator.")]
    public bool setAtStart;

    public string toModify = "_Color";

    // Use this for initialization
    void Start() {
        if(setAtStart) {
            UpdateColor();
        }
    }

    void Reset() {
        if(renderer == null) {
            renderer = GetComponent<Renderer>();
        }
    }

    public float T {
        get { return t; }

        set {
            t = value;
            UpdateColor();
        }
    }

    void UpdateColor() {
        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the asset are not changed. Color.Lerp clamps t to 0..1.
        renderer.material.SetColor(this.toModify, Color.Lerp(originColor, destinationColor, t));
    }

}
