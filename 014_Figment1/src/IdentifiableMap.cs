using ZaldeLix.Identifiable;

/// <summary>
/// State types of level objects.
/// </summary>
public static class IdentifiableMap
{
    public static class StateType
    {
        public const IIdentifiableStateType Other = IIdentifiableStateType.Normal;
    }
}
