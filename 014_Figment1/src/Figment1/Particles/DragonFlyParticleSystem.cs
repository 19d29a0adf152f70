using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    /// <summary>
    /// The trail created by a flying dragonfly.
    /// </summary>
    class DragonFlyParticleSystem : ParticleSystem
    {

        // a helper that tells us how long we have to wait between puffs
        float maxTimeToPuff;
        /// <summary>
        /// Counts down in seconds; at zero or below, a puff is emitted and the timer goes back to
        /// maxTimeToPuff.
        /// </summary>
        float timeToPuff;
        int maxXoffset;
        int maxYoffset;

        public DragonFlyParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;
            // Speed is applied along +Y only, which is downward on screen, so the trail drifts
            // down.
            minInitialSpeed = 30;
            maxInitialSpeed = 90;
            maxTimeToPuff = .5f;
            minAcceleration = 10f;
            maxAcceleration = 10;
            minLifetime = 2f;
            maxLifetime = 2.5f;
            minScale = .2f;
            maxScale = .3f;
            minNumParticles = 30;
            maxNumParticles = 35;
            minRotationSpeed = 10;
            maxRotationSpeed = 15;
            // um, it looks like additive works pretty well too.
            spriteBlendMode = SpriteBlendMode.Additive;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // pick an amount to move from the original position
            int xOffset = (int)(RandomBetween(-maxXoffset / 3, maxXoffset / 3));
            // The Y spread runs from -4/5 to -1/5 of Moffset.Y. For example, 50 gives -40 to -10,
            // so particles start above where. Integer division truncates small offsets to zero.
            int yOffset = (int)(RandomBetween(-maxYoffset * 4/5, -maxYoffset/5));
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
                speed * Vector2.UnitY,  // velocity
                acceleration * Vector2.UnitY, // acceleration
                lifetime,  // lifetime  (seconds)
                scale,  // scale
                rotationSpeed, // rotation speed
                rotation); // rotation
            // Stops each particle exactly when its lifetime ends, overriding the acceleration
            // picked above.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }
        public void Update(GameTime gameTime, bool make, Vector2 where, Vector2 Moffset)
        {
            // The offsets are set before AddParticles so each puff uses the current Moffset.
            maxXoffset = (int)Moffset.X;
            maxYoffset = (int)Moffset.Y;
            if (make)
            {
                timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // if we can add particles, we add a new set of them to our list.
                if (timeToPuff <= 0)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }
            }
            // finally, update the particle system.
            base.Update(gameTime);
            if (!make)
            {
                // Resetting to zero means the first puff fires at once when make turns true again.
                timeToPuff = 0f;
            }
        }

    }
}
