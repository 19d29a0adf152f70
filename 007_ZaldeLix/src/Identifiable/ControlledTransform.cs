/*
 * Component that moves and rotates an object through its assigned rigidbody when there is one, and
 * through the transform otherwise. It can apply an animator's root-motion deltas to the object. It
 * saves and restores local position, rotation, scale and rigidbody constraints as differences from
 * the values captured in Awake. Child and parent change events are served by forwarder components
 * that are added on the first subscription and destroyed when the last subscriber leaves.
 */
using System;
using System.Text;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.State;

namespace ZaldeLix.Identifiable
{
	public class ControlledTransform : StateBehaviour, IControlledTransform
	{
		[Tooltip("If set, the rigidbody the Controlled Transform will affect.")]
		public Rigidbody rigidbody;

		[Tooltip("If set, the animator will influence (move, rotate) this transform according to the mask \"Animator Influence\".")]
		public ControlledAnimator controlledAnimator;
		
		[Tooltip("Enum deciding which parts of the transform the animator should control.")]
		[Optional("controlledAnimator")]
		public AnimatorTransformType animatorInfluence;

		public bool allowRigidbodyInterpolation;

		/// <summary>
		/// Stays null until the first subscription, so the forwarder component only exists while
		/// someone listens.
		/// </summary>
		protected ZaldeLix.Utility.OnTransformChildrenChangedEventForwarder onTransformChildrenChangedEventForwarder;
		protected ZaldeLix.Utility.OnTransformParentChangedEventForwarder onTransformParentChangedEventForwarder;

		protected virtual ZaldeLix.Utility.OnTransformChildrenChangedEventForwarder OnTransformChildrenChangedEventForwarder
		{
			get
			{
				if (onTransformChildrenChangedEventForwarder == null)
				{
					onTransformChildrenChangedEventForwarder = gameObject.AddComponent<ZaldeLix.Utility.OnTransformChildrenChangedEventForwarder>();
				}
				return onTransformChildrenChangedEventForwarder;
			}
		}

		protected virtual ZaldeLix.Utility.OnTransformParentChangedEventForwarder OnTransformParentChangedEventForwarder
		{
			get
			{
				if (onTransformParentChangedEventForwarder == null)
				{
					onTransformParentChangedEventForwarder = gameObject.AddComponent<ZaldeLix.Utility.OnTransformParentChangedEventForwarder>();
				}
				return onTransformParentChangedEventForwarder;
			}
		}

		public event Action<Transform> OnTransformChildrenChanged
		{
			add
			{
				OnTransformChildrenChangedEventForwarder.TransformChildrenChanged += value;
			}
			remove
			{
				// Checks the field rather than the property, so removing a handler never creates a
				// forwarder just to unsubscribe from it.
				if (onTransformChildrenChangedEventForwarder != null)
				{
					OnTransformChildrenChangedEventForwarder.TransformChildrenChanged -= value;
					if (OnTransformChildrenChangedEventForwarder.SubscriberCount < 1)
					{
						// Once the count drops below one, the forwarder is destroyed and the field
						// cleared, so the next add creates a fresh one.
						Destroy(OnTransformChildrenChangedEventForwarder);
						onTransformChildrenChangedEventForwarder = null;
					}
				}
			}
		}

		public event Action<Transform> OnTransformParentChanged
		{
			add
			{
				OnTransformParentChangedEventForwarder.TransformParentChanged += value;
			}
			remove
			{
				if (onTransformParentChangedEventForwarder != null)
				{
					OnTransformParentChangedEventForwarder.TransformParentChanged -= value;
					if (OnTransformParentChangedEventForwarder.SubscriberCount < 1)
					{
						Destroy(OnTransformParentChangedEventForwarder);
						onTransformParentChangedEventForwarder = null;
					}
				}
			}
		}

		private RectTransform rectTransform;
		/// <summary>
		/// Caches the cast of the transform; on a plain Transform the cast yields null, so the
		/// cache stays empty and the cast is retried on every read. The setter replaces whatever
		/// was cached.
		/// </summary>
		public RectTransform RectTransform
		{
			get
			{
				if (rectTransform == null)
				{
					rectTransform = transform as RectTransform;
				}
				return rectTransform;
			}
			set
			{
				rectTransform = value;
			}
		}
		
