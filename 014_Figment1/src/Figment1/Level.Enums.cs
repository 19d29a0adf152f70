using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Figment1.Sprites;
using Figment1.Particles;

namespace Figment1
{
    /// <summary>
    /// The order matters because the values are fixed numbers.
    /// </summary>
    enum playerSelect
    {
        none = 0,
        sandman = 1,
        aranha = 2,
    }

    enum PuzzleColor
    {
        /// <summary>
        /// Signed values centered on Yellow.
        /// </summary>
        Red = -1,
        Yellow = 0,
        Blue = 1,
    }

    /// <summary>
    /// Collision type for a tile.
    /// </summary>
    enum TileCollision
    {
        /// <summary>
        /// A passable tile is one which does not hinder player motion at all.
        /// </summary>
        Passable = 0,

        /// <summary>
        /// An impassable tile is one which does not allow the player to move through
        /// it at all. It is completely solid.
        /// </summary>
        Impassable = 1,

        /// <summary>
        /// A platform tile is one which behaves like a passable tile except when the
        /// player is above it. A player can jump up through a platform as well but 
        /// cannot fall down through the top of it.
        /// </summary>
        Platform = 2,

        /// <summary>
        /// No summary is given for Deadly; how it behaves is decided by code that reads this value.
        /// </summary>
        Deadly = 3,
    }
}
