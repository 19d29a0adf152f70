/// <summary>
/// How a BehaviourTrigger reaches its target.
/// </summary>
public enum BehaviourTargetType
{
    Ping,
    Activate,
    /// <summary>Older name of Activate.</summary>
    Activatable = Activate,
}
