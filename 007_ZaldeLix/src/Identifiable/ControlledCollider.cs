using System;
using System.Text;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;

namespace ZaldeLix.Identifiable {
	/// <summary>
	/// Representation of the unity collider available.
	/// </summary>
	public class ControlledCollider : EnableableStateBehaviour, IControlledCollider {
		/// <summary>
		/// This attribute is placed above the XML doc comment, but it still applies to the collider
		/// field.
		/// </summary>
		[Tooltip("The collider represented by this Controlled Collider.")]
		/// <summary>
		/// A collider of some sort (sphere, box, capsule, mesh, etc.)
		/// </summary>
		public Collider collider;

		/// <summary>
		/// The event forwarder for checking for OnCollisionEnter events.
		/// </summary>
		protected OnCollisionEnterEventForwarder onCollisionEnterEventForwarder;
		/// <summary>
		/// The event forwarder for checking for OnCollisionStay events.
		/// </summary>
		protected OnCollisionStayEventForwarder onCollisionStayEventForwarder;
		/// <summary>
		/// The event forwarder for checking for OnCollisionExit events.
		/// </summary>
		protected OnCollisionExitEventForwarder onCollisionExitEventForwarder;
		/// <summary>
		/// The event forwarder for checking for OnTriggerEnter events.
		/// </summary>
		protected OnTriggerEnterEventForwarder onTriggerEnterEventForwarder;
		/// <summary>
		/// The event forwarder for checking for OnTriggerExit events.
		/// </summary>
		protected OnTriggerExitEventForwarder onTriggerExitEventForwarder;
		/// <summary>
		/// The event forwarder for checking for OnTriggerStay events.
		/// </summary>
		protected OnTriggerStayEventForwarder onTriggerStayEventForwarder;

		/// <summary>
		/// Gets the event forwarder for OnCollisionEnter events. If none exists, it creates one on this gameObject
		/// </summary>
		protected virtual OnCollisionEnterEventForwarder OnCollisionEnterEventForwarder {
			get {
				if (onCollisionEnterEventForwarder == null) {
					// Each forwarder is added only when its event first gets a subscriber, so
					// objects with no listeners pay no cost for physics callbacks.
					onCollisionEnterEventForwarder = gameObject.AddComponent<OnCollisionEnterEventForwarder>();
				}
				return onCollisionEnterEventForwarder;
			}
		}

		/// <summary>
		/// Gets the event forwarder for OnCollisionStay events. If none exists, it creates one on this gameObject
		/// </summary>
		protected virtual OnCollisionStayEventForwarder OnCollisionStayEventForwarder {
			get {
				if (onCollisionStayEventForwarder == null) {
					onCollisionStayEventForwarder = gameObject.AddComponent<OnCollisionStayEventForwarder>();
				}
				return onCollisionStayEventForwarder;
			}
		}

		/// <summary>
		/// Gets the event forwarder for OnCollisionExit events. If none exists, it creates one on this gameObject
		/// </summary>
		protected virtual OnCollisionExitEventForwarder OnCollisionExitEventForwarder {
			get {
				if (onCollisionExitEventForwarder == null) {
					onCollisionExitEventForwarder = gameObject.AddComponent<OnCollisionExitEventForwarder>();
				}
				return onCollisionExitEventForwarder;
			}
		}

		/// <summary>
		/// Gets the event forwarder for OnTriggerEnter events. If none exists, it creates one on this gameObject
		/// </summary>
		protected virtual OnTriggerEnterEventForwarder OnTriggerEnterEventForwarder {
			get {
				if (onTriggerEnterEventForwarder == null) {
					onTriggerEnterEventForwarder = gameObject.AddComponent<OnTriggerEnterEventForwarder>();
				}
				return onTriggerEnterEventForwarder;
			}
		}

		/// <summary>
		/// Gets the event forwarder for OnTriggerExit events. If none exists, it creates one on this gameObject
		/// </summary>
		protected virtual OnTriggerExitEventForwarder OnTriggerExitEventForwarder {
			get {
				if (onTriggerExitEventForwarder == null) {
					onTriggerExitEventForwarder = gameObject.AddComponent<OnTriggerExitEventForwarder>();
				}
				return onTriggerExitEventForwarder;
			}
		}

		/// <summary>
		/// Gets the event forwarder for OnTriggerStay events. If none exists, it creates one on this gameObject
		/// </summary>
		protected virtual OnTriggerStayEventForwarder OnTriggerStayEventForwarder {
			get {
				if (onTriggerStayEventForwarder == null) {
					onTriggerStayEventForwarder = gameObject.AddComponent<OnTriggerStayEventForwarder>();
				}
				return onTriggerStayEventForwarder;
			}
		}
		
