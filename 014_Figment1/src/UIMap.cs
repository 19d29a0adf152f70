using ZaldeLix.Identifiable;

/// <summary>
/// State types of in-game UI behaviours.
/// </summary>
public static class UIMap
{
    public static class StateType
    {
        public const IIdentifiableStateType Other = IIdentifiableStateType.Normal;
    }
}
