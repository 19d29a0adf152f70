/*
 * Builds save files in memory, stores them through the persistence layer, and checks what
 * SaveManager reads back, upgrades, replaces or rejects, and what it then writes to disk. The disk
 * tests share one order of calls: a TempHome opened with using, a scene from Player, a file from
 * SaveFile, the store's single header, ReadFromDisk, then WriteToDiskAsync and a reread of the
 * stored chunks through ReadChunksToMaps. The other tests round-trip one component's or manager's
 * state through MemoryStreamStateWriter and MemoryStreamStateReader and check a value that must
 * survive.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZaldeLix.Async;
using ZaldeLix.Persistence;
using ZaldeLix.State;

namespace UnityTests.Game
{
    /// <summary>
    /// SaveManager's disk side: a save on disk is read into chunks (upgraded by SaveUpgrader on
    /// the way), the global chunk loads into the managers through their IReader states, and
    /// writing back to disk keeps the upgraded chunks.
    /// </summary>
    [Collection("game")]
    public class SaveTests
    {
        // A save as SaveManager lays it out: chunk count, then the chunks.
        static MemoryStream SaveFile(params SaveChunk[] chunks)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The layout is a four-byte chunk count, then each chunk's own Write output in
            // argument order; passing the same chunk twice gives two chunks with one id, as a
            // later test does.
            writer.Write(chunks.Length);
            foreach (SaveChunk chunk in chunks) chunk.Write(writer);
            // Rewound so the caller reads the file from its first byte rather than from its end.
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void JumpTarget_LandedOn_IsSavedAsReached()
        {
            // Reaching the point is the only step before GetState, so the first Boolean in the
            // written state must record it as reached.
            var target = new GameObject("JumpTarget").AddComponent<JumpTarget>();
            target.OnPointReachedCallback();
            var writer = new MemoryStreamStateWriter();
            target.GetState(writer);

            Assert.True(new MemoryStreamStateReader(writer.ToArray()).ReadBoolean());
            Object.DestroyImmediate(target.gameObject);
        }

        [Fact]
        public void GameState_LoadsFromDisk_WithAnOldChunkUpgraded_AndWritesBack()
        {
            using var home = new TempHome();
            Player.Create();
            InventoryManager.Instance.AddInventoryItem(InventoryItemType.BATTERY_03);
            // Cleared first so that progress left by an earlier test cannot satisfy the assertion
            // on achievement 2.
            AchievementManager.Instance.ClearState();
            AchievementManager.Instance.SetProgress(2, 4);

            // The global chunk, written by the managers as SaveManager.SaveGlobal does.
            var global = new SaveChunk(SaveChunkId.Global, SaveUpgrader.CURRENT_VERSION);
            MemoryStream data = global.GetWriteMemoryStream();
            IWriter writer = new MemoryStreamStateWriter(data);
            InventoryManager.Instance.GetState(writer);
            // SetLimit takes an id, a start offset and a length: the inventory fills the stream
            // from 0 to the current Position, and the achievements begin where it ended, so their
            // length is Position minus start.
            global.SetLimit(Identifier.GlobalInventory, 0, data.Position);
            long start = data.Position;
            AchievementManager.Instance.GetState(writer);
            global.SetLimit(Identifier.GlobalAchievements, start, data.Position - start);
            // A level chunk from before version 7: relay 2417 stands at index 1 (its renderer 5032
            // was saved off).
            var level = new SaveChunk(SaveChunkId.Level1, 6);
            data = level.GetWriteMemoryStream();
            // The two bytes 1 and 0 are the whole level chunk body, and the limit for id 2417
            // covers exactly offsets 0 and 1.
            data.Write(new byte[] { 1, 0 }, 0, 2);
            level.SetLimit(2417, 0, 2);
            SaveData disk = PersistenceManager.SaveData.WaitResult();
            // The two-chunk file, global then level, replaces whatever save the store holds.
            Assert.True(disk.SaveOverwriteAsync(SaveFile(global, level)).WaitResult());
            // Single fails the test unless the store lists exactly one header.
            SaveDataHeader header = System.Linq.Enumerable.Single(disk.GetHeadersAsync().WaitResult());
            // Both managers are emptied so the item and the progress checked below can only come
            // from the file.
            InventoryManager.Instance.ClearState();
            AchievementManager.Instance.ClearState();

            SaveManager save = SaveManager.Instance;
            // ReadFromDisk splits the file into chunks and upgrades them; LoadGlobal then feeds
            // the global chunk to the managers, so it must come after the read.
            Assert.True(save.ReadFromDisk(header).WaitResult());
            save.LoadGlobal();

            Assert.True(save.HasLoadedGlobal);
            Assert.NotNull(InventoryManager.Instance.TryGetInventoryItemInWorld(InventoryItemType.BATTERY_03));
            Assert.Equal(4, AchievementManager.Instance.storage.GetAchievementInstance(2).Progress);
            // The level chunk saved as version 6 must now report version 7, with the range for id
            // 5032 reading true and that for 5031 reading false.
            SaveChunk upgraded = save.GetSaveChunk(SaveChunkId.Level1);
            Assert.Equal(7, upgraded.Version);
            Assert.True(SaveVersion6Utility.GetReader(upgraded, 5032).ReadBoolean());
            Assert.False(SaveVersion6Utility.GetReader(upgraded, 5031).ReadBoolean());

            // The stored file is reread after writing, so the upgrade is shown to reach the disk
            // and not only memory.
            Assert.True(save.WriteToDiskAsync().WaitResult());
            var chunks = new System.Collections.Generic.Dictionary<int, SaveChunk>();
            // The second map, for binary data chunks, is not inspected here.
            SaveManager.ReadChunksToMaps(disk.LoadAsync(header.Identifier).WaitResult(), chunks, new System.Collections.Generic.Dictionary<int, BinaryDataSaveChunk>());
            // Keys are chunk ids cast to sbyte and widened to int, the form the dictionary is
            // indexed by.
            Assert.Equal(7, chunks[(sbyte)SaveChunkId.Level1].Version);
            Assert.True(SaveVersion6Utility.GetReader(chunks[(sbyte)SaveChunkId.Level1], 5032).ReadBoolean());
            Assert.True(chunks.ContainsKey((sbyte)SaveChunkId.Global));
        }

        [Fact]
        public void GameState_LoadsFromDisk_WithACorruptSaveReplaced_AndWritesTheReplacementBack()
        {
            using var home = new TempHome();
            Player.Scene();
            // A version 3 global chunk with no scrapbook picture beside level data counts as
            // corrupted, and the legacy save game of the level (W02_L06) replaces every chunk.
            var global = new SaveChunk(SaveChunkId.Global, 3);
            // Four zero bytes under id -21 are the old global chunk's only content.
            global.GetWriteMemoryStream().Write(new byte[4], 0, 4);
            global.SetLimit(-21, 0, 4);
            // The disk save's level chunk is SCENE_15 and the legacy one is SCENE_5, so the key
            // set checked at the end shows which save won.
            var level = new SaveChunk(SaveChunkId.SCENE_15, SaveUpgrader.CURRENT_VERSION);
            var legacyGlobal = new SaveChunk(SaveChunkId.Global, SaveUpgrader.CURRENT_VERSION);
            // The bytes 9, 8, 7 mark the legacy global chunk, so the final comparison can tell it
            // from the four zero bytes.
            legacyGlobal.GetWriteMemoryStream().Write(new byte[] { 9, 8, 7 }, 0, 3);
            var legacyLevel = new SaveChunk(SaveChunkId.SCENE_5, SaveUpgrader.CURRENT_VERSION);
            string root = Path.Combine(home.Root, "legacy");
            Directory.CreateDirectory(Path.Combine(root, "Resources", "SaveGames", "Version3"));
            // The legacy save is written as a named stream with a version 3 header at
            // Resources/SaveGames/Version3/12_W02_L06.bytes under the extra root.
            using (var file = File.Create(Path.Combine(root, "Resources", "SaveGames", "Version3", "12_W02_L06.bytes")))
                Assert.True(NamedStreamSaveData.Save(new SaveDataHeader("legacy", "legacy", "game", "", 3, ""), SaveFile(legacyGlobal, legacyLevel), file));
            // Registered before the read starts, and disposed when the test ends.
            using var resources = new ExtraResourceRoot(root);
            SaveData disk = PersistenceManager.SaveData.WaitResult();
            Assert.True(disk.SaveOverwriteAsync(SaveFile(global, level)).WaitResult());
            SaveDataHeader header = System.Linq.Enumerable.Single(disk.GetHeadersAsync().WaitResult());

            SaveManager save = SaveManager.Instance;
            // The thread manager is created before the read that needs the main thread begins.
            ZaldeLix.LegacyManagers.ThreadManager.EnsureExistence();
            // The legacy save game is loaded on the main thread, so frames run while the read waits.
            AsyncResult<bool> read = save.ReadFromDisk(header);
            Assert.True(UnityTests.Launcher.Loop.RunUntil(() => read.IsCompleted));
            Assert.True(read.Result);
            Assert.True(save.WriteToDiskAsync().WaitResult());

            var chunks = new System.Collections.Generic.Dictionary<int, SaveChunk>();
            SaveManager.ReadChunksToMaps(disk.LoadAsync(header.Identifier).WaitResult(), chunks, new System.Collections.Generic.Dictionary<int, BinaryDataSaveChunk>());
            // Keys are sorted because dictionary order is not defined; SCENE_15 being absent shows
            // the whole disk save was replaced.
            Assert.Equal(new[] { (int)SaveChunkId.Global, (int)SaveChunkId.SCENE_5 }, System.Linq.Enumerable.OrderBy(chunks.Keys, k => k));
            Assert.Equal(new byte[] { 9, 8, 7 }, chunks[(sbyte)SaveChunkId.Global].MemoryStream.ToArray());
        }

        [Fact]
        public void GameState_LoadingASaveWithARepeatedChunk_Fails_AndLaterWritesStillRun()
        {
            using var home = new TempHome();
            Player.Scene();
            SaveData disk = PersistenceManager.SaveData.WaitResult();
            var level = new SaveChunk(SaveChunkId.Level1, SaveUpgrader.CURRENT_VERSION);
            // The same chunk written twice gives a file whose two chunks share one id.
            Assert.True(disk.SaveOverwriteAsync(SaveFile(level, level)).WaitResult());
            SaveDataHeader header = System.Linq.Enumerable.Single(disk.GetHeadersAsync().WaitResult());

            SaveManager save = SaveManager.Instance;
            // The read reports failure as a false result rather than an exception.
            Assert.False(save.ReadFromDisk(header).WaitResult());
            AsyncResult<bool> write = save.WriteToDiskAsync();

            // The wait is bounded to 5000 ms, so a write that never finishes after the failed read
            // fails the test instead of hanging it.
            Assert.True(write.WaitOne(5000));
            Assert.True(write.Result);
            // Nothing from the rejected file stays loaded, not even one copy of the repeated level
            // chunk.
            Assert.Null(save.GetSaveChunk(SaveChunkId.Level1));
        }

        [Fact]
        public void Objective_SavedWithNoneSet_LoadsAsNone()
        {
            ObjectiveManager objectives = ObjectiveManager.Instance;
            // Clearing leaves no objective set, which is the state written and then read back.
            objectives.ClearState();
            var writer = new MemoryStreamStateWriter();
            objectives.GetState(writer);

            objectives.SetState(new MemoryStreamStateReader(writer.ToArray()));

            Assert.True(ObjectiveManager.Objective.IsNullOrEmpty);
        }

        [Fact]
        public void DarknessSpawner_SavedAfterItsLimitTurnedItOff_KeepsTheTravellingWaves()
        {
            using var home = new TempHome();
            Player.Scene();
            // A wave's sound registers with the audio manager, which needs its snapshots set before Awake.
            Player.Audio();
            var prefab = new GameObject("darkness");
            // Kept inactive so its components are all wired before any of them wakes.
            prefab.SetActive(false);
            prefab.AddComponent<AudioSource>();
            var darkness = prefab.AddComponent<Darkness>();
            darkness.audio = prefab.AddComponent<ControlledAudioSource>();
            darkness.audio.prioritizedClips = new PrioritizedAudioClipCollection();
            darkness.colliderController = prefab.AddComponent<DarknessColliders>();
            darkness.colliderController.collider = prefab.AddComponent<BoxCollider>();
            darkness.darknessAppearance = prefab.AddComponent<DarknessWaveAppearance>();
            darkness.darknessAppearance.interpolator = prefab.AddComponent<TInterpolator>();
            darkness.darknessAppearance.interpolator.interpolateeBehaviours = new MonoBehaviour[0];
            var go = new GameObject("spawner");
            // Likewise inactive until the prefab and setup are assigned.
            go.SetActive(false);
            var spawner = go.AddComponent<DarknessSpawner>();
            spawner.darknessPrefab = darkness;
            spawner.setup = new DarknessSpawner.DarknessData
            {
                points = { start = new GameObject("start").transform, end = new GameObject("end").transform },
                blockers = new Transform[0],
                deactivateAfterSpawns = 1,
            };
            // Switched on before the object activates, so the spawner starts active.
            spawner.active = true;
            go.SetActive(true);

            // The one allowed spawn turns the spawner off while its wave is still on its way.
            Darkness wave = spawner.SpawnDarkness();
            Assert.False(spawner.active);
            var writer = new MemoryStreamStateWriter();
            spawner.GetState(writer);
            // State is written and read straight back into the same spawner; the wave already sent
            // must still be active afterwards.
            spawner.SetState(new MemoryStreamStateReader(writer.ToArray()));

            Assert.True(wave.gameObject.activeSelf);
            Object.DestroyImmediate(go);
            Object.DestroyImmediate(prefab);
        }
    }
}
