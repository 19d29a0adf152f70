/*
 * Draws the vignette in one full-screen pass, sending the texture, the main colour, and the
 * inventory, combat and hurt colours with their factors to the hidden vignette shader. Nothing is
 * drawn while no vignette texture is set.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class FigmentPostVignetteRenderer : PostProcessEffectRenderer<FigmentPostVignette>
{
    public override void Render(PostProcessRenderContext context)
    {
        if (settings.vignetteTexture.value == null)
            return;

        // Writes black into the shared settings object itself, not a local copy. The HasInstance
        // check keeps rendering outside play or before the save manager exists from reading
        // configuration.
        if (Application.isPlaying && SaveManager.HasInstance && SaveManager.Configuration.LowViolence)
            settings.hurtColor.value = Color.black;

        PropertySheet sheet = context.propertySheets.Get(Shader.Find("Hidden/FigmentPostVignette"));
        sheet.properties.SetTexture("_Vignette", settings.vignetteTexture.value);
        sheet.properties.SetColor("_Color", settings.mainColor);
        sheet.properties.SetColor("_InventoryColor", settings.inventoryColor);
        sheet.properties.SetColor("_CombatColor", settings.combatColor);
        sheet.properties.SetColor("_HurtColor", settings.hurtColor);
        sheet.properties.SetFloat("_Inventory", settings.inventoryFactor);
        sheet.properties.SetFloat("_Combat", settings.combatFactor);
        sheet.properties.SetFloat("_Hurt", settings.hurtFactor);
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
