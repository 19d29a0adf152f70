/*
 * Rotates a controlled transform toward the averaged position of a set of targets, which can
 * include the player, at a capped angular speed each tick. Update or FixedUpdate runs the
 * rotation, depending on which clock the update mode maps to, and only while active is set.
 * GetTargetPosition builds the aim point, GetTargetRotation turns it into a look rotation from
 * this object's position, and ConstrainEulerAngles puts back the Euler angles captured in Awake on
 * any locked axis. A None ping snaps to the constrained rotation and a Bool ping sets active;
 * saved state holds active and the current rotation.
 */
using System.Diagnostics.CodeAnalysis;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class FaceTargetPingable : PingableStateBehaviour
{
    #region Fields

    [Tooltip("The transform to be affected.")]
    public ControlledTransform controlledTransform;
    [Tooltip("The time used to rotate the transform.")]
    public UpdateMode updateMode;
    [Tooltip(
        "If active this transform will rotate towards the specified target(s), if false the rotation is left unchanged. Ping this component to change this property.")]
    public bool active;
    [Tooltip("The rotation speed in degrees per second used when rotating to face the target.")]
    public float speed;
    [Tooltip(
        "The targets to look at. If more than one target is specified, this transform will look at the point between them.")]
    public Transform[] targets;
    [Tooltip(
        "If true the player will be included in the targets to look at, if false they will not. Do not add the player transform to targets, instead use this property.")]
    public bool includePlayerInTargets;

    [Header("Axis Constraints")]
    [Tooltip(
        "If true locks the world space x rotation of this transform, if false change is allowed.")]
    public bool lockX;
    [Tooltip(
        "If true locks the world space y rotation of this transform, if false change is allowed.")]
    public bool lockY;
    [Tooltip(
        "If true locks the world space z rotation of this transform, if false change is allowed.")]
    public bool lockZ;

    #endregion

    #region Properties

    /// <summary>
    /// Resolved from updateMode on every access, so changing updateMode at runtime switches between
    /// the Update and FixedUpdate paths and the delta time used for each step.
    /// </summary>
    private Clock UpdateClock
    {
        get { return CoreMigrationUtility.UpdateModeToClock(updateMode); }
    }

    #endregion

    /// <summary>
    /// Euler angles of the controlled transform as they were in Awake. A locked axis keeps this
    /// value instead of the target's, so with lockY set the starting yaw is kept for good.
    /// </summary>
    private Vector3 eulerAngles;

    #region Private Methods

    private void Awake()
    {
        eulerAngles = controlledTransform.Rotation.eulerAngles;
    }

    private void Update()
    {
        if (UpdateClock.UseUpdate() && active)
        {
            Rotate();
        }
    }

    private void FixedUpdate()
    {
        if (UpdateClock.UseFixedUpdate() && active)
        {
            Rotate();
        }
    }

    private void Rotate()
    {
        // RotateTowards caps each step at speed times the clock's delta; speed 90 with a 0.02 s
        // step turns at most 1.8 degrees toward the target this tick.
        controlledTransform.Rotation = Quaternion.RotateTowards(
            controlledTransform.Rotation,
            GetConstrainedTargetRotation(),
            speed * UpdateClock.GetDeltaTime()
        );
    }

    /// <summary>
    /// Averages target positions and sums their up vectors, and the player adds its position and
    /// world up. Two targets at x=0 and x=4 with the player excluded give x=2. With no targets and
    /// no player, length stays 0, the division is skipped and position stays at zero.
    /// </summary>
    private void GetTargetPosition(out Vector3 position, out Vector3 up)
    {
        var length = targets.Length;
        position = Vector3Utility.zero;
        up = Vector3Utility.zero;
        for (int i = 0; i < targets.Length; i++)
        {
            position += targets[i].position;
            up += targets[i].up;
        }

        if (includePlayerInTargets)
        {
            length += 1;
            position += PlayerManager.Position;
            up += Vector3Utility.up;
        }

        if (length > 0)
        {
            position /= length;
        }

        // Only the direction of the summed up vector matters, so it is normalized rather than
        // averaged. Unity's Normalize leaves a near-zero vector as zero.
        up.Normalize();
    }

    private Quaternion GetTargetRotation()
    {
        GetTargetPosition(out var position, out var up);
        // The look direction starts from this behaviour's cached transform position, not from the
        // controlled transform.
        return Quaternion.LookRotation(position - CachedTransform.position, up);
    }

    /// <summary>
    /// The parameter shadows the field: this.eulerAngles is the Awake snapshot, and the unqualified
    /// name is the candidate rotation.
    /// </summary>
    public Vector3 ConstrainEulerAngles(Vector3 eulerAngles)
    {
        return new Vector3(
            lockX ? this.eulerAngles.x : eulerAngles.x,
            lockY ? this.eulerAngles.y : eulerAngles.y,
            lockZ ? this.eulerAngles.z : eulerAngles.z
        );
    }

    public Quaternion GetConstrainedTargetRotation()
    {
        return Quaternion.Euler(ConstrainEulerAngles(GetTargetRotation().eulerAngles));
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Only None and Bool pings go on to the base handling; any other type only logs a wrong-type
    /// error.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// A None ping sets the constrained target rotation at once, ignoring speed. A Bool ping sets
    /// active from the parameter and does not rotate.
    /// </summary>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                controlledTransform.Rotation = GetConstrainedTargetRotation();
                break;
            case PingParameterType.Bool:
                active = parameter.boolParameter;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Reads must follow the order GetState writes: active, then rotation. The rotation is applied
    /// to the cached transform, not the controlled transform.
    /// </summary>
    public override void SetState(IReader reader)
    {
        active = reader.ReadBoolean();
        CachedTransform.rotation = reader.ReadQuaternion();
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(active);
        writer.Write(CachedTransform.rotation);
    }

    #endregion
}
