/// <summary>
/// Input action sets that can be active at once.
/// </summary>
[System.Flags]
public enum InputSet
{
    Game = 1 << 0,
    Menu = 1 << 1,
}
