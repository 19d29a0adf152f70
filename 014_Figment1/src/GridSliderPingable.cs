using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using LinqExtensions;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grid slider which can be pinged.
/// </summary>
public sealed class GridSliderPingable : GridMoverPingable
{
    /// <summary>
    /// The direction the slider was moving in before it stopped.
    /// </summary>
    public Vector2 storedDirection;

    /// <summary>
    /// A transform indicating the direction of the slider.
    /// </summary>
    public ControlledTransform directionTransform;

    /// <summary>
    /// Behaviour triggers which the slider activates when it stops sliding.
    /// </summary>
    public BehaviourTriggerCollection onMoveFinished;

    /// <summary>
    /// Tracks the previous physics step's running state, so the stop edge fires onMoveFinished
    /// exactly once.
    /// </summary>
    private bool wasRunning;

    private bool wasParented;

    /// <summary>
    /// The transform which the grid slider is inside of, using a trigger. Must be a rigidbody.
    /// </summary>
    public Transform parent;

    /// <summary>
    /// Whether or not the slider is parented to the moving collider.
    /// </summary>
    public bool isParented;

    private Vector3 parentStartPoint;

    private Vector3 startPoint;

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    protected override void Start()
    {
        // Super
        base.Start();

        // Calculate direction
        storedDirection = CalcDirection();
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    protected override void MoveFailed()
    {
        // A failed move only counts as finished when the slider was idle this step and last step;
        // otherwise the stop edge in FixedUpdate reports it and the event would fire twice.
        if (!IsRunning && !wasRunning)
        {
            // Super
            base.MoveFailed();

            // Invoke events
            onMoveFinished.Invoke(this, true);
        }
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    protected override void FixedUpdate()
    {
        // Super
        base.FixedUpdate();

        if (wasRunning && !IsRunning)
        {
            // Invoke events
            onMoveFinished.Invoke(this, true);
        }
        // Must be stored after the edge check, or the stop edge would never be seen.
        wasRunning = IsRunning;

        // Handle parent change
        FollowParent();
    }

    /// <summary>
    /// Moves the slider by the parent's displacement since parenting began, not by the parent's
    /// absolute position.
    /// </summary>
    private void FollowParent()
    {
        // On any parenting change the anchors are re-captured, so the first parented step adds a
        // zero offset instead of jumping.
        if (isParented != wasParented)
        {
            parentStartPoint = parent.position;
            startPoint = Position;
        }
        wasParented = isParented;

        if (isParented)
        {
            // Example: start (2,0,3), parent moved from (10,0,0) to (12,0,1) gives (4,0,4).
            Vector3 newPosition = startPoint + (parent.position - parentStartPoint);
            cachedRigidBody.MovePosition(newPosition);
        }
    }

    /// <summary>
    /// Snaps the reversed forward of directionTransform to its dominant horizontal axis, so the
    /// result is always a unit axis vector or zero.
    /// </summary>
    private Vector2 CalcDirection()
    {
        // Forward is negated, so the slider moves opposite to where the direction transform faces.
        Vector2 directionVector = new Vector2(-directionTransform.Forward.x, -directionTransform.Forward.z);

        Vector2 storedDirection = Vector2Utility.zero;

        int maxAxis = 0;

        for (int i = 0; i < 2; i++)
        {
            // The comparison is strict, so on a tie the x axis wins; forward (-0.7,0,0.7) becomes
            // (1,0).
            if (Mathf.Abs(directionVector[i]) > Mathf.Abs(directionVector[maxAxis]))
            {
                maxAxis = i;
            }
        }

        storedDirection[maxAxis] = directionVector[maxAxis];

        // If both components are zero, normalized stays zero and the slider gets no direction.
        return storedDirection.normalized;
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                RefreshGridPosition();
                // The int casts are exact because storedDirection only ever holds -1, 0 or 1 per
                // axis.
                MoveContinuously((int)storedDirection.x, (int)storedDirection.y, false);
                break;
            case PingParameterType.Bool:
                active = parameter.boolParameter;
                break;
            case PingParameterType.Int:
                storedDirection = CalcDirection();
                break;
            case PingParameterType.BoolExtra1:
                isParented = parameter.boolParameterExtra1;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void Propagate()
    {
        // Super
        base.Propagate();

        // Invoke events
        onMoveFinished.Propagate(this, !IsRunning && wasRunning);
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override IEnumerable<IActivationNode> Receivers => base.Receivers.Concat(onMoveFinished.Receivers);

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void GetState(IWriter writer)
    {
        // Super
        base.GetState(writer);

        // Writer direction transform
        directionTransform.GetState(writer);

        // Write booleans
        byte booleans = 0;
        // Bit order here must match the reads in SetState.
        booleans = BooleanPacker.Set(booleans, 0, isParented);
        booleans = BooleanPacker.Set(booleans, 1, wasParented);

        writer.Write(booleans);

        // Write values if parented
        if (isParented)
        {
            // The anchors are written only when parented, and SetState reads them only under the
            // same condition, so the stream stays aligned.
            writer.Write(parentStartPoint);
            writer.Write(startPoint);
        }

        // Write position
        writer.Write(Position);
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void SetState(IReader reader)
    {
        // Super
        base.SetState(reader);

        // Read direction transform
        directionTransform.SetState(reader);

        // Read booleans
        byte booleans = reader.ReadByte();
        isParented = BooleanPacker.Get(booleans, 0);
        wasParented = BooleanPacker.Get(booleans, 1);

        // Read values if parented
        if (isParented)
        {
            // Read order mirrors GetState: the anchors come before the position.
            parentStartPoint = reader.ReadVector3();
            startPoint = reader.ReadVector3();

            // Set parent to null to avoid MovePosition going crazy
            transform.SetParent(null);
        }

        // Read position
        cachedRigidBody.position = reader.ReadVector3();

        // Set parent to true
        if (isParented)
        {
            // Reparents only after the rigidbody position has been restored while detached.
            transform.SetParent(parent);
        }

        // Attempt to follow parent
        FollowParent();

        // Calculate direction
        storedDirection = CalcDirection();
    }
}
