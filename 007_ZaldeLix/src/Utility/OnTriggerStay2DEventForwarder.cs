/*
 * Component that relays Unity's OnTriggerStay2D message to subscribers, passing its GameObject and
 * the other 2D collider.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnTriggerStay2DEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, Collider2D> onTriggerStay2D;

    public event Action<GameObject, Collider2D> TriggerStay2D {
      add { onTriggerStay2D.Subscribe(value); }
      remove { onTriggerStay2D.Unsubscribe(value); }
    }

    public override int SubscriberCount => onTriggerStay2D.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onTriggerStay2D = new SafeAction<GameObject, Collider2D>();
    }

    private void OnTriggerStay2D(Collider2D collision) {
      onTriggerStay2D.Invoke(gameObject, collision);
    }
  }
}
