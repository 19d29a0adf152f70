/*
 * Switches a split track between leftPath and rightPath. The direction field drives an animator
 * integer parameter. It also selects which path index is handed to TrainManMovement when the
 * train, moving Forward, reaches the start transform of either path. Path indices are looked up
 * once in Start from TrainManMovement.TrainTrackPaths. A None-type ping flips the direction, and
 * the direction is saved as one signed byte.
 */
using UnityEngine;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class SplitterTrackPingable : PingableStateBehaviour
{
    public enum SplitTrackDirection
    {
        Left = 1,
        Right = 2,
    }
    
    [Tooltip("Direction of the split track.")]
    public SplitTrackDirection direction = SplitTrackDirection.Right;
    [Tooltip("Controlled Animator for controlling the direction of the split.")]
    public ControlledAnimator controlledAnimator;
    [Tooltip("Target TrainTrackPath for straight movement.")]
    public TrainTrackPath leftPath;
    [Tooltip("Target TrainTrackPath for turning movement.")]
    public TrainTrackPath rightPath;

    private AnimatorParameterWrapper<SplitterTrackParameterWrapper> animatorParameter;
    private int leftPathIndex;
    private int rightPathIndex;
    /// <summary>
    /// Left gives leftPathIndex and Right gives rightPathIndex. Any other value, such as one
    /// restored by SetState from an unexpected byte, gives -1.
    /// </summary>
    private int PathIndex
    {
        get
        {
            switch (direction)
            {
                case SplitTrackDirection.Left:
                    return leftPathIndex;
                case SplitTrackDirection.Right:
                    return rightPathIndex;
                default:
                    return -1;
            }
        }
    }

    private void Awake()
    {
        animatorParameter = new AnimatorParameterWrapper<SplitterTrackParameterWrapper>(controlledAnimator);
    }
    
    protected override void Start()
    {
        base.Start();
        // The enum values are sent as-is, so the animator sees 1 for Left and 2 for Right.
        animatorParameter.SetInt(0, (int)direction);
        leftPathIndex = TrainManMovement.TrainTrackPaths.IndexOf(leftPath);
        rightPathIndex = TrainManMovement.TrainTrackPaths.IndexOf(rightPath);

        // The indices are computed before subscribing, so the handler never runs with unset
        // indices.
        TrainManMovement.instance.DestinationReached += OnDestinationReached;
    }

    private void OnDestinationReached(Transform destination, MovementDirection direction)
    {
        // The parameter direction shadows the field. This test uses the train's movement
        // direction, while PathIndex still reads the split's field.
        if (direction == MovementDirection.Forward && (destination == leftPath.StartTransform || destination == rightPath.StartTransform))
        {
            TrainManMovement.SetMovementType(PathIndex, 1);
        }
    }
    
    private void FlipDirection()
    {
        switch (direction)
        {
            case SplitTrackDirection.Left:
                SetDirection(SplitTrackDirection.Right);
                break;
            case SplitTrackDirection.Right:
                SetDirection(SplitTrackDirection.Left);
                break;
        }
    }
    
    private void SetDirection(SplitTrackDirection direction)
    {
        this.direction = direction;
        // The animator is updated on every change, so the visual switch stays in step with the
        // path chosen on the next arrival.
        animatorParameter.SetInt(0, (int)direction);
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.None)
        {
            FlipDirection();
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    #region StateSerializable

    public override void SetState(IReader reader)
    {
        // Must mirror GetState's single signed byte.
        direction = (SplitTrackDirection) reader.ReadSByte();
    }

    public override void GetState(IWriter writer)
    {
        writer.WriteSByte((sbyte) direction);
    }
    
    #endregion
}
