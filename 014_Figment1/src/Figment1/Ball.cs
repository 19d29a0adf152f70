/*
 * Ball is a sprite that plays one looping animation, moves under the shared physics, and turns
 * around when its horizontal position stops changing. PuzzleKey derives from it as a colour-tinted
 * piece that can switch gravity off. Both types size localBounds from the loaded animation's
 * frame. PuzzleKey hides LoadContent, Update and Draw with new, so calls made through a Ball
 * reference run Ball's versions instead of the key's.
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
    class Ball:Sprite
    {

        protected Texture2D texture;
        protected Vector2 origin;
        protected SoundEffect collectedSound;
        protected Animation idleAnimation;
        public Color Color;
        protected string baseName;

        public Ball() { }

        /// <summary>
        /// The texture argument is stored and used as the idle animation; LoadContent reads the
        /// fields, so subclasses must set the texture and idle animation before calling it.
        /// </summary>
        public Ball(Level level, Vector2 position, Texture2D texture)
        {
            Level = level;
            Position = position;
            this.texture = texture;
            idleAnimation = new Animation(texture, 0.15f, true);
            MaxJumpSpeed = -9000;
            LoadContent();
        }

        public void LoadContent()
        {
            origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            PlayAnimation(idleAnimation);
            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameHeight;
            int top = 0;
            // Bounds cover one animation frame anchored at the top-left corner, so a 32×32 frame
            // gives (0, 0, 32, 32).
            localBounds = new Rectangle(left, top, width, height);
        }

        public void Update(GameTime gameTime)
        {
           
            ApplyPhysics(gameTime);


            // Landing zeroes the horizontal base speed, so the ball stops rolling once it is on
            // the ground.
            if (IsOnGround)
            {
                SetSpeed(0);
            }
            // When physics left X unchanged since the last frame, for example against a wall, the
            // base speed is negated: 120 becomes -120 and the ball rolls back. A speed of zero
            // stays zero.
            if (PreviousPosition.X == Position.X) { BaseVelocity.X = BaseVelocity.X * -1; }
        }

        public void SetSpeed(int speed)
        { BaseVelocity = new Vector2(speed, BaseVelocity.Y); }

        public void SetVSpeed(int speed)
        { BaseVelocity = new Vector2(BaseVelocity.X, speed); }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, .63f);
        }
    }

    class PuzzleKey : Ball
    {
        public PuzzleColor puzColor;
        public Vector2 home;
        public string name;
        public PuzzleColor pColor;
        public bool grav = true;
        /// <summary>
        /// This constructor uses Ball's parameterless constructor, so the texture-based setup never
        /// runs. Level must be assigned before LoadContent, because LoadContent reads
        /// Level.Content.
        /// </summary>
        public PuzzleKey(Level level, Vector2 position, string basename, PuzzleColor pColor)
        {
            this.pColor = pColor;
            name = basename;
            Level = level;
            Position = position;
            home = position;
            baseName = basename;
            puzColor = pColor;
            // Blue and Red map to matching tints, and any other PuzzleColor gets yellow.
            if (puzColor == PuzzleColor.Blue) { Color = Color.Blue; }
            else if (puzColor == PuzzleColor.Red) { Color = Color.Red; }
            else { Color = Color.Yellow; }
            LoadContent();
            maxHP = 1;
        }

        public new void LoadContent()
        {
            // Content names come straight from basename: the name itself for the texture and name
            // plus "Idle" for the looping idle strip.
            texture = Level.Content.Load<Texture2D>(name);
            idleAnimation = new Animation(Level.Content.Load<Texture2D>(name + "Idle"), 0.15f, true);
            origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            PlayAnimation(idleAnimation);
            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameHeight;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);
        }

        public float vSpeed()
        {
            return Velocity.Y;
        }

        public float hSpeed()
        {
            return Velocity.X;
        }

        public new void Update(GameTime gameTime)
        {
            if (HP == 0) { isDead = true; }
            // With gravity off, movement goes through ApplyPhysicsNoTiles instead of Ball.Update,
            // so the ground stop and wall reversal are skipped as well.
            if (!grav) { ApplyPhysicsNoTiles(gameTime); }
            else { base.Update(gameTime); }
        }
        public void NoGrav() { grav = false; GravityAcceleration = 0; }
        public new void
            Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Passes Color as the tint, which Ball.Draw does not.
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color, .63f);
        }
    }
}
