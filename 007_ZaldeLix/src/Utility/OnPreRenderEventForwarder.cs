using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnPreRender event and broadcasts it to subscribers
	/// </summary>
	public class OnPreRenderEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject> onPreRender = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onPreRender.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject> PreRender
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onPreRender.Subscribe(value); }
			remove { onPreRender.Unsubscribe(value); }
		}

		private void Awake()
		{
			onPreRender = new SafeAction<GameObject>();
		}

		private void OnPreRender()
		{
			// Unity calls this only when the component sits on a camera.
			onPreRender.Invoke(gameObject);
		}
	}
}
