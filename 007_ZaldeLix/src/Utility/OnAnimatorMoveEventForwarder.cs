using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnAnimatorMove event and broadcasts it to subscribers
	/// </summary>
	public class OnAnimatorMoveEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject> onAnimatorMove;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onAnimatorMove.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject> AnimatorMove
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onAnimatorMove.Subscribe(value); }
			remove { onAnimatorMove.Unsubscribe(value); }
		}

		private void Awake()
		{
			onAnimatorMove = new SafeAction<GameObject>();
		}

		private void OnAnimatorMove()
		{
			// When this callback exists, Unity stops applying root motion automatically;
			// subscribers must apply it themselves.
			onAnimatorMove.Invoke(gameObject);
		}
	}
}
