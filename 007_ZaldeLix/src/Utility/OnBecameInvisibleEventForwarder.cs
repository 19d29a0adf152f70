/*
 * Component that relays Unity's OnBecameInvisible message to subscribers, passing its own
 * GameObject.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnBecameInvisibleEventForwarder : EventForwarderBase {
    private SafeAction<GameObject> onBecameInvisible;

    public event Action<GameObject> BecameInvisible {
      add { onBecameInvisible.Subscribe(value); }
      remove { onBecameInvisible.Unsubscribe(value); }
    }

    public override int SubscriberCount => onBecameInvisible.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onBecameInvisible = new SafeAction<GameObject>();
    }

    private void OnBecameInvisible() {
      onBecameInvisible.Invoke(gameObject);
    }
  }
}
