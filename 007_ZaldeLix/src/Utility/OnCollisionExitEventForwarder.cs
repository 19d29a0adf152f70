using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnCollisionExit event and broadcasts it to subscribers
	/// </summary>
	public class OnCollisionExitEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, Collision> onCollisionExit;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onCollisionExit.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, Collision> CollisionExit
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onCollisionExit.Subscribe(value); }
			remove { onCollisionExit.Unsubscribe(value); }
		}

		private void Awake()
		{
			onCollisionExit = new SafeAction<GameObject, Collision>();
		}

		private void OnCollisionExit(Collision collision)
		{
			// Raised once, in the physics step in which the contact ends.
			onCollisionExit.Invoke(gameObject, collision);
		}
	}
}
