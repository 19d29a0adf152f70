/*
 * Exposes the project log level, read on each access from a ValueStore keyed
 * "LogSettings.LogLevel" over the resources storage named "Storage".
 */
using System.Diagnostics;
using ZaldeLix.Persistence;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZaldeLix.ProjectSettings
{
    public static class LogSettings
    {
        private static readonly ValueStore<LogLevel> logLevelStore = new ValueStore<LogLevel>("LogSettings.LogLevel", LogLevel.Debug, ResourcesStorage.GetStorage("Storage"));
        private static readonly ValueStore<bool> loggingEnabledStore = new ValueStore<bool>("LogSettings.LoggingEnabled", ResourcesStorage.GetStorage("Storage"));

        /// <summary>
        /// Same symbol that BedLog's Conditional attributes require.
        /// </summary>
        public static string LogDefine = "LOGGING";
        public static LogLevel LogLevel => logLevelStore.Value;
    }
}
