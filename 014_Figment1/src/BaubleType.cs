/// <summary>
/// Its only member, XP, has value 0, which is also the default.
/// </summary>
public enum BaubleType
{
    XP,
}
