using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    /// <summary>
    /// Emits bursts of 5 to 10 particles from one point, radiating in every direction, each time
    /// the puff timer runs out while Update is being called.
    /// </summary>
    class PowerUpParticleSystem : ParticleSystem
    {
        /// <summary>
        /// Controls how far the particles can move horizontally
        /// from exactly where they were created.
        /// </summary>
        private int maxXoffset;
        private int maxYoffset;
        private float maxTimeToPuff;
        private float timeToPuff;

        /// <summary>
        /// Creates and initialises the particle system.
        /// </summary>
        /// <param name="howManyEffects">
        /// The maximum number of particles in this system.
        /// </param>
        public PowerUpParticleSystem(int howManyEffects, string textureFileName)
            : base(howManyEffects)
        {
            textureFilename = textureFileName;
            Initialize();
        }

        /// <summary>
        /// Set up the constants that will control the particle creation.
        /// </summary>
        protected override void InitializeConstants()
        {
            // Zero offsets mean every particle starts exactly at the emit point.
            maxXoffset = 0;
            maxYoffset = 0;
            minInitialSpeed = 200;
            maxInitialSpeed = 200;
            maxTimeToPuff = 0.05f;         //seconds; how long to wait before next puff
            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;
            // With speed 200 falling to zero over 0.02 s, a particle travels only about 200 x 0.02
            // / 2 = 2 units.
            minLifetime = 0.02f;
            maxLifetime = 0.02f;
            minScale = 0.75f;
            maxScale = 1.0f;
            minNumParticles = 5;
            maxNumParticles = 10;
            minRotationSpeed = 10.0f;
            maxRotationSpeed = 15.0f;
            spriteBlendMode = SpriteBlendMode.Additive;
        }

        /// <summary>
        /// Initialises a particle.
        /// </summary>
        /// <param name="particle">The particle to initialise.</param>
        /// <param name="where">The initial position
        /// of the particle.</param>
        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // Work out an initial direction for the particle (not normalized).
            double a = RandomBetween(0.0f, (float)Math.PI * 2.0f);
            // Taking cos and sin of one angle gives a unit-length direction, so speed alone sets
            // the magnitude.
            Vector2 dir = new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
            
            int offsetX = (int)RandomBetween(-maxXoffset, maxXoffset);
            int offsetY = (int)RandomBetween(-maxYoffset, maxYoffset);
            Vector2 offset = new Vector2(offsetX, offsetY);
            float speed = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float accel = RandomBetween(minAcceleration, maxAcceleration);
            float life = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotation = RandomBetween(minRotationSpeed,
                maxRotationSpeed);
            float startAngle = RandomBetween(0, (float)Math.PI * 2);
            // The acceleration passed here is replaced just below: 200 / 0.02 gives a deceleration
            // of 10000 per second squared.
            p.Initialize(where + offset, speed * dir, accel * dir, life,
                scale, rotation, startAngle);
            // Work out the particle acceleration.
            // We want the speed to fall off to zero over the course of
            // the particle's lifetime.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        /// <summary>
        /// Emits particles at the given position at a regular interval
        /// and updates the particles.
        /// </summary>
        /// <param name="where">Position to emit at.</param>
        public void Update(GameTime gameTime, Vector2 where)
        {
            // If we should put some particles out, do so.
            if ((timeToPuff = timeToPuff - (float)gameTime.ElapsedGameTime.TotalSeconds) <= 0.0f)
            {
                // timeToPuff starts at 0, so the first Update emits at once. The reset drops any
                // overshoot instead of carrying it over.
                AddParticles(where);
                timeToPuff = maxTimeToPuff;
            }
            base.Update(gameTime);
        }

        
    }
}
