/*
 * Moves one spider around the player on a NavMesh while keeping its real position under its own
 * control. FixedUpdate drives a state machine in which expanding states grow a NavMeshObstacle to
 * the agent's radius, then hand over to flanking or blocking. In those states the NavMeshAgent
 * only plans, and this script moves ControlledTransform to the agent's nextPosition after collider
 * and ground checks. In flanking, the PlayerOffset written by SpiderManager becomes a path of
 * player-relative points from AddPathPositions, walked point by point. A spider that barely moves
 * for too long raises OnPathfindingFailed, and GetState/SetState save and restore everything in a
 * fixed order.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class SpiderMovement : MonoBehaviour
{
    #region Fields & Properties
    /// <summary>
    /// Player-relative waypoints plus a cursor. Being a struct, it is changed through the flankPath
    /// field so that MoveNext and index writes modify the field in place; a copy would share the
    /// list but not the index.
    /// </summary>
    private struct Path
    {
        public System.Collections.Generic.List<Vector3> points;
        public int index;

        public Path(System.Collections.Generic.List<Vector3> points)
        {
            index = 0;
            this.points = points;
        }

        /// <summary>
        /// Returns false without moving at the last point or when there is no list.
        /// </summary>
        public bool MoveNext()
        {
            if (points == null) return false;
            if (index == points.Count - 1) return false;

            index++;
            return true;
        }

        public Vector3 Current { get { return points[index]; } }
        public int Count { get { return points.Count; } }
        public Vector3 this[int index] { get { return points[index]; }}
        public bool IsSet { get { return points != null && points.Count > 0; } }
        public bool IsLastPoint { get { return index >= points.Count - 1; }}  

        public void Clear()
        {
            index = 0;
            points.Clear();
        }

        /// <summary>
        /// The write order (index, count, points) must match SetState; both index and count go
        /// through WriteByte.
        /// </summary>
        public void GetState(IWriter writer)
        {
            writer.WriteByte(index);

            writer.WriteByte(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                writer.Write(points[i]);
            }
        }

        public void SetState(IReader reader)
        {
            // Clear reuses the existing list, so points must already be non-null, as Awake
            // ensures.
            Clear();

            index = reader.ReadByte();

            int count = reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                points.Add(reader.ReadVector3());
            }
        }
    }

    public enum MovementState
    {
        None,            // do not move nor compute paths.
        ExpandToFlank,   // expand to flanking.
        Flanking,        // move to the player position + a circle of variable offset.
        ExpandToBlock,   // expand to blocking.
        Blocking,        // move to the players collider between 0.5f and 8f ahead.
    }

    private const string AGENT_LAYER_NAME = "Agent";
    /// <summary>
    /// A waypoint counts as reached within 0.1 units on XZ, compared as 0.01 squared.
    /// </summary>
    private const float DESTIANTION_REACHED_ERROR = 0.1f;
    /// <summary>
    /// A squared distance: 50 means about 7.07 units must be covered within maxStandStillTime.
    /// </summary>
    public float minStandStillSqrDistance = 50f;
    private float maxStandStillTime = 1;
    private const float DESTINATION_REACHED_ERROR_SQUARED = DESTIANTION_REACHED_ERROR * DESTIANTION_REACHED_ERROR;
    /// <summary>
    /// Distance at which speed reaches maxMoveSpeed; see SetSpeed.
    /// </summary>
    private const float MAX_SPEED_DISTANCE = 10;
    private const float MAX_SPEED_DISTANCE_SQUARED = MAX_SPEED_DISTANCE * MAX_SPEED_DISTANCE;

    [Header("Movement")]
    [Tooltip("Minimum move speed in meters per seconds used when the spiders are close to the player.")]
    public float minMoveSpeed;
    [Tooltip("Maximum move speed in meters per seconds used when the spiders are far away from the player.")]
    public float maxMoveSpeed;
    [Tooltip("Height in meters which the spider considers 'nothing'.")]
    public float stepHeight;

    [Header("Update Duration")]
    [Tooltip("The minimum amount of time before updating the target.")]
    public float minTargetUpdateDelay;
    [Tooltip("The maximum amount of time before updating the target.")]
    public float maxTargetUpdateDelay;

    [Tooltip("The speed in meters per second of the radius expansion of the obstacle, when activating.")]
    public float obstacleRadiusExpansionSpeed;

    public ControlledTransform controlledTransform;
    public SpiderCollider collider;
    public UnityEngine.AI.NavMeshAgent agent;
    public UnityEngine.AI.NavMeshObstacle obstacle;

    /// <summary>
    /// The offset the current flankPath was built for; compared against PlayerOffset to detect a
    /// new target from the manager.
    /// </summary>
    private Vector3 currentPlayerOffset;
    private Path flankPath;

    [ReadOnly]
    [SerializeField]
    private MovementState movementState;
    // Cricital: we wait a certain amount of time so that we do not update the target every update, impairing performance.
    // the waiting amount depends on the spider, and is determined by the SpiderManager.
    private float nextTargetUpdate;

    /// <summary>
    /// Reference position for the stand-still check, refreshed only while standStillTime is 0.
    /// </summary>
    public Vector3 lastNextPosition;
    public float standStillTime;
    private SafeAction<Vector3> onPathfindingFailed = new SafeAction<Vector3>();

    public event System.Action<Vector3> OnPathfindingFailed
    {
        add { onPathfindingFailed.Subscribe(value); }
        remove { onPathfindingFailed.Unsubscribe(value); }
    }
    public MovementState State
    {
        get { return movementState; }
        set
        {
            // Equal values skip SetStateImmediate, so reassigning the same state neither re-warps
            // nor re-toggles the agent and obstacle.
            if (State != value)
            {
                SetStateImmediate(value);
            }
        }
    }

    public bool IsExpanding
    {
        get
        {
            switch (State)
            {
                case MovementState.ExpandToFlank:
                case MovementState.ExpandToBlock: return true;
                default: return false;
            }
        }
    }

    public Vector3 Position { get { return controlledTransform.Position; } }
    public Vector3 NextPosition { get; set; }
    public Vector3 Destination { get; set; }
    public float Speed { get; set; }

    /// <summary>
    /// World-space point the agent heads for. In Flanking with no path it falls through to the
    /// spider's own position, as do None and the expanding states.
    /// </summary>
    private Vector3 CurrentTarget
    {
        get
        {
            switch (movementState)
            {
                case MovementState.Flanking:
                    if (flankPath.IsSet) return PlayerManager.Position + flankPath.Current;
                    break;
                case MovementState.Blocking:
                    return GetBlockPosition();
            }

            return transform.position;
        }
    }
    public Vector3 PlayerOffset { get; set; }
    public Collider[] RestrictToColliders { get; set; }

    #endregion

    #region Methods

    #region Monobehaviour Methods

    private void OnValidate()
    {
        // Speeds and expansion speed stay above zero. Min and max values are clamped separately
        // and are not ordered against each other.
        minMoveSpeed = Mathf.Clamp(minMoveSpeed, 0.0001f, float.MaxValue);
        maxMoveSpeed = Mathf.Clamp(maxMoveSpeed, 0.0001f, float.MaxValue);
        minTargetUpdateDelay = Mathf.Clamp(minTargetUpdateDelay, 0, float.MaxValue);
        maxTargetUpdateDelay = Mathf.Clamp(maxTargetUpdateDelay, 0, float.MaxValue);
        obstacleRadiusExpansionSpeed = Mathf.Clamp(obstacleRadiusExpansionSpeed, 0.0001f, float.MaxValue);
    }

    public void Initialize()
    {
        collider.Initialize(false);
    }
    private void Awake()
    {
        // The agent only computes nextPosition; HandleMove decides whether to apply it, and Warp
        // resyncs the agent when it does not.
        agent.updateRotation = false;
        agent.updatePosition = false;

        // flankPath must own a list before any Clear, SetState or UpdateTarget call.
        flankPath = new Path(new System.Collections.Generic.List<Vector3>());
    }

    private void FixedUpdate()
    {
        // Runs on the physics step, so Time.deltaTime in the handlers is the fixed step.
        HandleState();
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            Gizmos.color = Color.white;
            // Play mode only: the line and sphere mark CurrentTarget, the green circle is the
            // obstacle radius, and the red circle is the agent radius while the obstacle is on.
            Gizmos.DrawLine(transform.position, CurrentTarget);

            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(CurrentTarget, 0.2f);

            Gizmos.color = Color.green;
            GizmosUtility.DrawCircle(transform.position, obstacle.radius, QuaternionUtility.identity, 8);

            if (obstacle.enabled)
            {
                Gizmos.color = Color.red;
                GizmosUtility.DrawCircle(transform.position, agent.radius, QuaternionUtility.identity, 8);
            }
        }
    }
    #endregion

    /// <summary>
    /// Set the state immedidately.
    /// Can create state errors if the behavior generally updates the movement state.
    /// </summary>
    /// <param name="state"></param>
    private void SetStateImmediate(MovementState state)
    {
        // Unlike the State setter, this always reapplies agent settings, even for an unchanged
        // state.
        movementState = state;

        SetAgentByState(state);
    }

    #region Updates
    private void HandleState()
    {
        // None and any other value do nothing here.
        switch (movementState)
        {
            case MovementState.Flanking:
            case MovementState.Blocking:
                HandleMove();
                break;

            case MovementState.ExpandToFlank:
            case MovementState.ExpandToBlock:
                HandleExpand();
                break;
        }
    }
    private void HandleMove()
    {
        // UpdateTarget may rebuild the path and set a destination, so it runs before speed is
        // derived from the target and nextPosition is read.
        UpdateTarget();
        SetSpeed();

        Vector3 nextPosition = agent.nextPosition;

        // A rejected move puts the agent back on the actual position, so it does not drift ahead
        // of the body.
        if (SafeMove(nextPosition))
        {
            UpdateDestinationReached();
        }
        else
        {
            Warp();
        }

        // Measured against the unvalidated nextPosition, even when the move was rejected.
        float sqrDistance = (nextPosition - lastNextPosition).sqrMagnitude;
        // This compares the squared distance covered since the last reference position against
        // minStandStillSqrDistance, so progress is accumulated over the whole stand-still window.
        standStillTime = sqrDistance < minStandStillSqrDistance ? standStillTime + Time.deltaTime : 0;

        // Firing resets the timer, so the check below also moves the reference position and a new
        // window starts. The event carries the agent's current destination.
        if (standStillTime > maxStandStillTime)
        {
            standStillTime = 0;
            onPathfindingFailed.Invoke(agent.destination);
        }

        if (standStillTime == 0) lastNextPosition = nextPosition;
    }

    private void HandleExpand()
    {
        // The radius grows toward agent.radius at obstacleRadiusExpansionSpeed per second.
        // MoveTowards never overshoots, so the >= test ends the expansion exactly at the agent
        // radius.
        obstacle.radius = Mathf.MoveTowards(obstacle.radius, agent.radius, obstacleRadiusExpansionSpeed * Time.deltaTime);

        if (obstacle.radius >= agent.radius)
        {
            switch (State)
            {
                case MovementState.ExpandToFlank:
                    SetStateImmediate(MovementState.Flanking);
                    break;
                case MovementState.ExpandToBlock:
                    SetStateImmediate(MovementState.Blocking);
                    break;
            }
        }
    }

    /// <summary>
    /// Only updates destination if enough time has elapsed.
    /// </summary>
    private void UpdateTarget()
    {
        // Refreshes happen at random intervals of minTargetUpdateDelay to maxTargetUpdateDelay
        // seconds, and a new PlayerOffset only takes effect at such a refresh.
        if (Time.time >= nextTargetUpdate)
        {
            if (currentPlayerOffset != PlayerOffset)
            {
                currentPlayerOffset = PlayerOffset;
                flankPath.points.Clear();
                flankPath.index = 0;

                // The path runs from the spider's current offset from the player to the new
                // offset, both player-relative.
                SpiderManager.Instance.AddPathPositions(flankPath.points, transform.position - PlayerManager.Position, currentPlayerOffset);

                // Auto braking is on only at the last point, so the agent keeps speed through
                // intermediate arc points.
                agent.autoBraking = flankPath.IsLastPoint;
            }

            // Called even without a new offset, so the destination follows the moving player.
            SetDestination();

            nextTargetUpdate = GetNextTargetUpdate();
        }
    }
    /// <summary>
    /// Compared on XZ only, against the target projected onto the NavMesh, so height differences
    /// are ignored.
    /// </summary>
    private void UpdateDestinationReached()
    {
        // while destination is reached, iterate points of the path
        // reached is reset when the agent is activated.
        if (VectorUtility.SquareDistanceXZ(transform.position, NavMeshUtility.GetClosestPosition(CurrentTarget)) < DESTINATION_REACHED_ERROR_SQUARED)
        {
            // At the last point MoveNext does nothing, and the manager is asked for new targets
            // every tick the spider stays there; SetDirty only sets a flag.
            flankPath.MoveNext();
            SetDestination();

            if (flankPath.IsLastPoint)
            {
                SpiderManager.Instance.SetDirty();
            }

            agent.autoBraking = flankPath.IsLastPoint;
        }
    }
    #endregion

    private void SetDestination()
    {
        Vector3 position = CurrentTarget;

        // A true result means the straight NavMesh line from the player hits an edge, so the
        // target is pulled back to that edge.
        if (UnityEngine.AI.NavMesh.Raycast(PlayerManager.Position, CurrentTarget, out UnityEngine.AI.NavMeshHit hit, UnityEngine.AI.NavMesh.AllAreas))
        {
            position = hit.position;
        }

        // The target is then snapped onto the NavMesh before being passed to the agent.
        position = NavMeshUtility.GetClosestPosition(position);
        DebugUtility.DrawMark(position, Color.red, 2);
        agent.SetDestination(position);
    }

    private float GetNextTargetUpdate()
    {
        return Time.time + UnityEngine.Random.Range(minTargetUpdateDelay, maxTargetUpdateDelay);
    }
    private void Warp()
    {
        // Both the controlled position and the agent are reset to transform.position.
        controlledTransform.WarpPosition(transform.position);
        agent.Warp(transform.position);
    }

    /// <summary>
    /// Sets if the agent is moving or performing as an obstacle.
    /// </summary>
    /// <param name="state"></param>
    private void SetAgentByState(MovementState state)
    {
        // Moving states give the obstacle full radius and re-place the agent at the body. Other
        // states start the obstacle at 0 so HandleExpand can grow it.
        obstacle.radius = IsMovingState(state) ? agent.radius : 0;

        if (IsMovingState(state)) agent.Warp(controlledTransform.Position);

        // Disables come before enables, so the agent and obstacle are never enabled together
        // during a switch.
        if (!IsMovingState(state)) agent.enabled = false;
        if (!IsObstacleState(state)) obstacle.enabled = false;

        if (IsMovingState(state)) agent.enabled = true;
        if (IsObstacleState(state)) obstacle.enabled = true;
    }

    private static bool IsMovingState(MovementState state)
    {
        switch (state)
        {
            case MovementState.Flanking:
            case MovementState.Blocking:
                return true;
        }

        return false;
    }
    private static bool IsObstacleState(MovementState state)
    {
        switch (state)
        {
            case MovementState.ExpandToFlank:
            case MovementState.ExpandToBlock:
                return true;
        }

        return false;
    }

    private Vector3 GetBlockPosition()
    {
        Vector2 playerForward = PlayerManager.Forward.xz();
        Vector2 direction = (transform.position.xz() - PlayerManager.Position.xz());
        Vector2 invDirection = direction.normalized;
        float incident = Vector2.Dot(invDirection, playerForward);

        // A spider behind the player targets the player's own position.
        if (incident < 0)
        {
            return PlayerManager.Position;
        }

        // The target lies ahead of the player at the larger of the spider's projection on the
        // facing and a distance that grows as the spider moves off-axis. Example: a spider 4 units
        // away at 60 degrees gives incident 0.5, dot 2 and Lerp(0.5, 8, 0.5) = 4.25, so it targets
        // 4.25 ahead; straight ahead at 4 units gives 4.
        float dot = Vector2.Dot(direction, playerForward);
        float incidentDistance = Mathf.Lerp(0.5f, 8, 1 - incident);

        return PlayerManager.Position + (PlayerManager.Forward * Mathf.Max(dot, incidentDistance));
    }

    #region Movement
    /// <summary>
    /// Moves the spider to a validated move.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public bool SafeMove(Vector3 position)
    {
        // Uses the collider's own layer mask.
        return SafeMove(position, collider.Mask);
    }
    public bool SafeMove(Vector3 position, int mask)
    {
        // First tries the full move, which needs room for the collider and, when
        // RestrictToColliders is set, ground on one of those colliders.
        if (collider.CanFitAtPosition(position, mask) && HasColliderGroundedPosition(position, mask))
        {
            Move(position);
            return true;
        }
        
        // Fallback: keeps the current XZ and applies only the height change, so a blocked move can
        // still climb or drop.
        float yDifference = position.y - controlledTransform.Position.y;
        if (Mathf.Abs(yDifference) > float.Epsilon)
        {
            position = controlledTransform.Position.AddY(yDifference);
            if (collider.CanFitAtPosition(position, mask) && HasColliderGroundedPosition(position, mask))
            {
                Move(position);
                return true;
            }
        }

        return false;
    }

    public bool SafeMoveGrounded(Vector3 position, int mask)
    {
        if (GetStep(position, out Vector3 groundedPosition, mask))
        {
            Move(groundedPosition);
            return true;
        }

        return false;
    }

    public bool GetStep(Vector3 position, out Vector3 groundedPosition, int mask)
    {
        // Probes from stepHeight above the target, so a small rise is grounded onto rather than
        // blocking.
        return GetNavMeshGroundedPosition(position.AddY(stepHeight), out groundedPosition, mask);
    }

    public bool GetNavMeshGroundedPosition(Vector3 position, out Vector3 groundedPosition, int mask)
    {
        return GetNavMeshGroundedPosition(position, out groundedPosition, mask, RestrictToColliders);
    }
    public bool GetNavMeshGroundedPosition(Vector3 position, out Vector3 groundedPosition, int mask, Collider[] restrictToColliders)
    {
        groundedPosition = default;

        // The NavMesh raycast only gates the result; its hit is replaced by the collider's ground
        // hit below.
        if (!NavMeshManager.RayCast(new Ray(position, Vector3Utility.down), out RaycastHit hit, float.PositiveInfinity))
        {
            return false;
        }

        if (!collider.GroundPosition(position, out hit, mask))
        {
            return false;
        }

        position = hit.point;

        if (!GetColliderGroundedPosition(position, out groundedPosition, mask, restrictToColliders))
        {
            return false;
        }

        return true;
    }

    private bool HasColliderGroundedPosition(Vector3 position, int mask)
    {
        return GetColliderGroundedPosition(position, out _, mask);
    }
    private bool GetColliderGroundedPosition(Vector3 position, out Vector3 groundedPosition, int mask)
    {
        return GetColliderGroundedPosition(position, out groundedPosition, mask, RestrictToColliders);
    }

    private bool GetColliderGroundedPosition(Vector3 position, out Vector3 groundedPosition, int mask, Collider[] restrictToColliders)
    {
        // With no restriction, the input is returned unchanged as grounded.
        groundedPosition = position;

        // if there are no colliders to restrict too, we are done
        if (restrictToColliders == null || restrictToColliders.Length < 1) return true;

        // Agent and player layers are removed from the mask so the probe finds ground rather than
        // other spiders or the player. That ground must then be one of the listed colliders.
        if (!collider.GroundSpherePosition(position, out groundedPosition, out RaycastHit hit, mask & ~collider.AgentMask & ~collider.PlayerMask))
        {
            return false;
        }

        return restrictToColliders.Contains(hit.collider);
    }

    public void Move(Vector3 position)
    {
        controlledTransform.Position = position;
    }
    /// <summary>
    /// Returns position as soon as any collider is hit by a downward ray from it, and also for a
    /// null or empty array. Otherwise it returns the closest point on the nearest collider's
    /// bounding box.
    /// </summary>
    private static Vector3 ToColliderPoint(Collider[] colliders, Vector3 position)
    {
        if (colliders == null || colliders.Length < 1)
        {
            return position;
        }

        float closestSqrDistance = float.PositiveInfinity;
        Vector3 colliderPoint = default;
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].Raycast(new Ray(position, Vector3Utility.down), out RaycastHit hit, float.PositiveInfinity))
            {
                return position;
            }

            Vector3 p = colliders[i].ClosestPointOnBounds(position);

            float sqrDistance = (p - position).sqrMagnitude;

            if (sqrDistance < closestSqrDistance)
            {
                colliderPoint = p;
                closestSqrDistance = sqrDistance;
            }
        }

        return colliderPoint;
    }

    #endregion

    /// <summary>
    /// Sets the speed of the agent, based on the distance between the spider and its current target.
    /// </summary>
    private void SetSpeed()
    {
        // The Lerp factor is squared distance over 100, clamped at 1. A target 5 units away gives
        // 0.25, so speed rises with the square of distance and reaches maxMoveSpeed at 10 units.
        agent.speed = Mathf.Lerp(minMoveSpeed, maxMoveSpeed, transform.position.SquareDistanceXZ(CurrentTarget) / MAX_SPEED_DISTANCE_SQUARED);
    }

    #region State Handling
    public void SetState(IReader reader)
    {
        // When the state changes, assigning State reapplies agent settings, which zero the
        // obstacle radius in expanding states; the saved radius read next overrides that. The read
        // order must match GetState.
        State = (MovementState)reader.ReadByte();  
        if (IsObstacleState(State))
        {
            obstacle.radius = reader.ReadSingle();
        }

        PlayerOffset = reader.ReadVector3();

        // True means currentPlayerOffset equalled PlayerOffset and was not written.
        if (reader.ReadBoolean())
        {
            currentPlayerOffset = PlayerOffset;
        }
        else
        {
            currentPlayerOffset = reader.ReadVector3();
        }

        // Saved as remaining seconds and rebased on the current Time.time.
        nextTargetUpdate = reader.ReadSingle() + Time.time;

        flankPath.SetState(reader);
    }
    public void GetState(IWriter writer)
    {
        writer.WriteByte((int)State);
        if (IsObstacleState(State))
        {
            writer.Write(obstacle.radius);
        }

        writer.Write(PlayerOffset);

        bool samePosition = currentPlayerOffset == PlayerOffset;
        writer.Write(samePosition);

        if (!samePosition)
        {
            writer.Write(currentPlayerOffset);
        }

        // Stored relative to now so it survives a different clock on load; it is negative when an
        // update is overdue.
        writer.Write(nextTargetUpdate - Time.time);

        flankPath.GetState(writer);
    }
    public void DoReset()
    {
        // None disables agent and obstacle when the state changes. Equal zero offsets mean no path
        // is rebuilt until the manager assigns a new offset, and a zero update time lets the next
        // target refresh run at once.
        State = MovementState.None;
        PlayerOffset = Vector3Utility.zero;
        currentPlayerOffset = Vector3Utility.zero;
        nextTargetUpdate = 0;
        flankPath.Clear();
    }
    #endregion

    #endregion
}
