/*
 * Keeps one PersistenceManager component and lazily sets up file-backed local and roaming storages
 * and the save-game store for the current product name. Every static accessor goes through
 * Instance, which calls EnsureExistence; that finds an existing component or creates one, then
 * runs Setup to create the storage objects and reset the static flags. The storages are
 * initialized on the first access to LocalStorage or RoamingStorage, and the save data on the
 * first access to SaveData. The save-data initialization result is cached in a static field until
 * UnloadSaveData clears it. Both storages are saved when the application quits.
 */
using ZaldeLix.Async;
using ZaldeLix.LegacyManagers;
using ZaldeLix.ProjectSettings;
using ZaldeLix.Versioning;
using System;
using UnityEngine;

namespace ZaldeLix.Persistence
{
    /// <summary>
    /// The manager responsible for handling and storing game data, game settings, and save game files.
    /// </summary>
    public sealed class PersistenceManager : MonoBehaviour
    {
        /// <summary>
        /// Null until the instance's Start has run, because persistentDataPath is assigned only
        /// there.
        /// </summary>
        public static string PersistentDataPath
        {
            get { return Instance.persistentDataPath; }
        }

        private static string ProductName
        {
            get { return ZaldeLix.Versioning.Version.ProductName; }
        }

        public static int PersistenceVersion
        {
            get { return PersistenceSettings.PersistenceVersion; }
        }

        private string persistentDataPath;

        private Storage roamingStorage;
        public static Storage RoamingStorage
        {
            get
            {
                // Both local and roaming storage get Initialize() here.
                EnsureConfigInitialized();
                return Instance.roamingStorage;
            }
        }

        private Storage localStorage;
        public static Storage LocalStorage
        {
            get
            {
                EnsureConfigInitialized();
                return Instance.localStorage;
            }
        }

        private SaveData saveData;

        private static bool configurationInitialized = false;
        private static AsyncResult<bool> saveDataInitialized;

        /// <summary>
        /// Returns an already completed result once initialization has reported true. Otherwise a
        /// worker waits for initialization and then returns the same object, whether or not
        /// initialization succeeded.
        /// </summary>
        public static AsyncResult<SaveData> SaveData
        {
            get
            {
                EnsureSaveDataInitialized();
                if(saveDataInitialized.Result)
                {
                    return new InstantAsyncResult<SaveData>(Instance.saveData);
                }
                return SemaphoreAsyncResult<SaveData>.Run(GetSaveDataAsyncWork);
            }
        }

        private static SaveData GetSaveDataAsyncWork()
        {
            saveDataInitialized.WaitOne();
            return Instance.saveData;
        }

        private static PersistenceManager instance;
        public static PersistenceManager Instance
        {
            get
            {
                EnsureExistence();
                return instance;
            }
        }

        /// <summary>
        /// Ensures that a Persistence Manager is instantiated in the scene.
        /// </summary>
        public static void EnsureExistence()
        {
            if(instance != null)
            {
                return;
            }
            
            // Adopts a manager already placed in the scene; otherwise it creates a GameObject
            // named after the type, with the component added through the constructor's
            // component-types argument.
            PersistenceManager manager = GameObject.FindObjectOfType<PersistenceManager>();
            if (manager == null)
            {
                Type managerType = typeof(PersistenceManager);
                GameObject managerObject = new GameObject(managerType.Name, managerType);
                manager = managerObject.GetComponent<PersistenceManager>();
            }
            instance = manager;
            manager.Initialize();
        }

        public static void UnloadSaveData()
        {
            EnsureExistence();
            // Only forgets the cached initialization result, so the next SaveData access calls
            // Initialize again on the same saveData object.
            saveDataInitialized = null;
        }

        public static void EnsureSaveDataInitialized()
        {
            EnsureExistence();
            if(saveDataInitialized == null)
            {
                // Initialize once
                saveDataInitialized = Instance.saveData.Initialize();
            }
        }

        public static AsyncResult<bool> DeleteAllSaveData()
        {
            if(Instance.saveData != null)
            {
                return Instance.saveData.DeleteAllAsync(null);
            }
            return null;
        }

        public static void EnsureConfigInitialized()
        {
            EnsureExistence();
            // The static flag makes this run once per Setup, initializing local storage before
            // roaming storage.
            if(!configurationInitialized)
            {
                Instance.localStorage.Initialize();
                Instance.roamingStorage.Initialize();
                configurationInitialized = true;
            }
        }

        /// <summary>
        /// A manager created by EnsureExistence is already the instance, so it skips both branches.
        /// A second manager in the scene loses only its component, because Destroy(this) targets
        /// the component and not its GameObject. Each branch then records
        /// Application.persistentDataPath.
        /// </summary>
        private void Start()
        {
            if(instance == null)
            {
                instance = this;
                Initialize();
            }
            else if(instance != this)
            {
                Debug.LogWarning("Multiple Persistence Managers in scene.");
                Destroy(this);
            }
            persistentDataPath = Application.persistentDataPath;
        }

        private void Initialize()
        {
            transform.parent = ManagerRoot.PersistentRoot;
            Setup();
        }

        /// <summary>
        /// Resetting the static flags makes the objects created below get initialized on their next
        /// access; saveData is versioned with PersistenceVersion from the project settings.
        /// </summary>
        private void Setup()
        {
            configurationInitialized = false;
            saveDataInitialized = null;

            localStorage = new FileSystemStorage(ProductName, DataLocality.Local);
            roamingStorage = new FileSystemStorage(ProductName, DataLocality.Roaming);

            saveData = new FileSystemSaveData(ProductName, PersistenceVersion);
        }

        private void OnApplicationQuit()
        {
            HandleApplicationQuit();
        }

        /// <summary>
        /// Uses Instance rather than this, so the registered manager's storages are saved even when
        /// this is called on another component.
        /// </summary>
        public void HandleApplicationQuit()
        {
            Instance.localStorage.Save();
            Instance.roamingStorage.Save();
        }

        public void HandleApplicationResume()
        {
        }
    }
}
