/*
 * Pins the transform to an optional target position and rotation in every Update, in edit mode as
 * well as in play mode. Each target is stored as a serialized flag plus a value, and assigning
 * null clears only the flag. With UpdateWhenVisible in play mode, the component enables itself
 * only while its mesh renderers report being visible.
 */
using ZaldeLix.Utility;
using UnityEngine;

[ExecuteInEditMode]
public sealed class TransformLockFigment : MonoBehaviour
{
    private ControlledMeshRendererCollection ControlledMeshRendererCollection
    {
        get
        {
            if(controlledMeshRendererCollection == null)
            {
                // Built on first access from this transform and reused afterwards.
                controlledMeshRendererCollection = ControlledMeshRendererCollection.Create(transform);
            }

            return controlledMeshRendererCollection;
        }
    }
    public Vector3? TargetPosition
    {
        get
        {
            if (!hasTargetPosition)
            {
                return null;
            }

            return targetPosition;
        }

        set
        {
            // Setting null clears the flag but leaves the old value stored.
            hasTargetPosition = value != null;

            if (hasTargetPosition)
            {
                targetPosition = value.Value;
            }
        }
    }
    public Quaternion? TargetRotation
    {
        get
        {
            if (!hasTargetRotation)
            {
                return null;
            }

            return targetRotation;
        }

        set
        {
            hasTargetRotation = value != null;

            if (hasTargetRotation)
            {
                targetRotation = value.Value;
            }
        }
    }

    /// <summary>
    /// Returns <see cref="TargetPosition"/> if not null. Otherwise returns <see cref="transform.position"/>.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            return TargetPosition ?? transform.position;
        }
    }
    /// <summary>
    /// Returns <see cref="TargetRotation"/> if not null. Otherwise returns <see cref="transform.rotation"/>.
    /// </summary>
    public Quaternion Rotation
    {
        get
        {
            return TargetRotation ?? transform.rotation;
        }
    }

    [SerializeField]
    private bool hasTargetPosition;
    [SerializeField]
    private Vector3 targetPosition;
    [SerializeField]
    private bool hasTargetRotation;
    [SerializeField]
    private Quaternion targetRotation;

    public UpdateConstraint updateConstraint;

    private ControlledMeshRendererCollection controlledMeshRendererCollection;

    #region Unity Methods
    private void Start()
    {
        // Outside play mode, enabled is never toggled here, so the lock stays active while
        // editing.
        if (Application.isPlaying && updateConstraint == UpdateConstraint.UpdateWhenVisible)
        {
            // Starts in the current visibility state, then follows visibility events.
            enabled = ControlledMeshRendererCollection.IsVisible;
            SubscribeVisible();
        }
    }

    private void Update()
    {
        UpdatePosition();
        UpdateRotation();
    }
    #endregion Unity Methods

    private void SubscribeVisible()
    {
        ControlledMeshRendererCollection.OnVisibilityChanged += HandleVisibleChanged;
    }
    private void HandleVisibleChanged(ControlledMeshRendererCollection collection, bool isVisible)
    {
        enabled = isVisible;
    }

    private void UpdatePosition()
    {
        if (hasTargetPosition)
        {
            // Unity's Vector3 inequality uses a small tolerance, so differences below it are left
            // in place.
            if(transform.position != targetPosition)
            {
            	transform.position = TargetPosition.Value;
            }
        }
    }
    private void UpdateRotation()
    {
        if (hasTargetRotation)
        {
            // Quaternion comparison in Unity is also approximate, so near-identical rotations are
            // not rewritten.
            if(transform.rotation != targetRotation)
            {
            	transform.rotation = TargetRotation.Value;
            }
        }
    }
}
