/*
 * Settings for a before-stack Figment/LUT effect that holds a single lookup texture, empty by
 * default.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(FigmentPostLUTRenderer), PostProcessEvent.BeforeStack, "Figment/LUT")]
public sealed class FigmentPostLUT : PostProcessEffectSettings
{
    public TextureParameter lookupTexture = new TextureParameter { value = null };
}
