namespace ZaldeLix.Reflection
{
    /// <summary>
    /// Placeholder type for an unused parameter slot or a void return in the raw delegates.
    /// </summary>
    public struct Empty
    {
    }
}
