/*
 * Draws the greyscale effect in one full-screen pass of the hidden greyscale shader. Intensity and
 * the stencil reference and mask are passed to it as shader properties.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class FigmentPostGreyscaleRenderer : PostProcessEffectRenderer<FigmentPostGreyscale>
{
    public override void Render(PostProcessRenderContext context)
    {
        PropertySheet sheet = context.propertySheets.Get(Shader.Find("Hidden/FigmentPostGreyscale"));
        sheet.properties.SetFloat("_GreyScaleIntensity", settings.greyScaleIntensity);
        sheet.properties.SetInt("_Stencil", settings.stencil);
        sheet.properties.SetInt("_StencilMask", settings.stencilMask);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