		/// <summary>
		/// Reads return the rigidbody; writes go through SetControlledObject, so a value that is
		/// not a Rigidbody is ignored and the result is discarded.
		/// </summary>
		public object ControlledObject
		{
			get
			{
				return rigidbody;
			}
			set
			{
				SetControlledObject(value);
			}
		}

		[InvokableVariable(VariableAccess.ReadWrite, "Forward Vector", "The forward (facing) direction of the transform. If this object has rigidbody and collider, setting this value will respect collisions. To \"teleport\" the rotation through colliders, use \"Warp Rotation\"")]
		public Vector3 Forward
		{
			get
			{
				return transform.forward;
			}
			set
			{
				// Uses LookRotation's default up direction and writes through Rotation, so the
				// rigidbody and interpolation rules apply.
				Rotation = Quaternion.LookRotation(value);
			}
		}
		

		[InvokableVariable(VariableAccess.ReadWrite, "Local Position", "Position of the transform relative to the parent transform. If this object has rigidbody and collider, setting this value will respect collisions. To \"teleport\" the position through colliders, use \"Warp Position Local\"")]
		public Vector3 LocalPosition
		{
			get
			{
				return transform.localPosition;
			}
			set
			{
				// Converts the parent-relative value with ParentTransformPoint and hands the world
				// result to Position, so it follows the same rigidbody path.
				Position = transform.ParentTransformPoint(value);
			}
		}
		
		[InvokableVariable(VariableAccess.Read, "Local Scale", "The scale of this transform relative to the parent")]
		public Vector3 LocalScale
		{
			get
			{
				return transform.localScale;
			}
			set
			{
				// Writes the transform directly; scale never goes through the rigidbody.
				transform.localScale = value;
			}
		}

		[InvokableVariable(VariableAccess.ReadWrite, "Local Rotation", "Rotation of the transform relative to the parent transform. If this object has rigidbody and collider, setting this value will respect collisions. To \"teleport\" the rotation through colliders, use \"Warp Rotation Local\"")]
		public Quaternion LocalRotation
		{
			get
			{
				return transform.localRotation;
			}
			set
			{
				Rotation = transform.ParentTransformRotation(value);
			}
		}

		public Rigidbody Rigidbody
		{
			get
			{
				return rigidbody;
			}
		}

		/// <summary>
		/// Needs a rigidbody to be assigned; there is no fallback to the transform here.
		/// </summary>
		public RigidbodyConstraints Constraints
		{
			get
			{
				return rigidbody.constraints;
			}
			set
			{
				rigidbody.constraints = value;
			}
		}
		
		[InvokableVariable(VariableAccess.ReadWrite, "Position", "Position of the transform in world space. Use this for moving the transform. If this object has rigidbody and collider, setting this value will respect collisions. To \"teleport\" the position through colliders, use \"Warp Position\"")]
		public Vector3 Position
		{
			get
			{
				if (rigidbody != null)
				{
					// Reads the rigidbody's own pose, which the physics engine may not yet have
					// copied back to the transform.
					return rigidbody.position;
				}
				else
				{
					return transform.position;
				}
			}
			set
			{
				if (rigidbody != null)
				{
					// MovePosition makes the body travel to the target in the next physics step,
					// where interpolation and collisions are honoured; plain assignment places it
					// there at once.
					if (allowRigidbodyInterpolation)
					{
						rigidbody.MovePosition(value);
					}
					else
					{
						rigidbody.position = value;
					}
				}
				else
				{
					transform.position = value;
				}
			}
		}

		[InvokableVariable(VariableAccess.ReadWrite, "Rotation", "Rotation of the transform in world space. Use this for rotating the transform. If this object has rigidbody and collider, setting this value will respect collisions. To \"teleport\" the rotation through colliders, use \"Warp Rotation\"")]
		public Quaternion Rotation
		{
			get
			{
				if (rigidbody != null)
				{
					return rigidbody.rotation;
				}
				else
				{
					return transform.rotation;
				}
			}
			set
			{
				if (rigidbody != null)
				{
					if (allowRigidbodyInterpolation)
					{
						rigidbody.MoveRotation(value);
					}
					else
					{
						rigidbody.rotation = value;
					}
				}
				else
				{
					transform.rotation = value;
				}
			}
		}

