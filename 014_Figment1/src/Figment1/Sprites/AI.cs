namespace Figment1.Sprites
{
    /// <summary>
    /// The dragonfly's AI states as Enemy.currentAI numbers: 0 is the shared stun state.
    /// </summary>
    public static class AI
    {
        public const int Stunned = 0;
        public const int Idle = 1;
    }
}