		/// <summary>
		/// Event for an OnCollisionEnter event. Automatically subscribes to the forwarder.
		/// </summary>
		public event System.Action<GameObject, Collision> OnCollisionEnter {
			add {
				OnCollisionEnterEventForwarder.CollisionEnter += value;
			}
			remove {
				// The raw field is checked so that removing a handler never creates a forwarder.
				// When the count drops below 1, the forwarder is destroyed.
				if (onCollisionEnterEventForwarder != null) {
					OnCollisionEnterEventForwarder.CollisionEnter -= value;
					if (OnCollisionEnterEventForwarder.SubscriberCount < 1) {
						Destroy(OnCollisionEnterEventForwarder);
						onCollisionEnterEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// Event for an OnCollisionStay event. Automatically subscribes to the forwarder.
		/// </summary>
		public event System.Action<GameObject, Collision> OnCollisionStay {
			add {
				OnCollisionStayEventForwarder.CollisionStay += value;
			}
			remove {
				if (onCollisionStayEventForwarder != null) {
					OnCollisionStayEventForwarder.CollisionStay -= value;
					if (OnCollisionStayEventForwarder.SubscriberCount < 1) {
						Destroy(OnCollisionStayEventForwarder);
						onCollisionStayEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// Event for an OnCollisionExit event. Automatically subscribes to the forwarder.
		/// </summary>
		public event System.Action<GameObject, Collision> OnCollisionExit {
			add {
				OnCollisionExitEventForwarder.CollisionExit += value;
			}
			remove {
				if (onCollisionExitEventForwarder != null) {
					OnCollisionExitEventForwarder.CollisionExit -= value;
					if (OnCollisionExitEventForwarder.SubscriberCount < 1) {
						Destroy(OnCollisionExitEventForwarder);
						onCollisionExitEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// Event for an OnTriggerEnter event. Automatically subscribes to the forwarder.
		/// </summary>
		public event System.Action<GameObject, Collider> OnTriggerEnter {
			add {
				OnTriggerEnterEventForwarder.TriggerEnter += value;
			}
			remove {
				if (onTriggerEnterEventForwarder != null) {
					OnTriggerEnterEventForwarder.TriggerEnter -= value;
					if (OnTriggerEnterEventForwarder.SubscriberCount < 1) {
						Destroy(OnTriggerEnterEventForwarder);
						onTriggerEnterEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// Event for an OnTriggerExit event. Automatically subscribes to the forwarder.
		/// </summary>
		public event System.Action<GameObject, Collider> OnTriggerExit {
			add {
				OnTriggerExitEventForwarder.TriggerExit += value;
			}
			remove {
				if (onTriggerExitEventForwarder != null) {
					OnTriggerExitEventForwarder.TriggerExit -= value;
					if (OnTriggerExitEventForwarder.SubscriberCount < 1) {
						Destroy(OnTriggerExitEventForwarder);
						onTriggerExitEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// Event for an OnTriggerStay event. Automatically subscribes to the forwarder.
		/// </summary>
		public event System.Action<GameObject, Collider> OnTriggerStay {
			add {
				OnTriggerStayEventForwarder.TriggerStay += value;
			}
			remove {
				if (onTriggerStayEventForwarder != null) {
					OnTriggerStayEventForwarder.TriggerStay -= value;
					if (OnTriggerStayEventForwarder.SubscriberCount < 1) {
						Destroy(OnTriggerStayEventForwarder);
						onTriggerStayEventForwarder = null;
					}
				}
			}
		}

		/// <summary>
		/// The controlled object (as object) for the IController interface.
		/// </summary>
		public object ControlledObject {
			get {
				return collider;
			}
			set {
				SetControlledObject(value);
			}
		}

		/// <summary>
		/// The center of the collider in local space (sphere, box and capsule colliders); zero for other colliders.
		/// </summary>
		[InvokableVariable(VariableAccess.Read, "Center", "The center of the collider in local space")]
		public Vector3 Center {
			get {
				var sphere = collider as SphereCollider;
				if (sphere != null) {
					return sphere.center;
				}

				var box = collider as BoxCollider;
				if (box != null) {
					return box.center;
				}

				var capsule = collider as CapsuleCollider;
				if (capsule != null) {
					return capsule.center;
				}

				// Mesh and other collider types report a zero center, so GetOffsetFrom falls back
				// to the transform position for them.
				return Vector3Utility.zero;
			}
		}

		/// <summary>
		/// Whether or not the collider is enabled/disabled.
		/// </summary>
		[InvokableVariable(VariableAccess.ReadWrite, "Enabled", "If true, will collide with other colliders, if false will not")]
		public override bool Enabled {
			get {
				return collider.enabled;
			}

			set {
				collider.enabled = value;
			}
		}

		/// <summary>
		/// State of the collider. So isTrigger and enabled in one package.
		/// 3 States: Enabled (isTrigger = false), Trigger (isTrigger = true), Disabled (not enabled)
		/// </summary>
		[InvokableVariable(VariableAccess.ReadWrite, "Collider State", "The state of the collider (collision, trigger, disabled)")]
		public ColliderState ColliderState {
			get {
				return GetColliderState();
			}

			set {
				SetColliderState(value);
			}
		}

		/// <summary>
		/// The bounds of the collider.
		/// </summary>
		[InvokableVariable(VariableAccess.Read, "Bounds", "The bounds of the collider")]
		public Bounds Bounds {
			get {
				return collider.bounds;
			}
		}

		/// <summary>
		/// Gets the radius of the bounds of the collider. Uses extents because extents are half of the size of the bounds.
		/// </summary>
		[InvokableVariable(VariableAccess.Read, "Radius", "The radius of the bounding sphere of the collider")]
		public float Radius {
			get {
				SphereCollider sphere = collider as SphereCollider;
				// This uses Unity's implicit bool conversion, which is false both for non-sphere
				// colliders and for destroyed ones.
				if (sphere) {
					return sphere.radius;
				} else {
					// This gives the half-diagonal of the world bounds. For example, a 2×2×2 box
					// gives √3 ≈ 1.73.
					return Bounds.extents.magnitude;
				}
			}
		}

		/// <summary>
		/// Resets the collider to this one.
		/// </summary>
		void Reset() {
			collider = GetComponent<Collider>();
		}

		/// <summary>
		/// Unity Awake, but does not do anything (just an empty function).
		/// </summary>
		void Awake() {
		}

		/// <summary>
		/// Gets the offset from the passed in position of the collider.
		/// </summary>
		/// <returns>The offset from position.</returns>
		/// <param name="position">Position.</param>
		public Vector3 GetOffsetFrom(Vector3 position) {
			// Center is in local space, but it is added without rotation or scale, so the result
			// is exact only for an unrotated collider at unit scale.
			return collider.transform.position - position + Center;
		}

		/// <summary>
		/// Gets the state of the collider. isTrigger and enabled in one var. (Disabled, EnabledCollision, EnabledTrigger)
		/// </summary>
		/// <returns>The collider state.</returns>
		public ColliderState GetColliderState() {
			// Enabled is tested before isTrigger, so a disabled trigger reads as Disabled.
			if (!collider.enabled) {
				return ColliderState.Disabled;
			}
			if (collider.isTrigger) {
				return ColliderState.EnabledTrigger;
			}
			return ColliderState.EnabledCollider;
		}

		/// <summary>
		/// Sets the collider state (isTrigger and enabled in one var, Disabled, EnabledCollision, EnabledTrigger)
		/// </summary>
		/// <param name="colliderState">Collider state.</param>
		public void SetColliderState(ColliderState colliderState) {
			switch (colliderState) {
				case ColliderState.Disabled:
					// isTrigger is left unchanged here, so it keeps its old value when the
					// collider is enabled again by other means.
					collider.enabled = false;
					break;
				case ColliderState.EnabledCollider:
					// isTrigger is set before enabling, so the collider never becomes active in
					// the wrong mode.
					collider.isTrigger = false;
					collider.enabled = true;
					break;
				case ColliderState.EnabledTrigger:
					collider.isTrigger = true;
					collider.enabled = true;
					break;
			}
		}

		/// <summary>
		/// Gets the state of the ControlledCollider. Useful for loading in/out of levels or any other serialization.
		/// </summary>
		/// <param name="writer">The data source for writing the state.</param>
		public override void GetState(IWriter writer) {
			// The state is stored as one byte. It round-trips through SetState only if the enum
			// values fit in a byte.
			writer.WriteByte((int)GetColliderState());
		}

		/// <summary>
		/// Sets the state of the ControlledCollider. Useful for loading in/out of levels or any other serialization.
		/// </summary>
		/// <param name="reader">The data source for setting the state.</param>
		public override void SetState(IReader reader) {
			// An unknown byte matches no case in SetColliderState, and the collider is left
			// unchanged.
			SetColliderState((ColliderState)reader.ReadByte());
		}

		/// <summary>
		/// Sets the object this controller controls.
		/// </summary>
		/// <returns><c>true</c>, if the object could be set, <c>false</c> otherwise.</returns>
		/// <param name="controlledObject">Controlled object.</param>
		public bool SetControlledObject(object controlledObject) {
			if (controlledObject == null) {
				collider = null;
				return true;
			}
			Collider newCollider = controlledObject as Collider;
			if (newCollider != null) {
				collider = newCollider;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deterimes if the the controlled collider has errors and stores the error message in the passed in StringBuilder.
		/// </summary>
		/// <param name="builder">Builder.</param>
		public override StringBuilder ErrorCheck(StringBuilder builder) {
			builder = builder.AddToBuilderNotNull(collider);
			return builder;
		}
	}
}
