/*
 * Image effect that colour-corrects with a 3D lookup texture. It uses shader pass 1 in linear
 * colour space and pass 0 otherwise, and gives the material the lookup's scale, its half-texel
 * offset and the texture itself.
 */
using System;
using ZaldeLix.Rendering;
using UnityEngine;

public sealed class ColorCorrectionMultiLookup : ShaderImageEffectCommandBuffer
{
    [Header("Shader Names")]
    public String scaleName = "_Scale";
    public String offsetName = "_Offset";
    public String lookupTextureName = "_ClutTex";
    
    [Header("Textures"), Tooltip("Lookup texture to set for color correction")]
    public Texture3D lookupTexture;

    protected override int BlitShaderPass => QualitySettings.activeColorSpace == ColorSpace.Linear ? 1 : 0;
    
    protected override void SetupMaterial(Material material)
    {
        base.SetupMaterial(material);

        if(lookupTexture != null)
        {
            var texelSize = 1f / lookupTexture.width;
            // With width 16, scale is 15/16 = 0.9375 and the offset is 1/32 = 0.03125, so 0 maps
            // to 0.03125 and 1 maps to 0.96875: the first and last texel centres.
            var scale = (lookupTexture.width - 1f) / (1f * lookupTexture.width);
            
            material.SetFloat(scaleName, scale);
            material.SetFloat(offsetName, texelSize / 2);
            material.SetTexture(lookupTextureName, lookupTexture);
        }
    }
}
