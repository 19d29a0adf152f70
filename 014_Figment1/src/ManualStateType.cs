using ZaldeLix.Identifiable;

/// <summary>
/// State types named after the one behaviour that uses them.
/// </summary>
public static class ManualStateType
{
    public const IIdentifiableStateType ChangeLevelPingable = IIdentifiableStateType.Normal;
}
