using ZaldeLix.Identifiable;

/// <summary>
/// State types under the names StateBehaviourType overrides use; all register and save (Normal).
/// </summary>
public static class IdType
{
    public const IIdentifiableStateType PingTeleportType = IIdentifiableStateType.Normal;
}
