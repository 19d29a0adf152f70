using UnityEngine;
using UnityEngine.Audio;

public sealed partial class ControlledAudioSequenceOverrideOutput : ControlledAudioSequence
{
    public AudioMixerGroup[] groupOverrides;
    private AudioMixerGroup defaultGroup;

    protected override void Awake()
    {
        base.Awake();
        // The group is stored after base.Awake so it is read from the configured source rather
        // than the copy.
        defaultGroup = CachedAudioSource.outputAudioMixerGroup;
    }

    protected override void PlayNext(PrioritizedAudioClip clip, double time)
    {
        // The group is set before base.PlayNext, which may still skip the clip; the dereference
        // needs a non-null clip.
        CachedAudioSource.outputAudioMixerGroup = GetGroup(clip.clip);
        base.PlayNext(clip, time);
    }

    private AudioMixerGroup GetGroup(AudioClip clip)
    {
        return GetGroup(GetClipIndex(clip));
    }

    /// <summary>
    /// The override at the clip's index; a clip outside the overrides (or not in the sequence, -1)
    /// or a null override keeps the source's own group.
    /// </summary>
    private AudioMixerGroup GetGroup(int index)
    {
        return index >= 0 && index < groupOverrides.Length && groupOverrides[index] != null ? groupOverrides[index] : defaultGroup;
    }
}
