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
    /// Subclass of particle system that uses attributes particular to the evil puff particle
    /// effect.
    /// </summary>
    class EvilParticleSystem : ParticleSystem
    {
        /// <summary>
        /// Seconds until the next puff; a random interval of 0.5 to 0.75 s between puffs.
        /// </summary>
        float timeToPuff = 0;

        float timeBetweenPuffMin;
        float timeBetweenPuffMax;

        int maxXoffset;
        int maxYoffset;

        /// <summary>
        /// The offsets give how far particles spawn to either side and above where.
        /// </summary>
        public EvilParticleSystem(int howManyEffects, Texture2D texture, Vector2 offsets) :
            base(howManyEffects)
        {
            maxXoffset = (int)offsets.X;
            maxYoffset = (int)offsets.Y;
            this.texture = texture;

            Initialize();
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 350;
            maxInitialSpeed = 500;

            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;

            minLifetime = .5f;
            maxLifetime = 1.5f;

            minScale = 1.75f;
            maxScale = 3.0f;

            minNumParticles = 1;
            maxNumParticles = 10;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            spriteBlendMode = SpriteBlendMode.Additive;

            timeBetweenPuffMin = .5f;
            timeBetweenPuffMax = .75f;
            timeToPuff = RandomBetween(timeBetweenPuffMin,timeBetweenPuffMax);

        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {//end InitializeParticle
            //this one sets the particle direction 
            Vector2 direction = new Vector2(
                (float)Math.Cos(MathHelper.ToRadians(270)),
                (float)Math.Sin(MathHelper.ToRadians(270)));
            //spawn it in a rage around the character bottom
            int Xoffset = (int)RandomBetween(-maxXoffset, maxXoffset);
            // Y offset is never positive, so puffs start at or above where.
            int Yoffset = (int)RandomBetween(-maxYoffset, 0);
            Vector2 offsets = new Vector2(Xoffset, Yoffset);

            float speed = RandomBetween(minInitialSpeed, maxInitialSpeed);
            
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);

            float lifetime = RandomBetween(minLifetime, maxLifetime);

            float scale = RandomBetween(minScale, maxScale);

            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);

            float rotation = RandomBetween(0, MathHelper.TwoPi);

            //final initilization of the particle is to go up
            p.Initialize(where + offsets, speed * direction, acceleration * direction, lifetime, scale, rotationSpeed, rotation); 
            //setup the thing so the time it has for acceleration is = to its lifespan
            p.Acceleration = -p.Velocity / p.Lifetime;
        }//end InitializeParticle

        public void Update(GameTime gameTime, Vector2 where)
        {
            //the puff time does not follow the same convention as the other things because it does not constantly make stuff
            //count down
            timeToPuff = MathHelper.Max(timeToPuff - (float)gameTime.ElapsedGameTime.TotalSeconds,0.0f);
            //if our count down is about to run out add particles and reset the timer
            if (timeToPuff == 0.0f)
            {
                //make eminates around the character... could also eminate from the bottom...
                AddParticles(where);
                //reset it for an offset random between the to given is you are making them do this stuff
                timeToPuff = RandomBetween(timeBetweenPuffMin, timeBetweenPuffMax);
            }//end countdown
            //then do everything all particles do
            base.Update(gameTime);
        }//end Update
    }
}
