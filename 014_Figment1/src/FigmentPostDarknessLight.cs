/*
 * Inspector settings for a before-stack Figment/DarknessLight effect drawn by
 * FigmentPostDarknessLightRenderer: a light colour, two blend factors clamped to 0–1 and an
 * unclamped overBoost defaulting to 1.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[System.Serializable]
[PostProcess(typeof(FigmentPostDarknessLightRenderer), PostProcessEvent.BeforeStack, "Figment/DarknessLight")]
public sealed class FigmentPostDarknessLight : PostProcessEffectSettings
{
    public ColorParameter lightColor = new ColorParameter
    {
        value = Color.white
    };

    [Range(0f, 1f)]
    public FloatParameter darknessFactor = new FloatParameter { value = 0f };

    [Range(0f, 1f)]
    public FloatParameter lightnessFactor = new FloatParameter { value = 0f };

    public FloatParameter overBoost = new FloatParameter { value = 1f };
}
