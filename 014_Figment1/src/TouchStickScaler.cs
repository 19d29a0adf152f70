/*
 * Adds knob-range scaling for a touch stick to TouchControlScaler, recording the stick's knob
 * range and active area when the control is created.
 */
using UnityEngine;
using InControl;

[RequireComponent(typeof(TouchStickControl))]
public class TouchStickScaler : TouchControlScaler
{
    private Rect referenceActiveArea;
    private float referenceKnobRange;

    protected override void InitializeInternal()
    {
        var stickControl = (TouchStickControl)touchControl.Control;
        referenceActiveArea = stickControl.ActiveArea;
        referenceKnobRange = stickControl.knobRange;
    }

    /// <summary>
    /// Scales from the recorded range, so factors do not compound: range 50 at factor 0.8 gives 40.
    /// </summary>
    protected override void UpdateScalesInternal(float scaleFactor)
    {
        ((TouchStickControl)touchControl.Control).knobRange = referenceKnobRange * scaleFactor;
    }
}
