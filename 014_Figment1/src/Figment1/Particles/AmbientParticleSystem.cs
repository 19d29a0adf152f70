using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    class AmbientParticleSystem : ParticleSystem
    {
        // Amount of time to wait between puffs of smoke.
        private float timeToPuff;

        private float timeBetweenPuffMin;
        private float timeBetweenPuffMax;
        int maxXoffset;
        int maxYoffset;

        public AmbientParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        /// <summary>
        /// Initializes constants specific to this particle system.
        /// </summary>
        protected override void InitializeConstants()
        {
            maxXoffset = 30;
            maxYoffset = 10;
            // Acceleration limits are zero because InitializeParticle replaces the acceleration
            // with a lifetime-based slowdown.
            minInitialSpeed = 50.0f;
            maxInitialSpeed = 100.0f;
            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;
            minLifetime = 1.5f;
            maxLifetime = 2.5f;
            minScale = 0.75f;
            maxScale = 1.0f;
            minNumParticles = 1;
            maxNumParticles = 2;
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            // Additive blending brightens overlapping particles instead of covering each other.
            spriteBlendMode = SpriteBlendMode.Additive;
            timeBetweenPuffMin = 0.5f;
            timeBetweenPuffMax = 0.75f;
            timeToPuff = RandomBetween(timeBetweenPuffMin, timeBetweenPuffMax);

        }

        // Initializes a particle at a random offset around the given position.
        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // Angle 90 degrees gives (0, 1) up to float rounding, so every particle starts moving
            // straight down in screen space.
            Vector2 direction = new Vector2(
                (float)Math.Cos(MathHelper.ToRadians(90)),
                (float)Math.Sin(MathHelper.ToRadians(90)));
            // Casting truncates toward zero, so 0 is picked more often than any other offset, e.g.
            // both -0.7 and 0.7 become 0.
            int randomXoffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            int randomYoffset = (int)RandomBetween(-maxYoffset, maxYoffset);

            Vector2 offset = new Vector2(randomXoffset, randomYoffset);

            float velocity = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0.0f, MathHelper.TwoPi);

            p.Initialize(where+offset, velocity * direction, acceleration * direction, lifetime,
                scale, rotationSpeed, rotation);
            // We constantly apply an acceleration in the
            // opposite direction of its velocity so the
            // particle slows down as it dies off.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        /// <summary>
        /// Adds a puff of particles at the specified position when it is due,
        /// then updates the system.
        /// </summary>
        public void Update(GameTime gameTime, Vector2 where)
        {

            // Clamped at zero so the exact equality test below still fires when a long frame
            // overshoots the remaining wait.
            timeToPuff = MathHelper.Max(timeToPuff -
                (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
            if (timeToPuff == 0.0f)
            {
                // Only one puff per call even if several intervals elapsed during a slow frame.
                AddParticles(where);
                // Set up the time to the next puff, picked at
                // random between timeBetweenPuffMin and
                // timeBetweenPuffMax.
                timeToPuff = RandomBetween(timeBetweenPuffMin, timeBetweenPuffMax);
            }
            // Runs every call, not only when a puff is added, so existing particles keep moving
            // and expire.
            base.Update(gameTime);
        }
    }
}
