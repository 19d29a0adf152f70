/*
 * A collectible sprite whose texture is picked by a numeric style from the level's loaded content,
 * and which falls and bobs using the inherited Sprite physics. The constructor must set Level and
 * style before it calls LoadContent, because LoadContent reads both. Each Update either holds the
 * sprite still while its play animation runs, or applies physics and the bobbing offset. Style 2
 * switches back to the idle animation and restores gravity once its play animation ends.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class PowerUp : Sprite
    {
        protected Texture2D texture;
        protected Vector2 origin;

        public int style;

        protected Animation idleAnimation;
        public Animation playAnimation;

        public int offset = 0;
        public int hold = 0;
        public bool up = true;

        public Color Color;
        protected String name;

        public PowerUp(){}

        public PowerUp(Level level, Vector2 position, int style)
        {
            Level = level;
            Position = position;
            this.style = style;

            MaxJumpSpeed = -9000;
            
            LoadContent();
        }

        public void LoadContent()
        {
            // Only style 2 creates a play animation; for the other styles playAnimation stays
            // null.
            switch(style)
            {
                case 0:
                    texture = Level.LM.Blanket;
                    break;
                case 1:
                    texture = Level.LM.MilkAndCookies;
                    break;
                case 2:
                    texture = Level.LM.Bed;
                    playAnimation = new Animation(Level.LM.BedAnimation, 0.15f, true);
                    break;
                case 3:
                    texture = Level.LM.NightLight;
                    break;
                case 4:
                    break;
            }


            idleAnimation = new Animation(texture, 0.15f, true);

            origin = new Vector2(texture.Width / 2f, texture.Height / 2f);

            PlayAnimation(idleAnimation);
            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameHeight;
            int top = 0;
            // The bounds cover one whole animation frame, anchored at the local top-left corner.
            localBounds = new Rectangle(left, top, width, height);
        }

        public void Update(GameTime gameTime)
        {
            // While the play animation runs, the sprite is held still: gravity and both velocity
            // parts are zeroed and ApplyPhysics is not called.
            if(Animation == playAnimation)
            {
                GravityAcceleration = 0;
                SetSpeed(0);
                SetVSpeed(0);
            }
            else
            {
                ApplyPhysics(gameTime);
                if (IsOnGround)
                    SetSpeed(0);
                // The offset changes only on every sixth call, because hold is reset to 5 and must
                // count down to 0 first. It swings between -5 and 5 and turns around once it
                // passes -4 or 4. For example, starting at 0 and going up, it reaches -5 after
                // five steps and then climbs again.
                if (hold == 0)
                {
                    if (up)
                    {
                        offset--;
                        if (offset < -4)
                            up = false;
                    }
                    else
                    {
                        offset++;
                        if (offset > 4)
                            up = true;
                    }
                    hold = 5;
                }
                else
                    hold--;

                // The offset is added to the current Position on each call, not to a fixed base,
                // so the per-frame shift itself alternates between upward and downward.
                Position = new Vector2(Position.X, Position.Y + offset);
            }

            // When the style-2 play animation reaches its last frame, the idle animation resumes
            // and gravity is set back to 3500, so the physics branch above runs again.
            if (style == 2 && Animation==playAnimation && FrameIndex == playAnimation.FrameCount - 1)
            {
                PlayAnimation(idleAnimation);
                GravityAcceleration = 3500;
            }
        }

        public void SetSpeed(int speed)
        {
            BaseVelocity = new Vector2(speed, BaseVelocity.Y);
        }

        public void SetVSpeed(int speed)
        {
            BaseVelocity = new Vector2(BaseVelocity.X, speed);
        }

        public void stop()
        {
            BaseVelocity = new Vector2(0, 0);
            Velocity = new Vector2(0, 0);
            GravityAcceleration = 0;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Draws at layer depth 0.81 with no flipping.
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, 0.81f);
        }
    }
}
