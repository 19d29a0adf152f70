using ZaldeLix.Identifiable;

/// <summary>
/// State types under the names StateBehaviourType overrides use. These behaviours are ping or
/// activation targets found by identifier, so they keep Normal (registered, saved).
/// </summary>
public static class StateBehaviourTypes
{
    public const IIdentifiableStateType Activator = IIdentifiableStateType.Normal;
    public const IIdentifiableStateType Discretestate = IIdentifiableStateType.Normal;
}
