/*
 * Shows a sun sprite pinned near the top-right corner of the screen. LoadContent pulls a texture,
 * a looping animation and a sound from the level's content manager and makes the full frame the
 * collision box. Update sets the position outright from the viewport size each frame, so nothing
 * here moves the sun by the BaseVelocity that SetSpeed and SetVSpeed change.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class Sun : Sprite
    {
        /// <summary>
        /// Hides the inherited texture field, so code in Sprite that reads its own field does not
        /// see this one.
        /// </summary>
        new protected Texture2D texture;
        protected Vector2 origin;
        protected SoundEffect collectedSound;
        protected Animation idleAnimation;

        public Color Color = new Color();

        protected string name;
        
        public Sun()
        { }

        public Sun(Level level, Vector2 position, string basename)
        {
            Level = level;
            Position = position;

            name = basename;

            MaxJumpSpeed = -9000;       //unbounce

            LoadContent();
        }

        public void LoadContent()
        {
            // Both loads name the same asset, and ContentManager caches by asset name, so they
            // return the same texture.
            texture = Level.Content.Load<Texture2D>("Sprites/" + "sun");
            idleAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/" + "sun"), 0.15f, true);

            origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
            collectedSound = Level.Content.Load<SoundEffect>("Sounds/GemCollected");
            
            // Set the current animation
            PlayAnimation(idleAnimation);

            // Calculate bounds within texture size.
            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameHeight;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);
        }

        public void Update(GameTime gameTime, SpriteBatch spritebatch)
        {
            // Places the sun half a frame in from the right edge and three quarters of a frame
            // down: a 1280 px viewport and a 128 px frame give (1216, 96).
            Position = new Vector2(spritebatch.GraphicsDevice.Viewport.Width - (idleAnimation.FrameWidth / 2), idleAnimation.FrameHeight * 3 / 4);
        }

        public void SetSpeed(int speed)
        {
            // Replaces only the horizontal part of BaseVelocity and keeps the vertical one.
            BaseVelocity = new Vector2(speed, BaseVelocity.Y);
        }

        public void SetVSpeed(int speed)
        {
            BaseVelocity = new Vector2(BaseVelocity.X, speed);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None);
        }
    }
}
