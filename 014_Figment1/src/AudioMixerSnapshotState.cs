using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Serialization;


// Represents a snapshot of an audio mixer as found in the scene
//
// When this component is activated, it tells the audio manager to include it
// in the prioritized snapshot state, along with others that are overlapping.
// The transition time is used to configure the eventual snapshot that is generated.
public sealed class AudioMixerSnapshotState : ErrorLessStateBehaviour, System.IComparable<AudioMixerSnapshotState>
{
    // The snapshot that defines the mixer audio for this game object
    [Header("Snapshot")]
    public AudioMixerSnapshot snapshot;

    // The various states this snapshot can be in
    [Tooltip("The state this snapshot can be active in.")]
    [FormerlySerializedAs("audioManagerSnapshotState")]
    [EnumFlag]
    public AudioManagerSnapshotState snapshotState;

    // The time, in seconds, that it should take to transition from previous values to these ones
    [FormerlySerializedAs("transitionTime")]
    [Tooltip("Duration in seconds to transition from the previous snapshot to this snapshot.")]
    public float transitionDurationIn;

    /// <summary>
    /// This serialized value only seeds Priority in Awake; later edits to it have no effect.
    /// </summary>
    [Tooltip("Niceness of this snapshot. Snapshots with lower numbers override snapshots with higher numbers.")]
    public float priority;

    // The niceness of the snapshot. Snapshots with lower numbers will be used in lieu of those with higher
    // ones.
    public Priority Priority { get; set; }

    [Header("Audio Source")]
    [Tooltip("If checked, the audio source defined below will be played when entering this snapshot (and loop if loop is checked).")]
    public bool useAudioSource;

    [Tooltip("If set and \"Use Audio Source\" is checked, this audio source will be played when entering the snapshot (and loop if loop is checked).")]
    public ControlledAudioSource audioSource;

    [Tooltip("If greater than zero, this value is the duration in seconds for the audiosource of this snapshot to transition from audible to inaudible when another snapshot overrides this one.")]
    public float audioSourceTransitionOutDuration;

    private void Awake()
    {
        // Built at Awake, so Priority is valid for CompareTo only after Awake has run.
        Priority = new Priority(priority);
    }

    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IdentifiableStateTypes.StateSingle;
        }
    }

    #region State Behaviour Implementation
    public override void SetState(ZaldeLix.State.IReader reader)
    {
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
    }
    #endregion

    /// <summary>
    /// Sorts by Priority, lower niceness first when its comparison is ascending.
    /// </summary>
    public int CompareTo(AudioMixerSnapshotState other)
    {
        return Priority.CompareTo(other.Priority);
    }
}
