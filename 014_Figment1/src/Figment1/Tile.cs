using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Figment1.Sprites;

namespace Figment1
{
    struct Tile
    {
        /// <summary>
        /// Tiles form a 64 by 48 pixel grid; Size mirrors these constants as a Vector2.
        /// </summary>
        public const int Width = 64;
        public const int Height = 48;

        // The standard size of a tile.
        public static readonly Vector2 Size = new Vector2(Width, Height);

        // The actual texture for the tile, if the tile has one.
        public Texture2D Texture;

        // The tile's collision type.
        public TileCollision Collision;

        // The tile's sorting depth.
        public float Depth;

        /// <summary>
        /// frameIndex and time start at zero and are only useful when Animation is set.
        /// </summary>
        public int frameIndex;

        // an animation if the tile has one.
        public Animation Animation;

        public float time;

        /// <summary>
        /// Texture or animation may be null for a tile that draws nothing of that kind.
        /// </summary>
        public Tile(Texture2D texture, TileCollision collision, float depth, Animation animation)
        {
            Depth = depth;
            Texture = texture;
            Collision = collision;
            frameIndex = 0;
            Animation = animation;
            time = 0;
        }
    }
}
