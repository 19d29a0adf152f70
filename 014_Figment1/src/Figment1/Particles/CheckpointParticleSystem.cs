/*
 * Emits a steady stream of large spinning sprites at a point for as long as the caller asks. Each
 * sprite fades in and out as it drifts downward and slows. Update spawns one to three particles
 * every 0.01 s while make is true. Draw scales and fades each particle by its age, at a depth the
 * caller supplies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Particles
{
    class CheckpointParticleSystem : ParticleSystem
    {
        float maxTimeToPuff;
        float timeToPuff = 0f;
        int maxXoffset, maxYoffset;
        public CheckpointParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects) 
        {
            this.texture = texture; Initialize();
        }

        protected override void InitializeConstants()
        {
            // Zero offsets make every particle start exactly at the given point.
            maxXoffset = 0;
            maxYoffset = 0;
            minInitialSpeed = 10;
            maxInitialSpeed = 10;
            maxTimeToPuff = .01f;
            minAcceleration = 10;
            maxAcceleration = 10;
            minLifetime = .05f;
            maxLifetime = .2f;
            minScale = 8.5f;
            maxScale = 8.5f;
            minNumParticles = 1;
            maxNumParticles = 3;
            minRotationSpeed = 10;
            maxRotationSpeed = 20;
            spriteBlendMode = SpriteBlendMode.Additive;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            float theta = RandomBetween(0, MathHelper.TwoPi);
            int xOffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            int yOffset = (int)RandomBetween(-maxYoffset, maxYoffset);
            Vector2 offset = new Vector2(xOffset, yOffset);
            
            
            float velocity = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0, MathHelper.TwoPi);
            // Velocity and acceleration point along +Y, which is downward on screen. The
            // acceleration is then replaced so that the 10 units/s speed is cancelled over one
            // lifetime.
            p.Initialize(where + offset, velocity * (Vector2.UnitY),
                acceleration * (Vector2.UnitY), lifetime, scale, rotationSpeed, rotation);
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime, float depth)
        {
            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    float age = p.TimeSinceStart / p.Lifetime;
                    // Alpha follows 3·age·(1−age): it is 0 at birth and death and peaks at 0.75
                    // halfway.
                    float currentAlpha = 3 * age * (1 - age);
                    Color color = new Color(new Vector4(1, 1, 1, currentAlpha));
                    // Scale grows from 75% to 100% of the particle's scale, so 8.5 goes from about
                    // 6.4 to 8.5.
                    float currentScale = p.Scale * (.75f + (.25f * age));
                    spriteBatch.Draw(texture, p.Position,
                        null, color, p.Rotation,
                        origin, currentScale, SpriteEffects.None, depth);
                }
            }
        }
        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            {
                // Time only counts down while particles are being made.
                timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (timeToPuff <= 0)
                {
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }
            }
            base.Update(gameTime);
            // Zeroing the countdown while idle makes the next Update with make set emit at once.
            if (!make) { timeToPuff = 0; };
        }
    }
}
