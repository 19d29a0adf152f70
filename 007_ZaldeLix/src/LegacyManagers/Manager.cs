/*
 * Supplies the shared singleton lifecycle for manager components. Each subclass provides a static
 * slot through StaticInstance, its own Initialize, and an EnvironmentType that chooses the scene
 * or persistent root. Start claims the slot or destroys a duplicate GameObject. A subclass's
 * Instance instead calls EnsureExistence, which returns the cached manager when it is in the
 * active scene, and otherwise finds or creates one and initializes it. FullInitialize runs
 * Initialize and the reparenting once per object, guarded by the initialized flag.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix.LegacyManagers
{
    using SceneManager = UnityEngine.SceneManagement.SceneManager;
    public abstract class Manager : MonoBehaviour
    {
        /// <summary>
        /// Guards FullInitialize so Initialize and reparenting happen once per object; Awake clears
        /// it.
        /// </summary>
        private bool initialized;

        protected abstract Manager StaticInstance { get; set; }

        protected abstract void Initialize();

        protected virtual ManagerEnvironmentType EnvironmentType => ManagerEnvironmentType.Scene;

        public virtual string Name => GetType().Name;

        #region MonoBehaviour Functions

        private void Awake()
        {
            initialized = false;
        }

        /// <summary>
        /// A duplicate destroys its whole GameObject, unlike the legacy managers that remove only
        /// the component.
        /// </summary>
        private void Start()
        {
            if(StaticInstance == null)
            {
                StaticInstance = this;
                FullInitialize();
            }
            else if(StaticInstance != this)
            {
                Debug.LogWarningFormat("Multiple {0} in scene.", Name);
                Destroy(gameObject);
            }
        }

        #endregion

        #region Instance Management

        /// <summary>
        /// Prefab variant: when none is found, it loads T from Resources at the given path and
        /// instantiates a copy.
        /// </summary>
        protected static T EnsureExistence<T>(T staticInstance, string ressourcePrefabPath) where T : Manager
        {
            T instance = GetExistence(staticInstance);

            if(instance == null)
            {
                instance = CreateManager<T>(ressourcePrefabPath);
                instance.FullInitialize();
            }

            return instance;
        }

        protected static T EnsureExistence<T>(T staticInstance) where T : Manager
        {
            T instance = GetExistence(staticInstance);

            if(instance == null)
            {
                instance = CreateManager<T>();
                instance.FullInitialize();
            }

            return instance;
        }

        /// <summary>
        /// The cached instance counts only while its GameObject belongs to the active scene. A
        /// manager parented under a DontDestroyOnLoad root lives in Unity's separate persistent
        /// scene, so FindObjectOfType runs instead.
        /// </summary>
        private static T GetExistence<T>(T staticInstance) where T : Manager
        {
            if(staticInstance != null && staticInstance.gameObject.scene == SceneManager.GetActiveScene())
            {
                return staticInstance;
            }

            return FindObjectOfType<T>();
        }

        private static T CreateManager<T>()
        {
            Type type = typeof(T);
            var managersObject = new GameObject(type.Name, type);
            return managersObject.GetComponent<T>();
        }

        private static T CreateManager<T>(string resourcePath) where T : UnityEngine.Object
        {
            return CreateManager(Resources.Load<T>(resourcePath));
        }

        private static T CreateManager<T>(T prefab) where T : UnityEngine.Object
        {
            return Instantiate<T>(prefab);
        }

        /// <summary>
        /// Can be reached twice, from EnsureExistence and then from Start while the static slot is
        /// still empty; the flag makes the second call return. Initialize runs before reparenting,
        /// and the flag is set last.
        /// </summary>
        protected virtual void FullInitialize()
        {
            if(initialized)
            {
                return;
            }

            Initialize();
            AddToManagerRoot();
            initialized = true;
        }

        protected virtual void AddToManagerRoot()
        {
            ManagerRoot.Add(transform, EnvironmentType);
        }

        #endregion
    }
}
