/*
 * Produces a burst that throws 20 to 25 particles outward at 40 to 500 units per second, then
 * slows each one so it comes to rest as its lifetime ends. It relies on the base ParticleSystem
 * for direction, spin and drawing, and changes only the constants and the final acceleration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Particles
{
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(int howManyEffects, string textureFileName)
            : base(howManyEffects)
        {
            textureFilename = textureFileName;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            textureFilename = "explosion";

            minInitialSpeed = 40;
            maxInitialSpeed = 500;

            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;

            minLifetime = 0.5f;
            maxLifetime = 1.0f;

            minScale = 0.3f;
            maxScale = 1.0f;

            minNumParticles = 20;
            maxNumParticles = 25;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            spriteBlendMode = SpriteBlendMode.AlphaBlend;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            base.InitializeParticle(p, where);
            // Replaces the base acceleration: a particle launched at 500 with a 1 s life
            // decelerates at 500 units per second squared.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }
    }
}
