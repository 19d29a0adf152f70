using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnCollisionEnter event and broadcasts it to subscribers
	/// </summary>
	public class OnCollisionEnterEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, Collision> onCollisionEnter;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onCollisionEnter.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, Collision> CollisionEnter
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onCollisionEnter.Subscribe(value); }
			remove { onCollisionEnter.Unsubscribe(value); }
		}

		private void Awake()
		{
			onCollisionEnter = new SafeAction<GameObject, Collision>();
		}

		private void OnCollisionEnter(Collision collision)
		{
			// Requires a collider, and a Rigidbody on at least one side of the contact.
			onCollisionEnter.Invoke(gameObject, collision);
		}
	}
}
