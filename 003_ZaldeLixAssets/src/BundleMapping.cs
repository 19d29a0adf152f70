/*
 * Represents one asset bundle by name, together with its list of inclusive dependencies, and loads
 * assets out of it on demand. Loaded bundles and their asset name lists are not held here. They
 * are looked up in AssetManager.Data using this mapping as the key. Asset loads first make sure
 * every inclusive dependency is loaded through AssetManager.LoadBundleMappingAsync. They then
 * resolve the name against the bundle, falling back to a substring search over AssetNames.
 * Equality and hashing use only Name, so two instances with the same name act as the same key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace ZaldeLix.Assets
{
    public class BundleMapping : ScriptableObject, IEquatable<BundleMapping>
    {
        /// <summary>
        /// Bundles that must all be loaded before this one's assets are usable; IsLoaded,
        /// LoadAllTask, LoadAll and UnloadAll walk only this list.
        /// </summary>
        [SerializeField] private List<BundleMapping> inclusiveDependencies = new List<BundleMapping>();

        [SerializeField] private List<BundleMapping> dependants = new List<BundleMapping>();

        [SerializeField] private bool compressBundle = true;
        
        [SerializeField]
        private string fullName;
        private string runtimePath;
        private string cloudPath;

        public bool CompressBundle => compressBundle;
        
        /// <summary>
        /// Reads and writes the shared AssetManager.Data.AssetBundles entry for this mapping; a
        /// mapping with no entry yields null.
        /// </summary>
        public AssetBundle AssetBundle
        {
            get => AssetManager.Data.AssetBundles.TryGetValue(this, out var bundle) ? bundle : null;
            private set => AssetManager.Data.AssetBundles[this] = value;
        }

        public string[] AssetNames =>
            AssetManager.Data.AssetNames.TryGetValue(this, out var names) ? names : null;

        /// <summary>
        /// All or nothing: 1 once this bundle alone counts as loaded, 0 otherwise, with no values
        /// in between.
        /// </summary>
        public float Progress => IsLoadedSelf ? 1f : 0f;

        public string Name => fullName;
        public bool IsInvalid { get; set; }

        /// <summary>
        /// Built from AssetManager.AssetBundlesRuntimePath and Name on first read and then cached,
        /// so a later change of the runtime path is not seen by this instance.
        /// </summary>
        public string Path
        {
            get
            {
                if (string.IsNullOrEmpty(runtimePath))
                {
                    runtimePath = AssetManager.AssetBundlesRuntimePath + "/" + Name;
                }

                return runtimePath;
            }
        }

        public long FileSize { get; set; }

        /// <summary>
        /// A mapping flagged IsInvalid counts as loaded, which makes IsLoaded,
        /// GetMissingDependencies and LoadAllTask pass over it; otherwise it needs a bundle, and
        /// Unity's overloaded != treats an unloaded bundle as null.
        /// </summary>
        public bool IsLoadedSelf => IsInvalid || AssetBundle != null;
        /// <summary>
        /// True only when every entry of inclusiveDependencies is loaded by itself; an empty list
        /// gives true.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                foreach (BundleMapping mapping in inclusiveDependencies)
                {
                    if (!mapping.IsLoadedSelf)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public List<BundleMapping> InclusiveDependencies => inclusiveDependencies;

        public List<BundleMapping> Dependants => dependants;

        /// <summary>
        /// Looks up the asset path for the GUID and tests it against this bundle's asset names, so
        /// it depends on AssetNames having been filled in the shared data.
        /// </summary>
        public bool Contains(string guid)
        {
            return AssetNames.Contains(AssetLookup.GetAssetPath(guid));
        }

        public bool Contains(BundleReference reference)
        {
            return AssetNames.Contains(reference.Path);
        }
        /// <summary>
        /// Lazily yields the inclusive dependencies that are not yet loaded, in list order;
        /// SceneMapping uses it to report what a scene is missing.
        /// </summary>
        public IEnumerable<BundleMapping> GetMissingDependencies()
        {
            foreach (BundleMapping mapping in InclusiveDependencies)
            {
                if (!mapping.IsLoadedSelf)
                {
                    yield return mapping;
                }
            }
        }

        public async ValueTask<T> LoadAssetByGUID<T>(string guid) where T : UnityEngine.Object
        {
            return await LoadAssetByPath<T>(AssetLookup.GetAssetPath(guid));
        }

        [Obsolete("Use either 'LoadAssetByGUID' or 'LoadAssetByPath' to avoid ambiguity whether the asset should be loaded by asset name or GUID", false)]
        public async ValueTask<T> LoadAsset<T>(string assetName) where T : UnityEngine.Object
        {
            return await LoadAssetByPath<T>(assetName);
        }
        
        /// <summary>
        /// Loads all dependencies if needed, then tries the name as an exact asset path and,
        /// failing that, each asset name containing it, e.g. "sword" would try
        /// "assets/items/sword.prefab". The first candidate in AssetNames order that yields a T
        /// wins, and null means none did.
        /// </summary>
        public async ValueTask<T> LoadAssetByPath<T>(string assetName) where T : UnityEngine.Object
        {
            if (!IsLoaded)
            {
                await LoadAllTask();
            }

            // Invariant-culture lowercasing gives the same result whatever the device locale
            // before the name is compared with the bundle's asset names.
            assetName = assetName.ToLower(CultureInfo.InvariantCulture);
            Type type = typeof(T);
            UnityEngine.Object loadedObject = null;
            // loadedObject is passed by ref so a loaded object is reused; once set, later calls
            // return it again instead of loading the candidate path.
            T foundAsset = RetrieveObject<T>(ref loadedObject, assetName, type);
            if (foundAsset != null)
            {
                return foundAsset;
            }
            foreach (string possiblePath in AssetNames)
            {
                if (possiblePath.Contains(assetName))
                {
                    foundAsset = RetrieveObject<T>(ref loadedObject, possiblePath, type);
                    if (foundAsset != null)
                    {
                        return foundAsset;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Component types and GameObject are both loaded from the bundle as a GameObject, and a
        /// component is then taken with GetComponent; any other type is loaded directly as T.
        /// </summary>
        private T RetrieveObject<T>(ref UnityEngine.Object loadedObject, string asset, Type type) where T : UnityEngine.Object
        {
            bool isComponentType = typeof(Component).IsAssignableFrom(type);
            if (isComponentType || type == typeof(GameObject))
            {
                if(loadedObject == null) 
                    loadedObject = AssetManager.LoadAssetSafe<GameObject>(AssetBundle, asset);
                if (loadedObject != null)
                {
                    if (isComponentType)
                    {
                        return (loadedObject as GameObject).GetComponent<T>();
                    }
                    return loadedObject as T;
                }
            }
            else
            {
                if(loadedObject == null) 
                    loadedObject = AssetManager.LoadAssetSafe<T>(AssetBundle, asset);
                if (loadedObject != null)
                {
                    return loadedObject as T;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Waits for the dependencies, then returns every asset in this bundle alone, not the
        /// assets of its dependencies.
        /// </summary>
        public async Task<UnityEngine.Object[]> LoadAllAssets()
        {
            if (!IsLoaded)
            {
                await LoadAllTask();
            }

            return AssetManager.LoadAllAssetsSafe<UnityEngine.Object>(AssetBundle);
        }

        public async Task<T[]> LoadAllAssets<T>() where T : UnityEngine.Object
        {
            if (!IsLoaded)
            {
                await LoadAllTask();
            }
            return AssetManager.LoadAllAssetsSafe<T>(AssetBundle);
        }

        /// <summary>
        /// Starts a load for each inclusive dependency not yet loaded, all at once, and completes
        /// when all of them have; with nothing to load, WhenAll finishes immediately.
        /// </summary>
        public async Task LoadAllTask()
        {
            var taskList = new List<Task>(inclusiveDependencies.Count); 
            foreach (BundleMapping bundleMapping in inclusiveDependencies)
            {
                if (!bundleMapping.IsLoadedSelf)
                {
                    taskList.Add(AssetManager.LoadBundleMappingAsync(bundleMapping).AsTask());
                }
            }

            await Task.WhenAll(taskList);
        }

        /// <summary>
        /// Synchronous counterpart of LoadAllTask: it starts LoadSelf for each missing dependency
        /// and returns without waiting for any of them.
        /// </summary>
        public void LoadAll()
        {
            foreach (BundleMapping bundleMapping in inclusiveDependencies)
            {
                if (!bundleMapping.IsLoadedSelf)
                {
                    bundleMapping.LoadSelf();
                }
            }
        }

        /// <summary>
        /// Asks AssetManager to load this bundle only when it is not already counted as loaded.
        /// </summary>
        public async ValueTask LoadSelf()
        {
            if (!IsLoadedSelf)
            {
                await AssetManager.LoadBundleMappingAsync(this);
            }
        }

        /// <summary>
        /// Calls UnloadSelf on every inclusive dependency, whether it is loaded or not.
        /// </summary>
        public void UnloadAll()
        {
            foreach (BundleMapping bundleMapping in inclusiveDependencies)
            {
                bundleMapping.UnloadSelf();
            }
        }

        public void UnloadSelf()
        {
            AssetManager.UnloadBundleMapping(this, true);
        }
        
#region STATICS

        /// <summary>
        /// Yields the inclusive dependencies of a that b also lists, in a's order; List.Contains
        /// uses the name-based Equals, so separate instances sharing one name match.
        /// </summary>
        public static IEnumerable<BundleMapping> DependencyIntersection(BundleMapping a, BundleMapping b)
        {
            foreach (BundleMapping bundleMapping in a.InclusiveDependencies)
            {
                if (b.InclusiveDependencies.Contains(bundleMapping))
                {
                    yield return bundleMapping;
                }
            }
        }
#endregion

        #region Equality
        /// <summary>
        /// Two mappings are equal when their names match; GetHashCode follows the same name, so
        /// Name must be non-null to be hashed.
        /// </summary>
        public bool Equals(BundleMapping other)
        {
            return other != null && other.Name == Name;
        }
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
        #endregion
        /// <summary>
        /// Gives "[LOADED] BundleMapping (name)" when loaded, else the same text without the tag
        /// and with a leading space.
        /// </summary>
        public override string ToString()
        {
            return (IsLoadedSelf ? "[LOADED]" : "") + " BundleMapping (" + Name + ")";
        }
    }
}
