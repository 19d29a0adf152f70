using System;
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Manages the pooling of mono behaviours.
/// </summary>
public sealed class PoolManager : MonoBehaviour
{
    /// <summary>
    /// The pool manager instance.
    /// </summary>
    public static PoolManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }
    private static PoolManager instance;

    /// <summary>
    /// Ensures the pool manager exists.
    /// </summary>
    public static void EnsureExistence()
    {
        // Unity == treats a destroyed manager as null, so it is replaced.
        if (instance == null)
        {
            PoolManager poolManager = FindObjectOfType<PoolManager>();

            if (poolManager == null)
            {
                GameObject managerObject = new GameObject("PoolManager", new Type[] { typeof(PoolManager) });
                poolManager = managerObject.GetComponent<PoolManager>();
            }

            instance = poolManager;
            instance.Initialize();
        }
    }

    /// <summary>
    /// Requests deallocation of objects of the type <paramref name="type"/>.
    /// </summary>
    public static event Action<Type> OnDeallocationRequest
    {
        // Subscribing or unsubscribing creates the manager if needed.
        add => Instance.onDeallocationRequest.Subscribe(value);
        remove => Instance.onDeallocationRequest.Unsubscribe(value);
    }

    /// <inheritdoc/>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            LogWarning("Multiple Pool Managers in scene.");
            Destroy(this);
        }
    }

    //Create object pool and pool transform
    // - as child of instance transform
    void Initialize()
    {
        // Pools are keyed by prefab instance ID. instanceToPrefab maps each clone's ID to its
        // prefab's ID. Entries stay after Free, so Contains stays true.
        objectPool = new Dictionary<int, Stack<GameObject>>();
        instanceToPrefab = new Dictionary<int, int>();
        cachedTransform = GetComponent<Transform>();
        cachedTransform.parent = ManagerRoot.SceneRoot;
    }

    /// <summary>
    /// Requests deallocation of objects of the type <paramref name="type"/>.
    /// </summary>
    /// <param name="type"></param>
    public static void TryRequestDeallocation(Type type)
    {
        Instance.onDeallocationRequest.Invoke(type);
    }

    #region Pre Allocation

    /// <summary>
    /// Preallocates <paramref name="count"/> objects in the pool using the prefab that <paramref name="component"/> is attached to.
    /// </summary>
    /// <param name="component"></param>
    /// <param name="count"></param>
    public static void PreAllocate(Component component, int count = 1)
    {
        if (component != null)
        {
            PreAllocate(component.gameObject, count);
        }
    }

    /// <summary>
    /// Preallocates <paramref name="count"/> objects in the pool using <paramref name="prefab"/>.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="count"></param>
    public static void PreAllocate(GameObject prefab, int count = 1)
    {
        Instance.PreAllocateInternal(prefab, count);
    }

    /// <summary>
    /// Tops the free pool up to count rather than adding count. For example, count 5 with 3 free
    /// creates 2, and count ≤ free creates none. Clones currently in use don't count.
    /// </summary>
    void PreAllocateInternal(GameObject prefab, int count)
    {
        if (prefab == null)
        {
            return;
        }

        var prefabId = prefab.GetInstanceID();
        Stack<GameObject> pool = OpenOrCreatePool(prefabId);
        int newCount = Mathf.Max(count - pool.Count, 0);

        for (int i = 0; i < newCount; i++)
        {
            var newObject = CreateObject(prefabId, prefab);
            // Preallocated clones are pushed inactive and without IPoolable.Allocate hooks.
            newObject.SetActive(false);
            pool.Push(newObject);
        }
    }
    #endregion

    #region Allocation

    /// <summary>
    /// Allocates an unused instance from the prefab that <paramref name="component"/> instantiates and returns it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="component"></param>
    /// <returns></returns>
    public static T Allocate<T>(T component) where T : Component
    {
        return Allocate(component, activated: true, position: default);
    }

    /// <summary>
    /// Allocates an unused instance from the prefab that <paramref name="component"/> instantiates and returns it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="component"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    public static T Allocate<T>(T component, Vector3 position) where T : Component
    {
        return Allocate(component, activated: true, position);
    }

    /// <summary>
    /// Allocates an unused instance from the prefab that <paramref name="component"/> instantiates and returns it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="component"></param>
    /// <param name="activated">Whether or not the gameobject is set to active.</param>
    /// <param name="position">The position that the gameobject is moved to.</param>
    /// <returns></returns>
    public static T Allocate<T>(T component, bool activated, Vector3 position = default) where T : Component
    {
        return Instance.AllocateInternal(component, activated, position);
    }

    /// <summary>
    /// Allocates an unused instance from <paramref name="prefab"/> and returns it.
    /// </summary>
    /// <param name="prefab"></param>
    /// <returns></returns>
    public static GameObject Allocate(GameObject prefab)
    {
        return Allocate(prefab, activated: true);
    }

    /// <summary>
    /// Allocates an unused instance from <paramref name="prefab"/> and returns it.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    public static GameObject Allocate(GameObject prefab, Vector3 position)
    {
        return Instance.AllocateInternal(prefab, activated: true, position);
    }

    /// <summary>
    /// Allocates an unused instance from <paramref name="prefab"/> and returns it.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="activated">Whether or not the gameobject is set to active.</param>
    /// <returns></returns>
    public static GameObject Allocate(GameObject prefab, bool activated)
    {
        return Instance.AllocateInternal(prefab, activated, default);
    }

    T AllocateInternal<T>(T component, bool activated, Vector3 position) where T : Component
    {
        if (component == null)
        {
            LogWarning("Attempting to allocate destroyed/null component");
            return null;
        }
        else
        {
            return AllocateInternal(component.gameObject, activated, position).GetComponent<T>();
        }
    }

    /// <summary>
    /// The Stack makes the most recently freed clone the first reused.
    /// </summary>
    GameObject AllocateInternal(GameObject prefab, bool activated, Vector3 position)
    {
        if (prefab == null)
        {
            LogWarning("Attempting to allocate destroyed/null prefab");
            return null;
        }
        var prefabId = prefab.GetInstanceID();

        GameObject gameObject = GetFromPool(prefabId);
        if (gameObject == null)
        {
            gameObject = CreateObject(prefabId, prefab);
        }

        // Position defaults to the origin, so overloads without a position move the clone to
        // (0,0,0).
        gameObject.SetActive(activated);
        gameObject.transform.position = position;

        // Hooks run after activation and placement. Only active components are found, so with
        // activated false no Allocate hook runs. FreeObject passes true and reaches inactive ones.
        AllocateObject(gameObject);

        return gameObject;
    }

    #endregion

    /// <summary>
    /// True for any clone this pool ever created, whether free or in use.
    /// </summary>
    internal static bool Contains(GameObject clone)
    {
        if (clone == null)
        {
            return false;
        }
        else
        {
            return Instance.instanceToPrefab.ContainsKey(clone.GetInstanceID());
        }
    }

    /// <summary>
    /// Creates a pooled instance of <paramref name="prefab"/>.
    /// </summary>
    GameObject CreateObject(int prefabId, GameObject prefab)
    {
        GameObject gameObject;

        // Instantiated without a parent, then moved under the pool root. Allocate hooks are not
        // run here.
        gameObject = UnityEngine.Object.Instantiate(prefab);

        instanceToPrefab.Add(gameObject.GetInstanceID(), prefabId);
        gameObject.GetComponent<Transform>().SetParent(cachedTransform);
        
        return gameObject;
    }

    #region Deallocation

    /// <summary>
    /// Frees an instance of associated with this component and deactivates it. The gameobject must have been allocated from the pool prior.
    /// </summary>
    /// <param name="gameObject"></param>
    public static void Free(GameObject gameObject)
    {
        Instance.FreeInternal(gameObject);
    }

    /// <summary>
    /// Frees an instance of this component and deactivates it. The gameobject must have been allocated from the pool prior.
    /// </summary>
    /// <param name="component"></param>
    public static void Free(Component component)
    {
        Instance.FreeInternal(component);
    }

    void FreeInternal(Component component)
    {
        if (component == null)
        {
            LogWarning("Attempting to free destroyed/null component");
            return;
        }
        else
        {
            FreeInternal(component.gameObject);
        }
    }

    void FreeInternal(GameObject gameObject)
    {   
        if (gameObject == null)
        {
            LogWarning("Attempting to free destroyed/null gameobject");
            return;
        }

        var instanceId = gameObject.GetInstanceID();

        // An object not created by the pool is warned about and left untouched.
        if (!instanceToPrefab.TryGetValue(instanceId, out var prefabId))
        {
            LogWarning("Gameobject {0} was never allocated.", gameObject);
            return;
        }

        // Free hooks run while the object is still active and under its current parent, before
        // deactivation and reparenting.
        FreeObject(gameObject);
        AddToPool(prefabId, gameObject);

        gameObject.SetActive(false);
        // Clones reparented elsewhere while in use return under the pool root.
        gameObject.transform.SetParent(cachedTransform);
    }

    void AddToPool(int prefabId, GameObject gameObject)
    {
        Stack<GameObject> pool = OpenOrCreatePool(prefabId);
        
        // Duplicate check is a linear scan of this prefab's free stack.
        foreach (var item in pool)
        {
            if (item == gameObject)
            {
                LogWarning("{0} was already free.", gameObject.name);
                return;
            }
        }

        pool.Push(gameObject);
    }

    Stack<GameObject> OpenOrCreatePool(int prefabId)
    {
        if (!objectPool.TryGetValue(prefabId, out var pool))
        {
            pool = new Stack<GameObject>();
            objectPool.Add(prefabId, pool);
        }

        return pool;
    }

    GameObject GetFromPool(int prefabId)
    {
        if (objectPool.TryGetValue(prefabId, out var pool) && pool.Count > 0)
        {
            return pool.Pop();
        }

        return null;
    }
    #endregion

    /// <summary>
    /// The shared allocationCache makes these calls non-reentrant. A hook that allocates or frees a
    /// pooled object clears the list mid-loop.
    /// </summary>
    static void FreeObject(GameObject gameObject)
    {
        var components = Instance.allocationCache;
        components.Clear();
        gameObject.GetComponentsInChildren(true, components);

        for (int i = 0; i < components.Count; i++)
        {
            components[i].Free();
        }
    }

    static void AllocateObject(GameObject gameObject)
    {
        var components = Instance.allocationCache;
        components.Clear();
        gameObject.GetComponentsInChildren(components);

        for (int i = 0; i < components.Count; i++)
        {
            components[i].Allocate();
        }
    }
    
    /// <summary>
    /// Uses the static instance as the log context.
    /// </summary>
    static void LogWarning(string format, params object[] args)
    {
        instance.Warning("[PoolManager] " + format, args);
    }

    private Transform cachedTransform;
    private Dictionary<int, Stack<GameObject>> objectPool;
    private Dictionary<int, int> instanceToPrefab;
    private SafeAction<Type> onDeallocationRequest = new SafeAction<Type>();
    private List<IPoolable> allocationCache = new List<IPoolable>(32);
}
