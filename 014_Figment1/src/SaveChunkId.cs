/// <summary>
/// Backed by sbyte, so every id must lie in -128..127; these ids are negative.
/// </summary>
public enum SaveChunkId : sbyte
{
    Global = -1,
    Collectibles = -2,
    RestartGlobal = -3,
    RestartScene = -4,
}
