/*
 * Keeps the device screen awake and records the native resolution. The physical screen height and
 * DPI are derived from that resolution, so both depend on InitializeMobile having run first.
 */
using UnityEngine;

public static class MobileManager
{
    public const string RETAIL_DEMO_METADATA_KEY = "RetailDemo";

    private const float TABLETSCREENHEIGHT = 4f;

    private static bool wasPausedOnFocusLost;

    private static float currentScale;

    public static bool IsTablet => false;

    public static float DPI => (float)Screen.height / PhysicalScreenHeight;

    public static Resolution NativeResolution { get; private set; }

    /// <summary>
    /// Example: a native height of 2000 at 400 dpi gives 5 units of physical height, and a
    /// Screen.height of 1000 then gives a DPI of 200.
    /// </summary>
    public static float PhysicalScreenHeight => (float)NativeResolution.height / Screen.dpi;

    public static ZaldeLix.Assets.AssetInitializationResult.AssetResultCode InitializeMobile()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        NativeResolution = Screen.currentResolution;
        currentScale = 1f;
        return ZaldeLix.Assets.AssetInitializationResult.AssetResultCode.Success;
    }
}
