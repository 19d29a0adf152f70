/*
 * Moves a Rigidbody object over a grid one cell at a time, or sliding in a straight line, when the
 * player pushes it (PlayerMove) or an Int ping arrives, and fires activation triggers on moving,
 * on a failed move and on reaching set cells. Before a move, a hidden box reserver is swept to the
 * target cell after a downward ray checks for ground; player moves also sweep a player-sized
 * capsule and may cast a NavMesh ray. On success the reservers are detached and left at the
 * target, so other movers' sweeps hit them there. FixedUpdate then advances t along
 * moveInterpolation from the origin cell to x,y, shrinks a path-reserver box over the cells still
 * ahead, and at t == 1 makes the destination the new origin and fires grid triggers. GetState and
 * SetState pack this progress so a move can be restored part-way through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(Rigidbody))]
public class GridMoverPingable : PingableStateBehaviour
{
    /// <summary>
    /// When true, Int pings call MoveContinuously and slide until blocked; otherwise they move one
    /// cell.
    /// </summary>
    public bool slideForever;
    /// <summary>
    /// Seconds per cell: MoveSpeed divides by moveDuration times distanceToTravel, so longer slides
    /// take proportionally longer.
    /// </summary>
    public float moveDuration = 0.2f;
    public float gridSize = 1;
    public bool active = true;
    public ExtendedCurve moveInterpolation;
    /// <summary>
    /// Current or target cell; MoveTo sets it at the start of a move, while originX/originY keep
    /// the cell being left until t reaches 1.
    /// </summary>
    public int x;
    public int y;
    public LayerMask groundLayers;
    public GridTrigger[] triggers;
    public BehaviourTriggerCollection onMove = new BehaviourTriggerCollection("On Move");
    public BehaviourTriggerCollection onMoveFailed = new BehaviourTriggerCollection("On Move Failed");
    public Quaternion GridRotation => gridRotation;

    private float HalfGridSize => gridSize * 0.5f;
    private float ExtendsDistance => 0f;
    /// <summary>
    /// True while interpolating or while the object reserver is still detached at a reserved cell;
    /// PlayerMove refuses to start a new move in either case.
    /// </summary>
    public new bool IsRunning => isMoving || !IsAffixed;

    private Vector3 Origin => GetPosition(originX, originY);
    private Vector3 Destination => GetPosition(x, y);
    /// <summary>
    /// The object reserver is un-parented by ReservePosition and re-parented by UpdateAffix, so a
    /// null parent means a cell is still reserved.
    /// </summary>
    private bool IsAffixed => objectReserverTransform.parent != null;
    /// <summary>
    /// Rate of t per second; with moveDuration 0.2 and distanceToTravel 3, speed is 1 / 0.6 ≈ 1.67,
    /// so the slide lasts 0.6 s.
    /// </summary>
    private float MoveSpeed => 1f / (moveDuration * distanceToTravel);

    protected Rigidbody cachedRigidBody;

    private bool hasBeenMoved;
    private bool hasFailedMove;

    private int originX;
    private int originY;
    private bool isMoving;
    /// <summary>
    /// Move progress from 0 at the origin cell to 1 at the destination; UpdatePosition ends the
    /// move when it reaches 1.
    /// </summary>
    private float t;
    private Quaternion gridRotation;
    /// <summary>
    /// World position of cell (0,0); all cell-to-world conversions add gridRotation times the
    /// scaled cell offset to this.
    /// </summary>
    private Vector3 gridOrigin;

    /// <summary>
    /// Union of the non-trigger colliders in this object's local space; it sizes the reserver boxes
    /// and the ground ray length.
    /// </summary>
    private Bounds bounds;

    private Transform objectReserverTransform;
    private Rigidbody objectReserverRigidBody;
    private BoxCollider objectReserverCollider;

    /// <summary>
    /// A box that covers the cells between the moving object and its destination during multi-cell
    /// moves, shrunk each physics step.
    /// </summary>
    private Transform pathReserverTransform;
    private BoxCollider pathReserverCollider;
    private int distanceToTravel = 1;
    private int pathReserveTargetX;
    private int pathReserveTargetY;

    private Transform playerReserverTransform;
    private Rigidbody playerReserverRigidBody;
    private CapsuleCollider playerReserverCollider;

    /// <summary>
    /// All child colliders, kept so SweepTestPlayer can make the player capsule ignore this
    /// object's own colliders.
    /// </summary>
    private Collider[] colliders;
    private int notPlayerMask;
    /// <summary>
    /// Dot product from GetMoveAnimationDirection; its sign chooses whether the push animation runs
    /// forwards or backwards.
    /// </summary>
    private float animationDirection;

    /// <summary>
    /// Called once, then cleared, when a trigger marked breakInteraction matches the cell reached.
    /// </summary>
    private Action breakInteractionCallback;

    [ReadOnly]
    public GameObject lastFailedObjectHit;

    /// <summary>
    /// Grid origin and bounds are set here because Start builds the reserver colliders from
    /// gridRotation and bounds.
    /// </summary>
    private void Awake()
    {
        hasBeenMoved = false;
        hasFailedMove = false;
        cachedRigidBody = GetComponent<Rigidbody>();
        SetupGrid();
        bounds = ReadBounds();
    }

    protected override void Start()
    {
        base.Start();
        SetupObjectReserver();
        SetupPlayerReserver();
        SetupPathReserver();
        // Mask of every layer except the player layer and the NonCollideable layer; used by the
        // ground raycast so neither can count as floor.
        notPlayerMask = ~(LayerUtility.CreateMask(PlayerManager.Layer) | LayerUtility.CreateMask(LayerMask.NameToLayer("NonCollideable")));
        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// Re-broadcasts the current state without a new event: each trigger with whether it matches
    /// the current cell, plus the sticky moved and move-failed flags.
    /// </summary>
    public override void Propagate()
    {
        for (int i = 0; i < triggers.Length; i++)
        {
            triggers[i].Propagate(this, triggers[i].IsMatch(x, y));
        }
        onMove.Propagate(this, hasBeenMoved);
        onMoveFailed.Propagate(this, hasFailedMove);

    }

    /// <summary>
    /// Re-parenting runs every step while running, so a reservation left by a refused move is
    /// released on the next physics step.
    /// </summary>
    virtual protected void FixedUpdate()
    {
        if (IsRunning)
        {
            UpdateAffix();
            if (isMoving)
            {
                // Order matters: t advances first, the animation reads that t, the body moves to
                // it, and only then is the remaining path recomputed from the new position.
                UpdateT();
                UpdatePushSpeedAnimation();
                UpdatePosition();
                UpdatePathReserver();
            }
        }
    }

    /// <summary>
    /// Transforms the eight corners of each non-trigger collider's local box into this object's
    /// space and keeps the component-wise min and max; with no colliders it logs and returns an
    /// empty Bounds.
    /// </summary>
    private Bounds ReadBounds()
    {
        colliders = CachedTransform.GetComponentsInChildren<Collider>();
        if (colliders.Length < 1)
        {
            this.Error("Could not find colliders of grid moveable {0}", name);
            return new Bounds();
        }

        Vector3 minPosition = VectorUtility.POSITIVE_INFINITY;
        Vector3 maxPosition = VectorUtility.NEGATIVE_INFINITY;

        for (int c = 0; c < colliders.Length; c++)
        {
            if (colliders[c].isTrigger)
            {
                continue;
            }

            Transform colliderTransform = colliders[c].GetComponent<Transform>();
            Bounds colliderBounds = GetLocalSpaceBounds(colliders[c]);

            // The i, j, k loops give the signs ±1 for each axis, yielding all eight box corners.
            for (int i = -1; i <= 1; i += 2)
                for (int j = -1; j <= 1; j += 2)
                    for (int k = -1; k <= 1; k += 2)
                    {
                        Vector3 position = CachedTransform.InverseTransformPoint(
                            colliderTransform.TransformPoint(
                                colliderBounds.center + Vector3.Scale(new Vector3(i, j, k), colliderBounds.extents)
                            )
                        );

                        minPosition = VectorUtility.MinComponents(minPosition, position);
                        maxPosition = VectorUtility.MaxComponents(maxPosition, position);
                    }
        }
        var newBounds = new Bounds();
        newBounds.SetMinMax(minPosition, maxPosition);
        return newBounds;
    }

    /// <summary>
    /// Returns each collider's box in its own local space; unknown types log an error and give an
    /// empty Bounds.
    /// </summary>
    private Bounds GetLocalSpaceBounds(Collider collider)
    {
        var boxCollider = collider as BoxCollider;
        if (boxCollider != null)
        {
            return new Bounds(boxCollider.center, boxCollider.size);
        }

        var sphereCollider = collider as SphereCollider;
        if (sphereCollider != null)
        {
            var extent = sphereCollider.radius * 2;
            return new Bounds(sphereCollider.center, new Vector3(extent, extent, extent));
        }

        var capsuleCollider = collider as CapsuleCollider;
        if (capsuleCollider != null)
        {
            // The variable holds the diameter; the total length becomes max(height, diameter),
            // e.g. height 1 and radius 0.75 give 1.5.
            var radius = capsuleCollider.radius * 2;
            var height = Mathf.Clamp(capsuleCollider.height - radius, 0, float.MaxValue) + radius;
            // Capsule direction 0 is the X axis and 2 is Z; any other value is treated as Y.
            return new Bounds(capsuleCollider.center, capsuleCollider.direction switch
            {
                0 => new Vector3(height, radius, radius),
                2 => new Vector3(radius, radius, height),
                _ => new Vector3(radius, height, radius),
            });
        }

        var meshCollider = collider as MeshCollider;
        if (meshCollider != null)
        {
            return meshCollider.sharedMesh.bounds;
        }

        this.Error("Unknown collider type");
        return new Bounds();
    }

    /// <summary>
    /// Snaps x and z to cell edges by shifting half a cell, rounding with the given function, and
    /// shifting back; y is kept.
    /// </summary>
    private Vector3 RoundToGridEdge(Vector3 position, Func<float, int> roundingFunction)
    {
        var newPosition = new Vector3();
        newPosition.x = RoundToGrid(position.x - HalfGridSize, roundingFunction) + HalfGridSize;
        newPosition.y = position.y;
        newPosition.z = RoundToGrid(position.z - HalfGridSize, roundingFunction) + HalfGridSize;
        return newPosition;
    }

    private float RoundToGrid(float value, Func<float, int> roundingFunction)
    {
        var gridValue = value / gridSize;
        return roundingFunction(gridValue) * gridSize;
    }

    /// <summary>
    /// The reserver stands in for this object in sweeps; its collider stays disabled except during
    /// SweepTestObject so it never blocks anything else.
    /// </summary>
    private void SetupObjectReserver()
    {
        var gameObject = new GameObject("Object Reserver");
        gameObject.layer = CachedGameObject.layer;
        objectReserverTransform = gameObject.GetComponent<Transform>();
        objectReserverTransform.SetParent(CachedTransform, false);
        objectReserverTransform.rotation = gridRotation;
        objectReserverRigidBody = gameObject.AddComponent<Rigidbody>();
        objectReserverRigidBody.isKinematic = true;
        objectReserverRigidBody.useGravity = false;
        objectReserverCollider = gameObject.AddComponent<BoxCollider>();
        objectReserverCollider.enabled = false;
        // extents * 1.98 is 99% of the full size, so the box does not touch neighbours that sit
        // flush in adjacent cells.
        objectReserverCollider.size = bounds.extents * 1.98f;
        objectReserverCollider.center = bounds.center;
    }

    /// <summary>
    /// A player-sized capsule swept in SweepTestPlayer to check that the pushing player can follow
    /// the object.
    /// </summary>
    private void SetupPlayerReserver()
    {
        var gameObject = new GameObject("Player Reserver");
        gameObject.layer = PlayerManager.Layer;
        playerReserverTransform = gameObject.GetComponent<Transform>();
        playerReserverTransform.SetParent(CachedTransform, false);
        playerReserverRigidBody = gameObject.AddComponent<Rigidbody>();
        playerReserverRigidBody.isKinematic = true;
        playerReserverRigidBody.useGravity = false;
        playerReserverCollider = gameObject.AddComponent<CapsuleCollider>();
        playerReserverCollider.enabled = false;
        playerReserverCollider.height = PlayerManager.Capsule.Height;
        playerReserverCollider.radius = PlayerManager.Capsule.Radius;
        var radius = playerReserverCollider.radius * 2f;
        // Raises the centre by half the capsule's effective length, max(height, diameter), so its
        // bottom sits at the transform position, like the player's feet.
        playerReserverCollider.center = new Vector3(0f, (Mathf.Clamp(playerReserverCollider.height - radius, 0, float.MaxValue) + radius) * 0.5f, 0f);
    }

    /// <summary>
    /// Unlike the other reservers this one has no Rigidbody; ReservePath resizes it and enables it
    /// during multi-cell moves.
    /// </summary>
    private void SetupPathReserver()
    {
        var gameObject = new GameObject("Path Reserver");
        gameObject.layer = CachedGameObject.layer;
        pathReserverTransform = gameObject.transform;
        pathReserverTransform.SetParent(CachedTransform, false);
        pathReserverTransform.rotation = gridRotation;
        pathReserverCollider = gameObject.AddComponent<BoxCollider>();
        pathReserverCollider.enabled = false;
        pathReserverCollider.size = bounds.extents * 1.98f;
        pathReserverCollider.center = bounds.center;
    }

    private void SetupGrid()
    {
        gridRotation = QuaternionUtility.identity;
        // Back-computes cell (0,0) from the placed position and the inspector x,y; e.g. at world
        // (5,0,3) with x 2, y 1 and gridSize 1 the origin is (3,0,2).
        gridOrigin = CachedTransform.position - gridRotation * new Vector3(x * gridSize, 0f, y * gridSize);
        originX = x;
        originY = y;
    }

    /// <summary>
    /// MoveTowards clamps at 1, so t reaches exactly 1 and the equality checks elsewhere hold.
    /// </summary>
    private void UpdateT()
    {
        t = Mathf.MoveTowards(t, 1, MoveSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Drives the player's push animation from the object's speed in world units per second.
    /// </summary>
    private void UpdatePushSpeedAnimation()
    {
        if (t == 1)
        {
            PlayerManager.Parameters.SetFloat(PlayerAnimatorParameter.PushSpeedMultiplier, 1f);
            PlayerManager.Parameters.SetFloat(PlayerAnimatorParameter.PushSpeed, 0f);
        }
        else
        {
            var currentT = moveInterpolation.Get(t);
            // Speed is the eased progress gained over one more step divided by deltaTime, times
            // gridSize.
            var speed = (moveInterpolation.Get(Mathf.MoveTowards(t, 1, MoveSpeed * Time.deltaTime)) - currentT) / Time.deltaTime * gridSize;
            var speedMultiplier = 1f;
            // Speeds above 2 play the clip faster instead; e.g. speed 5 becomes speed 2 with
            // multiplier 2.5.
            if (speed > 2f)
            {
                speedMultiplier = speed / 2f;
                speed = 2f;
            }
            PlayerManager.Parameters.SetFloat(PlayerAnimatorParameter.PushSpeedMultiplier, speedMultiplier);
            // A negative animationDirection (object moving toward the player) plays the push
            // backwards.
            PlayerManager.Parameters.SetFloat(PlayerAnimatorParameter.PushSpeed, Mathf.Sign(animationDirection) * speed);
        }
    }

    protected void UpdatePosition()
    {
        cachedRigidBody.MovePosition(GetPosition());
        isMoving = t < 1;

        if (!isMoving)
        {
            // Arrival: the destination becomes the origin before triggers fire, so listeners see a
            // finished move.
            originX = x;
            originY = y;
            FireTriggers();
            pathReserverCollider.enabled = false;
        }
    }

    private void UpdatePathReserver()
    {
        if (!pathReserverCollider.enabled) return;
        // The direction argument makes the cell already passed round back toward the origin;
        // moving +x at x = 1.4 floors to 1, so the path box starts from cell 2.
        GetFlooredCoordinates(out var x, out var y, pathReserveTargetX - originX, pathReserveTargetY - originY);
        ReservePath(x, y, pathReserveTargetX, pathReserveTargetY);
    }

    private void UpdateAffix()
    {
        // Releases the reserved cell only after motion ends; the object itself now occupies it.
        if (isMoving || IsAffixed) return;
        objectReserverCollider.enabled = false;
        objectReserverTransform.SetParent(CachedTransform, true);
    }

    private Vector3 GetPosition()
    {
        return moveInterpolation.Get(Origin, Destination, t);
    }

    /// <summary>
    /// Converts a 2D push into one cardinal cell step in grid space; breakInteractionCallback is
    /// kept for FireTriggers.
    /// </summary>
    public void PlayerMove(Vector2 direction, Action breakInteractionCallback = null)
    {
        if (IsRunning)
        {
            this.Error("Cannot move {0} as it is already moving.", name);
            return;
        }
        this.breakInteractionCallback = breakInteractionCallback;
        direction = Quaternion.Inverse(gridRotation) * new Vector3(direction.x, 0, direction.y).xz();

        float axisValue;
        int axisIndex;
        // The larger component wins, ties going to x; e.g. (0.3, -0.8) picks y with sign -1 and
        // moves by (0, -1).
        if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
        {
            axisValue = direction.x;
            axisIndex = 1;
        }
        else
        {
            axisValue = direction.y;
            axisIndex = 0;
        }
        int axisSign = Mathf.RoundToInt(Mathf.Sign(axisValue));
        // axisIndex 1 puts the sign on x and 0 puts it on y.
        MoveOffset(axisIndex * axisSign, (1 - axisIndex) * axisSign, true);
    }

    private void MoveOffset(int x, int y, bool isPlayerMove)
    {
        MoveTo(this.x + x, this.y + y, isPlayerMove);
    }

    /// <summary>
    /// Slides as far as possible in one straight move, stepping cell by cell until a reservation
    /// fails or 39 cells pass.
    /// </summary>
    protected void MoveContinuously(int x, int y, bool isPlayerMove)
    {
        int distanceTravelled = 0;
        var direction = new Vector2(x, y).normalized;
        Collider hit;
        // Sweeps about five cells ahead; if the first thing hit is the player, the slide is
        // refused outright.
        SweepTestObject((int)(this.x + direction.x * 5), (int)(this.y + direction.y * 5), isPlayerMove, out hit);
        if (hit != null && PlayerManager.IsPlayer(hit))
        {
            MoveFailed();
            return;
        }
        int maxMoveDistance = 40; //Also prevent infinite slide
        for (int i = 1; i < maxMoveDistance; i++)
        {
            // Each successful ReservePosition parks the reserver at cell i; the first failing cell
            // stops the scan and distanceTravelled keeps the last good cell.
            if (!isMoving && ReservePosition((int)(this.x + direction.x * i), (int)(this.y + direction.y * i), isPlayerMove))
                distanceTravelled = i;
            else
                break;
        }
        
        if (distanceTravelled != 0)
        {
            direction *= distanceTravelled;
            // MoveTo reserves the final cell again from the object's own position and, for slides
            // longer than one cell, also reserves the path.
            MoveTo((this.x + (int)direction.x), (this.y + (int)direction.y), isPlayerMove);
        }

        else
            MoveFailed();
    }

    /// <summary>
    /// Starts a move to absolute cell x,y: reserve the cell, size the path box for multi-cell
    /// moves, then switch into the moving state and fire onMove.
    /// </summary>
    private bool MoveTo(int x, int y, bool isPlayerMove)
    {
        if (isMoving || !ReservePosition(x, y, isPlayerMove))
        {
            pathReserverCollider.enabled = false;
            MoveFailed();
            return false;
        }
        // Manhattan distance, which equals cell count for the straight moves made here; MoveSpeed
        // uses it to keep per-cell timing.
        distanceToTravel = Mathf.Abs(x - this.x) + Mathf.Abs(y - this.y);
        if (distanceToTravel > 1 && !ReservePath(x, y))
        {
            MoveFailed();
            return false;
        }
        // Origin fields are left untouched so interpolation runs from the old cell to this one.
        this.x = x;
        this.y = y;
        t = 0;
        isMoving = true;
        hasBeenMoved = true;
        onMove.Invoke(this, true);
        return true;
    }

    /// <summary>
    /// hasFailedMove is cleared only in Awake, so Propagate keeps reporting a failure once one has
    /// happened.
    /// </summary>
    protected virtual void MoveFailed()
    {
        hasFailedMove = true;
        onMoveFailed.Invoke(this, true);
    }

    /// <summary>
    /// Positive when the player stands behind the object relative to its travel direction, i.e.
    /// pushing; negative when pulling.
    /// </summary>
    private float GetMoveAnimationDirection(int destinationX, int destinationY)
    {
        var from = CachedTransform.position - PlayerManager.Position;
        var to = GetPosition(destinationX, destinationY) - cachedRigidBody.position;
        return Vector3.Dot(from, to);
    }

    /// <summary>
    /// Succeeds only if the target cell has ground and the object fits there; player moves must
    /// also clear the NavMesh check and the player-capsule sweep.
    /// </summary>
    private bool ReservePosition(int x, int y, bool isPlayerMove)
    {
        // Resets the reserver to the object so the sweep starts from the object, not from a cell
        // reserved earlier.
        objectReserverRigidBody.position = CachedTransform.position;
        if (RayTestLayer(x, y) && SweepTestObject(x, y, isPlayerMove))
        {
            if (isPlayerMove && (!NavMeshTestPlayer(x, y) || !SweepTestPlayer(x, y)))
            {
                return false;
            }
            var newPosition = GetPosition(x, y);

            // Detached reservers stay at the new cell, so other movers' sweeps hit them while this
            // object travels.
            objectReserverTransform.SetParent(null, true);
            objectReserverRigidBody.position = newPosition;

            if (isPlayerMove)
            {
                playerReserverTransform.SetParent(null, true);
                playerReserverRigidBody.position = newPosition;
                animationDirection = GetMoveAnimationDirection(x, y);
            }
            return true;
        }
        return false;
    }

    private bool ReservePath(int x, int y)
    {
        return ReservePath(this.x, this.y, x, y);
    }

    /// <summary>
    /// Covers the cells from one step past the source up to the target; e.g. source (0,0) and
    /// target (3,0) give a box centred on cell 2, three cells long.
    /// </summary>
    private bool ReservePath(int sourceX, int sourceY, int targetX, int targetY)
    {
        sourceX += Sign(targetX - sourceX);
        sourceY += Sign(targetY - sourceY);
        pathReserveTargetX = targetX;
        pathReserveTargetY = targetY;

        int dx = targetX - sourceX;
        int dy = targetY - sourceY;
        // The centre is the midpoint of the remaining cells, using fractional cell coordinates.
        Vector3 position = GetPosition(sourceX + dx * 0.5f, sourceY + dy * 0.5f);

        pathReserverTransform.SetParent(null, true);
        pathReserverTransform.position = position;

        Vector2 size = new Vector2(Mathf.Abs(dx) + 1, Mathf.Abs(dy) + 1) * gridSize;

        // Only x and z are resized; the height set by SetupPathReserver is kept.
        pathReserverCollider.size = new Vector3(size.x, pathReserverCollider.size.y, size.y);
        pathReserverCollider.enabled = true;

        return true;
    }

    /// <summary>
    /// Casts down from just above the target cell over the object's scaled half-height plus a small
    /// margin; the first hit, ignoring player and NonCollideable layers, must be on a groundLayers
    /// layer, and no hit means no ground.
    /// </summary>
    private bool RayTestLayer(int x, int y)
    {
        if (Physics.Raycast(GetPosition(x, y).AddY(0.01f), Vector3Utility.down, out var hit, CachedTransform.lossyScale.y * bounds.extents.y + 0.02f, notPlayerMask))
        {
            if (!LayerUtility.Test(hit.transform.gameObject.layer, groundLayers))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// x and y are offsets from the current cell. Ground is tested cell by cell from the current
    /// cell; the object is then swept to one cell before the first missing-ground cell, or to one
    /// before the last cell checked.
    /// </summary>
    public bool ReachTestObject(int x, int y, bool isPlayerMove, out RaycastHit hit)
    {
        hit = new RaycastHit();
        int maxMoveDistance = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
        int xDirection = Sign(x);
        int yDirection = Sign(y);

        bool hasGround = true;
        int distanceChecked;
        for (distanceChecked = 0; distanceChecked < maxMoveDistance; distanceChecked++)
            if(!RayTestLayer(this.x + xDirection * distanceChecked, this.y + yDirection * distanceChecked))
            {
                hasGround = false;
                break;
            }

        // E.g. offset (4,0) with no ground at step 2 stops at 2, so the sweep goes to this.x + 1.
        distanceChecked = Mathf.Clamp(distanceChecked - 1, 0, maxMoveDistance);

        bool noCollisiondetected = SweepTestObject(
            this.x + xDirection * distanceChecked, this.y + yDirection * distanceChecked,
            isPlayerMove,
            out hit);

        // With ground missing, the reported distance is capped at the distance to the last
        // grounded cell.
        if (!hasGround)
            hit.distance = Mathf.Min(distanceChecked * gridSize, noCollisiondetected ? maxMoveDistance : hit.distance);
        return hasGround && noCollisiondetected;
    }

    /// <summary>
    /// Zero counts as positive here, unlike the int overload below, which returns 0 for zero.
    /// </summary>
    public static int Sign(float value)
    {
        return value >= 0 ? 1 : -1;
    }
    public static int Sign(int value)
    {
        return value == 0 ? 0 : value > 0 ? 1 : -1;
    }

    public bool SweepTestObject(int x, int y, bool isPlayerMove)
    {
        return SweepTestObject(x, y, isPlayerMove, out RaycastHit hit);
    }

    public bool SweepTestObject(int x, int y, bool isPlayerMove, out Collider hit)
    {
        var result = SweepTestObject(x, y, isPlayerMove, out RaycastHit info);
        hit = info.collider;
        return result;
    }

    /// <summary>
    /// Returns true when the object reserver, swept from its current position to cell x,y, hits
    /// nothing; the collider is enabled only for the sweep.
    /// </summary>
    public bool SweepTestObject(int x, int y, bool isPlayerMove, out RaycastHit info)
    {
        var endPosition = GetPosition(x, y);
        float distance = (endPosition - objectReserverRigidBody.position).magnitude;
        objectReserverCollider.enabled = true;
        // For player moves the player's own collider is ignored, so the pushing player cannot
        // block the push.
        Physics.IgnoreCollision(PlayerManager.Collider, objectReserverCollider, isPlayerMove);
        bool result = !objectReserverRigidBody.SweepTest(endPosition - objectReserverRigidBody.position, out info, distance);
        objectReserverCollider.enabled = false;
        // Records what blocked the move so it can be seen in the inspector.
        if(!result)
            lastFailedObjectHit = info.collider.gameObject;
        return result;
    }

    /// <summary>
    /// The check applies only when the player's navigation is locked; then the player must be able
    /// to follow the object's displacement along the NavMesh.
    /// </summary>
    private bool NavMeshTestPlayer(int x, int y)
    {
        var to = GetPosition(x, y) - objectReserverRigidBody.position;
        var result = !PlayerManager.Movement.NavigationLocked || !NavMesh.Raycast(PlayerManager.Position, PlayerManager.Position + to, out var hit, NavMesh.AllAreas);
        if (!result)
        {
            MoveFailed();
        }
        return result;
    }

    /// <summary>
    /// Sweeps the player capsule from the player's feet, lifted by the skin width, along the
    /// object's displacement, ignoring this object's colliders, so the player can follow the push.
    /// </summary>
    private bool SweepTestPlayer(int x, int y)
    {
        var destination = GetPosition(x, y);
        playerReserverRigidBody.position = PlayerManager.Position + new Vector3(0, PlayerManager.SkinWidth, 0);
        var to = destination - objectReserverRigidBody.position;
        playerReserverCollider.enabled = true;
        for (int i = 0; i < colliders.Length; i++)
        {
            Physics.IgnoreCollision(playerReserverCollider, colliders[i], true);
        }
        bool result = !playerReserverRigidBody.SweepTest(to, out var hit, to.magnitude);
        playerReserverCollider.enabled = false;
        if (!result)
        {
            MoveFailed();
        }
        return result;
    }

    /// <summary>
    /// Converts the live Position to cell coordinates, rounding each axis by its direction of
    /// travel.
    /// </summary>
    private void GetFlooredCoordinates(out int x, out int y, int xDirection, int yDirection)
    {
        var localPosition = Quaternion.Inverse(gridRotation) * (Position - gridOrigin) / gridSize;
        x = DirectionFloorToInt(localPosition.x, xDirection);
        y = DirectionFloorToInt(localPosition.z, yDirection);
    }

    /// <summary>
    /// Direction 0 rounds to nearest; a negative direction rounds up and a positive one rounds
    /// down, toward the cell the object is leaving.
    /// </summary>
    private int DirectionFloorToInt(float value, int direction)
    {
        if (direction == 0) return Mathf.RoundToInt(value);
        if (direction <= 0) return Mathf.CeilToInt(value);
        return Mathf.FloorToInt(value);
    }

    private void GetCoordinates(out int x, out int y)
    {
        var localPosition = Quaternion.Inverse(gridRotation) * (Position - gridOrigin) / gridSize;
        x = Mathf.RoundToInt(localPosition.x);
        y = Mathf.RoundToInt(localPosition.z);
    }

    /// <summary>
    /// Cell coordinates may be fractional; they are scaled by gridSize, rotated and added to
    /// gridOrigin.
    /// </summary>
    private Vector3 GetPosition(float x, float y)
    {
        return GetPosition(new Vector3(gridSize * x, 0f, gridSize * y));
    }

    private Vector3 GetPosition(Vector3 offset)
    {
        return gridOrigin + gridRotation * offset;
    }

    /// <summary>
    /// Re-reads the cell from the current world position after the object was placed externally,
    /// aligning the grid origin's height first.
    /// </summary>
    public void RefreshGridPosition()
    {
        gridOrigin.y = CachedTransform.position.y;
        var localPosition = Quaternion.Inverse(gridRotation) * (Position - gridOrigin);
        // Coordinates are measured from the grid origin, so the starting x and y are kept
        // here.
        x = Mathf.RoundToInt(localPosition.x / gridSize);
        y = Mathf.RoundToInt(localPosition.z / gridSize);
        originX = x;
        originY = y;
    }

    /// <summary>
    /// Every trigger is invoked on each arrival, with true only for the one matching the current
    /// cell, so non-matching triggers see false.
    /// </summary>
    private void FireTriggers()
    {
        for (int i = 0; i < triggers.Length; i++)
        {
            bool isMatch = triggers[i].IsMatch(x, y);
            triggers[i].Invoke(this, isMatch, 0f);
            if (isMatch && triggers[i].breakInteraction && breakInteractionCallback != null)
            {
                breakInteractionCallback.Invoke();
                breakInteractionCallback = null;
            }
        }
    }

    /// <summary>
    /// Only Bool, Float, Int and BoolExtra1 pings are passed to the base class; other types are
    /// logged as errors.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
            case PingParameterType.Float:
            case PingParameterType.Int:
            case PingParameterType.BoolExtra1:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// A Bool ping sets active; an Int ping in 0..3 moves the object only while active, and
    /// out-of-range values are ignored.
    /// </summary>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                active = parameter.boolParameter;
                break;
            case PingParameterType.Int:
                if (!active || Mathf.Clamp(parameter.intParameter, 0, 3) != parameter.intParameter)
                {
                    break;
                }
                var move = parameter.intParameter;
                // Decoding: 0 → (0,-1), 1 → (0,1), 2 → (-1,0), 3 → (1,0).
                var axisIndex = move / 2;
                var axisSign = -1 + 2 * (move % 2);
                if (slideForever)
                    MoveContinuously(axisSign * axisIndex, axisSign * (1 - axisIndex), false);
                else
                    MoveOffset(axisSign * axisIndex, axisSign * (1 - axisIndex), false);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Layout: six packed flags, then x and y as Int16, then origins, t and distance only while
    /// moving, then the path target only when the path box is on; SetState must read in exactly
    /// this order.
    /// </summary>
    public override void GetState(IWriter writer)
    {
        // Each flag is true when that origin coordinate differs from the current cell; only then
        // is the origin written, so a move that has not shifted an axis costs no bytes for it.
        var isOriginXChanged = !(originX == x);
        var isOriginYChanged = !(originY == y);
        var isDistanceToTravelUnity = distanceToTravel == 1;
        var isPathReserverEnabled = pathReserverCollider.enabled;
        var booleanWriter = new BooleanWriter(writer);
        booleanWriter.Write(active);
        booleanWriter.Write(isMoving);
        booleanWriter.Write(isOriginXChanged);
        booleanWriter.Write(isOriginYChanged);
        booleanWriter.Write(isDistanceToTravelUnity);
        booleanWriter.Write(isPathReserverEnabled);
        booleanWriter.Close();

        writer.WriteInt16(x);
        writer.WriteInt16(y);
        if (isMoving)
        {
            if(isOriginXChanged)
                writer.WriteInt16(originX);

            if(isOriginYChanged)
                writer.WriteInt16(originY);

            writer.Write(t);

            if(!isDistanceToTravelUnity)
                writer.WriteUInt16(distanceToTravel);
        }

        if (isPathReserverEnabled)
        {
            writer.WriteInt16(pathReserveTargetX);
            writer.WriteInt16(pathReserveTargetY);
        }
    }

    /// <summary>
    /// Reads the GetState layout in the same order; a stationary object gets origin = x,y and t =
    /// 1.
    /// </summary>
    public override void SetState(IReader reader)
    {
        var booleanReader = new BooleanReader(reader);
        active = booleanReader.Read();
        isMoving = booleanReader.Read();
        var isOriginXChanged = booleanReader.Read();
        var isOriginYChanged = booleanReader.Read();
        var isDistanceToTravelUnity = booleanReader.Read();
        var isPathReserverEnabled = booleanReader.Read();

        x = reader.ReadInt16();
        y = reader.ReadInt16();
        if (isMoving)
        {
            if(isOriginXChanged)
                originX = reader.ReadInt16();
            else
                originX = x;

            if(isOriginYChanged)
                originY = reader.ReadInt16();
            else
                originY = y;

            t = reader.ReadSingle();

            distanceToTravel = isDistanceToTravelUnity ? 1 : reader.ReadUInt16();
        }
        else
        {
            originX = x;
            originY = y;
            t = 1;
        }

        if (isPathReserverEnabled)
        {
            pathReserveTargetX = reader.ReadInt16();
            pathReserveTargetY = reader.ReadInt16();
        }

        // The path box is then rebuilt from the current position and the restored target.
        pathReserverCollider.enabled = isPathReserverEnabled;

        if (isPathReserverEnabled)
        {
            UpdatePathReserver();
        }

        // Snaps the body to the interpolated position and puts the object reserver there too, so
        // the next sweep starts from the object.
        cachedRigidBody.position = GetPosition();
        objectReserverRigidBody.position = cachedRigidBody.position;
    }

    /// <summary>
    /// Every node this mover can activate: move, move-failed and each trigger's position-reached
    /// receivers.
    /// </summary>
    public override IEnumerable<IActivationNode> Receivers => onMove.Receivers.Concat(onMoveFailed.Receivers).Concat(triggers.SelectMany(t => t.onPositionReached.Receivers));

    /// <summary>
    /// A target cell with its own activation list; breakInteraction also ends the player's push
    /// interaction when the cell is reached.
    /// </summary>
    [Serializable]
    public class GridTrigger
    {
        public int x;
        public int y;
        public bool breakInteraction;
        public BehaviourTriggerCollection onPositionReached = new BehaviourTriggerCollection("On Position Reached");

        public void Invoke(ErrorLessStateBehaviour sender, bool activated, float animationDelay)
        {
            onPositionReached.Invoke(sender, activated, animationDelay);
        }

        public void Propagate(ErrorLessStateBehaviour sender, bool activated, float animationDelay = 0f)
        {
            onPositionReached.Propagate(sender, activated, animationDelay);
        }

        public bool IsMatch(int x, int y)
        {
            return this.x == x && this.y == y;
        }
    }
}
