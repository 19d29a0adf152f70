using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1.Particles
{
    /// <summary>
    /// Subclass of particle system that uses attributes particular to the boss particle
    /// effect.
    /// </summary>
    class BossParticleSystem : ParticleSystem
    {
        /// <summary>
        /// A steady stream of large particles around where while make is true.
        /// </summary>
        public BossParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;

            Initialize();
        }

        protected override void InitializeConstants()
        {
            // Spawns within 15 px either side; Y offset is zero.
            maxXoffset = 15;
            maxYoffset = 0;

            minInitialSpeed = 100f;
            maxInitialSpeed = 100f;

            // A puff every 0.01 s, so about every frame at normal frame rates.
            maxTimeToPuff = .01f;

            minAcceleration = 10;
            maxAcceleration = 10;

            minLifetime = .9f;
            maxLifetime = 1.9f;

            minScale = 6.5f;
            maxScale = 9.75f;

            minNumParticles = 1;
            maxNumParticles = 4;

            minRotationSpeed = 10;
            maxRotationSpeed = 30;

            spriteBlendMode = SpriteBlendMode.Additive;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {//end InitializeParticle
            //this one sets the particle direction 
            float dir = RandomBetween(0, MathHelper.TwoPi);
            Vector2 direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            //spawn it in a rage around the character
            int Xoffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            int Yoffset = (int)RandomBetween(-maxYoffset, maxYoffset);
            //we don't want to care about the y
            Vector2 Eoffsets = new Vector2(Xoffset, Yoffset);
            float speed = RandomBetween(minInitialSpeed, maxInitialSpeed);

            float acceleration = RandomBetween(minAcceleration, maxAcceleration);

            float lifetime = RandomBetween(minLifetime, maxLifetime);

            float scale = RandomBetween(minScale, maxScale);

            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);

            float rotation = RandomBetween(0, MathHelper.TwoPi);

            //final initilization of the particle
            p.Initialize(where + Eoffsets, speed * direction, acceleration * direction, lifetime, scale, rotationSpeed, rotation); 
            //setup the thing so the time it has for acceleration is = to its lifespan
            p.Acceleration = -p.Velocity / p.Lifetime;
        }//end InitializeParticle

        /// <summary>
        /// Takes an explicit layer depth instead of the base drawing.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime,float depth)
        {
            foreach (Particle particle in particles)
            {
                
                // If the particle is still alive, draw it.
                if (particle.Active)
                {
                    //do the computation assuming each particle has the same life time and we do linear interpolation
                    float quadraticParticleAlpha = particle.TimeSinceStart / particle.Lifetime;
                    // Alpha rises and falls: 0 at birth, 1 at half life, 0 at death; e.g. at 0.25
                    // it is 4 x 0.25 x 0.75 = 0.75.
                    float particleAlpha = 4.0f *
                            quadraticParticleAlpha * (1 - quadraticParticleAlpha);
                    Color color = new Color(new Vector4(1, 1, 1, particleAlpha));
                    // Grows from 75 % to full Scale over the life.
                    float scale = particle.Scale * (.75f + .25f * quadraticParticleAlpha);

                    spriteBatch.Draw(texture, particle.Position, null, color, particle.Rotation, origin, scale, SpriteEffects.None, depth);
                    
                }
            }//end foreach
        }

        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            {
                // The timer only runs while make is true.
                timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (timeToPuff <= 0)
                {
                    //make eminates around the player
                    AddParticles(where);
                    timeToPuff = maxTimeToPuff;
                }//end if timer elapsed
                
                
            }//end if you are making them do this stuff
            base.Update(gameTime);
            // Reset when stopped so the next start puffs at once.
            if (!make)
            {
                timeToPuff = 0;
            }
        }//end Update
        float timeToPuff;
        float maxTimeToPuff;

        int maxXoffset;
        int maxYoffset;
        
    }
}
