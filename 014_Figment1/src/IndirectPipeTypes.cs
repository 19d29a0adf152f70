using ZaldeLix.Identifiable;

/// <summary>
/// State type of pingables that pass a ping on to a manager (e.g. achievements).
/// </summary>
public static class IndirectPipeTypes
{
    public const IIdentifiableStateType Achievement = IIdentifiableStateType.Normal;
}
