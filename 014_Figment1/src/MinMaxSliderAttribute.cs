using UnityEngine;

/// <summary>
/// Shows a Vector2 field as a range slider: x is the lower and y the upper end, both within
/// [Min, Max].
/// </summary>
public sealed class MinMaxSliderAttribute : PropertyAttribute
{
    public float Min { get; }
    public float Max { get; }

    public MinMaxSliderAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
