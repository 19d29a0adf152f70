/*
 * Keeps a static table with one instance per ControlledAudioSourceLabel, filled in Awake, so other
 * code can fetch the source for a label.
 */
using System;

using I2.Loc;

using UnityEngine;

public sealed class LabeledControlledAudioSource : SubtitledAudioSource
{
    private static readonly LabeledControlledAudioSource[] LABELED_CONTROLLED_AUDIOSOURCES;
    static LabeledControlledAudioSource()
    {
        // One slot per label name, so label values must run from 0 upward without gaps for the
        // cast index to fit.
        LABELED_CONTROLLED_AUDIOSOURCES = new LabeledControlledAudioSource[ Enum.GetNames( typeof( ControlledAudioSourceLabel ) ).Length ];
    }

    public ControlledAudioSourceLabel audioSourceName;

    protected override void Awake()
    {
        base.Awake();
        // A later instance with the same label replaces the earlier one. Until one wakes, the
        // lookup returns null.
        LABELED_CONTROLLED_AUDIOSOURCES[ ( int )audioSourceName ] = this;
    }

    public static LabeledControlledAudioSource GetLabeledControlledAudioSource( ControlledAudioSourceLabel controlledAudioSourceLabel )
    {
        return LABELED_CONTROLLED_AUDIOSOURCES[ ( int )controlledAudioSourceLabel ];
    }
}
