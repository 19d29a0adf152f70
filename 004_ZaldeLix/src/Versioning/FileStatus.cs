namespace ZaldeLix.Versioning
{
    /// <summary>
    /// The numeric values are indices into GitFileStatusUtility.SYMBOLS, so their order matters.
    /// </summary>
    public enum FileStatus : int
    {
        Unknown = 0,
        Modified = 1,
        Added = 2,
        Deleted = 3,
        Renamed = 4,
        Copied = 5,
        Untracked = 6
    }
}
