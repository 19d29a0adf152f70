/*
 * A stationary checkpoint sprite with a number, an on/off animation taken from the level's LM, and
 * a thin collision box along the bottom of its frame. The constructor stores the level, position
 * and number, then loads its content with gravity turned off. Each Update chooses the on or off
 * animation from On. Once collide is set, a countdown toggles On at shrinking intervals until On
 * settles at true. Draw renders at the fixed layer depth 0.59.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Figment1.Sprites;

namespace Figment1
{
    class Checkpoint : Sprite
    {
        protected Texture2D texture;            //the icon to show the player
        protected Vector2 origin;               //the object's origin

        protected Microsoft.Xna.Framework.Audio.SoundEffect collectedSound;

        protected Sprites.Animation idleAnimation;

        public Microsoft.Xna.Framework.Color Color;

        /// <summary>
        /// Defines the number of the checkpoint
        /// </summary>
        public int number;
        protected string name;
        public Boolean collide;
        public Boolean On;
        /// <summary>
        /// Frames left before the next toggle of On; counts down only while collide is true and
        /// maxtimer is above 1.
        /// </summary>
        int timer = 20;
        /// <summary>
        /// Length of the current blink interval: 20 at first, then 10, then one less after each
        /// toggle, until it reaches 1 and the blinking stops.
        /// </summary>
        int maxtimer = 20;

        public Checkpoint() { }

        public Checkpoint(Level level, Vector2 position, int num) 
        {
            this.Level = level;
            Position = position;
            number = num;
            LoadContent();
        }

        public void LoadContent()
        {
            // Load animations.
            idleAnimation = level.LM.checkPointOff;
            PlayAnimation(idleAnimation);


            // Calculate bounds within texture size.
            origin = new Vector2(idleAnimation.FrameWidth / 2f, idleAnimation.FrameWidth / 2f);
            // Example with a 100x100 frame: width 45, height 20, top 80, left 0, so the box is a
            // strip along the bottom-left of the frame.
            int width = (int)(idleAnimation.FrameWidth * 0.45);
            int left = 0;
            int height = (int)(idleAnimation.FrameHeight * 0.2);
            int top = (idleAnimation.FrameHeight - height);


            // Zero gravity keeps the checkpoint fixed where it was placed.
            GravityAcceleration = 0;

            localBounds = new Rectangle(left, top, width, height);
        }

        public void Update(GameTime gameTime)
        {
            // The animation is chosen again on every call, so setting On from outside takes effect
            // on the next Update.
            if (On)
            {
                idleAnimation = level.LM.checkPointOn;
            }
            else
            {
                idleAnimation = level.LM.checkPointOff;
            }
            PlayAnimation(idleAnimation);

            // Trace: timer runs 20 down to 0, maxtimer drops to 10 and On flips; later intervals
            // are 10, 9, 8 … 2, each ending in a flip; when maxtimer reaches 1, On is forced true
            // and the outer condition fails from then on.
            if (collide && maxtimer > 1) 
            { 
                timer--; 
                if (timer < 1) { 
                    if (maxtimer == 20) maxtimer -= 10; 
                    else maxtimer--; 
                    if (maxtimer > 1) 
                    { 
                        timer = maxtimer; 
                        if (On) 
                        { 
                            On = false; 
                        } 
                        else 
                        { 
                            On = true; 
                        } 
                    } 
                    else 
                    { 
                        On = true; 
                    } 
                } 
            }
        }

        /// <summary>
        /// Replaces only the horizontal component of BaseVelocity and keeps the vertical one;
        /// SetVSpeed does the reverse.
        /// </summary>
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
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, 0.59f);
        }
    }
}
