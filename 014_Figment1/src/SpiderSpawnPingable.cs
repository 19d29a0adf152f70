/*
 * Spawns spiders from a set of prefabs at random grounded spots within a radius, tracks them, and
 * fires triggers when one dies or when every spider across sibling spawners is gone. Int pings add
 * to a pending spawn count that Update works off, cycling through the prefabs in order. Spiders
 * move from activeSpiders to orbStateSpiders on entering the Orb state and leave either list when
 * Despawned. An empty active list asks each sibling to check for the end of the encounter. Bool
 * pings send spiders into retreat and remember how many to respawn. GetState and SetState write
 * and read the counters, both lists and the retreat count in the same order.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System.Collections.Generic;
using LinqExtensions;
using UnityEngine;

public sealed class SpiderSpawnPingable : PingableStateBehaviour
{
    /// <summary>
    /// Pairs a pooled spider with the prefab index it came from, so a save can allocate the same
    /// prefab again.
    /// </summary>
    [System.Serializable]
    public struct ActiveSpider
    {
        [SerializeField] private Spider spider;
        private int index;

        public Spider Spider => spider;



        public ActiveSpider(int index, Spider spider)
        {
            this.index = index;
            this.spider = spider;
        }

        /// <summary>
        /// Reads in the order Save writes: a one-byte prefab index, the position, then the spider's
        /// own state. The spider is allocated from the pool before its state is restored.
        /// </summary>
        public static ActiveSpider Load(IReader reader, Spider[] spiderPrefabs, Collider[] restrictToColliders)
        {
            int index = reader.ReadByte();
            Vector3 position = reader.ReadVector3();

            Spider spider = PoolManager.Allocate(spiderPrefabs[index], position);
            SpiderMovement spiderMovement = spider.GetComponent<SpiderMovement>();

            if (spiderMovement != null)
            {
                spiderMovement.RestrictToColliders = restrictToColliders;
            }

            spider.SetState(reader);

            return new ActiveSpider(index, spider);
        }

        public void Save(IWriter writer)
        {
            writer.WriteByte(index);
            writer.Write(spider.Position);

            spider.GetState(writer);
        }

        /// <summary>
        /// Called on a list element, it runs on a copy, so the list entry keeps its fields;
        /// SetState clears both lists right after freeing.
        /// </summary>
        public void Free()
        {
            PoolManager.Free(spider);

            spider = null;
            index = -1;
        }
    }

    [Tooltip("Invokes targets when a spider from this Spider Spawn Pinagable dies")]
    public BehaviourTriggerCollection onSpiderDeath = new BehaviourTriggerCollection("On Spider Death");

    [Tooltip("The radius in which spiders may be spawned.")]
    public float radius;
    [Tooltip("The object that the spiders will fly away from if set. Otherwise they will use the player")]
    public Transform spiderDieFlyAwayFrom;

    [Tooltip("The pingables/activatables to be called when all spiders die. Must be place on the first Spider Spawner in the hierarchy.")]
    public BehaviourTriggerCollection encounterEndTargets = new BehaviourTriggerCollection("On Encounter End");

    [HideInInspector]
    public SpiderSpawnPingable[] connectedSpiderSpawners;

    public Spider[] spiderPrefabs;

    [Tooltip("If this array contains colliders, any spider spawned by this component will be restricted to be above those colliders.")]
    public ColliderArray restrictToColliders;

    private SpiderCheck[] spiderChecks;

    private List<ActiveSpider> activeSpiders;
    private List<ActiveSpider> orbStateSpiders;
    /// <summary>
    /// Null means no retreat is pending; otherwise it holds how many spiders escaped, to be added
    /// back to spiderSpawnCount on reentry.
    /// </summary>
    private int? spiderRetreatCount;

    /// <summary>
    /// Prefab to try next; it wraps modulo the prefab count.
    /// </summary>
    private int nextIndex;

    private bool hasSpiderDied;
    private bool hasAllSpidersDied;

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers => base.Receivers.Concat(encounterEndTargets.Receivers);

    public int spiderSpawnCount = 0;

    /// <summary>
    /// connectedSpiderSpawners holds every spawner under the same parent, this one included, in
    /// hierarchy order. With no parent it is empty, and death handling then notifies no spawner.
    /// </summary>
    private void Awake()
    {
        hasAllSpidersDied = false;
        hasSpiderDied = false;
        this.activeSpiders = new List<ActiveSpider>();
        this.orbStateSpiders = new List<ActiveSpider>();
        this.nextIndex = 0;
        this.spiderSpawnCount = 0;
        InitializeSpiderChecks();

        if (transform.parent != null)
        {
            connectedSpiderSpawners = transform.parent.GetComponentsInChildren<SpiderSpawnPingable>();
        }
        else
        {
            connectedSpiderSpawners = new SpiderSpawnPingable[0];
        }
    }

    protected override void Start()
    {
        base.Start();

        // Keeps one pooled instance ready per prefab.
        foreach (Spider spider in spiderPrefabs)
        {
            PoolManager.PreAllocate(spider, 1);
        }

        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// Pushes the current death flags to the targets as they stand.
    /// </summary>
    public override void Propagate()
    {
        encounterEndTargets.Propagate(this, hasAllSpidersDied);
        onSpiderDeath.Propagate(this, hasSpiderDied);
    }

    /// <summary>
    /// For example, if 3 spiders retreated, a later false Bool ping adds 3 to the pending spawn
    /// count and clears the retreat.
    /// </summary>
    private void ReentryTriggered()
    {
        if (spiderRetreatCount.HasValue)
        {
            spiderSpawnCount += spiderRetreatCount.Value;
            spiderRetreatCount = null;
        }
    }

    /// <summary>
    /// Builds one overlap check per prefab from its CapsuleColliders, including inactive ones. Each
    /// capsule is placed by its transform's local position plus its center and checked against its
    /// own layer. A null prefab gets an empty check that never reports a collision.
    /// </summary>
    private void InitializeSpiderChecks()
    {
        this.spiderChecks = new SpiderCheck[spiderPrefabs.Length];

        for (int i = 0; i < spiderChecks.Length; i++)
        {
            if (spiderPrefabs[i] != null)
            {
                CapsuleCollider[] capsuleColliders = spiderPrefabs[i].GetComponentsInChildren<CapsuleCollider>(true);
                Capsule[] capsules = new Capsule[capsuleColliders.Length];
                int[] masks = new int[capsuleColliders.Length];

                for (int j = 0; j < capsules.Length; j++)
                {
                    capsules[j] = new Capsule(capsuleColliders[j].GetComponent<Transform>().localPosition + capsuleColliders[j].center, capsuleColliders[j].height, capsuleColliders[j].radius);
                    masks[j] = LayerUtility.LayerToMask(capsuleColliders[j].gameObject.layer);
                }

                spiderChecks[i] = new SpiderCheck(capsules, masks);
            }
            else
            {
                spiderChecks[i] = new SpiderCheck(new Capsule[0], new int[0]);
            }
        }
    }

    private void Update()
    {
        UpdateSpiderSpawn();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        GizmosUtility.DrawCircle(GetComponent<Transform>().position, this.radius, QuaternionUtility.identity);
    }

    /// <summary>
    /// Only the Orb and Despawned states affect bookkeeping; other states are ignored.
    /// </summary>
    private void SpiderStateChangedHandler(Spider spider, Spider.SpiderState state)
    {
        switch (state)
        {
            case Spider.SpiderState.Orb:
            case Spider.SpiderState.Despawned:
                HandleSpiderDeath(spider, state);
                break;
        }
    }

    /// <summary>
    /// Orb moves the spider to orbStateSpiders. Despawned removes it from whichever list holds it,
    /// unsubscribes and raises onSpiderDeath. The empty-list check below runs for both states, so
    /// the last active spider entering Orb already starts the end-of-encounter check.
    /// </summary>
    private void HandleSpiderDeath(Spider spider, Spider.SpiderState state)
    {
        if (state == Spider.SpiderState.Orb)
        {
            for (int i = 0; i < activeSpiders.Count; i++)
            {
                if (activeSpiders[i].Spider == spider)
                {
                    orbStateSpiders.Add(activeSpiders[i]);
                    activeSpiders.RemoveAt(i);
                    break;
                }
            }
        }

        if (state == Spider.SpiderState.Despawned)
        {
            for (int i = 0; i < orbStateSpiders.Count; i++)
            {
                if (orbStateSpiders[i].Spider == spider)
                {
                    orbStateSpiders[i].Spider.OnStateChanged -= SpiderStateChangedHandler;
                    orbStateSpiders.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < activeSpiders.Count; i++)
            {
                if (activeSpiders[i].Spider == spider)
                {
                    activeSpiders[i].Spider.OnStateChanged -= SpiderStateChangedHandler;
                    activeSpiders.RemoveAt(i);
                    break;
                }
            }

            onSpiderDeath.Invoke(this, true);
            hasSpiderDied = true;
        }

        if (activeSpiders.Count == 0)
        {
            for (int i = 0; i < connectedSpiderSpawners.Length; i++)
            {
                connectedSpiderSpawners[i].InvokeEncounterEnd();
            }
        }
    }

    /// <summary>
    /// Returns if any sibling still has active spiders; spiders in the Orb state don't count. Only
    /// the first sibling fires. For siblings A, B and C, when C's last spider leaves, C calls all
    /// three, but only A passes the check below.
    /// </summary>
    public void InvokeEncounterEnd()
    {
        for (int i = 0; i < connectedSpiderSpawners.Length; i++)
        {
            if (connectedSpiderSpawners[i].activeSpiders.Count > 0)
            {
                return;
            }
        }

        if (connectedSpiderSpawners[0] == this)
        {
            hasAllSpidersDied = true;
            encounterEndTargets.Invoke(this, hasAllSpidersDied);
        }
    }

    /// <summary>
    /// Spawns until the count runs out or an attempt fails; a failure keeps nextIndex, so the same
    /// prefab is tried next frame. With 3 prefabs, a count of 4 and nextIndex 0, prefabs 0, 1, 2
    /// and 0 spawn and nextIndex ends at 1.
    /// </summary>
    private void UpdateSpiderSpawn()
    {
        while (spiderSpawnCount > 0 && TrySpawnSpider(nextIndex))
        {
            spiderSpawnCount--;
            nextIndex = (this.nextIndex + 1) % spiderPrefabs.Length;
        }
    }

    /// <summary>
    /// Parameter types other than these four are logged and not passed on.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Reset:
            case PingParameterType.Bool:
            case PingParameterType.Int:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Reset kills the spiders, None makes them escape, and Int adds to the spawn count. Bool true
    /// starts a retreat only if spiders are active and none is pending; false restores a pending
    /// retreat.
    /// </summary>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Reset:
                KillSpiders();
                break;
            case PingParameterType.None:
                EscapeSpiders();
                break;
            case PingParameterType.Int:
                spiderSpawnCount += parameter.intParameter;
                break;
            case PingParameterType.Bool:
                if (parameter.boolParameter)
                {
                    if (activeSpiders.Count > 0 && spiderRetreatCount == null)
                    {
                        spiderRetreatCount = activeSpiders.Count;
                        EscapeSpiders();
                    }
                }
                else if (spiderRetreatCount != null)
                {
                    this.ReentryTriggered();
                }
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Doesn't touch the lists; spiders leave them through their later state changes.
    /// </summary>
    private void KillSpiders()
    {
        for (int i = 0; i < activeSpiders.Count; i++)
        {
            var flyAwayFrom = spiderDieFlyAwayFrom != null ? spiderDieFlyAwayFrom : PlayerManager.Transform;
            activeSpiders[i].Spider.FlyToDeath(flyAwayFrom);
        }
    }

    private void EscapeSpiders()
    {
        // Drops pending spawns but keeps a negative count: 5 becomes 0, while -2 stays -2.
        spiderSpawnCount = Mathf.Min(spiderSpawnCount, 0);
        for (int i = 0; i < activeSpiders.Count; i++)
        {
            activeSpiders[i].Spider.Escape();
            SpiderManager.Instance.DeactivateSpider(activeSpiders[i].Spider, CombatExitType.Escape);
        }
    }

    /// <summary>
    /// Tries up to three random points in the circle. Each point must ground on the navmesh, then
    /// through the prefab's SpiderMovement using its collider layer and the restriction colliders,
    /// and the capsule check 0.01 above the spot must find nothing. Initialize runs on the prefab's
    /// component because its collider and grounding are queried before any instance exists.
    /// </summary>
    private bool TrySpawnSpider(int index)
    {
        SpiderMovement spiderMovement = spiderPrefabs[index].GetComponent<SpiderMovement>();
        spiderMovement.Initialize();

        for (int i = 0; i < 3; i++)
        {
            Vector2 randomPosInCircle = Random.insideUnitCircle * radius;

            // The sample point is raised one unit before grounding.
            if (NavMeshManager.GetGroundedPosition((base.CachedTransform.position + new Vector3(randomPosInCircle.x, 0, randomPosInCircle.y)).AddY(1), out Vector3 spawnPosition))
            {
                if (spiderMovement.GetNavMeshGroundedPosition(spawnPosition, out spawnPosition, LayerUtility.LayerToMask(spiderMovement.collider.gameObject.layer), restrictToColliders))
                {
                    if (!spiderChecks[index].CheckCollision(VectorExtensions.AddY(spawnPosition, .01f)))
                    {
                        Spider instance = PoolManager.Allocate(spiderPrefabs[index], spawnPosition);
                        SpiderMovement spiderInstanceMovement = instance.GetComponent<SpiderMovement>();
                        if (spiderInstanceMovement != null)
                        {
                            spiderInstanceMovement.RestrictToColliders = restrictToColliders;
                        }
                        instance.gameObject.name = "Spider " + this.gameObject.name;
                        this.activeSpiders.Add(new ActiveSpider(index, instance));

                        // This subscription is what routes Orb and Despawned to HandleSpiderDeath;
                        // it is removed on Despawned.
                        instance.OnStateChanged += SpiderStateChangedHandler;

                        instance.Activate();

                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Must read exactly what GetState writes. Each death flag is stored only when its collection
    /// has activatable targets, so changing the targets changes the save layout. Current spiders
    /// are returned to the pool before the saved ones are allocated.
    /// </summary>
    public override void SetState(IReader reader)
    {
        BooleanReader booleanReader = new BooleanReader(reader);
        if (this.encounterEndTargets.HasActivatableTargets())
        {
            this.hasAllSpidersDied = booleanReader.Read();
        }

        if (this.onSpiderDeath.HasActivatableTargets())
        {
            this.hasSpiderDied = booleanReader.Read();
        }

        this.spiderSpawnCount = reader.ReadByte();
        this.nextIndex = reader.ReadByte();

        for (int i = 0; i < activeSpiders.Count; i++)
        {
            activeSpiders[i].Free();
        }

        for (int i = 0; i < orbStateSpiders.Count; i++)
        {
            orbStateSpiders[i].Free();
        }

        activeSpiders.Clear();
        orbStateSpiders.Clear();

        int activeSpiderCount = reader.ReadByte();
        int orbSpiderCount = reader.ReadByte();

        for (int i = 0; i < activeSpiderCount; i++)
        {
            ActiveSpider spider = ActiveSpider.Load(reader, spiderPrefabs, restrictToColliders);
            spider.Spider.OnStateChanged += SpiderStateChangedHandler;
            activeSpiders.Add(spider);
        }

        for (int i = 0; i < orbSpiderCount; i++)
        {
            ActiveSpider spider = ActiveSpider.Load(reader, spiderPrefabs, restrictToColliders);
            spider.Spider.OnStateChanged += SpiderStateChangedHandler;
            orbStateSpiders.Add(spider);
        }

        // The retreat count is optional: a boolean, then a byte only when that boolean is true.
        spiderRetreatCount = null;
        if (reader.ReadBoolean())
            spiderRetreatCount = reader.ReadByte();
    }

    public override void GetState(IWriter writer)
    {
        BooleanWriter booleanWriter = new BooleanWriter(writer);
        if (this.encounterEndTargets.HasActivatableTargets())
        {
            booleanWriter.Write(this.hasAllSpidersDied);
        }

        if (this.onSpiderDeath.HasActivatableTargets())
        {
            booleanWriter.Write(this.hasSpiderDied);
        }

        // The packed booleans are closed off before the plain byte fields, matching the order
        // SetState reads them.
        booleanWriter.Close();

        writer.WriteByte(this.spiderSpawnCount);
        writer.WriteByte(this.nextIndex);
        writer.WriteByte(activeSpiders.Count);
        writer.WriteByte(orbStateSpiders.Count);

        for (int i = 0; i < activeSpiders.Count; i++)
        {
            activeSpiders[i].Save(writer);
        }

        for (int i = 0; i < orbStateSpiders.Count; i++)
        {
            orbStateSpiders[i].Save(writer);
        }

        writer.Write(spiderRetreatCount.HasValue);
        if (spiderRetreatCount.HasValue)
            writer.WriteByte(spiderRetreatCount.Value);
    }

    /// <summary>
    /// Reports a hit as soon as any capsule's CheckCapsule returns true at the position with that
    /// capsule's mask; empty arrays give false.
    /// </summary>
    struct SpiderCheck
    {
        private Capsule[] capsules;
        private int[] masks;

        public SpiderCheck(Capsule[] capsules, int[] masks)
        {
            this.capsules = capsules;
            this.masks = masks;
        }

        public bool CheckCollision(Vector3 position)
        {
            for (int i = 0; i < capsules.Length; i++)
            {
                if (capsules[i].CheckCapsule(position, masks[i]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
