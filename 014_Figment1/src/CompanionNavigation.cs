using System;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using InControl;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Position, rotation and steering are driven by this script; the agent only plans paths, so its
/// own position and rotation updates are switched off in Awake.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
public sealed class CompanionNavigation : ErrorLessStateBehaviour
{
    // =============================================================== Variables

    private const int IDLE_ANIMATION_COUNT = 2;

    /// Radius of the circle around the companion from which it is allowed to move.
    private const float STUCK_CIRCLE_RADIUS = 0.2f;
    /// Squared version of STUCK_CIRCLE_RADIUS.
    private const float STUCK_CIRCLE_SQUARE_RADIUS = STUCK_CIRCLE_RADIUS * STUCK_CIRCLE_RADIUS;
    /// Max distance the companion is allowed to accumulate moving within the allowed circle, before being considered stuck.
    private const float MAX_ACCUMULATED_SQUARE_DISTANCE_BEFORE_STUCK = 1f;
    /// Maximum meters that the animator should animate per second.
    private const float ANIMATOR_MAX_SPEED = 2.1f;

    /// The animator of the companion.
    [Tooltip("The animator of the companion.")]
    public ControlledAnimator controlledAnimator;
    /// Attached renderer.
    public new Renderer renderer;
    /// The transform to which rotation is applied.
    [Tooltip("The transform to which rotation is applied.")]
    [Header("Movement")]
    public Transform rotationTransform;
    /// The layers to collide with when moving the companion.
    [Tooltip("Collision mask used when moving the companion through regular means.")]
    public LayerMask collisionMask;
    /// The layers to collide with when moving the companion during no-clip mode.
    [Tooltip("Collision mask used when moving the companion through no-clip mode.")]
    public LayerMask collisionClippingMask;
    private LayerMask ignoreMask;

    // Collision
    /// The collision radius.
    [Tooltip("Radius of the companion in meters.")]
    [Header("Collision")]
    public float collisionRadius;
    /// The collision offset.
    [Tooltip("Offset from this transform to the center of the collision sphere.")]
    public Vector3 collisionOffset;
    
    private Vector3 destination;
    private float currentMoveSpeed;
    private Transform rootTransform;
    private NavMeshAgent cachedAgent;
    /// State of the companion.
    public CompanionState state;
    /// Position the destination is based on.
    private Vector3 destinationPlayerPosition;

    private AnimatorParameterWrapper<CompanionAnimatorParameter> parameters;

    // Move along slide
    private Vector3? lastSlide;
    private int freeMovesToResetLastSlide;

    // Stuck circle positions
    private Vector3 lastCirclePosition;
    private Vector3 accumulatedCircleOffset;

    // Idle
    private float nextIdle;
    
    // Off-screen warp
    [SerializeField, ReadOnly] private float offScreenTime;
    /// The main camera is used for clicking moving Piper
    private Camera mainCamera;

    /// <summary>
    /// Frames of click input to swallow after unpausing, so the click that closed the pause menu is
    /// not read as a move order.
    /// </summary>
    private int pauseWaitFrames;

    private void HandlePauseStateChanged(bool isPaused)
    {
        // Mouse input is removed instantly
        // We don't want the very first input after a pause to be handled, due to pause-menu buttons
        if (!isPaused) pauseWaitFrames = 2;
    }

    #region Properties
    // =========================================================== Identifiable

    public override IIdentifiableStateType StateBehaviourType => IdentifiableStateType.Script;

    // ============================================================== Movement

    private float TargetMoveSpeed {
        // Speed is scaled by facing and by nearness to the goal. Example: moveSpeed 10,
        // half-facing (dot 0.5), 2.5 m from the destination with stop 0.01 and brake 5 gives about
        // 10 * 0.5 * 0.5 = 2.5 m/s.
        get {
            // Rotation - 0 when aiming facing backwards, 1 when aiming forwards
            var turnOffset = Mathf.Clamp01(Quaternion.Dot(Rotation, TargetRotation));

            // Go at full speed by default
            var goalOffset = 1f;
            // Unless stopping at destination
            if (MoveTarget == Destination) {
                // Braking only applies on the final leg; while following a path the steering
                // target is an intermediate corner, so the companion keeps full speed through it.
                goalOffset = SafeInverseLerp(stopDistance, brakeDistance, Vector3.Distance(MoveTarget, rootTransform.position));
            }

            // And return the final product
            return moveSpeed * turnOffset * goalOffset;
        }
    }

