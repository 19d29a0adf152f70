/*
 * Blends a named color on a Renderer by T through a MaterialPropertyBlock, so no material instance
 * is created. The color is applied at Start if setAtStart is set.
 */
using UnityEngine;

public sealed class RendererColorInterpolatee : MonoBehaviour, ITInterpolatee {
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
    private MaterialPropertyBlock _propBlock;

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
        // Created once and reused on every update.
        if(_propBlock == null) {
            _propBlock = new MaterialPropertyBlock();
        }

        // The renderer's current block is read first, so other per-renderer overrides already set
        // on it survive this write.
        renderer.GetPropertyBlock(_propBlock);
        _propBlock.SetColor(toModify, Color.Lerp(originColor, destinationColor, t));
        renderer.SetPropertyBlock(_propBlock);
    }

}
