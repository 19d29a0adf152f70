// Stand-in for UnityEngine.SystemInfo (Unity engine): facts about this machine from .NET; no graphics device.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }
	public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }
	namespace Rendering { public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 } }

	public static partial class SystemInfo
	{
		public const string unsupportedIdentifier = "n/a";
		/// <summary>
		/// This stub returns the text of the first machine-id file it finds, or else a lowercase
		/// hex SHA-1 of the machine name joined to the user name; Unity takes the identifier from
		/// the platform.
		/// </summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
					try { if (System.IO.File.Exists(f)) return System.IO.File.ReadAllText(f).Trim(); } catch { }
				using var sha = System.Security.Cryptography.SHA1.Create();
				return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName))).Replace("-", "").ToLowerInvariant();
			}
		}
		public static string deviceName => Environment.MachineName;
		public static string deviceModel => RuntimeInformation.OSArchitecture + " PC";
		public static DeviceType deviceType => DeviceType.Desktop;
		/// <summary>Image effects need a GPU; there is none here.</summary>
		public static bool supportsImageEffects => false;
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static OperatingSystemFamily operatingSystemFamily => OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
		public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
		public static int processorCount => Environment.ProcessorCount;
		/// <summary>
		/// This stub always gives 0; Unity reports the processor frequency in MHz.
		/// </summary>
		public static int processorFrequency => 0;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVendor => "";
		public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
		public static int graphicsDeviceID => 0;
		public static int graphicsDeviceVendorID => 0;
		public static int graphicsMemorySize => 0;
		public static int graphicsShaderLevel => 0;
		public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
		public static bool graphicsMultiThreaded => false;
		public static int maxTextureSize => 16384;
		public static bool supportsVibration => false;
		public static bool supportsGyroscope => false;
		public static bool supportsAccelerometer => false;
		public static bool supportsLocationService => false;
		public static bool supportsInstancing => false;
		public static bool supportsComputeShaders => false;
		/// <summary>
		/// This stub always gives false; Unity gives true when an audio device is present.
		/// </summary>
		public static bool supportsAudio => false;
		public static float batteryLevel => -1f;
		public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
	}
}
