/*
 * Component that relays Unity's OnTriggerEnter message to subscribers, passing its GameObject and
 * the other collider.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnTriggerEnterEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, Collider> onTriggerEnter;

    public event Action<GameObject, Collider> TriggerEnter {
      add { onTriggerEnter.Subscribe(value); }
      remove { onTriggerEnter.Unsubscribe(value); }
    }

    public override int SubscriberCount => onTriggerEnter.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onTriggerEnter = new SafeAction<GameObject, Collider>();
    }

    private void OnTriggerEnter(Collider other) {
      onTriggerEnter.Invoke(gameObject, other);
    }
  }
}
