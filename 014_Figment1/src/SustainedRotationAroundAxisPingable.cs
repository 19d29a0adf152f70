/*
 * Spins a ControlledTransform continuously around a chosen axis, easing the actual speed toward a
 * target speed. Float pings set rotationSpeed. Each Update or FixedUpdate, chosen from the
 * animator update mode, first steps currentRotationSpeed toward that target by
 * rotationAcceleration and then rotates by the current speed times the delta time. The inspector
 * speed captured in Awake is a reference value: GetState and SetState use a one-byte header to
 * skip floats that equal zero, that value, or each other.
 */
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class SustainedRotationAroundAxisPingable : PingableStateBehaviour
{
	[Tooltip("The controlled transform to rotate.")]
	public ControlledTransform controlledTransform;

	[Tooltip("The local axis to rotate around.")]
	public Axis axis;

	[Tooltip("The rotation acceleration in degrees per second per second.")]
	public float rotationAcceleration = float.PositiveInfinity;

	[Tooltip("The rotation speed in degrees per second.")]
	public float rotationSpeed;
	/// <summary>
	/// Inspector speed captured in Awake; state saving encodes it with a flag instead of a float.
	/// </summary>
	private float baseRotationSpeed;
	/// <summary>
	/// Speed actually used for rotating; it trails rotationSpeed by at most rotationAcceleration
	/// per second.
	/// </summary>
	private float currentRotationSpeed;

	[Tooltip("The update mode of the rotation.")]
	public AnimatorUpdateMode time;

	Vector3 Axis
	{
		get
		{
			// X maps to Vector3Utility.left; unlisted values fall through to forward.
			switch(axis)
			{
				case global::Axis.XAxis:
					return Vector3Utility.left;
				case global::Axis.YAxis:
					return Vector3Utility.up;
				default:
				case global::Axis.ZAxis:
					return Vector3Utility.forward;
			}
		}
	}

	void Awake()
	{
		baseRotationSpeed = rotationSpeed;
		currentRotationSpeed = rotationSpeed;
	}

	/// <summary>
	/// Editor reset hook that fills the transform reference from the same GameObject when it is
	/// unset.
	/// </summary>
	void Reset()
	{
		if(controlledTransform == null)
			controlledTransform = GetComponent<ControlledTransform>();
	}

	void Update()
	{
		// Only one of the two loops does work for a given mode, so the speed is never stepped
		// twice per frame.
		if(!time.ToUpdateMode().UseUpdate())
			return;
		
		UpdateRotationSpeed();
		
		Rotate();
	}

	void FixedUpdate()
	{
		if(!time.ToUpdateMode().UseFixedUpdate())
			return;

		// The accelerated speed is stepped before each rotation.
		UpdateRotationSpeed();
		
		Rotate();
	}

	void UpdateRotationSpeed()
	{
		currentRotationSpeed = currentRotationSpeed.MoveTowards(rotationSpeed, rotationAcceleration, time.ToUpdateMode());
	}

	void Rotate()
	{
		// Rotation uses the accelerated speed, not the target speed directly.
		var angle = currentRotationSpeed * time.ToUpdateMode().GetDeltaTime();
		controlledTransform.Rotation = Quaternion.AngleAxis(angle, Axis) * controlledTransform.Rotation;
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		if(parameter.parameterType != PingParameterType.Float)
		{
			LogWrongTypeError(parameter);
			return;
		}

		base.Ping(sender, parameter, animationDelay, index);
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if(parameter.parameterType != PingParameterType.Float)
		{
			LogWrongTypeError(parameter);
			return;
		}
		
		// Only the target changes here; the rotation reaches it gradually through
		// UpdateRotationSpeed.
		rotationSpeed = parameter.floatParameter;
	}

	public override void SetState(IReader reader)
	{
		var packedData = reader.ReadByte();

		// Bit 0 means the target speed was zero or the base speed, with bit 1 choosing which. Bit
		// 2 means the current speed equalled the target. The floats follow in the same order
		// GetState writes them.
		if(packedData.Get(0))
		{
			rotationSpeed = packedData.Get(1) ? baseRotationSpeed : 0f;
		}
		else
		{
			rotationSpeed = reader.ReadSingle();
		}

		if(packedData.Get(2))
		{
			currentRotationSpeed = rotationSpeed;
		}
		else
		{
			currentRotationSpeed = reader.ReadSingle();
		}
	}

	public override void GetState(IWriter writer)
	{
		var packedData = (byte)0;
		// Example: a base of 90, a target of 90 and a current speed of 45 set bits 0 and 1 and
		// clear bit 2, so only 45 is written after the header.
		var isZeroOrBaseRotationSpeed = rotationSpeed == 0f || rotationSpeed == baseRotationSpeed;
		packedData = packedData.Set(0, isZeroOrBaseRotationSpeed);
		var isBaseRotationSpeed = rotationSpeed == baseRotationSpeed;
		packedData = packedData.Set(1, isBaseRotationSpeed);
		var hasCorrectRotationSpeed = currentRotationSpeed == rotationSpeed;
		packedData = packedData.Set(2, hasCorrectRotationSpeed);
		writer.Write(packedData);

		if(!isZeroOrBaseRotationSpeed)
		{
			writer.Write(rotationSpeed);
		}
		
		if(!hasCorrectRotationSpeed)
		{
			writer.Write(currentRotationSpeed);
		}
	}
}
