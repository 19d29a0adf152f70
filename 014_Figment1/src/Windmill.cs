/*
 * Drives a windmill with four headings. While rotation is activated the base spins continuously
 * through smooth damping; when stopped it snaps forward or back to a heading, chosen from progress
 * and a minimum turn already made. Wing spin ramps toward full speed while the windmill appears
 * enabled and toward zero otherwise. Only when the base is settled and the wings are at full speed
 * is the matching affectedObjects entry activated; all others are deactivated and onAnyDisabled
 * fires. Start, loop and end sounds follow these transitions, and state is packed into two flag
 * bytes plus optional values.
 */
using System;
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using ZaldeLix.State;

[SelectionBase]
public sealed class Windmill : ActivatableStateBehaviour
{
    private enum ActivationMode
    {
        Activate,
        Propagate,
    }

    private const float ANGLE_360 = 360.0f;
    /// <summary>
    /// Delay after the rotate start sound before the rotate loop sound may begin;
    /// BLOW_LOOP_START_DELAY does the same for the blow sounds.
    /// </summary>
    private static float ROTATION_LOOP_START_DELAY = 0.5f; // seconds
    private static float BLOW_LOOP_START_DELAY = 1.0f; // seconds

    // north, east, south, west
    private static readonly float[] ROTATIONS = { 0.0f, 90.0f, 180.0f, 270.0f };

    /// <summary>
    /// Invoked with true each time UpdateState finds the windmill inactive; it is not included in
    /// Receivers.
    /// </summary>
    [FormerlySerializedAs("OnRotateStart")]
    public BehaviourTriggerCollection onAnyDisabled = new BehaviourTriggerCollection("On Any Disabled");

    /// <summary>
    /// Indexed like the heading table: entry i is activated only while the base is settled on
    /// heading i with wings at full speed.
    /// </summary>
    public BehaviourTriggerCollection[] affectedObjects;

    [Header("General")]
    [Tooltip("Update mode for wings and ase rotation")]
    public UpdateMode updateMode;

    /// <summary>
    /// Maximum speed passed to SmoothDamp, for both continuous spinning and snapping.
    /// </summary>
    [Tooltip("Rotation speed in degrees per second.")]
    public float rotationSpeed = 45.0f;

    [Header("Wings")]
    [Tooltip("Maximum speed of the wings in degrees per second.")]
    public float wingSpeed;

    /// <summary>
    /// WingAcceleration is wingSpeed divided by this, for example 360 degrees per second over 2
    /// seconds gives 180 degrees per second squared.
    /// </summary>
    [Tooltip("Acceleration and decceleration of the wings in degrees per second per second.")]
    public float wingAccelerationTime;

    /// <summary>
    /// Compared with progress in GetTarget; snapping back is chosen only when progress is below
    /// this value.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [Header("Base Rotation")]
    [Tooltip("Snapback to counter overshooting. Zero is snap forward only. One is snap backwards only.")]
    public float snapFactor;

    [Tooltip("Rotation smooth time in seconds.")]
    public float rotationSmoothTime;

    [Header("Audio")]
    public ControlledAudioSourceClip rotateStartSound;
    public ControlledAudioSourceClip rotateEndSound;
    public ControlledAudioSourceClip rotateLoopSound;
    public ControlledAudioSourceClip blowStartSound;
    public ControlledAudioSourceClip blowEndSound;
    public ControlledAudioSourceClip blowLoopSound;

    /// <summary>
    /// Set to true by UpdateState whenever the windmill is inactive; only Awake and SetState set it
    /// back.
    /// </summary>
    private bool wasDisabled;
    private bool isRotationActivated;
    private float currentWingSpeed;
    private float targetWingSpeed;
    private UnityEngine.Transform model;
    private UnityEngine.Transform wings;
    private UnityEngine.Transform otherWings;
    private float blowLoopStartTime;
    /// <summary>
    /// Current base yaw in degrees, kept in the range produced by UpdateRotation's wrap.
    /// </summary>
    private float rotation;
    private float rotationLoopStartTime;
    private Clock UpdateClock => CoreMigrationUtility.UpdateModeToClock(updateMode);
    private RotationDirection snapDirection;
    /// <summary>
    /// SmoothDamp velocity, negated when a snap back begins.
    /// </summary>
    private float velocity;
    /// <summary>
    /// Degrees the base must still turn after spinning starts before snapping back is allowed;
    /// SetRotation reduces it each step.
    /// </summary>
    private float minimumActivationRotationRemaining;
    /// <summary>
    /// Heading being snapped to or settled on.
    /// </summary>
    private int targetIndex;
    /// <summary>
    /// Settled heading, or -1 while the base is spinning or snapping.
    /// </summary>
    public int index;

