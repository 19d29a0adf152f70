/*
 * Kicks up two dust puffs at a landing point, one drifting up and left and one up and right. Each
 * slows to a stop over half a second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Particles
{
    class LandingDustParticleSystem : ParticleSystem
    {
        bool wasPositive = true;
        public LandingDustParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects) 
        {
            this.texture = texture;
            Initialize();
        }
        

        protected override void InitializeConstants()
        {
            minInitialSpeed = -100;
            maxInitialSpeed = -100;

            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;

            minLifetime = 0.5f;
            maxLifetime = 0.5f;

            minScale = 0.3f;
            maxScale = 0.3f;

            minNumParticles = 2;
            maxNumParticles = 2;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            spriteBlendMode = SpriteBlendMode.Additive;

        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            Vector2 direction = new Vector2((float)Math.Cos(MathHelper.ToRadians(20)), (float)Math.Sin(MathHelper.ToRadians(20)));
            // wasPositive flips for every particle, so the first of each pair gets the mirrored
            // direction. Each burst has exactly two particles, so the pattern repeats on every
            // landing.
            if (wasPositive)
            {
                direction.X *= -1;
                wasPositive = false;
            }
            else
            {
                wasPositive = true;
            }
            // The negative speed reverses the direction: -100 × (−cos 20°, sin 20°) gives about
            // (94, −34), moving right and up. The unmirrored particle gets (−94, −34).
            float velocity = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = RandomBetween(0f, (float)(Math.PI * 2));

            p.Initialize(where, velocity * direction, acceleration * direction, lifetime, scale, rotationSpeed, rotation);
            // A deceleration of -velocity/0.5 s brings each puff to rest as it expires.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }
    }
}
