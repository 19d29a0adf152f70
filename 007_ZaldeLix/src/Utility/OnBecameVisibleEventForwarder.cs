/*
 * Component that relays Unity's OnBecameVisible message to subscribers, passing its own
 * GameObject.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnBecameVisibleEventForwarder : EventForwarderBase {
    private SafeAction<GameObject> onBecameVisible;

    public event Action<GameObject> BecameVisible {
      add { onBecameVisible.Subscribe(value); }
      remove { onBecameVisible.Unsubscribe(value); }
    }

    public override int SubscriberCount => onBecameVisible.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onBecameVisible = new SafeAction<GameObject>();
    }

    private void OnBecameVisible() {
      onBecameVisible.Invoke(gameObject);
    }
  }
}
