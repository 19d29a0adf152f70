/*
 * Sets up a stationary bouncer sprite that shows an idle animation and falls back to it once a
 * bounce animation has played through. Both animations come from the level's shared LM store. The
 * collision box is a small square near the bottom of the frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Sprites
{
    class Bumper : Sprite
    {

        public Animation idleAnimation;

        public Animation bounceAnimation;

        public Bumper(Level level, Vector2 position)
        {
            Level = level;

            Position = position;

            MaxMoveSpeed = 128.0f;

            MoveAcceleration = 14000.0f;

            LoadContent();

            base.maxHP = maxHP;
            HP = maxHP;
        }

        /// <summary>
        /// Loads the animations used by the Bumper.
        /// </summary>
        public void LoadContent()
        {
            // Load animations.
            idleAnimation = level.LM.bouncer1f;

            bounceAnimation = level.LM.bouncer4f;

            // Set the current animation
            PlayAnimation(idleAnimation);


            // Calculate bounds within texture size.
            int width = idleAnimation.FrameWidth / 4;
            // The box is a quarter of the frame in each dimension, starting about 37% across and
            // three quarters down: a 128 by 128 frame gives a 32 by 32 box at (47, 96).
            int left = (int)(idleAnimation.FrameWidth / 2.7);
            int height = idleAnimation.FrameHeight / 4;
            int top = idleAnimation.FrameHeight * 3 / 4;
            localBounds = new Rectangle(left, top, width, height);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color.White, (float)0.63, 0.25f);
        }

        public void Update(GameTime gameTime)
        {
            //once bounce animation is finished, switch to idle animation
            if (Animation == bounceAnimation && FrameIndex == bounceAnimation.FrameCount-1)
            {
                PlayAnimation(idleAnimation);
            }
        }
    }
}
