/*
 * Serializable bundle of look settings edited in the inspector. It holds a background texture and
 * a blurred copy for fog, fog range and strength as 0..1 values, and background scale, offset and
 * scroll speed. It also holds optional cloud shadows with their texture, two-layer direction and
 * colour, and three glow colours from innermost to outermost. It carries data only and has no
 * behaviour of its own.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class GlobalShaderVariables
{
    public String name = "Name";
    [Tooltip("The background texture")]
    public Texture2D bgTexture;
    [Tooltip("Blurred version of background texture")]
    public Texture2D fogTexture;

    [Tooltip("Should fog be applied?")]
    public bool useFog = true;
    [Tooltip("Fog Start")]
    [Range(0, 1)] public float fogStart = 0;
    [Tooltip("Fog End")]
    [Range(0, 1)] public float fogEnd = 1;
    [Range(0, 1), Tooltip("Max intensity of fog")]
    public float fogAmount = 0.8f;
    [Tooltip("Start intensity of fog")]
    [Range(0, 1)] public float fogStartAmount = 0;

    [Tooltip("X = X scale, Y = Y scale, Z = X offset, W = Y offset")]
    public Vector4 bgScaleOffset = new Vector4(1, 1, 0, 0);
    [Tooltip("The speed at which the background scrolls")]
    public float bgScrollSpeed = 0;

    [Tooltip("Should cloud shadows be applied?")]
    public bool cloudShadows = false;
    [Tooltip("Texture of cloud shadows")]
    public Texture2D cloudShadowTexture;
    [Tooltip("The direction and speed of cloud shadows XY=layer1, ZW=layer2")]
    public Vector4 cloudDirection;

    [Tooltip("The color of the innermost glow")]
    public Color glowStartColor = Color.white;
    [Tooltip("The color of the middle glow")]
    public Color glowMiddleColor = new Color(1, 0.6f, 0);
    [Tooltip("The color of the outermost glow")]
    public Color glowEndColor = Color.red;
    [Tooltip("The color of cloud shadows")]
    public Color cloudShadowColor = Color.black;
}
