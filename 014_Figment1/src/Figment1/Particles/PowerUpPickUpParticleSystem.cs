using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    //project specific using
    using Figment1.Particles;
    using Figment1.Sprites;

    // Particle system for picking up a power-up
    class PowerUpPickUpParticleSystem : ParticleSystem
    {
        int maxXoffset, maxYoffset;

        /// <summary>
        /// The texture is stored before Initialize so particles created there can use it.
        /// </summary>
        public PowerUpPickUpParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;

            minInitialSpeed = 30;
            maxInitialSpeed = 90f;

            minAcceleration = 10f;
            maxAcceleration = 10f;

            minLifetime = 2f;
            maxLifetime = 2.5f;

            minScale = .2f;
            maxScale = .3f;

            minNumParticles = 30;
            maxNumParticles = 35;

            minRotationSpeed = 10f;
            maxRotationSpeed = 15f;

            // additional initializations to draw particles using additive
            // blending.
            spriteBlendMode = SpriteBlendMode.Additive;
        }

        /// <summary>
        /// Particles rise or fall along Y only; the spread comes from the random offset, not from a
        /// direction.
        /// </summary>
        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            double angle1 = RandomBetween(0, MathHelper.TwoPi);

            //offset
            int Xoffset = (int)RandomBetween(0, maxXoffset);
            // Offsets run from 0 to the maximum, so the spawn box extends only right and down from
            // where.
            int Yoffset = (int)RandomBetween(0, maxYoffset);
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
                where + offset, speed * Vector2.UnitY, acceleration * Vector2.UnitY, lifetime, scale, rotationSpeed, rotation);

            // Overrides the acceleration given above so that velocity reaches zero exactly at the
            // end of the lifetime: speed 60 over 2 seconds gives -30 per second.
            p.Acceleration = -p.Velocity / p.Lifetime;

        }// end of InitializeParticle(...) method

        public void Update(GameTime gameTime, bool make, Vector2 where, Vector2 Moffset)
        {
            // Offsets are refreshed on every call, before particles are made, so each burst uses
            // the current spread.
            maxXoffset = (int)Moffset.X;
            maxYoffset = (int)Moffset.Y;
            if (make)
            {
                AddParticles(where);
            }

            // update already existing particles

            base.Update(gameTime);
        }// end of Update(...) method
    }// end of class PowerUpPickUpParticleSystem
}// end of namespace
