/*
 * Interpolation target for the screenshot slide. T moves the current screenshot left by T
 * container widths and brings the next one in from the right. With a width of 800 and T 0.5, they
 * sit at x −400 and 400.
 */
using UnityEngine;

public class ScreenshotPurchaseScreenInterpolatee : MonoBehaviour, ITInterpolatee
{
    [SerializeField]
    private RectTransform screenshotContainer;
    [SerializeField]
    private RectTransform currentScreenshot;
    [SerializeField]
    private RectTransform nextScreenshot;

    private float t;
    public float T
    {
        get { return t; }
        set
        {
            float screenshotWidth = screenshotContainer.sizeDelta.x;
            float currentXPosition = -screenshotWidth * value;
            currentScreenshot.localPosition = currentScreenshot.localPosition.ReplaceX(currentXPosition);

            float nextXPosition = screenshotWidth * (1f - value);
            nextScreenshot.localPosition = nextScreenshot.localPosition.ReplaceX(nextXPosition);

            t = value;
        }
    }
}
