/*
 * Keeps two transforms in step while activated, copying position and/or rotation in each Update or
 * FixedUpdate. TargetToThis writes this object's pose onto the target, and ThisToTarget moves this
 * object to the target, adding a forward offset when the target has no ControlledTransform. A
 * ControlledTransform on the target, looked up in Start, is used instead of the raw transform in
 * both directions. Pings can copy once or switch activation, and while inactive the saved state
 * keeps the target's pose.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public class TransformCopyPingable : PingableStateBehaviour
{
    private bool CopyPosition
    {
        get
        {
            // Flag test on the copyValues mask; Position is bit 1 and Rotation bit 0, so both can
            // be set at once.
            return (copyValues & TransformValues.Position) != 0;
        }
    }
    private bool CopyRotation
    {
        get
        {
            return (copyValues & TransformValues.Rotation) != 0;
        }
    }

    [Tooltip("If different from Untagged, target will be automatically filled with the first gameObject found with the corresponding tag.")]
    public Tag autofillTarget;

    [Tooltip("The transform that should follow this one.")]
    public Transform target;
    [Tooltip("Mask determining which values should be copied from this transform to target.")]
    [EnumFlag]
    public TransformValues copyValues;

    [Tooltip("Whether this object is moved to target, or target is moved to object.")]
    public TransformDirection transformDirection;

    public float forwardOffset;

    [Tooltip("If true, values are written in FixedUpdate. If false, values are written in Update.")]
    public bool useFixedUpdate;
    [Tooltip("If true, the target will match the values of this transform. If false, the target will not match the transform.")]
    public bool activated;

    private ControlledTransform controlledTransform;

    protected override void Start()
    {
        base.Start();

        // The target is resolved once, at Start, and its ControlledTransform is cached along with
        // it.
        target = GetTarget();
        if (target != null)
        {
            controlledTransform = target.GetComponent<ControlledTransform>();
        }
        else
        {
            controlledTransform = null;
        }
    }

    private Transform GetTarget()
    {
        // Untagged keeps the assigned target, Player uses PlayerManager's transform, and any other
        // tag searches the scene, logging an error and returning null when no object carries it.
        switch (autofillTarget)
        {
            case Tag.Untagged:
                return target;
            case Tag.Player:
                return PlayerManager.Transform;
            default:
                GameObject foundTarget = TagUtility.FindWithTag(autofillTarget);
                if (foundTarget == null)
                {
                    UnityExtensions.Error(this, "Could not find object with tag {0}", autofillTarget);
                    return null;
                }
                else
                {
                    return foundTarget.transform;
                }
        }
    }

    #region Unity Methods

    private void Update()
    {
        // Only one of Update and FixedUpdate copies, chosen by useFixedUpdate.
        if (activated && !useFixedUpdate)
        {
            SetTransform(CachedTransform.position, CachedTransform.rotation);
        }
    }

    private void FixedUpdate()
    {
        if (activated && useFixedUpdate)
        {
            SetTransform(CachedTransform.position, CachedTransform.rotation);
        }
    }

    #endregion

    #region Get Transforms

    /// <summary>
    /// Writes the <paramref name="position"/> and <paramref name="rotation"/> values to the transform, based on which values that should be copied.
    /// </summary>
    private void SetTransform(Vector3 position, Quaternion rotation)
    {
        // The position and rotation arguments are used only in this branch; the other direction
        // reads from the target instead.
        if (transformDirection == TransformDirection.TargetToThis)
        {
            // A ControlledTransform takes priority over the raw target transform when both exist.
            if (controlledTransform != null)
            {
                if (CopyPosition)
                {
                    controlledTransform.Position = position;
                }
                if (CopyRotation)
                {
                    controlledTransform.Rotation = rotation;
                }
            }
            else if (target != null)
            {
                if (CopyPosition)
                {
                    target.position = position;
                }
                if (CopyRotation)
                {
                    target.rotation = rotation;
                }
            }
        }
        else if (transformDirection == TransformDirection.ThisToTarget)
        {
            if (controlledTransform != null)
            {
                if (CopyPosition)
                {
                    transform.position = controlledTransform.Position;
                }
                if (CopyRotation)
                {
                    transform.rotation = controlledTransform.Rotation;
                }
            }
            else if (target != null)
            {
                if (CopyPosition)
                {
                    // forwardOffset moves this object along the target's forward axis, so an
                    // offset of 2 places it two units ahead; it does not apply in the
                    // ControlledTransform branch.
                    transform.position = target.position + target.transform.forward * forwardOffset;
                }
                if (CopyRotation)
                {
                    transform.rotation = target.rotation;
                }
            }
        }
    }
    #endregion

    protected virtual bool PingRelay(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay)
    {
        return false;
    }

    public enum TransformValues
    {
        /// <summary>
        /// Bit flags, so the inspector mask can combine both values.
        /// </summary>
        Rotation = 1 << 0,
        Position = 1 << 1
    }
    public enum TransformDirection
    {
        TargetToThis,
        ThisToTarget
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // None copies once, even when not activated.
                SetTransform(CachedTransform.position, CachedTransform.rotation);
                break;
            case PingParameterType.Bool:
                // Bool switches continuous copying on or off.
                activated = parameter.boolParameter;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    #region Save

    public override void SetState(IReader reader)
    {
        // Mirrors GetState: first the activated flag, then a stored pose only when inactive and a
        // target existed.
        activated = reader.ReadBoolean();

        if (activated)
        {
            // When active, the pose is recomputed from this object instead of being read from the
            // stream.
            SetTransform(CachedTransform.position, CachedTransform.rotation);
        }
        else if (controlledTransform != null || target != null)
        {
            Vector3 storedPosition = reader.ReadVector3();
            Quaternion storedRotation = reader.ReadQuaternion();
            // The stored pose is applied only in TargetToThis, where it is written back onto the
            // target; it is still read in the other direction to keep the stream aligned.
            if (transformDirection == TransformDirection.TargetToThis)
            {
                SetTransform(storedPosition, storedRotation);
            }
        }
    }
    public override void GetState(IWriter writer)
    {
        writer.Write(activated);

        // Inactive copies are not refreshed, so the target's current pose is saved for restoring.
        if (!activated)
        {
            if (controlledTransform != null)
            {
                writer.Write(controlledTransform.Position);
                writer.Write(controlledTransform.Rotation);
            }
            else if (target != null)
            {
                writer.Write(target.position);
                writer.Write(target.rotation);
            }
        }
    }

    #endregion Save
}
