/// <summary>
/// Parts of the interaction button hint to show.
/// </summary>
[System.Flags]
public enum ButtonHintType
{
    Title = 1 << 0,
    Use = 1 << 1,
    UseItem = 1 << 2,
}
