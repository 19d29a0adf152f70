/// <summary>
/// Ways to pick among several audio sources: one only, in order, random, or unique random.
/// </summary>
public enum MultiAudioSourceSequence
{
    Single = 0,
    Forward = 1,
    Random = 2,
    UniqueRandom = 3,
}
