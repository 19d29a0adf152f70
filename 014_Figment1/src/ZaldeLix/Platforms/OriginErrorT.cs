namespace ZaldeLix.Platforms
{
    /// <summary>
    /// ORIGIN_SUCCESS (0) is the only named value and also the default.
    /// </summary>
    public enum OriginErrorT
    {
        ORIGIN_SUCCESS = 0,
    }
}
