/// <summary>
/// How a BehaviourTrigger reaches its target.
/// </summary>
public enum BehaviourTargetType
{
    Ping,
    Activate,
    Activatable,
}
