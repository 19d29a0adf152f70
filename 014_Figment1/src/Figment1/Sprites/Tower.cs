/*
 * A stationary enemy sprite that loads an idle animation and projectile animations from a named
 * sprite folder. It draws its projectile manager's output alongside itself. Zero move speed and
 * acceleration keep it in place, and the constructor copies the health and weight passed in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Sprites
{
    class Tower : Sprite
    {
        const int projSpeed = 900;
        public int timer;
        public bool last;

        protected Animation idleAnimation;
        public ProjectileManager projMan;

        
        public Animation projAnim;
        
        public Animation projDest;

        public Tower(Level level, Vector2 position, string spriteSet, int maxHP, float weight)
        {
            projMan = new ProjectileManager(level);
            Level = level;
            Position = position;
            MaxMoveSpeed = 0f;
            MoveAcceleration = 0f;
            LoadContent(spriteSet);
            this.maxHP = maxHP;
            this.HP = this.maxHP;
            this.weight = weight;
        }

        public void LoadContent(string spriteSet)
        {
            // A set name such as "Cannon" yields content paths like "Sprites/Cannon/Idle",
            // "Sprites/Cannon/proj" and "Sprites/Cannon/projdie".
            spriteSet = "Sprites/" + spriteSet + "/";

            idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), .15f, true);
            PlayAnimation(idleAnimation);
            projAnim = new Animation(Level.Content.Load<Texture2D>(spriteSet + "proj"), 0.1f, true);
            projDest = new Animation(Level.Content.Load<Texture2D>(spriteSet + "projdie"), 0.1f, true);

            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameWidth;
            int top = 0;

            localBounds = new Rectangle(left, top, width, height);
            // The countdown starts at 50, and fire only sets it back to zero.
            timer = 50;

        }

        public void fire() { timer = 0; }
        
        public void update(GameTime gametime) { }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The idle animation is selected again on every draw, before the sprite and then its
            // projectiles are rendered.
            PlayAnimation(idleAnimation);
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, .4f);
            projMan.Draw(gameTime, spriteBatch);
        }
    }
}
