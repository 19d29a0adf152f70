/*
 * Four enemy styles, numbered implicitly 0 to 3 in declaration order.
 */
namespace Figment1.Sprites
{
    enum EnemyStyle
    {
        Normal,
        Passive,
        Calculating,
        Aggressive
    }
}
