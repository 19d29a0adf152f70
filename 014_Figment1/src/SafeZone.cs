/*
 * Shrinks a UI rect inward from the screen edges to keep content inside an overscan safe zone.
 * `Start` checks that the object has a `RectTransform`, applies the saved overscan setting, and
 * reapplies it whenever the setting changes. One overload takes a percentage margin and applies it
 * equally on all sides. The other converts a pixel rectangle into normalized anchors. Both clamp
 * their results.
 */
using UnityEngine;
using UnityEngine.UI;
using ZaldeLix.Utility;

/// <summary>
/// Adapts the size of a safe zone with the overscan setting
/// </summary>
public sealed class SafeZone : MonoBehaviour
{
    [ReadOnly] public float currentSize;

    private const float MAX_OVERSCAN = 0.25f;
    private const float MIN_OVERSCAN = 0.03f;

    private RectTransform rectTransform;
    public CanvasGroup safeZoneVisualizer;
    public Rect testSafeArea;
    private bool plus = false;

    private void Start()
    {
        rectTransform = (transform as RectTransform);
        
        // `as` yields null on a non-UI transform, so the component disables itself instead of
        // failing later.
        if (rectTransform == null)
        {
            Debug.LogError("SafeZone is on a non-UI element");
            gameObject.SetActive(false);
            return;
        }

        SaveManager.Configuration.OverscanSafeZone.OnValueChanged += SetSize;

        SetSize(SaveManager.Configuration.OverscanSafeZone);
    }
    
    /// <summary>
    /// Divides pixel positions by the screen size to get normalized anchors, then clamps each to
    /// between 0.03 and 0.97. For example, on a 1920x1080 screen, a rect at (96, 54) sized 1728x972
    /// gives anchors of 0.05 to 0.95.
    /// </summary>
    private void SetSize(Rect zoneSize)
    {
        var width = Screen.width;
        var height = Screen.height;
        var anchorMin = new Vector2(
            (zoneSize.x/width),
            (zoneSize.y/height));
        var anchorMax = new Vector2(
            (anchorMin.x + zoneSize.width/width),
            (anchorMin.y + zoneSize.height/height));
        
        rectTransform.anchorMin = new Vector2(
            Mathf.Clamp(anchorMin.x, MIN_OVERSCAN, 1 - MIN_OVERSCAN),
            Mathf.Clamp(anchorMin.y, MIN_OVERSCAN, 1 - MIN_OVERSCAN));
        rectTransform.anchorMax = new Vector2(
            Mathf.Clamp(anchorMax.x, MIN_OVERSCAN, 1 - MIN_OVERSCAN),
            Mathf.Clamp(anchorMax.y, MIN_OVERSCAN, 1 - MIN_OVERSCAN));
    }

    private void SetSize(float zoneSize)
    {
        // The setting is a percentage. For example, 10 becomes 0.1, giving anchors of 0.1 to 0.9,
        // while 50 clamps to 0.25, giving anchors of 0.25 to 0.75.
        zoneSize /= 100;
        zoneSize = Mathf.Clamp(zoneSize, MIN_OVERSCAN, MAX_OVERSCAN);
        currentSize = zoneSize;
        rectTransform.anchorMin = Vector2Utility.one * zoneSize;
        rectTransform.anchorMax = Vector2Utility.one * (1 - zoneSize);
    }
}
