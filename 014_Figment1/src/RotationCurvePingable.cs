/*
 * Rotates a target around one axis by rotationDegrees over rotationTime, driven by play, pause and
 * stop pings, and saves its progress. Progress t moves toward targetT each frame. The angle is the
 * curve value at t plus rotationOffset, which collects finished or stopped turns, and it is
 * applied on top of the rotation captured in Awake or by a None ping. Play folds a completed turn
 * into rotationOffset and restarts t, so repeated plays keep adding turns.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class RotationCurvePingable : PingableStateBehaviour
{
    /// <summary>
    /// Progress units per second; rotationTime 2 gives 0.5, so t goes from 0 to 1 in two seconds.
    /// </summary>
    private float Speed
    {
        get
        {
            return 1.0f / rotationTime;
        }
    }

    private Quaternion Rotation
    {
        get
        {
            if (useLocalRotation)
            {
                return target.localRotation;
            }
            else
            {
                return target.rotation;
            }
        }
        set
        {
            if (useLocalRotation)
            {
                target.localRotation = value;
            }
            else
            {
                target.rotation = value;
            }
        }
    }

    /// <summary>
    /// Exact comparison holds because MoveTowards returns targetT itself once the remaining
    /// distance fits in one step.
    /// </summary>
    private bool IsRotating
    {
        get
        {
            return !(t == targetT);
        }
    }

    [Tooltip("The axis the transform will rotate around.")]
    public Axis rotationAxis;
    [Tooltip("Amount of degrees to rotate")]
    public float rotationDegrees = 90.0f;
    [Tooltip("Time, in seconds, to rotate")]
    public float rotationTime = 2.0f;
    [Tooltip("The interpolation curve to follow when rotating")]
    public ExtendedCurve rotationCurve;
    [Tooltip("The transform which is rotated.")]
    public Transform target = null;
    [Tooltip("If True, the transform is rotated in local space. If false it is rotated in world space.")]
    public bool useLocalRotation = false;

    private float t = 0;
    private float targetT = 0;


    private Quaternion startRotation;

    private float rotationOffset = 0f;

    private void Awake()
    {
        // Captures the rest rotation that every computed angle is applied on top of.
        startRotation = Rotation;
        targetT = 0f;
        t = targetT;
    }

    #region Unity Methods
    private void Update()
    {
        UpdateRotation();
    }
    #endregion Unity Methods

    #region Rotate
    private void UpdateRotation()
    {
        if (IsRotating)
        {
            t = Mathf.MoveTowards(t, targetT, Speed * Time.deltaTime);
            // Wraps the total angle into the range 0 to 360 before it becomes a quaternion.
            SetRotation(MathMod(rotationOffset + GetTRotation(t), 360.0f));
        }
    }

    private float GetTRotation(float t)
    {
        // Asks rotationCurve for the angle between 0 and rotationDegrees at progress t.
        return rotationCurve.Get(0, rotationDegrees, t);
    }

    /// <summary>
    /// Positive modulo: C# % keeps the sign of the dividend, so a = -30 and b = 360 give (-30 +
    /// 360) % 360 = 330 rather than -30.
    /// </summary>
    private static float MathMod(float a, float b)
    {
        return (a % b + b) % b;
    }

    private void SetRotation(float rotation)
    {
        // The axis rotation is multiplied on the left of startRotation, so the angle is added to
        // the captured rest rotation.
        Rotation = Quaternion.AngleAxis(rotation, GetAxisVector(rotationAxis)) * startRotation;
    }

    static private Vector3 GetAxisVector(Axis axis)
    {
        // Axis values other than the three listed fall back to the X axis.
        switch (axis)
        {
            case Axis.XAxis:
                return Vector3Utility.right;
            case Axis.YAxis:
                return Vector3Utility.up;
            case Axis.ZAxis:
                return Vector3Utility.forward;
            default:
                break;
        }
        return Vector3Utility.right;
    }
    #endregion Rotate


    #region Save
    /// <summary>
    /// Reads exactly what GetState writes: a flag byte, then t only when it was not exactly 0 or 1,
    /// then rotationOffset.
    /// </summary>
    public override void SetState(IReader reader)
    {
        byte packed = reader.ReadByte();

        // Bit 0 means t was exactly 0 or 1, and bit 1 then carries which of the two it was instead
        // of a float.
        if (packed.Get(0))
        {
            t = packed.Get(1) ? (byte)1 : (byte)0;
        }else
        {
            t = reader.ReadSingle();
        }
        // Bit 2 records that a turn was running, so the turn resumes toward 1; otherwise targetT
        // equals t and the object stays still.
        if (packed.Get(2))
        {
            targetT = 1f;
        }
        else
        {
            targetT = t;
        }

        rotationOffset = reader.ReadSingle();

        SetRotation(rotationOffset + GetTRotation(t));
    }
    public override void GetState(IWriter writer)
    {
        byte packed = 0;
        // For example t = 1 sets bits 0 and 1 and writes no float, while t = 0.5 clears bit 0,
        // sets bit 1 and writes 0.5.
        bool wrote_const = t == 0f || t == 1f;
        packed = packed.Set(0, wrote_const);
        packed = packed.Set(1, !(t == 0f));

        bool isAnimating = IsRotating;
        packed = packed.Set(2, isAnimating);

        writer.Write(packed);
        if (!wrote_const)
        {
            writer.Write(t);
        }
        writer.Write(rotationOffset);
    }
    #endregion Save

    #region Ping
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        PingParameterType pingParameterType = parameter.parameterType;

        // Only None and PlayControls parameters reach the base Ping; any other type is logged.
        if (pingParameterType == PingParameterType.None || pingParameterType == PingParameterType.PlayControls)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // None re-bases the rotation: the current rotation becomes the start that later
                // angles are added to.
                startRotation = Rotation;
                break;
            case PingParameterType.PlayControls:

                switch (parameter.playControlsParameter)
                {
                    case PlayControls.Stop:
                        // Stop leaves the object where it is by moving the current curve angle
                        // into rotationOffset and resetting progress to 0.
                        rotationOffset += GetTRotation(t);
                        t = 0;
                        targetT = 0;
                        break;
                    case PlayControls.Pause:
                        // Pause freezes progress by making the target equal the current t.
                        targetT = t;
                        break;
                    default:
                        // Any other play control starts a turn only when no turn is running.
                        if (!IsRotating)
                        {
                            targetT = 1f;
                            // A finished turn (t already 1) is folded into the offset and
                            // restarted, so with 90 degrees a second play turns from 90 to 180.
                            if (t == targetT)
                            {
                                rotationOffset += GetTRotation(t);
                                t = 0;
                            }
                        }
                        break;
                }
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    #endregion Ping

}
