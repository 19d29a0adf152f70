#region Using Statements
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
    /// Subclass of particle system that uses attributes particular to the super bounce particle
    /// effect.
    /// </summary>
    class SuperBounceParticleSystem : ParticleSystem
    {
        public SuperBounceParticleSystem(int howManyEffects, Texture2D texture) :
            base(howManyEffects)
        {
            this.texture = texture;

            Initialize();
        }
        /// <summary>
        /// Reset to zero in InitializeConstants and then set on every Update call from Moffset.
        /// </summary>
        int maxXoffset;
        int maxYoffset;
        protected override void InitializeConstants()
        {
            maxXoffset = 0;
            maxYoffset = 0;

            minInitialSpeed = 10;
            maxInitialSpeed = 20;

            minAcceleration = 10.0f;
            maxAcceleration = 10.0f;

            minLifetime = .1f;
            maxLifetime = 2f;

            minScale = .2f;
            maxScale = .3f;

            minNumParticles = 1;
            maxNumParticles = 40;

            minRotationSpeed = 10;
            maxRotationSpeed = 15f;

            spriteBlendMode = SpriteBlendMode.Additive;

        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {//end InitializeParticle
            float direction = RandomBetween(0.0f, MathHelper.TwoPi);
            // Offsets run only from zero to the maximum, so the spread goes right and down from
            // where, never left or up.
            int Xoffset = (int)RandomBetween(0.0f, maxXoffset);
            int Yoffset = (int)RandomBetween(0.0f, maxYoffset);
            Vector2 offsets = new Vector2(Xoffset, Yoffset);
            float speed = RandomBetween(minInitialSpeed, maxInitialSpeed);

            float acceleration = RandomBetween(minAcceleration, maxAcceleration);

            float lifetime = RandomBetween(minLifetime, maxLifetime);

            float scale = RandomBetween(minScale, maxScale);

            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);

            float rotation = RandomBetween(0, MathHelper.TwoPi);
            
            //final initilization of the particle
            p.Initialize(where + offsets, speed * Vector2.UnitY, acceleration * Vector2.UnitY, lifetime, scale, rotationSpeed, rotation); 
            //setup the thing so the time it has for acceleration is = to its lifespan
            p.Acceleration = -p.Velocity / p.Lifetime;
        }//end InitializeParticle

        public void Update(GameTime gameTime, bool make, Vector2 where, Vector2 Moffset)
        {
            maxXoffset = (int)Moffset.X;
            maxYoffset = (int)Moffset.Y;
            // With make held true, a burst is added every frame.
            if (make)
            {
                //make eminates around the character... could also eminate from the bottom...
                AddParticles(where);

            }//end if you are making them do this stuff
            //then do what all particles do
            base.Update(gameTime);
        }//end Update
        
    }
}
