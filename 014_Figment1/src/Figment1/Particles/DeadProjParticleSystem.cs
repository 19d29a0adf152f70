/*
 * Two radial burst effects that fling particles outward from a point in random directions and slow
 * them to a stop by the end of their lives. Each subclass sets its ranges in InitializeConstants
 * and picks direction, speed, size and rotation in InitializeParticle. It then overwrites the
 * particle's acceleration with one derived from its velocity and lifetime. Update adds a whole
 * burst on every call where make is true, then advances the particles through the base Update.
 * Both systems draw with additive blending.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    class DeadProjParticleSystem : ParticleSystem
    {
        int maxXoffset;
        int maxYoffset;

        

        public DeadProjParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;

            minInitialSpeed = 40.0f;
            maxInitialSpeed = 80.0f;

            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;

            minLifetime = 0.8f;
            maxLifetime = 1f;

            minScale = .4f;
            maxScale = 1.8f;

            minNumParticles = 40;
            maxNumParticles = 50;

            minRotationSpeed = 0f;
            maxRotationSpeed = 0f;

            // Additive blending adds each particle's color onto what is behind it, so overlapping
            // particles brighten.
            spriteBlendMode = SpriteBlendMode.Additive;
        }


        protected override void 
            InitializeParticle(Particle p, Vector2 where)
        {
            float angle = RandomBetween(0, MathHelper.TwoPi);
            // The cosine and sine of one random angle form a unit vector, so the speed alone sets
            // how fast a particle leaves.
            Vector2 direction = new Vector2((float)Math.Cos(angle),
                                     (float)Math.Sin(angle));

            int xOffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            int yOffset = (int)RandomBetween(-maxYoffset, maxYoffset);
            Vector2 offset = new Vector2(xOffset, yOffset);

            float velocity = RandomBetween(minInitialSpeed,
                                           maxInitialSpeed);

            float acceleration = RandomBetween(minAcceleration,
                                               maxAcceleration);

            float lifetime = RandomBetween(minLifetime, maxLifetime);

            float scale = RandomBetween(minScale, maxScale);

            float rotationSpeed =
                  RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0, MathHelper.TwoPi);
            

            p.Initialize(where+offset, velocity * direction,
                         acceleration * direction, lifetime, scale,
                         rotationSpeed, rotation);
            // A constant acceleration of -velocity / lifetime cancels the start velocity exactly
            // at the end of life. Speed 60 with lifetime 0.8 gives 75 per second squared against
            // the direction of travel, which reaches zero after 0.8 seconds. This replaces the
            // acceleration passed to Initialize.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        /// <summary>
        /// Each call with make true adds a full burst of 40 to 50 particles, limited by the free
        /// pool, so callers pass true only on the update where a burst should start.
        /// </summary>
        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            AddParticles(where);

            base.Update(gameTime);
        }
    }

    /// <summary>
    /// The same radial burst, but faster (600 to 1600), longer-lived (0.4 to 1.6 seconds) and drawn
    /// 4.75 to 7.25 times larger, with 50 to 60 particles per burst.
    /// </summary>
    class BoyParticleSystem : ParticleSystem
    {
        int maxXoffset;
        int maxYoffset;



        public BoyParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;

            minInitialSpeed = 600.0f;
            maxInitialSpeed = 1600.0f;

            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;

            minLifetime = 0.4f;
            maxLifetime = 1.6f;

            minScale = 4.75f;
            maxScale = 7.25f;

            minNumParticles = 50;
            maxNumParticles = 60;

            minRotationSpeed = 0f;
            maxRotationSpeed = 0f;

            spriteBlendMode = SpriteBlendMode.Additive;
        }


        protected override void
            InitializeParticle(Particle p, Vector2 where)
        {
            float angle = RandomBetween(0, MathHelper.TwoPi);
            Vector2 direction = new Vector2((float)Math.Cos(angle),
                                     (float)Math.Sin(angle));

            int xOffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            int yOffset = (int)RandomBetween(-maxYoffset, maxYoffset);
            Vector2 offset = new Vector2(xOffset, yOffset);

            float velocity = RandomBetween(minInitialSpeed,
                                           maxInitialSpeed);

            float acceleration = RandomBetween(minAcceleration,
                                               maxAcceleration);

            float lifetime = RandomBetween(minLifetime, maxLifetime);

            float scale = RandomBetween(minScale, maxScale);

            float rotationSpeed =
                  RandomBetween(minRotationSpeed, maxRotationSpeed);
            // Rotation is the travel angle plus 270 degrees. Rotation speed is zero, so each
            // particle keeps that direction-based orientation for its whole life.
            float rotation = angle + MathHelper.ToRadians(270);


            p.Initialize(where+offset, velocity * direction,
                         acceleration * direction, lifetime, scale,
                         rotationSpeed, rotation);
            // As in the other system, this brings each particle's velocity to zero exactly when
            // its lifetime ends.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
                AddParticles(where);

            base.Update(gameTime);
        }
    }

}
