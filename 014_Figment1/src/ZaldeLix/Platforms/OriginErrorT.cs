namespace ZaldeLix.Platforms
{
    /// <summary>
    /// ORIGIN_SUCCESS (0) is the default; CORE_NO_ERROR is the same success value.
    /// </summary>
    public enum OriginErrorT
    {
        ORIGIN_SUCCESS = 0,
        CORE_NO_ERROR = ORIGIN_SUCCESS,
    }
}
