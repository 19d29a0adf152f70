using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnPostRender event and broadcasts it to subscribers
	/// </summary>
	public class OnPostRenderEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject> onPostRender = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onPostRender.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject> PostRender
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onPostRender.Subscribe(value); }
			remove { onPostRender.Unsubscribe(value); }
		}

		private void Awake()
		{
			onPostRender = new SafeAction<GameObject>();
		}

		private void OnPostRender()
		{
			// Unity calls this only when the component sits on a camera.
			onPostRender.Invoke(gameObject);
		}
	}
}
