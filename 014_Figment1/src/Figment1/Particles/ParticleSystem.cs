using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Particles
{
    /// <summary>
    /// Base of the particle systems: a fixed pool of howManyEffects * maxNumParticles particles.
    /// AddParticles takes free particles from the queue and starts them; Update ages them and
    /// returns the dead ones to the queue. Subclasses set the ranges in InitializeConstants.
    /// </summary>
    public abstract class ParticleSystem
    {
        protected static Random random = new Random();

        protected Texture2D texture;
        protected string textureFilename;
        protected Vector2 origin;
        protected int howManyEffects;

        protected Particle[] particles;
        protected Queue<Particle> freeParticles;

        protected SpriteBlendMode spriteBlendMode = SpriteBlendMode.AlphaBlend;

        protected float minInitialSpeed, maxInitialSpeed;
        protected float minAcceleration, maxAcceleration;
        protected float minLifetime, maxLifetime;
        protected float minScale, maxScale;
        protected float minRotationSpeed, maxRotationSpeed;
        protected int minNumParticles, maxNumParticles;

        protected ParticleSystem(int howManyEffects)
        {
            this.howManyEffects = howManyEffects;
        }

        /// <summary>
        /// Reads the constants, then fills the pool; every particle starts free.
        /// </summary>
        public void Initialize()
        {
            InitializeConstants();

            particles = new Particle[howManyEffects * maxNumParticles];
            freeParticles = new Queue<Particle>(howManyEffects * maxNumParticles);
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new Particle();
                freeParticles.Enqueue(particles[i]);
            }
            LoadContent();
        }

        /// <summary>
        /// Loads the texture by name when none was handed in, and centres the origin on it.
        /// </summary>
        protected virtual void LoadContent()
        {
            if (texture == null && textureFilename != null)
                texture = Level.Content.Load<Texture2D>(textureFilename);
            origin.X = texture.Width / 2;
            origin.Y = texture.Height / 2;
        }

        protected abstract void InitializeConstants();

        /// <summary>
        /// Starts a particle at where, moving in a random direction at a random speed.
        /// </summary>
        protected virtual void InitializeParticle(Particle p, Vector2 where)
        {
            float angle = RandomBetween(0, MathHelper.TwoPi);
            Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

            float velocity = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);

            p.Initialize(where, velocity * direction, acceleration * direction, lifetime, scale, rotationSpeed, RandomBetween(0, MathHelper.TwoPi));
        }

        /// <summary>
        /// Starts minNumParticles to maxNumParticles particles at where, as many as the pool has free.
        /// </summary>
        public virtual void AddParticles(Vector2 where)
        {
            int numParticles = random.Next(minNumParticles, maxNumParticles);
            for (int i = 0; i < numParticles && freeParticles.Count > 0; i++)
            {
                Particle p = freeParticles.Dequeue();
                InitializeParticle(p, where);
            }
        }

        /// <summary>
        /// Moves and ages the live particles; those that die go back to the free queue.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    p.Update(dt);
                    if (!p.Active)
                        freeParticles.Enqueue(p);
                }
            }
        }

        /// <summary>
        /// Draws the live particles into the caller's batch, fading in and out over their lives
        /// and growing from 75% to full scale.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            foreach (Particle p in particles)
            {
                if (!p.Active)
                    continue;
                float normalizedLifetime = p.TimeSinceStart / p.Lifetime;
                float alpha = 4 * normalizedLifetime * (1 - normalizedLifetime);
                Color color = new Color(new Vector4(1, 1, 1, alpha));
                float scale = p.Scale * (.75f + .25f * normalizedLifetime);
                spriteBatch.Draw(texture, p.Position, null, color, p.Rotation, origin, scale, SpriteEffects.None, .75f);
            }
        }

        public static float RandomBetween(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}
