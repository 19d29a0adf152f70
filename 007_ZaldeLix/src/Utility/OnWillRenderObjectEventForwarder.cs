/*
 * Component that relays Unity's OnWillRenderObject message to subscribers, passing its own
 * GameObject.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnWillRenderObjectEventForwarder : EventForwarderBase {
    private SafeAction<GameObject> onWillRenderObject;

    public event Action<GameObject> WillRenderObject {
      add { onWillRenderObject.Subscribe(value); }
      remove { onWillRenderObject.Unsubscribe(value); }
    }

    public override int SubscriberCount => onWillRenderObject.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onWillRenderObject = new SafeAction<GameObject>();
    }

    private void OnWillRenderObject() {
      onWillRenderObject.Invoke(gameObject);
    }
  }
}
