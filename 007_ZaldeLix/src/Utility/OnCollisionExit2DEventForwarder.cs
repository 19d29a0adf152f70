using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnCollisionExit2D event and broadcasts it to subscribers
	/// </summary>
	public class OnCollisionExit2DEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, Collision2D> onCollisionExit2D = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onCollisionExit2D.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, Collision2D> CollisionExit2D
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onCollisionExit2D.Subscribe(value); }
			remove { onCollisionExit2D.Unsubscribe(value); }
		}

		private void Awake()
		{
			onCollisionExit2D = new SafeAction<GameObject, Collision2D>();
		}

		private void OnCollisionExit2D(Collision2D collision)
		{
			// Raised once, in the physics step in which the 2D contact ends.
			onCollisionExit2D.Invoke(gameObject, collision);
		}
	}
}
