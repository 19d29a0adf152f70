/*
 * A platform that moves along one of four directions. Each Update clears halt, moves the platform
 * through the base ApplyPhysics, and clears switched whenever the platform is exactly back at
 * home. It then hands itself to Aranha or Sandman through platformMatch when that player is
 * standing on it. Switch reverses the direction and sets halt to 3, but only once until the
 * platform returns home. The collision box is the top half of the frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Sprites
{
    class MovingPlatform : Sprite
    {
        /// <summary>
        /// The start position; reaching it again exactly re-enables Switch.
        /// </summary>
        private Vector2 home;

        public MoveDirection direction;
        private bool switched;

        /// <summary>
        /// Exposed for callers; this class stores it but does not read it.
        /// </summary>
        public TileCollision collision;
        private Animation idleAnimation;

        public MovingPlatform(Level level, Vector2 position, Texture2D texture, MoveDirection direction,  TileCollision collision)
        {
            this.direction = direction;
            this.collision = collision;
            home = position;
            switched = false;
            this.Level = level;
            Position = position;
            MaxMoveSpeed = 200.0f;
            LoadContent(texture);
            GravityAcceleration = 0;
        }


        public void LoadContent(Texture2D texture)
        {
            // Load animations.
            idleAnimation = new Animation(texture, 0.15f, true);
            PlayAnimation(idleAnimation);

            // Calculate bounds within texture size.
            int width = idleAnimation.FrameWidth;
            int left = 0;
            // Only the top half of the frame collides, giving a surface to stand on.
            int height = idleAnimation.FrameHeight/2;
            int top = 0;
            localBounds = new Rectangle(left, top, width, height);


        }


        public void Update(GameTime gameTime, Aranha aranha, Sandman sandman)
        {
            // Clears any halt set by Switch, so the value 3 lasts only until the start of the next
            // Update.
            halt = 0;

            // Vertical moves pass an angle (90 for up, 270 for down) with speed 150 and a movement
            // of 0; horizontal moves pass angle 0, speed 200 and a movement of −1 for left or 1
            // for right.
            if (direction == MoveDirection.Up)
                base.ApplyPhysics(90, 150, 0, gameTime);
            else if (direction == MoveDirection.Down)
                base.ApplyPhysics(270, 150, 0, gameTime);
            else if (direction == MoveDirection.Left)
                base.ApplyPhysics(0, 200, -1, gameTime);
            else
                base.ApplyPhysics(0, 200, 1, gameTime);



            // This is an exact floating-point comparison, so switched clears only when the
            // position lands exactly on home.
            if (Position == home)
            {
                switched = false;

            }


            //check for collisions with Aranha

            if (aranha != null && !aranha.ghost && aranha.jumpTime <= 0)
            {

                // A rider counts when the boxes overlap and the rider's bottom is less than 20
                // pixels below the platform top. Example: with the top at 300, a bottom at 315
                // matches but 325 does not. The rider must also be neither jumping nor
                // double-jumping.
                if (BoundingRectangle.Intersects(aranha.BoundingRectangle))
                    if (BoundingRectangle.Left < aranha.BoundingRectangle.Right && BoundingRectangle.Right > aranha.BoundingRectangle.Left)
                        if (BoundingRectangle.Top + 20 > aranha.BoundingRectangle.Bottom)  //activates platform once aranha is a bit above it
                            if (aranha.jumpTime == 0 && aranha.dblJumpTime == 0)
                                aranha.platformMatch(this);  //this platform

            }

            //same for Sandman
            if (sandman != null && !sandman.ghost && !sandman.dash && sandman.jumpTime <= 0)
            {
                // Sandman uses the same test, but is also skipped while dashing, and only jumpTime
                // is checked.
                if (BoundingRectangle.Intersects(sandman.BoundingRectangle))

                    if (BoundingRectangle.Left < sandman.BoundingRectangle.Right && BoundingRectangle.Right > sandman.BoundingRectangle.Left)
                        if (BoundingRectangle.Top + 20 > sandman.BoundingRectangle.Bottom)  //activates platform once sandman is a bit above it
                            if (sandman.jumpTime == 0)
                                sandman.platformMatch(this);  //this platform
            }

         }


        public void Switch(GameTime gameTime)
        {
            // Without this guard, repeated calls before the platform got home would flip the
            // direction back and forth.
            if (!switched)
            {
                halt = 3;
                if (direction == MoveDirection.Left)
                    direction = MoveDirection.Right;
                else if (direction == MoveDirection.Right)
                    direction = MoveDirection.Left;
                else if (direction == MoveDirection.Up)
                    direction = MoveDirection.Down;
                else if (direction == MoveDirection.Down)
                    direction = MoveDirection.Up;


                    // Set whichever direction was reversed; cleared only in Update when Position
                    // equals home.
                    switched = true;

            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            PlayAnimation(idleAnimation);
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, 0.55f);

        }
    }
}
