// Stand-in for UnityEngine.Screen, Resolution and QualitySettings (Unity engine): a window size that a setting can change; nothing is shown.
namespace UnityEngine
{
	public partial struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
	}

	public static partial class Screen
	{
		static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width => current.width;
		public static int height => current.height;
		/// <summary>
		/// Always the full screen here, unlike Unity, which can inset it for notches and rounded
		/// corners.
		/// </summary>
		public static Rect safeArea => new Rect(0f, 0f, width, height);
		/// <summary>Unity answers 0 when the display's density is unknown.</summary>
		public static float dpi => 0f;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Resolution currentResolution => current;
		/// <summary>
		/// Only the current size here, while Unity lists every mode the display supports.
		/// </summary>
		public static Resolution[] resolutions => new[] { current };

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			current.width = width;
			current.height = height;
			fullScreen = fullscreen;
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			SetResolution(width, height, fullscreen);
			current.refreshRate = preferredRefreshRate;
		}
	}

	public static partial class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static partial class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int maxQueuedFrames { get; set; } = 2;
		public static int masterTextureLimit { get; set; }
		public static ColorSpace activeColorSpace => ColorSpace.Gamma;
	}
}
