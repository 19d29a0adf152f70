using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Figment1.Particles
{
    /// <summary>
    /// A subclass of ParticleSystem using particle effects
    /// to show the player casting.
    /// </summary>
    class PlayerCastingParticleSystem : ParticleSystem
    {
        int maxXoffset = 0;
        int maxYoffset = 0;
        float maxTimeToPuff = 0;
        float timeToPuff = 0;

        public PlayerCastingParticleSystem(int howManyEffects, string textureFileName, int xOffset)
            : base(howManyEffects)
        {
            textureFilename = textureFileName;
            // Initialize is called before maxXoffset is set, so InitializeConstants cannot depend
            // on xOffset.
            Initialize();

            maxXoffset = xOffset;
        }


        /// <summary>
        /// Set the values of all the constants related to
        /// casting particles.
        /// </summary>
        protected override void InitializeConstants()
        {
            maxYoffset = 0;
            // At most one burst every half second while casting.
            maxTimeToPuff = 0.5f;

            minInitialSpeed = 100.0f;
            maxInitialSpeed = 100.0f;

            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;

            minLifetime = 1.8f;
            maxLifetime = 1.8f;

            minScale = 0.5f;
            maxScale = 1.5f;

            minNumParticles = 10;
            maxNumParticles = 15;
            minRotationSpeed = 0f;
            maxRotationSpeed = 0f;

            spriteBlendMode = SpriteBlendMode.Additive;
        }


        /// <summary>
        /// Pick random values for all the parameters of a single
        /// casting particle. 
        /// </summary>
        /// <param name="p">The particle to initialize.</param>
        /// <param name="where">
        /// The origin of the particles, passed in from AddParticles.
        /// </param>
        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // Pick a random direction and circle around.
            float angle = RandomBetween(0, MathHelper.TwoPi); 
            // Randomly pick an offset for the starting position of
            // the particle from the circle region around the origin.
            int xOffset = (int)RandomBetween(0, maxXoffset);
            // maxYoffset is 0, so yOffset is always 0 and particles start on one horizontal line.
            int yOffset = (int)RandomBetween(-maxYoffset, maxYoffset);
            // Create the offset.
            Vector2 offset = new Vector2(xOffset, yOffset);
            // Randomly pick values for other parameters.
            float initialSpeed = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed,
                                                maxRotationSpeed);

            float timeSinceStart = 0.0f;
            // call Initialize on the Particle.
            p.Initialize(where + offset, // the computed starting position.
                        -initialSpeed * Vector2.UnitY, // the velocity of the particle
                        -acceleration * Vector2.UnitY, // particles accelerate upwards
                        lifetime,    // randomly chosen lifetime
                        scale,       // etc, etc, etc
                        rotationSpeed,
                        timeSinceStart);

            // Overrides the upward acceleration with one that brings velocity to zero exactly at
            // end of life: with speed 100 and lifetime 1.8, acceleration is about 55.6 downward,
            // so minAcceleration and maxAcceleration have no effect.
            p.Acceleration = -p.Velocity / p.Lifetime; // hack
        }


        /// <summary>
        /// Same drawing as the base class, but the effect is stronger
        /// in the middle of their lifetimes.
        /// </summary>
        /// <param name="spriteBatch">
        /// The SpriteBatch to draw with.
        /// </param>
        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime, float depth)
        {
            float normalizedLifetime, alpha, scale;
            Color color;

            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    normalizedLifetime = p.TimeSinceStart / p.Lifetime;

                    // Alpha peaks at 1 when normalizedLifetime is 0.5 and is 0 at both ends, for
                    // example 0.75 at 0.25.
                    alpha = 4 * normalizedLifetime * (1 - normalizedLifetime);

                    color = new Color(new Vector4(1, 1, 1, alpha));
                    // Scale grows from 75% to 100% of the particle's scale over its life.
                    scale = p.Scale * (.75f + .25f * normalizedLifetime);

                    spriteBatch.Draw(texture, p.Position, null, color,
                                     p.Rotation, origin, scale,
                                     SpriteEffects.None, depth);
                }
            }
        }

        /// <summary>
        /// Create new particles if they are turned on.
        /// then call the base class update
        /// </summary>
        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            {
                timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // The first burst comes on the first update with make set, since timeToPuff starts
                // at 0.
                if (timeToPuff <= 0)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }
            }
            

            
            base.Update(gameTime);

            if (!make)
            {
                // Resetting after the base update means the next cast emits immediately instead of
                // waiting out the old countdown.
                timeToPuff = 0;
            }
        }
    }
}
