/*
 * Moves an NPC's root transform along queued waypoint paths using the Animator's root-motion
 * delta. On each OnAnimatorMove it turns toward the current waypoint, moves forward by the
 * animation's delta, then advances to the next waypoint or queued path. A Rigidbody on the root
 * does the moving when present; otherwise a downward raycast sets the height. When the last path
 * ends, endpoint triggers and a one-shot callback fire, and forward momentum can continue for a
 * set time. GetState and SetState must write and read the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public class NpcAnimationWalk : ErrorLessStateBehaviour, IActivationNode
{
	[Tooltip("Target transform which is moved and rotated.")]
	public Transform rootTransform;
	[Tooltip("Rotation speed in degrees per second.")]
	public float rotationSpeed = 400;
	[Tooltip("Factor to apply to the move speed of the animation. 1 means that the animation's speed will be used.")]
	public float moveSpeedFactor = 1;

	/// <summary>
	/// Invoked at the end of every OnAnimatorMove with this object's animator, after any movement
	/// for that frame has been applied.
	/// </summary>
	public SafeAction<Animator> animatorMove = new SafeAction<Animator>();

	/// <summary>
	/// Seconds after the endpoint during which the NPC keeps moving along its facing direction;
	/// with zero, MovePast clears the timer on its first call.
	/// </summary>
	public float onReachedMomentumSustainDuration = 0;
	/// <summary>
	/// Compared with the squared XZ distance in IsTargetReached, so the default 0.01 means within
	/// 0.1 units horizontally.
	/// </summary>
	public float targetReachedMaxDistance = .01f;

	public event Action<Animator> AnimatorMove
	{
		add => animatorMove.Subscribe(value);
		remove => animatorMove.Unsubscribe(value);
	}

	public BehaviourTriggerCollection onEndpointReached;
	public IEnumerable<IActivationNode> Receivers => onEndpointReached.Receivers;

	/// <summary>
	/// Extra degrees per second added to rotationSpeed when the target is inside
	/// rotationAccumulationMinRadius on XZ, growing linearly from zero at that radius to this value
	/// at the target.
	/// </summary>
	public float rotationAccumulationMax = 100;
	public float rotationAccumulationMinRadius = 1;

	/// <summary>
	/// Added to the final position by the raycast and non-rigidbody ungrounded moves.
	/// </summary>
	protected virtual Vector3 Offset { get; set; }

	public virtual Vector3 Position { get => rootTransform.position; set => rootTransform.position = value; }
	public virtual Quaternion Rotation { get => rootTransform.rotation; set => rootTransform.rotation = value; }

	/// <summary>
	/// True if we currently have a target.
	/// </summary>
	private bool HasTarget => currentTarget >= 0;

	/// <summary>
	/// Current target we are advancing to. Undefined if <see cref="HasTarget"/> is false.
	/// </summary>
	private Vector3? Target => HasTarget ? currentPath[currentTarget] : default(Vector3?);

	/// <summary>
	/// Holds only the callback from the EnqueueTarget call that started the current route; it is
	/// cleared whenever a new route starts.
	/// </summary>
	private SafeAction onEndpointReachedCallback = new SafeAction();

	/// <summary>
	/// The ground ray starts this far above the target point, so ground slightly higher than the
	/// NPC is still hit.
	/// </summary>
	private Vector3 rayCastOffset = new Vector3(0, 0.8f, 0);

	/// <summary>
	/// Queue of paths to follow after current path.
	/// </summary>
	private LinkedList<Vector3[]> routeQueue;
	/// <summary>
	/// Path that is currently followed.
	/// </summary>
	private Vector3[] currentPath;
	/// <summary>
	/// Index of the current target in the <see cref="currentPath"/> we want to follow or -1 if we dont have a target.
	/// </summary>
	private int currentTarget;

	/// <summary>
	/// Built from the root's own layer, so the ground raycast only hits colliders on that layer.
	/// </summary>
	private LayerMask npcCollisionMask;
	private Animator animator;
	private Rigidbody cachedRigidBody;
	
	/// <summary>
	/// Time the last endpoint was reached; while set and no target exists, MovePast keeps the NPC
	/// moving.
	/// </summary>
	private float? firstReachedTime;
	private bool hasReachedEndpoint;

	private void Awake()
	{
		npcCollisionMask = LayerUtility.LayerToMask(rootTransform.gameObject.layer);
		cachedRigidBody = rootTransform.GetComponent<Rigidbody>();
		routeQueue = new LinkedList<Vector3[]>();
		currentPath = null;
		currentTarget = -1;
		animator = GetComponentInChildren<Animator>();
		if (animator == null)
		{
			this.Error("{0} on {1} is missing an animator component.", GetType(), name);
		}
	}

	protected override void Start()
	{
		base.Start();
		ActivatableManager.RegisterSender(this);
	}

	/// <summary>
	/// Defining this callback makes Unity hand root motion to this script instead of applying it,
	/// so the animator's deltaPosition is used here to drive the movement.
	/// </summary>
	private void OnAnimatorMove()
	{
		if (HasTarget)
		{
			Rotate();
			MoveForwardByAnimatorDelta(Target.Value);
			// Runs after the move, so the reached test uses the updated position.
			UpdateTarget();
		}
		else if (firstReachedTime != null)
		{
			MovePast();
		}
		animatorMove.Invoke(animator);
	}

	private void MovePast()
	{
		if (Time.time < firstReachedTime.Value + onReachedMomentumSustainDuration)
		{
			// Aims one unit ahead along the facing direction so the leftover momentum continues
			// straight.
			MoveForwardByAnimatorDelta(rootTransform.position + rootTransform.forward);
		}
		else
		{
			firstReachedTime = null;
		}
	}

	private void MoveForwardByAnimatorDelta(Vector3 target)
	{
		//Calculate move based on animator.
		Vector3 move = animator.deltaPosition * moveSpeedFactor;
		// Unit direction toward the target; if the target equals the current position it
		// normalizes to zero and the move is left as it is.
		Vector3 invDirection = (target - rootTransform.position).normalized;
		float dot = Vector3.Dot(invDirection, move);
		// When the animation's delta points away from or across the target, its component along
		// the target direction is removed, and the 1.01 factor leaves a slight push toward it.
		// Example: direction (1,0,0), move (-0.1,0,0.05) gives dot -0.1 and the move becomes
		// (0.001,0,0.05).
		if (dot <= 0)
		{
			//Undo wrongly directed move.
			move -= dot * invDirection * 1.01f;
		}
		
		//Ignore y and calculate target position.
		Vector3 toIgnoreY = rootTransform.position + move;
		GroundedMove(toIgnoreY);
	}

	public void GroundedMove(Vector3 position)
	{
		if (cachedRigidBody)
		{
			RigidbodyMove(position);
		}
		else
		{
			RayCastMove(position);
		}
	}

	/// <summary>
	/// Uses the position as given, with no ground search; with a Rigidbody it logs an error when
	/// gravity is on but still moves.
	/// </summary>
	public void UngroundedMove(Vector3 position)
	{
		if (cachedRigidBody)
		{
			if (cachedRigidBody.useGravity)
			{
				Debug.LogErrorFormat(cachedRigidBody.gameObject, "Cannot perform ungrounded move because rigidbody of {0} uses gravity", cachedRigidBody.gameObject.name);
			}

			RigidbodyMove(position);
		}
		else
		{
			Position = position + Offset;
		}
	}

	/// <summary>
	/// The height comes from the first ground hit below the point; with no hit the current height
	/// is kept.
	/// </summary>
	private void RayCastMove(Vector3 position)
	{
		Ray ray = new Ray(position + rayCastOffset, Vector3Utility.down);
		//Height of the target position is determined by a ground below its position.
		if (Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, npcCollisionMask))
		{
			//Set the target position to the hit point.
			position = hit.point;
		}
		else
		{
			position.y = Position.y;
		}
		Position = position + Offset;
	}

	private void RigidbodyMove(Vector3 target)
	{
		cachedRigidBody.MovePosition(target);
	}

	private void Rotate()
	{
		float accumulation = 0;
		// Works on XZ only, so height differences never tilt the NPC.
		Vector2 dir = Target.Value.xz() - rootTransform.position.xz();
		Quaternion lookRotation;
		if (dir != Vector2Utility.zero)
		{
			float minSqrRadius = rotationAccumulationMinRadius * rotationAccumulationMinRadius;
			// Example: radius 1 and maximum 100 with the target 0.5 away gives a squared distance
			// of 0.25, accumulation (1 - 0.25) / 1 * 100 = 75, and a turn speed of rotationSpeed +
			// 75.
			if (dir.sqrMagnitude < minSqrRadius)
			{
				accumulation = (minSqrRadius - dir.sqrMagnitude) / minSqrRadius * rotationAccumulationMax;
			}
			lookRotation = Quaternion.LookRotation(new Vector3(dir.x, 0, dir.y));
		}
		else
		{
			// With the target directly above or below, the current rotation is kept.
			lookRotation = rootTransform.rotation;
		}

		float speed = rotationSpeed + accumulation;
		// Clamps an infinite sum to float.MaxValue before it is scaled by the frame time.
		if (float.IsPositiveInfinity(speed))
		{
			speed = float.MaxValue;
		}
		Rotation = Quaternion.RotateTowards(rootTransform.rotation, lookRotation, speed * Time.deltaTime);
	}

	private void UpdateTarget()
	{
		// Advances by at most one waypoint per frame, except that empty queued paths are skipped
		// within the same call.
		if (IsTargetReached(rootTransform, Target))
		{
			// Moving past the end pulls the next queued path and resets the index to -1, so the
			// loop's increment lands on 0. Example: a 2-point path with index 1 reached becomes 2
			// >= 2; a queued 3-point path then gives index 0, while an empty one loops again.
			while (++currentTarget >= currentPath.Length)
			{
				if (routeQueue.Count < 1)
				{
					//The last target is reached and there is nothing else to follow.
					currentPath = null;
					currentTarget = -1;
					firstReachedTime = Time.time;
					hasReachedEndpoint = true;
					// The endpoint fields are reset before the trigger and callback run, so a
					// callback that enqueues a route starts it as a new current path.
					onEndpointReached.Invoke(this, true, 0);
					onEndpointReachedCallback.Invoke();
					return;
				}
				currentPath = routeQueue.First.Value;
				routeQueue.RemoveFirst();
				currentTarget = -1;
			}
		}
	}

	private bool IsTargetReached(Transform transform, Vector3? target)
	{
		// A null target counts as reached.
		return target == null || VectorUtility.SquareDistanceXZ(transform.position, target.Value) <= targetReachedMaxDistance;
	}

	/// <summary>
	/// Sets or adds a new target.
	/// </summary>
	/// <param name="route">Waypoints which the transform will advance to while only the y-Axis is ignored.</param>
	/// <param name="reachedCallback">Invoked when the endpoint is reached; only used if there is no current target.</param>
	public void EnqueueTarget(Vector3[] route, Action reachedCallback = null)
	{
		// With no current target the route replaces the path and the callback; otherwise it is
		// queued and its callback is discarded. An empty route leaves the NPC with no target.
		if (!HasTarget)
		{
			currentPath = route;
			onEndpointReachedCallback.Clear();
			if (reachedCallback != null)
			{
				onEndpointReachedCallback.Subscribe(reachedCallback);
			}
			if (currentPath.Length != 0)
			{
				currentTarget = 0;
			}
			else
			{
				currentPath = null;
			}
		}
		else
		{
			routeQueue.AddLast(route);
		}
	}



	/// <summary>
	/// Field order must mirror GetState. The target index is stored as a signed byte, so only
	/// values from -1 to 127 round-trip.
	/// </summary>
	public override void SetState(IReader reader)
	{
		rootTransform.position = reader.ReadVector3();
		rootTransform.rotation = reader.ReadQuaternion();
		currentTarget = reader.ReadSByte();
		currentPath = ReadPath(reader);
		routeQueue = ReadQueue(reader);
		hasReachedEndpoint = reader.ReadBoolean();
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(rootTransform.position);
		writer.Write(rootTransform.rotation);
		writer.WriteSByte(currentTarget);
		Write(currentPath, writer);
		Write(routeQueue, writer);
		writer.Write(hasReachedEndpoint);
	}

	/// <summary>
	/// Writes the count and then each path, using -1 for a null queue so it stays distinct from an
	/// empty one.
	/// </summary>
	private static void Write(LinkedList<Vector3[]> queue, IWriter writer)
	{
		if (queue == null)
		{
			writer.Write(-1);
			return;
		}
		writer.Write(queue.Count);
		for (var node = queue.First; node != null; node = node.Next)
		{
			Write(node.Value, writer);
		}
	}

	/// <summary>
	/// A negative count restores null; otherwise each path is read in the order it was written.
	/// </summary>
	private static LinkedList<Vector3[]> ReadQueue(IReader reader)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			return null;
		}
		var queue = new LinkedList<Vector3[]>();
		for (int i = 0; i < count; i++)
		{
			queue.AddLast(ReadPath(reader));
		}
		return queue;
	}

	/// <summary>
	/// Length-prefixed list of points, with -1 marking a null path.
	/// </summary>
	private static void Write(Vector3[] path, IWriter writer)
	{
		if (path == null)
		{
			writer.Write(-1);
			return;
		}

		writer.Write(path.Length);
		for (int i = 0; i < path.Length; i++)
		{
			writer.Write(path[i]);
		}
	}

	private static Vector3[] ReadPath(IReader reader)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			return null;
		}

		var path = new Vector3[count];
		for (int i = 0; i < path.Length; i++)
		{
			path[i] = reader.ReadVector3();
		}

		return path;
	}

	/// <summary>
	/// Sends the current endpoint state to receivers through Propagate rather than Invoke.
	/// </summary>
	public void Propagate()
	{
		onEndpointReached.Propagate(this, hasReachedEndpoint, 0);
	}
}
