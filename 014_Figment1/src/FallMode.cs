/// <summary>
/// Where a falling tooth note lands.
/// </summary>
public enum FallMode
{
    Zone,
    PlayerDirection,
    StaticLocation,
}
