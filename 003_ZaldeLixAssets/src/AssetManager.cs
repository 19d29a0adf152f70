/*
 * Static entry point for asset bundles. On launch in play mode it starts an
 * AssetManagerInitializer and hooks a per-frame update that drives the scene load operations held
 * in AssetManagerData. Loading goes through the data's AssetHandler and records each result in the
 * data's AssetBundles and AssetNames dictionaries. Unloading checks the never-unloaded set before
 * releasing a bundle and removing it from AssetBundles. Bundle mappings are found by name in the
 * data's full bundle list, and the Safe extension methods accept a null or destroyed AssetBundle.
 */
using ZaldeLix.Async;
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Assets
{
    public static class AssetManager
    {
		public static readonly ValueStore<bool> DebugLogging = new("AssetManager.Logging", ResourcesStorage.GetStorage("Storage"));
        private static string assetBundlesRuntimePath;
        private static AssetManagerData data;

        public delegate List<BundleMapping> AssetsReady();
        public delegate void BundleLoadCompletion(BundleMapping bundleMapping, AssetBundle assetBundle);

        public static bool IsInitialized => Initializer.Step == AssetManagerInitializer.InitializationStep.Done;

        public static AssetManagerData Data
        {
            get
            {
                // Loaded from Resources on first access and cached; if that load gives null, it is
                // tried again on the next access.
                if (data == null)
                {
                    data = AssetManagerData.GetInstance();
                }
                return data;
            }
        }

        public static string AssetBundlesRuntimePath
        {
            get
            {
                return
                    assetBundlesRuntimePath ??
                    (assetBundlesRuntimePath = Application.streamingAssetsPath + "/AssetBundles~");
            }
        }

        public static bool AssetBundleSimulationMode => false;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        static void OnApplicationLaunch()
        {
            Initialize();
        }

        static void Initialize()
        {
            // Cleared so that the path is rebuilt from streamingAssetsPath on its next access.
            // Outside play mode nothing else is reset.
            assetBundlesRuntimePath = null;
            if (Application.isPlaying)
            {
                // Event handlers are dropped and a fresh initializer is created before
                // initialization starts, so subscriptions and steps from before this call do not
                // carry over.
                OnBundleMappingFailedToLoad = null;
                OnBundleUnloaded = null;
                Initializer = new();
                Initializer.Initialize();
                Updater.UpdateEvent += Update;
            }
        }

        static AssetManagerInitializer Initializer { get; set; }

        public static event Action<BundleMapping> OnBundleMappingFailedToLoad;
        public static event Action<BundleMapping> OnBundleUnloaded;

        static void Update()
        {
            Data.Update();
        }

        /// <summary>
        /// AssetBundleSimulationMode is fixed at false, so this always builds a request over the
        /// given bundles, which starts loading them.
        /// </summary>
        public static AssetBundleGroupCreateRequest LoadBundleMappings(params BundleMapping[] bundles) => AssetBundleSimulationMode ? new AssetBundleGroupCreateRequest() : new AssetBundleGroupCreateRequest(bundles);

        public static async ValueTask<AssetBundle> LoadBundleMappingAsync(BundleMapping bundleMapping)
        {
            BedLog.Log("Loading BundleMapping " + bundleMapping.Name);
            var b = await Data.AssetHandler.LoadAssetBundle(bundleMapping);

            // A failed load does not return early. The mapping is flagged invalid, its asset names
            // are recorded as an empty array, and a null entry is still stored in AssetBundles.
            if (b == null)
            {
                BedLog.LogError("BundleMapping failed to load: " + bundleMapping.Name);
                OnBundleMappingFailedToLoad?.Invoke(bundleMapping);
                bundleMapping.IsInvalid = true;
            }

            // Names are captured only on the first load of a mapping, and later loads keep the
            // earlier array.
            if (!Data.AssetNames.ContainsKey(bundleMapping))
                Data.AssetNames[bundleMapping] = b.GetAllAssetNamesSafe();

            data.AssetBundles[bundleMapping] = b;
            return b;
        }

        public static async Task<IEnumerable<AssetBundle>> LoadBundleMappings(IEnumerable<BundleMapping> bundleMappings)
        {
            // Every load starts before any is awaited, so they run concurrently, and the results
            // come back in input order.
            List<Task<AssetBundle>> tasks = new List<Task<AssetBundle>>();
            foreach (var bundleMapping in bundleMappings)
                tasks.Add(LoadBundleMappingAsync(bundleMapping).AsTask());

            return await Task.WhenAll(tasks);
        }

        public static void UnloadBundleMapping(BundleMapping bundleMapping, bool unloadAllLoadedObjects = true)
        {
            if (!bundleMapping.IsLoadedSelf || AssetBundleSimulationMode)
                return;

            // NeverUnloaded is built from the InclusiveDependencies of each protected bundle, so
            // those bundles are skipped too.
            if (Data.NeverUnloaded.Contains(bundleMapping))
            {
                if (DebugLogging)
                    BedLog.Log("AssetManager", "Avoided unloading protected bundle: " + bundleMapping.Name, LogLevel.Verbose, bundleMapping);
                return;
            }

            BedLog.Log("Unloading BundleMapping " + bundleMapping.Name);
            if (bundleMapping.AssetBundle)
            {
                bundleMapping.AssetBundle.Unload(unloadAllLoadedObjects);
            }
            else
            {
                BedLog.LogError("AssetManager", "Unloading bundlemapping with a null AssetBundle: " + bundleMapping.Name, LogLevel.Release, bundleMapping);
            }
            if (DebugLogging)
                BedLog.Log("AssetManager", "Unloaded bundle: " + bundleMapping.Name, LogLevel.Verbose, bundleMapping);

            // The record is removed and the event is raised even when the AssetBundle was already
            // null.
            Data.AssetBundles.Remove(bundleMapping);
            OnBundleUnloaded?.Invoke(bundleMapping);
        }

        public static void RegisterSceneLoadOperation(SceneLoadOperation operation)
        {
            Data.AddSceneLoadOperation(operation);
        }

        /// <summary>
        /// Iterates the list of bundles and returns the first matching name.
        /// </summary>
        public static BundleMapping GetAssetBundle(string name)
        {
            // The lowercased name is compared with Name by ordinal equality, so 'UI/Menu' finds a
            // bundle only if its Name is stored as 'ui/menu'. The scan is linear over AllBundles.
            name = name.ToLower(CultureInfo.InvariantCulture);

            foreach (BundleMapping bundle in Data.AllBundles)
            {
                if (bundle.Name == name)
                    return bundle;
            }
            return null;
        }

        public static T[] LoadAllAssetsSafe<T>(this AssetBundle assetBundle) where T : UnityEngine.Object
        {
            if (!assetBundle)
                return Array.Empty<T>();

            return assetBundle.LoadAllAssets<T>();
        }

        public static T LoadAssetSafe<T>(this AssetBundle assetBundle, string name) where T : UnityEngine.Object
        {
            if (!assetBundle)
                return null;

            return assetBundle.LoadAsset<T>(name);
        }

        public static string[] GetAllAssetNamesSafe(this AssetBundle assetBundle)
        {
            if (!assetBundle)
                return Array.Empty<string>();

            return assetBundle.GetAllAssetNames();
        }
    }
}
