/*
 * Pushes one world's settings into global shader properties and Unity's fog render settings. The
 * world value picks an entry of the collection at its enum value minus one. World.None selects
 * nothing, and each method that reads the settings returns early for it. Awake and Start each
 * apply the values and then copy them into the _prev fields, which IsDirty compares against the
 * current entry to tell whether any setting has changed since.
 */
using UnityEngine;

/// <summary>
/// Sets the global shader variables for use by the shaders.
/// </summary>
[ExecuteInEditMode]
public class SetGlobalShaderVariables : MonoBehaviour
{
    public World world;
    /// <summary>
    /// The array is indexed by the world's enum value minus one, so the entry for a world with
    /// value 1 sits at element 0.
    /// </summary>
    public GlobalShaderVariables[] globalShaderVariablesCollection;

    /// <summary>
    /// The _prev fields hold a snapshot of the last applied settings; SetPreviousValues fills them
    /// and IsDirty reads them.
    /// </summary>
    private Texture2D _prevBgTexture;
    private Texture2D _prevFogTexture;
    private bool _prevUseFog;
    private float _prevFogStart;
    private float _prevFogEnd;
    private float _prevFogStartAmount;
    private float _prevFogAmount;
    private float _prevBgScrollSpeed;
    private Vector4 _prevBgScaleOffset;
    private Color _prevGlowStartColor;
    private Color _prevGlowMiddleColor;
    private Color _prevGlowEndColor;
    private bool _prevCloudShadows;
    private Color _prevCloudShadowColor;
    private Texture2D _prevCloudShadowTexture;
    private Vector4 _prevCloudDirection;

    private void Awake()
    {
        if (world == World.None)
        {
            return;
        }

        // Applies the values here and again in Start, each time recording them as the new
        // snapshot.
        UpdateGlobalShaderVariables();
        SetPreviousValues();
    }

    private void Start()
    {
        if (world == World.None)
        {
            return;
        }

        UpdateGlobalShaderVariables();
        SetPreviousValues();
    }

    private GlobalShaderVariables Variables
    {
        get
        {
            if (world == World.None)
            {
                return null;
            }

            // For example, a world value of 2 reads element 1. If the array is shorter than the
            // world's index, this throws an index-out-of-range exception.
            return globalShaderVariablesCollection[(int)world - 1];
        }
    }

    private void UpdateGlobalShaderVariables()
    {
        if (world == World.None)
        {
            return;
        }

        if (Variables.bgTexture != null)
        {
            Shader.SetGlobalTexture("_BGTEX", Variables.bgTexture);
        }
        else
        {
            // A missing background texture is logged and the earlier global texture stays bound. A
            // missing fog texture is skipped without a message.
            Debug.LogError("No background texture defined, skipping.");
        }

        if (Variables.fogTexture != null)
        {
            Shader.SetGlobalTexture("_FOGTEX", Variables.fogTexture);
        }

        Shader.SetGlobalVector("_BGSCALEOFFSET", Variables.bgScaleOffset);
        Shader.SetGlobalFloat("_BGSCROLLSPEED", Variables.bgScrollSpeed);
        Shader.SetGlobalFloat("_FOGSTARTAMOUNT", Variables.fogStartAmount);
        Shader.SetGlobalFloat("_FOGAMOUNT", Variables.fogAmount);
        Shader.SetGlobalColor("_GLOWSTARTCOLOR", Variables.glowStartColor);
        Shader.SetGlobalColor("_GLOWMIDDLECOLOR", Variables.glowMiddleColor);
        Shader.SetGlobalColor("_GLOWENDCOLOR", Variables.glowEndColor);
        // Shaders receive the cloud flag as a float: 1 for on and 0 for off.
        Shader.SetGlobalFloat("_DOCLOUDS", Variables.cloudShadows ? 1 : 0);
        Shader.SetGlobalColor("_CLOUDCOLOR", Variables.cloudShadowColor);
        Shader.SetGlobalTexture("_CLOUDTEXTURE", Variables.cloudShadowTexture);
        Shader.SetGlobalVector("_CLOUDDIRECTION", Variables.cloudDirection);
        RenderSettings.fog = Variables.useFog;
        // Fog mode is forced to linear, so only the start and end distances below shape the fog.
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = Variables.fogStart;
        RenderSettings.fogEndDistance = Variables.fogEnd;
    }

    private void SetPreviousValues()
    {
        _prevBgTexture = Variables.bgTexture;
        _prevUseFog = Variables.useFog;
        _prevFogTexture = Variables.fogTexture;
        _prevFogStart = Variables.fogStart;
        _prevFogEnd = Variables.fogEnd;
        _prevFogStartAmount = Variables.fogStartAmount;
        _prevFogAmount = Variables.fogAmount;
        _prevBgScrollSpeed = Variables.bgScrollSpeed;
        _prevBgScaleOffset = Variables.bgScaleOffset;
        _prevGlowStartColor = Variables.glowStartColor;
        _prevGlowMiddleColor = Variables.glowMiddleColor;
        _prevGlowEndColor = Variables.glowEndColor;
        _prevCloudShadows = Variables.cloudShadows;
        _prevCloudShadowColor = Variables.cloudShadowColor;
        _prevCloudShadowTexture = Variables.cloudShadowTexture;
        _prevCloudDirection = Variables.cloudDirection;
    }

    private void Update()
    {
    }

    private bool IsDirty()
    {
        if (world == World.None)
        {
            return false;
        }

        // Returns true as soon as any single setting differs from its snapshot, including a
        // texture replaced by another one or set to null.
        if ((_prevBgTexture != Variables.bgTexture) ||
            (_prevUseFog != Variables.useFog) ||
            (_prevFogTexture != Variables.fogTexture) ||
            (_prevFogStart != Variables.fogStart) ||
            (_prevFogEnd != Variables.fogEnd) ||
            (_prevFogAmount != Variables.fogAmount) ||
            (_prevFogStartAmount != Variables.fogStartAmount) ||
            (_prevBgScrollSpeed != Variables.bgScrollSpeed) ||
            (_prevBgScaleOffset != Variables.bgScaleOffset) ||
            (_prevGlowStartColor != Variables.glowStartColor) ||
            (_prevGlowMiddleColor != Variables.glowMiddleColor) ||
            (_prevGlowEndColor != Variables.glowEndColor) ||
            (_prevCloudShadows != Variables.cloudShadows) ||
            (_prevCloudShadowColor != Variables.cloudShadowColor) ||
            (_prevCloudShadowTexture != Variables.cloudShadowTexture) ||
            (_prevCloudDirection != Variables.cloudDirection))
        {
            return true;
        }

        return false;
    }
}
