/*
 * Holds a serialized array of snapshot states, exposed read-only as Defaults.
 */
using UnityEngine;

public sealed class AudioDefaultSnapshots : MonoBehaviour
{
    [SerializeField]
    private AudioMixerSnapshotState[] worldDefaults = null;

    public AudioMixerSnapshotState[] Defaults
    {
        get { return worldDefaults; }
    }
}
