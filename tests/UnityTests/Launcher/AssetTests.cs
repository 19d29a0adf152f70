/*
 * Tests the asset manager's startup and bundle loading, and the asset lookup table, in the shared
 * player-loop collection. Boot calls the manager's private launch hook through reflection, then
 * runs player-loop frames until the manager reports itself initialized. Before booting, the tests
 * set its private data fields to choose the asset handler and start scene, and finally blocks put
 * them back. Bundle mappings made for a test join the manager's bundle list and are removed
 * afterwards by their "-asset" name suffix. The lookup test writes its own encoded lookup resource
 * into a temp resource root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZaldeLix.Assets;

namespace UnityTests.Launcher
{
    using SceneManager = UnityEngine.SceneManagement.SceneManager;
    [Collection("player loop")]
    public class AssetTests
    {
        static void Boot()
        {
            // The launch hook is static and non-public, so it is reached through reflection with
            // no target and no arguments.
            typeof(AssetManager).GetMethod("OnApplicationLaunch", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            // RunUntil gives up after its ten-second default, which fails the assert instead of
            // hanging the test.
            Assert.True(Loop.RunUntil(() => AssetManager.IsInitialized));
        }

        static BundleMapping Mapping(string name)
        {
            var mapping = ScriptableObject.CreateInstance<BundleMapping>();
            // The name goes into the private fullName field by overwriting the fresh object from a
            // one-field JSON string; the mapping then lists itself among its inclusive
            // dependencies.
            JsonUtility.FromJsonOverwrite("{\"fullName\":\"" + name + "\"}", mapping);
            mapping.InclusiveDependencies.Add(mapping);
            AssetManager.Data.AllBundles.Add(mapping);
            return mapping;
        }

        [Fact]
        public void AssetBootRunsLoadOrderAndOpensStartScene()
        {
            var start = new SceneMapping("Start", null) { Name = "asset-start" };
            // With no handler set, booting chooses the streaming-assets handler; once booted, the
            // handler can no longer be replaced.
            Loop.Set(AssetManager.Data, "assetHandler", null);
            Loop.Set(AssetManager.Data, "applicationStartTarget", start);
            try
            {
                Boot();
                Assert.IsType<StreamingAssetsAssetHandler>(AssetManager.Data.AssetHandler);
                Assert.Throws<System.Data.ReadOnlyException>(() => AssetManager.Data.AssetHandler = null);
                Assert.True(Loop.RunUntil(() => SceneManager.GetActiveScene().name == "asset-start"));
                Assert.True(start.IsActive);
            }
            finally { Loop.Set(AssetManager.Data, "applicationStartTarget", null); }
        }

        [Fact]
        public void BundleMappingsLoadFromFileOrServerAndUnload()
        {
            using var server = new FileServer();
            server.Write("remote-asset", "bundle");
            var oldData = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", server.Root);
            var failed = new List<BundleMapping>();
            var unloaded = new List<BundleMapping>();
            try
            {
                // Remote bundles come from the local file server; only local-asset also exists on
                // disk under the runtime bundle path, so it must load without a request.
                Loop.Set(AssetManager.Data, "assetHandler", new DownloadAssetHandler(AssetManager.Data, server.Url));
                Boot();
                Directory.CreateDirectory(AssetManager.AssetBundlesRuntimePath);
                File.WriteAllText(AssetManager.AssetBundlesRuntimePath + "/local-asset", "bundle");
                AssetManager.OnBundleMappingFailedToLoad += failed.Add;
                AssetManager.OnBundleUnloaded += unloaded.Add;
                BundleMapping local = Mapping("local-asset"), remote = Mapping("remote-asset"), missing = Mapping("missing-asset");

                var group = AssetManager.LoadBundleMappings(local, remote, missing);
                Assert.True(Loop.RunUntil(() => group.IsCompleted));
                Assert.Equal(1f, group.Progress);
                Assert.NotNull(local.AssetBundle);
                Assert.NotNull(remote.AssetBundle);
                Assert.DoesNotContain("/local-asset", server.Requests);
                Assert.Contains("/remote-asset", server.Requests);
                // A failed download marks the mapping invalid (so it counts as done) and is reported.
                Assert.True(missing.IsInvalid && missing.AssetBundle == null);
                Assert.Equal(new[] { missing }, failed);
                // The lookup by name ignores case: "Remote-Asset" finds remote-asset.
                Assert.Same(remote, AssetManager.GetAssetBundle("Remote-Asset"));

                remote.UnloadSelf();
                local.UnloadSelf();
                Assert.False(remote.IsLoaded);
                // Unload events arrive in the order the bundles were unloaded.
                Assert.Equal(new[] { remote, local }, unloaded);
            }
            finally
            {
                // The events are static, so the handlers are removed here or they would keep
                // collecting in later tests.
                AssetManager.OnBundleMappingFailedToLoad -= failed.Add;
                AssetManager.OnBundleUnloaded -= unloaded.Add;
                AssetManager.Data.AllBundles.RemoveAll(b => b.Name.EndsWith("-asset"));
                Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", oldData);
            }
        }

        [Fact]
        public void AssetLookupDecodesItsResource()
        {
            // Thousands of entries ahead of the ones looked up: more than one gzip read returns.
            var filler = string.Concat(Enumerable.Range(0, 4000).Select(i => $"\"{i:x8}\":{{\"Path\":\"assets/filler/{i}.png\"}},"));
            var json = "{" + filler + "\"0a1b\":{\"GUIDs\":[\"0a1b\"],\"Path\":\"assets/art/hat.png\",\"BundleMapping\":\"art\",\"Types\":[\"Texture2D\"]}," +
                       "\"f01d\":{\"GUIDs\":[\"0a1b\",\"0a1c\"],\"Path\":\"assets/art\",\"BundleMapping\":\"art\"}}";
            var raw = Encoding.UTF8.GetBytes(json);
            var packed = new MemoryStream();
            // The resource is a four-byte length of the uncompressed JSON followed by its gzip
            // stream, base64-encoded as text; the gzip writer leaves the memory stream open and
            // completes its data when disposed, before ToArray reads it.
            packed.Write(BitConverter.GetBytes(raw.Length));
            using (var gzip = new GZipStream(packed, CompressionMode.Compress, true)) gzip.Write(raw);

            var root = Path.Combine(Path.GetTempPath(), "asset-lookup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Resources", "AssetManager"));
            File.WriteAllText(Path.Combine(root, "Resources", "AssetManager", "AssetLookup.txt"), Convert.ToBase64String(packed.ToArray()));
            var resources = new ExtraResourceRoot(root);
            try
            {
                // The lookup reads its resource once; read it again if another test got there first.
                if (AssetLookup.GetAssetPath("0a1b") == "")
                    typeof(AssetLookup).GetMethod("RuntimeInitializeLookup", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                // GUID lookups ignore case; GetName gives the file name without folder or
                // extension, and the sub-asset and type lookups return GUID lists, empty for an
                // unknown GUID.
                Assert.Equal("assets/art/hat.png", AssetLookup.GetAssetPath("0A1B"));
                Assert.Equal("hat", AssetLookup.GetName("0a1b"));
                Assert.Equal(new[] { "0a1b", "0a1c" }, AssetLookup.GetSubAssetGuids("F01D"));
                Assert.Equal(new[] { "0a1b" }, AssetLookup.GetAssetsOfType(typeof(Texture2D)));
                Assert.Empty(AssetLookup.GetSubAssetGuids("none"));
            }
            finally
            {
                resources.Dispose();
                Directory.Delete(root, true);
            }
        }
    }
}
