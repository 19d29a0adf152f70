/*
 * Sends log messages to Unity's console through Debug.Log, Debug.LogWarning or Debug.LogError.
 * Each message is prefixed with a bracketed source name, and any message whose level is above the
 * current threshold is dropped. The public extension overloads take either a message string, with
 * the source taken from the calling file, or any object as the source. They all pass their
 * arguments into one private Log, which filters and formats. Because each public overload is
 * Conditional("LOGGING"), calls to them are removed at compile time unless the caller defines that
 * symbol.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using ZaldeLix.ProjectSettings;
using ZaldeLix.Utility;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace ZaldeLix
{
    public static class BedLog
    {
        /// <summary>
        /// Stored as delegates so the private Log can take the Unity output method as a parameter,
        /// together with the formatted text and an optional context object.
        /// </summary>
        private static readonly Action<object, Object> logDelegate = Debug.Log;
        private static readonly Action<object, Object> logWarningDelegate = Debug.LogWarning;
        private static readonly Action<object, Object> logErrorDelegate = Debug.LogError;

        /// <summary>
        /// Stays null when the argument is absent or does not parse, so CurrentLogLevel falls
        /// through to LogSettings.
        /// </summary>
        private static readonly LogLevel? commandLineOverrideLogLevel;
        
        static BedLog()
        {
            string commandLineLogLevel = default;
            // The parse ignores case, so "-LogLevel verbose" sets the override to
            // LogLevel.Verbose.
            if (CommandLineArgumentUtility.TryGetValueAfterArgument("-LogLevel", out commandLineLogLevel) && 
                Enum.TryParse(commandLineLogLevel, true, out LogLevel parsedCommandLineLogLevel))
            {
                commandLineOverrideLogLevel = parsedCommandLineLogLevel;
            }
        }
        
        /// <summary>
        /// Read on every log call rather than cached. The command-line override wins, then
        /// LogSettings.LogLevel, and Debug is used if reading the settings throws.
        /// </summary>
        public static LogLevel CurrentLogLevel
        {
            get
            {
                if (commandLineOverrideLogLevel.HasValue)
                {
                    return commandLineOverrideLogLevel.Value;
                }

                try
                {
                    return LogSettings.LogLevel;
                }
                catch
                {
                    // May still be during InitializeOnLoad, in which case, bump to log level debug against all odds.
                    return LogLevel.Debug;
                }
            }
        }

        /// <summary>
        /// CallerFilePath supplies the source, reduced to the file name without extension, so a
        /// call from "src/Player.cs" is tagged "[Player]".
        /// </summary>
        [Conditional("LOGGING")]
        public static void Log(this string msg, [CallerFilePath] string filePath = null)
        {
            Log(Path.GetFileNameWithoutExtension(filePath), msg, LogLevel.Debug, null, logDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void Log(this string msg, LogLevel logLevel, [CallerFilePath] string filePath = null)
        {
            Log(Path.GetFileNameWithoutExtension(filePath), msg, logLevel, null, logDelegate);
        }
        
        /// <summary>
        /// The warning and error overloads that take no level log at Debug, so they are suppressed
        /// when the threshold is Release.
        /// </summary>
        [Conditional("LOGGING")]
        public static void LogWarning(this string msg, [CallerFilePath] string filePath = null)
        {
            Log(Path.GetFileNameWithoutExtension(filePath), msg, LogLevel.Debug, null, logWarningDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void LogError(this string msg, [CallerFilePath] string filePath = null)
        {
            Log(Path.GetFileNameWithoutExtension(filePath), msg, LogLevel.Debug, null, logErrorDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void LogError(this string msg, LogLevel logLevel, [CallerFilePath] string filePath = null)
        {
            Log(Path.GetFileNameWithoutExtension(filePath), msg, logLevel, null, logErrorDelegate);
        }
        
        /// <summary>
        /// Here sourceName can be any object, and its ToString() result appears inside the
        /// brackets.
        /// </summary>
        [Conditional("LOGGING")]
        public static void Log(this object sourceName, object msg, LogLevel logLevel, Object context)
        {
            Log(sourceName, msg, logLevel, context, logDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void LogError(this object sourceName, object msg, LogLevel logLevel, Object context)
        {
            Log(sourceName, msg, logLevel, context, logErrorDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void Log(this object sourceName, object msg, Object context)
        {
            Log(sourceName, msg, LogLevel.Debug, context, logDelegate);
        }

        [Conditional("LOGGING")]
        public static void LogError(this object sourceName, object msg, Object context)
        {
            Log(sourceName, msg, LogLevel.Debug, context, logErrorDelegate);
        }

        [Conditional("LOGGING")]
        public static void Log(this object sourceName, object msg, LogLevel logLevel)
        {
            Log(sourceName, msg, logLevel, null, logDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void LogError(this object sourceName, object msg, LogLevel logLevel)
        {
            Log(sourceName, msg, logLevel, null, logErrorDelegate);
        }

        [Conditional("LOGGING")]
        public static void Log(this object sourceName, object msg)
        {
            Log(sourceName, msg, LogLevel.Debug, null, logDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void LogWarning(this object sourceName, object msg)
        {
            Log(sourceName, msg, LogLevel.Debug, null, logWarningDelegate);
        }
        
        [Conditional("LOGGING")]
        public static void LogError(this object sourceName, object msg)
        {
            Log(sourceName, msg, LogLevel.Debug, null, logErrorDelegate);
        }

        /// <summary>
        /// Filtering relies on the enum's numeric order: a message passes when its level is at or
        /// below the threshold. With a Debug (10) threshold, a Verbose (20) message returns here,
        /// while Release (0) and Debug messages are printed.
        /// </summary>
        private static void Log(object sourceName, object message, LogLevel logLevel, Object context, Action<object, Object> logMethod)
        {
            if (logLevel > CurrentLogLevel)
            {
                return;
            }

            // A null sourceName or message interpolates as empty text, giving for example "[]
            // text".
            var formattedMessage = $"[{sourceName}] {message}";
            logMethod(formattedMessage, context);
        }
    }
}
