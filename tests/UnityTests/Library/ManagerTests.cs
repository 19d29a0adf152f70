/*
 * xUnit tests that build the game's managers through reflection and step frames by hand with
 * PlayerLoopRunner. EnsureMainManager builds one MainManager for the whole process, under a lock.
 * That MainManager holds an object pool and a configuration manager whose backend is filled from
 * JSON, and the same locked block fills the shared int backend `volume`. The pool tests fetch and
 * release copies and run frames between steps, because releases only take effect at the end of a
 * frame. ManagersMadeWhileLoading swaps in a ManagerManager and an asset handler, calls an
 * ensure-existence method twice, counts the managers made, and restores the swapped statics in its
 * finally block. The remaining tests cover cheats invoked by name and removing a handler from
 * IngameUIManager.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Assets.Scripts.Configuration;
using UnityEngine;
using Xunit;
using ZaldeLix.Assets;
using ZaldeLix.Managers;
using ZaldeLix.Managers.ObjectPool;

namespace UnityTests.Library
{
    /// <summary>
    /// One MainManager (a process-wide singleton) carries the pool and configuration managers, as
    /// its asset would in the game.
    /// </summary>
    public class ManagerTests
    {
        /// <summary>
        /// Tests can run in parallel, so this lock keeps two of them from both finding no
        /// MainManager and each building one. `volume` is assigned inside the same locked block.
        /// </summary>
        private static readonly object gate = new object();
        private static ConfigurationBackendInt volume;

        /// <summary>
        /// GetType() with Instance|NonPublic finds private fields of the runtime type but not
        /// private fields of its base classes. A wrong name makes GetField return null, so SetValue
        /// then throws NullReferenceException.
        /// </summary>
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        private static void EnsureMainManager()
        {
            lock (gate)
            {
                // The check sits inside the lock, so a caller that waited on the lock returns
                // without building a second set of managers.
                if (MainManager.Instance != null) return;

                var backend = ScriptableObject.CreateInstance<ConfigurationBackend>();
                // Two configurations, uid 1 "Default" and uid 2 "Test", with 2 active and 1 as
                // default. ConfigurationValuesFollowTheActiveConfiguration expects the active name
                // to be "Test".
                JsonUtility.FromJsonOverwrite("{\"configurations\":[{\"uid\":1,\"name\":\"Default\"},{\"uid\":2,\"name\":\"Test\"}],\"lastUid\":2,\"activeConfigurationUid\":2,\"defaultConfigurationUid\":1}", backend);
                var configuration = ScriptableObject.CreateInstance<ConfigurationManager>();
                SetField(configuration, "configurationStorage", backend);

                var pool = ScriptableObject.CreateInstance<ObjectPoolManager>();
                SetField(pool, "preloaders", new List<ObjectPoolPreloader>());

                var main = ScriptableObject.CreateInstance<MainManager>();
                SetField(main, "managerList", new List<ZaldeLix.Managers.Manager> { pool, configuration });
                main.Initialize();

                volume = ScriptableObject.CreateInstance<ConfigurationBackendInt>();
                // Key 1 is paired with value 5, so the Default configuration holds 5 and the
                // active configuration 2 has no entry. Hence GetValue(1) is 5 and GetActiveValue()
                // is 0 in the configuration test.
                JsonUtility.FromJsonOverwrite("{\"keys\":[1],\"Values\":[5]}", volume);
                volume.OnAfterDeserialize();
            }
        }

        /// <summary>
        /// Calls ensureExistence twice while ManagerManager's bundle for T still loads (as bundle
        /// loads do in the game, it ends at a frame's end; the file is missing, so a bare manager is
        /// made), and returns how many T exist two frames after the first is assigned.
        /// </summary>
        private static int ManagersMadeWhileLoading<T>(System.Action ensureExistence) where T : MonoBehaviour
        {
            PlayerLoopRunner.Reset();
            // The static ManagerManager, the asset handler and the synchronization context are
            // saved first, because other tests share them and the finally block puts them back.
            FieldInfo managers = typeof(ManagerManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo instance = typeof(T).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            object oldManagers = managers.GetValue(null);
            FieldInfo handler = typeof(AssetManagerData).GetField("assetHandler", BindingFlags.Instance | BindingFlags.NonPublic);
            object oldHandler = handler.GetValue(AssetManager.Data);
            SynchronizationContext oldContext = SynchronizationContext.Current;

            var bundle = ScriptableObject.CreateInstance<BundleMapping>();
            // The name "missing-<type name>" points at a bundle file that does not exist, which
            // makes the load fail.
            JsonUtility.FromJsonOverwrite("{\"fullName\":\"missing-" + typeof(T).Name + "\"}", bundle);
            bundle.name = typeof(T).Name;
            bundle.InclusiveDependencies.Add(bundle);
            var managerManager = ScriptableObject.CreateInstance<ManagerManager>();
            SetField(managerManager, "managerAssetBundles", new[] { bundle });
            try
            {
                PlayerLoopRunner.Install();
                managers.SetValue(null, managerManager);
                handler.SetValue(AssetManager.Data, new StreamingAssetsAssetHandler(AssetManager.Data));

                // Both calls run before any frame, so the second one lands while the first load is
                // still pending. A count above one means that pending load was not taken into
                // account.
                ensureExistence();
                ensureExistence();
                // The cast selects UnityEngine.Object's equality, which treats a destroyed object
                // as null. Assert.True fails if RunUntil returns false.
                Assert.True(UnityTests.Launcher.Loop.RunUntil(() => (Object)instance.GetValue(null) != null));
                // Two more frames give any second creation that is scheduled later the chance to
                // appear before the count is taken.
                PlayerLoopRunner.RunFrames(2);
                return Object.FindObjectsOfType<T>().Length;
            }
            finally
            {
                // Every T is destroyed with its GameObject so that later tests start without these
                // managers.
                foreach (T made in Object.FindObjectsOfType<T>()) Object.DestroyImmediate(made.gameObject);
                SynchronizationContext.SetSynchronizationContext(oldContext);
                managers.SetValue(null, oldManagers);
                handler.SetValue(AssetManager.Data, oldHandler);
                // The bundle is dropped from AssetManager's bundle and name collections so it does
                // not linger into other tests.
                AssetManager.Data.AssetBundles.Remove(bundle);
                AssetManager.Data.AssetNames.Remove(bundle);
            }
        }

        [Fact]
        public void PooledObjectIsReusedAfterRelease()
        {
            EnsureMainManager();
            var prefab = new GameObject("Prefab");

            GameObject first = ObjectPoolManager.Fetch(prefab);
            // Fetch hands out a copy of the prefab, never the prefab itself.
            Assert.NotSame(prefab, first);
            Assert.True(first.activeSelf);
            Assert.True(ObjectPoolManager.Release(first));

            // Releases wait for the end of the frame.
            Assert.NotSame(first, ObjectPoolManager.Fetch(prefab));
            // `first` is released a second time before any frame has run, and the release still
            // reports true. After RunFrame, `first` is inactive and is the object Fetch returns
            // next.
            Assert.True(ObjectPoolManager.Release(first));
            PlayerLoopRunner.RunFrame();
            Assert.False(first.activeSelf);
            Assert.Same(first, ObjectPoolManager.Fetch(prefab));

            // An object that did not come from the pool cannot be released, so Release returns
            // false.
            Assert.False(ObjectPoolManager.Release(new GameObject("Stranger")));
        }

        [Fact]
        public void PooledObjectReleasedAgainInALaterFrameStaysUsable()
        {
            EnsureMainManager();
            // A world reset in an earlier test takes the Updater, and with it the pool's hook.
            ZaldeLix.Utility.Updater.LateUpdateEvent += (System.Action)System.Delegate.CreateDelegate(
                typeof(System.Action), MainManager.Instance.GetManager<ObjectPoolManager>(), "OnLateUpdate");
            var prefab = new GameObject("Twice");
            GameObject copy = ObjectPoolManager.Fetch(prefab);
            Assert.True(ObjectPoolManager.Release(copy));
            PlayerLoopRunner.RunFrame();

            // This second release of the same copy comes in a later frame, and the copy must come
            // through it alive and still poolable.
            ObjectPoolManager.Release(copy);
            PlayerLoopRunner.RunFrame();

            // Unity's overloaded != would report a destroyed copy as null, so this checks that the
            // release did not destroy it.
            Assert.True(copy != null);
            Assert.Same(copy, ObjectPoolManager.Fetch(prefab));
        }

        [Fact]
        public void ConfigurationValuesFollowTheActiveConfiguration()
        {
            EnsureMainManager();
            Assert.Equal("Test", ConfigurationManager.Instance.GetActiveConfiguration().Name);
            Assert.Equal(5, volume.GetValue(1));
            Assert.Equal(0, volume.GetActiveValue());

            // The new entry for configuration 2 reads 5, the value already held by configuration
            // 1. Setting 9 afterwards changes only configuration 2.
            volume.AddConfigurationValue(2);
            Assert.Equal(5, volume.GetActiveValue());
            volume.SetActiveValue(9);
            Assert.Equal(9, volume.GetValue(2));
            Assert.Equal(5, volume.GetValue(1));

            // The serialization callbacks are paired around a JSON round trip, so the copy reads 9
            // back for key 2.
            volume.OnBeforeSerialize();
            var copy = ScriptableObject.CreateInstance<ConfigurationBackendInt>();
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(volume), copy);
            copy.OnAfterDeserialize();
            Assert.Equal(9, copy.GetValue(2));
        }

        [Fact]
        public void CheatsAreInvokedByName()
        {
            // TempHome is disposed when the test ends.
            using var home = new TempHome();
            Game.Player.Scene();
            var monitor = SaveManager.Configuration.CheatPerformanceMonitor;
            // The monitor's value before any cheat runs, used to check that ToggleFPSCounter
            // flipped it.
            bool shown = monitor.Value;
            // With no overlay in the scene the cheat throws, which InvokeCheat reports as false.
            Assert.False(ZaldeLix.Cheats.Cheats.InvokeCheat("ToggleCameraAffectors"));
            var overlay = new GameObject("overlay").AddComponent<DebugCameraAffectors>();
            try
            {
                // The lower-case name works here, so cheat names are matched without regard to
                // case.
                Assert.True(ZaldeLix.Cheats.Cheats.InvokeCheat("togglecameraaffectors"));
                Assert.True(overlay.enabled);
                Assert.True(ZaldeLix.Cheats.Cheats.InvokeCheat("ToggleFPSCounter"));
                Assert.NotEqual(shown, monitor.Value);
                Assert.False(ZaldeLix.Cheats.Cheats.InvokeCheat("Missing"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(overlay.gameObject);
            }
        }

        [Fact]
        public void CollectibleManager_EnsuredTwiceWhileItsBundleLoads_MakesOneManager()
        {
            // Exactly one manager must exist after two ensure calls during one load.
            Assert.Equal(1, ManagersMadeWhileLoading<CollectibleManager>(CollectibleManager.EnsureExistence));
        }

        [Fact]
        public void SceneManager_EnsuredTwiceWhileItsBundleLoads_MakesOneManager()
        {
            Assert.Equal(1, ManagersMadeWhileLoading<SceneManager>(SceneManager.EnsureExistence));
        }

        [Fact]
        public void ScreenFadeManager_EnsuredTwiceWhileItsBundleLoads_MakesOneManager()
        {
            Assert.Equal(1, ManagersMadeWhileLoading<ScreenFadeManager>(ScreenFadeManager.EnsureExistence));
        }

        [Fact]
        public void DeprecatedAudioManager_EnsuredTwiceWhileItsBundleLoads_MakesOneManager()
        {
            Assert.Equal(1, ManagersMadeWhileLoading<ZaldeLix.Audio.DeprecatedAudioManager>(ZaldeLix.Audio.DeprecatedAudioManager.EnsureExistence));
        }

        [Fact]
        public void IngameUIManager_UITypeHandlerRemoved_IsNoLongerSubscribed()
        {
            System.Action<IngameUIManager.UIType> handler = type => { };
            // The private static SafeAction behind the event is read so that its subscribers can
            // be inspected directly.
            var changed = (ZaldeLix.Utility.SafeAction<IngameUIManager.UIType>)typeof(IngameUIManager)
                .GetField("onUITypeChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

            // The same delegate instance is added and then removed, so removal has to match this
            // exact instance.
            IngameUIManager.OnUITypeChanged += handler;
            IngameUIManager.OnUITypeChanged -= handler;

            Assert.DoesNotContain(handler, changed.GetSubscribers());
        }
    }
}
