using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
 
namespace Figment1.Particles
{
    /// <summary>
    /// Particle system that throws out a short upward splash of particles.
    /// </summary>
    class SplashParticleSystem : ParticleSystem
    {
        // The area within which the splash sources are randomly
        // distributed, relative to the source position.
        int maxXoffset, maxYoffset;
 
        public SplashParticleSystem(int howManyEffects, Texture2D texture):
            base(howManyEffects)
        {
            
            this.texture = texture;
 
            Initialize();
        }
 
        /// <summary>
        /// Initializes constants which control how the splash particles behave.
        /// </summary>
        protected override void InitializeConstants()
        {
            // Zero offsets place every particle exactly at the emit point.
            maxXoffset = 0;
            maxYoffset = 0;
 
            // Speed and lifetime have equal min and max, so every particle moves at 900 for 0.2 s.
            // Only scale and spin vary.
            minInitialSpeed = 900;
            maxInitialSpeed = 900;
 
            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;
 
            minLifetime = 0.2f;
            maxLifetime = 0.2f;
 
            minScale = 0.25f;
            maxScale = 0.45f;
 
            minNumParticles = 3;
            maxNumParticles = 5;
 
            minRotationSpeed = -10.0f;
            maxRotationSpeed = 10.0f;
 
            spriteBlendMode = SpriteBlendMode.Additive;
        }
 
        protected override void InitializeParticle(Particle p,
            Vector2 where)
        {
            // Angles from pi to 2pi have a negative sine, and screen Y grows downward, so every
            // particle heads into the upper half.
            float angle = RandomBetween(MathHelper.Pi, MathHelper.Pi + MathHelper.Pi);
            Vector2 direction = new Vector2(
                (float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
 
            int xPosOffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            int yPosOffset = (int)RandomBetween(-maxYoffset, maxYoffset);
            Vector2 offsetPosition = new Vector2(xPosOffset, yPosOffset);
 
            float initialSpeed = RandomBetween(minInitialSpeed, maxInitialSpeed);
 
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
 
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            
            float scale = RandomBetween(minScale, maxScale);
 
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float initialRotation = RandomBetween(0, MathHelper.TwoPi);
 
            p.Initialize(where + offsetPosition,
                initialSpeed * direction,
                acceleration * direction,
                lifetime,
                scale,
                rotationSpeed,
                initialRotation);
 
            // This replaces the acceleration just passed in, so velocity falls linearly to zero at
            // the end of life. A particle at 900 px/s with a 0.2 s lifetime decelerates at 4500
            // px/s² and travels about 90 px.
            p.Acceleration = -p.Velocity / p.Lifetime;
 
            
        }
        /// <summary>
        /// Updates the splash system, and adds new particles at the given
        /// position when make is true.
        /// </summary>
        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            // New particles are added only when make is true. Existing ones keep updating on every
            // call.
            if (make == true)
            {
                AddParticles(where);
            }
            base.Update(gameTime);
        }
    }
}
