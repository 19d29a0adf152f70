using ZaldeLix.Identifiable;

/// <summary>
/// State types under the names StateBehaviourType overrides use. MAX is the type that keeps the
/// most (Normal: registered and saved); the others are saved targets too.
/// </summary>
public static class IdentifiableStateTypes
{
    public const IIdentifiableStateType MAX = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType SINGLE_BIT = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType StateSingle = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType TYPE_UNMODIFIABLE = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType TYPE_CHECKPOINTED = IIdentifiableStateType.Normal;
}
