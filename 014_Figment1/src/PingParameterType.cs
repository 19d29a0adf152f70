/// <summary>
/// Kinds of parameter a ping can carry, from none, bool and int to float, reset, play controls and
/// variable changes.
/// </summary>
public enum PingParameterType
{
    None = 0,
    Bool = 1,
    PlayDirection = 2,
    Int = 3,
    Reset = 4,
    PlayControls = 5,
    Float = 6,
    VariableModification = 7,
    BoolExtra1 = 8,
    BoolExtra2 = 9,
}
