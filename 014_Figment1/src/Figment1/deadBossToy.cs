/*
 * A defeated-boss sprite that waits, falls, then lands and switches to a different animation with
 * a one-time splash. Update counts fallTimer down first, then applies physics until IsOnGround. On
 * landing it clears horizontal speed, plays the boy animation, plays the splash cue once and
 * requests particles once, then counts dieTimer down before setting done. The particle system is
 * updated on every call but only asked to emit on the call that set makeBPS.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;
using Figment1.Particles;

namespace Figment1
{
    class deadBossToy : Sprite
    {
        public BoyParticleSystem BPS;
        public bool makeBPS;
        protected Texture2D texture;
        protected Vector2 origin;
        protected SoundEffect collectedSound;
        protected Animation idleAnimation;
        protected Animation boyAnimation;
        public bool dead;
        public Color Color;
        public bool done = false;
        public Cue toyCue;

        protected string name;
        public Vector2 whereBPS = Vector2.Zero;
        /// <summary>
        /// Both timers drop by one per Update call. fallTimer at 100 holds the sprite still for 100
        /// calls before it falls, and done is set on the 201st grounded call.
        /// </summary>
        public int dieTimer = 200;
        public int fallTimer = 100;
        /// <summary>
        /// once makes the sound and the particle burst happen on the first grounded call only.
        /// </summary>
        public bool once = true;
        /// <summary>
        /// Constructors
        /// </summary>
        public deadBossToy()
        {
        }
        public deadBossToy(Level level, Vector2 position)
        {
            this.Level = level;
            Position = position;
            MaxJumpSpeed = -9000.0f;

            // LoadContent has to run before the bounds are built, because they read
            // idleAnimation's frame size.
            LoadContent();

            //load animation stuff
            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameHeight;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);

            BPS = new BoyParticleSystem(1, level.LM.rain.Texture);
        }

        /// <summary>
        /// Loads the falling and landed animations and starts the falling one.
        /// </summary>
        public void LoadContent()
        {
            idleAnimation = this.Level.LM.bossDazeAnimation;
            boyAnimation = this.Level.LM.kidBlink;
            PlayAnimation(idleAnimation);

        }

        public void Update(GameTime gameTime)
        {
            //fall
            if (fallTimer < 1)
            {
                if (IsOnGround) //upon hitting the ground
                {

                    SetSpeed(0);
                    PlayAnimation(boyAnimation);
                    if (once)
                    {
                        makeBPS = true;
                        once = false;
                        toyCue = GameMain.soundbank.GetCue("bosssplash");
                        toyCue.Play();
                    }
                    // whereBPS follows the position on every grounded call, but particles are only
                    // requested on the first one.
                    whereBPS = Position;
                    //die
                    if (dieTimer > 0)
                    {
                        dieTimer--;
                    }
                    else
                    {
                        done = true;
                    }
                }
                else
                {
                    // Physics runs only while the sprite is airborne; once grounded it is no
                    // longer moved here.
                    base.ApplyPhysics(gameTime);
                }
            }
            else
            {
                fallTimer--;
            }

            BPS.Update(gameTime, makeBPS, whereBPS);
            // Cleared right after the particle update, so an emit request lasts for exactly one
            // call.
            makeBPS = false;
        }
        public void SetSpeed(int speed)
        {
            BaseVelocity = new Vector2(speed, BaseVelocity.Y);
        }
        public void SetVSpeed(int speed)
        {
            BaseVelocity = new Vector2(BaseVelocity.X, speed);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Particles are drawn first, then the sprite at depth .62 and scale 1.4.
            BPS.Draw(spriteBatch, gameTime);
            if (!IsOnGround)
            {
                // While airborne the sprite is tinted black with alpha 240; on the ground it is
                // drawn untinted in white.
                Draw(gameTime, spriteBatch, Position, SpriteEffects.None, new Color((byte)0, (byte)0, (byte)0, (byte)240), .62f, 1.4f);
            }
            else
            {
                Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color.White, .62f, 1.4f);

            }

        }//end of Draw method

    }//end of deadBossToy class
}
