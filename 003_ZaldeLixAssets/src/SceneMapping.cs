/*
 * ScriptableObject tying a scene, found by name through Unity's SceneManager, to the bundle
 * mapping that owns its assets, plus serialized metadata. Loading goes through SceneLoadOperation,
 * which calls LoadAssetsAsync and then LoadSceneOperation on this object. Equality uses the scene
 * name, while ToString returns the Unity object's own name.
 */
using System;
using ZaldeLix.Persistence;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Assets
{
    // Binds to Unity's SceneManager rather than the game's own global SceneManager in the same assembly.
    using SceneManager = UnityEngine.SceneManagement.SceneManager;
    [CreateAssetMenu(fileName = "New Scene Mapping", menuName = "ZaldeLix/Create Scene Mapping")]
    public class SceneMapping : ScriptableObject, IEquatable<SceneMapping>
    {
        [SerializeField] private Metadata metaDataStorage;

        [SerializeField] private BundleMapping owner;

        [SerializeField] private string sceneName;
        
        public SceneMapping(string name, BundleMapping owner)
        {
            this.name = name;
            this.owner = owner;
        }

        public Metadata MetaData => metaDataStorage;

        public string Name
        {
            get => sceneName;
            set => sceneName = value;

        }
        /// <summary>
        /// A scene with no owner has no bundles to wait for, so its assets count as loaded.
        /// </summary>
        public bool AssetsLoaded => owner == null || owner.IsLoaded;
        public bool IsLoaded => Scene.IsValid();
        public bool IsActive => IsLoaded && Scene == SceneManager.GetActiveScene();
        /// <summary>
        /// Resolved by name on each access; an unloaded scene gives an invalid Scene, which makes
        /// IsLoaded false.
        /// </summary>
        public Scene Scene => SceneManager.GetSceneByName(Name);
        public BundleMapping Owner { get => owner; set => owner = value; }
        
        public bool Equals(SceneMapping other)
        {
            return other != null && Name == other.Name;
        }

        /// <summary>
        /// Returns an empty group request when nothing needs loading or simulation mode is on,
        /// otherwise a request that loads the owner bundle.
        /// </summary>
        public AssetBundleGroupCreateRequest LoadAssetsAsync()
        {
            return AssetsLoaded || AssetManager.AssetBundleSimulationMode
                ? new AssetBundleGroupCreateRequest(Array.Empty<BundleMapping>()) : AssetManager.LoadBundleMappings(new BundleMapping[] { owner });
        }

        public SceneLoadOperation LoadSceneAsync(LoadSceneMode loadSceneMode)
        {
            SceneLoadOperation loadOperation = new SceneLoadOperation(this, loadSceneMode, LoadMode.Async);
            AssetManager.RegisterSceneLoadOperation(loadOperation);
            return loadOperation;
        }

        /// <summary>
        /// Returns null when the scene is not loaded, so callers must check before waiting on the
        /// result.
        /// </summary>
        public AsyncOperation UnloadSceneAsync()
        {
            if (IsLoaded)
            {
                return SceneManager.UnloadSceneAsync(Scene);
            }

            return null;
        }

        /// <summary>
        /// Missing dependencies are only logged and the load goes ahead anyway; the blocking path
        /// returns null because SceneManager.LoadScene gives no operation.
        /// </summary>
        public AsyncOperation LoadSceneOperation(LoadSceneMode loadSceneMode, LoadMode loadMode)
        {
            if (!AssetsLoaded)
            {
                foreach (BundleMapping missingDependency in owner.GetMissingDependencies())
                {
                    Debug.LogError("Scene " + Name + " is missing Asset: [" + missingDependency.Name + "]", missingDependency);
                }
            }
            if (loadMode == LoadMode.Async)
            {
                return SceneManager.LoadSceneAsync(Name, loadSceneMode);
            }

            SceneManager.LoadScene(Name, loadSceneMode);
            return null;
        }

        /// <summary>
        /// Lets a scene mapping be passed wherever its owning bundle mapping is expected.
        /// </summary>
        public static implicit operator BundleMapping(SceneMapping sceneMapping)
        {
            return sceneMapping.owner;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
