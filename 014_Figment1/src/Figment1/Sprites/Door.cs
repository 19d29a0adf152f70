/*
 * A breakable door that picks one of three trapdoor animations from how much of its HP is left and
 * lowers that HP by one on every Update call. The constructor loads the animations before setting
 * HP, and Draw replays whichever animation Update last chose, at layer depth 0.61.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Sprites
{
    class Door: Sprite
    {
        private Animation maxAnimation;
        private Animation midAnimation;
        private Animation minAnimation;
        private Animation currentAnimation;

        public Door()
            : base()
        {
        }

        public Door
            (Level level, Vector2 position, int hp)
        {
            this.Level = level;
            Position = position;
            MaxMoveSpeed = 0.0f;
            MoveAcceleration = 0.0f;
            LoadContent();

            this.maxHP = hp;
            HP = maxHP;
        }

        public void LoadContent()
        {
            maxAnimation = new Animation
                (Level.LM.trapdoor1, .15f, true);
            midAnimation = new Animation
                (Level.LM.trapdoor2, .15f, true);
            minAnimation = new Animation
                (Level.LM.trapdoor3, .15f, true);
            currentAnimation = maxAnimation;

            PlayAnimation(currentAnimation);

            // The local bounds are a single pixel at the sprite's origin.
            int width = 1;
            int left = 0;
            int height = 1;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);
            // Moves the door down by one frame height at load, so a second LoadContent call would
            // move it down again.
            Position = new Vector2(Position.X, Position.Y + maxAnimation.FrameHeight);
        }

        public void Update(GameTime gameTime)
        {
            // With maxHP 100, HP 67 to 100 shows trapdoor1, 34 to 66 trapdoor2, and 1 to 33
            // trapdoor3; HP exactly 0 marks the door dead.
            if (HP == 0)
            {
                isDead = true;
            }
            else
            if (HP <= maxHP * .33)
            {
                currentAnimation = minAnimation;
            }
            else if (HP <= maxHP * .66)
            {
                currentAnimation = midAnimation;
            }
            else 
            {
                currentAnimation = maxAnimation;
            }
            // A door built with hp 100 reaches 0 after 100 Update calls and is marked dead on the
            // next call.
            HP--;
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            PlayAnimation(currentAnimation);
            Draw(gameTime, spriteBatch, Position, 
                SpriteEffects.None, .61f);
        }
    }
}
