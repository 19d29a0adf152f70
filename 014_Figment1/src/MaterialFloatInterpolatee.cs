/*
 * Drives a named float property between two values by T. The material is taken from a Renderer, or
 * failing that a Projector, or a UI Graphic. It is resolved once, kept in the read-only material
 * field, and every later write goes to that same instance.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class MaterialFloatInterpolatee : MonoBehaviour, ITInterpolatee {
    [Tooltip("The image for which to control the color.")]
    public Renderer renderer;

    [Tooltip("If not renderer present, the interpolatee will try the projector here")]
    public Projector projector;

    [Tooltip("If not renderer present, the interpolatee will try the UIgraphic here")]
    public Graphic graphic;
    [Tooltip("The color at t equals zero.")]
    public float originValue;

    [Tooltip("The color at t equals one.")]
    public float destinationValue;

    [Tooltip("The starting/current t-value.")]
    public float t;

    [Tooltip("If true, sets the color of the image at start. If false, does not set the color until changed by the interpolator.")]
    public bool setAtStart;

    public string toModify = "_Amount";

    [ReadOnly]
    public Material material;

    public Material Material {
        get {
            // Resolved only while empty. The first source present wins, in the order renderer,
            // projector, graphic.
            if(material == null) {
                if(renderer != null) {
                    material = renderer.material;
                }
                else if(projector != null && projector.material != null) {
                    // Projector and Graphic materials are copied and assigned back so the shared
                    // asset is not edited. Renderer.material already returns a per-renderer
                    // instance.
                    material = Instantiate(projector.material);
                    projector.material = material;
                }
                else if(graphic != null && graphic.material != null) {
                    material = Instantiate(graphic.material);
                    graphic.material = material;
                }
            }
            return material;
        }
    }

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
        if(projector == null) {
            projector = GetComponent<Projector>();
        }
        if(graphic == null) {
            graphic = GetComponent<Graphic>();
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
        if(Material == null) {
            // With no material found, the value is kept in t but nothing is applied.
            return;
        }
        
        // Mathf.Lerp clamps t to 0..1; for example, 0..10 at t 0.3 gives 3.
        Material.SetFloat(this.toModify, Mathf.Lerp(originValue, destinationValue, t));
    }
}
