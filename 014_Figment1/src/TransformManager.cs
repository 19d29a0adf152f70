/*
 * Lazily created singleton whose own transform is the root of a tree of named container objects
 * addressed by slash-separated paths. Add walks the path one segment at a time, matching children
 * by name case-insensitively and creating any missing ones, then reparents the given transform
 * under the last node. Remove walks the same way without creating anything, then detaches and
 * destroys the node it finds. Empty segments and "." are skipped, so an empty path, "/" or "./"
 * all resolve to the manager's own transform.
 */
using System;
using UnityEngine;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Parents transforms under named child paths of this manager.
/// </summary>
public sealed class TransformManager : MonoBehaviour
{
    private static TransformManager instance;
    public static TransformManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    /// <summary>
    /// Set in Initialize; every path lookup starts here.
    /// </summary>
    Transform root;

    public static void EnsureExistence()
    {
        if (instance != null)
            return;

        TransformManager manager = FindObjectOfType<TransformManager>();
        if (manager == null)
        {
            GameObject go = new GameObject(nameof(TransformManager), typeof(TransformManager));
            manager = go.GetComponent<TransformManager>();
        }
        instance = manager;
        manager.Initialize();
    }

    private void Initialize()
    {
        root = GetComponent<Transform>();
        // The manager itself lives under the scene root.
        transform.SetParent(ManagerRoot.SceneRoot);
    }

    private void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning("Multiple GameObject Managers in scene.");
            // Only the duplicate component is destroyed, not its GameObject.
            Destroy(this);
        }
    }

    /// <summary>
    /// Overloads without a path parent directly under the manager. Overloads without the flag keep
    /// the world position.
    /// </summary>
    public static void Add(Transform transform) => Instance.AddInternal(transform, string.Empty, true);
    public static void Add(Transform transform, string path) => Instance.AddInternal(transform, path, true);
    public static void Add(Transform transform, bool worldPositionStays) => Instance.AddInternal(transform, string.Empty, worldPositionStays);
    public static void Add(Transform transform, string path, bool worldPositionStays) => Instance.AddInternal(transform, path, worldPositionStays);
    public static bool Remove(string path) => Instance.RemoveInternal(path);

    private bool RemoveInternal(string path)
    {
        Transform transform = GetObject(path);
        if (transform != null)
        {
            // Destroy only takes effect at the end of the frame. Detaching first takes the node
            // out of the tree right away, so a lookup later in the same frame no longer finds it.
            transform.SetParent(null, true);
            Destroy(transform.gameObject);
            return true;
        }
        else
        {
            return false;
        }
    }

    private void AddInternal(Transform transform, string path, bool worldPositionStays)
    {
        Transform parent = GetCreateObject(path);
        transform.SetParent(parent, worldPositionStays);
    }

    private Transform GetObject(string path)
    {
        // For example, "UI/./Popups//" splits into "UI", ".", "Popups", "", "", and only UI and
        // Popups are looked up.
        string[] segments = path.Split('/');
        Transform current = Root;

        for (int i = 0; i < segments.Length; i++)
        {
            if (string.IsNullOrEmpty(segments[i]) || segments[i] == ".")
                continue;

            current = GetObject(segments[i], current);
            if (current == null)
            {
                // Stops at the first missing segment, so a lookup never creates objects.
                return null;
            }
        }
        return current;
    }

    private Transform GetCreateObject(string path)
    {
        string[] segments = path.Split('/');
        Transform current = Root;

        for (int i = 0; i < segments.Length; i++)
        {
            if (string.IsNullOrEmpty(segments[i]) || segments[i] == ".")
                continue;

            // Creates each missing level in turn. For example, "A/B" with only A present creates B
            // under A and returns B.
            current = GetCreateObject(segments[i], current);
        }
        return current;
    }

    private Transform GetCreateObject(string name, Transform parent, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
    {
        Transform child = GetObject(name, parent, comparison);

        // When several children share a name, the first one in sibling order is used.
        return child == null ? CreateObject(name, parent) : child;
    }

    private Transform GetObject(string name, Transform parent, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
    {
        int childCount = parent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child != null && child.name.Equals(name, comparison))
            {
                return child;
            }
        }
        return null;
    }

    private Transform CreateObject(string name, Transform parent)
    {
        GameObject newChild = new GameObject(name);
        Transform newTransform = newChild.GetComponent<Transform>();
        // A new GameObject starts at the origin with identity rotation and unit scale. Parenting
        // with worldPositionStays false keeps those as local values, so the container sits exactly
        // on its parent.
        newTransform.SetParent(parent, false);
        return newTransform;
    }

    private Transform Root => root;
}
