/*
 * Darkness post-process effect that passes a 3D lookup texture, two blend factors and a light
 * color to its material, and picks the blit pass by color space. In play mode it turns itself off
 * outside the listed scenes. Inside them it follows the high-quality darkness setting, which
 * toggles a shader keyword and both light-caster cameras.
 */
using ZaldeLix.Rendering;
using UnityEngine;

/// <summary>
/// Post process darkness image effect used in <see cref="World.World03"/>.
/// </summary>
public sealed class W03DarknessLightCaster : ShaderImageEffectCommandBuffer
{
    public string scaleName = "_Scale";
    public string offsetName = "_Offset";
    public string darknessFactorName = "_Lrp1";
    public string lightColumnsFactorName = "_Lrp2";
    public string lookupTextureName = "_ClutTex1";
    public string lightColorName = "_Color";

    public Camera lightCaster1;
    public Camera lightCaster2;
    public Texture3D lookupTexture;
    public Color lightColor;
    [Range(0, 1)] public float darknessFactor;
    [Range(0, 1)] public float lightColumnsFactor;

    /// <summary>
    /// The scenes this darkness image effect will be used for. This is for quality reasons.
    /// </summary>
    public SceneIdentifier[] activeScenes = new SceneIdentifier[]
    {
        SceneIdentifier.W03_L01,
        SceneIdentifier.W03_L02,
        SceneIdentifier.W03_L03,
    };

    void Start()
    {
        if (Application.isPlaying)
        {
            // Outside the listed scenes the component is disabled, and the simple-darkness keyword
            // is enabled with both caster cameras deactivated.
            if (!activeScenes.AOTContains(SceneManager.Scene))
            {
                this.enabled = false;
                SetHighQuality(false);
            }
            else
            {
                // Subscribing means later changes to the setting are applied; the call that
                // follows applies the current value once.
                SaveManager.Configuration.HighQualityDarkness.OnValueChanged += SetHighQuality;
                SetHighQuality(SaveManager.Configuration.HighQualityDarkness);
            }
        }
    }

    void SetHighQuality(bool highQuality)
    {
        if (highQuality)
        {
            Shader.DisableKeyword("NSWITCH_SIMPLE_DARKNESS");
        }
        else
        {
            Shader.EnableKeyword("NSWITCH_SIMPLE_DARKNESS");
        }

        if (lightCaster1 != null)
        {
            lightCaster1.gameObject.SetActive(highQuality);
        }

        if (lightCaster2 != null)
        {
            lightCaster2.gameObject.SetActive(highQuality);
        }
    }
   
    protected override int BlitShaderPass
    {
        get
        {
            // Pass 0 is used for gamma color space and pass 1 for linear.
            return QualitySettings.activeColorSpace != ColorSpace.Linear ? 0 : 1;
        }
    }

    protected override void SetupMaterial(Material material)
    {
        base.SetupMaterial(material);

        int size = lookupTexture.width;
        // Only the width is read, so the lookup texture is treated as a cube. A width of 16 gives
        // scale 15/16 = 0.9375 and offset 1/32 = 0.03125, which map the range 0 to 1 onto the
        // centers of the first and last texels.
        material.SetFloat(scaleName, (float)(size - 1) / size);
        material.SetFloat(offsetName, 1f / (2 * size));
        material.SetFloat(darknessFactorName, darknessFactor);
        material.SetFloat(lightColumnsFactorName, lightColumnsFactor);
        // The columns factor is also set as a global property, so other shaders can read it
        // without this material.
        Shader.SetGlobalFloat("_GLOBALLIGHTCOLUMNSFACTOR", lightColumnsFactor);
        material.SetTexture(lookupTextureName, lookupTexture);
        material.SetColor(lightColorName, lightColor);
    }
}
