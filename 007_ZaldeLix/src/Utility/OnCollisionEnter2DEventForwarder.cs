using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnCollisionEnter2D event and broadcasts it to subscribers
	/// </summary>
	public class OnCollisionEnter2DEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, Collision2D> onCollisionEnter2D = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onCollisionEnter2D.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, Collision2D> CollisionEnter2D
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onCollisionEnter2D.Subscribe(value); }
			remove { onCollisionEnter2D.Unsubscribe(value); }
		}

		private void Awake()
		{
			onCollisionEnter2D = new SafeAction<GameObject, Collision2D>();
		}

		private void OnCollisionEnter2D(Collision2D collision)
		{
			// Requires a 2D collider, and a Rigidbody2D on at least one side of the contact.
			onCollisionEnter2D.Invoke(gameObject, collision);
		}
	}
}
