using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnAnimatorIK event and broadcasts it to subscribers
	/// </summary>
	public class OnAnimatorIKEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, int> onAnimatorIK = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onAnimatorIK.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, int> AnimatorIK
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onAnimatorIK.Subscribe(value); }
			remove { onAnimatorIK.Unsubscribe(value); }
		}

		private void Awake()
		{
			onAnimatorIK = new SafeAction<GameObject, int>();
		}

		private void OnAnimatorIK(int layerIndex)
		{
			// Unity calls this once per animator layer that has IK pass enabled, passing that
			// layer index.
			onAnimatorIK.Invoke(gameObject, layerIndex);
		}
	}
}
