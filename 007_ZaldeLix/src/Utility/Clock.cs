namespace ZaldeLix.Utility
{
    /// <summary>
    /// The time source a value runs on; saved as one byte. UnscaledTime and the two values after
    /// it are the unscaled clocks driven from Update (see ClockExtensions).
    /// </summary>
    public enum Clock
    {
        Normal,
        FixedTime,
        UnscaledTime,
        RealTime
    }
}
