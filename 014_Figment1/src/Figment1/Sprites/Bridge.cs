/*
 * A Door with three animations, loaded from the folder "Sprites/<spriteSet>/" as First, Second and
 * Third. It starts on the looping first animation. changeState switches to the non-looping second
 * one, and Update moves on to the looping third one once the second has reached its last frame.
 * The collision box always covers the whole frame. It cannot move, because its speed and
 * acceleration are zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Sprites
{
    class Bridge : Door
    {
        private Animation firstAnimation;
        private Animation secondAnimation;
        private Animation thirdAnimation;
        private Animation currentAnimation;
        /// <summary>
        /// Set to 1 in the constructor and not changed anywhere in this class.
        /// </summary>
        public int state;
        public Bridge(Level level, Vector2 position, String spriteSet)
        {
            this.Level = level;
            Position = position;
            MaxMoveSpeed = 0;
            MoveAcceleration = 0;
            LoadContent(spriteSet);
            maxHP = -1;
            HP = maxHP;
            state = 1;
        }

        public void LoadContent(String spriteSet)
        {
            // Example: spriteSet "Wood" becomes "Sprites/Wood/", so the textures load from
            // "Sprites/Wood/First", "Sprites/Wood/Second" and "Sprites/Wood/Third".
            spriteSet = "Sprites/" + spriteSet + "/";
            firstAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "First"), 0.15f, true);
            secondAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Second"), 0.15f, false);
            thirdAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Third"), 0.15f, true);
            currentAnimation = firstAnimation;
            PlayAnimation(currentAnimation);

            // Calculate bounds within texture size.
            int width = firstAnimation.FrameWidth;
            int left = 0;
            int height = firstAnimation.FrameHeight;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);


        }

        /// <summary>
        /// Only sets currentAnimation and the hitbox; the new animation starts playing at the next
        /// Draw, which calls PlayAnimation.
        /// </summary>
        public void changeState()
        {
            currentAnimation = secondAnimation;
            int width = secondAnimation.FrameWidth;
            int left = 0;
            int height = secondAnimation.FrameHeight;
            int top = 0;
            Changehitbox(new Rectangle(left, top, width, height));
        }

        public void Changehitbox(Rectangle newBounds)
        {
            localBounds = newBounds;
        }


        public void Update(GameTime gameTime)
        {
            // FrameIndex follows the playing animation, so this only fires after Draw has started
            // the second animation and it has reached its last frame.
            if (currentAnimation == secondAnimation && FrameIndex == secondAnimation.FrameCount - 1)
            {
                currentAnimation = thirdAnimation;
                // The third animation's hitbox is sized from the second animation's frame
                // dimensions.
                int width = secondAnimation.FrameWidth;
                int left = 0;
                int height = secondAnimation.FrameHeight;
                int top = 0;
                Changehitbox(new Rectangle(left, top, width, height));
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // currentAnimation is applied here, not in Update, so a state change shows up at the
            // next Draw.
            PlayAnimation(currentAnimation);
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, 0.61f);
        }
    }
}
