/*
 * Slides a transform between the position it had at Awake and that position plus an offset, in
 * local or world space. SetActivated sets the target fraction to 0 or 1 and enables the component.
 * The update step then moves t toward the target at 1/moveDuration per second, applies the eased
 * position, and disables the component once t arrives. Forcing snaps at once without any frames of
 * movement.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class TransformOffsetter : MonoBehaviour
{
    [Tooltip("The transform to offset, defaults to 'this' if left empty.")]
    public Transform target;

    [Tooltip("Time in seconds required to move the transform to the offset.")]
    public float moveDuration = 1f;

    [Tooltip("The amount to offset the transform in local/world space depending on the space setting.")]
    public Vector3 offset = Vector3Utility.zero;

    [Tooltip("The interpolation used for moving the transform.")]
    public Interpolation moveInterpolation;

    [Tooltip("The space the offset should function in (world or local).")]
    public Space space;

    [Tooltip("The update method used for moving the transform.")]
    public AnimatorUpdateMode updateMode;

    private float t;
    private float targetT;    
    /// <summary>
    /// Captured once in Awake, in the chosen space. Changing space afterwards mixes local and world
    /// coordinates.
    /// </summary>
    private Vector3 origin;

    private Vector3 Position
    {
        get
        {
            if(space == Space.Self)
            {
                return target.localPosition;
            }
            return target.position;
        }
        set
        {
            if(space == Space.Self)
            {
                target.localPosition = value;
            }
            else
            {
                target.position = value;
            }
        }
    }

    private float DeltaTime
    {
        get
        {
            if(updateMode == AnimatorUpdateMode.UnscaledTime)
            {
                return Time.unscaledDeltaTime;
            }
            return Time.deltaTime;
        }
    }

    private float Speed
    {
        get
        {
            // With moveDuration 2 the speed is 0.5, so a full move takes two seconds. A duration
            // of 0 gives infinity, and MoveTowards then jumps straight to the target.
            return 1f/moveDuration;
        }
    }

    private void Awake()
    {
        if(target == null)
        {
            target = GetComponent<Transform>();
        }

        origin = Position;
    }

    private void Update()
    {
        // Normal and UnscaledTime advance here. AnimatePhysics advances only in FixedUpdate, where
        // Time.deltaTime is the fixed step.
        switch(updateMode)
        {
            case AnimatorUpdateMode.Normal:
            case AnimatorUpdateMode.UnscaledTime:
                UpdateInternal();
                break;
        }
    }

    private void FixedUpdate()
    {
        if (updateMode != AnimatorUpdateMode.AnimatePhysics)
        {
            return;
        }

        UpdateInternal();
    }

    public void SetActivated(bool active, bool force = false)
    {
        var prev = targetT;
        targetT = active ? 1 : 0;
        
        if (force)
        {
            t = targetT;
            UpdatePosition();
            // After a forced snap the component is disabled, so nothing keeps moving it.
            enabled = false;
        }
        else if(targetT != prev)
        {
            // The component is re-enabled only when the target actually changes. Repeating the
            // same call does not wake it.
            enabled = true;
        }
    }

    private void UpdateInternal()
    {
        t = Mathf.MoveTowards(t, targetT, Speed * DeltaTime);

        UpdatePosition();

        // The exact comparison works because MoveTowards returns the target value exactly once it
        // is within one step.
        if(t == targetT)
        {
            enabled = false;
        }
    }

    private void UpdatePosition()
    {
        // The eased t is passed to Vector3.Lerp, which clamps it to [0,1].
        Position = Vector3.Lerp(origin, origin + offset, Interpolate.Get(t, moveInterpolation));
    }
}
