/*
 * Keeps every live projectile in one list, updates and draws them, and drops finished ones with a
 * dust puff. Draw caches the sprite batch, and Update later reads the viewport from it to cull
 * projectiles that leave the screen vertically. Culling therefore starts only after the first
 * Draw. At most one projectile is removed per Update, outside the loop, because removing from a
 * list inside foreach throws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;

namespace Figment1.Sprites
{
    class ProjectileManager
    {
        public List<Projectiles> projectiles = new List<Projectiles>();

        SpriteBatch spriteBatch;

        //for particle puffs when projectiles are lost
        public bool DPPSMake;
        public Vector2 DPPSWhere = Vector2.Zero;
        public bool SPSMake;

        //projectile smack particles!
        CombatParticleSystem DPPS;

        //projectile to be removed
        Projectiles deadproj;

        public ProjectileManager(Level level)
        {
            DPPS = new CombatParticleSystem(1, level.LM.smashDust);
        }

        public void addProjectile(Projectiles projectile)
        {
            projectiles.Add(projectile);
        }

        public void Update(GameTime gameTime, float y)
        {
            SPSMake = false;
            foreach (Projectiles p in projectiles)
            {
                if (spriteBatch != null)        //getting the cinderpine poop projectiles to disappear properly (not at y<0 but...)
                {
                    // Culls projectiles above 0 or below the viewport height plus y: with a 720 px
                    // viewport and a y of 300, anything below 1020 is culled.
                    if (p.Position.Y < 0 || p.Position.Y > (spriteBatch.GraphicsDevice.Viewport.Height + (int)y))
                        deadproj = p;
                }
                if (p.Update(gameTime))
                {
                    deadproj = p;
                }
            }
            // Only the last projectile flagged in this pass is removed; any others are caught on
            // later updates.
            if (deadproj != null)
            {
                projectiles.Remove(deadproj);
                if (!deadproj.combat)
                {
                    SPSMake = true;
                    DPPSMake = true;
                    // A non-combat projectile leaves a puff centred half its bounding width above
                    // its position. SPSMake stays true only until the next Update.
                    DPPSWhere = new Vector2(deadproj.Position.X, deadproj.Position.Y - deadproj.BoundingRectangle.Width/2);
                }
                deadproj = null;
            }
            DPPS.Update(gameTime, DPPSMake, DPPSWhere);
            DPPSMake = false;
        }

        public float FindAngle(float x1, float x2, float y1, float y2)
        {
            // Returns the angle from the vertical between two points, from 0 to π/2, the same
            // convention Projectiles uses for its velocity. A 3 by 3 offset gives π/4, zero
            // vertical distance gives π/2 through float infinity, and identical points give NaN.
            float opp = Math.Abs(x1 - x2);
            float adj = Math.Abs(y1 - y2);
            float angle = (float)Math.Atan(opp / adj);
            return angle;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
            foreach (Projectiles proj in projectiles)
            {
                proj.Draw(gameTime, spriteBatch);
            }
            DPPS.Draw(spriteBatch, gameTime);
        }
    }
}
