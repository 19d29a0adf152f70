using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnControllerColliderHit event and broadcasts it to subscribers
	/// </summary>
	public class OnControllerColliderHitEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, ControllerColliderHit> onControllerColliderHit;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onControllerColliderHit.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, ControllerColliderHit> ControllerColliderHit
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onControllerColliderHit.Subscribe(value); }
			remove { onControllerColliderHit.Unsubscribe(value); }
		}

		private void Awake()
		{
			onControllerColliderHit = new SafeAction<GameObject, ControllerColliderHit>();
		}

		private void OnControllerColliderHit(ControllerColliderHit hit)
		{
			// Unity raises this only during CharacterController.Move, on the object that owns the
			// controller.
			onControllerColliderHit.Invoke(gameObject, hit);
		}
	}
}
