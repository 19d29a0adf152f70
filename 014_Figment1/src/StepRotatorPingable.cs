/*
 * Rotates a ControlledTransform in steps between the angles of the steps array and fires each
 * step's triggers when its angle is reached. Pings change targetIndex. Each Update or FixedUpdate,
 * chosen by updateMode, moves the stored rotation toward the target step's angle, at speed degrees
 * per second or smoothed when smoothTime is positive. The rotation is applied around axis on top
 * of the rotation cached in Awake. Once the angle is within half a degree, index catches up to
 * targetIndex, the triggers run, and rotation stops until the next ping. Indices, rotation and,
 * with smoothing, velocity are saved and restored.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix;

public sealed class StepRotatorPingable : PingableStateBehaviour
{
	[Serializable]
	public class Step : IComparable<Step>
	{
		public float angle;
		public BehaviourTriggerCollection triggers = new BehaviourTriggerCollection("Angle Reached");

		/// <summary>
		/// Orders steps by ascending angle; Awake relies on this to sort the array.
		/// </summary>
		public int CompareTo(Step other)
		{
			return this.angle.CompareTo(other.angle);
		}
	}
	
	#region Constants

	const float ANGLE_360 = 360f;

	#endregion


	#region Script members

	[Tooltip("Transform which will be rotated. Defaults to 'this' transform if left null.")]
	[Header("General")]
	public ControlledTransform target;

	#endregion


	#region Rotation members
	[Tooltip("Rotation direction. Clockwise is positive axis rotation - counter clockwise is negative.")]
	public RotationDirection direction = RotationDirection.Clockwise;

	[Tooltip("Rotation speed in degrees per second.")]
	public float speed = 180f;

	[Tooltip("Update mode of rotation. Set to 'Physics' if movement interacts with physics.")]
	[Header("Rotation")]
	public UpdateMode updateMode;

	Clock UpdateClock => CoreMigrationUtility.UpdateModeToClock(updateMode);
	
	[Tooltip("Axis the object will move around (is normalized on awake).")]
	public Vector3 axis = Vector3Utility.up;

	[Tooltip("Rotation space. Determines if object is rotated in local or world space.")]
	public Space space;
	
	[Tooltip("Approximately the time required to reach target. Used for easing start and stop. Disabled if <= 0.")]
	public float smoothTime;

	#endregion

	
	#region Step members
	[Header("Events")]
	public Step[] steps = new Step[1];
	#endregion


	// Base rotation.
	Quaternion baseRotation;

	// State data.
	int index, targetIndex;
	/// <summary>
	/// rotation is the angle in degrees applied on top of baseRotation; velocity is the SmoothDamp
	/// state and is used only when smoothing is enabled.
	/// </summary>
	float rotation, velocity;

	#region Implementations
	/// <summary>
	/// Yields the receivers of every non-null step's triggers in array order, and yields nothing
	/// when steps is null.
	/// </summary>
	public override IEnumerable<IActivationNode> Receivers
	{
		get
		{
			if(steps == null)
			{
				yield break;
			}

			for(var i = 0; i < steps.Length; i++)
			{
				if(steps[i] == null)
				{
					continue;
				}

				foreach(var receiver in steps[i].triggers.Receivers)
				{
					yield return receiver;
				}
			}
		}
	}
	#endregion

	#region Helpers

	bool IsRotating => index != targetIndex;
	bool UseSmoothing => smoothTime > 0f;
	#endregion

	void Awake()
	{
		// Make sure axis is normalized.
		axis.Normalize();

		// Sort steps to make sure it's not necessary to do so later.
		Array.Sort(steps);

		// Cache the base rotation.
		baseRotation = space == Space.Self ? target.LocalRotation : target.Rotation;

		// Zero means the pose captured in baseRotation; every later angle is relative to it.
		rotation = 0f;
	}
	
	protected override void Start()
	{
		base.Start();
		ActivatableManager.RegisterSender(this);
	}

	public override void Propagate()
	{
		base.Propagate();

		for(var i = 0; i < steps.Length; i++)
		{
			// Only the step at the current index propagates as active; all others propagate as
			// inactive.
			steps[i].triggers.Propagate(this, i == index);
		}
	}

	void UpdateTargets()
	{

		for(var i = 0; i < steps.Length; i++)
		{
			steps[i].triggers.Invoke(this, i == index);
		}
	}

	void FixedUpdate()
	{
		if(UpdateClock.UseFixedUpdate())
		{
			UpdateRotation();
		}
	}

	void Update()
	{
		if(UpdateClock.UseUpdate())
		{
			UpdateRotation();
		}
	}

	void UpdateRotation()
	{
		// Adds 360 times the direction's integer value before taking the remainder, so the target
		// lies on the chosen side of the current angle. For example, with (int)direction equal to
		// 1, rotation 350 and step angle 10: (10 - 350 + 360) % 360 = 20, so the target is 370.
		var targetRotation = rotation + (steps[targetIndex].angle - rotation + (ANGLE_360 * (int)direction)) % ANGLE_360;
		// Wrapped into [0, 360), so 370 becomes 10. The AngleApprox check then compares it with
		// the unwrapped target: 10 against 370 gives a distance of 0.
		var currentRotation = Mod(GetMoveTowardsRotation(targetRotation), ANGLE_360);

		// Make sure the rotation has completed before handling triggers.
		if(index != targetIndex)
		{
			// We want to add a little leeway to the truncation. Otherwise, it takes a lot of iterations to finish rotating
			// since using this method of moving towards a specific value leads to a lot of fractions.
			// We use a precision of 1 / 2 since even if targetRotation is wrong by a half degree, it's still imperceptible.
			if(AngleApprox(currentRotation, targetRotation))
			{
				// The step is set before the final angle is applied, so its triggers run in the
				// same call that snaps to the target and clears velocity.
				SetStep(targetIndex);
				currentRotation = targetRotation;
				velocity = 0f;
			}

			SetRotation(currentRotation);
		}
	}

	float GetMoveTowardsRotation(float rotationTarget)
	{
		// A NaN or infinite smoothTime falls back to constant-speed movement.
		if(IsFinite(smoothTime) && smoothTime > 0f)
		{
			return rotation.SmoothDamp(rotationTarget, ref velocity, smoothTime, speed, UpdateClock.GetDeltaTime());
		}
		return rotation.MoveTowards(rotationTarget, speed, UpdateClock);
	}

	bool IsFinite(float value)
	{
		return !float.IsInfinity(value) && !float.IsNaN(value);
	}

	float Mod(float a, float n)
	{
		// C# % keeps the sign of a, so adding n and taking the remainder again maps negatives into
		// [0, n): Mod(-10, 360) = 350.
		return (a % n + n) % n;
	}

	static float AngleDistance(float a, float b) => (b - a + 180f) % ANGLE_360 - 180f;
	/// <summary>
	/// Accepts a difference of up to half a degree; the remainder by 360 removes whole turns while
	/// b - a + 180 is non-negative.
	/// </summary>
	static bool AngleApprox(float a, float b) => Mathf.Abs(AngleDistance(a, b)) <= 0.5f;

	void SetStep(int index)
	{
		this.index = index;
		UpdateTargets();
	}

	void SetRotation(float rotation)
	{
		if(space == Space.Self)
		{
			// The rotation about axis is multiplied in front of baseRotation, so each angle is
			// measured from the pose cached in Awake rather than added to the current one.
			target.LocalRotation = Quaternion.AngleAxis(rotation, axis) * baseRotation;
		}
		else
		{
			target.Rotation = Quaternion.AngleAxis(rotation, axis) * baseRotation;
		}

		this.rotation = rotation;
	}

	public override void GetState(IWriter writer)
	{
		// Indices are written as signed bytes. Velocity is written only while smoothing is on, and
		// SetState reads under the same condition, so smoothTime must match between save and load
		// for the stream to line up.
		writer.WriteSByte(index);
		writer.WriteSByte(targetIndex);

		if(UseSmoothing)
		{
			writer.Write(velocity);
		}
		writer.Write(rotation);
	}

	public override void SetState(IReader reader)
	{
		index = reader.ReadSByte();
		targetIndex = reader.ReadSByte();

		if(UseSmoothing)
		{
			velocity = reader.ReadSingle();
		}
		// Goes through SetRotation so the restored angle is applied to the transform at once.
		SetRotation(reader.ReadSingle());
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch(parameter.parameterType)
		{
			case PingParameterType.None:
			case PingParameterType.Int:
				base.Ping(sender, parameter, animationDelay, index);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	// Sets target position by pinging.
	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch(parameter.parameterType)
		{
			case PingParameterType.None:
				// Increment target position if rotator is rotatable.
				if(steps.Length > 0)
				{
					// Adding steps.Length keeps the sum non-negative before the remainder, so
					// stepping backward wraps. For example, with 4 steps, targetIndex 0 and a
					// direction value of -1: (0 - 1 + 4) % 4 = 3.
					this.targetIndex = (this.targetIndex + (int)direction + steps.Length) % steps.Length;
				}
				break;
			case PingParameterType.Int:
				// Out-of-range indices are clamped to the first or last step instead of wrapping.
				this.targetIndex = Mathf.Clamp(parameter.intParameter, 0, steps.Length - 1);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}
}
