using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    //project specific using
    using Figment1.Particles;

    // Particle system shown while the dragonfly is invincible
    class DflyInvinceParticleSystem : ParticleSystem
    {

        /// <summary>
        /// Time left until the next puff is allowed, in seconds.
        /// </summary>
        private float maxTimeToPuff, timeToPuff;

        int maxXoffset;
        int maxYoffset;

        public DflyInvinceParticleSystem(int howManyEffects, Vector2 offsets, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;
            // Initialize runs before the offsets are stored; InitializeConstants does not use
            // them.
            Initialize();
            maxXoffset = (int)offsets.X;
            maxYoffset = (int)offsets.Y;
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100f;
            maxInitialSpeed = 100f;

            maxTimeToPuff = .01f;

            minAcceleration = 10f;
            maxAcceleration = 10f;

            minLifetime = .15f;
            maxLifetime = .2f;

            minScale = .5f;
            maxScale = .75f;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = 10f;
            maxRotationSpeed = 30f;

            // additional initializations to draw particles using additive
            // blending.
            spriteBlendMode = SpriteBlendMode.Additive;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            double angle1 = RandomBetween(0, MathHelper.TwoPi);

            //offset
            int Xoffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            // The vertical offset only goes from 0 up to the maximum above where; the horizontal
            // one spreads both ways.
            int Yoffset = (int)RandomBetween(-maxYoffset, 0);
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

            // Velocity reaches zero at the end of the lifetime: 100 over .2 seconds gives -500 per
            // second.
            p.Acceleration = -p.Velocity / p.Lifetime;

        }

        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime, float depth)
        {
            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    // Ranges from 0 to 1 over the particle's life.
                    float normalizedLifetime = p.TimeSinceStart / p.Lifetime;

                    // simple triangle wave; can also be sine wave ((float)Math.Sin(time * 10) + 1) / 2
                    // for pulsating brightness that is framerate independent.
                    float alpha = 4 * normalizedLifetime * (1 - normalizedLifetime);
                    Color color = new Color(new Vector4(1, 1, 1, alpha));

                    // in case You want to do additional interpolation of scale (e. g. to shrink
                    // the particle over time add this here, too
                    float scale = p.Scale * (.75f + .25f * normalizedLifetime);

                    spriteBatch.Draw(texture, p.Position, null, color,
                        p.Rotation, origin, scale, SpriteEffects.None, depth);
                }
            }// end of foreach(Particle...
        } // end of Draw(...) method

        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            {
                // At most one puff per interval of .01 seconds. At 60 frames per second that means
                // one every frame.
                if ((timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds) <= 0.0f)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }
            }

            // update already existing particles

            base.Update(gameTime);
            if (!make)
            {
                // Reset so the next time make is set, the first puff comes at once.
                timeToPuff = 0;
            }
        }// end of Update(...) method
    }// end of class DflyInvinceParticleSystem
}// end of namespace
