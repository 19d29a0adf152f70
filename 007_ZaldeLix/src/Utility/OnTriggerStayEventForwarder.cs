/*
 * Component that relays Unity's OnTriggerStay message to subscribers, passing its GameObject and
 * the other collider.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnTriggerStayEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, Collider> onTriggerStay;

    public event Action<GameObject, Collider> TriggerStay {
      add { onTriggerStay.Subscribe(value); }
      remove { onTriggerStay.Unsubscribe(value); }
    }

    public override int SubscriberCount => onTriggerStay.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onTriggerStay = new SafeAction<GameObject, Collider>();
    }

    private void OnTriggerStay(Collider other) {
      onTriggerStay.Invoke(gameObject, other);
    }
  }
}
