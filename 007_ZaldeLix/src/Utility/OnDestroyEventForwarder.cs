/*
 * Component that relays its own OnDestroy message to subscribers, passing its GameObject.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnDestroyEventForwarder : EventForwarderBase {
    private SafeAction<GameObject> onDestroy;

    public event Action<GameObject> DestroyEvent {
      add { onDestroy.Subscribe(value); }
      remove { onDestroy.Unsubscribe(value); }
    }

    public override int SubscriberCount => onDestroy.Count;

    /// <summary>
    /// Subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onDestroy = new SafeAction<GameObject>();
    }

    private void OnDestroy() {
      onDestroy.Invoke(gameObject);
    }
  }
}
