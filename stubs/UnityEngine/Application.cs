// Stand-in for UnityEngine.Application (Unity engine): paths under the folder named by UNITY_STANDIN_DATA, product info, log events, Quit.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }
	public enum ApplicationSandboxType { Unknown, NotSandboxed, Sandboxed, SandboxBroken }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;
		public static event Func<bool> wantsToQuit;
		public static event Action<bool> focusChanged;
		public static event LowMemoryCallback lowMemory;
		public static event Action<string> deepLinkActivated;

		[ThreadStatic] static bool s_InLogEvent;
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (s_InLogEvent) return;
			s_InLogEvent = true;
			try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); logMessageReceived?.Invoke(condition, stackTrace, type); }
			finally { s_InLogEvent = false; }
		}

		// Root of all stand-in paths: $UNITY_STANDIN_DATA, else <local app data>/UnityStandIn.
		static string Root => Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA") is string s && s.Length > 0 ? s
			: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "UnityStandIn");
		/// <summary>
		/// Every path is built under Root with backslashes turned to forward slashes, and its
		/// folder is created on each read; Unity picks its folders by platform instead.
		/// </summary>
		static string Dir(params string[] parts) { var p = Path.Combine(Root, Path.Combine(parts)); Directory.CreateDirectory(p); return p.Replace('\\', '/'); }
		static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string s && s.Length > 0 ? s : fallback;

		public static string persistentDataPath => Dir("persistent", companyName, productName);
		public static string temporaryCachePath => Dir("cache", companyName, productName);
		public static string dataPath => Dir("Data");
		public static string streamingAssetsPath => Dir("Data", "StreamingAssets");
		public static string consoleLogPath => Path.Combine(Dir("logs"), "Player.log");
		public static string absoluteURL => "";

		public static string productName => Env("UNITY_STANDIN_PRODUCT", "Game");
		public static string companyName => Env("UNITY_STANDIN_COMPANY", "DefaultCompany");
		public static string version => Env("UNITY_STANDIN_VERSION", "1.0");
		public static string identifier => "com." + companyName + "." + productName;
		/// <summary>
		/// A fixed string here, whatever runs the code; Unity reports the engine version that is
		/// running.
		/// </summary>
		public static string unityVersion => "2021.3.0f1";
		public static string buildGUID => "";
		public static string cloudProjectId => "";
		public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isShowingSplashScreen => false;
		/// <summary>
		/// Always true here; Unity gives true only when the player was started in batch mode.
		/// </summary>
		public static bool isBatchMode => true;
		public static bool isMobilePlatform => false;
		public static bool isConsolePlatform => false;
		public static bool isFocused { get; private set; } = true;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
		public static ApplicationSandboxType sandboxType => ApplicationSandboxType.NotSandboxed;
		public static bool runInBackground { get; set; } = true;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		/// <summary>
		/// A fixed answer and an ignored setter here; Unity keeps a stack trace setting for each
		/// log type.
		/// </summary>
		public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
		public static SystemLanguage systemLanguage
		{
			get
			{
				var c = System.Globalization.CultureInfo.CurrentUICulture;
				if (c.Name == "zh-TW" || c.Name == "zh-HK" || c.Name.StartsWith("zh-Hant")) return SystemLanguage.ChineseTraditional;
				if (c.TwoLetterISOLanguageName == "zh") return SystemLanguage.ChineseSimplified;
				foreach (SystemLanguage l in Enum.GetValues(typeof(SystemLanguage)))
					if (string.Equals(l.ToString(), c.EnglishName.Split(' ')[0], StringComparison.OrdinalIgnoreCase)) return l;
				return c.TwoLetterISOLanguageName == "iv" ? SystemLanguage.English : SystemLanguage.Unknown;
			}
		}
		public static NetworkReachability internetReachability =>
			System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

		/// <summary>
		/// Only writes a log line here; Unity hands the URL to the operating system to open.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
		public static void Quit() => Quit(0);
		public static void Quit(int exitCode)
		{
			if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
			ExitCode = exitCode;
			PlayerLoopRunner.Quit();
			quitting?.Invoke();
		}
		// Exit code passed to the last Quit call (for the host).
		public static int ExitCode { get; private set; }
		internal static void SetFocus(bool focus) { isFocused = focus; focusChanged?.Invoke(focus); }
		internal static void RaiseLowMemory() => lowMemory?.Invoke();
		internal static void RaiseDeepLink(string url) => deepLinkActivated?.Invoke(url);
		/// <summary>
		/// True for any level here; Unity checks whether the level can be loaded.
		/// </summary>
		public static bool CanStreamedLevelBeLoaded(string levelName) => true;
		public static bool CanStreamedLevelBeLoaded(int levelIndex) => true;
		public static bool HasProLicense() => false;
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
	}
}
