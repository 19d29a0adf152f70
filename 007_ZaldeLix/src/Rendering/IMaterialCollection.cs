namespace ZaldeLix.Rendering
{
    /// <summary>
    /// Indexed material slots of a renderer, each exposed as an IMaterial.
    /// </summary>
    public interface IMaterialCollection
    {
        int Count { get; }
        IMaterial this[int index] { get; }
        string GetName(int index);
    }
}
