/*
 * Drives a named float on a Renderer by T through a MaterialPropertyBlock, lerping between
 * originValue and destinationValue. The value is applied at Start if setAtStart is set.
 */
using UnityEngine;

public sealed class RendererFloatInterpolatee : MonoBehaviour, ITInterpolatee {
    [Tooltip("The image for which to control the value.")]
    public Renderer renderer;

    [Tooltip("The value at t equals zero.")]
    public float originValue;

    [Tooltip("The value at t equals one.")]
    public float destinationValue;

    [Tooltip("The starting/current t-value.")]
    public float t;

    [Tooltip("If true, sets the value of the image at start. If false, does not set the value until changed by the interpolator.")]
    public bool setAtStart;

    public string toModify = "_Color";
    private MaterialPropertyBlock _propBlock;

    // Use this for initialization
    void Start() {
        if(setAtStart) {
            UpdateValue();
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
            UpdateValue();
        }
    }

    void UpdateValue() {
        if(_propBlock == null) {
            // Created once and reused on every update.
            _propBlock = new MaterialPropertyBlock();
        }

        // Existing overrides are read back first, so only this one property changes.
        renderer.GetPropertyBlock(_propBlock);
        // Mathf.Lerp clamps t; for example, 2..4 at t 0.25 gives 2.5.
        _propBlock.SetFloat(toModify, Mathf.Lerp(originValue, destinationValue, t));
        renderer.SetPropertyBlock(_propBlock);
    }

}
