/*
 * Component that relays Unity's OnTriggerExit2D message to subscribers, passing its GameObject and
 * the other 2D collider.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnTriggerExit2DEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, Collider2D> onTriggerExit2D;

    public event Action<GameObject, Collider2D> TriggerExit2D {
      add { onTriggerExit2D.Subscribe(value); }
      remove { onTriggerExit2D.Unsubscribe(value); }
    }

    public override int SubscriberCount => onTriggerExit2D.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onTriggerExit2D = new SafeAction<GameObject, Collider2D>();
    }

    private void OnTriggerExit2D(Collider2D collision) {
      onTriggerExit2D.Invoke(gameObject, collision);
    }
  }
}
