/*
 * Pairs two animation curves that give a camera shake's x and y screen-space offsets over time.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class CameraShake {
    [Tooltip("Screen space camera adjustment on the x axis over time")]
    public AnimationCurve xCurve;

    [Tooltip("Screen space camera adjustment on the y axis over time")]
    public AnimationCurve yCurve;

    public Vector2 Evaluate(float time) {
        return new Vector2(xCurve.Evaluate(time), yCurve.Evaluate(time));
    }
}
