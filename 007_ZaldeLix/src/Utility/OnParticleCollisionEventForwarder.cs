/*
 * Component that relays Unity's OnParticleCollision message to subscribers, passing its own
 * GameObject first and the other GameObject involved second.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnParticleCollisionEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, GameObject> onParticleCollision;

    public event Action<GameObject, GameObject> ParticleCollision {
      add { onParticleCollision.Subscribe(value); }
      remove { onParticleCollision.Unsubscribe(value); }
    }

    public override int SubscriberCount => onParticleCollision.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onParticleCollision = new SafeAction<GameObject, GameObject>();
    }

    private void OnParticleCollision(GameObject other) {
      onParticleCollision.Invoke(gameObject, other);
    }
  }
}
