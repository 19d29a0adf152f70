// Stand-in for UnityEngine.Debug and UnityEngine.Logger (Unity engine): messages to the console (errors to stderr), draw calls are no-ops.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum LogOption { None, NoStacktrace }
	public enum StackTraceLogType { None, ScriptOnly, Full }

	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}
	public interface ILogger : ILogHandler
	{
		ILogHandler logHandler { get; set; }
		bool logEnabled { get; set; }
		LogType filterLogType { get; set; }
		bool IsLogTypeAllowed(LogType logType);
		void Log(LogType logType, object message);
		void Log(object message);
		void Log(string tag, object message);
		void LogWarning(string tag, object message);
		void LogError(string tag, object message);
		void LogException(Exception exception);
		void LogFormat(LogType logType, string format, params object[] args);
	}

	public partial class Logger : ILogger
	{
		public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
		public ILogHandler logHandler { get; set; }
		public bool logEnabled { get; set; } = true;
		public LogType filterLogType { get; set; } = LogType.Log;
		public bool IsLogTypeAllowed(LogType logType) => logEnabled && (logType == LogType.Exception || logType <= filterLogType);
		public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", message); }
		public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", message); }
		public void Log(object message) => Log(LogType.Log, message);
		public void Log(string tag, object message) => Log(LogType.Log, $"{tag}: {message}");
		public void LogWarning(string tag, object message) => Log(LogType.Warning, $"{tag}: {message}");
		public void LogError(string tag, object message) => Log(LogType.Error, $"{tag}: {message}");
		public void LogException(Exception exception) => LogException(exception, null);
		public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
		public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
		public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
	}

	sealed class ConsoleLogHandler : ILogHandler
	{
		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
			if (logType == LogType.Log) Console.Out.WriteLine(msg);
			else Console.Error.WriteLine((logType == LogType.Warning ? "Warning: " : logType + ": ") + msg);
			Application.RaiseLog(msg, logType == LogType.Log ? "" : Environment.StackTrace, logType);
		}
		public void LogException(Exception exception, Object context)
		{
			Console.Error.WriteLine("Exception: " + exception);
			Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}
	}

	public static partial class Debug
	{
		public static ILogger unityLogger { get; } = new Logger(new ConsoleLogHandler());
		public static ILogger logger => unityLogger;
		/// <summary>
		/// Settable here and true by default. Unity's Debug.isDebugBuild is read-only, and is true
		/// only in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get; set; } = true;
		public static bool developerConsoleVisible { get; set; }

		public static void Log(object message) => unityLogger.Log(LogType.Log, message);
		/// <summary>
		/// The context argument is dropped, both here and in the other context overloads below, so
		/// the handler always receives null. Unity passes the context on, and the Console uses it
		/// to highlight the object.
		/// </summary>
		public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
		public static void LogFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
		public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, format, args);
		public static void LogWarningFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, format, args);
		public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
		public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Error, format, args);
		public static void LogErrorFormat(Object context, string format, params object[] args) => unityLogger.LogFormat(LogType.Error, format, args);
		public static void LogException(Exception exception) => unityLogger.LogException(exception);
		public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception);
		public static void LogAssertion(object message) => unityLogger.Log(LogType.Assert, message);

		[Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition) { if (!condition) unityLogger.Log(LogType.Assert, "Assertion failed"); }
		[Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, object message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
		[Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, string message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
		[Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, object message, Object context) { if (!condition) unityLogger.Log(LogType.Assert, message); }
		[Conditional("UNITY_ASSERTIONS")] public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) unityLogger.LogFormat(LogType.Assert, format, args); }

		/// <summary>
		/// Does nothing here. Unity pauses the Editor at this call.
		/// </summary>
		public static void Break() { }
		public static void ClearDeveloperConsole() { }
		/// <summary>
		/// DrawLine and DrawRay draw nothing here. Unity draws these lines in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
	}
}
