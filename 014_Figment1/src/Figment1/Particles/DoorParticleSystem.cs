using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Figment1.Particles
{
    /// <summary>
    /// Short additive burst of particles used around doors, scattered inside a box set by the
    /// offsets.
    /// </summary>
    class DoorParticleSystem: ParticleSystem
    {
        Vector2 maxOffsets;
        int maxYoffset;
        int maxXoffset;

        public DoorParticleSystem(int howManyEffects, Texture2D texture, Vector2 offsets)
            : base(howManyEffects)
        {
            this.texture = texture;
            this.maxOffsets = offsets;
            // Initialize calls InitializeConstants, so maxOffsets has to be assigned before this
            // call.
            Initialize();
        }
        

        protected override void InitializeConstants()
        {
            // Identify convenient constants used in the routine below
            maxXoffset = (int)maxOffsets.X;
            maxYoffset = (int)maxOffsets.Y;
            // Adjustable properties of the particles
            minInitialSpeed = 600;
            maxInitialSpeed = 850;
            minAcceleration = 10;
            // Equal min and max make acceleration fixed; it is replaced in InitializeParticle
            // anyway.
            maxAcceleration = 10;
            minLifetime = .4f;
            maxLifetime = .6f;
            minScale = .2f;
            maxScale = 1;
            minNumParticles = 8;
            maxNumParticles = 10;
            minRotationSpeed = 0;
            maxRotationSpeed = 0;
            spriteBlendMode = SpriteBlendMode.Additive;
        }
        
        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // Compute a random angle and scaled unit vector in that direction
            float angle = RandomBetween(0, MathHelper.TwoPi);
            Vector2 direction = new Vector2(
                (float)Math.Cos(angle), (float)Math.Sin(angle));

            //placement
            
            int xADD = (int)RandomBetween(0, maxXoffset);
            // The negative Y range places particles above the spawn point, because screen Y grows
            // downward.
            int yADD = (int)RandomBetween(0, -maxYoffset);
            Vector2 add = new Vector2(xADD, yADD);

            // Pick random values for the other properties
            float initialSpeed = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);

            // Pick a random starting rotation angle
            float rotate = RandomBetween(0, MathHelper.TwoPi);

            // Initialize the particle for activation
            p.Initialize(where + add, direction * initialSpeed,
                direction * acceleration, lifetime, scale, rotationSpeed,
                rotate);

            // Reduce the acceleration used to slow down the particle
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        public void Update(GameTime gameTime, Vector2 where, bool make)
        {
            // Particles are only emitted on frames where make is true; existing particles keep
            // updating either way.
            if (make)
            {
                AddParticles(where);
            }

            // Update all of the active particles
            base.Update(gameTime);
        }




    }
}
