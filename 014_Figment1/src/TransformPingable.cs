/*
 * Animates a transform between an origin pose and a target pose as progress t goes from 0 to 1.
 * Awake snapshots both poses in the parent space of the moved transform. Pings set the goal
 * targetT, and FixedUpdate moves t toward it at 1/duration per second. Each step applies the
 * curve-interpolated pose through a ControlledTransform if one is present, otherwise through the
 * Rigidbody or the Transform. Arriving at either end fires that end's triggers, latches a flag for
 * Propagate and raises OnMovementChanged(false). GetState and SetState save the flags and t, and
 * must write and read them in the same order.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;
using System.Linq;

public sealed class TransformPingable : PingableStateBehaviour
{
	/// <summary>
	/// Pose snapshot; for the two endpoints, position and rotation are expressed in the parent
	/// space of the moved transform.
	/// </summary>
	private struct TransformInformation
	{
		public Vector3 position;

		public Quaternion rotation;

		public Vector3 scale;

		private TransformInformation(Vector3 position, Quaternion rotation, Vector3 scale) : this()
		{
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
		}

		/// <summary>
		/// Expresses the world pose of transform in targetSpace's frame, with scale as a per-axis
		/// ratio of lossy scales; for example, lossy (2,2,2) under (2,1,1) gives (1,2,2). A null
		/// targetSpace keeps the world values.
		/// </summary>
		public static TransformInformation CreateFromOtherSpace(Transform transform, Transform targetSpace)
		{
			Vector3 position;
			Quaternion rotation;
			Vector3 scale;
			if (targetSpace != null)
			{
				position = targetSpace.InverseTransformPoint(transform.position);
				rotation = Quaternion.Inverse(targetSpace.rotation) * transform.rotation;
				scale = new Vector3(transform.lossyScale.x / targetSpace.lossyScale.x, transform.lossyScale.y / targetSpace.lossyScale.y, transform.lossyScale.z / targetSpace.lossyScale.z);
			}
			else
			{
				position = transform.position;
				rotation = transform.rotation;
				scale = transform.lossyScale;
			}
			return new TransformInformation(position, rotation, scale);
		}

		public static TransformInformation CreateFromWorldSpace(Transform transform)
		{
			// A null transform yields the identity pose: zero position, identity rotation and unit
			// scale.
			if (transform == null)
			{
				return new TransformInformation(Vector3Utility.zero, QuaternionUtility.identity, Vector3Utility.one);
			}
			return new TransformInformation(transform.position, transform.rotation, transform.lossyScale);
		}

		public static TransformInformation CreateFromLocalSpace(Transform transform)
		{
			if (transform == null)
			{
				return new TransformInformation(Vector3Utility.zero, QuaternionUtility.identity, Vector3Utility.one);
			}
			return new TransformInformation(transform.localPosition, transform.localRotation, transform.localScale);
		}

		/// <summary>
		/// force selects the Warp methods instead of assigning LocalPosition and LocalRotation.
		/// Scale is written only when both properControlledTransformScaling and the scale bit are
		/// set.
		/// </summary>
		public void Set(ControlledTransform controlledTransform, bool force, bool properControlledTransformScaling, bool transformPosition, bool transformRotation, bool transformScale)
		{
			if (force)
			{
				if (transformPosition)
				{
					controlledTransform.WarpPositionLocal(position);
				}
				if (transformRotation)
				{
					controlledTransform.WarpRotationLocal(rotation);
				}
			}
			else
			{
				if (transformPosition)
				{
					controlledTransform.LocalPosition = position;
				}
				if (transformRotation)
				{
					controlledTransform.LocalRotation = rotation;
				}
			}
			if (properControlledTransformScaling && transformScale)
			{
				controlledTransform.LocalScale = scale;
			}
		}
		public void Set(Transform transform, Rigidbody rigidBody, bool force, bool transformPosition, bool transformRotation, bool transformScale)
		{
			// With a Rigidbody, the body is moved by the difference from the current local pose
			// rather than set directly. For example, localPosition (0,0,0) and position (0,1,0)
			// add (0,1,0) passed through TransformDirection. The rotation delta is applied on the
			// left of the body's rotation.
			if (rigidBody != null) {
				if (force) {
					if (transformPosition) {
						rigidBody.position += transform.TransformDirection(position - transform.localPosition);
					}
					if (transformRotation) {
						rigidBody.rotation = rotation * Quaternion.Inverse(transform.localRotation) * rigidBody.rotation;
					}
				} else {
					if (transformPosition) {
						rigidBody.position += transform.TransformDirection(position - transform.localPosition);
					}
					if (transformRotation) {
						rigidBody.rotation = rotation * Quaternion.Inverse(transform.localRotation) * rigidBody.rotation;
					}
				}
			} else {
				if (transformPosition)
				{
					transform.localPosition = position;
				}
				if (transformRotation)
				{
					transform.localRotation = rotation;
				}
			}
			// Scale is written to the Transform in both branches.
			if (transformScale) {
				transform.localScale = scale;
			}
		}

		/// <summary>
		/// Position, rotation and scale are each evaluated through the same curve at the same t.
		/// </summary>
		public static TransformInformation InterpolateTo(TransformInformation from, TransformInformation to, float t, ExtendedCurve interpolation)
		{
			return new TransformInformation
			{
				position = interpolation.Get(from.position, to.position, t),
				rotation = interpolation.Get(from.rotation, to.rotation, t),
				scale = interpolation.Get(from.scale, to.scale, t)
			};
		}
	}

	/// <summary>
	/// Bit mask; the default of all three flags is 7.
	/// </summary>
	[System.Flags]
	public enum TransformValues
	{
		Position = 1,
		Rotation = 2,
		Scale = 4
	}

	[Tooltip("The transform to modify (position, rotate, scale). If left empty, the transform of the component is used.")]
	public Transform transformToModify;

	[Tooltip("Transform with the position, rotation and scale to be used as origin when moving forward and as target when moving backwards. This transform will not be modified unless it is also the ''Transform To Modify''.")]
	public Transform originTransform;

	[Tooltip("Transform with the position, rotation and scale to be used as target when moving forward and as origin when moving backwards. This transform will not be modified unless it is also the ''Transform To Modify''.")]
	[FormerlySerializedAs("target")]
	public Transform targetTransform;

	[Tooltip("Duration in seconds for the transform to move from the origin to the target.")]
	public float durationForward;

	[Tooltip("Duration in seconds for the transform to move from the target back to the origin.")]
	public float durationBack;

	[Tooltip("Interpolation curve used when moving from origin to target.")]
	[FormerlySerializedAs("extendedCurveForward")]
	public ExtendedCurve interpolationForward;

	[Tooltip("Interpolation curve used when moving from target back to origin.")]
	[FormerlySerializedAs("extendedCurveBack")]
	public ExtendedCurve interpolationBack;

	[Tooltip("Mask determining which values should be copied from this transform to target.")]
	[EnumFlag]
	public TransformValues tramsfprValues = (TransformValues.Position | TransformValues.Rotation | TransformValues.Scale);

	[Tooltip("Scaling of ControlledTransforms will only happen if this is enabled")]
	public bool properControlledTransformScaling = false;

	[Tooltip("Targets to be invoked when the transform reaches the target.")]
	public BehaviourTriggerCollection onTargetReachedForward = new BehaviourTriggerCollection("On Target Reached Forward");

	[Tooltip("Targets to be invoked when the transform reaches the origin.")]
	public BehaviourTriggerCollection onTargetReachedBack = new BehaviourTriggerCollection("On Target Reached Back");

	private bool TransformPosition
	{
		get
		{
			return (tramsfprValues & TransformValues.Position) != 0;
		}
	}

	private bool TransformRotation
	{
		get
		{
			return (tramsfprValues & TransformValues.Rotation) != 0;
		}
	}

	private bool TransformScale
	{
		get
		{
			return (tramsfprValues & TransformValues.Scale) != 0;
		}
	}

	/// <summary>
	/// Endpoint poses captured in Awake; t of 0 means from and t of 1 means to.
	/// </summary>
	private TransformInformation from;

	private TransformInformation to;

	private float t;

	/// <summary>
	/// Goal for t: 0 or 1 while animating. After a Float ping it equals t and the component is
	/// disabled.
	/// </summary>
	private float targetT;

	/// <summary>
	/// Set to true on arrival at an end; reported by Propagate and saved with state.
	/// </summary>
	private bool forwardHasActivated;

	private bool backHasActivated;

	private Rigidbody cachedRigidBody;

	private ControlledTransform cachedControlledTransform;

    public event Action<bool> OnMovementChanged;

	private void Awake()
	{
		if (transformToModify == null)
		{
			transformToModify = CachedTransform;
		}
		if (originTransform == null)
		{
			// Without an origin, the starting pose of the moved transform serves as the origin.
			originTransform = transformToModify;
		}
		cachedRigidBody = transformToModify.GetComponent<Rigidbody>();
		cachedControlledTransform = transformToModify.GetComponent<ControlledTransform>();
		// The origin is read in local space when it shares the parent, otherwise it is turned into
		// the parent's space like the target, so both ends are comparable to localPosition.
		from = (originTransform.parent == transformToModify.parent) ? TransformInformation.CreateFromLocalSpace(originTransform) : TransformInformation.CreateFromOtherSpace(originTransform, transformToModify.parent);
		to = TransformInformation.CreateFromOtherSpace(targetTransform, transformToModify.parent);
		// Enabling lets FixedUpdate run once; with t and targetT both at 0, it then disables
		// itself.
		enabled = true;
	}

	protected override void Start()
	{
		base.Start();
		ActivatableManager.RegisterSender(this);
	}

	public override void Propagate()
	{
		onTargetReachedForward.Propagate(this, forwardHasActivated);
		onTargetReachedBack.Propagate(this, backHasActivated);
	}

	private void FixedUpdate()
	{
		// Once t has arrived, the component disables itself until a ping enables it again.
		if (t == targetT)
		{
			enabled = false;
		}
		else
		{
			// Example: durationForward 2 gives a speed of 0.5, so with a 0.02 s fixed step, t
			// grows by 0.01 per step. MoveTowards lands exactly on targetT, so the arrival test
			// below can use equality. A duration of 0 gives infinite speed and reaches the end in
			// one step.
			SetT(Mathf.MoveTowards(t, targetT, GetSpeed() * Time.deltaTime));
			if (t == targetT)
			{
				TargetReached(targetT == 1f);
			}
		}
	}

	private void TargetReached(bool forward)
	{
		BehaviourTriggerCollection behaviourTriggerCollection;
		if (forward)
		{
			behaviourTriggerCollection = onTargetReachedForward;
			forwardHasActivated = true;
		}
		else
		{
			behaviourTriggerCollection = onTargetReachedBack;
			backHasActivated = true;
		}
		behaviourTriggerCollection.Invoke(this, true);
		if (OnMovementChanged != null) {
			OnMovementChanged(false);
		}
	}

	private float GetSpeed()
	{
		// Any targetT other than 1 uses the backward duration.
		if (targetT != 1f)
		{
			return 1f / durationBack;
		}
		return 1f / durationForward;
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		// Only None, PlayDirection and Float are accepted; other types are logged and not
		// forwarded.
		switch (parameter.parameterType)
		{
		case PingParameterType.None:
		case PingParameterType.PlayDirection:
		case PingParameterType.Float:
			base.Ping(sender, parameter, animationDelay, index);
			break;
		default:
			LogWrongTypeError(parameter);
			break;
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		bool invokedEvent = false;
		switch (parameter.parameterType)
		{
		case PingParameterType.None:
			// Toggle: from 0, go to 1; from anything else, including a fractional value left by a
			// Float ping, go to 0.
			targetT = ((targetT == 0f) ? 1 : 0);
			enabled = true;
			break;
		case PingParameterType.PlayDirection:
			switch (parameter.playDirectionParameter)
			{
			case PlayDirection.Reverse:
				targetT = 0f;
				enabled = true;
				break;
			case PlayDirection.Stop:
				// Stop freezes t where it is without changing targetT.
				enabled = false;
				break;
			default:
				targetT = 1f;
				enabled = true;
				break;
			}
			break;
		case PingParameterType.Float:
		{
			float oldT = t;
			// Jumps immediately. SetT runs before targetT is updated, so the curve is chosen by
			// the previous direction.
			SetT(Mathf.Clamp01(parameter.floatParameter));
			targetT = t;
			enabled = false;
			// Triggers fire only when the jump changed t and landed on an end. For example, t of
			// 0.3 and a ping of 1.5 clamp to 1 and fire forward, while pinging 1 when already at 1
			// fires nothing.
			if (oldT != t && (t == 0f || t == 1f))
			{
				TargetReached(t == 1f);
				invokedEvent = true;
			}
			break;
		}
		default:
			LogWrongTypeError(parameter);
			break;
		}

		// TargetReached has already reported false, so this step is skipped when it ran.
		if (!invokedEvent && OnMovementChanged != null) {
			if (enabled && t != targetT) {
				OnMovementChanged(true);
			} else {
				OnMovementChanged(false);
			}
		}
	}

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers
    {
        get
        {
			// Back receivers are listed before forward receivers.
			return onTargetReachedBack.Receivers.Concat(onTargetReachedForward.Receivers);
        }
    }

    public override void SetState(IReader reader)
	{
        BooleanReader boolReader = new BooleanReader(reader);
        bool active = boolReader.Read();
        // targetT is stored as one bit, so a fractional value from a Float ping comes back as 1.
        targetT = boolReader.Read() ? 1 : 0;
        forwardHasActivated = boolReader.Read();
        backHasActivated = boolReader.Read();

        // An end takes one bit; any value in between is a raw float read after the bit block,
        // matching GetState.
        if (boolReader.Read()) {
            t = boolReader.Read() ? 1 : 0;
        } else {
            t = reader.ReadSingle();
        }
        // The pose is reapplied with force only when there is no ControlledTransform.
        if (cachedControlledTransform == null) {
            SetT(t, true);
        }
        enabled = active;
	}

	public override void GetState(IWriter writer)
    {
        BooleanWriter boolWriter = new BooleanWriter(writer);
        boolWriter.Write(enabled);
        boolWriter.Write(targetT != 0.0f);
        boolWriter.Write(forwardHasActivated);
        boolWriter.Write(backHasActivated);

        // Ends are stored as a bit to avoid writing a float; otherwise the float follows only
        // after the bit writer is closed.
        bool atAnEnd = (t == 0.0f || t == 1.0f);
        boolWriter.Write(atAnEnd);
        if (atAnEnd) {
            boolWriter.Write(t != 0.0f);
        }
        boolWriter.Close();

        if (!atAnEnd) {
            writer.Write(t);
        }
    }

	private void SetT(float newT, bool force = false)
	{
		t = newT;
		if (cachedControlledTransform != null) {
			// The forward curve is used only while heading to 1; the backward curve is used
			// otherwise.
			TransformInformation.InterpolateTo(from, to, newT, (targetT == 1f) ? interpolationForward : interpolationBack).Set(cachedControlledTransform, force, properControlledTransformScaling, TransformPosition, TransformRotation, TransformScale);
		} else {
			TransformInformation.InterpolateTo(from, to, newT, (targetT == 1f) ? interpolationForward : interpolationBack).Set(transformToModify, cachedRigidBody, force, TransformPosition, TransformRotation, TransformScale);
		}
	}
}
