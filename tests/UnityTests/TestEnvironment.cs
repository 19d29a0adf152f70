using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using ZaldeLix.Persistence;

namespace UnityTests
{
    /// <summary>
    /// Points HOME (where settings and saves live) at a temp folder and starts a fresh
    /// PersistenceManager, as a new run of the game would; undone on Dispose.
    /// </summary>
    sealed class TempHome : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "home-" + Guid.NewGuid().ToString("N"));
        readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

        public TempHome()
        {
            Directory.CreateDirectory(Path.Combine(Root, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Restart();
        }

        // Drops the manager, so the next access re-reads settings and saves from disk.
        public static void Restart()
        {
            if (PersistenceManager.Instance != null)
                UnityEngine.Object.DestroyImmediate(PersistenceManager.Instance.gameObject);
        }

        public void Dispose()
        {
            Restart();
            Environment.SetEnvironmentVariable("HOME", oldHome);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Puts a folder in front of the stand-in's Resources roots (UNITY_STANDIN_ROOT), keeping the
    /// repository's own Resources folders; undone on Dispose.
    /// </summary>
    sealed class ExtraResourceRoot : IDisposable
    {
        readonly string oldRoot = Environment.GetEnvironmentVariable("UNITY_STANDIN_ROOT");

        public ExtraResourceRoot(string root)
        {
            string repo = AppContext.BaseDirectory;
            while (repo != null && !File.Exists(Path.Combine(repo, "Game.sln"))) repo = Path.GetDirectoryName(repo.TrimEnd('/', '\\'));
            Environment.SetEnvironmentVariable("UNITY_STANDIN_ROOT", root + Path.PathSeparator + (oldRoot ?? repo));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_STANDIN_ROOT", oldRoot);
        }
    }

    /// <summary>
    /// Unhooks AnalyticsManager's report of logged errors: reading its scene, player and settings
    /// context creates managers that a test did not set up, from whatever thread logged.
    /// </summary>
    static class NoErrorAnalytics
    {
        [ModuleInitializer]
        internal static void Unhook()
        {
            RuntimeHelpers.RunClassConstructor(typeof(AnalyticsManager).TypeHandle);
            MethodInfo report = typeof(AnalyticsManager).GetMethod("OnLogMessageReceived", BindingFlags.NonPublic | BindingFlags.Static);
            Application.logMessageReceived -= (Application.LogCallback)Delegate.CreateDelegate(typeof(Application.LogCallback), report);
        }
    }
}
