/*
 * Rotates one or more targets about an axis in steps, driven by appearance changes. While
 * appearance is enabled, the step index is -1 and the stored angle keeps advancing in the chosen
 * direction. When appearance is disabled, GetTarget picks the step ahead or, below the snap
 * threshold, the one behind, and UpdateRotation eases toward it. SetStep then records the index
 * and fires the triggers of every step. Angles are kept as float degrees and become quaternions
 * only in SetRotation, which passes them to the StepRotationTarget wrappers that subclasses create
 * in Awake.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using Clock = ZaldeLix.Utility.Clock;
using ZaldeLix;

public abstract class StepRotator : ActivatableStateBehaviour
{
    #region Parameter subtypes
    /// <summary>
    /// Wraps one rotated transform and remembers its rotation at construction. Every later angle is
    /// applied as an offset combined with that base rather than replacing it.
    /// </summary>
    public class StepRotationTarget
    {
        private ControlledTransform controlledTransform;
        private Rigidbody rigidBody;
        private Transform transform;
        private Quaternion baseRotation;


        public StepRotationTarget(Transform transform, Space space)
        {
            controlledTransform = transform.GetComponent<ControlledTransform>();
            rigidBody = transform.GetComponent<Rigidbody>();

            this.transform = transform;
            // Space.Self captures the local rotation and any other space captures the world
            // rotation. SetRotation must later be given the same space for the base to match.
            if (space == Space.Self)
                baseRotation = transform.localRotation;
            else
                baseRotation = transform.rotation;
        }


        public void SetRotation(Quaternion rotation, Space space, bool force)
        {
            // The step quaternion is multiplied in front of the captured base, so an angle of zero
            // gives an identity quaternion and restores the construction-time rotation.
            Quaternion newRotation = rotation * baseRotation;

            if (space == Space.Self)
                SetLocalRotation(newRotation, force);
            else
                SetWorldRotation(newRotation, force);
        }


        /// <summary>
        /// Picks one driver in priority order: ControlledTransform, then Rigidbody, then the plain
        /// Transform. force selects the warp or direct assignment instead of the regular setter or
        /// MoveRotation.
        /// </summary>
        private void SetLocalRotation(Quaternion rotation, bool force)
        {
            if (controlledTransform != null)
            {
                if (force)
                    controlledTransform.WarpRotationLocal(rotation);
                else
                    controlledTransform.LocalRotation = rotation;
            }
            else if (rigidBody != null)
            {
                // Rigidbody rotation is in world space, so both branches pass the local value
                // through a transform helper first. Only the forced branch writes
                // rigidbody.rotation directly.
                if (force)
                    rigidBody.rotation = transform.ParentTransformRotation(rotation);
                else
                    rigidBody.MoveRotation(transform.LocalToWorld(rotation));
            }
            else
            {
                transform.localRotation = rotation;
            }
        }


        private void SetWorldRotation(Quaternion rotation, bool force)
        {
            if (controlledTransform != null)
            {
                if (force)
                    controlledTransform.WarpRotation(rotation);
                else
                    controlledTransform.Rotation = rotation;
            }
            else if (rigidBody != null)
            {
                // In world space the Rigidbody branch ignores force and always uses MoveRotation.
                rigidBody.MoveRotation(rotation);
            }
            else
            {
                transform.rotation = rotation;
            }
        }
    }
    #endregion


    #region Public Vars
    [Header("Rotation")]
    [Tooltip("Update mode of the rotation.")]
    public UpdateMode updateMode;
    [Tooltip("Rotation space. Determines if object is rotated in local or world space.")]
    public Space space;
    [Tooltip("Rotation direction. Clockwise is positive axis rotation - counter clockwise is negative.")]
    public RotationDirection direction = RotationDirection.Clockwise;
    [Tooltip("Rotation speed in degrees per second.")]
    public float speed = 180.0f;
    [Tooltip("Approximately the time required to reach target. Used for easing start and stop. Disabled if <= 0.")]
    public float smoothTime;
    [Tooltip("Axis the object will move around (is normalized on awake).")]
    public Vector3 axis = Vector3Utility.up;
    [Range(0, 1)]
    public float snapFactor;

    [Header("Events")]
    public Step[] steps = new Step[1];
    #endregion
    /// <summary>
    /// Subclasses fill this in their Awake. ApplyRotation iterates over it, so it must be set
    /// before any rotation is applied.
    /// </summary>
    protected StepRotationTarget[] stepRotationTargets;
    private SafeAction<bool> onRotatingChanged = new SafeAction<bool>();

    public event Action<bool> OnRotatingChanged
    {
        add => onRotatingChanged.Subscribe(value);
        remove => onRotatingChanged.Unsubscribe(value);
    }

    private const float ANGLE_360 = 360.0f;

    #region Vars
    private int index;
    private int targetIndex;

    // Current position.
    private float rotation;
    private float velocity;

    private RotationDirection snapDirection;
    #endregion
    /// <summary>
    /// Degrees that still have to be turned after activation before a stop may snap back. SetStep
    /// sets it to the arc to the neighbouring step, and SetRotation subtracts every move.
    /// </summary>
    private float minimumActivationRotationRemaining;

    private Clock UpdateClock => CoreMigrationUtility.UpdateModeToClock(updateMode);

    /// <summary>
    /// Yields the receivers of each non-null step's triggers, in step order.
    /// </summary>
    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            if (steps != null)
            {
                for (int i = 0; i < steps.Length; i++)
                {
                    if (steps[i] != null)
                    {
                        foreach (IActivationNode receiver in steps[i].triggers.Receivers)
                        {
                            yield return receiver;
                        }
                    }
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        axis.Normalize();
        // GetForwardTarget returns the first step whose angle is at or above the rotation, so it
        // expects this sort to leave the steps in ascending angle order.
        Array.Sort(steps);
        rotation = 0.0f;
    }

    protected override void Start()
    {
        base.Start();
        // Starting outside appearance, the rotator rests on step 0. Only the stored angle changes
        // here; the targets are not moved.
        if (AppearEnabled == false)
        {
            index = 0;
            targetIndex = index;
            rotation = steps[index].angle;
        }
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        base.Propagate();
        for (int dex = 0; dex < steps.Length; dex++)
        {
            // Each step's triggers get true only for the current step. With index -1 they all get
            // false.
            steps[dex].triggers.Propagate(this, dex == index, 0);
        }
    }

    /// <summary>
    /// Reports rotating as true when the index is -1. Otherwise it reports false once the loop
    /// reaches the current step. If the index is out of range, nothing is reported.
    /// </summary>
    void UpdateTargets()
    {
        bool foundRotating = false;

        if (index == -1)
        {
            onRotatingChanged.Invoke(true);

            foundRotating = true;
        }

        for (int i = 0; i < steps.Length; i++)
        {
            if (!foundRotating && i == index)
            {
                foundRotating = true;
                onRotatingChanged.Invoke(false);
            }

            steps[i].triggers.Invoke(this, i == index, 0);
        }
    }

    private void Update()
    {
        if (UpdateClock.UseUpdate())
        {
            UpdateRotation();
        }
    }

    private void FixedUpdate()
    {
        if (UpdateClock.UseFixedUpdate())
        {
            UpdateRotation();
        }
    }

    /// <summary>
    /// Moves the object toward the target rotation 
    /// </summary>
    private void UpdateRotation()
    {
        // Calculate rotation movement based on current index and last index.
        // If rotating we just step toward the target until it is reached.
        // Keeps turning full revolution until a target step is reached and then snaps/settles.
        float targetRotation;

        // While enabled, the target sits one full turn ahead, so smoothing never arrives and the
        // angle keeps spinning. While disabled, the target is the current angle plus the arc to
        // the chosen step, measured in direction times snapDirection, so a snap back measures the
        // arc the other way.
        if (AppearEnabled)
            targetRotation = rotation + ANGLE_360 * (int)direction;
        else
            targetRotation = rotation + DeltaAngle(rotation, GetStepAngle(targetIndex), (RotationDirection)((int)direction * (int)snapDirection));

        // Calculate new position by moving toward rotation.
        float move = GetMoveTowardsRotation(targetRotation);

        // Calculate new rotation and clamp to 0.0f ... 360.0f.
        float newRotation = MathUtility.Mod(move, ANGLE_360);

        // Apply new rotation to target.
        if (AppearEnabled || index < 0)
        {
            // This checks if target has been reached so we can snap to target at the right time.
            if (!AppearEnabled && index < 0 && TargetRotationReached(rotation, newRotation, targetRotation))
            {
                // Arrival is tested against the angle before the move. For example, old 80, new 95
                // and target 90 give Sign(10) and Sign(-5), which differ, so the step counts as
                // reached. SetStep then makes the index non-negative, which stops further movement
                // in later updates.
                SetStep(targetIndex);

                // We use the target rotation since move rotation can move past target rotation.
                newRotation = targetRotation;
                // Velocity is cleared so that the next spin starts from rest.
                velocity = 0.0f;
            }

            SetRotation(newRotation);
        }
    }

    /// <summary>
    /// Moves the rotation towards the target rotation
    /// Handles easing of velocity and rotation itself
    /// </summary>
    /// <param name="rotationTarget"></param>
    /// <returns></returns>
    private float GetMoveTowardsRotation(float rotationTarget)
    {
        return rotation.SmoothDamp(rotationTarget, ref velocity, smoothTime, speed, CoreMigrationUtility.UpdateModeToClock(updateMode));
    }

    private bool IsFinite(float value)
    {
        return !float.IsInfinity(value) && !float.IsNaN(value);
    }

    /// <summary>
    /// True when the new angle is about equal to the target, or when the remaining distance changed
    /// sign across the move.
    /// </summary>
    private static bool TargetRotationReached(float oldRotation, float newRotation, float target)
    {
        if (newRotation.IsApproxDegrees(target))
            return true;

        return Mathf.Sign(target - oldRotation) != Mathf.Sign(target - newRotation);
    }

    private void SetStep(int index)
    {
        if (index < 0 && this.index >= 0)
        {
            // Finds the neighbouring step in the rotation direction, with wraparound. For example,
            // with four steps, index 3 and (int)direction equal to 1, last = (3 + 1 + 4) % 4 = 0.
            int last = (this.index + (int)direction + steps.Length) % steps.Length;
            minimumActivationRotationRemaining = Mathf.Abs(DeltaAngle(GetStepAngle(this.index), GetStepAngle(last), direction));
        }
        else if(index < 0)
        {
            // Going to -1 from -1 allows a snap back at once. A non-negative index leaves the
            // threshold as it was.
            minimumActivationRotationRemaining = 0;
        }
        this.index = index;
        UpdateTargets();
    }

    #region Appear Ping functions
    /// <summary>
    /// The empty body means enable changes do not move this rotator; only appearance changes are
    /// handled.
    /// </summary>
    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay) { }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        if (enabled)
        {
            // Index -1 marks free spinning, during which UpdateRotation keeps applying new angles.
            SetStep(-1);
        }
        else
        {
            // Snap back is allowed only after the rotation since activation has covered at least
            // the arc to the next step.
            GetTarget(rotation, out targetIndex, out snapDirection, minimumActivationRotationRemaining <= 0);
            // Velocity is negated for a snap back because UpdateRotation then measures the signed
            // delta the other way.
            if (snapDirection == RotationDirection.CounterClockwise)
                velocity = -velocity;
        }
    }
    #endregion


    /// <summary>
    /// Picks the step to stop at: the first step at or above the angle and the one before it, with
    /// wraparound, comparing progress between them against snapFactor. With steps 0, 90, 180 and
    /// 270, rotation 100 gives forward 2 and backward 1. Rotation 300 finds no angle at or above
    /// it, so it gives forward 0 and backward 3.
    /// </summary>
    private void GetTarget(float rotation, out int target, out RotationDirection snapDirection, bool allowSnapBack)
    {
        // Get forward target.
        int forwardsTarget = GetForwardTarget(rotation);
        // Get backwards target.
        int backwardsTarget = GetBackwardTarget(forwardsTarget);

        float forwardsAngle = GetStepAngle(forwardsTarget);
        float backwardsAngle = GetStepAngle(backwardsTarget);
        // Get the percentage we are between the two.
        float progress;
        // Determine target based on percentage.

        if (direction == RotationDirection.CounterClockwise)
        {
            progress = 1.0f - (rotation.DeltaNegativeAngle(backwardsAngle) / forwardsAngle.DeltaNegativeAngle(backwardsAngle));
            // Below snapFactor, and only when allowed, the rotator turns back to the step it just
            // passed. Otherwise it carries on to the next step in its direction.
            if (allowSnapBack && progress < snapFactor)
            {
                target = forwardsTarget;
                snapDirection = RotationDirection.CounterClockwise;
            }
            else
            {
                target = backwardsTarget;
                snapDirection = RotationDirection.Clockwise;
            }
        }
        else
        {
            progress = 1.0f - (rotation.DeltaPositiveAngle(forwardsAngle) / backwardsAngle.DeltaPositiveAngle(forwardsAngle));
            if (allowSnapBack && progress < snapFactor)
            {
                target = backwardsTarget;
                snapDirection = RotationDirection.CounterClockwise;
            }
            else
            {
                target = forwardsTarget;
                snapDirection = RotationDirection.Clockwise;
            }
        }
    }


    /// <summary>
    /// Chooses between the negative and positive arc helpers according to the direction given.
    /// </summary>
    private static float DeltaAngle(float current, float target, RotationDirection direction)
    {
        if (direction == RotationDirection.CounterClockwise)
            return current.DeltaNegativeAngle(target);
        else
            return current.DeltaPositiveAngle(target);
    }


    private float GetStepAngle(int stepIndex)
    {
        return steps[stepIndex].angle;
    }


    /// <summary>
    /// Returns the step with the smallest absolute shortest-path difference, keeping the lower
    /// index on ties. Returns -1 when there are no steps.
    /// </summary>
    private int GetNearestIndex(float rotation)
    {
        float closestAngle = float.PositiveInfinity;
        int closestIndex = -1;

        for (int i = 0; i < steps.Length; i++)
        {
            float angle = Mathf.Abs(Mathf.DeltaAngle(rotation, steps[i].angle));
            if (angle < closestAngle)
            {
                closestAngle = angle;
                closestIndex = i;
            }
        }
        return closestIndex;
    }


    private int GetBackwardTarget(int forwardsTarget)
    {
        return (forwardsTarget - 1 + steps.Length) % steps.Length;
    }


    /// <summary>
    /// Returns the forward target angle for rotation
    /// </summary>
    /// <param name="rotation"></param>
    /// <returns></returns>
    private int GetForwardTarget(float rotation)
    {
        for (int i = 0; i < steps.Length; i++)
        {
            if (steps[i].angle >= rotation)
            {
                return i;
            }
        }
        // If no step is at or above the angle, the next step lies past 360, so the search wraps to
        // the first step.
        return 0;
    }


    private void SetRotation(float rotation, bool force = false)
    {
        // Counts the snap-back threshold down by the shortest-path distance moved. A move from 350
        // to 10 subtracts 20, not 340.
        minimumActivationRotationRemaining -= Mathf.Abs(Mathf.DeltaAngle(rotation, this.rotation));
        // Builds the quaternion about the axis that Awake normalized. force is passed through to
        // the targets' warp paths.
        ApplyRotation(Quaternion.AngleAxis(rotation, axis), space, force);
        this.rotation = rotation;
    }


    protected virtual void ApplyRotation(Quaternion rotation, Space space, bool force)
    {
        for(int i = 0; i < stepRotationTargets.Length; i++)
        {
            stepRotationTargets[i].SetRotation(rotation, space, force);
        }
    }


    #region Serialization
    public override void GetState(IWriter writer)
    {
        base.GetState(writer);
        // index and targetIndex are written as signed bytes, so they must fit in -128..127; -1
        // marks free spinning. SetState reads the fields back in this same order.
        writer.WriteSByte(index);
        writer.WriteSByte(targetIndex);
        writer.Write(velocity);
        writer.Write(rotation);
    }


    public override void SetState(IReader reader)
    {
        base.SetState(reader);
        index = reader.ReadSByte();
        targetIndex = reader.ReadSByte();
        velocity = reader.ReadSingle();
        // Applied with force so that every target jumps straight to the loaded angle. This also
        // subtracts the jump from the snap-back threshold.
        SetRotation(reader.ReadSingle(), true);
    }
    #endregion
}
