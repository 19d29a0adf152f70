/*
 * Writes a glow value into a float shader property on two sets of materials: the public Materials
 * list and instances taken from affectedRenderers. The value is an eased fade level lightT, times
 * a flicker factor from a coroutine, times lightMultiplier. Pings with a bool set whether the
 * light is on, and the fade then runs toward 1 or 0. Loading snaps lightT straight to the saved
 * state. Updates happen only while an affected renderer is visible.
 */
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class LightFlickerPingable : PingableStateBehaviour
{
    public string shaderProperty = "_GlowAmt";
    /// <summary>
    /// Shared list: ItemSocket adds the material of its spawned item model and clears it on
    /// removal, so items glow in step with the socket.
    /// </summary>
    private List<Material> materials = new List<Material>();

    [Tooltip("Curve specifying how the light flicers. The evaluated value is written to the material and should therefore match the expectations of the particular shader (usually a value between 0 and 1).")]
    public AnimationCurve lightFlickerCurve = new AnimationCurve();
    [Tooltip("Duration in seconds of a light flicker.")]
    public float socketLightFlickerLength = 1f;
    [Tooltip("Minimum delay in seconds between flickers.")]
    public float socketNoFlickerMin = 1f;
    [Tooltip("Maximum delay in seconds between flickers.")]
    public float socketNoFlickerMax = 2f;
    [Tooltip("Distribution curve of randomness. Linear is uniform random")]
    public AnimationCurve noFlickerDistrubution = new AnimationCurve();
    [Tooltip("Multiplier for the flicker curve")]
    public float lightMultiplier = 1f;

    public List<Material> Materials
    {
        get
        {
            return materials;

        }
        set
        {
            materials = value;
        }
    }
    public bool enabledInLowQualityMode = true;
    [Tooltip("The interpolation curve used for fading in the flicker.")]
    public Interpolation lightEnableInterpolation;
    [Tooltip("The duration in seconds required for the light to fade in.")]
    public float lightEnableDuration = 0f;
    [Tooltip("The interpolation curve used for fading out the flicker.")]
    public Interpolation lightDisableInterpolation;
    [Tooltip("The duration in seconds required for the light to fade out.")]
    public float lightDisableDuration = 0f;
    [Tooltip("Boolean determining whether the flicker is enabled or disabled at the start.")]
    public bool isLightEnabled;

    private float lightT = 0f;

    private float flicker;

    public Renderer[] affectedMaterials;
    private Material[] ownMaterials;
    private void OnValidate()
    {
        // Keeps 1/duration finite in UpdateLight. At 0.001 s the speed is 1000, so the fade
        // finishes in about one frame.
        if (lightDisableDuration < 0.001f)
            lightDisableDuration = 0.001f;
        if (lightEnableDuration < 0.001f)
            lightEnableDuration = 0.001f;
    }

    private void Awake()
    {
        ownMaterials = new Material[affectedMaterials.Length];
        for (int i = 0; i < affectedMaterials.Length; i++) {
            if (affectedMaterials[i] != null)
                ownMaterials[i] = affectedMaterials[i].material;
        }
        lightT = 0f;

        StartCoroutine(LightFlicker());
    }

    private void Update()
    {
        bool visible = false;
        foreach (Renderer affectedRenderer in affectedMaterials)
            visible |= affectedRenderer.isVisible;
        // lightT advances only during visible frames, so a fade pauses while the renderers are off
        // screen.
        if (visible)
            UpdateLight();
    }

    private void SetLightEnabled(bool enabled, bool immediate)
    {
        isLightEnabled = enabled;
        if (immediate)
            lightT = isLightEnabled ? 1 : 0;
    }

    private void UpdateLight()
    {
        float goal, speed;
        Interpolation interpolation;
        if (isLightEnabled) {
            goal = 1f;
            speed = 1f / lightEnableDuration;
            interpolation = lightEnableInterpolation;
        } else {
            goal = 0f;
            speed = 1f / lightDisableDuration;
            interpolation = lightDisableInterpolation;
        }
        // With lightEnableDuration 0.5, speed is 2 and lightT rises from 0 to 1 in half a second
        // of visible frames.
        lightT = Mathf.MoveTowards(lightT, goal, Time.deltaTime * speed);

        SetLight(Interpolate.Get(lightT, interpolation) * flicker * lightMultiplier);
    }

    private IEnumerator LightFlicker()
    {
        while (true) {
            flicker = 1f;
            if (isLightEnabled) {
                // A uniform random number is reshaped by the distribution curve and then mapped
                // between min and max. With 1 and 2 and a curve output of 0.5, the wait is 1.5 s.
                float delay = Mathf.Lerp(socketNoFlickerMin, socketNoFlickerMax, noFlickerDistrubution.Evaluate(UnityEngine.Random.value));
                yield return new WaitForSeconds(delay);

                // Plays the flicker curve over socketLightFlickerLength seconds, sampling it at i
                // / length in [0, 1) once per frame.
                for (float i = 0f; i < socketLightFlickerLength; i += Time.deltaTime) {
                    flicker = lightFlickerCurve.Evaluate(i / socketLightFlickerLength);
                    yield return null;
                }
                flicker = 1f;
            }
            else {
                // While the light is off, the factor stays at 1 and the loop re-checks every
                // frame, so a new flicker cycle begins soon after the light turns on.
                flicker = 1f;
                yield return null;
            }
        }
    }

    private void SetLight(float light)
    {
        for (int i = 0; i < Materials.Count; i++) {
            if (Materials[i] != null)
                Materials[i].SetFloat(shaderProperty, light);
        }

        for (int i = 0; i < ownMaterials.Length; i++) {
            if (ownMaterials[i] != null)
                ownMaterials[i].SetFloat(shaderProperty, light);
        }
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(isLightEnabled);
    }

    public override void SetState(IReader reader)
    {
        SetLightEnabled(reader.ReadBoolean(), true);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
            base.Ping(sender, parameter, animationDelay, index);
        else
            LogWrongTypeError(parameter);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        // Only the target changes here; UpdateLight then fades toward it.
        if (parameter.parameterType == PingParameterType.Bool)
            isLightEnabled = parameter.boolParameter;
        else
            LogWrongTypeError(parameter);
    }
}
