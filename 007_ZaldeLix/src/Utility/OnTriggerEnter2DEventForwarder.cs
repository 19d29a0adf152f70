using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnTriggerEnter2D event and broadcasts it to subscribers
	/// </summary>
	public class OnTriggerEnter2DEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, Collider2D> onTriggerEnter2D = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onTriggerEnter2D.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, Collider2D> TriggerEnter2D
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onTriggerEnter2D.Subscribe(value); }
			remove { onTriggerEnter2D.Unsubscribe(value); }
		}

		private void Awake()
		{
			onTriggerEnter2D = new SafeAction<GameObject, Collider2D>();
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			// The argument is the other collider, not a Collision2D, even though the parameter is
			// named collision.
			onTriggerEnter2D.Invoke(gameObject, collision);
		}
	}
}
