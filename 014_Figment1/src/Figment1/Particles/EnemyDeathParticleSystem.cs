using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    /// <summary>
    /// The burst created when an enemy dies.
    /// </summary>
    class EnemyDeathParticleSystem : ParticleSystem
    {

        /// <summary>
        /// Both stay zero, so every particle starts exactly at the burst point.
        /// </summary>
        int maxXoffset;
        int maxYoffset;

        public EnemyDeathParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;
            // Equal minimum and maximum give each particle the same speed and lifetime; only
            // direction, scale and spin change.
            minInitialSpeed = 300;
            maxInitialSpeed = 300;
            minAcceleration = 10;
            maxAcceleration = 10;
            minLifetime = .8f;
            maxLifetime = .8f;
            minScale = 0.75f;
            maxScale = 1.25f;
            // Each burst asks for 50 to 60 particles, so bursts that come close together can use
            // up the pool sized by howManyEffects.
            minNumParticles = 50;
            maxNumParticles = 60;
            minRotationSpeed = -10;
            maxRotationSpeed = 10;
            // um, it looks like additive works pretty well too.
            spriteBlendMode = SpriteBlendMode.Additive;
        }
        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // First, we need to pick a direction. This picks a uniformly
            // distributed angle
            float angle = RandomBetween(0, MathHelper.TwoPi);

            // Next, we create a vector2 that will be our direction.
            Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

            // pick an amount to move from the original position
            int xOffset = (int)(RandomBetween(-maxXoffset, maxXoffset));
            int yOffset = (int)(RandomBetween(-maxYoffset, maxYoffset));
            Vector2 positionOffset = new Vector2((float)xOffset, (float)yOffset);

            // pick a speed.
            float speed = RandomBetween(minInitialSpeed, maxInitialSpeed);

            float acceleration = RandomBetween(minAcceleration, maxAcceleration);

            // pick a lifetime for the particle
            float lifetime = RandomBetween(minLifetime, maxLifetime);

            // pick some random variables
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0, MathHelper.TwoPi);

            // initialize the particle
            p.Initialize(
                where + positionOffset, // use given position plus some random
                speed * direction,  // velocity
                acceleration * direction, // acceleration
                lifetime,  // lifetime  (seconds)
                scale,  // scale
                rotationSpeed, // rotation speed
                rotation); // rotation
            // Replaces the random acceleration with one that brings the velocity to zero over the
            // lifetime. For example, 300 over 0.8 s gives a slowdown of 375 per second.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        /// <summary>
        /// Adds one full burst on every call where make is true, so callers should pass true for a
        /// single frame only.
        /// </summary>
        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
                AddParticles(where);
            // finally, update the particle system.
            base.Update(gameTime);
        }

    }
}
