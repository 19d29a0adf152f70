/*
 * Represents an exit door that shows a closed or open animation according to its open flag and
 * throws out brick particles when it opens. Open sets the flag, places the emit point up and to
 * the left of the door and adds ten bursts at once. The next Update passes a one-shot make flag to
 * the particle system, clears it, and brings the animation back in line with open. Draw puts the
 * particles down before the door.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;

namespace Figment1.Sprites
{
    class LevelExit : Sprite
    {
        Animation closeAnimation;
        Animation openAnimation;

        public bool open;

        public Vector2 nextLevel;

        public int opening;

        public DoorParticleSystem DPS;

        public bool makeDPS;
        public Vector2 whereDPS = Vector2.Zero;

        public LevelExit()
        { }

        public LevelExit(Level level, Vector2 position, Vector2 nextLevel, int opening, bool open)
        {
            // The particle system is built from the level argument before the Level property is
            // set. Its spread comes from the closed door's frame size: a sixth of its width and a
            // tenth of its height.
            DPS = new DoorParticleSystem(10, level.LM.brickParticle, new Vector2(level.LM.DoorClose.FrameWidth / 6, level.LM.DoorClose.FrameHeight / 10));

            
            Level = level;

            Position = position;

            MaxMoveSpeed = 0f;

            MoveAcceleration = 0f;


            this.open = open;

            this.nextLevel = nextLevel;

            this.opening = opening;

            LoadContent();
        }

        /// <summary>
        /// Loads the door's sprite sheet.
        /// </summary>
        public void LoadContent()
        {
            closeAnimation = Level.LM.DoorClose;
            openAnimation = Level.LM.DoorOpen;
            
            if (open)
            {
                PlayAnimation(openAnimation);
            }
            else
            {
                PlayAnimation(closeAnimation);
            }

            // Calculate bounds within texture size.
            int width = openAnimation.FrameWidth / 6;
            // The bounds use the open frame for both states. The box is a sixth as wide and half
            // as tall as the frame, placed a third across and a quarter down; a 120 by 160 frame
            // gives 20 by 80 at (40, 40).
            int left = (openAnimation.FrameWidth) / 3;
            int height = openAnimation.FrameHeight / 2;
            int top = openAnimation.FrameHeight / 4;
            localBounds = new Rectangle(left, top, width, height);
        }

        public void Update(GameTime gameTime)
        {

            DPS.Update(gameTime, whereDPS, makeDPS);
            // Cleared right after use, so the flag set by Open produces emission on one update
            // only.
            makeDPS = false;

            //Applying game logic
            if (open)
            {
                // Replaying from the flag on every update means that setting open directly also
                // changes how the door looks.
                PlayAnimation(openAnimation);
            }
            else
            {
                PlayAnimation(closeAnimation);
            }
            
        }

        public void Open()
        {
            whereDPS = new Vector2(Position.X - openAnimation.FrameWidth / 6, Position.Y - openAnimation.FrameHeight / 4);
            open = true;
            makeDPS = true;
            for (int i = 0; i < 10; i++)
            {
                DPS.AddParticles(whereDPS);
            }
            
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            DPS.Draw(spriteBatch, gameTime);
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, (float)0.55);
        }
    }
}
