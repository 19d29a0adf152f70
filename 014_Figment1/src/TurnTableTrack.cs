using System.Collections.Generic;
using System.Linq;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Turntable section that locks the train man in place while the table rotates, turns him with it,
/// and reports arrival, departure and whether he is stuck.
/// </summary>
public sealed class TurnTableTrack : ErrorLessStateBehaviour, IActivationNode
{
    /// <summary>
    /// Three-point paths lock to the middle point; any other path keeps the train man where he
    /// already stands.
    /// </summary>
    private Vector3 LockedPosition
    {
        get
        {
            if (centerPosition == null)
            {
                return TrainManPosition;
            }
            else
            {
                return centerPosition.Value;
            }
        }
    }
    /// <summary>
    /// Returns true if the going back and forth is needed to move along on the rail.
    /// </summary>
    private bool IsTrainManStuck
    {
        get
        {
            // Stuck means he is on the platform but the track end he faces does not meet another
            // track.
            return isTrainManOnPlatform && !TrainManForwardControlPointHasConnection;
        }
    }

    /// <summary>
    /// <para>
    /// Returns true if a movement in the direction of <see cref="TrainManForward"/> will make it to the other rail.
    /// </para>
    /// <para>
    /// This is done by finding the forward facing control point by <see cref="TrainManForwardControlPoint"/>, than
    /// checking via <see cref="TrainManMovement.GetClosestTrackEnd(Vector3, out float, TrainTrackPath)"/> the distance between
    /// it and the next track and finally returning if the distance was small enough.
    /// </para>
    /// </summary>
    private bool TrainManForwardControlPointHasConnection
    {
        get
        {
            // An end counts as connected only when another track end lies closer than 0.25 units.
            TrainManMovement.GetClosestTrackEnd(TrainManForwardControlPoint.position, out float distance, path);
            return distance < 0.25f;
        }
    }

    /// <summary>
    /// Gets the <see cref="Transform"/> which is more in <see cref="TrainManForward"/> direction.
    /// </summary>
    private Transform TrainManForwardControlPoint
    {
        get
        {
            // Negative infinity stands for a missing end, so an existing end always wins the
            // comparison.
            float startDot = float.NegativeInfinity;
            if (path.StartPosition.HasValue)
            {
                startDot = Vector3.Dot(TrainManForward, (path.StartPosition.Value - TrainManPosition).normalized);
            }

            float endDot = float.NegativeInfinity;
            if (path.EndPosition.HasValue)
            {
                endDot = Vector3.Dot(TrainManForward, (path.EndPosition.Value - TrainManPosition).normalized);
            }

            // If both are equal (including both NaN when he stands exactly on an end), the end
            // transform is chosen.
            if (startDot > endDot)
            {
                return path.StartTransform;
            }
            else//This is also the case if both are NaN
            {
                return path.EndTransform;
            }
        }
    }
    private Vector3 TrainManForward
    {
        get
        {
            return TrainManTransform.forward;
        }
    }
    private Vector3 TrainManPosition
    {
        get
        {
            return TrainManTransform.position;
        }
    }
    private Transform TrainManTransform
    {
        get
        {
            return TrainManMovement.instance.transform;
        }
    }

    [Tooltip("Variable which will be set to zero when the train man can move forward and one when the train man can not.")]
    public Variable isTrainManStuckVariable = Variable.IsTrainManStuck;

    [Tooltip("The controlled animator controlling the animations of the Turn Table.")]
    public ControlledAnimator controlledAnimator;
    [Tooltip("The step rotator controlling the rotation of the Turn Table.")]
    public StepRotatorActivatable stepRotator;
    [Tooltip("The Train Track Path of this track.")]
    public TrainTrackPath path;
    [Tooltip("Transform of the point in the path where the train man will stop.")]
    public Transform stopPoint;

    private AnimatorParameterWrapper<TurnTableTrackAnimatorParameter> parameters;

    private Vector3? centerPosition;
    private bool isTrainManOnPlatform;
    private float radius;
    private Quaternion tableRotation;
    private bool isRotating;

    private void Awake()
    {
        parameters = new AnimatorParameterWrapper<TurnTableTrackAnimatorParameter>(controlledAnimator);
        // Radius is the farther of the two ends from the stop point; it normalises the distance
        // sent to the animator.
        radius = Mathf.Max(Vector3.Distance(path.StartTransform.position, stopPoint.position), Vector3.Distance(path.EndTransform.position, stopPoint.position));
    }

    protected override void Start()
    {
        base.Start();

        // A three-point path is read as a circle, and its middle point becomes the lock position.
        if (path.controlPoints.Length == 3)//If this is true this path is a circle which we will interpret as we should lock in the center.
        {
            centerPosition = path.controlPoints[1].position;
        }

        stepRotator.OnRotatingChanged += HandleRotationUpdated;
        TrainManMovement.instance.DestinationReached += HandleDestinationReached;

        SaveManager.OnPostLoad += HandlePostLoad;

        ActivatableManager.RegisterSender(this);
    }

