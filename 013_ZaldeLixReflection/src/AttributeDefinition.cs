namespace ZaldeLix.Reflection
{
    /// <summary>
    /// Describes one attribute of a reflected member; ReflectionDefinition keeps a list of them.
    /// </summary>
    internal sealed class AttributeDefinition
    {
    }
}
