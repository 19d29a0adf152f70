/*
 * Builds a sprite that flies from a start point at a given speed and angle, with or without
 * gravity, and reports through Update when it has hit something. ProjectileManager calls Update
 * each frame and removes the projectile once it returns true.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;

namespace Figment1.Sprites
{
    class Projectiles : Sprite
    {
        Animation inFlight;
        Animation impact;

        public int damage;

        public int frameCountDown;

        //marginal attack info, useful for getting it's particle effect generation and such locations correctly
        public AttackProjectile attproj;
        /// <summary>
        /// False by default; ProjectileManager shows a dust puff only when a removed projectile has
        /// this unset.
        /// </summary>
        public bool combat;

        public Projectiles(Vector2 position, float speed, int direction, int down, float angle, Animation inFlight, Animation impact, int damage, bool gravity, Level level, AttackProjectile proj)
        {
            //marginal attack info for location
            attproj = proj;
            combat = false;

            Position = position;
            this.inFlight = inFlight;
            this.impact = impact;
            this.damage = damage;
            this.Level = level;
            // angle is measured from the vertical, and direction and down give the signs. Speed
            // 300 at angle 0 with down 1 gives (0, 300), and at π/2 with direction -1 it gives
            // about (-300, 0).
            Velocity = new Vector2((float)(Math.Sin(angle) * speed * direction), (float)(Math.Cos(angle) * speed * down));
            MaxMoveSpeed = speed;
            if (!gravity)
            {
                GravityAcceleration = 0f;
            }
            // The hit box is the central half of the in-flight frame in each dimension.
            localBounds = new Rectangle(this.inFlight.FrameWidth/4, this.inFlight.FrameHeight/4, this.inFlight.FrameWidth/2, this.inFlight.FrameHeight / 2);
            frameCountDown = this.impact.FrameCount;
            PlayAnimation(this.inFlight);
        }

        public bool Update(GameTime gameTime)
        {
            
            base.ApplyPhysics(gameTime);
            return Impact();
        }

        public bool Impact()
        {
            // halt comes from the Sprite base; only the value 3 counts as an impact here.
            if (this.halt == 3)
            {
                return true;
            }
            return false;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, (float)0.68);
        }
    }
}
