/*
 * Marker component read by Teleporter: it supplies a position offset that is added when
 * teleporting and flags that say whether the object takes part in play mode, edit mode or both.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  public sealed class DebugTeleportable : MonoBehaviour {
    [SerializeField]
    Vector3 offset = default(Vector3);
    public Vector3 Offset { get { return offset; } }

    [Flags]
    public enum ActiveModes {
      PlayMode = 1 << 0,
      EditMode = 1 << 1,
      PlayAndEditMode = PlayMode | EditMode,
    }

    [SerializeField]
    ActiveModes modes = ActiveModes.PlayAndEditMode;
    public ActiveModes Modes { get { return modes; } }
  }
}
