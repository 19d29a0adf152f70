/*
 * Declares Figment.GameState, whose only value, Playing, is also its default.
 */
namespace Figment
{
    public enum GameState
    {
        Playing,
    }
}
