/// <summary>
/// Unity tags; names must match the tags and values run 0..n-1 (see TagUtility).
/// </summary>
public enum Tag
{
    Untagged,
    Player,
}
