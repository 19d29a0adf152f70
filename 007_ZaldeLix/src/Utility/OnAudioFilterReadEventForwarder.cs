using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Captures the OnAudioFilterRead event and broadcasts it to subscribers
	/// </summary>
	public class OnAudioFilterReadEventForwarder : EventForwarderBase
	{
		//the subscribable event to raise
		private SafeAction<GameObject, float[], int> onAudioFilterRead = null;

		/// <summary>
		/// The number of subscribers this event forwarder has
		/// </summary>
		public override int SubscriberCount
		{
			// Throws if read before Awake has created the action.
			get { return onAudioFilterRead.Count; }
		}

		/// <summary>
		/// Subscribable event called by object event forwarder is attached to
		/// </summary>
		public event Action<GameObject, float[], int> AudioFilterRead
		{
			// Subscribing before Awake throws, because the action is created only in Awake.
			add { onAudioFilterRead.Subscribe(value); }
			remove { onAudioFilterRead.Unsubscribe(value); }
		}

		private void Awake()
		{
			onAudioFilterRead = new SafeAction<GameObject, float[], int>();
		}

		private void OnAudioFilterRead(float[] data, int channels)
		{
			// Runs on the audio thread, not the main thread; subscribers change data in place and
			// must not call most Unity APIs.
			onAudioFilterRead.Invoke(gameObject, data, channels);
		}
	}
}
