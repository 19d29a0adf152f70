using System;
using System.IO;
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
        public readonly string Root = Path.Combine(Path.GetTempPath(), "t8-" + Guid.NewGuid().ToString("N"));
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
}
