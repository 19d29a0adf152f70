/*
 * Emits short-lived puffs of dust that rise from a point for as long as a caller keeps asking for
 * them. Update counts elapsed seconds down and adds a batch through AddParticles each time the
 * countdown runs out. InitializeParticle gives each taken particle an upward start, and Draw fades
 * each live particle in and out while it grows. The constructor stores the texture before
 * Initialize, which brings in the ranges set by InitializeConstants.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    class DashDustParticleSystem : ParticleSystem
    {
        int maxXoffset;
        int maxYoffset;

        float maxTimeToPuff;
        /// <summary>
        /// Seconds left until the next batch. No code sets it before the first Update, so it starts
        /// at zero and the first request puffs at once.
        /// </summary>
        float timeToPuff;

        public DashDustParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }


        /// <summary>
        /// Takes particles from freeParticles until the drawn count is reached or the queue is
        /// empty, so a full pool adds fewer particles or none and does not fail.
        /// </summary>
        public override void AddParticles(Vector2 where)
        {
            int howMany = random.Next(minNumParticles, maxNumParticles);

            for (int i = 0; i < howMany && freeParticles.Count > 0; i++)
            {
                Particle p = freeParticles.Dequeue();

                InitializeParticle(p, where);
            }
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 1;
            maxYoffset = -1;

            maxTimeToPuff = 0.025f;

            minInitialSpeed = 50.0f;
            maxInitialSpeed = 50.0f;

            minAcceleration = 600.0f;
            maxAcceleration = 1300.0f;

            minLifetime = 0.3f;
            maxLifetime = 0.3f;

            minScale = 0.8f;
            maxScale = 1.0f;

            minNumParticles = 7;
            maxNumParticles = 9;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // Direction (0, -1) points both velocity and acceleration toward smaller Y, so each
            // particle starts at 50 and speeds up as it rises on screen.
            Vector2 direction = new Vector2(0, -1);

            int xOffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            int yOffset = (int)RandomBetween(maxYoffset, maxYoffset);
            Vector2 offset = new Vector2(xOffset, yOffset);

            float velocity = RandomBetween(minInitialSpeed, maxInitialSpeed);

            float acceleration = RandomBetween(minAcceleration, maxAcceleration);

            float lifetime = RandomBetween(minLifetime, maxLifetime);

            float scale = RandomBetween(minScale, maxScale);

            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0, MathHelper.TwoPi);
            

            p.Initialize(
                where+offset, velocity * direction,
                acceleration * direction, lifetime,
                scale, rotationSpeed, rotation);
        }



        /// <summary>
        /// With 1/60-second frames the countdown goes 0, then below zero and puff, reset to 0.025,
        /// then 0.0083, then below zero and puff, so a batch lands every second frame. Resetting to
        /// zero when makeParticles is false makes the next request puff on its first frame.
        /// </summary>
        public void Update(bool makeParticles, GameTime gameTime, Vector2 where)
        {
            if (makeParticles)
            {
                timeToPuff -=
                (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (timeToPuff <= 0.0f)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }

                
            }

            base.Update(gameTime);
            if (!makeParticles)
            timeToPuff = 0f;
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            foreach (Particle p in particles)
            {
                if (p.Active == false)
                    continue;

                float normalizedLifetime = p.TimeSinceStart / p.Lifetime;

                // 4t(1 - t) is 0 at birth, peaks at 1 when t is 0.5 and falls back to 0 at death,
                // so each puff fades in and then out.
                float alpha = 4 * normalizedLifetime * (1 - normalizedLifetime);

                Color color = new Color(new Vector4(1, 1, 1, alpha));

                // Drawn size grows from 20% of the particle's scale at birth to 100% at the end of
                // its life.
                float scale = p.Scale * (.2f + .8f *
                              normalizedLifetime);

                spriteBatch.Draw(texture, p.Position, null, color,
                         p.Rotation, origin, scale, SpriteEffects.None, .75f);
            }
        }
    }
}
