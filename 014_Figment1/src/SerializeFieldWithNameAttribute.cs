using UnityEngine;

/// <summary>
/// Shows a serialized field in the inspector under another name.
/// </summary>
public sealed class SerializeFieldWithNameAttribute : PropertyAttribute
{
    public string Name { get; }

    public SerializeFieldWithNameAttribute(string name)
    {
        Name = name;
    }
}
