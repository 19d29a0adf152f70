/*
 * Emits a stream of additive-blended puffs while the caller asks for them, and fades each puff in
 * and out as it ages. The caller passes make and a position to Update every frame. A short
 * countdown decides when a burst is added through the base class, and the base update moves live
 * particles either way. InitializeParticle scatters each particle around the emit point and gives
 * it a deceleration that stops it at the end of its life. Draw turns each particle's age into its
 * alpha and size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Particles
{
    class ChaseParticleSystem : ParticleSystem
    {
        private float maxTimeToPuff;
        private float timeToPuff;

        private int maxXoffset;
        private int maxYoffset;
        
        public ChaseParticleSystem(int howManyEffects, Vector2 offsets, Texture2D texture)
            : base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
            maxXoffset = (int)offsets.X;
            maxYoffset = (int)offsets.Y;
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100;
            maxInitialSpeed = 100;
            maxTimeToPuff = .01f;
            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;
            minLifetime = 0.5f;
            maxLifetime = 2.5f;
            minScale = 2.5f;
            maxScale = 3.75f;
            minNumParticles = 20;
            maxNumParticles = 40;
            minRotationSpeed = 10f;
            maxRotationSpeed = 30;

            // additive blending is very good at making things glow.
            spriteBlendMode = SpriteBlendMode.Additive;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            float randomAngle = RandomBetween(0, 0);
            Vector2 direction = new Vector2((float)Math.Cos(randomAngle), (float)Math.Sin(randomAngle));
            // The horizontal scatter spans both sides of the emit point, but the vertical one runs
            // only from -maxYoffset to 0, so puffs start at or above the point in screen
            // coordinates.
            int xOffset = (int)(RandomBetween(-maxXoffset, maxXoffset));
            int yOffset = (int)(RandomBetween(-maxYoffset, 0));
            Vector2 offset = new Vector2(xOffset, yOffset);

            float velocity = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0, (float)Math.PI*2);

            p.Initialize(where + offset, velocity * direction,
                acceleration * direction, lifetime, scale, rotationSpeed, rotation);
            // Replaces the acceleration passed above with one that brings the velocity to zero
            // over the whole lifetime: a speed of 100 with a lifetime of 2 s gives -50 per second
            // squared.
            p.Acceleration = -p.Velocity/p.Lifetime;
        }

        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime, float depth)
        {
            float normalizedLifetime;
            float alpha;
            float scale;
            Color color;

            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    // The particle's age as a fraction of its lifetime, from 0 at birth to 1 at
                    // death.
                    normalizedLifetime = p.TimeSinceStart / p.Lifetime;

                    // A parabola that is 0 at birth and at death and peaks at 1 halfway through:
                    // at a fraction of 0.25 the alpha is 0.75.
                    alpha = 4.0f * normalizedLifetime * (1.0f - normalizedLifetime);

                    color = new Color(new Vector4(1, 1, 1, alpha));

                    // Grows from three quarters of the particle's scale at birth to its full scale
                    // at death.
                    scale = p.Scale * (.75f + .25f * normalizedLifetime);

                    spriteBatch.Draw(texture, p.Position, null, color,
                        p.Rotation, origin, scale, SpriteEffects.None, depth);
                }
            }

        }

        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            {
                timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // With maxTimeToPuff at 0.01 s, any frame step longer than that, such as 1/60 s,
                // adds a burst on every frame that make is true.
                if (timeToPuff <= 0)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }
            }

            // Runs whether or not make is set, so existing puffs keep moving and expiring after
            // emission stops.
            base.Update(gameTime);
            if(!make)
            {
            // Zeroing the countdown while idle makes the first frame with make set emit at once,
            // instead of waiting out a leftover delay.
            timeToPuff = 0;
            }
        }
    }
}
