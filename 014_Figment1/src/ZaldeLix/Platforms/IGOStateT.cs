namespace ZaldeLix.Platforms
{
    /// <summary>
    /// UP (0) is the only named value and also the default.
    /// </summary>
    public enum IGOStateT
    {
        UP = 0,
    }
}
