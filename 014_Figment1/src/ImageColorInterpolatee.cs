/*
 * Blends a UI Image's color between two fixed colors by T. The value is stored in t and applied at
 * Start when setAtStart is set; otherwise the image keeps its color until T is first written.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class ImageColorInterpolatee : MonoBehaviour, ITInterpolatee {
    [Tooltip("The image for which to control the color.")]
    public Image image; 

    [Tooltip("The color at t equals zero.")]
    public Color originColor;

    [Tooltip("The color at t equals one.")]
    public Color destinationColor;

    [Tooltip("The starting/current t-value.")]
    public float t;

    [Tooltip("If true, sets the color of the image at start. If false, does not set the color until changed by the interpolator.")]
    public bool setAtStart;

    // Use this for initialization
    void Start() {
        if(setAtStart) {
            UpdateColor();
        }
    }

    void Reset() {
        if(image == null) {
            image = GetComponent<Image>();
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
        // Color.Lerp clamps t to 0..1, so values outside that range hold the end colors.
        image.color = Color.Lerp(originColor, destinationColor, t);
    }
}
