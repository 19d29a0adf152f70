/*
 * Keeps one static MainManager that clones every manager asset in its serialized list, initializes
 * each clone and registers it under its runtime type, then raises ManagersInitialized.
 * GetManager<T> reads that registry, so Initialize has to run first. Manager subclasses put their
 * setup in InitializeManager, which their public Initialize forwards to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.Assets;
using ZaldeLix.ProjectSettings;

namespace ZaldeLix.Managers
{
    public sealed class MainManager : ScriptableObject
    {
        public const string MAIN_MANAGER_RELATIVE_PATH = "MainManager/MainManager.asset";
        public const string MANAGER_BUNDLE_NAME = "managers";

        public static MainManager Instance { get; private set; }
        public event Action ManagersInitialized;

        private Dictionary<Type, Manager> initializedManagers;
        [SerializeField] private List<Manager> managerList;

        public void Initialize()
        {
            // A repeat call on the current instance does nothing; a second, different instance
            // logs an error and destroys itself.
            if (Instance != null)
            {
                if (Instance != this)
                {
                    BedLog.LogError(this, "Trying to initialize two different main managers");
                    Destroy(this);
                }
                return;
            }

            Instance = this;

            initializedManagers = new Dictionary<Type, Manager>();

            foreach (var manager in managerList)
            {
                // Each entry is cloned with Instantiate, so the registry holds the copies rather
                // than the listed assets.
                var managerInstance = Instantiate(manager);
                managerInstance.Initialize();
                // Keyed by exact runtime type: Dictionary.Add throws when two entries share a
                // type, and GetManager<T> does not match through a base type.
                initializedManagers.Add(managerInstance.GetType(), managerInstance);
            }

            ManagersInitialized?.Invoke();
        }

        public T GetManager<T>() where T : Manager
        {
            if (initializedManagers.ContainsKey(typeof(T)))
            {
                return (T)initializedManagers[typeof(T)];
            }

            BedLog.LogError(nameof(MainManager), $"{typeof(T).Name} was not found");
            return null;
        }
    }

    public abstract class Manager : ScriptableObject
    {
        protected abstract void InitializeManager();

        protected new void OnEnable()
        {
        }

        public void Initialize()
        {
            InitializeManager();
        }
    }
}
