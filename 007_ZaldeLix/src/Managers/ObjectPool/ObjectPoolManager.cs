/*
 * Keeps reusable copies of Unity objects per original asset, so callers get recycled instances
 * instead of instantiating and destroying them. Fetch pops a free copy from the original's stack
 * or instantiates a new one, records it as checked out against that original, and activates
 * GameObjects. Release only queues the object; OnLateUpdate later deactivates queued objects and
 * pushes them back onto their original's free stack. The pools, freeObjects and checkedOutObjects
 * maps are shared by both paths: pools and freeObjects always gain keys together, and an instance
 * enters checkedOutObjects when handed out and leaves it when pushed back. Static methods reach
 * the manager instance obtained from MainManager.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool
{
    [CreateAssetMenu(menuName = "ZaldeLix/Managers/Object Pool/Manager", fileName = "ObjectPoolManager")]
    public class ObjectPoolManager : Manager 
    {
        /// <summary>
        /// Preloader assets whose entries are instantiated and parked as free copies during
        /// InitializeManager.
        /// </summary>
        [SerializeField] private List<ObjectPoolPreloader> preloaders;
        
        /// <summary>
        /// Every instance created or adopted for an original, keyed by that original; IsPooled uses
        /// it to tell pooled objects from stray ones, and ClearPool uses it to destroy them all.
        /// </summary>
        private Dictionary<UnityEngine.Object, HashSet<UnityEngine.Object>> pools;
        /// <summary>
        /// Instances of each original ready to hand out; because it is a stack, the most recently
        /// released copy is reused first.
        /// </summary>
        private Dictionary<UnityEngine.Object, Stack<UnityEngine.Object>> freeObjects;
        /// <summary>
        /// Objects whose release was requested since the last late update; as a set, releasing the
        /// same object twice before then queues it once.
        /// </summary>
        private HashSet<UnityEngine.Object> objectsToFree;

        /// <summary>
        /// Maps each handed-out instance to the original it was made from; for component fetches
        /// the key is the copy's GameObject, not the component.
        /// </summary>
        private Dictionary<UnityEngine.Object, UnityEngine.Object> checkedOutObjects;

        private Transform defaultParent;
        private Transform storageParent;
        
        protected override void InitializeManager()
        {
            pools = new Dictionary<UnityEngine.Object, HashSet<UnityEngine.Object>>();
            freeObjects = new Dictionary<UnityEngine.Object, Stack<UnityEngine.Object>>();
            checkedOutObjects = new Dictionary<UnityEngine.Object, UnityEngine.Object>();
            
            objectsToFree = new HashSet<UnityEngine.Object>();

            // nameof yields the plain string "ObjectPool" for this hierarchy root, which holds the
            // two parent transforms created below.
            var root = new GameObject($"{nameof(ObjectPool)}").transform;

            // Queued releases are only processed when Updater raises LateUpdateEvent, so Release
            // has no visible effect until that event fires.
            Updater.LateUpdateEvent += OnLateUpdate;
            
            defaultParent = new GameObject("DefaultParent").transform;
            storageParent = new GameObject("StorageParent").transform;
            defaultParent.SetParent(root);
            storageParent.SetParent(root);

            // Keeps the root, and with it both child transforms, alive across scene loads.
            DontDestroyOnLoad(root);

            // Preloading runs last because PreloadObject fetches and releases through the
            // collections created above.
            foreach (var preloader in preloaders)
            {
                var preloadables = preloader.GetObjectsToPreload();
                foreach (var pair in preloadables)
                {
                    PreloadObject(pair.prefab, pair.numberToPreload);
                }
            }
        }

        /// <summary>
        /// Drains the release queue. Unity's overloaded null check skips objects destroyed after
        /// they were queued, and the set is cleared afterwards so each request is handled once.
        /// </summary>
        private void OnLateUpdate()
        {
            foreach (var toFree in objectsToFree)
            {
                if (toFree != null)
                {
                    ReleaseInternal(toFree);    
                }
            }
            
            objectsToFree.Clear();
        }

        /// <summary>
        /// Warms the pool by fetching all numberToPreload copies before releasing any, so each
        /// fetch pops or creates a distinct instance. With 2 copies already free and a count of 3,
        /// two are popped, one is instantiated, and all three end up free. Zero or negative counts
        /// do nothing. These releases happen immediately rather than through the late-update queue.
        /// </summary>
        public void PreloadObject(UnityEngine.Object prefab, int numberToPreload)
        {
            var instances = new List<UnityEngine.Object>();
            
            for (var i = 0; i < numberToPreload; i++)
            {
                // A component prefab is pooled under its GameObject, matching how component
                // fetches are keyed elsewhere.
                instances.Add(FetchInternal<UnityEngine.Object>(prefab is Component component ? component.gameObject : prefab));
            }

            foreach (var instance in instances)
            {
                ReleaseInternal(instance);
            }
        }
        
        /// <summary>
        /// Fetch without positioning. A null original gives null. A component original is pooled by
        /// its GameObject, and the component of type T is read from the copy. Any other instance is
        /// cast to T, which throws if the pooled object is not a T.
        /// </summary>
        private T FetchInternal<T>(UnityEngine.Object original) where T : UnityEngine.Object
        {
            if (original == null)
            {
                return null;
            }
            
            if (original is UnityEngine.Component component)
            {
                return (GetInstance(component.gameObject) as GameObject).GetComponent<T>();
            }
            
            return (T) GetInstance(original);
        }

        /// <summary>
        /// Positioned fetch for GameObjects; a null original returns null before any pool is
        /// touched.
        /// </summary>
        private GameObject FetchInternal(GameObject original, Vector3 position, Quaternion rotation, bool useWorldSpace,
            Transform parent = null)
        {
            if (original == null)
            {
                return null;
            }

            var instance = (GameObject) GetInstance(original);

            // Parenting happens first so the local values below are relative to parent; a null
            // parent puts the copy at the scene root.
            instance.transform.SetParent(parent);
            
            if (useWorldSpace)
            {
                instance.transform.position = position;
                instance.transform.rotation = rotation;
            }
            else
            {
                instance.transform.localPosition = position;
                instance.transform.localRotation = rotation;
                // Local-space fetches reset scale to the original's, overwriting any scale left on
                // a recycled copy; the world-space branch leaves scale as it was.
                instance.transform.localScale = original.transform.localScale;
            }

            return instance;
        }
        
        private T FetchInternal<T>(UnityEngine.Component original, Vector3 position, Quaternion rotation, bool useWorldSpace,
            Transform parent = null) where T : UnityEngine.Component
        {
            // Fetches and positions the component's GameObject, then takes the requested component
            // type from the copy.
            return FetchInternal(original.gameObject, position, rotation, useWorldSpace, parent).GetComponent<T>();
        }
        
        /// <summary>
        /// Checkout step shared by every fetch path. GetFreeObjectStack runs first because it also
        /// creates the pools entry that the instantiate branch indexes into.
        /// </summary>
        private UnityEngine.Object GetInstance(UnityEngine.Object original)
        {
            var free = GetFreeObjectStack(original);

            UnityEngine.Object instance;
            
            if (free.Count >= 1)
            {
                instance = free.Pop();
            }
            else
            {
                // New copies are recorded in the original's pool so IsPooled and ClearPool can
                // find them later.
                instance = UnityEngine.Object.Instantiate(original);
                pools[original].Add(instance);
            }

            // Dictionary.Add throws if this instance is already recorded as checked out.
            checkedOutObjects.Add(instance, original);
            
            // Only GameObjects are activated and kept across scene loads; other assets, such as
            // materials, are returned as they are.
            if (instance is GameObject gameObject)
            {
                gameObject.SetActive(true);
                DontDestroyOnLoad(instance);
            }
            
            return instance;
        }

        /// <summary>
        /// Dispatches on the most specific kind first. A PoolableObject is also an IPoolable and a
        /// Component, so it must be caught first to take its own path. Anything that is none of
        /// these, such as a Material or a plain ScriptableObject copy, goes straight back to its
        /// stack.
        /// </summary>
        private void ReleaseInternal(UnityEngine.Object instance)
        {
            var poolable = instance as IPoolable;
            var poolableObject = instance as PoolableObject;

            var gameObject = instance as GameObject;
            var component = instance as Component;
            
            if (poolableObject != null)
            {
                ReleaseInternal(poolableObject);
                return;
            }
            
            if (poolable != null)
            {
                ReleaseInternal(poolable);
                return;
            }

            if (gameObject != null)
            {
                ReleaseInternal(gameObject);
                return;
            }

            if (component != null)
            {
                ReleaseInternal(component);
                return;
            }

            ReleaseInstance(instance);
        }

        /// <summary>
        /// Deactivates and detaches the object so it sits hidden at the scene root until reused,
        /// then returns it to the stack of the original it was checked out from.
        /// </summary>
        private void ReleaseInternal(GameObject instance)
        {
            instance.SetActive(false);
            instance.transform.SetParent(null);
            
            DontDestroyOnLoad(instance);
            
            ReleaseInstance(instance);
        }

        private void ReleaseInternal(Component instance)
        {
            instance.gameObject.SetActive(false);
            instance.transform.SetParent(null);
            
            DontDestroyOnLoad(instance);
            
            // Component checkouts are keyed by their GameObject, so that is what goes back on the
            // stack.
            ReleaseInstance(instance.gameObject);
        }
        
        /// <summary>
        /// Runs the object's OnRelease callback before returning it; a non-PoolableObject is pushed
        /// back under the checkout entry of its Self object.
        /// </summary>
        private void ReleaseInternal(IPoolable instance)
        {
            instance.OnRelease();
            
            var asPoolableObject = instance as PoolableObject;
            
            if (asPoolableObject != null)
            {
                ReleaseInternal(asPoolableObject);
                return;
            }
            
            ReleaseInstance(instance.Self);
        }

        /// <summary>
        /// Handles PoolableObject, including instances that never came from the pool. If its
        /// GameObject is checked out, it returns to that original's stack. Otherwise it is adopted
        /// into the pool of its OriginalObject, which is created if needed.
        /// </summary>
        private void ReleaseInternal(PoolableObject instance)
        {
            instance.OnRelease();
            
            instance.gameObject.SetActive(false);
            instance.transform.SetParent(null);
            
            DontDestroyOnLoad(instance);

            var original = instance.gameObject;
            
            if (checkedOutObjects.ContainsKey(original))
            {
                ReleaseInstance(original, checkedOutObjects[original]);
                return;
            }
            
            if (!pools.ContainsKey(instance.OriginalObject))
            {
                pools.Add(instance.OriginalObject, new HashSet<UnityEngine.Object>());
                freeObjects.Add(instance.OriginalObject, new Stack<UnityEngine.Object>());
            }

            // HashSet.Add returns false for an object already in that pool, so a repeated release
            // does not push it onto the free stack twice.
            if (pools[instance.OriginalObject].Add(original))
            {
                ReleaseInstance(original, instance.OriginalObject);
            }
        }

        /// <summary>
        /// Backs the public Release, looking a component up by its GameObject. Objects that are
        /// neither checked out nor a PoolableObject are not queued. If such an object is already in
        /// a pool it is left alone, since it is already free; anything else is destroyed. A
        /// PoolableObject is always queued, so one placed in the scene directly can be adopted
        /// later.
        /// </summary>
        private bool QueueReleasedInstances(UnityEngine.Object instance)
        {
            UnityEngine.Object checkedOutInstance;
            var component = instance as Component;

            if (component != null)
            {
                checkedOutObjects.TryGetValue(component.gameObject, out checkedOutInstance);
            }
            else
            {
                checkedOutObjects.TryGetValue(instance, out checkedOutInstance);
            }
            
            if (checkedOutInstance == null && !(instance is PoolableObject))
            {
                if (IsPooled(component != null ? component.gameObject : instance))
                {
                    return false;
                }
                
                if (component != null)
                {
                    Destroy(component.gameObject);
                }
                else
                {
                    Destroy(instance);
                }
                
                return false;
            }
            
            // The object stays active until OnLateUpdate processes the queue, so it remains usable
            // for the rest of the frame.
            objectsToFree.Add(instance);
            return true;
        }
        
        /// <summary>
        /// Final step of every release path. A null instance is logged and ignored. The original
        /// comes from the argument or from the checkout map; when neither supplies one, the object
        /// is left out of every pool without a message.
        /// </summary>
        private void ReleaseInstance(UnityEngine.Object instance, UnityEngine.Object original = null)
        {
            if (instance == null)
            {
                BedLog.LogError("Trying to release null to the object pool");
                return;
            }

            var checkOut = original;
                
            if (checkOut == null)
            {
                checkedOutObjects.TryGetValue(instance, out checkOut);
            }

            if (checkOut == null)
            {
                return;                
            }
            
            checkedOutObjects.Remove(instance);
            
            var free = GetFreeObjectStack(checkOut);
            
            free.Push(instance);
        }

        /// <summary>
        /// Scans every pool in turn, so its cost grows with the number of originals.
        /// </summary>
        private bool IsPooled(UnityEngine.Object instance)
        {
            foreach (var pool in pools.Values)
            {
                if (pool.Contains(instance))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the pool set and free stack together for an unseen original, in the same way as
        /// GetFreeObjectStack.
        /// </summary>
        private HashSet<UnityEngine.Object> GetPool(UnityEngine.Object original)
        {
            if (!pools.ContainsKey(original))
            {
                pools.Add(original, new HashSet<UnityEngine.Object>());
                freeObjects.Add(original, new Stack<UnityEngine.Object>());
            }

            return pools[original];
        }
        
        /// <summary>
        /// Lazily creates both the pool set and the free stack for a new original, which keeps the
        /// keys of pools and freeObjects identical.
        /// </summary>
        private Stack<UnityEngine.Object> GetFreeObjectStack(UnityEngine.Object original)
        {
            if (!pools.ContainsKey(original))
            {
                pools.Add(original, new HashSet<UnityEngine.Object>());
                freeObjects.Add(original, new Stack<UnityEngine.Object>());
            }

            return freeObjects[original];
        }

        /// <summary>
        /// Destroys every instance made for original, including copies still checked out, and
        /// forgets their checkouts. The pool keys stay, now empty. An original with no pool is
        /// ignored.
        /// </summary>
        public void ClearPool(UnityEngine.Object original)
        {
            if (pools.ContainsKey(original))
            {
                freeObjects[original].Clear();

                var pool = pools[original];
                foreach (var instance in pool)
                {
                    checkedOutObjects.Remove(instance);
                }
                
                // Iterates a copy so removing items from the set does not break the enumeration.
                var all = new List<UnityEngine.Object>(pool);
                
                for (var i = 0; i < all.Count; i++)
                {
                    var item = all[i];
                    pool.Remove(item);
                    Destroy(item);
                }
                
                pool.Clear();
            }
        }

        /// <summary>
        /// Clears each pool before dropping the maps; ClearPool only empties the sets, so
        /// enumerating pools.Keys stays valid here. Pending queued releases are discarded as well.
        /// </summary>
        private void ClearAllInternal()
        {
            foreach (var key in pools.Keys)
            {
                ClearPool(key);
            }

            objectsToFree.Clear();
            checkedOutObjects.Clear();
            freeObjects.Clear();
            pools.Clear();
        }
        
        private static ObjectPoolManager managerInstanceField;
        
        /// <summary>
        /// Resolves the manager from MainManager on first use and caches it; Unity's null check
        /// causes a destroyed cached manager to be looked up again.
        /// </summary>
        private static ObjectPoolManager managerInstance
        {
            get
            {
                if (managerInstanceField == null)
                {
                    managerInstanceField = MainManager.Instance.GetManager<ObjectPoolManager>();
                }

                return managerInstanceField;
            }
        }

        public static T Fetch<T>(UnityEngine.Object original) where T : UnityEngine.Object
        {
            return managerInstance.FetchInternal<T>(original);
        }
        
        public static GameObject Fetch(GameObject original, Vector3 position, Quaternion rotation, bool useWorldSpace, Transform parent = null)
        {
            return managerInstance.FetchInternal(original, position, rotation, useWorldSpace, parent);
        }
        
        /// <summary>
        /// The shorter overloads default to the original's local rotation and position, and to
        /// local space when no flag is given.
        /// </summary>
        public static GameObject Fetch(GameObject original, Vector3 position, bool useWorldSpace, Transform parent = null)
        {
            return Fetch(original, position, original.transform.localRotation, useWorldSpace, parent);
        }
        
        public static GameObject Fetch(GameObject original, Transform parent, bool useWorldSpace)
        {
            return Fetch(original, original.transform.localPosition, original.transform.localRotation, useWorldSpace, parent);
        }
        
        public static GameObject Fetch(GameObject original, Transform parent = null)
        {
            return Fetch(original, original.transform.localPosition, original.transform.localRotation, false, parent);
        }
        
        public static T Fetch<T>(UnityEngine.Component original, Vector3 position, Quaternion rotation, bool useWorldSpace, Transform parent = null) where T : Component
        {
            return managerInstance.FetchInternal<T>(original, position, rotation, useWorldSpace, parent);
        }
        
        public static T Fetch<T>(UnityEngine.Component original, Vector3 position, bool useWorldSpace, Transform parent = null) where T : Component
        {
            return Fetch<T>(original, position, original.transform.localRotation, useWorldSpace, parent);
        }
        
        public static T Fetch<T>(UnityEngine.Component original, Transform parent, bool useWorldSpace) where T : Component
        {
            return Fetch<T>(original, original.transform.localPosition, original.transform.localRotation, useWorldSpace, parent);
        }
        
        public static T Fetch<T>(UnityEngine.Component original, Transform parent = null) where T : Component
        {
            return Fetch<T>(original, original.transform.localPosition, original.transform.localRotation, false, parent);
        }

        /// <summary>
        /// Release is deferred to LateUpdate. True means it was queued, false means it was not; an
        /// object that never belonged to a pool is destroyed instead.
        /// </summary>
        public static bool Release(UnityEngine.Object instance)
        {
            return managerInstance.QueueReleasedInstances(instance);
        }
        
        public static void ClearAll()
        {
            managerInstance.ClearAllInternal();
        }

        /// <summary>
        /// These overloads only cast their argument and forward to Release(Object).
        /// </summary>
        [Obsolete("Use the Object overload")]
        public static bool Release(UnityEngine.Component instance)
        {
            return Release((UnityEngine.Object) instance);
        }
        
        [Obsolete("Use the Object overload")]
        public static bool Release(GameObject instance)
        {
            return Release((UnityEngine.Object) instance);
        }
        
        [Obsolete("Use the Object overload")]
        public static bool Release(IPoolable instance)
        {
            return Release(instance as UnityEngine.Object);
        }
        
        [Obsolete("Use the Object overload")]
        public static bool Release(PoolableObject instance)
        {
            return Release((UnityEngine.Object) instance);
        }
    }
}
