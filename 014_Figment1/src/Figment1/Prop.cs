/*
 * A scenery sprite whose collision bounds come from its idle animation's frame size. The
 * constructor stores the level, position and animation, starts that animation and only then sizes
 * the bounds, so the animation has to be set before LoadContent runs. Update shifts it right,
 * SetSpeed and SetVSpeed each replace one axis of the base velocity, and ChangeAni swaps in the
 * level's rocking animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class Prop : Sprite
    {
        protected Texture2D texture;
        protected Vector2 origin;
        protected SoundEffect collectedSound;
        public Animation idleAnimation;
        public Color Color;
        public bool isBed;

        protected string name;
        /// <summary>
        /// Constructors
        /// </summary>
        public Prop()
        {
        }
        public Prop(Level level, Vector2 position, Animation ani, bool bed)
        {
            isBed = bed;
            this.Level = level;
            Position = position;
            MaxJumpSpeed = -9000.0f;
            idleAnimation = ani;
            PlayAnimation(idleAnimation);

            // LoadContent reads idleAnimation's frame size, so this call has to come after the
            // animation is assigned above.
            LoadContent();
        }

        /// <summary>
        /// Sets the local bounds from the size of the idle animation's frames.
        /// </summary>
        public void LoadContent()
        {
            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameHeight;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);
        }

        public void Update(GameTime gameTime)
        {
            // The step is a fixed 10 units per call and is not scaled by elapsed time, so the
            // drift speed depends on how often Update is called.
            Position = new Vector2(Position.X + 10, Position.Y);
        }
        public void SetSpeed(int speed)
        {
            // Only X changes here; the vertical component of the base velocity is carried over
            // unchanged.
            BaseVelocity = new Vector2(speed, BaseVelocity.Y);
        }
        public void SetVSpeed(int speed)
        {
            BaseVelocity = new Vector2(BaseVelocity.X, speed);
        }
        public void ChangeAni()
        {
            PlayAnimation(this.level.LM.bedRockingKid);
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Layer depth .63 decides where the prop sorts among the other sprites drawn in the
            // same batch.
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, .63f);


        }//end of Draw method

    }//end of Prop class
}
