/*
 * Component that relays Unity's OnJointBreak message to subscribers, passing its GameObject and
 * the force that broke the joint.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnJointBreakEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, float> onJointBreak;

    public event Action<GameObject, float> JointBreak {
      add { onJointBreak.Subscribe(value); }
      remove { onJointBreak.Unsubscribe(value); }
    }

    public override int SubscriberCount => onJointBreak.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onJointBreak = new SafeAction<GameObject, float>();
    }

    private void OnJointBreak(float breakForce) {
      onJointBreak.Invoke(gameObject, breakForce);
    }
  }
}
