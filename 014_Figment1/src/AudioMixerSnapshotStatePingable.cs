/*
 * Adds or removes the sibling AudioMixerSnapshotState from the audio manager in response to a bool
 * ping: true adds it and false removes it. The required state component is fetched once in Awake.
 * Ping types other than Bool are only logged. This component writes and reads no state of its own.
 */
using ZaldeLix.Identifiable;
using UnityEngine;
using ZaldeLix.Audio;

// A pingable component used to enable or disable the snapshot
[RequireComponent(typeof(AudioMixerSnapshotState))]
public sealed class AudioMixerSnapshotStatePingable : PingableStateBehaviour
{
    private AudioMixerSnapshotState state;
    public AudioMixerSnapshotState State { get { return state; } }

    private void Awake()
    {
        state = GetComponent<AudioMixerSnapshotState>();
    }

    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IdentifiableStateTypes.StateSingle;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            if (parameter.boolParameter)
            {
                // Passes the same component instance each time, so add and remove refer to one
                // object for the whole lifetime.
                DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(state);
            }
            else
            {
                DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(state);
            }
        }
        else
        {
            LogWrongTypeError(parameter);
        }

    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
    }
}
