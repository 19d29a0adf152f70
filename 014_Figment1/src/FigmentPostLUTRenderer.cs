/*
 * Applies the lookup texture in one full-screen pass of the hidden LUT shader. When no texture is
 * assigned, it returns before blitting, so this effect draws nothing that frame.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class FigmentPostLUTRenderer : PostProcessEffectRenderer<FigmentPostLUT>
{
    public override void Render(PostProcessRenderContext context)
    {
        if (settings.lookupTexture.value == null)
            return;

        PropertySheet sheet = context.propertySheets.Get(Shader.Find("Hidden/FigmentPostLUT"));
        sheet.properties.SetTexture("_ClutTex", settings.lookupTexture.value);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
