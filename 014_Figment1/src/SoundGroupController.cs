/// <summary>
/// Options volume controls: a master control, then one per SoundGroup, each numbered its SoundGroup
/// value plus one.
/// </summary>
public enum SoundGroupController
{
    OptionsMaster = 0,
    OptionsEffects = 1,
    OptionsDialogue = 2,
    OptionsMusic = 3,
}
