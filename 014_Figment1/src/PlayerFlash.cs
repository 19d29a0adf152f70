/*
 * Drives a hit flash on the assigned renderers by animating one float shader property. Start takes
 * each renderer's material instance and, in low-violence mode, sets its overlay colors. Each Flash
 * call restarts a coroutine that writes the curve value times the intensity every frame for
 * flashLength seconds, then writes zero.
 */
using System.Collections;
using UnityEngine;

public sealed class PlayerFlash : MonoBehaviour
{
    public float flashIntensity = 1f;
    [TooltipAttribute("The minimum delay between taking damage in seconds")]
    public float minDelay;
    public AnimationCurve flashCurve;
    public float flashLength;
    public Renderer[] renderers;

    public string shaderVar = "_Overlay";
    private Material[] materials;
    private float timer;
    private IEnumerator flashRoutine;
    private Color lowViolenceOverlayAdditive = Color.white;
    private Color lowViolenceOverlaySubtractive = Color.black;

    private void Start()
    {
        materials = new Material[renderers.Length];

        for (int i = 0; i < renderers.Length; i++)
        {
            // Renderer.material returns a per-renderer instance, so the colors and floats set here
            // change only this object.
            materials[i] = renderers[i].material;
            if (SaveManager.Configuration.LowViolence)
            {
                materials[i].SetColor("_OverlayAdditive", lowViolenceOverlayAdditive);
                materials[i].SetColor("_OverlaySubtractive", lowViolenceOverlaySubtractive);
            }
        }
        // Flashing divides by flashLength, so zero or negative lengths are raised to a small
        // positive value.
        if (flashLength <= 0f)
        {
            flashLength = 0.01f;
        }
    }

    public void Flash()
    {
        timer = Time.time;
        // Stopping the running flash first keeps two coroutines from writing the same property at
        // once.
        if (flashRoutine != null) StopCoroutine(flashRoutine);
		flashRoutine = Flashing();
        StartCoroutine(flashRoutine);
    }

    private IEnumerator Flashing()
    {
        float time = 0f;
        while (timer + flashLength > Time.time)
        {
            // Normalizes elapsed time so the curve is sampled over about 0 to 1; with flashLength
            // 0.5 and a 0.016 s frame, time grows by 0.032 per frame.
            time += Time.deltaTime / flashLength;

            foreach (var material in materials)
            {
                material.SetFloat(shaderVar, flashCurve.Evaluate(time) * flashIntensity);
            }

            yield return null;
        }

        // Resets the property after the loop so it does not keep the last sampled curve value.
        foreach (var material in materials)
        {
            material.SetFloat(shaderVar, 0f);
        }

        yield return null;
    }
}
