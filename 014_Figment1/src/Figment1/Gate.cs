/*
 * Holds the state of one gate: a camera position, a list of enemies, a threshold vector and a
 * Gating flag. set turns the flag on and reset turns it off. set keeps the caller's enemy list
 * itself rather than a copy, so later changes to that list show through Enemies. reset zeroes both
 * vectors and swaps in a new empty list instead of clearing the stored one, so the caller's list
 * is left as it was.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class Gate
    {
        Level level;
        List<Enemy> enemies;
        Vector2 cameraPosition;
        Vector2 threshold;
        bool gating;
        
        public Level Level { get { return level; } }
        public List<Enemy> Enemies { get { return enemies; } }
        public Vector2 CameraPosition { get { return cameraPosition; } }
        public Vector2 Threshold { get { return threshold; } }
        public bool Gating { get { return gating; } set { gating = value; } }
        
        public Gate(Level level)
        {
            this.level = level;
            cameraPosition = Vector2.Zero;
            gating = false;
            enemies = new List<Enemy>();
            threshold = Vector2.Zero;
        }
        
        public void set(Vector2 cameraPosition, List<Enemy> enemies, Vector2 threshold)
        {
            this.cameraPosition = cameraPosition;
            this.enemies = enemies;
            this.threshold = threshold;
            gating = true;
        }

        public void reset()
        {
            cameraPosition = Vector2.Zero;
            gating = false;
            enemies = new List<Enemy>();
            threshold = Vector2.Zero;
        }

    }
}
