using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1
{
    /// <summary>
    /// A gem placed by Level.LoadGemTile at a tile centre. The game loads no gem art, so it has
    /// nothing to draw.
    /// </summary>
    class Gem
    {
        public Level Level;
        public Vector2 Position;

        public Gem(Level level, Vector2 position)
        {
            Level = level;
            Position = position;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
        }
    }
}
