/*
 * Holds inspector options for screenshots: framing zoom-out, UI, vignette and foreground
 * visibility, and a resolution multiplier.
 */
using UnityEngine;

public sealed class ScreenshotCreator : MonoBehaviour
{
    [Tooltip("Zoom out slightly while taking screenshot")] public bool framingHelper = false;
    public bool showUI = false;
    public bool showVignette = false;
    public bool showForeground = false;

    public int resolutionMultiplier = 4;
}
