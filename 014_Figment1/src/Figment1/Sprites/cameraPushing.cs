/*
 * Camera push directions: None is -1, and the four directions are 0 to 3.
 */
namespace Figment1.Sprites
{
    enum cameraPushing
    {
        None = -1,
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
    }
}
