namespace ZaldeLix.Utility
{
    /// <summary>
    /// How a Sequence picks its next element. StatelessRandom saves no position.
    /// </summary>
    public enum SequenceMode
    {
        Sequential,
        Random,
        UniqueRandom,
        StatelessRandom,
        Stay
    }
}
