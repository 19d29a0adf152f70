/*
 * Coordinates the spiders in combat around the player through a single manager instance. Spiders
 * join and leave through Activate/DeactivateSpider, which raise a retarget flag. Once
 * flankTargetUpdateDelay has passed, SetTargets spreads one direction per spider around a jittered
 * goal and writes the result into each spider's PlayerOffset. Separately, at most one spider per
 * attackDelay is picked to attack, by weighing its distance and its angle to the player's facing.
 * AddPathPositions is called by each spider's movement to bend a player-relative route around the
 * innermost ring.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ZaldeLix.Utility;
using ZaldeLix.State;
using ZaldeLix.LegacyManagers;

[DisallowMultipleComponent]
public sealed class SpiderManager : MonoBehaviour
{
    #region Fields & Properties

    /// <summary>
    /// One arc point per 22.5 degrees of turn; see the step count in AddPathPositions.
    /// </summary>
    private const float PATH_POINTS_PER_ANGLE = 1 / 22.5f;

    private static SpiderManager instance = null;
    /// <summary>
    /// Ring radii around the player in ascending order, which GetNearestCircle relies on. The first
    /// is also the circle AddPathPositions routes around, and the last only serves as an upper
    /// midpoint bound.
    /// </summary>
    private static readonly float[] CIRCLE_RADIUSES = new float[]
    {
        4.5f,
        5.5f,
        7f,
        10f,
        100f
    };

    public static SpiderManager Instance
    {
        get
        {
            // Lazily finds or creates the manager, so callers may use Instance before any Start
            // has run.
            EnsureExistence();
            return instance;
        }
    }
    public static bool Exist { get { return instance != null; } }

    public bool blockingEnabled = true;
    public bool attackEnabled = true;
    public bool attackPredictionEnabled = true;
    public float flankTargetUpdateDelay = 2;
    public float attackDelay = 2;
    public float goalRandomRange = 2;

    public List<Spider> Spiders { get; private set; }

    /// <summary>
    /// Earliest time the next SetTargets may run; NegativeInfinity lets the first request through
    /// at once.
    /// </summary>
    private float nextTarget = float.NegativeInfinity;
    /// <summary>
    /// Starts at 0, so the first attack can happen on the first frame that has an eligible spider.
    /// </summary>
    private float nextAttack;
    /// <summary>
    /// Set by SetDirty and cleared only after SetTargets actually runs, so requests made during the
    /// delay are merged into one.
    /// </summary>
    private bool updateRequested = false;
    private Spider attacker;
    private HashSet<Spider> activeSpiders; 

    #endregion

    #region Methods

    #region Monobehaviour Methods

    public static void EnsureExistence()
    {
        if (Exist) return;

        // Reuses a manager already in the scene before creating a new GameObject. Either way
        // Initialize runs here, and the later Start sees instance == this and does not initialize
        // again.
        SpiderManager manager = FindObjectOfType<SpiderManager>();
        if (manager == null)
        {
            GameObject o = new GameObject("SpiderManager", typeof(SpiderManager));
            manager = o.GetComponent<SpiderManager>();
        }
        instance = manager;
        manager.Initialize();
    }

    private void Start()
    {
        // Destroy(this) removes only the duplicate component, not its GameObject.
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning("Multiple Spider Managers in scene.");
            Destroy(this);
        }
    }
    private void Initialize()
    {
        transform.parent = ManagerRoot.SceneRoot;

        nextTarget = float.NegativeInfinity;
        Spiders = new List<Spider>();
        activeSpiders = new HashSet<Spider>();
    }

    public void ActivateSpider(Spider spider)
    {
        // HashSet.Add returns false for a spider already active, so no retarget is requested, but
        // the combat variable and AddCombatant still run.
        bool activated = activeSpiders.Add(spider);

        if (activated) SetDirty();

        VariableManager.Set(Variable.SpidersInCombat, (byte)activeSpiders.Count);
        CombatManager.Instance.AddCombatant(spider);
    }
    /// <summary>
    /// De-activates a spider.
    /// </summary>
    /// <param name="spider">The spider to be de-activated.</param>
    /// <param name="exitType">How the spider exits combat.</param>
    public void DeactivateSpider(Spider spider, CombatExitType exitType)
    {
        // Both overloads share RemoveSpider and differ only in the CombatManager call.
        RemoveSpider(spider);
        CombatManager.Instance.RemoveCombatant(spider, exitType);
    }
    public void DeactivateSpider(Spider spider)
    {
        RemoveSpider(spider);
        CombatManager.Instance.RemoveCombatant(spider);
    }
    private void RemoveSpider(Spider spider)
    {
        // Removing a spider that was not active returns false and leaves the retarget flag alone.
        bool deactivated = activeSpiders.Remove(spider);
        if (deactivated) SetDirty();

        VariableManager.Set(Variable.SpidersInCombat, (byte)activeSpiders.Count);
    }
    #endregion

    public void SetDirty()
    {
        updateRequested = true;
    }

    #region Updates
    private void Update()
    {
        UpdateTargets();
        UpdateAttacker();
    }

    private void UpdateTargets()
    {
        if (updateRequested && Time.time > nextTarget)
        {
            SetTargets();
            updateRequested = false;
            nextTarget = Time.time + flankTargetUpdateDelay;
        }
    }


    private void UpdateAttacker()
    {
        // When no spider qualifies, nextAttack is not advanced, so selection is retried every
        // frame.
        if (activeSpiders.Count < 1 || Time.time < nextAttack) return;

        attacker = null;
        float bestWeight = float.NegativeInfinity;
        Vector2 p = PlayerManager.Position.xz();
        Vector2 pf = PlayerManager.Forward.xz();

        foreach (var spider in activeSpiders)
        {
            Vector2 s = spider.Position.xz();
            // incident is the cosine between the player's facing and the direction to the spider:
            // 1 straight ahead, -1 straight behind.
            AttackSpider attackSpider = new AttackSpider(spider, Vector2.Dot(pf, (s - p).normalized), p.SquareDistance(s));
            float attackWeight = attackSpider.AttackWeight;

            if (attackSpider.CanAttack && attackWeight > bestWeight)
            {
                attacker = spider;
                bestWeight = attackWeight;
            }
        }

        // With attackEnabled off the best spider is still chosen and stored in attacker, just not
        // told to attack, and the attack timer does not restart.
        if (attacker != null && attackEnabled)
        {
            attacker.Attack();
            nextAttack = Time.time + attackDelay;
        }
    }
    #endregion

    /// <summary>
    /// Scoring snapshot for one spider, built fresh for each candidate in UpdateAttacker.
    /// </summary>
    private struct AttackSpider
    {
        public Spider spider;
        public float incident;
        public float squareDistance;

        public AttackSpider(Spider spider, float incident, float squareDistance)
        {
            this.spider = spider;
            this.incident = incident;
            this.squareDistance = squareDistance;
        }

        public bool CanAttack
        {
            get
            {
                // The allowed distance is shrunk below attackDistance: for 4 it is max(3.2, 3) =
                // 3.2, and for 10 it is max(8, 9) = 9. Both sides are squared so no square root is
                // needed.
                float attackAllowedDistance = Mathf.Max(spider.attackDistance * 0.8f, spider.attackDistance - 1);
                return spider.CanAttack && squareDistance <= attackAllowedDistance * attackAllowedDistance
                    && NavMeshUtility.CanReach(spider.Position, PlayerManager.Position);
            }
        }

        /// <summary>
        /// Blend weighted 2:3 toward angle; both inputs lie in 0..1, so the result does too.
        /// </summary>
        public float AttackWeight { get { return (DistanceWeight * 2 + IncidentWeight * 3) / 5; } }
        /// <summary>
        /// Peaks at 1 when the spider stands at 75% of its attack distance. With attackDistance 4
        /// and distance 5 it is 1 / (1 + |3 - 5|) = 1/3.
        /// </summary>
        public float DistanceWeight { get { return 1 / (1 + Mathf.Abs(spider.attackDistance * 0.75f - Mathf.Sqrt(squareDistance))); } }
        /// <summary>
        /// Piecewise linear in incident: 0.5 at -1, a peak of 1 at -0.25 (a little behind the
        /// player's side), 0.5 at 0.25, and 0 straight ahead at 1.
        /// </summary>
        public float IncidentWeight { get
        {
            if (incident < -0.25f)
            {
                return Mathf.Lerp(0.5f, 1, Mathf.InverseLerp(-1, -0.25f, incident));
            }
            else if (incident < 0.25f)
            {
                return Mathf.Lerp(1, 0.5f, Mathf.InverseLerp(-0.25f, 0.25f, incident));
            }

            return Mathf.Lerp(0.5f, 0, Mathf.InverseLerp(0.25f, 1, incident));
        } }
    }

    private void SetTargets()
    {
        int spiderCount = activeSpiders.Count;
        if (spiderCount < 1) return;

        // With 3 spiders the slots are 120 degrees apart and each may be jittered up to 90 degrees
        // either way, so neighbouring directions can overlap.
        float setStep = 360 / spiderCount;
        float bracketStep = 360 / (spiderCount + 1);

        // The goal is the player's XZ position shifted up to goalRandomRange on each axis. It only
        // decides ring radii, while GetShortestDistance places candidate slots around the player
        // itself.
        Vector2 goal = PlayerManager.Position.xz() + new Vector2(
            UnityEngine.Random.Range(-goalRandomRange, goalRandomRange),
            UnityEngine.Random.Range(-goalRandomRange, goalRandomRange));

        LinkedList<Vector2> directions = new LinkedList<Vector2>();
        float angle = UnityEngine.Random.Range(0, 360);
        for (int i = 0; i < spiderCount; i++)
        {
            directions.AddLast(Vector2Utility.up.Rotate(angle + UnityEngine.Random.Range(-bracketStep, bracketStep)));
            angle += setStep;
        }

        // Greedy matching: each pass, the spider whose nearest free slot is farthest takes that
        // slot, then both are removed. Equal counts mean every spider gets exactly one direction.
        LinkedList<Spider> spiders = new LinkedList<Spider>(activeSpiders);
        LinkedListNode<Vector2> shortestDistanceDirection;

        LinkedListNode<Spider> shortestDistanceSpider;
        for (int i = 0; i < spiderCount; i++)
        {
            LongestShortestDistance(spiders, goal, directions, out shortestDistanceSpider, out shortestDistanceDirection);

            // The offset is the slot direction scaled by the ring picked from the spider's
            // distance to the goal, flattened to y = 0 and relative to the player.
            Vector2 position = shortestDistanceDirection.Value * GetNearestCircle(goal.SquareDistance(shortestDistanceSpider.Value.Position.xz()));
            Vector3 planePosition = new Vector3(position.x, 0, position.y);

            shortestDistanceSpider.Value.PlayerOffset = planePosition;

            spiders.Remove(shortestDistanceSpider);
            directions.Remove(shortestDistanceDirection);
        }
    }
    /// <summary>
    /// Origin, destination and added points are player-relative offsets. Appends without clearing:
    /// either only the destination, or arc points around the inner ring followed by the
    /// destination.
    /// </summary>
    public void AddPathPositions(List<Vector3> path, Vector3 origin, Vector3 destination)
    {
        float r = CIRCLE_RADIUSES[0];
        float r2 = r * r;

        Vector2 o = origin.xz();

        // An origin inside the ring is pushed onto it, so the nearer intersection root lands at t
        // ≈ 0 and counts as the entry instead of lying behind the origin.
        if (o.sqrMagnitude < r2)
        {
            o = o.normalized * r;
        }

        Vector2 d = destination.xz();

        // No crossing means a straight move, with y dropped to 0.
        if (!RayCircleCollision(o, d, Vector2Utility.zero, r, out Vector2 entry, out Vector2 exit))
        {
            path.Add(new Vector3(d.x, 0, d.y));
            return;
        }

        Vector3 entry3 = new Vector3(entry.x, 0, entry.y);
        Vector3 exit3 = new Vector3(exit.x, 0, exit.y);

        // Example: entry and exit 90 degrees apart give floor(90 / 22.5) + 2 = 6 points at t = 0,
        // 1/6 … 5/6. The exit itself is never added; the destination follows.
        int steps = Mathf.FloorToInt(Vector2.Angle(entry, exit) * PATH_POINTS_PER_ANGLE) + 2;

        for (int i = 0; i < steps; i++)
        {
            // Both ends lie on the ring, so Slerp keeps the points on the arc at radius 4.5.
            path.Add(Vector3.Slerp(entry3, exit3, (float)i / steps));
        }

        // The destination keeps its own y here, unlike the straight case.
        path.Add(destination);
    }
    // returns collision, exclusively clamped between origin and destination
    private static bool RayCircleCollision(Vector2 origin, Vector2 destination, Vector2 circleCenter, float radius, out Vector2 entry, out Vector2 exit)
    {
        // Solves |oc + t·d|² = radius² for points origin + t·d. Here a, b and c are the
        // quadratic's coefficients, and t1 ≤ t2 are its roots while a is positive.
        Vector2 d = destination - origin;
        Vector2 oc = origin - circleCenter;

        float a = Vector2.Dot(d, d);
        float b = 2f * Vector2.Dot(oc, d);
        float c = Vector2.Dot(oc, oc) - radius * radius;
        float discriminant = b * b - 4f * a * c;

        entry = Vector2Utility.zero;
        exit = Vector2Utility.zero;

        if (discriminant < 0f)
        {
            return false;
        }

        discriminant = Mathf.Sqrt(discriminant);

        float t1 = (-b - discriminant) / (2f * a);
        float t2 = (-b + discriminant) / (2f * a);

        // Only the near root decides a hit, with a 0.001 tolerance so a root at t ≈ 0 from a
        // rim-snapped origin counts. If the far root lies past the destination, exit collapses to
        // entry.
        if (t1 >= -0.001f && t1 <= 1.001f)
        {
            entry = d * t1 + origin;

            if (t2 >= -0.001f && t2 <= 1.001f)
            {
                exit = d * t2 + origin;
            }
            else
            {
                exit = entry;
            }

            return true;
        }

        return false;
    }

    // the most confused method.
    // we basically find the index of the direction of highest distance from goal.
    private void LongestShortestDistance(LinkedList<Spider> Spiders, Vector2 goal, LinkedList<Vector2> directions, 
        out LinkedListNode<Spider> shortestDistanceNode, out LinkedListNode<Vector2> shortestDistanceDirection)
    {
        // Max-min search: for each remaining spider, GetShortestDistance finds its closest free
        // slot, and the spider whose closest slot is farthest wins. Ties keep the earlier spider,
        // and the outputs stay null only for an empty spider list.
        float bestDistance = float.NegativeInfinity;
        shortestDistanceNode = null;
        shortestDistanceDirection = null;
        for (LinkedListNode<Spider> SpiderNode = Spiders.First; SpiderNode != null; SpiderNode = SpiderNode.Next)
        {
            GetShortestDistance(SpiderNode.Value, goal, directions, out float shortestDistance, out LinkedListNode<Vector2> directionNode);

            if (shortestDistance > bestDistance)
            {
                bestDistance = shortestDistance;
                shortestDistanceNode = SpiderNode;
                shortestDistanceDirection = directionNode;
            }
        }
    }
    private void GetShortestDistance(Spider Spider, Vector2 goal, LinkedList<Vector2> directions, out float shortestDistance, out LinkedListNode<Vector2> shortestDistanceNode)
    {
        Vector2 SpiderPosition = Spider.Position.xz();
        // The ring radius comes from the spider's squared distance to the goal. Candidate slots
        // are then placed around the player's current position, and distances stay squared.
        float distance = GetNearestCircle(goal.SquareDistance(SpiderPosition));
        
        shortestDistance = float.PositiveInfinity;
        shortestDistanceNode = null;
        for (LinkedListNode<Vector2> directionNode = directions.First; directionNode != null; directionNode = directionNode.Next)
        {
            float targetDistance = SpiderPosition.SquareDistance(PlayerManager.Position.xz() + directionNode.Value * distance);

            if (targetDistance < shortestDistance)
            {
                shortestDistance = targetDistance;
                shortestDistanceNode = directionNode;
            }
        }
    }

    private Vector3 ToVector3(Vector2 vector)
    {
        return new Vector3(vector.x, 0, vector.y);
    }
    /// <summary>
    /// Returns one ring inside the band the distance falls in, with bands split at midpoints 6.25,
    /// 8.5 and 55. Example: distance 8 lies between 6.25 and 8.5, whose nearest ring is 7, so 5.5
    /// is returned; beyond 55 it returns 10, so results stay within 4.5..10.
    /// </summary>
    private static float GetNearestCircle(float squareDistance)
    {
        for (int i = 1; i < CIRCLE_RADIUSES.Length - 1; i++)
        {
            float d = (CIRCLE_RADIUSES[i] + CIRCLE_RADIUSES[i + 1]) * 0.5f;
            if (squareDistance < d * d)
            {
                return CIRCLE_RADIUSES[i - 1];
            }
        }

        return CIRCLE_RADIUSES[CIRCLE_RADIUSES.Length - 2];
    }

    #endregion
}
