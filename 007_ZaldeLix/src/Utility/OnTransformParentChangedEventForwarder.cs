/*
 * Component that relays Unity's OnTransformParentChanged message to subscribers, passing its own
 * Transform rather than its GameObject.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnTransformParentChangedEventForwarder : EventForwarderBase {
    private SafeAction<Transform> onTransformParentChanged;

    public event Action<Transform> TransformParentChanged {
      add { onTransformParentChanged.Subscribe(value); }
      remove { onTransformParentChanged.Unsubscribe(value); }
    }

    public override int SubscriberCount => onTransformParentChanged.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onTransformParentChanged = new SafeAction<Transform>();
    }

    private void OnTransformParentChanged() {
      onTransformParentChanged.Invoke(transform);
    }
  }
}
