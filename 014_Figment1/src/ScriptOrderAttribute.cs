using System;

/// <summary>
/// The script execution order wanted for a behaviour; lower runs earlier.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ScriptOrderAttribute : Attribute
{
    public int Order { get; }

    public ScriptOrderAttribute(int order)
    {
        Order = order;
    }
}
