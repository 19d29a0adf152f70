/*
 * A serialized asset, loaded from Resources, that holds the configured bundle list, the protected
 * bundles, the start scene and the include manifest. It also holds runtime state: loaded bundles,
 * their asset names, the asset handler and the active scene load operations. AssetManager calls
 * Update each frame, which prunes the operations that reported completion and then advances the
 * rest.
 */
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace ZaldeLix.Assets
{
    public sealed class AssetManagerData : ScriptableObject
    {
        const string EXTENSION = ".asset";
        const string DATA_RESOURCE_PATH = "AssetManager/Data";
        const string RESOURCES_PATH = "Assets/Resources";

        [SerializeField] List<BundleMapping> allBundles = new List<BundleMapping>();
        [SerializeField, FormerlySerializedAs("whiteList")] List<BundleMapping> neverUnloadedBundles = new List<BundleMapping>();
        [SerializeField] SceneMapping applicationStartTarget;
        [SerializeField] BundleIncludeManifest includedBundles;

        private IAssetHandler assetHandler;
        private HashSet<BundleMapping> neverUnloadedInternal = null;
        
        public IEnumerable<BundleMapping> LoadedBundles => AssetBundles.Keys;
        public Dictionary<BundleMapping, string[]> AssetNames { get; } = new Dictionary<BundleMapping, string[]>();
        public Dictionary<BundleMapping, AssetBundle> AssetBundles { get; } = new Dictionary<BundleMapping, AssetBundle>();
        public List<BundleMapping> AllBundles => allBundles;
        public List<SceneLoadOperation> SceneLoadOperations { get; } = new List<SceneLoadOperation>();
        public BundleIncludeManifest IncludedBundles => includedBundles;
        List<SceneLoadOperation> CompletedSceneLoadOperations { get; } = new List<SceneLoadOperation>();

        public IAssetHandler AssetHandler
        {
            get => assetHandler;
            set
            {
                // Initializers run before Step becomes Done, so they can still install a handler;
                // after that, any assignment throws.
                if (AssetManager.IsInitialized)
                    throw new System.Data.ReadOnlyException("AssetHandler cannot be changed after initialization is complete");

                assetHandler = value;
                BedLog.Log($"AssetHandler changed to [{value?.GetType()}]");
            }
        }

        public HashSet<BundleMapping> NeverUnloaded
        {
            get
            {
                if (neverUnloadedInternal == null)
                {
                    // Built once, on first access, from the InclusiveDependencies of each listed
                    // bundle; later edits to the serialized list are not picked up.
                    neverUnloadedInternal = new(neverUnloadedBundles.SelectMany(b => b.InclusiveDependencies));
                }
                return neverUnloadedInternal;
            }
        }

        public SceneMapping ApplicationStartTarget
        {
            get => applicationStartTarget;
            set
            {
                // Assignments made while playing are ignored without notice.
                if (!Application.isPlaying)
                    applicationStartTarget = value;
            }
        }

        public void ClearPersistentData()
        {
            AllBundles.Clear();
        }

        internal void Update()
        {
            // The completion handler queues finished operations, and they are removed here instead
            // of during the loop below. That way an operation that finishes inside its own Update
            // does not alter the list being iterated; it is dropped on the next frame.
            foreach (var sceneLoadOperation in CompletedSceneLoadOperations)
                SceneLoadOperations.Remove(sceneLoadOperation);

            CompletedSceneLoadOperations.Clear();

            foreach (var sceneLoadOperation in SceneLoadOperations)
                sceneLoadOperation.Update();
        }

        public static AssetManagerData GetInstance()
        {
            // Loads from Resources on every call; AssetManager.Data caches the result.
            return Resources.Load<AssetManagerData>(DATA_RESOURCE_PATH);
        }

        internal void AddSceneLoadOperation(SceneLoadOperation operation)
        {
            SceneLoadOperations.Add(operation);
            // This subscription lets the operation's completion event queue it for removal on the
            // next Update.
            operation.OnOperationComplete += HandleSceneOperationComplete;
        }

        void HandleSceneOperationComplete(SceneLoadOperation operation)
        {
            CompletedSceneLoadOperations.Add(operation);
        }

        public override string ToString()
        {
            return "AssetManager Data";
        }
    }
}
