/*
 * Component that relays Unity's OnTransformChildrenChanged message to subscribers, passing its own
 * Transform rather than its GameObject.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnTransformChildrenChangedEventForwarder : EventForwarderBase {
    private SafeAction<Transform> onTransformChildrenChanged;

    public event Action<Transform> TransformChildrenChanged {
      add { onTransformChildrenChanged.Subscribe(value); }
      remove { onTransformChildrenChanged.Unsubscribe(value); }
    }

    public override int SubscriberCount => onTransformChildrenChanged.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onTransformChildrenChanged = new SafeAction<Transform>();
    }

    private void OnTransformChildrenChanged() {
      onTransformChildrenChanged.Invoke(transform);
    }
  }
}
