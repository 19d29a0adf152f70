namespace Platforms.Stadia
{
    /// <summary>
    /// Ids of the player stats counted through StadiaPlayerStats.
    /// </summary>
    public static class StadiaStatIds
    {
        public const int numberOfDodges = 0;
        public const int numberOfTotalSwings = 1;
    }
}
