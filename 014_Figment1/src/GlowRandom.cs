using UnityEngine;

public sealed class GlowRandom : MonoBehaviour
{
    [Range(0.05f, 10f)]
    public float flickerDuration = 1;

    [Range(0.05f, 10f)]
    public float glowDuration = 1;

    // The canvases whose alpha values to change
    public CanvasGroup[] canvasGroups;

    // the maximum value of the random amount of time added to the glow duration
    [Range(0.01f, 10.0f)]
    [Header("Maximum value of the random amount of time added to glow duration")]
    public float randomAmount = 4;

    [Header("Modulation of the glow curve")]
    public AnimationCurve flickerCurve;

    [Header("Curve to control fading animation")]
    public AnimationCurve glowCurve;

    private bool isRunning = true;
    private float randomness;
    private float t;
    private float tFlicker;
    private float flickerFactor;

    /// <summary>
    /// A rate: one cycle per glowDuration plus a random extra. For
    /// example, 1 + 3 gives 0.25 per second.
    /// </summary>
    private float GlowSpeed
    {
        get
        {
            return 1 / (glowDuration + randomness);
        }
    }

    private float FlickerSpeed
    {
        get
        {
            return 1 / flickerDuration;
        }
    }

    private void UpdateFade()
    {
        if (!isRunning) return;
        t += Time.deltaTime * GlowSpeed;

        // The flicker phase wraps back to zero once it passes 1. This happens separately from the
        // glow phase, so the two drift in and out of step.
        tFlicker = tFlicker > 1 ? 0.0f : tFlicker + Time.deltaTime * FlickerSpeed;

        if (t > 1)
        {
            t = 0;
            // A new random extra is chosen only when a glow cycle ends, so each cycle gets a
            // different length.
            randomness = Random.Range(0.1f, randomAmount);
        }
        flickerFactor = flickerCurve.Evaluate(tFlicker);

        for (var i = 0; i < canvasGroups.Length; i++)
        {
            // Uses t both as the lerp weight and in the curve input, so the alpha follows the
            // curve closely late in a cycle and barely moves near its start.
            canvasGroups[i].alpha = Mathf.Lerp(
                canvasGroups[i].alpha,
                glowCurve.Evaluate(t * flickerFactor),
                t
            );
        }
    }

    void Update()
    {
        UpdateFade();
    }

    void OnDestroy()
    {
        isRunning = false;
    }
}
