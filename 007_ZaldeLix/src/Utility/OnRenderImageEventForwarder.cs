using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnRenderImage event and broadcasts it to subscribers
	/// </summary>
	public class OnRenderImageEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, RenderTexture, RenderTexture> onRenderImage = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onRenderImage.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, RenderTexture, RenderTexture> RenderImage
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onRenderImage.Subscribe(value); }
			remove { onRenderImage.Unsubscribe(value); }
		}

		private void Awake()
		{
			onRenderImage = new SafeAction<GameObject, RenderTexture, RenderTexture>();
		}

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			// Having this method puts the camera into the image effect chain; a subscriber must
			// blit to destination, or the output is not passed on.
			onRenderImage.Invoke(gameObject, source, destination);
		}
	}
}
