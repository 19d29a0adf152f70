namespace ZaldeLix.Rendering
{
    /// <summary>
    /// UV layout of a screen quad; the value indexes the UV sets, so it must stay 0 or 1.
    /// </summary>
    public enum QuadMode
    {
        Default = 0,
        HorizontalFlip = 1
    }
}
