using System;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Glow switch on the main global volume; the glow itself is drawn by the GlowCamera, which
/// GraphicsConfigurationController turns on and off together with these settings.
/// </summary>
[Serializable]
public sealed class FigmentPostGlow : PostProcessEffectSettings
{
}
