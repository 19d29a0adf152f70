using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Figment1.Particles
{
    //project specific using
    using Figment1.Particles;
    using Figment1.Sprites;

    // Particle system for blocked projectiles
    class BlockProjParticleSystem : ParticleSystem
    {
        int maxXoffset, maxYoffset;

        /// <summary>
        /// The texture is stored before Initialize so particles created there can use it.
        /// </summary>
        public BlockProjParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;

            minInitialSpeed = 470;
            maxInitialSpeed = 610f;

            minAcceleration = 100f;
            maxAcceleration = 100f;

            minLifetime = .1f;
            maxLifetime = .3f;

            minScale = .2f;
            maxScale = .9f;

            minNumParticles = 20;
            maxNumParticles = 30;

            minRotationSpeed = 10f;
            maxRotationSpeed = 20f;

            // additional initializations to draw particles using additive
            // blending.
            spriteBlendMode = SpriteBlendMode.Additive;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            //direction
            double angle = RandomBetween(0, MathHelper.TwoPi);
            // Unit vector for a random angle, so particles burst evenly in every direction.
            Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

            //offset
            int Xoffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            // The offset maxima stay 0 here, so every particle starts exactly at where.
            int Yoffset = (int)RandomBetween(-maxYoffset, maxYoffset);
            Vector2 offset = new Vector2(Xoffset, Yoffset);

            //speed, acceleration, lifetime, etc...
            float speed = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0, MathHelper.TwoPi);

            // then compute the velocity based on that direction and the
            // determined initial speed
            p.Initialize(
                where + offset, speed * direction, acceleration * direction, lifetime, scale, rotationSpeed, rotation);

            // Replaces the acceleration passed above so each particle stops just as it expires:
            // speed 500 with lifetime .2 gives -2500 per second along its direction.
            p.Acceleration = -p.Velocity / p.Lifetime;

        }// end of InitializeParticle(...) method

        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            // Each call with make set adds a whole burst of 20 to 30 particles, so callers should
            // set it for one frame only.
            if (make)
            {
                AddParticles(where);
            }

            // update already existing particles

            base.Update(gameTime);
        }// end of Update(...) method
    }// end of class BlockProjParticleSystem
}// end of namespace
