/*
 * Tests file-backed settings storage and save data in a fresh temp home per test, disposed after
 * each. Settings written through the local storage and flushed on quit are read back by a new
 * storage for the same product. Save data is saved, listed, loaded, corrupted and deleted, and a
 * save whose path is a folder fails. A subclass of the player-prefs saves exposes its protected
 * members to check that deleting one user's saves spares another's.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZaldeLix.Async;
using ZaldeLix.Persistence;

namespace UnityTests.Library
{
    /// <summary>
    /// Saves and configs live under the user's documents folder ($HOME/Documents for .NET on
    /// Linux, which must exist); each test points HOME at a fresh temp folder.
    /// </summary>
    [Collection("home folder")]
    public class PersistenceTests : IDisposable
    {
        private readonly TempHome home = new TempHome();

        public void Dispose()
        {
            home.Dispose();
        }

        [Fact]
        public void LocalSettingsPersistThroughTheFileSystem()
        {
            Storage local = PersistenceManager.LocalStorage;
            Assert.True(local.SetInt("Volume", 7));
            Assert.True(local.SetString("Name", "Bo"));
            // Quitting writes the storage to disk; the new storage below reads only what reached
            // the file.
            PersistenceManager.Instance.HandleApplicationQuit();

            var reopened = new FileSystemStorage(ZaldeLix.Versioning.Version.ProductName, DataLocality.Local);
            Assert.True(reopened.Initialize());
            Assert.True(reopened.TryGetInt("Volume", out int volume));
            Assert.Equal(7, volume);
            Assert.Equal("Bo", reopened.GetString("Name"));
            Assert.Contains("Volume", reopened.GetKeys());

            // Local and roaming storages are kept apart, so the local key is not in roaming.
            var roaming = new FileSystemStorage(ZaldeLix.Versioning.Version.ProductName, DataLocality.Roaming);
            Assert.False(roaming.HasKey("Volume"));
        }

        [Fact]
        public void SaveDataRoundTripsAndRejectsCorruption()
        {
            var saveData = new FileSystemSaveData("Z7aGame", 3);
            var data = new MemoryStream(new byte[] { 1, 2, 3, 4, 5 });
            Assert.True(saveData.SaveNewAsync(data, "First").WaitResult());

            SaveDataHeader header = saveData.GetHeadersAsync().WaitResult().Single();
            Assert.Equal("First", header.Name);
            // The header carries the version given to the constructor, here 3.
            Assert.Equal(3, header.Version);

            MemoryStream loaded = saveData.LoadAsync(header.Identifier).WaitResult();
            var payload = new byte[5];
            Assert.Equal(5, loaded.Read(payload, 0, 5));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, payload);

            string file = Directory.GetFiles(home.Root, "*.sav", SearchOption.AllDirectories).Single();
            byte[] bytes = File.ReadAllBytes(file);
            // Flipping one byte six bytes from the end of the written file must make the load
            // return null instead of a stream.
            bytes[bytes.Length - 6] ^= 0xFF;
            File.WriteAllBytes(file, bytes);
            Assert.Null(saveData.LoadAsync(header.Identifier).WaitResult());

            Assert.True(saveData.DeleteAsync(header.Identifier).WaitResult());
            Assert.Empty(saveData.GetHeadersAsync().WaitResult());
        }

        [Fact]
        public void SaveFailsWhenItsFileCannotBeCreated()
        {
            Assert.True(PersistenceFileUtility.WriteSaveGame("Z7aGame", "Taken.sav", new byte[] { 1 }));
            string file = Directory.GetFiles(home.Root, "Taken.sav", SearchOption.AllDirectories).Single();
            File.Delete(file);
            // With a folder where the file was, the second write fails and returns false instead
            // of throwing.
            Directory.CreateDirectory(file);
            Assert.False(PersistenceFileUtility.WriteSaveGame("Z7aGame", "Taken.sav", new byte[] { 1 }));
        }

        [Fact]
        public void TooShortSaveIsRejected()
        {
            // Two bytes are too short for a save, so Load gives null.
            Assert.Null(NamedStreamSaveData.Load(new MemoryStream(new byte[] { 1, 2 })));
        }

        private sealed class PrefsSaves : PlayerPrefsSaveData
        {
            public PrefsSaves() : base("Z7aPrefs", 1) { }
            /// <summary>
            /// Each save stores an empty stream under the given id, tagged with the given user.
            /// </summary>
            public bool Save(string id, string user) => SaveOverwrite(new SaveDataHeader(id, id, "Z7aPrefs", user, 1, ""), new MemoryStream(4));
            public MemoryStream LoadSave(string id) => Load(id);
            public void DeleteAllOf(string user) => DeleteAll(user);
        }

        [Fact]
        public void DeletingOneUsersSavesKeepsTheOthersListed()
        {
            var saves = new PrefsSaves();
            Assert.True(saves.Save("ann", "Ann") && saves.Save("bo", "Bo"));
            // Deleting all of Ann's saves removes ann but must leave bo loadable.
            saves.DeleteAllOf("Ann");
            Assert.Null(saves.LoadSave("ann"));
            Assert.NotNull(saves.LoadSave("bo"));
        }
    }
}
