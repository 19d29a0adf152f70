/// <summary>
/// Step operations on a variable: increment or decrement.
/// </summary>
public enum VariableModification
{
    Increment = 0,
    Decrement = 1,
}
