/*
 * Pairs a level with a position. Both are set once in the constructor and are exposed afterwards
 * only through read-only properties.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class restartPosition
    {
        Level level;
        Vector2 position;

        public Level Level { get { return level; } }
        public Vector2 Position { get { return position; } }

        public restartPosition(Level level, Vector2 position)
        {
            this.level = level;
            this.position = position;
        }

    }
}