		/// <summary>
		/// Flag bits: PositionAndRotation is 1|2, so HandleAnimatorMove applies both deltas for it.
		/// </summary>
		[Flags]
		public enum AnimatorTransformType
		{
			Position = 1,
			Rotation = 2,
			PositionAndRotation = 3,
		}

		private void Reset()
		{
			rigidbody = GetComponent<Rigidbody>();
			controlledAnimator = null;
			// Zero clears both flag bits, so a newly added component takes no animator motion.
			animatorInfluence = 0;
		}

		private void OnValidate()
		{
			animatorInfluence = animatorInfluence.GetNearestValid();
		}

		/// <summary>
		/// Baseline local values captured in Awake; GetState writes only what differs from them,
		/// and SetState restores them for anything not written. Constraints keep their default
		/// value when no rigidbody is set at Awake.
		/// </summary>
		RigidbodyConstraints initialConstraints;
		Vector3 initialPosition;
		Quaternion initialRotation;
		Vector3 initialScale;
		private void Awake()
		{
			initialPosition = transform.localPosition;
			initialRotation = transform.localRotation;
			initialScale = transform.localScale;
			
			if(rigidbody != null)
			{
				initialConstraints = rigidbody.constraints;
			}
		}

		protected override void Start()
		{
			base.Start();

			// Only subscribes if the animator is assigned by Start; one assigned later is never
			// hooked up.
			if (controlledAnimator != null)
			{
				controlledAnimator.OnAnimatorMove += HandleAnimatorMove;
			}
		}

		/// <summary>
		/// Tests each flag bit. For animatorInfluence 2, 2&amp;1 is 0 so position is skipped, and
		/// 2&amp;2 is nonzero so the rotation delta is applied. Both writes go through the Position
		/// and Rotation setters, so the rigidbody and interpolation rules apply. Multiplying the
		/// delta on the right applies it in the object's own frame.
		/// </summary>
		private void HandleAnimatorMove(GameObject gameObject)
		{
			if ((animatorInfluence & AnimatorTransformType.Position) != 0)
			{
				Position += controlledAnimator.DeltaPosition;
			}

			if ((animatorInfluence & AnimatorTransformType.Rotation) != 0)
			{
				Rotation = Rotation * controlledAnimator.DeltaRotation;
			}
		}

		public void WarpPositionLocal(Vector3 position)
		{
			// Converts with the forward point transform, like LocalPosition.
			WarpPosition(transform.ParentTransformPoint(position));
		}

		public void WarpRotationLocal(Quaternion rotation)
		{
			WarpRotation(transform.ParentTransformRotation(rotation));
		}

		/// <summary>
		/// Always assigns directly, ignoring allowRigidbodyInterpolation, so the object jumps to
		/// the target instead of travelling there.
		/// </summary>
		public void WarpPosition(Vector3 position)
		{
			if (rigidbody != null)
			{
				rigidbody.position = position;
			}
			else
			{
				transform.position = position;
			}
		}

		public void WarpRotation(Quaternion rotation)
		{
			if (rigidbody != null)
			{
				rigidbody.rotation = rotation;
			}
			else
			{
				transform.rotation = rotation;
			}
		}

		public void WarpForward(Vector3 forward)
		{
			WarpForward(forward, Vector3Utility.up);
		}

		public void WarpForward(Vector3 forward, Vector3 upwards)
		{
			WarpRotation(Quaternion.LookRotation(forward, upwards));
		}

		public void RotateAroundAxis(Axis axis, float deltaDegrees)
		{
			// Left-multiplying rotates about a world-space direction. For example, 90 degrees
			// about world up turns a forward of (0,0,1) into (1,0,0).
			Rotation = Quaternion.AngleAxis(deltaDegrees, GetVector3Axis(axis)) * Rotation;
		}

		Vector3 GetVector3Axis(Axis axis)
		{
			// For a Self-space axis, the axis vector is rotated by the parent's rotation; any
			// other axis is used as it is.
			if (axis.GetSpace() == Space.Self)
			{
				return transform.ParentRotation() * axis.GetVector();
			}
			else
			{
				return axis.GetVector();
			}
		}

		public Quaternion GetRotation(Space space)
		{
			switch(space)
			{
				case Space.World:
					return Rotation;
				case Space.Self:
					return LocalRotation;
				default:
					// Only reached for values outside World and Self, such as a cast integer.
					return QuaternionUtility.identity;
			}
		}

