using System;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.AI;
using ZaldeLix.Audio;

[SelectionBase, RequireComponent(typeof(CharacterController))]
public sealed class PlayerMovement : MonoBehaviour
{
    private const string AGENT_LAYER_NAME = "Agent";
    private const float SNAP_SPEED = 45;
    private const float STEP_HEIGHT = 0.5f;
    private static int AGENT_LAYER;
    private static Collider[] colliderBuffer = new Collider[8];

    public ColliderArray RestrictToColliders { get; set; }
    public float stationaryTurnSpeed = 180;
    public float movingTurnSpeed = 360;
    public float minimumSpeedForFootstepSounds = 0.5f;
    public bool lockToNavigationMesh;
    [Range(0, 2)]
    public float slopeCoefficient = 1;

    public EnumSoundCollection[] footstepSounds;
    public Transform[] feet;

    #region Ground Evaluation
    private int groundCount;
    private Ground[] grounds;
    private Ground[] groundsBuffer;
    #endregion

    private Transform cachedTransform;
    private Vector3 vertexDirection;
    private int vertexDirectionFrames;
    private Vector3? snapTargetPosition;

    private struct Ground : IEquatable<Ground>
    {
        public Collider Collider => collider;

        private Collider collider;

        private Transform groundTransform;
        private Matrix4x4 worldToLocal;

        public Ground(Collider collider)
        {
            this.collider = collider;
            groundTransform = collider.transform;
            worldToLocal = groundTransform.worldToLocalMatrix;
        }

        /// <summary>
        /// Transforms a point from one ground to another, relative to ground movement.
        /// </summary>
        /// <param name="fromGround">The ground this point was grounded on.</param>
        /// <param name="toGround">The ground to transform the point to.</param>
        /// <param name="worldPosition">The world position.</param>
        /// <returns>The difference of the transformed world position and the given world position.</returns>
        public static Vector3 TransformPosition(Ground fromGround, Ground toGround,
            Vector3 worldPosition)
        {
            // convert position from source localspace
            Vector3 local = fromGround.worldToLocal.MultiplyPoint3x4(worldPosition);
            Vector3 local2 = toGround.worldToLocal.MultiplyPoint3x4(worldPosition);

            // convert position to target localspace
            Vector3 newWorldPos = toGround.groundTransform.localToWorldMatrix.MultiplyPoint3x4(local);
            Vector3 newWorldPos2 = toGround.groundTransform.localToWorldMatrix.MultiplyPoint3x4(local2);

            return newWorldPos - newWorldPos2;
        }

        public bool Equals(Transform other) => groundTransform == other;
        public bool Equals(Ground other) => Equals(other.groundTransform);
    }
    #region PlayerMovement.cs

    #region const and static fields
    #endregion

    #region Properties
    public Vector3 Position => PlayerManager.Position;
    public bool NavigationLocked { get => lockToNavigationMesh;
        set
        {
            if (lockToNavigationMesh == value)
            {
                return;
            }

            lockToNavigationMesh = value;
            UpdateAnimatorUpdateMode();
        }
    }
    #endregion



    public void UpdateAnimatorUpdateMode(AnimatorUpdateMode mode = AnimatorUpdateMode.AnimatePhysics) => PlayerManager.Animator.updateMode = mode;
    #endregion

    private void Awake()
    {
        AGENT_LAYER = LayerMask.NameToLayer(AGENT_LAYER_NAME);

        grounds = new Ground[4];
        groundsBuffer = new Ground[4];

        cachedTransform = GetComponent<Transform>();
    }

    private void Start()
    {
        PlayerManager.SubscribeStateHandler(StateUpdated, PlayerState.Waiting);

        PlayerManager.SubscribeStateHandler(StateUpdated, PlayerState.AutoWalking);
        PlayerManager.SubscribeStateHandler(StateUpdated, PlayerState.BezierWalking);

        PlayerManager.SubscribeStateHandler(UpdateAnimatorModeByState, PlayerState.Attacking);
        PlayerManager.SubscribeStateHandler(UpdateAnimatorModeByState, PlayerState.AutoWalking);
        PlayerManager.SubscribeStateHandler(UpdateAnimatorModeByState, PlayerState.BezierWalking);
        PlayerManager.SubscribeStateHandler(UpdateAnimatorModeByState, PlayerState.Dodging);

        DeprecatedAudioManager.EnsureExistence();
    }

