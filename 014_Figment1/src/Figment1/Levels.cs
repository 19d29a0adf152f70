namespace Figment1.Levels
{
    /// <summary>
    /// The namespace SpriteManager names with a using; nothing of it is used.
    /// </summary>
    internal static class LevelsNamespace
    {
    }
}
