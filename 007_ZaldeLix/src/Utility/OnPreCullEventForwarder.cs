using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnPreCull event and broadcasts it to subscribers
	/// </summary>
	public class OnPreCullEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject> onPreCull = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onPreCull.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject> PreCull
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onPreCull.Subscribe(value); }
			remove { onPreCull.Unsubscribe(value); }
		}

		private void Awake()
		{
			onPreCull = new SafeAction<GameObject>();
		}

		private void OnPreCull()
		{
			// Unity calls this only when the component sits on a camera, before that camera culls
			// the scene.
			onPreCull.Invoke(gameObject);
		}
	}
}
