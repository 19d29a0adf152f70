/*
 * Renders the darkness/light effect by copying its settings into a hidden shader and blitting
 * source to destination in one full-screen pass. During play, Init subscribes to the high-quality
 * darkness option and applies its current value at once, so a shader keyword and the light-caster
 * camera follow the setting.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class FigmentPostDarknessLightRenderer : PostProcessEffectRenderer<FigmentPostDarknessLight>
{
    public override void Init()
    {
        if (Application.isPlaying)
        {
            SaveManager.Configuration.HighQualityDarkness.OnValueChanged += SetHighQuality;
            SetHighQuality(SaveManager.Configuration.HighQualityDarkness);
        }
    }

    public override void Render(PostProcessRenderContext context)
    {
        PropertySheet sheet = context.propertySheets.Get(Shader.Find("Hidden/FigmentPostDarknessLight"));
        sheet.properties.SetColor("_Color", settings.lightColor);
        sheet.properties.SetFloat("_Lrp1", settings.darknessFactor);
        sheet.properties.SetFloat("_Lrp2", settings.lightnessFactor);
        sheet.properties.SetFloat("_OverBoost", settings.overBoost);
        // lightnessFactor is also published as a global shader float, so shaders outside this pass
        // can read it.
        Shader.SetGlobalFloat("_GLOBALLIGHTCOLUMNSFACTOR", settings.lightnessFactor);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }

    private void SetHighQuality(bool highQuality)
    {
        // High quality turns off the simple-darkness keyword and activates the light-caster
        // camera; low quality does the reverse.
        if (highQuality)
            Shader.DisableKeyword("NSWITCH_SIMPLE_DARKNESS");
        else
            Shader.EnableKeyword("NSWITCH_SIMPLE_DARKNESS");

        CameraManager.LightCasterCamera.SetActive(highQuality);
    }
}
