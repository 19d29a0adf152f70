using ZaldeLix.Identifiable;

/// <summary>
/// State types under the names StateBehaviourType overrides use. Isolated behaviours are not
/// saved; the others are registered and saved (Normal).
/// </summary>
public static class IdentifiableStateType
{
    public const IIdentifiableStateType Script = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType Pingable = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType TextStateBehaviour = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType Isolated = IIdentifiableStateType.NoSaveState;

    public static class ZaldeLix
    {
        public const IIdentifiableStateType MenuManager = IIdentifiableStateType.Normal;
    }
}
