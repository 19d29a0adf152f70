/// <summary>
/// Labels under which LabeledControlledAudioSource registers itself; values index its table, so
/// they run 0..n-1.
/// </summary>
public enum ControlledAudioSourceLabel
{
    Default,
}
