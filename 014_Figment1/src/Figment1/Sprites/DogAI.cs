namespace Figment1.Sprites
{
    /// <summary>
    /// The dog's AI states, as numbers in Enemy.currentAI: 0 is the stun every enemy shares,
    /// the dog starts at 1.
    /// </summary>
    public enum DogAI
    {
        Knockback = 0,
        Searching = 1,
        Chasing = 2,
        Boring = 3
    }
}
