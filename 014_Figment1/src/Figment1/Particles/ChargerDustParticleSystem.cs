using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Figment1.Particles
{
    /// <summary>
    /// A subclass of ParticleSystem using particle effects
    /// to simulate dust.
    /// </summary>
    class ChargerDustParticleSystem : ParticleSystem
    {
        int maxXoffset = 0;
        int maxYoffset = 0;
        float maxTimeToPuff = 0;
        float timeToPuff = 0;
        Vector2 maxOffsets;

        public ChargerDustParticleSystem(int howManyEffects, Texture2D texture, Vector2 offsets)
            : base(howManyEffects)
        {
            this.texture = texture;
            maxOffsets = offsets;
            // maxOffsets must be set before Initialize, because InitializeConstants reads it.
            Initialize();
        }

        public override void AddParticles(Vector2 where)
        {
            // how many particles are we going to make
            int numParticles = random.Next(minNumParticles, maxNumParticles);
            // Stops early when the pool runs out, so bursts are silently shortened rather than
            // failing.
            for (int i = 0; i < numParticles && freeParticles.Count > 0; i++)
            {
                // grab a particle from the freeParticles queue, and Initialize it.
                Particle p = freeParticles.Dequeue();
                InitializeParticle(p, where);
            }
        }
        /// <summary>
        /// Set the values of all the constants related to
        /// dust particles.
        /// </summary>
        protected override void InitializeConstants()
        {
            maxXoffset = (int)maxOffsets.X;
            maxYoffset = (int)maxOffsets.Y;
            // One burst every 25 milliseconds while charging, about one per frame at 60 frames per
            // second.
            maxTimeToPuff = .025f;

            minInitialSpeed = 25.0f;
            maxInitialSpeed = 45.0f;

            minAcceleration = 600.0f;
            maxAcceleration = 1300.0f;

            minLifetime = .1f;
            maxLifetime = .4f;

            minScale = 0.6f;
            maxScale = 1.0f;

            minNumParticles = 2;
            maxNumParticles = 5;

            minRotationSpeed = -MathHelper.PiOver2;
            maxRotationSpeed = MathHelper.PiOver2;
        }


        /// <summary>
        /// Pick a random distribution for the parameters of a single
        /// particle. 
        /// </summary>
        /// <param name="p">The dust particle to initialize.</param>
        /// <param name="where">
        /// The origin of the particle system passed into AddParticles and patched along to here.
        /// </param>

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // The dust always rises straight up:
            Vector2 direction = new Vector2(0, -1);

            // Get a random offset from the starting point of the dust
            // particle, scaled by the maximum offsets.
            int xOffset = (int)RandomBetween(-maxXoffset / 6, maxXoffset / 6);
            // Only upward from the origin, up to an eighth of the Y offset.
            int yOffset = (int)RandomBetween(-maxYoffset / 8, 0);

            Vector2 offset = new Vector2(xOffset, yOffset);

            // Get some parameters via random number generator:
            float initialSpeed = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed,
                                                maxRotationSpeed);

            // pick a random starting rotation.
            float rotation = RandomBetween(0, MathHelper.TwoPi);
            p.Initialize(where + offset,
                         initialSpeed * direction, 
                         acceleration * direction,
                         lifetime, 
                         scale, 
                         rotationSpeed,
                         rotation); 
        }



        /// <summary>
        /// Called when the particle system is set
        /// to draw itself.
        /// </summary>
        /// <param name="spriteBatch">
        /// The SpriteBatch to draw with.
        /// </param>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // normalized lifetime goes from 0 to 1. 0 when the particle is
            // just initialized, .5 when its at the half of its total lifetime,
            // and 1 when its lifetime is over (when IsAlive is false)
            float normalizedLifetime, alpha, scale;
            Color color;
            // the color scale factor of the dust particles is 0 (complete transparency) at the beginning of 
            // the particle's lifetime, becomes 1 at its halfpoint, and goes down to 0 at the end of the lifetime.
            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    normalizedLifetime = p.TimeSinceStart / p.Lifetime;

                    alpha = 4 * normalizedLifetime * (1 - normalizedLifetime);

                    color = new Color(new Vector4(1, 1, 1, alpha));
                    // Dust grows from 20% to full scale as it fades, so it looks like it spreads
                    // out.
                    scale = p.Scale * (.2f + .8f * normalizedLifetime);

                    spriteBatch.Draw(texture, p.Position, null, color,
                                     p.Rotation, origin, scale,
                                     SpriteEffects.None, 0.75f);
                }
            }
        }

        /// <summary>
        /// Create new particles if they are turned on.
        /// then call the base class update
        /// </summary>
        public void Update(bool makeParticles, GameTime gameTime, Vector2 where)
        {
            if (makeParticles)
            {
                timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (timeToPuff <= 0)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }
            }
            base.Update(gameTime);

            if (!makeParticles)
            {
                // Resetting after the base update makes the next charge emit on its first frame.
                timeToPuff = 0;
            }
        }
    }
}
