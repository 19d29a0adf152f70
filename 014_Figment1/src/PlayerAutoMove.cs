/*
 * Walks the player automatically through paths of nodes during FixedUpdate while the AutoWalking
 * state is set. A request made while already auto-walking is queued; otherwise it becomes the
 * current path. On the last node, the next queued path takes over or the state is removed, and
 * then the finished path's callback runs. Steering turns a velocity toward the next node and moves
 * its length toward the path speed. A stuck check aborts when the player barely moves despite
 * commanded motion. GetState and SetState save and restore the paths that have a sender.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed partial class PlayerAutoMove : ErrorLessStateBehaviour
{
	public override short Identifier => -138;

	private const float STUCK_CIRCLE_RADIUS = 0.2f;

	/// <summary>
	/// 0.2 * 0.2 = 0.04, the squared radius of the circle inside which the player counts as not
	/// having moved.
	/// </summary>
	private const float STUCK_CIRCLE_SQUARE_RADIUS = STUCK_CIRCLE_RADIUS * 0.2f;

	/// <summary>
	/// Compared against a squared length, so the player counts as stuck once about 2.24 units of
	/// commanded travel build up inside the circle.
	/// </summary>
	private const float MAX_ACCUMULATED_SQUARE_DISTANCE_BEFORE_STUCK = 5f;

	public float rotationAccumulationMax = 250f;

	public float rotationAccumulationMinRadius = 1f;

	[SerializeField]
	[ReadOnly]
	private Vector3 lastCirclePosition;

	[SerializeField]
	[ReadOnly]
	private Vector3 accumulatedCircleOffset;

	private Queue<Path> paths;

	private Path? currentPath;

	private Vector3 velocity;

	public void TravelPath(IIdentifiable sender, Transform[] path, float speed = 1f, float celleration = 0.8f, float rotationSpeed = 200f, IPlayerAutoMoveCallbackHandler callbackHandler = null)
	{
		PathNode[] nodes = new PathNode[path.Length];
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i] = new PathNode(path[i].position, path[i].rotation);
		}
		TravelPath(sender, nodes, speed, celleration, rotationSpeed, callbackHandler);
	}

	public void TravelPath(IIdentifiable sender, PathNode[] path, float speed = 1f, float celleration = 0.8f, float rotationSpeed = 200f, IPlayerAutoMoveCallbackHandler callbackHandler = null)
	{
		if (PlayerManager.InState(PlayerState.AutoWalking))
		{
			paths.Enqueue(new Path(path, sender, speed, celleration, rotationSpeed, callbackHandler));
			return;
		}
		// When the player cannot auto-walk, the request is dropped without invoking the callback.
		if (PlayerManager.CanAutoWalk)
		{
			// A single-node request that is already reached reports success at once and never
			// enters the AutoWalking state.
			if (path.Length == 1 && IsTargetReached(path[0].SkinnedPosition))
			{
				if (callbackHandler != null)
				{
					callbackHandler.AutoMoveFinished(success: true);
				}
				return;
			}
			if (PlayerManager.CanWalk)
			{
				// Starting from the current walking velocity lets auto-walk turn out of player
				// movement instead of starting from rest.
				velocity = PlayerManager.Forward * PlayerManager.Movement.GetSpeed();
			}
			else
			{
				velocity = Vector3Utility.zero;
			}
			currentPath = new Path(path, sender, speed, celleration, rotationSpeed, callbackHandler);
			PlayerManager.AddState(PlayerState.AutoWalking);
		}
	}

	public void TravelToDestination(IIdentifiable sender, Transform destination, float speed = 1f, float celleration = 0.8f, float rotationSpeed = 200f, IPlayerAutoMoveCallbackHandler callbackHandler = null)
	{
		TravelToDestination(sender, new PathNode(destination.position, destination.rotation), speed, celleration, rotationSpeed, callbackHandler);
	}

	public void TravelToDestination(IIdentifiable sender, PathNode destination, float speed = 1f, float celleration = 0.8f, float rotationSpeed = 200f, IPlayerAutoMoveCallbackHandler callbackHandler = null)
	{
		TravelPath(sender, new PathNode[1] { destination }, speed, celleration, rotationSpeed, callbackHandler);
	}

	private void Awake()
	{
		paths = new Queue<Path>();
		currentPath = null;
	}

	private void FixedUpdate()
	{
		if (PlayerManager.InState(PlayerState.AutoWalking))
		{
			MoveThroughPath();
		}
	}

	public void ClearPath()
	{
		currentPath = null;
		paths.Clear();
	}

	private void OnDrawGizmos()
	{
		if (Application.isPlaying && PlayerManager.InState(PlayerState.AutoWalking) && currentPath.HasValue)
		{
			PathNode current = currentPath.Value.Current;
			Gizmos.color = Color.red;
			Gizmos.DrawCube(current.SkinnedPosition, Vector3Utility.one * 0.6f);
		}
	}

	private void UpdateStuckCirclePosition()
	{
		if (Vector3.SqrMagnitude(PlayerManager.Position - lastCirclePosition) > STUCK_CIRCLE_SQUARE_RADIUS)
		{
			accumulatedCircleOffset = Vector3Utility.zero;
			lastCirclePosition = PlayerManager.Position;
		}
	}

	private void MoveThroughPath()
	{
		if (!currentPath.HasValue)
		{
			PlayerManager.RemoveState(PlayerState.AutoWalking);
			return;
		}
		Path path = currentPath.Value;
		if (IsTargetReached(path.Current.SkinnedPosition))
		{
			if (path.MoveNext())
			{
				// Path is a struct, so the advanced cursor has to be written back to currentPath.
				currentPath = path;
				return;
			}
			// The next path is loaded, or the state removed, before the callback runs. A callback
			// that requests a new path therefore has it queued when another path took over, and
			// otherwise starts it immediately.
			if (!NextPath())
			{
				ClearPath();
				PlayerManager.RemoveState(PlayerState.AutoWalking);
			}
			path.InvokeCallback(targetReached: true);
		}
		else
		{
			MoveToTarget(path);
		}
	}

	private void MoveToTarget(Path path)
	{
		UpdateStuckCirclePosition();
		velocity = UpdateVelocity(velocity, path);
		PlayerManager.Movement.UpdateByVelocity(velocity);
		// Aborting clears the state and all paths without invoking any callback. This step still
		// adds the offset and applies target gravity afterwards.
		if (accumulatedCircleOffset.sqrMagnitude > MAX_ACCUMULATED_SQUARE_DISTANCE_BEFORE_STUCK)
		{
			accumulatedCircleOffset = Vector3Utility.zero;
			PlayerManager.RemoveState(PlayerState.AutoWalking);
			ClearPath();
		}
		// The offset accumulates commanded displacement and is reset only when the player leaves
		// the small circle.
		accumulatedCircleOffset += velocity * Time.deltaTime;
		if (path.IsLastPoint)
		{
			ApplyTargetGravity(path.Current.SkinnedPosition);
		}
	}

	private Vector3 UpdateVelocity(Vector3 currentVelocity, Path path)
	{
		float extraRotationSpeed = 0f;
		Vector3 toTarget = path.Current.SkinnedPosition - PlayerManager.Position;
		float squareMinRadius = rotationAccumulationMinRadius * rotationAccumulationMinRadius;
		if (toTarget.sqrMagnitude < squareMinRadius)
		{
			// Inside rotationAccumulationMinRadius, turning speeds up as the target nears. With
			// radius 1 and max 250, a target 0.5 away gives (1 - 0.25) / 1 * 250 = 187.5 extra
			// degrees per second.
			extraRotationSpeed = (squareMinRadius - toTarget.sqrMagnitude) / squareMinRadius * rotationAccumulationMax;
		}
		Vector3 target = toTarget.ReplaceY(0f).normalized * path.speed;
		float totalRotationSpeed = path.rotationSpeed + extraRotationSpeed;
		// Keeps the angle step finite.
		if (float.IsPositiveInfinity(totalRotationSpeed))
		{
			totalRotationSpeed = float.MaxValue;
		}
		// The direction turns at totalRotationSpeed degrees per second while the length moves
		// toward path.speed by celleration per second. The target direction ignores height.
		return Vector3.RotateTowards(currentVelocity, target, Time.deltaTime * totalRotationSpeed * Mathf.Deg2Rad, Time.deltaTime * path.celleration);
	}

	private void ApplyTargetGravity(Vector3 target)
	{
		if (VectorUtility.SquareDistanceXZ(target, PlayerManager.Position) < 1f)
		{
			Vector3 offset = PlayerManager.Position - target;
			Vector3 normalized = offset.normalized;
			float distanceFactor = 1f - Mathf.Clamp01(offset.sqrMagnitude);
			// facingFactor is 1 when the player faces the target and 0 when facing directly away.
			// For example, being 0.5 away while facing it pulls the player 0.75 times this frame's
			// animator movement.
			float facingFactor = 1f - Mathf.Clamp01((Vector3.Dot(normalized, PlayerManager.Forward) + 1f) * 0.5f);
			PlayerManager.Position = Vector3.MoveTowards(PlayerManager.Position, target, PlayerManager.AnimatorDeltaPosition.magnitude * distanceFactor * facingFactor);
		}
	}

	private bool IsTargetReached(Vector3 target)
	{
		// Being within about 0.1 units horizontally counts as reached.
		return VectorUtility.SquareDistanceXZ(PlayerManager.Position, target) <= 0.010000001f;
	}

	private bool NextPath()
	{
		if (paths.Count > 0)
		{
			currentPath = paths.Dequeue();
			return true;
		}
		return false;
	}

	public override void SetState(IReader reader)
	{
		ClearPath();
		BooleanReader booleanReader = new BooleanReader(reader);
		bool hasPaths = booleanReader.Read();
		bool wasAutoWalking = booleanReader.Read();
		if (hasPaths)
		{
			lastCirclePosition = reader.ReadVector3();
			accumulatedCircleOffset = reader.ReadVector3();
			velocity = reader.ReadVector3();
			int pathCount = reader.ReadByte();
			if (pathCount > 0)
			{
				currentPath = Path.Read(reader);
			}
			// The first saved path becomes current and the rest are queued in saved order.
			for (int i = 1; i < pathCount; i++)
			{
				paths.Enqueue(Path.Read(reader));
			}
			// AutoWalking is restored only when paths were saved.
			if (wasAutoWalking)
			{
				PlayerManager.AddState(PlayerState.AutoWalking);
			}
		}
	}

	public override void GetState(IWriter writer)
	{
		BooleanWriter booleanWriter = new BooleanWriter(writer);
		int savePathsCount = GetSavePathsCount();
		bool hasPaths = savePathsCount > 0;
		booleanWriter.Write(hasPaths);
		bool isAutoWalking = PlayerManager.InState(PlayerState.AutoWalking);
		booleanWriter.Write(isAutoWalking);
		booleanWriter.Close();
		if (hasPaths)
		{
			writer.Write(lastCirclePosition);
			writer.Write(accumulatedCircleOffset);
			writer.Write(velocity);
			writer.WriteByte(savePathsCount);
			// Only paths with a sender are written, which matches the count from
			// GetSavePathsCount. If the current path has no sender, the first queued path becomes
			// current on load.
			if (currentPath.HasValue && currentPath.Value.sender != null)
			{
				currentPath.Value.Write(writer);
			}
			foreach (Path path in paths)
			{
				if (path.sender != null)
				{
					path.Write(writer);
				}
			}
		}
	}

	private int GetSavePathsCount()
	{
		int count = 0;
		if (currentPath.HasValue && currentPath.Value.sender != null)
		{
			count++;
		}
		foreach (Path path in paths)
		{
			if (path.sender != null)
			{
				count++;
			}
		}
		return count;
	}
}
