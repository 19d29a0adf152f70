using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    /// <summary>
    /// The burst created when an attack hits.
    /// </summary>
    class CombatParticleSystem : ParticleSystem
    {

        int maxXoffset;
        int maxYoffset;

        public CombatParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            // Zero spread: sparks start at the hit point.
            maxXoffset = 0;
            maxYoffset = 0;
            minInitialSpeed = 400;
            maxInitialSpeed = 800;
            minAcceleration = 10;
            maxAcceleration = 10;
            // Short 0.1 to 0.4 s lives with high speed give a quick flash of sparks.
            minLifetime = .1f;
            maxLifetime = .4f;
            minScale = 0.5f;
            maxScale = 1.5f;
            minNumParticles = 40;
            maxNumParticles = 50;
            // Zero rotation speed keeps the sparks from spinning.
            minRotationSpeed = 0;
            maxRotationSpeed = 0;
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
            // Slows each spark to a stop at the end of its life. For example, 800 over 0.4 s gives
            // 2000 per second.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        /// <summary>
        /// Adds a burst on every frame where make is true.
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
