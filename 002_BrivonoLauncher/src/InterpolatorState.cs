/*
 * Declares five state values; Stopped is member 0 and so the default.
 */
using Unity.Jobs;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher {
  enum InterpolatorState {
    Stopped,
    MovingForward,
    MovingBackwards,
    ForwardReached,
    BackwardsReached,
  };
}
