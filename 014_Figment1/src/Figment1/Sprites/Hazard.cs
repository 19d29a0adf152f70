/*
 * A short-lived projectile sprite that is launched at an angle and moved by tile-free physics
 * while its frame counter lasts. The constructor turns speed and angle into a velocity and sets
 * its bounds and animation. Update counts duration down once per call and marks the hazard dead
 * when the count reaches zero. A hazard built with a duration of zero or less never moves and is
 * never marked dead by Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Sprites
{
    class Hazard : Sprite
    {
        // motion properties
        public int duration;
        public AttackProjectile attproj;
        public Animation animation;
        public bool dead;
        public bool timer = true;
        /// <summary>
        /// constructs the hazard object. Sets its motion, bounds
        /// and lifetime and sets up the animation
        /// </summary>
        public Hazard(Vector2 position, float speed, int direction, int down, float angle, int damage, bool gravity, Level level, int duration, int hsize, int vsize, AttackProjectile proj, Animation anim)
        {
            attproj = proj;
            Position = position;
            // Flipped animations start 16 units higher than the given position.
            if (anim.Flip)
            {
                Position = new Vector2(position.X, position.Y - 16);
            }
            this.Level = level;
            


            // A duration of zero or less leaves the counter at its default of 0 and turns off the
            // timer, so dead is never set.
            if (duration > 0)
            {
                this.duration = duration;
            }
            else
            {
                timer = false;
            }
            // The angle is measured from the vertical: sine feeds X and cosine feeds Y, and
            // direction and down supply the signs. Angle 0, speed 5, down 1 gives (0, 5). Angle
            // π/2, direction -1 gives about (-5, 0).
            Velocity = new Vector2((float)(Math.Sin(angle) * speed * direction), (float)(Math.Cos(angle) * speed * down));
            MaxMoveSpeed = speed;
            animation = anim;
            if (!gravity)
            {
                GravityAcceleration = 0;
            }
            localBounds = new Rectangle(0, 0, hsize, vsize);

            PlayAnimation(anim);

        }

        /// <summary>
        /// updates the hazard
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // A duration of 3 moves the hazard on three calls, and it is marked dead on the
            // fourth.
            if (duration > 0)
            {
                duration--;
                base.ApplyPhysicsNoTiles(gameTime);
            }
            else
            {
                if (timer == true)
                {
                    dead = true;
                }
            }
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, .9f);
        }

    }
}
