using InControl;
using UnityEngine;

/// <summary>
/// Placement of touch controls: keeps them inside the screen's safe area and mirrors their anchors.
/// </summary>
public static class TouchUtility
{
    /// <summary>
    /// Moves an offset from its anchor inward by the unsafe border on the anchor's sides, in the
    /// offset's own unit.
    /// </summary>
    public static Vector2 GetSafeAreaOffset(Vector2 offset, TouchUnitType unitType, TouchControlAnchor anchor)
    {
        Rect safeArea = Screen.safeArea;
        Vector2 inset = Vector2.zero;
        string name = anchor.ToString();
        if (name.EndsWith("Left")) inset.x = safeArea.xMin;
        else if (name.EndsWith("Right")) inset.x = safeArea.xMax - Screen.width;
        if (name.StartsWith("Top")) inset.y = safeArea.yMax - Screen.height;
        else if (name.StartsWith("Bottom")) inset.y = safeArea.yMin;

        if (unitType == TouchUnitType.Percent)
        {
            inset.x *= 100f / Mathf.Max(1, Screen.width);
            inset.y *= 100f / Mathf.Max(1, Screen.height);
        }
        return offset + inset;
    }

    /// <summary>
    /// The anchor on the other side of the screen: left and right swap, the vertical side stays.
    /// </summary>
    public static TouchControlAnchor GetMirroredAnchor(TouchControlAnchor anchor)
    {
        string name = anchor.ToString();
        if (name.EndsWith("Left")) name = name.Substring(0, name.Length - 4) + "Right";
        else if (name.EndsWith("Right")) name = name.Substring(0, name.Length - 5) + "Left";
        return (TouchControlAnchor)System.Enum.Parse(typeof(TouchControlAnchor), name);
    }
}
