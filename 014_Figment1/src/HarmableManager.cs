using ZaldeLix.Identifiable;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Bundles all <see cref="IHarmable">IHarmable's</see> together in one place.
/// </summary>
public sealed class HarmableManager : MonoBehaviour, IEnumerable<IHarmable>
{
    private static HarmableManager instance;
    public static HarmableManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }
    /// <summary>
    /// Ensures that an instance of <see cref="HarmableManager"/> exists in the scene.
    /// </summary>
    public static void EnsureExistence()
    {
        if (instance == null)
        {
            // A HarmableManager already in the scene is preferred over a new one.
            HarmableManager instance = FindObjectOfType<HarmableManager>();

            if (instance == null)
            {
                GameObject gameObject = new GameObject("HarmableManager", typeof(HarmableManager));
                instance = gameObject.GetComponent<HarmableManager>();
            }

            HarmableManager.instance = instance;

            instance.Initialize();
        }
    }

    private Dictionary<IHarmable, List<Collider>> harmableToCollider;
    /// <summary>
    /// The reverse index gives per-collider lookups without scanning every harmable.
    /// </summary>
    private Dictionary<Collider, List<IHarmable>> colliderToHarmable;

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    private void Start()
    {
        // Start does nothing for the instance already adopted through Instance, so its maps are
        // not reset.
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning($"Multiple Harmable Managers in scene.");
            Destroy(this);
        }
    }

    private void Initialize()
    {
        // Initialize moves the manager under the scene root.
        transform.parent = ManagerRoot.SceneRoot;

        harmableToCollider = new Dictionary<IHarmable, List<Collider>>();
        colliderToHarmable = new Dictionary<Collider, List<IHarmable>>();
    }

    /// <summary>
    /// Removes a <see cref="IHarmable"/> from the manager.
    /// </summary>
    /// <param name="harmable">The <see cref="IHarmable"/> to remove.</param>
    public static void Remove(IHarmable harmable) => Instance.RemoveInternal(harmable);

    /// <summary>
    /// Adds a <see cref="IHarmable"/> to the manager.
    /// </summary>
    /// <param name="harmable">The <see cref="IHarmable"/> to add.</param>
    /// <param name="colliders">The <see cref="Collider">Collider's</see> which make up the <see cref="IHarmable"/>, if any.</param>
    public static void Add(IHarmable harmable, params Collider[] colliders) => Instance.AddInternal(harmable, colliders);

    /// <summary>
    /// The internal method for adding a <see cref="IHarmable"/> to the manager.
    /// </summary>
    /// <param name="harmable">The <see cref="IHarmable"/> to add.</param>
    /// <param name="colliders">The <see cref="Collider">Collider's</see> which make up the <see cref="IHarmable"/>, if any.</param>
    private void AddInternal(IHarmable harmable, params Collider[] colliders)
    {
        // When no colliders are given, nothing is registered, so the harmable does not appear in
        // enumeration.
        if (colliders != null)
        {
            for (int i = 0; i < colliders.Length; i++)
            {
                // Both maps are updated together, so each collider-harmable pair is listed in both
                // directions.
                AddToColliderToHarmable(colliders[i], harmable);
                AddToHarmableToCollider(harmable, colliders[i]);
            }
        }
    }

    /// <summary>
    /// The internal method for removing a <see cref="IHarmable"/> from the manager.
    /// </summary>
    /// <param name="harmable">The <see cref="IHarmable"/> to remove.</param>
    private void RemoveInternal(IHarmable harmable)
    {
        if (harmableToCollider.TryGetValue(harmable, out List<Collider> colliders))
        {
            // Remove from colliders
            for (int i = 0; i < colliders.Count; i++)
            {
                RemoveFromColliderToHarmable(colliders[i], harmable);
            }
        }

        // The harmable is removed from the forward map only after its colliders are detached,
        // since the list comes from that entry.
        RemoveFromHarmableToCollider(harmable);
    }

    private void AddToColliderToHarmable(Collider collider, IHarmable harmable)
    {
        // Create entry if it doesn't exist
        if (!colliderToHarmable.TryGetValue(collider, out List<IHarmable> harmables))
        {
            harmables = new List<IHarmable>(1);
            colliderToHarmable.Add(collider, harmables);
        }

        // Add
        if (!harmables.AOTContains(harmable))
        {
            harmables.Add(harmable);
        }
    }

    private void AddToHarmableToCollider(IHarmable harmable, Collider collider)
    {
        // Create entry if it doesn't exist
        if (!harmableToCollider.TryGetValue(harmable, out List<Collider> colliders))
        {
            colliders = new List<Collider>(1);
            harmableToCollider.Add(harmable, colliders);
        }

        // Add
        if (!colliders.AOTContains(collider))
        {
            colliders.Add(collider);
        }
    }

    private void RemoveFromHarmableToCollider(IHarmable harmable)
    {
        harmableToCollider.Remove(harmable);
    }

    private void RemoveFromColliderToHarmable(Collider collider, IHarmable harmable)
    {
        if (colliderToHarmable.TryGetValue(collider, out List<IHarmable> harmables))
        {
            // A collider whose list becomes empty keeps its entry, so later lookups return an
            // empty list rather than null.
            harmables.Remove(harmable);
        }
    }

    /// <summary>
    /// Gets all <see cref="IHarmable">IHarmable's</see> which this <see cref="Collider"/> belongs to.
    /// </summary>
    /// <param name="collider">The collider to get the <see cref="IHarmable">IHarmable's</see> of.</param>
    public static List<IHarmable> GetHarmables(Collider collider) => Instance.GetHarmablesInternal(collider);

    /// <summary>
    /// The internal method for getting all <see cref="IHarmable">IHarmable's</see> which a given collider belongs to.
    /// </summary>
    /// <param name="collider">The collider to get the <see cref="IHarmable">IHarmable's</see> of.</param>
    private List<IHarmable> GetHarmablesInternal(Collider collider)
    {
        // Returns null for a collider that was never registered; callers must check.
        List<IHarmable> harmables = null;
        colliderToHarmable.TryGetValue(collider, out harmables);
        return harmables;
    }

    /// <summary>
    /// Enumerates only harmables registered with at least one collider.
    /// </summary>
    public IEnumerator<IHarmable> GetEnumerator()
    {
        // GetEnumerator for keys
        return harmableToCollider.Keys.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
