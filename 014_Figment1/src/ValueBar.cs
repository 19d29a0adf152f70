/*
 * Draws a fill bar with IMGUI: a background rectangle, then a foreground rectangle shrunk from one
 * side in proportion to Value. Colours are baked into 1×1 textures in Awake, so changing them
 * later has no visible effect.
 */
using System;
using UnityEngine;

public sealed class ValueBar : MonoBehaviour
{
    public enum FillDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom
    }

    public Rect rect;
    public FillDirection fillDirection;
    
    public Color backgroundColor;
    public Color foregroundColor;
    
    private Texture2D background;
    private Texture2D foreGround;

    [Range(0, 1)] public float value;

    public float Value
    {
        get { return value; }
        set
        {
            // The setter clamps to 0..1; writing the public field directly bypasses it.
            this.value = Mathf.Clamp01(value);
        }
    }

    private void Awake()
    {
        background = new Texture2D(1, 1, TextureFormat.RGB24, false, true);
        background.SetPixel(0, 0, backgroundColor);
        background.Apply(updateMipmaps: false, makeNoLongerReadable: true);

        foreGround = new Texture2D(1, 1, TextureFormat.RGB24, false, true);
        foreGround.SetPixel(0, 0, foregroundColor);
        foreGround.Apply(updateMipmaps: false, makeNoLongerReadable: true);
    }

    private void OnGUI()
    {
        GUI.DrawTexture(rect, background, ScaleMode.StretchToFill);
        var r = rect;
        switch (fillDirection)
        {
            case FillDirection.LeftToRight:
                // Example: rect x 10, width 100, Value 0.25 gives xMax 110 − 75 = 35, a 25-wide
                // fill from the left.
                r.xMax = rect.xMax - r.width * (1f - Value);
                break;
            case FillDirection.RightToLeft:
                r.xMin = rect.xMin + r.width * (1f - Value);
                break;
            case FillDirection.BottomToTop:
                // GUI y grows downward, so raising yMin keeps the bottom part filled.
                r.yMin = rect.yMin + r.height * (1f - Value);
                break;
            case FillDirection.TopToBottom:
                r.yMax = rect.yMax - r.height * (1f - Value);
                break;
        }
        GUI.DrawTexture(r, foreGround, ScaleMode.StretchToFill);
    }
}
