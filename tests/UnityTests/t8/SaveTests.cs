using System;
using System.Threading;
using UnityEngine;
using Xunit;
using ZaldeLix.Async;
using ZaldeLix.State;

namespace UnityTests.T8
{
    [Collection("t8")]
    public class SaveTests
    {
        static bool RunUntil(Func<bool> done, int frames = 400)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                PlayerLoopRunner.RunFrame(0.02f);
                Thread.Sleep(2);
            }
            return done();
        }

        [Fact]
        public void Probe()
        {
            using var home = new TempHome();
            GameObject player = Player.Create();
            player.AddComponent<PlayerAppearance>();
            player.AddComponent<PlayerHealth>();
            player.AddComponent<CapsuleCollider>();
            var camera = new GameObject("Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraController>();
            PlayerManager.EnsureExistence();
            UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<PlayerManager>().gameObject);
            PlayerManager.EnsureExistence();
            Assert.NotNull(TimeManager.Instance);
            ActivatableManager.Instance.Propagate();
            InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_03);
            SaveManager save = SaveManager.Instance;
            Assert.True(SaveManager.IsGameInitializedAndRunning);
            bool written = false;
            SaveManager.OnDiskWrite += s => written |= s == SaveManager.WriteState.WriteComplete;
            RunUntil(() => written, 300);
            Assert.True(false, $"{SaveManager.MemoryState} {SaveManager.BinaryMemoryState} {SaveManager.DiskState} g={save.GetSaveChunk(SaveChunkId.Global)?.MemoryStream.Length} r={save.GetSaveChunk(SaveChunkId.RestartScene)?.MemoryStream.Length} w={written} f={Time.frameCount} {string.Join(",", System.IO.Directory.GetFiles(home.Root, "*", System.IO.SearchOption.AllDirectories))}");
        }
    }
}
