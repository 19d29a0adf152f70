using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Spawns toSpawn at the projectile's landing point.
/// </summary>
public sealed class ObjectSpawnerProjectile : GenericBombProjectile, IPoolable
{
    /// <summary>
    /// Fires when the object which the projectile spawned is destroyed.
    /// </summary>
    public event System.Action OnSpawnedObjectDestroyed
    {
        add { onSpawnedObjectDestroyed.Subscribe(value); }
        remove { onSpawnedObjectDestroyed.Unsubscribe(value); }
    }
    
    /// <summary>
    /// Prefab of whatever object to spawn
    /// </summary>
    public GameObject toSpawn;
    
    /// <summary>
    /// Transform with which to spawn toSpawn. If this is not set, will spawn at the location the projectile is thrown to.
    /// </summary>
    public Transform spawnTransform;

    private GameObject feedBackObject;
    private SafeAction onSpawnedObjectDestroyed = new SafeAction();
    
    protected override void Start()
    {
        base.Start();
        
        PoolManager.PreAllocate(toSpawn, 1);
    }

    /// <summary>
    /// Spawns toSpawn after the base explosion, either at spawnTransform or at the navmesh point
    /// closest to the bomb. Listeners are notified when the spawned object is destroyed.
    /// </summary>
    protected override void Explode()
    {
        base.Explode();

        if (toSpawn != null)
        {

            Vector3 position = spawnTransform != null ? spawnTransform.position : NavMeshUtility.GetClosestPosition(transform.position);

            feedBackObject = PoolManager.Allocate(toSpawn, position);
            IOnDestroyedFeedback spawned = feedBackObject.GetComponent<IOnDestroyedFeedback>();
            if (spawned != null)
            {
                // The listeners are cleared after each notification and on reset, so subscribers
                // have to subscribe again for every throw.
                spawned.OnDestroyed += SpawnedObjectDestroyed;
            }
        }
        else
        {
            onSpawnedObjectDestroyed.Clear();
        }
    }

    protected override void DoReset()
    {
        base.DoReset();
        onSpawnedObjectDestroyed.Clear();
    }

    private void SpawnedObjectDestroyed()
    {
        // The event is raised only while the spawned object is still active. Either way the
        // subscribers are cleared.
        if (feedBackObject.activeSelf)
        {
            onSpawnedObjectDestroyed.Invoke();
        }

        onSpawnedObjectDestroyed.Clear();
    }

    protected override void OnFree()
    {
        base.OnFree();
    }
}