    /// InverseLerp that never throws an out-of-range error. Because Unity likes that.
    private static float SafeInverseLerp(float a, float b, float value) {
        // Clamps before InverseLerp so values outside the stop/brake range give exactly 0 or 1.
        if (value >= Mathf.Max(a, b)) return 1;
        if (value < Mathf.Min(a, b)) return 0;
        return Mathf.InverseLerp(a, b, value);
    }

    /// Shortcut for movement target when in NavMesh mode.
    private Vector3 MoveTarget {
        get {
            // When on NavMesh, MoveTarget is always NavMesh target
            if (state == CompanionState.MovingByPath)
                return cachedAgent.steeringTarget;

            // If off NavMesh, MoveTarget is final destination
            return Destination;
        }
    }

    /// Shortcut for destination.
    private Vector3 Destination => destination;

    /// Shortcut for position.
    private Vector3 Position => rootTransform.position;

    /// Shortcut for rotation.
    private Quaternion Rotation => rotationTransform.rotation;

    /// The direction towards the target.
    private Vector3 TargetDirection => MoveTarget - Position;

    /// The rotation facing towards the target.
    private Quaternion TargetRotation {
        get {
            var dir = TargetDirection;
            // A zero direction would make LookRotation log an error, so the current rotation is
            // kept when already at the target.
            return dir == Vector3Utility.zero
                ? rotationTransform.rotation
                : Quaternion.LookRotation(dir);
        }
    }

    /// The up-vector correlating to the target rotation.
    private Vector3 TargetUpAxis => TargetRotation * Vector3Utility.up;

    /// Whether to move.
    public bool CanMove {
        get { return canMove; }
        set {
            // Speed is only reset and the destination only recomputed on a real change, so setting
            // the same value twice does nothing.
            if (canMove != value) {
                SetParameterMoveSpeed(0);
                if (value) {
                    // Unfreezing picks a fresh destination near the player and re-chooses the
                    // movement state, since the player may have moved far while frozen.
                    destination = GetDestination(Position, PlayerManager.Position, playerDistance);
                    HandleDestinationChanged();
                }
            }
            canMove = value;
        }
    }

    public enum CompanionState {
        /// The companion has no space to move in any direction.
        Idle,
        /// The companion is moving directly towards its destination, but may have to bump.
        MovingDirectly,
        /// The companion is moving along a service using NavMesh.
        MovingByPath,
        /// The companion has failed to reach its target directly, and is now bumping until navigation is possibly?
        MovingByBumping,
        /// The companion has failed to reach by bumping, and is now ignoring the mask used for bumping.
        MovingByClipping,
        /// The companion has failed to reorient itself properly, and is now ignoring the mask completely.
        MovingByIgnoringCollision,
    }
#endregion

    [Tooltip("Distance in meters from the player to the companion that should be attempted to maintain.")]
    public float playerDistance = 1.2f;
    [Tooltip("Time in seconds Piper is allowed to be invisible to every camera before warping")]
    public float offScreenTimeout = 10f;
    /// The maximum movement speed in meters per second.
    [Tooltip("The maximum movement speed in meters per second.")]
    public float moveSpeed = 10f;
    /// The acceleration of movement in meters per second squared.
    [Tooltip("The acceleration of movement in meters per second per second.")]
    public float moveAcceleration = 3f;
    /// The de-acceleration of movement in meters per second squared.
    [Tooltip("The de-acceleration of movement in meters per second per second.")]
    public float moveDecelleration = 18f;
    /// Speed of rotation in degrees per second.
    [Tooltip("Rotation speed in degrees per second.")]
    public float rotationSpeed = 160;
    /// Distance from target to stop at.
    [Tooltip("The distance in meters to a target at which point the companion will stop.")]
    public float stopDistance = 0.01f;
    /// Distance from destination to break behind.
    [Tooltip("The distance in meters at which point braking should begin.")]
    public float brakeDistance = 5;
    /// Minimum idle delay in seconds.
    [Tooltip("Minimum delay in seconds from not moving until idling.")]
    public float minimumIdleDelay = 5;
    /// Maximum idle delay in seconds.
    [Tooltip("Maximum delay in seconds from not moving until idling.")]
    public float maximumIdleDelay = 10;
    /// Whether to move.
    [SerializeField, ReadOnly] bool canMove = true;