    /// <summary>
    /// After loading, the saved on-platform flag is reapplied: he is snapped to the table and the
    /// stuck variable is refreshed, since only the flag is saved.
    /// </summary>
    private void HandlePostLoad()
    {
        if (isTrainManOnPlatform)
        {
            tableRotation = stepRotator.target.rotation;
            UpdateTrainmanTransform(true);
            VariableManager.Set(isTrainManStuckVariable, (byte)(IsTrainManStuck ? 1 : 0));
        }
    }

    private void FixedUpdate()
    {
        UpdateTrainmanTransform();

        UpdateClamps();
    }
    private void HandleRotationUpdated(bool isRotating)
    {
        this.isRotating = isRotating;

        // The stuck state is only refreshed when rotation stops, because facing can change during
        // a turn.
        if (!isRotating && isTrainManOnPlatform)
        {
            VariableManager.Set(isTrainManStuckVariable, (byte)(IsTrainManStuck ? 1 : 0));
            UpdateTrainmanTransform(true);
        }
    }

    /// <summary>
    /// Updates the clamp of the animator
    /// </summary>
    private void UpdateClamps()
    {
        if (Vector3.SqrMagnitude(TrainManMovement.Transform.Position - stopPoint.position) < radius * radius)
        {
            // Sends 0 at the stop point and rising to 1 at the radius; for radius 2 and distance 1
            // the value is 0.5.
            parameters.SetFloat(TurnTableTrackAnimatorParameter.Clamp, Vector3.Distance(TrainManMovement.Transform.Position, stopPoint.position) / radius);
        }
        else
        {
            parameters.SetFloat(TurnTableTrackAnimatorParameter.Clamp, 1f);
        }
    }

    /// <summary>
    /// Updates the position and orientation of the train man such that he is aligned with the table's rotation.
    /// </summary>
    /// <param name="force">If true, the update will happen even if the table is not currently rotating.</param>
    private void UpdateTrainmanTransform(bool force = false)
    {
        // Only the rotation since the last update is applied, so the train man keeps his own
        // heading relative to the table.
        if (isTrainManOnPlatform && (isRotating || force))
        {
            var currentRotation = stepRotator.target.rotation;
            var deltaRotation = currentRotation * Quaternion.Inverse(tableRotation);

            TrainManMovement.Transform.Rotation = deltaRotation * TrainManMovement.Transform.Rotation;
            TrainManMovement.Transform.Position = LockedPosition;

            // Must follow the delta, or the next update applies the same rotation twice.
            tableRotation = currentRotation;
        }
    }
    /// <summary>
    /// Handles the destination reached event from the <see cref="TrainManMovement"/>
    /// </summary>
    private void HandleDestinationReached(Transform destination, MovementDirection direction)
    {
        bool wasTrainManOnPlatform = isTrainManOnPlatform;
        isTrainManOnPlatform = destination == stopPoint;
        if (isTrainManOnPlatform)
        {
            TrainManStateController.PerformAction(global::TrainManStateController.TrainManAction.Idle);
            // Resets the reference rotation on arrival, so earlier table turns are not applied to
            // him.
            tableRotation = stepRotator.target.rotation;
            UpdateTrainmanTransform(true);
        }
        // The variable is only written when the on-platform state changes, but targets are invoked
        // on every arrival.
        if (isTrainManOnPlatform != wasTrainManOnPlatform)
        {
            VariableManager.Set(isTrainManStuckVariable, (byte)(IsTrainManStuck ? 1 : 0));
        }
        InvokeTargets();
    }

    public void Propagate()
    {
        arrivalTargets.Propagate(this, isTrainManOnPlatform);
        departureTargets.Propagate(this, !isTrainManOnPlatform);
    }

    private void InvokeTargets()
    {
        arrivalTargets.Invoke(this, isTrainManOnPlatform);
        departureTargets.Invoke(this, !isTrainManOnPlatform);
    }

    public override void SetState(IReader reader)
    {
        isTrainManOnPlatform = reader.ReadBoolean();
    }
    public override void GetState(IWriter writer)
    {
        writer.Write(isTrainManOnPlatform);
    }

    public IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return arrivalTargets.Receivers.Concat(departureTargets.Receivers);
        }
    }

    public Vector3 Position
    {
        get
        {
            return transform.position;
        }
    }

    public BehaviourTriggerCollection arrivalTargets = new BehaviourTriggerCollection("On Arrival");

    public BehaviourTriggerCollection departureTargets = new BehaviourTriggerCollection("On Departure");
}
