using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnCollisionStay event and broadcasts it to subscribers
	/// </summary>
	public class OnCollisionStayEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, Collision> onCollisionStay;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onCollisionStay.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, Collision> CollisionStay
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onCollisionStay.Subscribe(value); }
			remove { onCollisionStay.Unsubscribe(value); }
		}

		private void Awake()
		{
			onCollisionStay = new SafeAction<GameObject, Collision>();
		}

		private void OnCollisionStay(Collision collision)
		{
			// Raised on every physics step while the contact lasts, so subscribers should stay
			// cheap.
			onCollisionStay.Invoke(gameObject, collision);
		}
	}
}
