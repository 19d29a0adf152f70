/*
 * Holds a level's puzzle keys and targets and runs how they interact each frame. Update lets
 * either player character push a key that has grav set, with a strength chosen from how deeply the
 * character overlaps it. It replaces a key that has fallen far below the level with a new one
 * built from the key's home data. It also retires a key and a target together when they overlap
 * and share a color. These removals and the replacement are stored in fields during the loops and
 * applied only afterwards, because changing a List during foreach throws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1.Sprites
{
    class PuzzleManager
    {
        public List<PuzzleKey> keys = new List<PuzzleKey>();
        public List<Target> targets = new List<Target>();

        SpriteBatch spriteBatch;
        /// <summary>
        /// Pending changes for the current Update. Each field holds at most one object, so if
        /// several keys qualify in one frame, only the last one recorded is acted on. All three are
        /// reset to null once applied.
        /// </summary>
        PuzzleKey deadkey = null;
        PuzzleKey newkey = null;
        Target deadtarget = null;

        public void addKey(PuzzleKey key)
        {
            keys.Add(key);
        }
        public void addTarget(Target target)
        {
            targets.Add(target);
        }
        /// <summary>
        /// Counts targets whose X lies strictly within distance of center.X. Y is ignored, and an
        /// empty target list gives 0.
        /// </summary>
        public int checkArea(Vector2 center, int distance)
        {
            int value = 0;
            foreach (Target t in targets)
            {
                if (Math.Abs(t.Position.X - center.X) < distance)
                {
                    value++;
                }
            }
            return value;
        }

        public void Update(Aranha aranha, Sandman sandman, GameTime gameTime)
        {
            float penetrationDepth;
            int tempGravity;
            
            foreach (PuzzleKey key in keys)
            {
                if (aranha != null && key.grav && aranha.hit(key.BoundingRectangle))
                {
                    if (aranha.right)
                    {
                        // The argument order of GetIntersectionDepth follows the pusher's facing,
                        // and only the X depth is kept.
                        penetrationDepth = key.BoundingRectangle.GetIntersectionDepth(aranha.X1).X;
                    }
                    else
                    {
                        penetrationDepth = aranha.X1.GetIntersectionDepth(key.BoundingRectangle).X;
                    }

                    penetrationDepth = Math.Abs(penetrationDepth);
                    // Depth becomes a fraction of the key's width. For example, 12 pixels into a
                    // 32-pixel key gives 0.375 and picks 30, 24 pixels gives 0.75 and picks 45,
                    // and full width or more picks 70.
                    penetrationDepth /= key.BoundingRectangle.Width;

                    if (penetrationDepth >= 1f)
                    {
                        tempGravity = 70;
                    }
                    else if (penetrationDepth < .5f)
                    {
                        tempGravity = 30;
                    }
                    else
                    {
                        tempGravity = 45;
                    }

                    if (aranha.right)
                    {
                        // The third argument is 1 when the pusher faces right and -1 otherwise;
                        // 2000 is passed in both cases.
                        key.ApplyPhysics(tempGravity, 2000, 1, gameTime);
                    }
                    else
                    {
                        key.ApplyPhysics(tempGravity, 2000, -1, gameTime);
                    }
                }
                //if we have a sandman and the key has gravity and the sandman is hitting the key
                if (sandman != null && key.grav && sandman.hit(key.BoundingRectangle))
                {
                    //if sandman is facing right do one thing, otherwise do another
                    if (sandman.right)
                    {
                        // Same rule as for aranha above, so both characters can push the same key
                        // in one frame, each adding its own ApplyPhysics call.
                        penetrationDepth = key.BoundingRectangle.GetIntersectionDepth(sandman.X1).X;
                    }
                    else
                    {
                        penetrationDepth = sandman.X1.GetIntersectionDepth(key.BoundingRectangle).X;
                    }

                    penetrationDepth = Math.Abs(penetrationDepth);
                    penetrationDepth /= key.BoundingRectangle.Width;

                    if (penetrationDepth >= 1f)
                    {
                        tempGravity = 70;
                    }
                    else if (penetrationDepth < .5f)
                    {
                        tempGravity = 30;
                    }
                    else
                    {
                        tempGravity = 45;
                    }

                    if (sandman.right)
                    {
                        key.ApplyPhysics(tempGravity, 2000, 1, gameTime);
                    }
                    else
                    {
                        key.ApplyPhysics(tempGravity, 2000, -1, gameTime);
                    }
                }
                

                //if the key is WAY below the screen, get rid of it
                if (key.Position.Y >= (key.level.Height + 2) * Tile.Height && key != deadkey)
                {
                    // A key two tiles below the level's bottom edge is replaced; a 20-tile-high
                    // level with 32-pixel tiles gives a limit of y 704. The new key is built from
                    // the old key's level, home, name and pColor.
                    newkey = new PuzzleKey(key.level, key.home, key.name, key.pColor);
                    deadkey = key;
                }

                // The key updates after this frame's pushes, so their effect is included before
                // the target overlap test.
                key.Update(gameTime);
                foreach (Target t in targets)
                {
                    //if the t intersects us and the color is the same
                    if (t.BoundingRectangle.Intersects(key.BoundingRectangle) && t.Color == key.Color)
                    {
                        //get rid of the key
                        deadkey = key;
                        // A match needs overlapping rectangles and equal Color, and it queues the
                        // key and the target together.
                        deadtarget = t;
                    }

                }
            }
            foreach (Target t in targets)
            {
                t.Update(gameTime);
            }
            if (deadkey != null)
            {
                // Removal runs before the add, so a replaced key is dropped before its successor
                // joins the list.
                keys.Remove(deadkey);
                deadkey = null;
            }
            if (newkey != null)
            {
                addKey(newkey);
                newkey = null;
            }
            if (deadtarget != null)
            {
                targets.Remove(deadtarget);
                deadtarget = null;
            }
        }
        public float FindAngle(float x1, float x2, float y1, float y2)
        {
            float xdist = Math.Abs(x1 - x2);
            float ydist = Math.Abs(y1 - y2);
            // Returns the angle from the vertical in radians, between 0 and pi/2, because both
            // distances are absolute. A zero y distance gives infinity and so pi/2, and identical
            // points give NaN.
            float angle = (float)Math.Atan((double)xdist / ydist);
            return angle;
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
            // Keys are drawn first, then targets, using the batch passed in by the caller.
            foreach (PuzzleKey key in keys)
            {
                key.Draw(gameTime, spriteBatch);
            }
            foreach (Target t in targets)
            {
                t.Draw(gameTime, spriteBatch);
            }
        }
    }
}
