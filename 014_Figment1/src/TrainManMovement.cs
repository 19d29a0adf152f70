/*
 * Moves a controlled transform along a set of track paths found in the scene, one segment at a
 * time, and saves and restores that motion. While the state is moving, FixedUpdate runs
 * HandleMove. Each step eases the speed toward movementSpeed, advances a fraction t over the
 * current segment, and interpolates position and rotation from the segment's origin pose to its
 * destination point. On arrival, UpdateControlPoint steps to the next point on the same path, or
 * at a path's end picks the best-rated end of another path, and then raises DestinationReached.
 * Static members and TrainTrackPoint resolve everything through the single instance set in Awake,
 * so none of them work before it runs.
 */
using System;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class TrainManMovement : PingableStateBehaviour
{
	/// <summary>
	/// Subscriptions are held in destinationReached. Handlers receive the transform of the point
	/// just reached and the direction that was used to reach it.
	/// </summary>
	public event Action<Transform, MovementDirection> DestinationReached
	{
		add => destinationReached.Subscribe(value);
		remove => destinationReached.Unsubscribe(value);
	}

	public enum MovementState
	{
		Stopped,
		MovingForward,
		MovingBackwards
	}

	/// <summary>
	/// Identifies one point by its index into TrainTrackPaths and its index within that path.
	/// Members that resolve it read the static instance, so a point only resolves after Awake.
	/// </summary>
	public struct TrainTrackPoint
	{
		private int pathIndex, trackIndex;

		public Vector3 Position => Transform.position;

		public Transform Transform => Path[trackIndex];

		public TrainTrackPath Path => TrainTrackPaths[pathIndex];

		public TrainTrackPoint(int pathIndex, int trackIndex)
		{
			this.pathIndex = pathIndex;
			this.trackIndex = trackIndex;
		}

		/// <summary>
		/// True when the next step in the given direction would leave the path: Back at index 0,
		/// Forward at the last index. Any other direction value returns false.
		/// </summary>
		public bool IsPassingEdgeOfTrack(MovementDirection direction)
		{
			switch (direction)
			{
				case MovementDirection.Back:
					return IsStartOfTrack;
				case MovementDirection.Forward:
					return IsEndOfTrack;	
				default:
					return false;
			}
		}

		public bool IsStartOfTrack => trackIndex == 0;

		public bool IsEndOfTrack => trackIndex == Path.Count - 1;

		/// <summary>
		/// At either end, the point's own rotation is used when travel leaves the path here;
		/// otherwise that rotation is turned 180 degrees about up. Between the ends, it faces from
		/// the point one step back along the direction of travel toward this point. That neighbour
		/// is found by subtracting the direction's integer value, the inverse of GetNext.
		/// </summary>
		public Quaternion GetTargetRotation(MovementDirection direction)
		{
			if (IsStartOfTrack || IsEndOfTrack)
			{
				if (IsPassingEdgeOfTrack(direction))
					return Transform.rotation;

				return Quaternion.AngleAxis(180, Vector3Utility.up) * Transform.rotation;
			}
			
			return Quaternion.LookRotation(Transform.position - Path[trackIndex - (int)direction].position);
		}

		/// <summary>
		/// Adds the direction's integer value to the track index with no bounds check.
		/// UpdateControlPoint tests IsPassingEdgeOfTrack before stepping.
		/// </summary>
		public TrainTrackPoint GetNext(MovementDirection moveDirection)
		{
			return new TrainTrackPoint(pathIndex, trackIndex + (int) moveDirection);
		}

		/// <summary>
		/// The path index is written as a 16-bit value and the track index as one byte, so both
		/// must fit those sizes to survive a save. Read takes them back in the same order.
		/// </summary>
		public void Write(IWriter writer)
		{
			writer.WriteInt16(pathIndex);
			writer.WriteByte(trackIndex);
		}

		public static TrainTrackPoint Read(IReader reader)
		{
			var pathIndex = reader.ReadInt16();
			var trackIndex = reader.ReadByte();

			return new TrainTrackPoint(pathIndex, trackIndex);
		}
	}

	/// <summary>
	/// Pairs a destination point with the direction of travel, which decides both how the point is
	/// stepped and which rotation is aimed for.
	/// </summary>
	private struct TrainTrackPointTarget
	{
		private TrainTrackPoint destinationPoint;
		private MovementDirection movementDirection;

		public MovementDirection MovementDirection => movementDirection;

		public TrainTrackPath Path => destinationPoint.Path;

		public Quaternion TargetRotation => destinationPoint.GetTargetRotation(movementDirection);

		public Vector3 Position => destinationPoint.Position;

		public Transform Transform => destinationPoint.Transform;
		
		public TrainTrackPointTarget(TrainTrackPoint destinationPoint, MovementDirection movementDirection)
		{
			this.destinationPoint = destinationPoint;
			this.movementDirection = movementDirection;
		}

		public TrainTrackPointTarget GetNext()
		{
			return new TrainTrackPointTarget(destinationPoint.GetNext(movementDirection), movementDirection);
		}

		public bool IsPassingEdgeOfTrack => destinationPoint.IsPassingEdgeOfTrack(movementDirection);

		/// <summary>
		/// Appends the direction as a signed byte after the point, matching the order Read expects.
		/// </summary>
		public void Write(IWriter writer)
		{
			destinationPoint.Write(writer);
			writer.WriteSByte((sbyte) movementDirection);
		}

		public static TrainTrackPointTarget Read(IReader reader)
		{
			return new TrainTrackPointTarget(TrainTrackPoint.Read(reader), (MovementDirection) reader.ReadSByte());
		}
	}

	/// <summary>
	/// One segment of travel, from a fixed origin pose to a destination target, sampled by a
	/// fraction t from 0 to 1. The segment length is computed on first use and cached in the
	/// nullable field.
	/// </summary>
	private struct TrainTrackPointTargetInterpolation
	{
		private TrainTrackPointTarget destination;

		private Vector3 originPosition;
		private Quaternion originRotation;

		private float? distance;

		public bool IsPassingEdgeOfTrack => destination.IsPassingEdgeOfTrack;

		public TrainTrackPath Path => destination.Path;

		public Transform Transform => destination.Transform;

		/// <summary>
		/// Example: origin (0,0,0) and destination (3,4,0) give 5, computed once. The value is zero
		/// when the origin already sits on the destination.
		/// </summary>
		public float Distance
		{
			get
			{
				if (!distance.HasValue)
					distance = Vector3.Distance(OriginPosition, DestinationPosition);

				return distance.Value;
			}
		}

		public Vector3 OriginPosition => originPosition;

		public Quaternion OriginRotation => originRotation;

		public MovementDirection MovementDirection => destination.MovementDirection;

		private Vector3 DestinationPosition => destination.Position;

		private Quaternion DestinationRotation => destination.TargetRotation;

		public TrainTrackPointTargetInterpolation(TrainTrackPointTarget destination, Transform transform)
			: this(destination, transform.position, transform.rotation)
		{
		}

		public TrainTrackPointTargetInterpolation(TrainTrackPointTarget destination, Vector3 originPosition, Quaternion originRotation)
		{
			this.destination = destination;
			this.originPosition = originPosition;
			this.originRotation = originRotation;

			distance = null;
		}

		public Vector3 GetPosition(float t) => Vector3.Lerp(OriginPosition, DestinationPosition, t);

		/// <summary>
		/// When flipRotation is set, the destination rotation is first turned 180 degrees about up.
		/// HandleMove sets it while the state is MovingBackwards.
		/// </summary>
		public Quaternion GetRotation(float t, bool flipRotation)
		{
			var rotation = DestinationRotation;
			if (flipRotation)
				rotation = Quaternion.AngleAxis(180, Vector3Utility.up) * rotation;

			return Quaternion.Lerp(OriginRotation, rotation, t);
		}

		/// <summary>
		/// The next segment starts from the given transform's current pose, not from this segment's
		/// destination, so any offset at arrival carries into the next segment.
		/// </summary>
		public TrainTrackPointTargetInterpolation GetNext(Transform transform)
		{
			return new TrainTrackPointTargetInterpolation(destination.GetNext(), transform);
		}

		/// <summary>
		/// Only the destination and origin are written. The cached distance is left out and
		/// recomputed after Read.
		/// </summary>
		public void Write(IWriter writer)
		{
			destination.Write(writer);
			writer.Write(originPosition);
			writer.Write(originRotation);
		}

		public static TrainTrackPointTargetInterpolation Read(IReader reader)
		{
			return new TrainTrackPointTargetInterpolation(TrainTrackPointTarget.Read(reader), reader.ReadVector3(), reader.ReadQuaternion());
		}
	}

	/// <summary>
	/// Multiplies the current speed before it is sent to the animator as its speed factor.
	/// </summary>
	private const float BASE_MOVE_SPEED_INVERSE = 0.33365586f;

	public static TrainManMovement instance;
	
	[Tooltip("The controlled transform to move.")]
	public ControlledTransform controlledTransform;

	[Tooltip("Movement speed, in meters per second.")]
	public float movementSpeed;

	[Tooltip("Movement speed acceleration in meters per second per second.")]
    public float movementSpeedAcceleration;

	/// <summary>
	/// Copy of the inspector speed taken in Awake. GetState and SetState compare against it so an
	/// unchanged speed is not written.
	/// </summary>
	private float baseMovementSpeed;
	
	private float currentMovementSpeed;

	private SafeAction<Transform, MovementDirection> destinationReached = new SafeAction<Transform, MovementDirection>();

	private MovementState state;

	/// <summary>
	/// Filled in Awake. TrainTrackPoint path indices, including saved ones, index this array, so
	/// they only refer to the same paths while the array keeps the same order.
	/// </summary>
	private TrainTrackPath[] trainTrackPaths;

	/// <summary>
	/// Fraction from 0 to 1 along controlPointTarget. It resets to 0 when a segment completes or a
	/// new movement starts.
	/// </summary>
	private float t;
	private TrainTrackPointTargetInterpolation controlPointTarget;

	public static MovementState State => instance.state;

	public static TrainTrackPath[] TrainTrackPaths => instance.trainTrackPaths;

	private float TSpeed => currentMovementSpeed / controlPointTarget.Distance;

	public static ControlledTransform Transform => instance.controlledTransform;
	
	/// <summary>
	/// Takes the inspector speed as the base before any ping changes movementSpeed, and starts from
	/// rest.
	/// </summary>
	private void Awake()
	{
		baseMovementSpeed = movementSpeed;
		currentMovementSpeed = 0;
		trainTrackPaths = FindObjectsOfType<TrainTrackPath>();

		instance = this;
	}

	/// <summary>
	/// Inside FixedUpdate, Time.deltaTime returns the fixed step, so movement advances in fixed
	/// increments.
	/// </summary>
	private void FixedUpdate()
	{
		HandleState();
	}

	public static Transform GetClosestTrackEnd(Vector3 position, out float distance, TrainTrackPath skipTrack = null)
	{
		return instance.GetClosestTrackEndInternal(position, out distance, skipTrack);
	}

	/// <summary>
	/// Compares squared distances to each path's start and end, where present, and takes the square
	/// root only once at the end. Example: a start at squared distance 9 and an end at 16 return
	/// the start transform with distance 3. With no candidate left, it returns null and distance
	/// becomes infinity, the square root of the initial minimum.
	/// </summary>
	private Transform GetClosestTrackEndInternal(Vector3 position, out float distance, TrainTrackPath skipTrack)
	{
		Transform endTrackTransform = null;
		var minDist = float.PositiveInfinity;
		for (var i = 0; i < trainTrackPaths.Length; i++)
		{
			var path = trainTrackPaths[i];
			if (skipTrack == path)
				continue;

			if (path.StartPosition != null)
			{
				var d = (path.StartPosition.Value - position).sqrMagnitude;
				if (d < minDist)
				{
					endTrackTransform = path.StartTransform;
					minDist = d;
				}
			}

			if (path.EndPosition != null)
			{
				var d = (path.EndPosition.Value - position).sqrMagnitude;
				if (d < minDist)
				{
					endTrackTransform = path.EndTransform;
					minDist = d;
				}
			}
		}

		distance = (float)Math.Sqrt(minDist);

		return endTrackTransform;
	}

	private void HandleState()
	{
		switch (State)
		{
			case MovementState.Stopped:
				// Do nothing
				return;
			case MovementState.MovingForward:
			case MovementState.MovingBackwards:
				HandleMove();
				break;
		}
	}

	/// <summary>
	/// Eases currentMovementSpeed toward movementSpeed by at most deltaTime times acceleration per
	/// step. For example, from 0 toward 3 with acceleration 2 and a 0.02 s step, it becomes 0.04.
	/// The same value drives the animator speed factor and the distance covered this step.
	/// </summary>
	private void HandleMove(int additionalMoves = 1)
	{
		currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, movementSpeed, Time.deltaTime * movementSpeedAcceleration);
		TrainManStateController.SetSpeedMultiplier(currentMovementSpeed * BASE_MOVE_SPEED_INVERSE);
		
		HandleMove(currentMovementSpeed * Time.deltaTime, additionalMoves);
	}

	/// <summary>
	/// Turns the distance into a fraction of the current segment, clamped so t lands exactly on 1
	/// rather than past the destination. Example: with segment length 2, t at 0.9 and 0.5 to
	/// travel, min(0.25, 0.1) gives 0.1, so t reaches 1 and 0.5 - 0.1 * 2 = 0.3 is left. The
	/// leftover is spent on at most additionalMoves further segments; any rest beyond that is
	/// dropped.
	/// </summary>
	private void HandleMove(float deltaDistance, int additionalMoves)
	{
		var distance = controlPointTarget.Distance;
		// A zero-length segment gives a non-finite ratio, for which Mathf.Min picks 1 - t, so that
		// segment completes at once.
		var deltaT = Mathf.Min(deltaDistance / distance, 1f - t);

		t += deltaT;

		controlledTransform.Position = controlPointTarget.GetPosition(t);
		controlledTransform.Rotation = controlPointTarget.GetRotation(t, State == MovementState.MovingBackwards);

		if (t >= 1)
		{
			// Resetting t before advancing means both the automatically chosen target and any
			// target set by a DestinationReached handler start from 0.
			t = 0;

			UpdateControlPoint();

			if (additionalMoves > 0)
				HandleMove(deltaDistance - deltaT * distance, additionalMoves - 1);
		}
	}

	/// <summary>
	/// At a path's end, the next target is the best-rated end of any other path, rated from this
	/// component's current pose; otherwise it is the next point on the same path. The event fires
	/// after the switch and reports the reached point, so a handler that calls SetMovementType
	/// replaces the target chosen here.
	/// </summary>
	private void UpdateControlPoint()
	{
		var prevControlPointTarget = controlPointTarget;
		if (controlPointTarget.IsPassingEdgeOfTrack)
		{
			controlPointTarget = GetNearestControlPoint(GetMoveDirection(State), controlPointTarget.Path);
		}
		else
		{
			controlPointTarget = controlPointTarget.GetNext(transform);
			
		}
		
		InvokeDestinationReached(prevControlPointTarget);
	}

	private void InvokeDestinationReached(TrainTrackPointTargetInterpolation controlPointTarget) => InvokeDestinationReached(controlPointTarget.Transform, controlPointTarget.MovementDirection);
	private void InvokeDestinationReached(Transform transform, MovementDirection movementDirection) => destinationReached.Invoke(transform, movementDirection);

	private TrainTrackPointTargetInterpolation GetNearestControlPoint(MovementDirection moveDirection, TrainTrackPath skipPath = null) => GetNearestControlPoint(transform, moveDirection, skipPath);
	private TrainTrackPointTargetInterpolation GetNearestControlPoint(Transform origin, MovementDirection moveDirection, TrainTrackPath skipPath) => GetNearestControlPoint(origin.position, origin.rotation, moveDirection, skipPath);

	/// <summary>
	/// Moving back turns the heading 180 degrees about up for rating only, so ends ahead of the
	/// reversed heading score best; the returned segment still starts from the unturned rotation.
	/// Each path not skipped contributes its better-rated end, and the lowest rating wins. If every
	/// path is skipped, the result is the default target: path 0, index 0 and the direction enum's
	/// default value.
	/// </summary>
	private TrainTrackPointTargetInterpolation GetNearestControlPoint(Vector3 originPosition, Quaternion originRotation, MovementDirection moveDirection, TrainTrackPath skipPath = null)
	{
		var minTarget = new TrainTrackPointTarget();
		var minDistance = float.MaxValue;

		var originMoveRotation = originRotation;
		if (moveDirection == MovementDirection.Back)
			originMoveRotation = Quaternion.AngleAxis(180, Vector3Utility.up) * originMoveRotation;

		for (var i = 0; i < TrainTrackPaths.Length; i++)
		{
			if (TrainTrackPaths[i] == skipPath)
				continue;

			GetTrainTrackPointTarget(
				i, 
				originPosition,
				originMoveRotation,
				out var target,
				out var distance);

			if (distance < minDistance)
			{
				minTarget = target;
				minDistance = distance;
			}
		}

		return new TrainTrackPointTargetInterpolation(minTarget, originPosition, originRotation);
	}

	/// <summary>
	/// An end wins only with a strictly lower rating, so ties go to the start. Starting at the end
	/// means walking the path Back toward index 0; starting at index 0 means walking Forward.
	/// </summary>
	private void GetTrainTrackPointTarget(
		int trainTrackPathIndex, 
		Vector3 originPosition, 
		Quaternion originDirection, 
		out TrainTrackPointTarget target,
		out float distance)
	{
		var path = TrainTrackPaths[trainTrackPathIndex];

		var startRating = GetTrackDistance(path.StartTransform, originPosition, originDirection);
		var endRating = GetTrackDistance(path.EndTransform, originPosition, originDirection);

		if (endRating < startRating)
		{
			distance = endRating;
			target = new TrainTrackPointTarget(
				new TrainTrackPoint(trainTrackPathIndex, path.Count - 1),
				MovementDirection.Back);
		}
		else
		{
			distance = startRating;
			target = new TrainTrackPointTarget(
				new TrainTrackPoint(trainTrackPathIndex, 0),
				MovementDirection.Forward);
		}
	}

	/// <summary>
	/// Lower is better. The rating is the squared distance plus two penalties, each from 0 to 25.
	/// The facing penalty is ((dot + 1) * 2.5) squared: 0 when the point's forward opposes the
	/// heading, 25 when it matches. The bearing penalty is ((1 - dot) * 2.5) squared: 0 when the
	/// point lies straight ahead, 25 straight behind. Example: a point 2 away, straight ahead and
	/// facing against the heading, rates 4 + 0 + 0 = 4. The same point behind and facing with the
	/// heading rates 4 + 25 + 25 = 54.
	/// </summary>
	private float GetTrackDistance(Transform trackTransform, Vector3 originPosition, Quaternion originDirection)
	{
		var originDir = originDirection * Vector3Utility.forward;

		var directionDiff = (Vector3.Dot(trackTransform.rotation * Vector3Utility.forward, originDir) + 1) * 2.5f;

		var angleDiff = 0f;
		// Skipped when the point coincides with the origin, since there is then no direction to
		// normalise.
		if (trackTransform.position != originPosition)
			angleDiff = (1f - Vector3.Dot((trackTransform.position - originPosition).normalized, originDir)) * 2.5f;

		return GetTrackDistance(trackTransform.position, originPosition) + directionDiff * directionDiff +
		       angleDiff * angleDiff;
	}

	/// <summary>
	/// Squared distances under 0.05 squared, that is within 0.05 units, count as zero, so such a
	/// point competes on the two penalties alone.
	/// </summary>
	private float GetTrackDistance(Vector3 trackPosition, Vector3 originPosition)
	{
		var rating = Vector3.SqrMagnitude(originPosition - trackPosition);
		if (rating - 0.05f * 0.05f < 0)
			rating = 0f;

		return rating;
	}

	public static void SetMovementType(MovementState movementType)
	{
		instance.SetMovementTypeInternal(movementType);
	}

	/// <summary>
	/// Targets a specific point, keeping the current state and its direction, with the current pose
	/// as origin. While Stopped, the state stays Stopped and the target is not stored.
	/// </summary>
	public static void SetMovementType(int pathIndex, int trackIndex)
	{
		instance.SetMovementTypeInternal(State, new TrainTrackPointTarget(new TrainTrackPoint(pathIndex, trackIndex), GetMoveDirection(State)));
	}

	/// <summary>
	/// The nearest control point is computed even for Stopped, where the overload below discards
	/// it.
	/// </summary>
	private void SetMovementTypeInternal(MovementState movementState)
	{
		SetMovementTypeInternal(
			movementState, 
			GetNearestControlPoint(GetMoveDirection(movementState)));
	}

	private void SetMovementTypeInternal(MovementState movementType, TrainTrackPointTarget destination)
	{
		SetMovementTypeInternal(
			movementType, 
			new TrainTrackPointTargetInterpolation(destination, transform));
	}

	/// <summary>
	/// Stopping only zeroes the current speed and keeps t and the target. Any moving state resets t
	/// to 0 and takes the new target, and the speed then eases from its current value.
	/// </summary>
	private void SetMovementTypeInternal(MovementState movementType, TrainTrackPointTargetInterpolation controlPointTarget)
	{
		state = movementType;
		if (state == MovementState.Stopped)
		{
			currentMovementSpeed = 0;
			return;
		}

		t = 0f;
		this.controlPointTarget = controlPointTarget;
	}

	/// <summary>
	/// Only MovingBackwards maps to Back; Stopped maps to Forward.
	/// </summary>
	private static MovementDirection GetMoveDirection(MovementState state)
	{
		if (state == MovementState.MovingBackwards)
			return MovementDirection.Back;

		return MovementDirection.Forward;
	}

	/// <summary>
	/// Layout: flag byte, state byte, movementSpeed only if it differs from the base, then for a
	/// moving state t, the segment and currentMovementSpeed only if it differs from movementSpeed.
	/// Bit 0 flags an unchanged speed, and bit 1 flags a current speed equal to it. SetState reads
	/// in exactly this order, so the two must change together.
	/// </summary>
	public override void GetState(IWriter writer)
	{
		byte dataFlags = 0;

		var sameMovementSpeed = movementSpeed == baseMovementSpeed; 
		dataFlags = BooleanPacker.Set(dataFlags, 0, sameMovementSpeed);
		
		var sameCurrentMovementSpeed = currentMovementSpeed == movementSpeed;
		dataFlags = BooleanPacker.Set(dataFlags, 1, sameCurrentMovementSpeed);
		
		
		writer.Write(dataFlags);
		
		writer.WriteByte((int)State);
		
		if(!sameMovementSpeed)
			writer.Write(movementSpeed);
		
		switch (state)
		{
			case MovementState.MovingForward:
			case MovementState.MovingBackwards:
			{
				writer.Write(t);
				controlPointTarget.Write(writer);
				
				if(!sameCurrentMovementSpeed)
					writer.Write(currentMovementSpeed);
				
				break;
			}
		}
	}

	public override void SetState(IReader reader)
	{
		var dataFlags = reader.ReadByte();
		
		state = (MovementState) reader.ReadByte();
		
		if(BooleanPacker.Get(dataFlags, 0))
		{
			movementSpeed = baseMovementSpeed;
		}
		else
		{
			movementSpeed = reader.ReadSingle();
		}
		
		// Bit 1 is used only for moving states. Otherwise t and the current speed reset to 0, and
		// controlPointTarget keeps its previous value.
		switch (state)
		{
			case MovementState.MovingForward:
			case MovementState.MovingBackwards:
			{
				t = reader.ReadSingle();
				controlPointTarget = TrainTrackPointTargetInterpolation.Read(reader);
				
				if (BooleanPacker.Get(dataFlags, 1))
				{
					currentMovementSpeed = movementSpeed;
				}
				else
				{
					currentMovementSpeed = reader.ReadSingle();
				}
				break;
			}
			default:
				t = 0;
				currentMovementSpeed = 0;
				break;
		}
	}

	/// <summary>
	/// Only Float parameters go on to the base handling; other types are logged.
	/// </summary>
	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		if (parameter.parameterType == PingParameterType.Float)
		{
			base.Ping(sender, parameter, animationDelay, index);
		}
		else 
		{
			LogWrongTypeError(parameter);
		}
	}

	/// <summary>
	/// A float ping sets the target speed. HandleMove then eases currentMovementSpeed toward it at
	/// movementSpeedAcceleration, and GetState writes it whenever it differs from the base.
	/// </summary>
	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if (parameter.parameterType == PingParameterType.Float)
		{
			movementSpeed = parameter.floatParameter;
		}
		else 
		{
			LogWrongTypeError(parameter);
		}
	}
}
