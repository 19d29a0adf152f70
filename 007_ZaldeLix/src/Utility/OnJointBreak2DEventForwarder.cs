/*
 * Component that relays Unity's OnJointBreak2D message to subscribers, passing its GameObject and
 * the broken joint.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class OnJointBreak2DEventForwarder : EventForwarderBase {
    private SafeAction<GameObject, Joint2D> onJointBreak2D;

    public event Action<GameObject, Joint2D> JointBreak2D {
      add { onJointBreak2D.Subscribe(value); }
      remove { onJointBreak2D.Unsubscribe(value); }
    }

    public override int SubscriberCount => onJointBreak2D.Count;

    /// <summary>
    /// Creates the listener list here, so subscribing before Awake runs would hit a null field.
    /// </summary>
    private void Awake() {
      onJointBreak2D = new SafeAction<GameObject, Joint2D>();
    }

    private void OnJointBreak2D(Joint2D joint) {
      onJointBreak2D.Invoke(gameObject, joint);
    }
  }
}
