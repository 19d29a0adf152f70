/*
 * Spins a transform continuously about one axis, moving its speed toward rotationSpeed. It invokes
 * its trigger targets each time the accumulated angle passes one of the listed degrees. Update or
 * FixedUpdate runs UpdateValues, depending on useFixedUpdate. UpdateValues checks crossings
 * against the angle before wrapping it into [0, 360), then applies it on top of the rotation
 * captured in Awake. Appearance pings toggle transmitting, start or stop the spin, set the speed
 * or reset the angle, and state is packed into a flag byte plus only the speeds that cannot be
 * implied.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class SustainedRotationPingable : PingableStateBehaviour, IEnableable
{
    [Tooltip("The axis the transform will rotate around.")]
    public Axis rotationAxis;
    [Tooltip("The targets which will be pinged/activated when one of the specified degrees are met, given that transmit is True.")]
    public BehaviourTriggerCollection targets = new BehaviourTriggerCollection();
    [Tooltip("An array of degrees which will trigger the targets when reached, if transmit is True.")]
    public float[] degrees;
    [Tooltip("The transform which is rotated.")]
    public Transform target;
    [Tooltip("Rotation speed in degrees per second.")]
    public float rotationSpeed = 90;
    [Tooltip("Rotation speed acceleration in degrees per second per second.")]
    public float rotationSpeedAcceleration = float.PositiveInfinity;
    [Tooltip("If True, the transform is rotated in local space. If false it is rotated in world space.")]
    public bool useLocalRotation;
    [Tooltip("If True, the targets will be pinged each time one of the specified degrees are reached. If false, nothing happens when the degrees are met")]
    public bool transmit = true;
    [Tooltip("If True, the rotator is currently rotating the target. If false it is not.")]
    public bool running = true;
    [Tooltip("If true, updates are made in FixedUpdate loop. If false, updates are made in Update loop.")]
    public bool useFixedUpdate;

    /// <summary>
    /// The serialized speed, captured in Awake. GetState and SetState use it to skip writing the
    /// speed when it equals this value or zero.
    /// </summary>
    private float baseSpeed;
    [ReadOnly]
    public float rotation;
    private Quaternion startRotation;
    private Vector3 axis;
    private bool hasActivatedTargets;
    /// <summary>
    /// The speed actually used. Each update moves it toward rotationSpeed through
    /// MathUtility.MoveTowards, with rotationSpeedAcceleration as the rate.
    /// </summary>
    private float currentRotationSpeed;

    public bool IsActive { get => running; set => running = value; }

    public override IEnumerable<IActivationNode> Receivers => targets.Receivers;

    private void Awake()
    {
        baseSpeed = rotationSpeed;
        rotation = 0;
        hasActivatedTargets = false;
        startRotation = useLocalRotation ? target.localRotation : target.rotation;
        for(int i = 0; i < degrees.Length; i++)
        {
            // Wraps each degree into [0, 360), so -30 becomes 330 and 370 becomes 10, letting
            // FirePings compare them with the wrapped angle.
            degrees[i] = Mathf.Clamp(MathMod(degrees[i], 360), 0, float.MaxValue);
        }
        // Any axis value other than Y or Z falls back to X.
        switch (rotationAxis)
        {
            case Axis.YAxis:
                axis = Vector3Utility.up;
                break;
            case Axis.ZAxis:
                axis = Vector3Utility.forward;
                break;
            default:
                axis = Vector3Utility.right;
                break;
        }
        if (useLocalRotation)
            axis = startRotation * axis;

    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// Floored modulo. C# % keeps the sign of a, so adding b and applying % again maps negative
    /// values into [0, b).
    /// </summary>
    private static float MathMod(float a, float b)
    {
        return (a % b + b) % b;
    }

    public override void Propagate()
    {
        // Passes on hasActivatedTargets, which in this class only Awake clears and SetState
        // restores.
        targets.Propagate(this, hasActivatedTargets, 0f);
    }

    private void Update()
    {
        if (useFixedUpdate)
            return;
        UpdateValues();
    }

    private void FixedUpdate()
    {
        if (!useFixedUpdate)
            return;
        UpdateValues();
    }

    private void UpdateValues()
    {
        if (running && target != null)
        {
            // The FixedUpdate path also reads Time.deltaTime, which Unity returns as the fixed
            // step there.
            currentRotationSpeed = MathUtility.MoveTowards(currentRotationSpeed, rotationSpeed, rotationSpeedAcceleration, Time.deltaTime);
            float addedRotation = currentRotationSpeed * Time.deltaTime;
            if (transmit)
            {
                // Crossings are tested before wrapping, using the old angle and the unwrapped
                // step.
                FirePings(rotation, addedRotation);
            }
            rotation = MathMod(rotation + addedRotation, 360);
            SetRotation(rotation);
        }
    }


    private void SetRotation(float rotation)
    {
        if (useLocalRotation)
        {
            target.localRotation = Quaternion.AngleAxis(rotation, axis) * startRotation;
        }
        else
        {
            target.rotation = Quaternion.AngleAxis(rotation, axis) * startRotation;
        }
    }

    private void FirePings(float rotation, float addedRotation)
    {
        float finalRotation = rotation + addedRotation;
        for(int i = 0; i < degrees.Length; i++)
        {
            float degreeRotation = degrees[i];
            // A degree fires when it lies strictly between the old and new angle, or when the move
            // passes 360 and the overshoot exceeds it. For example, 350 plus 20 gives 370: 355
            // fires through the first test, and 5 fires because 370 - 360 = 10 > 5. Exact hits do
            // not fire, and each matching degree invokes the targets once.
            if (degreeRotation > rotation && degreeRotation < finalRotation || finalRotation - 360 > degreeRotation)
            {
                targets.Invoke(this, true, 0f);
            }
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            // Only the same four types that AppearPinged handles are passed to the base; any other
            // type logs an error.
            case PingParameterType.Bool:
            case PingParameterType.PlayControls:
            case PingParameterType.Float:
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                transmit = parameter.boolParameter;
                break;
            case PingParameterType.PlayControls:
                switch (parameter.playControlsParameter)
                {
                    // Stop and Pause both halt the spin; every other play control resumes it.
                    case PlayControls.Stop:
                    case PlayControls.Pause:
                        running = false;
                        break;
                    default:
                        running = true;
                        break;
                }
                break;
            case PingParameterType.Float:
                // Sets only the target speed; currentRotationSpeed catches up over the following
                // updates.
                rotationSpeed = parameter.floatParameter;
                break;
            case PingParameterType.Reset:
                // Zeroes the angle and applies it at once, even while stopped.
                rotation = 0;
                SetRotation(rotation);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
        // Reads the layout that GetState writes: the flag byte, the angle, then rotationSpeed only
        // if bit 3 is clear and currentRotationSpeed only if bit 5 is clear. When bit 3 is set,
        // bit 4 chooses between baseSpeed and 0.
        byte flags = reader.ReadByte();
        running = flags.Get(0);
        transmit = flags.Get(1);
        hasActivatedTargets = flags.Get(2);
        // The angle is stored, but the transform is not updated here.
        rotation = reader.ReadSingle();
        if (flags.Get(3))
        {
            rotationSpeed = flags.Get(4) ? baseSpeed : 0;
        }
        else
        {
            rotationSpeed = reader.ReadSingle();
        }
        if (flags.Get(5))
        {
            currentRotationSpeed = rotationSpeed;
        }
        else
        {
            currentRotationSpeed = reader.ReadSingle();
        }
    }

    public override void GetState(IWriter writer)
    {
        // Flag bits are 0 running, 1 transmit, 2 hasActivatedTargets, 3 speed is 0 or baseSpeed, 4
        // speed is baseSpeed, and 5 current speed equals target speed. For example, rotationSpeed
        // 90 equal to baseSpeed with current 45 sets bits 3 and 4, clears bit 5, and writes the
        // flags, the angle and 45.
        byte flags = 0;
        flags = flags.Set(0, running);
        flags = flags.Set(1, transmit);
        flags = flags.Set(2, hasActivatedTargets);
        bool speedIsZeroOrBase = rotationSpeed == 0 || rotationSpeed == baseSpeed;
        flags = flags.Set(3, speedIsZeroOrBase);
        bool speedIsBase = rotationSpeed == baseSpeed;
        flags = flags.Set(4, speedIsBase);
        bool speedIsSame = currentRotationSpeed == rotationSpeed;
        flags = flags.Set(5, speedIsSame);
        writer.Write(flags);
        writer.Write(rotation);
        if (!speedIsZeroOrBase)
        {
            writer.Write(rotationSpeed);
        }
        if (!speedIsSame)
        {
            writer.Write(currentRotationSpeed);
        }
    }
}
