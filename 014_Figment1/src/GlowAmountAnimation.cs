using UnityEngine;

/// <summary>
/// Simple animation script to set the GlowAmt shader value using an animation curve and a speed multiplier
/// This will search for attached renderer if none is explicitly given
/// </summary>
public sealed class GlowAmountAnimation : MonoBehaviour, IEnableable {
    public AnimationCurve glowCurve;
    public float speed = 1f;
    [Tooltip("Renderer to affect, this renderer if empty")]
    public Renderer renderer;
    public bool isActive;
    private bool noRenderer;
    private float glowAmt;
    // Use this for initialization
    void Start () {
        if (renderer == null) {
            renderer = GetComponent<Renderer>();
            if (renderer == null) {
                Log.WarningNoContext("No renderer attached or assigned. This script will do nothing");
                noRenderer = true;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Set only in Start when no renderer is found, so an update does nothing at all.
        if (noRenderer) {
            return;
        }
        if (isActive) {
            // Eases toward the curve value rather than following it, so fast curves are smoothed.
            glowAmt = Mathf.Lerp(glowAmt, glowCurve.Evaluate(Time.time * speed), Time.deltaTime * 2f);
        } else {
            glowAmt = Mathf.Lerp(glowAmt, 0, Time.deltaTime);
        }
        // Accessing material creates a per-renderer material instance.
        renderer.material.SetFloat("_GlowAmt", glowAmt);
	}

    public bool IsActive {
        get {
            return isActive;
        }
        set {
            isActive = value;
        }
    }
}
