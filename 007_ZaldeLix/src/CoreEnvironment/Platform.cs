/*
 * Reads hardware, OS and screen details from Unity, formatting memory and clock values through
 * UnitFormatter. PlatformIdentifier is computed once, in the static constructor, while every other
 * property queries Unity on each read.
 */
using System;
using UnityEngine;

namespace ZaldeLix.CoreEnvironment
{
	public static class Platform
	{
		private const string PLATFORM_IDENTIFIER_FORMAT = "[{0}]{1}";
        private const string PLATFORM_IDENTIFIER_POSTFIX = "";

		private static readonly string platformIdentifier;

		public static string PlatformIdentifier
		{
			get { return platformIdentifier; }
		}

		public static string DeviceIdentifier
		{
			get { return SystemInfo.deviceUniqueIdentifier; }
		}

		public static string OperatingSystem
		{
			get { return SystemInfo.operatingSystem; }
		}

		public static string SystemLanguage
		{
			get { return Application.systemLanguage.ToString (); }
		}

		public static string DeviceModel
		{
			get { return SystemInfo.deviceModel; }
		}

		/// <summary>
		/// systemMemorySize is in megabytes, e.g. 8192 becomes 8589934592 bytes and is shown as "8
		/// GB".
		/// </summary>
		public static string Ram
		{
			get { return UnitFormatter.Byte.FromMegaBytes (SystemInfo.systemMemorySize); }
		}

		/// <summary>
		/// Gives the processor type, then the core count and clock in brackets, e.g. 8 cores at
		/// 3600 MHz read "[8 x 3.6 GHz]" after the type.
		/// </summary>
		public static string Processor
		{
			get { return string.Format ("{0} [{1} x {2}]", SystemInfo.processorType, SystemInfo.processorCount, UnitFormatter.Hertz.FromMegaHertz (SystemInfo.processorFrequency)); }
		}

		public static string GraphicsDevice
		{
			get { return string.Format ("{0} [{1}]", SystemInfo.graphicsDeviceName, UnitFormatter.Byte.FromMegaBytes(SystemInfo.graphicsMemorySize)); }
		}

		public static string Resolution
		{
			get { return Screen.currentResolution.ToString (); }
		}

		public static string WindowSize
		{
			get { return string.Format ("{0} x {1}", Screen.width, Screen.height); }
		}

		/// <summary>
		/// Formats the platform enum name in brackets, followed by the postfix constant.
		/// </summary>
		static Platform ()
		{
			platformIdentifier = string.Format (PLATFORM_IDENTIFIER_FORMAT, Application.platform, PLATFORM_IDENTIFIER_POSTFIX);
		}
	}
}
