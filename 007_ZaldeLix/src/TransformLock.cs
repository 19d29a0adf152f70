using UnityEngine;

/// <summary>
/// A class that allows to control the local position and rotation of a transform by setting them explicitly
/// </summary>
[ExecuteInEditMode]
public class TransformLock : MonoBehaviour
{
    /// <summary>
    /// Has the local position been set explicitly?
    /// </summary>
    [SerializeField]
    private bool hasTargetPosition = false;

    /// <summary>
    /// The currently set local position
    /// </summary>
    [SerializeField]
    private Vector3 targetPosition = new Vector3();

    /// <summary>
    /// Has the local rotation been set explicitly?
    /// </summary>
    [SerializeField]
    private bool hasTargetRotation = false;

    /// <summary>
    /// The currently set local rotation
    /// </summary>
    [SerializeField]
    private Quaternion targetRotation = new Quaternion();

    /// <summary>
    /// A flag indicating whether the local position and rotation should be used instead of the global one
    /// </summary>
    public bool localSpace = false;

    /// <summary>
    /// A flag indicating whether the local position and rotation should be set in the late update cycle
    /// </summary>
    public bool lateUpdate = false;

    /// <summary>
    /// A flag indicating whether the local position and rotation should be only applied in the start cycle
    /// </summary>
    public bool onlyInStart = false;

    /// <summary>
    /// Gets or sets the currently specified local position
    /// </summary>
    public Vector3? TargetPosition
    {
        // Returns null until a position has been assigned, which separates "not locked" from a
        // real zero vector.
        get
        {
            if (!hasTargetPosition)
            {
                return null;
            }
            else
            {
                return targetPosition;
            }
        }
        set
        {
            // Assigning null clears the lock but leaves the stored vector unchanged.
            hasTargetPosition = value.HasValue;
            if (hasTargetPosition)
            {
                targetPosition = value.Value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the currently specified local rotation
    /// </summary>
    public Quaternion? TargetRotation
    {
        // Returns null until a rotation has been assigned. The serialized default is an all-zero
        // quaternion, so it must not be used as a value.
        get
        {
            if (!hasTargetRotation)
            {
                return null;
            }
            else
            {
                return targetRotation;
            }
        }
        set
        {
            // Assigning null clears the lock but leaves the stored rotation unchanged.
            hasTargetRotation = value.HasValue;
            if (hasTargetRotation)
            {
                targetRotation = value.Value;
            }
        }
    }

    /// <summary>
    /// Gets the currently set local position or the local position of the actual transform
    /// if it has not been specified yet
    /// </summary>
    public Vector3 Position
    {
        get
        {
            if (localSpace)
            {
                // Falls back to the transform's own value in the space chosen by localSpace.
                return TargetPosition == null ? transform.localPosition : TargetPosition.Value;
            }
            else
            {
                return TargetPosition == null ? transform.position : TargetPosition.Value;
            }
        }
    }

    /// <summary>
    /// Gets the currently set local rotation or the local rotation of the actual transform
    /// if it has not benn specified yet
    /// </summary>
    public Quaternion Rotation
    { 
        get
        {
            if (localSpace)
            {
                return TargetRotation == null ? transform.localRotation : TargetRotation.Value;
            }
            else
            {
                return TargetRotation == null ? transform.rotation : TargetRotation.Value;
            }
        }
    }

    /// <summary>
    /// Set the position and rotation in start cycle
    /// </summary>
    private void Start()
    {
        // With onlyInStart set, Start applies the target once, and Update and LateUpdate both
        // skip.
        if (onlyInStart)
        {
            UpdatePosition();
            UpdateRotation();
        }
    }

    /// <summary>
    /// Potentially sets the position and rotation in the update cycle
    /// </summary>
    private void Update()
    {
        // Exactly one of Update or LateUpdate applies the target each frame, chosen by lateUpdate.
        if (!lateUpdate && !onlyInStart)
        {
            UpdatePosition();
            UpdateRotation();
        }
    }

    /// <summary>
    /// Potentially sets the position and rotation in the late update cycle
    /// </summary>
    private void LateUpdate()
    {
        if (lateUpdate && !onlyInStart)
        {
            UpdatePosition();
            UpdateRotation();
        }
    }

    /// <summary>
    /// Sets the position of this transform to the target position if its position differs
    /// </summary>
    private void UpdatePosition()
    {
        // The check always compares against the world position, even when localSpace is set and
        // the local position is written.
        if (hasTargetPosition && transform.position != targetPosition)
        {
            if (localSpace)
            {
                transform.localPosition = TargetPosition.Value;
            }
            else
            {
                transform.position = TargetPosition.Value;
            }
        }
    }

    /// <summary>
    /// Sets the rotation of this transform to the target rotation if its rotation differs
    /// </summary>
    private void UpdateRotation()
    {
        // The check always compares against the world rotation, even when localSpace is set and
        // the local rotation is written.
        if (hasTargetRotation && transform.rotation != targetRotation)
        {
            if (localSpace)
            {
                transform.localRotation = TargetRotation.Value;
            }
            else
            {
                transform.rotation = TargetRotation.Value;
            }
        }
    }
}
