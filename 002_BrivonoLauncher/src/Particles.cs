/*
 * Particle settings read from game data: a sprite sheet path and a column count, with the sprite
 * sheet itself attached by Game.
 */
using UnityEngine.Scripting;

namespace Brivono.Launcher
{
    [System.Serializable]
    [Preserve]
    internal class Particles
    {
        public string texturePath;
        public int columns;
        public RemoteValue<Visual> SpriteSheet { get; set; }
    }
}
