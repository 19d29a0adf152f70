/*
 * Drives a scene load in two phases: first the bundles of the scene's owner, then the scene
 * itself. Each phase is started lazily from the IsCompleted getter, so polling IsCompleted, as
 * Update does, is what advances the load. Blocking mode reports completion at once. Update raises
 * the activation and completion events one time each and clears them after firing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ZaldeLix.Async;
namespace ZaldeLix.Assets
{
    // Binds to Unity's SceneManager rather than the game's own global SceneManager in the same assembly.
    using SceneManager = UnityEngine.SceneManagement.SceneManager;
    public class SceneLoadOperation : AsyncResult
    {
        /// <summary>
        /// Unity holds an async scene load at 0.9 progress while activation is disallowed, and this
        /// threshold sits just under that value, so the hold meets it.
        /// </summary>
        private const float PROGRESS_BLOCK_POINT = 0.899f;
        private AsyncOperation sceneOperation;
        private AssetBundleGroupCreateRequest assetOperation;
        private SceneMapping sceneMapping;

        private LoadSceneMode loadSceneMode;
        private LoadMode loadMode;
        
        public event System.Action<SceneLoadOperation> OnOperationComplete;
        public event System.Action<SceneLoadOperation> OnActivationPointReached;

        /// <summary>
        /// The value is stored and also pushed into the scene operation if it already exists; a
        /// value set earlier is applied when IsCompleted creates the operation.
        /// </summary>
        public bool AllowSceneActivation
        {
            get { return allowSceneActivation; }
            set
            {
                BedLog.Log(this, string.Format("AllowSceneActivation: {0}", value));
                allowSceneActivation = value;
                if (sceneOperation != null)
                {
                    sceneOperation.allowSceneActivation = value;
                }
            }
        }

        private bool allowSceneActivation;

        public void SetAsActiveScene()
        {
            if (SceneManager.GetActiveScene() != sceneMapping.Scene)
            {
                SceneManager.SetActiveScene(sceneMapping.Scene);
            }
        }
        
        /// <summary>
        /// Async loads average the two phases, e.g. assets 1.0 and scene 0.45 give 0.725; blocking
        /// loads always report 1.
        /// </summary>
        public float TotalProgress => loadMode == LoadMode.Async ? (AssetProgress + SceneProgress) / 2f : 1f;
        public float AssetProgress => assetOperation != null ? assetOperation.Progress : 0f;
        public float SceneProgress => sceneOperation != null ? sceneOperation.progress : 0f;

        public bool AssetsLoaded => assetOperation != null && assetOperation.IsCompleted;
        public bool SceneBlockPointReached => sceneOperation != null && sceneOperation.progress >= PROGRESS_BLOCK_POINT;

        /// <summary>
        /// The first call only starts the asset phase and returns false, so completion needs at
        /// least two polls; the scene load begins on the first poll after the assets finish.
        /// </summary>
        public override bool IsCompleted
        {
            get
            {
                if (loadMode == LoadMode.Blocking)
                {
                    return true;
                }
                
                if (assetOperation == null)
                {
                    assetOperation = sceneMapping.LoadAssetsAsync(); 
                    return false;
                }

                if (!assetOperation.IsCompleted)
                {
                    return false;
                }
                
                if (sceneOperation == null)
                {
                    sceneOperation = sceneMapping.LoadSceneOperation(loadSceneMode, loadMode);
                    sceneOperation.allowSceneActivation = AllowSceneActivation;
                }

                return sceneOperation.isDone;
            }
        }
        
        public void Update()
        {
            // Fires once; a handler subscribed after that still runs on the next Update, because
            // the progress condition keeps holding.
            if (sceneOperation != null && sceneOperation.progress >= 0.9f && OnActivationPointReached != null)
            {
                OnActivationPointReached?.Invoke(this);
                OnActivationPointReached = null;
            }
            if (IsCompleted && OnOperationComplete != null)
            {
                OnOperationComplete?.Invoke(this);
                OnOperationComplete = null;
            }   
        }
        
        public SceneMapping SceneMapping => sceneMapping;
        public SceneLoadOperation(SceneMapping sceneMapping, LoadSceneMode loadSceneMode, LoadMode loadMode)
        {
            this.loadMode = loadMode;
            this.loadSceneMode = loadSceneMode;
            this.sceneMapping = sceneMapping;
        }
        
        #region placholder methods
        
        /// <summary>
        /// Each WaitOne override returns true at once without blocking, so completion has to be
        /// observed through IsCompleted or the events.
        /// </summary>
        public override bool WaitOne() => true;
        public override bool WaitOne(int timeout) => true;
        public override bool WaitOne(int millisecondsTimeout, bool exitContext) => true;
        public override bool WaitOne(System.TimeSpan timeout) => true;
        public override bool WaitOne(System.TimeSpan timeout, bool exitContext) => true;
        
        #endregion


        public enum LoadState
        {
            Idle, LoadingAssets, LoadingScene, WaitingForSceneActivation, Done
        }
    }
}