    // =============================================================== Methods
    #region MonoBehaviour
    // ========================================================== MonoBehaviour

    private void Awake()
    {
        // Infinity means no idle animation is pending until the companion has moved and stopped
        // once.
        nextIdle = Mathf.Infinity;
        rootTransform = GetComponent<Transform>();
        cachedAgent = GetComponent<NavMeshAgent>();
        cachedAgent.updatePosition = false;
        cachedAgent.updateRotation = false;
        parameters = new AnimatorParameterWrapper<CompanionAnimatorParameter>(controlledAnimator);
        currentMoveSpeed = 0f;
        // An empty mask matches no layers, so casts with it never hit anything; this is the final
        // fallback before warping.
        ignoreMask = new LayerMask();
    }

    protected override void Start()
    {
        base.Start();
        InitializeDestination();
        // Warping at start places the companion next to the player and on the NavMesh before the
        // first movement step.
        HandlePostLoad();
        SaveManager.OnPostLoad += HandlePostLoad;
        TimeManager.PauseStateChanged += HandlePauseStateChanged;
        mainCamera = CameraManager.Camera;
    }

    private void InitializeDestination()
    {
        var randomOffset = UnityEngine.Random.insideUnitCircle;
        // A random point around the player gives a random approach side for the first destination.
        destination = GetDestination(PlayerManager.Position + new Vector3(randomOffset.x, 0, randomOffset.y),
            PlayerManager.Position, playerDistance);
    }

    private void FixedUpdate()
    {
        // Can't move due to Sparky being grabbed or something
        if (!CanMove) {
            // While frozen the off-screen timer stays at zero, so a long freeze does not cause a
            // warp the moment movement resumes.
            offScreenTime = 0; // Neither are we off-screen
            return; // Stop
        }

        // The destination must be updated before the state step so the state handlers use the
        // current target.
        if (UpdateDestination()) HandleDestinationChanged();
        UpdateState();
        UpdateSpeed();
    }

    private void Update()
    {
        CheckForOffScreen();
        HandleMouseClick();
    }

    private void CheckForOffScreen()
    {
        // If we have a renderer, it is enabled, but it is not visible
        if (renderer != null && renderer.enabled && !renderer.isVisible)
        {
            // Then we might want to warp off-screen
            offScreenTime += Time.deltaTime; // accumulate off-screen time
            // Warp zeroes no timer itself; after warping the renderer is expected to become
            // visible, which resets the count in the else branch.
            if (offScreenTime > offScreenTimeout) // if time-out exceeded
            {
                // Warp
                Warp();
            }
        }
        else
        {
            // Otherwise, reset accumulated off-screen time
            offScreenTime = 0;
        }
    }
    #endregion

