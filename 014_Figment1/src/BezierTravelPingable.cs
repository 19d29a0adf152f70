/*
 * Moves a controlled transform along a Bezier line in response to pings. A direction ping sets the
 * target progress to 0, 1 or the current value, a float ping jumps to a progress value, and a bool
 * ping flips facing. Each Update steps the progress t toward targetT at 1/duration per second and
 * places the transform through the easing curve. It also fires each activation point at most once
 * per run. GetState and SetState pack edge values of t and targetT into flag bits.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class BezierTravelPingable : PingableStateBehaviour
{
	[Tooltip("The transform to move through the line.")]
	public ControlledTransform transformToMove;

	[Header("Events")]
	public BezierLineActivationPoint[] activationPoints = new BezierLineActivationPoint[1];

	[Tooltip("The Bezier Line which should be followed.")]
	public BezierLine bezierLine;

	[Tooltip("The curve to use when moving throught the line.")]
	public ExtendedCurve curve;

	[Tooltip("The duration in seconds to travel from the start of the line to the end.")]
	public float duration;

	[Tooltip("If true, the object will rotate to face its velocity when moving through the path. If false, rotation is left unchanged.")]
	public bool facePath;

	[Tooltip("The rotation speed in degrees per second to rotate towards facing the path.")]
	public float rotationSpeed = 1000f;

	[Tooltip("If true, the object will rotate to face away from its velocity when moving through the path. If false, rotation is facing forward.")]
	public bool flipFaceForward;

	[HideInInspector]
	public Vector3 velocity;

	/// <summary>
	/// Static flag shared by all instances: set while an instance moves in scene W03_L03, and
	/// cleared by an instance on its first idle frame after such movement.
	/// </summary>
	public static bool movingOnPlatformInW03_L03;

	/// <summary>
	/// Per activation point: whether its triggers have ever fired. Propagate reports this value,
	/// and nothing in this class clears it.
	/// </summary>
	private bool[] targetReached;

	/// <summary>
	/// Per activation point: whether it fired in the current run. Direction and float pings clear
	/// it so the point can fire again.
	/// </summary>
	private bool[] activationCalled;

	private float t;

	private float targetT;

	private float lastT;

	private Vector3 lastPosition;

	private bool firstFrameAfterStopMoving;

	private float Speed => 1f / duration;

	/// <summary>
	/// Movement ends once MoveTowards lands exactly on targetT, which it does when the remaining
	/// gap is within one step.
	/// </summary>
	private bool IsMoving => t != targetT;

	/// <summary>
	/// Flattens the receivers of every activation point's triggers into one sequence.
	/// </summary>
	public override IEnumerable<IActivationNode> Receivers
	{
		get
		{
			for (int i = 0; i < activationPoints.Length; i++)
			{
				foreach (IActivationNode receiver in activationPoints[i].triggers.Receivers)
				{
					yield return receiver;
				}
			}
		}
	}

	private void Awake()
	{
		if (transformToMove == null)
		{
			transformToMove = base.transform.GetComponent<ControlledTransform>();
			if (transformToMove == null)
			{
				this.Error("No transform to move found. Either assign \"Transform To Move\" or add a ControlledTransform to this object.");
			}
		}
		targetT = 0f;
		t = targetT;
		// Both arrays are sized once from activationPoints and indexed in step with it, so the
		// number of points must stay fixed after Awake.
		targetReached = new bool[activationPoints.Length];
		activationCalled = new bool[activationPoints.Length];
	}

	protected override void Start()
	{
		base.Start();
		ActivatableManager.RegisterSender(this);
	}

	public override void Propagate()
	{
		for (int i = 0; i < activationPoints.Length; i++)
		{
			activationPoints[i].triggers.Propagate(this, targetReached[i], 0f);
		}
	}

	private static bool HasMode(BezierLineActivationMode a, BezierLineActivationMode b)
	{
		return (a & b) != 0;
	}

	private void Update()
	{
		Travel();
	}

	private void Travel()
	{
		if (IsMoving)
		{
			UpdateT();
			MoveTransform();
			if (SceneManager.Scene == SceneIdentifier.W03_L03)
			{
				UpdateVelocity();
				firstFrameAfterStopMoving = true;
				movingOnPlatformInW03_L03 = true;
			}
			if (facePath)
			{
				RotateTransform();
			}
		}
		else if (firstFrameAfterStopMoving)
		{
			firstFrameAfterStopMoving = false;
			movingOnPlatformInW03_L03 = false;
		}
	}

	private void UpdateT()
	{
		lastT = t;
		lastPosition = transformToMove.Position;
		// Example: duration 2 gives Speed 0.5, so a 0.02 s frame moves t 0.01 toward targetT.
		t = Mathf.MoveTowards(t, targetT, Time.deltaTime * Speed);
	}

	private void MoveTransform()
	{
		transformToMove.Position = GetPosition(t);
		InvokeTargets();
	}

	private void UpdateVelocity()
	{
		// velocity is this frame's displacement in world units, not a per-second rate, and it is
		// passed directly to the controller's Move.
		velocity = transformToMove.Position - lastPosition;
		if (PlayerManager.Controller.enabled)
		{
			PlayerManager.Controller.Move(velocity);
		}
	}

	private void ForcePosition(float t)
	{
		// Clamps to 0..1 and places the transform immediately. targetT is left as it was, so if it
		// differs, the next Update travels from the new t back toward it and fires activation
		// points on the way.
		t = Mathf.Clamp01(t);
		this.t = t;
		transformToMove.Position = GetPosition(t);
	}

	private void InvokeTargets()
	{
		for (int i = 0; i < activationPoints.Length; i++)
		{
			bool shouldActivate = false;
			// Backward points fire when heading to 0 and t has dropped to or below them. Forward
			// points fire when heading to 1 and t has reached them. With a point at 0.5 on a
			// forward run, it fires on the first frame t is at least 0.5.
			if (!activationCalled[i] && t <= activationPoints[i].targetT && targetT == 0f && HasMode(activationPoints[i].activationMode, BezierLineActivationMode.Back))
			{
				shouldActivate = true;
			}
			else if (!activationCalled[i] && t >= activationPoints[i].targetT && targetT == 1f && HasMode(activationPoints[i].activationMode, BezierLineActivationMode.Forward))
			{
				shouldActivate = true;
			}
			if (shouldActivate)
			{
				activationPoints[i].triggers.Invoke(this, true, 0f);
				targetReached[i] = true;
				activationCalled[i] = true;
			}
		}
	}

	private void ResetActivationCalledValues()
	{
		for (int i = 0; i < activationCalled.Length; i++)
		{
			activationCalled[i] = false;
		}
	}

	private void RotateTransform(bool force = false)
	{
		Vector3 direction = GetDirection(t);
		if (flipFaceForward)
		{
			direction = -direction;
		}
		// Skips a zero direction, which keeps the last rotation and never passes a zero vector to
		// LookRotation.
		if (direction != Vector3Utility.zero)
		{
			transformToMove.Rotation = Quaternion.LookRotation(direction);
		}
	}

	private Vector3 GetPosition(float t)
	{
		// The easing curve remaps t before the line is sampled by distance, so duration and curve
		// together set the speed profile along the path.
		return bezierLine.GetDistanceNormalizedPosition(curve.Get(t));
	}

	private Vector3 GetDirection(float t)
	{
		return bezierLine.GetDistanceNormalizedDirection(curve.Get(t));
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		PingParameterType parameterType = parameter.parameterType;
		// Only direction, bool and float parameters go on to the base handling; any other type is
		// logged.
		if (parameterType == PingParameterType.PlayDirection || parameterType == PingParameterType.Bool || parameterType == PingParameterType.Float)
		{
			base.Ping(sender, parameter, animationDelay, index);
		}
		else
		{
			LogWrongTypeError(parameter);
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch (parameter.parameterType)
		{
		case PingParameterType.PlayDirection:
			switch (parameter.playDirectionParameter)
			{
			case PlayDirection.Forward:
				targetT = 1f;
				ResetActivationCalledValues();
				break;
			case PlayDirection.Reverse:
				targetT = 0f;
				ResetActivationCalledValues();
				break;
			case PlayDirection.Stop:
				// Sets the target to the current t, which ends IsMoving without clearing the
				// activation flags.
				targetT = t;
				break;
			}
			break;
		case PingParameterType.Float:
			ResetActivationCalledValues();
			ForcePosition(parameter.floatParameter);
			break;
		case PingParameterType.Bool:
			flipFaceForward = parameter.boolParameter;
			break;
		default:
			LogWrongTypeError(parameter);
			break;
		}
	}

	public override void SetState(IReader reader)
	{
		byte value = reader.ReadByte();
		// Bit 0 tells whether targetT is stored as an edge value, and bit 1 picks 1 over 0. Bits 2
		// and 3 do the same for t. Only non-edge values carry a float.
		if (BooleanPacker.Get(value, 0))
		{
			targetT = (BooleanPacker.Get(value, 1) ? 1 : 0);
		}
		else
		{
			targetT = reader.ReadSingle();
		}
		if (BooleanPacker.Get(value, 2))
		{
			t = (BooleanPacker.Get(value, 3) ? 1 : 0);
		}
		else
		{
			t = reader.ReadSingle();
		}
		// Uses the t and targetT just read together with this instance's own facePath, so the
		// stream stays aligned only when facePath matches on both sides.
		if (IsMoving && facePath)
		{
			lastT = reader.ReadSingle();
		}
		reader.Read(targetReached);
		reader.Read(activationCalled);
		flipFaceForward = reader.ReadBoolean();
	}

	public override void GetState(IWriter writer)
	{
		byte value = 0;
		// Example: targetT 1 and t 0.4 set bits 0, 1 and 3, leave bit 2 clear, and write only t as
		// a float.
		bool targetTIsEdge = targetT == 0f || targetT == 1f;
		value = BooleanPacker.Set(value, 0, targetTIsEdge);
		value = BooleanPacker.Set(value, 1, targetT != 0f);
		bool tIsEdge = t == 0f || t == 1f;
		value = BooleanPacker.Set(value, 2, tIsEdge);
		value = BooleanPacker.Set(value, 3, t != 0f);
		writer.Write(value);
		if (!targetTIsEdge)
		{
			writer.Write(targetT);
		}
		if (!tIsEdge)
		{
			writer.Write(t);
		}
		if (IsMoving && facePath)
		{
			writer.Write(lastT);
		}
		writer.Write(targetReached);
		writer.Write(activationCalled);
		writer.Write(flipFaceForward);
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		for (int i = 0; i < activationPoints.Length; i++)
		{
			// Points with no activation mode are not drawn.
			if (activationPoints[i].activationMode != 0)
			{
				Gizmos.DrawSphere(GetPosition(activationPoints[i].targetT), 0.25f);
			}
		}
	}
}
