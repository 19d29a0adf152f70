/*
 * Settings for an after-stack Figment/Greyscale effect: a 0–1 greyscale intensity, plus a stencil
 * reference and a mask that both default to 2.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(FigmentPostGreyscaleRenderer), PostProcessEvent.AfterStack, "Figment/Greyscale")]
public sealed class FigmentPostGreyscale : PostProcessEffectSettings
{
    [Range(0f, 1f)] public FloatParameter greyScaleIntensity = new FloatParameter { value = 0.0f };
    public IntParameter stencil = new IntParameter { value = 2 };
    public IntParameter stencilMask = new IntParameter { value = 2 };
}
