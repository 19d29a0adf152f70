/*
 * Keeps the AudioSource on this object playing while AudioListener.pause is set.
 */
using UnityEngine;

namespace Brivono.Launcher
{
  sealed class IgnoreListenerPause : MonoBehaviour
  {
    void Awake()
    {
      GetComponent<AudioSource>().ignoreListenerPause = true;
    }
  }
}