		/// <summary>
		/// Includes the animator's own checks and requires the rigidbody to sit on this same
		/// transform. Without a rigidbody, it warns if any collider is found on this object or its
		/// children, inactive ones included.
		/// </summary>
		public override StringBuilder ErrorCheck(StringBuilder builder)
		{
			if (controlledAnimator != null)
			{
				builder = builder.AddToBuilder(controlledAnimator);
			}
			if (rigidbody != null)
			{
				if (rigidbody.transform != transform)
				{
					builder = builder.AddToBuilderFormat("Rigidbody is not attached to the transform");
				}
			}
			else
			{
				// At least tell the user that he may want to have a rigidbody if there's a collider in a child object
				if (GetComponentInChildren<Collider>(true) != null)
				{
					builder = builder.AddToBuilderFormat("Expected Rigidbody, no Collider/child Colliders or no ControlledTransform");
				}
			}
			return builder;
		}

		/// <summary>
		/// Null clears the rigidbody and succeeds. A Rigidbody replaces the current one. Anything
		/// else leaves the current one unchanged and returns false.
		/// </summary>
		public bool SetControlledObject(object controlledObject)
		{
			if (controlledObject == null)
			{
				rigidbody = null;
				return true;
			}

			Rigidbody newRigidbody = controlledObject as Rigidbody;

			if (newRigidbody != null)
			{
				rigidbody = newRigidbody;
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Must read fields in the same order GetState writes them: the flag byte, then position,
		/// rotation, scale and constraints, each only if its bit is set. Fields that were not
		/// written fall back to the Awake values. The constraints byte is read only when a
		/// rigidbody is assigned, so both sides need the same rigidbody presence for the stream to
		/// line up.
		/// </summary>
		public override void SetState(IReader reader)
		{
			byte changedFlags = reader.ReadByte();
			bool positionChanged = BooleanPacker.Get(changedFlags, 0);
			bool rotationChanged = BooleanPacker.Get(changedFlags, 1);
			bool scaleChanged = BooleanPacker.Get(changedFlags, 2);
			bool constraintsChanged = BooleanPacker.Get(changedFlags, 3);

			if (positionChanged)
			{
				transform.localPosition = reader.ReadVector3();
			}
			else
			{
				transform.localPosition = initialPosition;
			}


			if (rotationChanged)
			{
				transform.localRotation = reader.ReadQuaternion();
			}
			else
			{
				transform.localRotation = initialRotation;
			}

			if (scaleChanged)
			{
				transform.localScale = reader.ReadVector3();
			}
			else
			{
				transform.localScale = initialScale;
			}

			if (rigidbody != null)
			{
				if (constraintsChanged)
				{
					// The byte cast holds every constraint combination, since FreezeAll is 126.
					rigidbody.constraints = (RigidbodyConstraints)reader.ReadByte();

				}
				else
				{
					rigidbody.constraints = initialConstraints;
				}
			}
		}
		
		
		/// <summary>
		/// Unity's != on vectors and quaternions is approximate, so tiny drifts count as unchanged.
		/// Example: if only rotation moved, the flag byte is 2 and a single quaternion follows it.
		/// </summary>
		public override void GetState(IWriter writer)
		{
			bool positionChanged = transform.localPosition != initialPosition;
			bool rotationChanged = transform.localRotation != initialRotation;
			bool scaleChanged = transform.localScale != initialScale;
			
			bool constraintsChanged = false;
			if (rigidbody != null)
			{
				constraintsChanged = rigidbody.constraints != initialConstraints;
			}

			byte changedFlags = 0;
			changedFlags = BooleanPacker.Set(changedFlags, 0, positionChanged);
			changedFlags = BooleanPacker.Set(changedFlags, 1, rotationChanged);
			changedFlags = BooleanPacker.Set(changedFlags, 2, scaleChanged);
			changedFlags = BooleanPacker.Set(changedFlags, 3, constraintsChanged);
			writer.Write(changedFlags);

			if (positionChanged)
			{
				writer.Write(transform.localPosition);
			}
			if (rotationChanged)
			{
				writer.Write(transform.localRotation);
			}
			if (scaleChanged)
			{
				writer.Write(transform.localScale);
			}
			if (constraintsChanged)
			{
				writer.Write((byte)rigidbody.constraints);
			}
		}

	}
}
