using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnCollisionStay2D event and broadcasts it to subscribers
	/// </summary>
	public class OnCollisionStay2DEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, Collision2D> onCollisionStay2D = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onCollisionStay2D.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, Collision2D> CollisionStay2D
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onCollisionStay2D.Subscribe(value); }
			remove { onCollisionStay2D.Unsubscribe(value); }
		}

		private void Awake()
		{
			onCollisionStay2D = new SafeAction<GameObject, Collision2D>();
		}

		private void OnCollisionStay2D(Collision2D collision)
		{
			// Raised on every physics step while the 2D contact lasts, so subscribers should stay
			// cheap.
			onCollisionStay2D.Invoke(gameObject, collision);
		}
	}
}
