/*
 * Component that relays Unity's OnParticleTrigger message to subscribers, passing its own
 * GameObject.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnParticleTriggerEventForwarder : EventForwarderBase {
    private SafeAction<GameObject> onParticleTrigger;

    public event Action<GameObject> ParticleTrigger {
      add { onParticleTrigger.Subscribe(value); }
      remove { onParticleTrigger.Unsubscribe(value); }
    }

    public override int SubscriberCount => onParticleTrigger.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onParticleTrigger = new SafeAction<GameObject>();
    }

    private void OnParticleTrigger() {
      onParticleTrigger.Invoke(gameObject);
    }
  }
}
