/*
 * Moves one shared gas audio source to the active gas cloud nearest the player. If no cloud is
 * active or no player exists, the source is moved far away. The singleton is created on demand:
 * EnsureExistence reuses a GasCloudManager already in the scene or awaits
 * ManagerManager.CreateManager. Until an instance exists, SetActive calls are queued in
 * pendingActivations and replayed after Initialize.
 */
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.LegacyManagers;

public sealed class GasCloudManager : MonoBehaviour
{
    private static GasCloudManager instance = null;
    /// <summary>
    /// Set while CreateManager is awaited. Further EnsureExistence calls return at once instead of
    /// starting a second creation.
    /// </summary>
    private static bool creating = false;
    /// <summary>
    /// Pairs of (cloud, active) are held in call order until an instance exists.
    /// </summary>
    private static readonly List<KeyValuePair<PoisonGasCloud, bool>> pendingActivations = new List<KeyValuePair<PoisonGasCloud, bool>>();

    private readonly Vector3 FAR_AWAY = Vector3Utility.one * 100000;

    public GameObject audioSourcePrefab;

    private GameObject audioSource;
    private HashSet<PoisonGasCloud> activeGasClouds;
    private float audioSourceRadius;

    public static GasCloudManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    /// <summary>
    /// This method is async void, so callers cannot wait on it. Instance and SetActive can still
    /// see no instance if creation has not finished when this returns.
    /// </summary>
    public static async void EnsureExistence()
    {
        if (HasInstance || creating)
        {
            return;
        }
        
        var loaded_instance = FindObjectOfType<GasCloudManager>();
        if(loaded_instance == null)
        {
            creating = true;
            try
            {
                loaded_instance = await ManagerManager.CreateManager<GasCloudManager>();
            }
            finally
            {
                creating = false;
            }
        }

        instance = loaded_instance;
        loaded_instance.Initialize();
        // Replay happens in queue order. If one cloud was queued more than once, its last entry
        // decides whether it ends up in the active set.
        foreach (var pending in pendingActivations)
        {
            loaded_instance.SetActiveInternal(pending.Key, pending.Value);
        }
        pendingActivations.Clear();
    }

    public static bool HasInstance
    {
        get
        {
            return instance != null;
        }
    }

    public static void SetActive(PoisonGasCloud gasCloud, bool active)
    {
        EnsureExistence();
        // If creation is still pending, the request is queued and applied by EnsureExistence once
        // the instance is ready.
        if (!HasInstance)
        {
            pendingActivations.Add(new KeyValuePair<PoisonGasCloud, bool>(gasCloud, active));
            return;
        }
        instance.SetActiveInternal(gasCloud, active);
    }

    public static float AudioSourceRadius
    {
        get
        {
            return Instance.audioSourceRadius;
        }
    }

    private void Initialize()
    {
        transform.SetParent(ManagerRoot.SceneRoot, true);
        audioSource = Instantiate(audioSourcePrefab);
        audioSource.transform.SetParent(transform);
        activeGasClouds = new HashSet<PoisonGasCloud>();
        // The radius stays 0 if the audio prefab has no AudioSource. Otherwise it takes that
        // source's maxDistance.
        audioSourceRadius = 0;

        var audioSourceComponent = audioSource.GetComponent<AudioSource>();
        if(audioSourceComponent != null)
        {
            audioSourceRadius = audioSourceComponent.maxDistance;
        }
    }

    private void Update()
    {
        if (activeGasClouds.Count > 0 && PlayerManager.PlayerExists)
        {
            var playerPosition = PlayerManager.Position;
            var minDist = float.PositiveInfinity;
            var targetPosition = Vector3Utility.zero;

            foreach (var gasCloud in activeGasClouds)
            {
                var dist = Vector3.SqrMagnitude(playerPosition - gasCloud.Position);
                // Squared distances are compared, which avoids square roots. Because of <=, a tie
                // goes to the cloud visited later in the set.
                if (dist <= minDist)
                {
                    minDist = dist;
                    targetPosition = gasCloud.Position;
                }
            }
            audioSource.transform.position = targetPosition;
        }
        else
        {
            audioSource.transform.position = FAR_AWAY;
        }
    }

    private void SetActiveInternal(PoisonGasCloud gasCloud, bool active)
    {
        if (active)
        {
            activeGasClouds.Add(gasCloud);
        }
        else
        {
            activeGasClouds.Remove(gasCloud);
        }
    }
}
