namespace Figment1
{
    /// <summary>
    /// move direction for moving platform
    /// </summary>
    enum MoveDirection
    {
        /// <summary>
        /// Values are fixed at 0 to 3.
        /// </summary>
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3,
    }
}
