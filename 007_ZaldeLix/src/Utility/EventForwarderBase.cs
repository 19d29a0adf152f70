/*
 * Common base for components that relay Unity messages to subscribers, exposing how many listeners
 * they hold.
 */
using UnityEngine;

namespace ZaldeLix.Utility {
  public abstract class EventForwarderBase : MonoBehaviour {
    public abstract int SubscriberCount { get; }
  }
}
