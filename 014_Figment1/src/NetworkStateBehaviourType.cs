using ZaldeLix.Identifiable;

/// <summary>
/// State types under the names StateBehaviourType overrides use; all register and save (Normal).
/// </summary>
public static class NetworkStateBehaviourType
{
    public const IIdentifiableStateType Int = IIdentifiableStateType.Normal;
}