    private enum RotationDirection
    {
        Clockwise = 1,
        CounterClockwise = -1,
    }

    protected override void Awake()
    {
        base.Awake();

        model = transform.Find("Model");
        wings = transform.Find("Model/Windmill/Wings");
        // OtherWings is optional; RotateWings skips it when it is null.
        otherWings = transform.Find("Model/Windmill/OtherWings");

        targetIndex = 0;
        wasDisabled = false;
    }

    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
        // Sets the starting wing target speed from the enabled state and plays the matching start
        // or end sound.
        SetWingsEnabled(Enabled);
    }

    private void Update()
    {
        // The clock derived from updateMode decides whether Update or FixedUpdate drives the
        // windmill.
        if (UpdateClock.UseUpdate())
        {
            HandleUpdate();
        }
    }

    private void FixedUpdate()
    {
        if (UpdateClock.UseFixedUpdate())
        {
            HandleUpdate();
        }
    }

    private void HandleUpdate()
    {
        // Rotation runs first because settling on a heading can change the activation state before
        // the wing speed is updated.
        UpdateRotation();

        UpdateSpeed();
        RotateWings();

        // Loop sounds start once their delay has passed and are restarted if they have stopped.
        if (isRotationActivated && Time.time >= rotationLoopStartTime && !rotateLoopSound.SafeIsPlaying())
        {
            rotateLoopSound.SafePlay();
        }

        if (AppearEnabled && Time.time >= blowLoopStartTime && !blowLoopSound.SafeIsPlaying())
        {
            blowLoopSound.SafePlay();
        }
    }

    /// <summary>
    /// Pushes the current activation of every affected collection and the disabled flag to
    /// receivers without invoking them.
    /// </summary>
    public override void Propagate()
    {
        base.Propagate();

        UpdateTargets(ActivationMode.Propagate);
        onAnyDisabled.Propagate(this, wasDisabled);
    }

    private void UpdateRotation()
    {
        float target;

        // While spinning, the target stays a full turn ahead so SmoothDamp keeps the base at
        // speed. While snapping, the target is the current rotation plus the angle to the target
        // heading measured in snapDirection.
        if (isRotationActivated)
        {
            target = rotation + ANGLE_360;
        }
        else
        {
            target = rotation + DeltaAngle(rotation, ROTATIONS[targetIndex], snapDirection);
        }

        // The damped result is wrapped with % and then Mod to stay within one turn.
        float newRotation = (MathUtility.SmoothDamp(rotation, target, ref velocity, rotationSmoothTime, rotationSpeed, UpdateClock) % ANGLE_360).Mod(ANGLE_360);

        // Once a heading is settled (index >= 0) and spinning is off, no rotation is applied, so
        // the base stays still.
        if (isRotationActivated || index < 0)
        {
            if (!isRotationActivated && index < 0 && TargetRotationReached(rotation, newRotation, target))
            {
                // On arrival the rotation is set exactly to the target and the velocity is
                // cleared, so no drift carries past the heading.
                SetStep(targetIndex);
                newRotation = target;
                velocity = 0.0f;
            }

            SetRotation(newRotation);
        }
    }

    private void SetStep(int index)
    {
        // Setting the same step again does nothing, so sounds and state updates are not repeated.
        if (this.index == index)
        {
            return;
        }

        if (index < 0)
        {
            // Leaving a settled heading requires at least the clockwise angle to the next heading
            // before a snap back. Adding the length keeps the index non-negative, and heading 3
            // wraps to 0.
            if (this.index >= 0)
            {
                int backTarget = (this.index + 1 + ROTATIONS.Length) % ROTATIONS.Length;
                minimumActivationRotationRemaining = Mathf.Abs(DeltaAngle(ROTATIONS[this.index], ROTATIONS[backTarget], RotationDirection.Clockwise));
            }
            else
            {
                minimumActivationRotationRemaining = 0.0f;
            }

            rotateStartSound.SafePlay();
            rotationLoopStartTime = Time.time + ROTATION_LOOP_START_DELAY;
        }
        else
        {
            // Settling stops the rotate loop and plays the end sound; leaving a heading plays the
            // start sound and schedules the loop.
            rotateLoopSound.SafeStop();
            rotateEndSound.SafePlay();
        }

        this.index = index;
        UpdateState();
    }

    private void SetRotation(float rotation, bool force = false)
    {
        // Mathf.DeltaAngle gives the shortest signed difference, so wrapping from 359 to 1 counts
        // as 2 degrees.
        minimumActivationRotationRemaining -= Mathf.Abs(Mathf.DeltaAngle(rotation, this.rotation));
        ApplyModelRotation(rotation);

        this.rotation = rotation;
    }

    private void ApplyModelRotation(float rotation)
    {
        model.localRotation = UnityEngine.Quaternion.AngleAxis(rotation, Vector3Utility.up);
    }

    /// <summary>
    /// The target counts as reached when the new angle is approximately equal to it, or when the
    /// step crossed it. Example: old 85, new 92, target 90 gives signs +5 and -2, which differ.
    /// </summary>
    private static bool TargetRotationReached(float oldRotation, float newRotation, float target)
    {
        if (newRotation.IsApproxDegrees(target))
        {
            return true;
        }
        else if (Mathf.Sign(target - oldRotation) != Mathf.Sign(target - newRotation))
        {
            return true;
        }

        return false;
    }

    private static float DeltaAngle(float current, float target, RotationDirection direction = RotationDirection.Clockwise)
    {
        return direction == RotationDirection.Clockwise ? current.DeltaPositiveAngle(target) : current.DeltaNegativeAngle(target);
    }

    private bool SpeedTargetReached => Mathf.Approximately(currentWingSpeed, targetWingSpeed);
    /// <summary>
    /// Active only when not spinning, settled on a heading, and the wings are at full speed while
    /// appearing enabled.
    /// </summary>
    private bool IsActive => !isRotationActivated && index >= 0 && isWingsActivated;
    private float WingAcceleration => wingSpeed / wingAccelerationTime;

    public bool isWingsActivated => AppearEnabled && SpeedTargetReached && targetWingSpeed == wingSpeed;

    /// <summary>
    /// UpdateState runs on the frame the wings reach full speed, which activates the affected
    /// entry; slowing down is handled in HandleAppearanceChanged.
    /// </summary>
    private void UpdateSpeed()
    {
        if (!SpeedTargetReached)
        {
            currentWingSpeed = currentWingSpeed.MoveTowards(targetWingSpeed, WingAcceleration, UpdateClock);

            if (isWingsActivated)
            {
                UpdateState();
            }
        }
    }

    private void RotateWings()
    {
        // Turns each wing set about its own forward axis by speed times the clock's delta;
        // multiplying on the left applies the turn in world space.
        wings.rotation = UnityEngine.Quaternion.AngleAxis(currentWingSpeed * UpdateClock.GetDeltaTime(), wings.forward) * wings.rotation;
        if (otherWings != null)
        {
            otherWings.rotation = UnityEngine.Quaternion.AngleAxis(currentWingSpeed * UpdateClock.GetDeltaTime(), otherWings.forward) * otherWings.rotation;
        }
    }

    private void UpdateTargets(ActivationMode activationMode = ActivationMode.Activate)
    {
        for (int i = 0; i < affectedObjects.Length; i++)
        {
            var affected = affectedObjects[i];
            // Every entry receives false except the target heading's entry while active, so at
            // most one entry is ever on.
            SetCollectionActivated(affected, IsActive && i == targetIndex, activationMode);
        }
    }

    private void UpdateState()
    {
        UpdateTargets();

        if (!IsActive)
        {
            onAnyDisabled.Invoke(this, true);
            wasDisabled = true;
        }
    }

    /// <summary>
    /// Layout: two flag bytes, then optional values in this order: wing speed (only between zero
    /// and full), remaining blow loop delay, remaining rotate loop delay, remaining minimum turn,
    /// target heading (when not spinning), and rotation with velocity (while index &lt; 0). Delays
    /// are stored relative to now.
    /// </summary>
    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        float now = Time.time;
        byte combined = 0;
        combined = combined.Set(0, Enabled);
        combined = combined.Set(1, wasDisabled);
        bool isRotationSnapping = index < 0;
        combined = combined.Set(2, isRotationSnapping);
        combined = combined.Set(3, isRotationActivated);
        bool wingSpeeedReached = currentWingSpeed == 0 || currentWingSpeed == wingSpeed;
        combined = combined.Set(4, wingSpeeedReached);
        bool isSpinning = currentWingSpeed == wingSpeed;
        combined = combined.Set(5, isSpinning);
        bool isStarting = targetWingSpeed > 0;
        combined = combined.Set(6, isStarting);
        bool blowingSoundStarted = now <= blowLoopStartTime;
        combined = combined.Set(7, blowingSoundStarted);
        writer.Write(combined);

        byte combined2 = 0;
        bool rotationSoundStarted = now <= rotationLoopStartTime;
        combined2 = combined2.Set(0, rotationSoundStarted);
        bool snappingBack = snapDirection == RotationDirection.CounterClockwise;
        combined2 = combined2.Set(1, snappingBack);
        bool hasRotationLimit = minimumActivationRotationRemaining > 0;
        combined2 = combined2.Set(2, hasRotationLimit);
        writer.Write(combined2);

        if (!wingSpeeedReached)
        {
            writer.Write(currentWingSpeed);
        }

        if (blowingSoundStarted)
        {
            writer.Write(blowLoopStartTime - now);
        }

        if (rotationSoundStarted)
        {
            writer.Write(rotationLoopStartTime - now);
        }

        if (hasRotationLimit)
        {
            writer.Write(minimumActivationRotationRemaining);
        }

        if (!isRotationActivated)
        {
            writer.WriteByte((byte)targetIndex);
        }

        if (isRotationSnapping)
        {
            writer.Write(rotation);
            writer.Write(velocity);
        }
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        float now = Time.time;
        byte combined = reader.ReadByte();
        byte combined2 = reader.ReadByte();
        SetState(combined.Get(0));
        wasDisabled = combined.Get(1);
        isRotationActivated = combined.Get(3);
        // A flag for zero or full wing speed replaces the stored float; only an intermediate speed
        // is read.
        if (combined.Get(4))
        {
            currentWingSpeed = combined.Get(5) ? wingSpeed : 0.0f;
        }
        else
        {
            currentWingSpeed = reader.ReadSingle();
        }

        targetWingSpeed = combined.Get(6) ? wingSpeed : 0.0f;

        if (!combined.Get(7))
        {
            blowLoopStartTime = 0.0f;
        }
        else
        {
            // The stored remaining delay is rebased onto the current time.
            blowLoopStartTime = reader.ReadSingle() + now;
        }

        if (!combined2.Get(0))
        {
            rotationLoopStartTime = 0.0f;
        }
        else
        {
            rotationLoopStartTime = reader.ReadSingle() + now;
        }

        snapDirection = combined2.Get(1) ? RotationDirection.CounterClockwise : RotationDirection.Clockwise;

        if (!combined2.Get(2))
        {
            minimumActivationRotationRemaining = 0.0f;
        }
        else
        {
            minimumActivationRotationRemaining = reader.ReadSingle();
        }

        if (!isRotationActivated)
        {
            targetIndex = reader.ReadByte();
        }

        // A settled windmill restores its rotation from the heading table with zero velocity; only
        // snapping or spinning state reads them.
        if (combined.Get(2))
        {
            index = -1;
            rotation = reader.ReadSingle();
            velocity = reader.ReadSingle();
        }
        else
        {
            index = targetIndex;
            rotation = ROTATIONS[index];
            velocity = 0.0f;
        }

        ApplyModelRotation(rotation);
    }

    public void SetRotationActivated(bool isRotationActivated)
    {
        // Repeated calls with the same value are ignored.
        if (this.isRotationActivated == isRotationActivated)
        {
            return;
        }

        this.isRotationActivated = isRotationActivated;

        if (isRotationActivated)
        {
            SetStep(-1);
        }
        else
        {
            // Snapping back is allowed only after the minimum turn since leaving the last heading
            // has been covered.
            GetTarget(rotation, out targetIndex, out snapDirection, minimumActivationRotationRemaining <= 0.0f);

            if (snapDirection == RotationDirection.CounterClockwise)
            {
                velocity = -velocity;
            }
        }
    }

    private void GetTarget(float rotation, out int target, out RotationDirection snapDirection, bool allowSnapBack)
    {
        int forwardTarget = GetForwardTarget(rotation);
        int backTarget = GetBackwardTarget(forwardTarget);

        float forwardTargetRotation = ROTATIONS[forwardTarget];
        float backwardTargetRotation = ROTATIONS[backTarget];
        // Progress is 1 minus the angle left to the forward heading over the gap between the two
        // headings. Example: 30 degrees left of a 90-degree gap gives 1 - 30/90 ≈ 0.67, above a
        // snapFactor of 0.5, so the base goes forward.
        float progress = 1.0f - rotation.DeltaPositiveAngle(forwardTargetRotation) / backwardTargetRotation.DeltaPositiveAngle(forwardTargetRotation);

        if (allowSnapBack && progress < snapFactor)
        {
            target = backTarget;
            snapDirection = RotationDirection.CounterClockwise;
        }
        else
        {
            target = forwardTarget;
            snapDirection = RotationDirection.Clockwise;
        }
    }

    private int GetBackwardTarget(int forwardsTarget)
    {
        // Previous heading index with wraparound, so 0 becomes 3.
        return (forwardsTarget - 1 + ROTATIONS.Length) % ROTATIONS.Length;
    }

    private int GetForwardTarget(float rotation)
    {
        // Returns the first heading at or above the rotation, so the heading table must stay
        // ascending. Example: 90 gives index 1, and anything above 270 wraps to 0.
        for (int i = 0; i < ROTATIONS.Length; i++)
        {
            if (ROTATIONS[i] >= rotation)
            {
                return i;
            }
        }

        return 0;
    }

    private void SetCollectionActivated(BehaviourTriggerCollection collection, bool activated, ActivationMode activationMode)
    {
        if (collection != null)
        {
            foreach (var behaviourTrigger in collection.collection)
            {
                if (behaviourTrigger == null || behaviourTrigger.target == null || behaviourTrigger.targetType != BehaviourTargetType.Activate)
                {
                    continue;
                }

                // Exact type match, so subclasses of PoisonGasCloud are not given this windmill as
                // their wind origin.
                if (behaviourTrigger.target.GetType() == typeof(PoisonGasCloud))
                {
                    var windShadow = behaviourTrigger.target.GetComponentInChildren<GasWindShadow>();
                    if (windShadow != null)
                    {
                        windShadow.WindOrigin = CachedTransform;
                    }
                }
            }

            // Propagate only reports the state to receivers; Invoke triggers them.
            if (activationMode == ActivationMode.Propagate)
            {
                collection.Propagate(this, activated);
            }
            else
            {
                collection.Invoke(this, activated);
            }
        }
    }

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
        // Enabled changes only matter here during a manager propagation pass.
        if (ActivatableManager.IsPropagating)
        {
            Propagate();
        }
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        SetWingsEnabled(enabled);
        UpdateState();
    }

    private void SetWingsEnabled(bool wingsActivated)
    {
        // Stopping the blow loop first lets HandleUpdate restart it after the new delay when
        // enabling.
        blowLoopSound.SafeStop();

        if (wingsActivated)
        {
            blowStartSound.SafePlay();
            targetWingSpeed = wingSpeed;
            blowLoopStartTime = Time.time + BLOW_LOOP_START_DELAY;
        }
        else
        {
            blowEndSound.SafePlay();
            targetWingSpeed = 0.0f;
        }
    }

    /// <summary>
    /// Collects the receivers of every non-null affected collection into a new list on each read.
    /// </summary>
    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            var receivers = new List<IActivationNode>();

            if (affectedObjects != null)
            {
                foreach (BehaviourTriggerCollection collection in affectedObjects)
                {
                    if (collection != null)
                    {
                        receivers.AddRange(collection.Receivers);
                    }
                }
            }

            return receivers;
        }
    }
}
