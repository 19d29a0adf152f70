using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace UnityTests.Example
{
    /// <summary>
    /// The Unity player example (examples/UnityPlayer) boots the game from its start: the
    /// initializers run, the boot scene warms up the managers, and quitting writes the settings.
    /// HOME and the stand-in's data folder point at a fresh temp folder.
    /// </summary>
    public class UnityPlayerTests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        private readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly string oldData = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
        private readonly string oldRemote = Environment.GetEnvironmentVariable("UNITY_STANDIN_REMOTE_SETTINGS");

        public UnityPlayerTests()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(home, "data"));
            // The launcher's server is on this machine (nothing listens there).
            Directory.CreateDirectory(home);
            File.WriteAllText(Path.Combine(home, "remote.json"), "{\"brivono-launcher-path\":\"http://127.0.0.1:9/v2\"}");
            Environment.SetEnvironmentVariable("UNITY_STANDIN_REMOTE_SETTINGS", Path.Combine(home, "remote.json"));
            PlayerLoopRunner.Reset();
        }

        public void Dispose()
        {
            PlayerLoopRunner.Reset();
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", oldData);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_REMOTE_SETTINGS", oldRemote);
            Directory.Delete(home, true);
        }

        [Fact]
        public void BootCreatesTheManagersAndWritesTheConfiguration()
        {
            Assert.Equal(30, UnityPlayer.Run(30));

            Assert.NotNull(UnityEngine.Object.FindObjectOfType<SceneManager>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ScreenFadeManager>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<PersistentUIManager>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<SaveManager>());
            Assert.NotNull(GameObject.Find("Managers (Persistent)"));

            var config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games",
                ZaldeLix.Versioning.Version.ProductName, "Local.ini");
            Assert.True(File.Exists(config), config);
        }
    }
}
