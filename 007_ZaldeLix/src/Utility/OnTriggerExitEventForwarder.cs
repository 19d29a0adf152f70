/*
 * Component that relays Unity's OnTriggerExit message to subscribers, passing its GameObject and
 * the other collider.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnTriggerExitEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, Collider> onTriggerExit;

    public event Action<GameObject, Collider> TriggerExit {
      add { onTriggerExit.Subscribe(value); }
      remove { onTriggerExit.Unsubscribe(value); }
    }

    public override int SubscriberCount => onTriggerExit.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onTriggerExit = new SafeAction<GameObject, Collider>();
    }

    private void OnTriggerExit(Collider other) {
      onTriggerExit.Invoke(gameObject, other);
    }
  }
}
