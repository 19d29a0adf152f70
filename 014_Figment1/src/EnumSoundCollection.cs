/*
 * Serializable pairing of a SubstanceType with a ControlledAudioSource.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class EnumSoundCollection
{
    public SubstanceType substanceType;
    public ControlledAudioSource audioSource;
}