    private void FixedUpdate()
    {
        if (PlayerManager.InState(PlayerState.Pushed) && compoundMoveDelta != Vector3.zero)
        {
            MoveByDelta(compoundMoveDelta);
        }

        compoundMoveDelta = Vector3Utility.zero;
    }

    #region Movement
    private void OnAnimatorMove()
    {
        if (!PlayerManager.CanMove)
        {
            return;
        }

        if (InputManager.PrimaryVelocityActive && PlayerManager.CanTurn)
        {
            Vector3 velocity = CameraManager.FlatRotation * InputManager.PrimaryVelocity;
            // allow player to turn off turn to target if desired
            if (!PlayerManager.Fight.autoAimTurnToTarget) { cachedTransform.rotation = RotateByVelocity(cachedTransform.rotation, velocity); }
        }

        Vector3 delta = PlayerManager.Forward * PlayerManager.AnimatorDeltaPosition.magnitude;

        MoveByDelta(delta);

        if (PlayerManager.CanWalk && InputManager.PrimaryVelocityActive)
        {
            SetSpeed(Vector3.Dot(CameraManager.FlatRotation * InputManager.PrimaryVelocity, PlayerManager.Forward));
        }
        else if (!PlayerManager.State.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking))
        {
            SetSpeed(0);
        }
        UpdateSlowDownFactor();
    }

    public void UpdateByVelocity(Vector3 velocity)
    {
        cachedTransform.rotation = RotateByVelocity(cachedTransform.rotation, velocity);
        SetSpeed(Vector3.Dot(velocity, PlayerManager.Forward));
    }

    private void StepHandler(int foot)
    {
        if(foot >= 0 && foot < feet.Length && GroundRay(feet[foot].position, out RaycastHit hit))
        {
#if Stadia
            Platforms.Stadia.StadiaPlayerStats.IncrementStat(Platforms.Stadia.StadiaStatistic.Steps);
#endif

            Substance substance = hit.transform.GetComponent<Substance>();

            if(substance != null)
            {
                PlaySubstanceSound(substance.substance);
            }
        }
    }

    private void PlaySubstanceSound(SubstanceType substanceType)
    {
        for (int i = 0; i < footstepSounds.Length; i++)
        {
            if (footstepSounds[i].substanceType == substanceType)
            {
                footstepSounds[i].audioSource.Play();
            }
        }
    }

    private Vector3 compoundMoveDelta;
    /// <summary>
    /// Used to create a compound movement vector by accumulating all the movements for a frame, applied next FixedUpdate.
    /// </summary>
    /// <param name="value">The delta movement for this frame</param>
    public void CompoundMoveByDelta(Vector3 value)
    {
        compoundMoveDelta += value;
        if (PlayerManager.CanBePushed)
            PlayerManager.AddState(PlayerState.Pushed);
    }

    private float slowDownEndTime = 0;

    /// <summary>
    /// Makes the player run at the given speedFactor of their movement speed for a given duration.
    /// </summary>
    /// <param name="speedFactor">The percentage factor of regular speed.</param>
    /// <param name="seconds">The duration of the slowdown</param>
    public void SlowPlayer(float speedFactor, float seconds)
    {
        slowDownEndTime = Time.time + seconds;
        SetSlowDownFactor(Mathf.Clamp01(speedFactor));
    }

    /// <summary>
    /// Turns off slow down after the player's slow down duration is over.
    /// </summary>
    private void UpdateSlowDownFactor()
    {
        if (PlayerManager.Parameters.GetFloat(PlayerManager.PARAM_SPEED_SLOWDOWN_FACTOR) < 1 && Time.time > slowDownEndTime)
        {
            SetSlowDownFactor(1);
        }
    }

    public Quaternion RotateByVelocity(Quaternion origin, Vector3 velocity) => RotateByMagnitude(origin, Quaternion.LookRotation(velocity), velocity.magnitude);

    private Quaternion RotateByMagnitude(Quaternion origin, Quaternion target, float magnitude)
    {
        float turnSpeed = Mathf.Lerp(stationaryTurnSpeed, movingTurnSpeed, magnitude);
        return Quaternion.RotateTowards(origin, target, turnSpeed * Time.deltaTime);
    }

    ///<summary>
    ///Moves the player by a given delta, conforming it to all colliders and the navigation mesh.
    ///</summary>
    public void MoveByDelta(Vector3 controlVector)
    {
        if (MoveTowardsSnapTarget())
        {
            return;
        }

        var offset = UpdateGroundsOffset();

        if (!BezierTravelPingable.movingOnPlatformInW03_L03) PlayerManager.Position += offset;

        Vector3 lastPosition = PlayerManager.Position;
        Vector3 groundedRelative;

        Vector3 processedControlVector = controlVector;
        bool controlVectorActive = controlVector.sqrMagnitude > 0.0001f;

        bool groundResult = GroundSpherePositionAddSkinHeight(lastPosition + controlVector, out groundedRelative);

        if (groundResult)
        {
            processedControlVector = groundedRelative - lastPosition;
        }

        if (!NavigationLocked)
        {
            if (SnapToColliders())
            {
                ControllerMove(processedControlVector);
            }
        }
        else if (groundResult)
        {
            Vector3 movableOrigin = GetAdjustedOrigin(lastPosition, processedControlVector);

            if (controlVectorActive && vertexDirectionFrames > 0)
            {
                ControllerMoveLocked(vertexDirection * controlVector.magnitude);
                vertexDirectionFrames--;
            }
            else
            {
                vertexDirectionFrames = 0;

                if (NavMesh.Raycast(movableOrigin, groundedRelative, out NavMeshHit hit, NavMesh.AllAreas) && !IsReachable(lastPosition, groundedRelative))
                {
                    if (controlVectorActive)
                    {
                        Vector3 slideOffset = GetSlideOffset(hit, processedControlVector);

                        if(GroundSpherePositionAddSkinHeight(PlayerManager.Position + slideOffset, out groundedRelative))
                        {
                            Vector3 slideVector = groundedRelative - PlayerManager.Position;
                            ControllerMove(ClampMoveDeltaToNavMesh(slideVector));
                        }
                    }

                    float distanceNeededToMove = Mathf.Min(0.0004f, processedControlVector.sqrMagnitude);

                    if (controlVectorActive && VectorUtility.SquareDistanceXZ(PlayerManager.Position, lastPosition) < distanceNeededToMove)
                    {
                        NavMeshVertex vertex = NavMeshManager.FindNearestVertex(PlayerManager.Position);
                        if (vertex != null && vertex.GetClosestNeighborDirection(controlVector, out vertexDirection))
                        {
                            ControllerMoveLocked(vertexDirection * controlVector.magnitude);
                            vertexDirectionFrames = 4;
                        }
                    }
                }
                else
                {
                    ControllerMove(processedControlVector);
                }
            }
        }
        else
        {
            ClampPlayerToNavMesh();
        }

        MoveTowardsSnapTarget();
    }

    private bool IsReachable(Vector3 origin, Vector3 destination)
    {
        if (!IsOnNavMesh(destination))
        {
            return false;
        }

        float distance = Vector3.Distance(origin, destination);

        int minimumVectorChecks = Mathf.Max(Mathf.CeilToInt(distance / 0.010f), 2);

        float segmentDistanceStride = distance / minimumVectorChecks;
        Vector3 stepVector = (destination - origin).normalized;

        for (int i = 1; i < minimumVectorChecks; i++)
        {
            Vector3 stepPosition = origin + stepVector * (segmentDistanceStride * i);

            if (!IsOnNavMesh(stepPosition))
            {
                return false;
            }
        }

        return true;
    }

    private bool IsOnNavMesh(Vector3 position)
    {
        bool on = false;

        Ray ray = new Ray(position.AddY(0.01f), Vector3Utility.down);

        if (NavMeshManager.RayCast(ray, out RaycastHit hit, PlayerManager.SkinWidth + PlayerManager.Controller.radius + 0.01f + 0.01f))
        {
            on = Mathf.Abs(hit.point.y - position.y) <= PlayerManager.SkinWidth + PlayerManager.Controller.radius + 0.01f;
        }

        return on;
    }

    private Vector3 GetSlideOffset(NavMeshHit navMeshHit, Vector3 moveOffset)
    {
        Vector3 rotated = Quaternion.AngleAxis(90, Vector3Utility.up) * navMeshHit.normal;
        return Mathf.Sign(Vector3.Dot(rotated, moveOffset)) * moveOffset.magnitude * rotated;
    }

    private Vector3 GetAdjustedOrigin(Vector3 origin, Vector3 moveOffset)
        => origin - (moveOffset.normalized * 0.01f);

    private void ControllerMoveLocked(Vector3 offset)
    {
        ControllerMove(ClampMoveDeltaToNavMesh(offset));
    }

    private void ControllerMove(Vector3 offset)
    {
        if (PlayerManager.Controller.enabled && CanMakeMove(offset))
        {
            float slopeFactor = Mathf.Clamp(Mathf.Cos(GetGroundAngle() * slopeCoefficient * Mathf.Deg2Rad), 0.5f, 1f);
            PlayerManager.Controller.Move(offset * slopeFactor);
        }
    }

    private bool SnapToColliders()
    {
        if (RestrictToColliders == null)
        {
            return true;
        }

        if (GroundRay(PlayerManager.Position, out RaycastHit hit) && RestrictToColliders.colliders.AOTContains(hit.collider))
        {
            return true;
        }

        snapTargetPosition = ColliderExtensions.GetClosePointOnSurface(RestrictToColliders.colliders, PlayerManager.Position, 20, 0.01f);
        return !snapTargetPosition.HasValue;
    }

    private bool CanMakeMove(Vector3 offset)
    {
        if (offset == Vector3Utility.zero)
        {
            return true;
        }

        Capsule playerCapsule = PlayerManager.Capsule;
        int n = Physics.OverlapSphereNonAlloc(PlayerManager.Position.AddY(playerCapsule.Radius) + offset, playerCapsule.Radius, colliderBuffer, PlayerManager.PlayerMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < n; i++)
        {
            if (!PlayerManager.IsPlayer(colliderBuffer[i]) && colliderBuffer[i].gameObject.layer == AGENT_LAYER)
            {
                Vector3 objectPosition = GetColliderPosition(colliderBuffer[i]);
                if (VectorUtility.SquareDistanceXZ(objectPosition, PlayerManager.Position) >= VectorUtility.SquareDistanceXZ(objectPosition, PlayerManager.Position + offset))
                {
                    return false;
                }
            }
        }

        if (!NavigationLocked && RestrictToColliders != null)
        {
            if (GroundRay(PlayerManager.Position, out RaycastHit hit) && RestrictToColliders.colliders.AOTContains(hit.collider))
            {
                if (!GroundRay(PlayerManager.Position + offset, out hit) || !RestrictToColliders.colliders.AOTContains(hit.collider))
                {
                    return false;
                }
            }
        }

        return true;
    }

    private static Vector3 GetColliderPosition(Collider collider) => collider.transform.position;

    public float GetGroundAngle()
    {
        if (Physics.Raycast(transform.position + transform.forward * 0.05f, Vector3.down, out RaycastHit frontHit, 0.5f) &&
        Physics.Raycast(transform.position - transform.forward * 0.05f, Vector3.down, out RaycastHit backHit, 0.5f))
            return 90 - Vector3.Angle(Vector3.up, frontHit.point - backHit.point);
        else
            return 0;
    }

    private void ClampPlayerToNavMesh()
    {
        snapTargetPosition = ClampPositionToNavMesh(PlayerManager.Position);
        snapTargetPosition = snapTargetPosition + (snapTargetPosition.Value - PlayerManager.Position).normalized;
    }

    private bool MoveTowardsSnapTarget()
    {
        if (snapTargetPosition.HasValue && snapTargetPosition.Value != PlayerManager.Position)
        {
            if (RestrictToColliders?.colliders.Length > 0)
            {
                PlayerManager.Position = snapTargetPosition.Value;
            }
            else
            {
                PlayerManager.Position = Vector3.MoveTowards(PlayerManager.Position, snapTargetPosition.Value, Time.deltaTime * SNAP_SPEED);
            }

            if (VectorUtility.SquareDistanceXZ(snapTargetPosition.Value, PlayerManager.Position) < 0.000001f)
            {
                PlayerManager.Position = snapTargetPosition.Value;
                snapTargetPosition = null;
                return false;
            }

            return true;
        }
        return false;
    }

    private static Vector3 ClampMoveDeltaToNavMesh(Vector3 offset) => ClampPositionToNavMesh(PlayerManager.Position + offset) - PlayerManager.Position;

    private static Vector3 ClampPositionToNavMesh(Vector3 position)
    {
        Vector3 nearestPosition = NearestNavMeshPosition(position);
        return AddSkinHeight(PlayerManager.Position, nearestPosition);
    }

    private static Vector3 NearestNavMeshPosition(Vector3 origin)
    {
        Vector3 groundedPosition = origin;

        if (NavMeshGroundRay(origin, out groundedPosition) && Mathf.Abs(origin.y - groundedPosition.y) < 0.5f)
        {

            if(GroundSpherePosition(groundedPosition, out Vector3 result))
            {
                groundedPosition = result;
            }

            return groundedPosition;
        }

        NavMeshHit hit = new NavMeshHit();
        float maxDistance = 1f;

        for (int i = 0; i < 7 && !NavMesh.SamplePosition(origin, out hit, maxDistance, NavMesh.AllAreas); maxDistance *= 2, ++i) ;

        if (hit.hit)
        {
            groundedPosition = hit.position;
        }
        else
        {
            Debug.LogWarning($"Could not get Player onto NavMesh [Position: {PlayerManager.Position}]", PlayerManager.Movement);
        }

        return groundedPosition;
    }

    private Vector3 UpdateGroundsOffset()
    {
        ReadOnlyArray<RaycastHit> hits = GroundSphere(PlayerManager.Position);

        float shortestDst = float.PositiveInfinity;
        Ground? currentGround = null;

        EnsureGroundsSize(hits.Length);

        for (int i = 0; i < hits.Length; ++i)
        {
            RaycastHit hit = hits[i];

            groundsBuffer[i] = new Ground(hit.collider);

            float dst = Vector3.SqrMagnitude(hit.point - PlayerManager.Position);

            if (dst < shortestDst)
            {
                shortestDst = dst;
                currentGround = groundsBuffer[i];
            }
        }

        Vector3 offset = Vector3Utility.zero;

        if (currentGround.HasValue)
        {
            for (int i = 0; i < groundCount; i++)
            {
                if (grounds[i].Equals(currentGround.Value))
                {
                    offset = Ground.TransformPosition(grounds[i], currentGround.Value, PlayerManager.Position);
                    break;
                }
            }
        }

        Ground[] swap = grounds;
        grounds = groundsBuffer;
        groundsBuffer = swap;

        groundCount = hits.Length;

        return offset;
    }

    private void EnsureGroundsSize(int length)
    {
        if (grounds.Length < length)
        {
            int newLen = grounds.Length;
            while (newLen < length)
                newLen *= 2;

            Array.Resize(ref grounds, newLen);
            Array.Resize(ref groundsBuffer, newLen);
        }
    }

    #region Animator Variables
    public void ForceSpeed(float speed)
    {
        speed = Mathf.Max(0f, speed);
        PlayerManager.Parameters.SetFloat(PlayerManager.PARAM_SPEED_BLEND, speed);
    }

    public void SetSpeed(float speed)
    {
        speed = Mathf.Max(0f, speed);
        PlayerManager.Parameters.SetFloat(PlayerManager.PARAM_SPEED_BLEND, speed, .1f, Time.deltaTime);
    }

    public float GetSpeed() => PlayerManager.Parameters.GetFloat(PlayerManager.PARAM_SPEED_BLEND);

    private void SetSlowDownFactor(float slowDownFactor) => PlayerManager.Parameters.SetFloat(PlayerManager.PARAM_SPEED_SLOWDOWN_FACTOR, slowDownFactor);
    #endregion
    #endregion

    #region Static Methods

    #region Navigation and Ground
    private static bool NavMeshGroundRay(Vector3 position, out Vector3 groundedPosition)
    {
        groundedPosition = default;

        if (NavMeshGroundRay(position, out RaycastHit raycastHit))
        {
            groundedPosition = raycastHit.point;
            return true;
        }
        return false;
    }
    private static bool NavMeshGroundRay(Vector3 position, out RaycastHit rayCastHit)
    {
        Ray ray = new Ray(position, Vector3Utility.down);
        return NavMeshManager.RayCast(ray, out rayCastHit, float.PositiveInfinity);
    }

    private static bool GroundRay(Vector3 position, out RaycastHit raycastHit)
    {
        return Physics.Raycast(position.AddY(0.5f), Vector3Utility.down, out raycastHit, float.PositiveInfinity, PlayerManager.PlayerMask);
    }

    private static bool GroundSpherePositionAddSkinHeight(Vector3 position, out Vector3 groundedPosition)
    {
        if (GroundSpherePosition(position, out groundedPosition))
        {
            groundedPosition = AddSkinHeight(position, groundedPosition);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the spot where a sphere cast down from the given positon hits terrain.
    /// </summary>
    /// <param name="position">The position to start search from.</param>
    /// <param name="groundedPosition">The ground level spot directly beneath the given position.</param>
    /// <returns>True if there is collidable terrain directly beneath position.</returns>
    public static bool GroundSpherePosition(Vector3 position, out Vector3 groundedPosition)
    {
        groundedPosition = default;

        if (GroundSphere(position, out RaycastHit raycastHit))
        {
            groundedPosition = position.AddY(0.5f - raycastHit.distance - PlayerManager.Capsule.Radius);
            return true;
        }

        return false;
    }

    private static bool GroundSphere(Vector3 position, out RaycastHit raycastHit) =>
       Physics.SphereCast(position.AddY(0.5f), PlayerManager.Capsule.Radius, Vector3Utility.down, out raycastHit, float.PositiveInfinity, PlayerManager.PlayerMask);

    private static ReadOnlyArray<RaycastHit> GroundSphere(Vector3 position) =>
        PhysicsUtility.SpherecastVolatile(position.AddY(0.5f), PlayerManager.Capsule.Radius, Vector3Utility.down, float.PositiveInfinity, PlayerManager.PlayerMask);

    private static Vector3 AddSkinHeight(Vector3 origin, Vector3 destination)
    {
        float skinHeaight = PlayerManager.SkinWidth;

        if (destination.y > origin.y || destination.y < origin.y-skinHeaight)
        {
            return destination.AddY(skinHeaight);
        }

        return destination.ReplaceY(origin.y);
    }
    #endregion

    #endregion

    #region Callbacks
    private void UpdateAnimatorModeByState(PlayerState stateTo, PlayerState stateFrom)
    {
        if (stateTo.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Dodging, PlayerState.Attacking))
        {
            UpdateAnimatorUpdateMode();
        }
        else if (stateFrom.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Dodging, PlayerState.Attacking))
        {
            UpdateAnimatorUpdateMode(AnimatorUpdateMode.Normal);
        }
    }

    private void StateUpdated(PlayerState stateTo, PlayerState stateFrom)
    {
        if (stateTo.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking))
        {
            PlayerManager.Parameters.SetTrigger(PlayerManager.PARAM_NEW_MOVE_JUMP_TRIGGER);
            PlayerManager.Parameters.SetFloat(PlayerManager.PARAM_SPEED_BLEND, 1);
        }
        else if (stateTo.IsAny(PlayerState.Waiting))
        {
            PlayerManager.Controller.enabled = false;
            /* Weird edge case where player could start next interaction immediately*/
            PlayerManager.Parameters.SetFloat(PlayerManager.PARAM_SPEED_BLEND, 0);
        }
        else if (stateFrom.IsAny(PlayerState.Waiting))
        {
            PlayerManager.Controller.enabled = true;
        }
    }
    #endregion

    public Vector3 PredictPosition(float timeOffset)
    {
        return PredictPositionMoving(PlayerManager.Position, PlayerManager.Rotation, GetSpeed(), timeOffset);
    }

    private Vector3 PredictPositionMoving(Vector3 position, Quaternion rotation, float speed, float timeOffset)
    {
        Vector3 velocity = PlayerManager.CanMove ? CameraManager.FlatRotation * InputManager.PrimaryVelocity : PlayerManager.Controller.velocity;
        int frames = Mathf.FloorToInt(timeOffset / Time.fixedDeltaTime);
        float speedCurrentVelocity = 0;
        for (int i = 0; i < frames; i++)
        {
            if (velocity != Vector3Utility.zero)
            {
                rotation = RotateByVelocity(rotation, velocity);
            }

            speed = Mathf.SmoothDamp(speed, Vector3.Dot(velocity == Vector3Utility.zero ? (rotation * Vector3Utility.zero) : velocity, (rotation * Vector3Utility.forward)), ref speedCurrentVelocity, 0.1f, Time.fixedDeltaTime);

            Vector3 step;

            /* account for any fancy dodging */
            if(PlayerManager.DodgePrediction.IsDodgingAt(i * Time.fixedDeltaTime))
            {
                step = rotation * PlayerManager.DodgePrediction.GetLocalDodgeOffset((i - 1) * Time.fixedDeltaTime, i * Time.fixedDeltaTime);
                step.y = 0;
            }
            else
            {
                step = rotation * Vector3Utility.forward * (speed * Time.fixedDeltaTime);
            }

            Vector3 target = position + step;

            if (NavMesh.Raycast(GetAdjustedOrigin(position, step), target, out NavMeshHit hit, NavMesh.AllAreas))
            {
                position = hit.position;

                float distance = (target - hit.position).magnitude;

                if (velocity != Vector3Utility.zero)
                {
                    Vector3 slideOffset = GetSlideOffset(hit, step.normalized * distance);

                    if(GroundSpherePositionAddSkinHeight(position + slideOffset, out Vector3 result))
                    {
                        position = result;
                    }
                }
            }
            else
            {
                position = target;
            }
        }
        return position;
    }

    #region Client and Server Synchronization
    public void GetState(ZaldeLix.State.IWriter writer)
    {
        ZaldeLix.State.BooleanWriter bWriter = new ZaldeLix.State.BooleanWriter(writer);

        bWriter.Write(lockToNavigationMesh);
        bWriter.Write(RestrictToColliders == null);
        bWriter.Write(snapTargetPosition != null);

        bWriter.Close();

        if(snapTargetPosition != null)
        {
            writer.Write(snapTargetPosition.Value);
        }
    }

    public void SetState(ZaldeLix.State.IReader reader)
    {
        ZaldeLix.State.BooleanReader bReader = new ZaldeLix.State.BooleanReader(reader);

        lockToNavigationMesh = bReader.Read();

        if (bReader.Read())
        {
            RestrictToColliders = null;
        }

        if (bReader.Read())
        {
            snapTargetPosition = reader.ReadVector3();
        }
        else
        {
            snapTargetPosition = null;
        }
    }
    #endregion
}
