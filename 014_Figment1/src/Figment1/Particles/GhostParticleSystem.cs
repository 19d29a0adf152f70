using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
namespace Figment1.Particles
{
    /// <summary>
    /// Spreads particles up to 15 units left or right of the emit point and moves them along +Y,
    /// which is downward in SpriteBatch screen space. It emits only while Update is called with
    /// make set.
    /// </summary>
    class GhostParticleSystem : ParticleSystem
    {
        private float maxTimeToPuff;
        private float timeToPuff;
        /// <summary>
        /// Controls how far the particles can move horizontally
        /// from exactly where they were created.
        /// </summary>
        private int maxXoffset;
        private int maxYoffset;

        /// <summary>
        /// Creates and initialises the particle system. 
        /// </summary>
        /// <param name="howManyEffects">
        /// The maximum number of particles in this system.
        /// </param>
        /// <param name="texture">
        /// The texture each particle is drawn with.
        /// </param>
        public GhostParticleSystem(int howManyEffects,Texture2D texture)
            : base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        /// <summary>
        /// Set up the constants that will control the particle creation.
        /// </summary>
        protected override void InitializeConstants()
        {
            // Offsets are truncated to whole units.
            maxXoffset = 15;
            maxYoffset = 0;
            minInitialSpeed = 100f;
            maxInitialSpeed = 100f;
            // This interval is shorter than a 60 Hz frame of about 0.0167 s, so at that rate every
            // Update with make set emits.
            maxTimeToPuff = 0.01f;         //seconds; how long to wait before next puff
            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;
            minLifetime = 0.1f;
            maxLifetime = 0.9f;
            minScale = 2.5f;
            maxScale = 3.75f;
            minNumParticles = 1;
            maxNumParticles = 10;
            minRotationSpeed = 10.0f;
            maxRotationSpeed = 30.0f;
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
            RandomBetween(0.0f, (float)Math.PI * 2.0f);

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
            // Motion is purely vertical. The acceleration set next makes speed reach zero at end
            // of life, for example -200 per second squared for a lifetime of 0.5 s.
            p.Initialize(where + offset, speed * Vector2.UnitY, accel * Vector2.UnitY, life,
                scale, rotation, startAngle);
            // Work out the particle acceleration.
            // We want the speed to fall off to zero over the course of
            // the particle's lifetime.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        /// <summary>
        /// Draws the active particles, fading them in and out
        /// over the course of their lives.
        /// </summary>
        /// <param name="depth">Layer depth to draw at.</param>
        
        public virtual void Draw(SpriteBatch spriteBatch,
            GameTime gameTime, float depth)
        {
            // Alpha follows 4x(1-x): 0 at birth and death, 1 at mid-life, and 0.75 at a quarter of
            // the way through. Scale grows from 75% to 100% of the particle's scale. minLifetime
            // 0.1 keeps the division nonzero.
            float life, height;
            Color color;
            float scale;
            // Go through each particle
            foreach (Particle particle in particles)
            {
                if (particle.Active)
                {
                    // Work out how far through their life
                    // they are as a value 0.0 - 1.0
                    life = particle.TimeSinceStart / particle.Lifetime;

                    // Work out what height they draw at,
                    // to interpolate up and down
                    // (http://www.wolframalpha.com/input/?i=max+of+4x(1-x)+at+x%3D0..1)
                    height = 4 * life * (1 - life);

                    // Work out what colour they draw at.
                    // We're using a three component vector
                    // to store colour, so we need to convert
                    // this to a Color value.
                    color = new Color(new Vector4(1, 1, 1, height));

                    // Work out what size they scale to
                    scale = particle.Scale * (0.75f + 0.25f * life);

                    // Draw this particular particle
                    spriteBatch.Draw(texture, particle.Position,
                                     null, color, particle.Rotation,
                                     origin, scale, SpriteEffects.None,
                                     depth);
                }
            }
        }
        /// <summary>
        /// Existing particles keep updating even when make is false; only new emission stops.
        /// </summary>
        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            {
                // If we should put some particles out, do so.
                if ((timeToPuff = timeToPuff - (float)gameTime.ElapsedGameTime.TotalSeconds) <= 0.0f)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }
            }
            base.Update(gameTime);

            if (!make)
            {
                // Cleared so the first Update after emission resumes emits immediately.
                timeToPuff = 0;
            }
        }


    }
}
