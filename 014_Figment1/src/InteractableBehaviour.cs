using ZaldeLix.Identifiable;

/// <summary>
/// State types under the names StateBehaviourType overrides use; all register and save (Normal).
/// </summary>
public static class InteractableBehaviour
{
    public const IIdentifiableStateType Instance = IIdentifiableStateType.Normal;
}
