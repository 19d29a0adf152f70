using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    /// <summary>
    /// Collectible toy that stops on landing, turns around at walls and marks itself dead after a
    /// fixed number of updates.
    /// </summary>
    class Toy : Sprite
    {
        new protected Texture2D texture;
        protected Vector2 origin;
        protected SoundEffect collectedSound;
        protected Animation idleAnimation;

        //when to start turning other toys into buttons
        public bool dead;

        //when to turn into a button
        public int dieTimer = 200;

        

        public Color Color = new Color();

        //lots of framework-ing to produce the collectible toy. It's true that there's not much to it.
        protected string name;
        
        
        public Toy()
        { }

        public Toy(Level level, Vector2 position, string basename)
        {
            Level = level;
            Position = position;

            name = basename;

            // A large negative jump speed, marked as unbounce in the sprite code.
            MaxJumpSpeed = -9000;       //unbounce

            LoadContent();

            // Calculate bounds within texture size.
            int width = idleAnimation.FrameWidth;
            int left = 0;
            // The bottom 40 pixels of the frame are left out of the hit box.
            int height = idleAnimation.FrameHeight - 40;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);
        }

        public void LoadContent()
        {
            // The texture path comes from the basename, so the name must be set before this runs.
            texture = Level.Content.Load<Texture2D>("Sprites/Toys/" + name);
            idleAnimation = new Animation(texture, 0.15f, true);

            origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);

            // Set the current animation
            PlayAnimation(idleAnimation);
        }

        public void Update(GameTime gameTime)
        {
            base.ApplyPhysics(gameTime);

            //stop off a while!
            if (IsOnGround)
            {
                // Any landing zeroes the horizontal base speed.
                SetSpeed(0);
            }


            //AND SWITCH DIRECTIONS~
            if (PreviousPosition.X == Position.X)
            {
                BaseVelocity.X = BaseVelocity.X * -1;
            }

            //remove pending to switch to buttons
            if (dieTimer > 0)
            {
                dieTimer--;
            }
            else
            {
                dead = true;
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

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, (float)0.62);
        }
    }
}
