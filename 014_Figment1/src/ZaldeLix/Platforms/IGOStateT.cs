namespace ZaldeLix.Platforms
{
    /// <summary>
    /// UP (0) is the default; IGO_STATE_OPEN is the in-game overlay being open.
    /// </summary>
    public enum IGOStateT
    {
        UP = 0,
        IGO_STATE_OPEN,
    }
}
