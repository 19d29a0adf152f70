#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;
#endregion

namespace Figment1.Particles
{
    /// <summary>
    /// Subclass of particle system that uses attributes particular to the boss death particle
    /// effect.
    /// </summary>
    class BossDeathParticleSystem : ParticleSystem
    {
        /// <summary>
        /// One large burst in all directions for each Update call made with make true.
        /// </summary>
        public BossDeathParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;

            Initialize();
        }

        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;

            minInitialSpeed = 600;
            maxInitialSpeed = 1600;

            minAcceleration = 10;
            maxAcceleration = 10;

            minLifetime =  .4f;
            maxLifetime = 1.6f;

            minScale = 4.75f;
            maxScale = 7.25f;

            // 50 to 60 particles per burst, so make should be true only on the frames a burst is
            // wanted.
            minNumParticles = 50;
            maxNumParticles = 60;

            minRotationSpeed = -20;
            maxRotationSpeed = 20;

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
        /// With make true every frame a new burst is added each frame.
        /// </summary>
        public void Update(GameTime gameTime, bool make, Vector2 where)
        {
            if (make)
            {
                //insert particle everythang!
                AddParticles(where);
                
            }//end if you are making them do this stuff
            base.Update(gameTime);
        }//end Update

        int maxXoffset;
        int maxYoffset;
        
    }
}
