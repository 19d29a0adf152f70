/*
 * Settings for an after-stack Figment/Vignette effect: a vignette texture and a main colour.
 * Inventory, combat and hurt each have their own tint colour paired with a 0–1 factor, and all
 * factors default to 0.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(FigmentPostVignetteRenderer), PostProcessEvent.AfterStack, "Figment/Vignette")]
public sealed class FigmentPostVignette : PostProcessEffectSettings
{
    public TextureParameter vignetteTexture = new TextureParameter { value = null };
    public ColorParameter mainColor = new ColorParameter { value = new Color(0.003921569f, 0.1843137f, 0.2431373f) };
    public ColorParameter inventoryColor = new ColorParameter { value = new Color(0.03027682f, 0.1176471f, 0.07319551f) };
    [Range(0f, 1f)] public FloatParameter inventoryFactor = new FloatParameter { value = 0f };
    public ColorParameter combatColor = new ColorParameter { value = new Color(0.1607843f, 0.1019608f, 0.07058824f) };
    [Range(0f, 1f)] public FloatParameter combatFactor = new FloatParameter { value = 0f };
    /// <summary>
    /// At render time this colour is replaced with black while the low-violence option is on.
    /// </summary>
    public ColorParameter hurtColor = new ColorParameter { value = new Color(0.3960785f, 0f, 0f) };
    [Range(0f, 1f)] public FloatParameter hurtFactor = new FloatParameter { value = 0f };
}
