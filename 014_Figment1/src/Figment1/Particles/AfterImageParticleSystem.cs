/*
 * Leaves fading copies of a sprite's current animation frame behind it. While puffs are requested,
 * Update runs a countdown and every 0.01 s spawns one motionless particle. It records in a ring
 * buffer which frame that particle shows and which way it faces. Draw then cuts that frame out of
 * the animation texture for each active particle. The texture and origin come from the animation
 * passed to the latest Update, so Draw always uses that strip.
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
    class AfterImageParticleSystem : ParticleSystem
    {
        float timeToPuff = 0f;
        float timeBetweenPuff;
        int[] frameIndeces;
        int framePoint = 0;
        public AfterImageParticleSystem(int howManyEffects)
            : base(howManyEffects) { Initialize(); }


        protected override void LoadContent()
        {
            
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 0.0f;
            maxInitialSpeed = 0.0f;

            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;

            minLifetime = 0.125f;
            maxLifetime = 0.125f;

            minScale = 1.0f;
            maxScale = 1.0f;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            spriteBlendMode = SpriteBlendMode.Additive;

            // With a 0.125 s life and a puff every 0.01 s, about twelve after-images are alive at
            // once.
            timeBetweenPuff = 0.01f;

            // With maxNumParticles at 1, the ring holds one entry per effect, and Draw reads it by
            // particle index.
            frameIndeces = new int[howManyEffects*maxNumParticles];
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            Vector2 direction = new Vector2((float)Math.Cos(MathHelper.ToRadians(90)), (float)Math.Sin(MathHelper.ToRadians(90)));

            float velocity = RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = RandomBetween(minLifetime, maxLifetime);
            float scale = RandomBetween(minScale, maxScale);
            float rotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            float rotation = 0f;

            p.Initialize(where, velocity * direction, acceleration * direction, lifetime, scale, rotationSpeed, rotation);
            // The deceleration -velocity/lifetime would stop a moving particle exactly as it
            // expires. Here velocity is zero, so particles stay where they spawn.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }
        public void Update(GameTime gameTime, Vector2 where, bool MakePuffs, bool right, Sprites.Animation currentAnim, int frame)
        {
            timeToPuff -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            texture = currentAnim.Texture;
            // The origin is the centre of one frame, using integer division: a 256-pixel strip
            // with 4 frames and height 64 gives (32, 32).
            origin.X = texture.Width / currentAnim.FrameCount / 2;
            origin.Y = texture.Height / 2;
            if (timeToPuff <= 0)
            {
                if (MakePuffs)
                {
                    // The stored frame is 1-based and its sign carries facing: frame 2 becomes 3,
                    // and facing right stores -3. The parameter is a copy, so the caller's value
                    // is unchanged.
                    frame++;
                    AddParticles(where);
                    if (right)
                    {
                        frame *= -1;
                    }
                    frameIndeces[framePoint++] = frame;
                    if (framePoint > frameIndeces.Length-1)
                    {
                        framePoint = 0;
                    }
                }
                // The countdown resets even when no puff is made, so turning puffs on waits at
                // most one interval.
                timeToPuff = timeBetweenPuff;
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            int i = -1;
            Color color;
            foreach (Particle p in particles)
            {
                i++;
                if (p.Active)
                {
                    float age = p.TimeSinceStart / p.Lifetime;
                    float alpha = 1;
                    // Every after-image is drawn white at half opacity, because alpha stays 1
                    // whatever the age.
                    color = new Color(new Vector4(1, 1, 1, .5f * alpha));
                    // Frames are treated as squares with sides equal to the texture height, so a
                    // stored -3 selects the square at x = 2 × height.
                    Rectangle frame = new Rectangle((Math.Abs(frameIndeces[i])-1)* texture.Height, 0, texture.Height, texture.Height);
                    // A negative entry means the copy was made facing right, so it is drawn
                    // mirrored.
                    if (frameIndeces[i] < 0)
                    {
                        spriteBatch.Draw(texture, p.Position, frame, color, 0, origin, 1, SpriteEffects.FlipHorizontally, .65f);
                    }
                    else
                    {
                        spriteBatch.Draw(texture, p.Position, frame, color, 0, origin, 1, SpriteEffects.None, .65f);
                    }
                }
            }
        }
    }
}