    // =========================================================== Miscellaneous
    #region Debug
    private void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position + collisionOffset, collisionRadius);
    }

    private void OnDrawGizmos() {
        if (Application.isPlaying)
            Gizmos.DrawSphere(MoveTarget, STUCK_CIRCLE_RADIUS);
    }
    #endregion

    #region Post Load
    /// Assures the companion is in a proper state after a load has completed.
    private void HandlePostLoad() => Warp();
    #endregion

    #region Destination Changed
    /// Handles the companion within a state. Updates target speed.
    private void HandleDestinationChanged()
    {
        // Move directly if the target is directly reachable
        if (IsReachableDirectly(Destination))
        {
            state = CompanionState.MovingDirectly;
        }
        else if (IsReachableByPath(Destination) && StartPath())
        {
            // Otherwise, move with NavMesh
            state = CompanionState.MovingByPath;
        }
        else
        {
            // As a last resort, move straight towards target while ignoring obstacles
            state = CompanionState.MovingByBumping;
        }
    }
    #endregion

    #region Moving
    /// Handles each moving state.
    private void UpdateState()
    {
        // Idle has no case, so an idle companion stays put until a destination change picks a
        // moving state again.
        switch (state)
        {
            case CompanionState.MovingDirectly:
                HandleMovingDirectly();
                break;
            case CompanionState.MovingByPath:
                HandleMovingByPath();
                break;
            case CompanionState.MovingByBumping:
                HandleMovingByBumping();
                break;
            case CompanionState.MovingByClipping:
                HandleMovingByClipping();
                break;
            case CompanionState.MovingByIgnoringCollision:
                HandleMovingByIgnoringCollision();
                break;
        }
    }

    /// Tries to move forward. Returns false if blocked.
    private bool MoveForward() => MoveForward(collisionMask);

    /// Tries to move forward. Returns false if blocked.
    private bool MoveForward(LayerMask mask) {
        RaycastHit hit;

        var direction = rotationTransform.forward;
        var stepLength = Time.deltaTime * currentMoveSpeed;

        // Check to allow no-hit miss if we're stuck around a small region for too long
        if (accumulatedCircleOffset.sqrMagnitude > MAX_ACCUMULATED_SQUARE_DISTANCE_BEFORE_STUCK) {
            accumulatedCircleOffset = Vector3Utility.zero;
            return false;
        }

        // Get move delta
        var moveDelta = direction * stepLength;

        // Add it to the accumulated circle offset
        // This is used to ensure Piper isn't stuck on a back-and-forth hit loop
        // If Piper gets too much offset, she is pushed towards her target harder instead
        accumulatedCircleOffset += moveDelta;

        // Move to wanted move delta
        if (Move(moveDelta, out hit, mask)) {
            // Reset last slide
            freeMovesToResetLastSlide = Mathf.Max(0, --freeMovesToResetLastSlide);
            if (freeMovesToResetLastSlide == 0)
                lastSlide = null;
            return true;
        }

        // Hit, try moving towards target directly instead
        direction = (MoveTarget - Position).normalized;
        moveDelta = direction * stepLength;

        if (Move(moveDelta, out hit, mask)) {
            // Reset last slide
            freeMovesToResetLastSlide = Mathf.Max(0, --freeMovesToResetLastSlide);
            if (freeMovesToResetLastSlide == 0)
                lastSlide = null;
            return true;
        }

        // Second hit, start trying to move along the wall
        if (lastSlide.HasValue)
            direction = lastSlide.Value;
    
        // Dot product to project it onto the wall
        for (var i = 0; i < 4; i++) { // Try 4 times to move in 90-degree increments
            // Removes the part of the vector pointing into the wall, leaving the component along
            // its surface; the loop repeats with each new hit normal, up to four walls.
            var slide = direction - Vector3.Dot(direction, -hit.normal) * -hit.normal;
            // A near-zero slide means the move points straight into the wall, so there is no
            // direction to slide in.
            if (slide.sqrMagnitude < 0.0001f) return false; // Moving along a wall means not moving

            // Ballpark-normalize the vector to remove some floating-point errors
            direction = BallparkNormalize(slide);
            moveDelta = direction * stepLength;

            if (Move(moveDelta, out hit, mask)) {
                // Arms four free moves before the slide direction is forgotten.
                freeMovesToResetLastSlide = 4;
                // We don't set hit-normal as move-target because it is likely to result in a zig-zag
                lastSlide = direction;
                return true;
            }
        }

        return false;
    }
    
    /// Attempts to normalize a vector such that fractions of 0.1 and 0.9 are ignored, removing some floating-point errors.
    private static Vector3 BallparkNormalize(Vector3 vector)
    {
        vector.Normalize();
        var changed = false;
        for (int i = 0; i < 3; i++)
        {
            // Components under 0.01 are zeroed and the vector renormalized, so slides along
            // axis-aligned walls stay exactly on the axis.
            if (Mathf.Abs(vector[i]) < 0.01f)
            {
                vector[i] = 0;
                changed = true;
            }
        }
        if (changed) vector.Normalize();
        return vector;
    }

    /// Checks if the path an be traveled non-direct again.
    private void HandleMovingDirectly()
    {
        // First, check if target is directly reachable
        if (!IsReachableDirectly(MoveTarget))
        {
            // If not, check if it is reachable by navigation mesh
            if (IsReachableByPath(MoveTarget) && StartPath())
            {
                // If so, move along path instead
                state = CompanionState.MovingByPath;
                return;
            }
        }

        // Try rotating towards target
        if (Rotate() & !MoveForward())
        {
            // If rotation succeeded, but movement failed, try NavMesh for trying to verify reachability
            if (IsReachableByPath(MoveTarget) && StartPath())
            {
                state = CompanionState.MovingByPath;
                return;
            }

            // If still blocked, switch to bumping state
            state = CompanionState.MovingByBumping;
        }
    }

    /// Checks if using navigation mesh for the path still provides the shortest path.
    private void HandleMovingByPath()
    {
        // First, check if target can be reached directly again
        if (IsReachableDirectly(Destination))
        {
            state = CompanionState.MovingDirectly;
            return;
        }

        // Update position
        cachedAgent.nextPosition = Position;

        // If not, try moving directly towards target, using only rotation provided by NavMesh
        if (Rotate() & !MoveForward())
        {
            state = CompanionState.MovingByBumping;
            return;
        }
    }

    /// Checks if bumping might be no longer necessary.
    private void HandleMovingByBumping()
    {
        // If direct reachable, change to direct
        if (IsReachableDirectly(MoveTarget))
        {
            state = CompanionState.MovingDirectly;
            return;
        }

        // Else if NavMesh reachable, change to path
        if (IsReachableByPath(MoveTarget) && StartPath())
        {
            state = CompanionState.MovingByPath;
            return;
        }

        // Otherwise remain bumping, but turn off normal mask
        if (Rotate() & !MoveForward())
        {
            state = CompanionState.MovingByClipping;
            return;
        }
    }

    private void HandleMovingByClipping() {
        // Try direct
        if (IsReachableDirectly(MoveTarget)) {
            state = CompanionState.MovingDirectly;
            return;
        }

        // Try Path
        if (IsReachableByPath(MoveTarget) && StartPath()) {
            state = CompanionState.MovingByPath;
            return;
        }

        // Try with reduced mask.
        if (Rotate() & !MoveForward(collisionClippingMask)) {
            state = CompanionState.MovingByIgnoringCollision;
            return;
        }
    }

    private void HandleMovingByIgnoringCollision() {
        // Try direct
        if (IsReachableDirectly(MoveTarget)) {
            state = CompanionState.MovingDirectly;
            return;
        }

        // Try Path
        if (IsReachableByPath(MoveTarget) && StartPath()) {
            state = CompanionState.MovingByPath;
            return;
        }


        // Try while ignoring anything
        if (Rotate() & !MoveForward(ignoreMask)) {
            // When even the no-collision move fails, the companion snaps to its destination.
            WarpOnly();
        }
    }
    #endregion

    /// Updates the speed value based on the target speed and various parameters.
    private void UpdateSpeed()
    {
        // Inverse sign for lerp depending on if it should go faster or slower
        var acceleration = (TargetMoveSpeed > currentMoveSpeed) ? moveAcceleration : moveDecelleration;

        // Check if Piper is moving at the start of the frame
        var wasMoving = IsMoving(currentMoveSpeed);

        // Accelerate or decelerate movement
        currentMoveSpeed = Mathf.MoveTowards(currentMoveSpeed, TargetMoveSpeed, acceleration * Time.deltaTime);

        // If Piper now is moving, reset the idle timer
        if (IsMoving(currentMoveSpeed))
            nextIdle = Mathf.Infinity;
        // Otherwise, if Piper has just stopped moving, start an idle timer
        else if (wasMoving)
            nextIdle = Time.time + UnityEngine.Random.Range(minimumIdleDelay, maximumIdleDelay);

        // Apply move speed to animator
        SetParameterMoveSpeed(currentMoveSpeed);

        // Update idling animation
        UpdateIdle();
    }

    private void UpdateIdle()
    {
        // This will automatically return if moving, because of the set to positive infinity
        if (Time.time > nextIdle)
        {
            // Random.Range with int bounds excludes the upper one, giving idle types 0 to
            // IDLE_ANIMATION_COUNT - 1.
            parameters.SetInt(CompanionAnimatorParameter.INT_IDLE_TYPE, UnityEngine.Random.Range(0, IDLE_ANIMATION_COUNT));
            parameters.SetTrigger(CompanionAnimatorParameter.TRIGGER_IDLE_PLAY);
            nextIdle = Time.time + UnityEngine.Random.Range(minimumIdleDelay, maximumIdleDelay);
        }
    }

    /// Determines if a move speed is moving.
    private bool IsMoving(float movementSpeed) => !MathUtility.Approximately(movementSpeed, 0, stopDistance);

    /// Sets the movement speed parameter.
    private void SetParameterMoveSpeed(float moveSpeed)
    {
        // Above 2.1 m/s the movement value is capped and the surplus goes to playback scale.
        // Example: 4.2 m/s sets movement 2.1 and scale 2.
        if (moveSpeed > ANIMATOR_MAX_SPEED) {
            parameters.SetFloat(CompanionAnimatorParameter.FLOAT_MOVEMENT_SCALE, moveSpeed / ANIMATOR_MAX_SPEED);
            parameters.SetFloat(CompanionAnimatorParameter.FLOAT_MOVEMENT, ANIMATOR_MAX_SPEED);
        }
        else {
            parameters.SetFloat(CompanionAnimatorParameter.FLOAT_MOVEMENT_SCALE, 1);
            parameters.SetFloat(CompanionAnimatorParameter.FLOAT_MOVEMENT, moveSpeed);
        }
    }

    /// Starts moving along a path towards destination. Returns true if success.
    private bool StartPath()
    {
        // The agent's position must be synced before planning because it is never moved by the
        // agent itself.
        cachedAgent.Warp(rootTransform.position);
        return cachedAgent.SetDestination(Destination);
    }

    /// Tries to move Piper the passed amount.
    /// <param name="moveDelta">Position delta to move.</param>
    /// <returns>True if Piper was free to move the distance.</returns>
    private bool Move(Vector3 moveDelta, LayerMask mask) => Move(moveDelta, out _, mask);
    /// Tries to move Piper the passed amount.
    /// <param name="moveDelta">Position delta to move.</param>
    /// <param name="hit">The hit that resulted as a bool (return value).</param>
    /// <returns>True if Piper was free to move the distance.</returns>
    private bool Move(Vector3 moveDelta, out RaycastHit hit, LayerMask mask) {
        var targetPosition = rootTransform.position + moveDelta;
        if (IsReachable(rootTransform.position, targetPosition, out hit, mask))
        {
            // Update position
            rootTransform.position = targetPosition;
            // Every successful move updates the stuck circle; leaving the 0.2 m circle clears the
            // accumulated back-and-forth distance.
            UpdateStuckCirclePosition();
            // If moving along navigation mesh path, also move next position in NavMesh to keep track
            if (state == CompanionState.MovingByPath)
                cachedAgent.nextPosition = targetPosition;

            return true;
        }

        return false;
    }

    /// Updates the stuck circle based on current position.
    private void UpdateStuckCirclePosition()
    {
        // Offset to origin is outside the safe circle
        if (Vector3.SqrMagnitude(Position - lastCirclePosition) > STUCK_CIRCLE_SQUARE_RADIUS)
        {
            accumulatedCircleOffset = accumulatedCircleOffset = Vector3Utility.zero;
            lastCirclePosition = Position;
        }
    }

    /// Rotates towards target. Returns true when facing target.
    private bool Rotate() {
        // Calculate target rotation
        var dir = TargetDirection;
        if (dir != Vector3Utility.zero) {
            var target = Quaternion.LookRotation(dir);
            // Rotate towards target
            rotationTransform.rotation = Quaternion.RotateTowards(rotationTransform.rotation, target, Time.deltaTime * rotationSpeed);
            // A dot product above 0.99 counts as facing the target; RotateTowards alone would take
            // several steps to land exactly on it.
            return Quaternion.Dot(target, rotationTransform.rotation) > 0.99f;
        }
        // If direction is unknown, do nothing
        else
        {
            return true;
        }
    }

    /// Warps towards player.
    public void Warp(Vector3? offset = null) {
        // The destination is measured from the current position, so the companion reappears on its
        // own side of the player at playerDistance.
        destination = GetDestination(Position, PlayerManager.Position + offset.GetValueOrDefault(), playerDistance);
        WarpOnly();
    }

    /// Warps towards the destination, regardless of the destination being correct.
    private void WarpOnly()
    {
        // Warp position and NavMesh
        cachedAgent.Warp(Destination);
        rootTransform.position = Destination;
        state = CompanionState.Idle;
        return;
    }
    #region Destination
    /// Checks for changes in position. Returns true if position has changed.
    private bool UpdateDestination() {
        // If player has changed position, and is sufficiently far from the companion
        // 0.5f^2 = 0.25f, such that it evaluates sqrMagnitude instead
        if ((destinationPlayerPosition - PlayerManager.Position).sqrMagnitude > (0.5f * 0.5f))
        {
            // The destination is recomputed only after the player has moved over 0.5 m since the
            // last update, which avoids a new target every step.
            destination = GetDestination(Position, PlayerManager.Position, playerDistance);
            destinationPlayerPosition = PlayerManager.Position;
            return true;
        }

        return false;
    }

    private void TrySetDestination(Vector3 target) {
        // A clicked point is approached to within 1 m rather than playerDistance.
        destination = GetDestination(Position, target, 1f);
        HandleDestinationChanged();
    }

    private void HandleMouseClick() {
        if (TimeManager.IsPaused) return;
        if (pauseWaitFrames > 0) {
            pauseWaitFrames--;
            return;
        }

        // Move towards hit location on click
        RaycastHit hit;
        if (InputManager.GameAction.Tap.WasPressed && Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out hit))
            TrySetDestination(hit.point);
    }


    /// Gets a destination given a target position.
    private Vector3 GetDestination(Vector3 origin, Vector3 target, float maxDistance)
    {
        // Calculate 
        var dif = target - origin;
        var dir = dif.normalized;
        // When origin equals target there is no direction, so the target itself is used.
        if (dir == Vector3Utility.zero) return target;

        // Stands back from the target by at most maxDistance. If the line from the target back
        // toward the origin is blocked, the point is pulled in to the hit distance. Example: dist
        // 1.2 with a hit at 0.5 gives a point 0.5 m from the target.
        var dist = Mathf.Min(maxDistance, dif.magnitude);
        var dest = target - dir * dist;
        RaycastHit hit;
        if (!IsReachable(target, dest, out hit, collisionMask))
            dest += dir * (dist - hit.distance);

        return dest;
    }

    #region Reachability
    private bool IsNavMeshReachable(Vector3 origin, Vector3 destination)
    {
        NavMeshHit hit;
        return !NavMesh.Raycast(origin, destination, out hit, NavMesh.AllAreas);
    }

    /// Checks if a destination is reachable using navigation mesh.
    private bool IsReachableByPath(Vector3 destination)
    {
        NavMeshHit hit;
        // The destination counts as reachable when the agent is on the NavMesh and the destination
        // lies within 0.02 m of it.
        return cachedAgent.isOnNavMesh && NavMesh.SamplePosition(destination, out hit, 0.02f, NavMesh.AllAreas);
    }

    /// Checks if a destination is reachable by a direct line.
    private bool IsReachableDirectly(Vector3 destination) => IsReachableDirectly(destination, collisionMask);
    private bool IsReachableDirectly(Vector3 destination, LayerMask mask)
    {
        RaycastHit hit;
        return IsReachable(rootTransform.position, destination, out hit, mask);
    }

    /// Checks if a direct line of movement is possible between the two.
    private bool IsReachable(Vector3 origin, Vector3 destination, out RaycastHit hit, LayerMask mask) {
        var dif = destination - origin;
        // Sweeps the collision sphere along the whole segment; a hit anywhere on the line blocks
        // it.
        return !Physics.SphereCast(origin + collisionOffset, collisionRadius, dif, out hit, dif.magnitude, mask);
    }
    #endregion

#endregion
    /// <summary>
    /// Must read fields in the same order GetState writes them.
    /// </summary>
    public override void SetState(IReader reader) {
        playerDistance = reader.ReadSingle();
        moveSpeed = reader.ReadSingle();
        brakeDistance = reader.ReadSingle();
        canMove = reader.ReadBoolean();
    }

    public override void GetState(IWriter writer) {
        writer.Write(playerDistance);
        writer.Write(moveSpeed);
        writer.Write(brakeDistance);
        writer.Write(canMove);
    }
}
