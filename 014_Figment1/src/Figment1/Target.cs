/*
 * A tinted target, optionally hidden, whose motion pattern is chosen by an integer type. The
 * constructor maps the puzzle color to a tint, with anything other than blue or red becoming
 * yellow. It also sets a starting direction or angle for the type and loads three textures by
 * adding suffixes to the base name. For types 1 to 4, Update steps the target by speed units per
 * call and reverses it near home ± threshold. Types 5 and 6 trace a circle from an advancing
 * angle. Type 0 and any other type stay still. Draw renders the target only when it is visible.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class Target : Ball
    {
        PuzzleColor puzColor;

        Animation movingAnimation;

        int type;
        Vector2 homePosition;
        bool visible;
        int speed;
        int threshold;
        MoveDirection direction;
        double angle;


        public Target(Level level, Vector2 position, string basename, PuzzleColor pColor, int type,
            int speed, bool visible, int threshold)
        {
            this.threshold = threshold;
            this.speed = speed;
            this.visible = visible;
            this.Level = level;
            Position = position;
            homePosition = position;
            this.type = type;
            // The Idle and Moving textures are loaded by adding a suffix to the base asset name.
            this.baseName = basename;
            puzColor = pColor;
            maxHP = 1;
            GravityAcceleration = 0.0f;
            if (puzColor == PuzzleColor.Blue)
            {
                this.Color = Color.Blue;
            }
            else if (puzColor == PuzzleColor.Red)
            {
                this.Color = Color.Red;
            }
            else
            {
                this.Color = Color.Yellow;
            }

            //determine direction of movement
            if (type == 1)
            {
                direction = MoveDirection.Up;
            }
            else if (type == 2)
            {
                direction = MoveDirection.Right;
            }
            else if (type == 3)
            {
                direction = MoveDirection.Right;
            }
            else if (type == 4)
            {
                direction = MoveDirection.Right;
            }
            else if (type == 5)
            {
                angle = 0;
            }
            else if (type == 6)
            {
                angle = 0;
            }
            LoadContent();
        }

        public void LoadContent()
        {
            texture = Level.Content.Load<Texture2D>(baseName);
            idleAnimation = new Animation(Level.Content.Load<Texture2D>(baseName + "Idle"), 0.15f, true);
            movingAnimation = new Animation(Level.Content.Load<Texture2D>(baseName + "Moving"), 0.15f, true);
            // The origin is the texture's center, so a 64×32 texture gives (32, 16).
            origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
            PlayAnimation(idleAnimation);


            int width = idleAnimation.FrameWidth;
            int left = 0;
            int height = idleAnimation.FrameHeight;
            int top = 0;
            // The bounds are one idle frame in size, with no offset from the position.
            localBounds = new Rectangle(left, top, width, height);
        }


        //Update the target:
        // if it is type 0, no need to update
        // if it is type 1, it moves Up and Down based on threshold
        // if it is type 2, it moves Left and Right based on threshold
        // if it is type 3, diagonally
        // if it is type 4, diagonally
        // if it is type 5 or 6, use the sine wave formula to make the lemniscate.
        public void Update(GameTime gameTime)
        {
            // Type 0 returns before any physics is applied.
            if (type == 0)
            {
                //do nothing
                return;
            }
            else if (type == 1)
            {
                //if going up
                if (direction == MoveDirection.Up)
                {
                    // Screen Y grows downward, so subtracting speed moves the target up.
                    Position = new Vector2(Position.X, Position.Y - speed);
                }
                else
                {
                    Position = new Vector2(Position.X, Position.Y + speed);
                }

                //Change direction
                if (homePosition.Y - threshold >= Position.Y)
                {
                    direction = MoveDirection.Down;
                }
                else if (homePosition.Y + threshold <= Position.Y)
                {
                    direction = MoveDirection.Up;
                }
                base.ApplyPhysicsNoTiles(gameTime);
            }
            else if (type == 2)
            {
                //if going left
                if (direction == MoveDirection.Left)
                {
                    // Type 2 starts moving right from the constructor and bounces between home.X -
                    // threshold and home.X + threshold, overshooting the same way as type 1.
                    Position = new Vector2(Position.X - speed, Position.Y);
                }
                else
                {
                    Position = new Vector2(Position.X + speed, Position.Y);
                }

                //Change direction
                if (homePosition.X - threshold >= Position.X)
                {
                    direction = MoveDirection.Right;

                }
                else if (homePosition.X + threshold <= Position.X)
                {
                    direction = MoveDirection.Left;

                }
                base.ApplyPhysicsNoTiles(gameTime);
            }
            else if (type == 3) //diagonal down
            {
                //if going left
                if (direction == MoveDirection.Left)
                {
                    // Type 3 moves along one diagonal: leftward steps also go down and rightward
                    // steps go up. Only X is checked against the threshold, so Y swings by the
                    // same amount.
                    Position = new Vector2(Position.X - speed, Position.Y + speed);
                }
                else
                {
                    Position = new Vector2(Position.X + speed, Position.Y - speed);
                }

                //Change direction
                if (homePosition.X - threshold >= Position.X)
                {

                    direction = MoveDirection.Right;

                }
                else if (homePosition.X + threshold <= Position.X)
                {

                    direction = MoveDirection.Left;

                }
                base.ApplyPhysicsNoTiles(gameTime);
            }
            else if (type == 4)
            {
                //if going left
                if (direction == MoveDirection.Left)
                {
                    // Type 4 uses the other diagonal, pairing left with up and right with down.
                    Position = new Vector2(Position.X - speed, Position.Y - speed);
                }
                else
                {
                    Position = new Vector2(Position.X + speed, Position.Y + speed);
                }

                //Change direction
                if (homePosition.X - threshold >= Position.X)
                {
                    direction = MoveDirection.Right;
                }
                else if (homePosition.X + threshold <= Position.X)
                {
                    direction = MoveDirection.Left;
                }
                base.ApplyPhysicsNoTiles(gameTime);
            }
            else if (type == 5) //lemniscate type 1
            {
                // Each call adds a vector of length threshold pointing along angle, and angle then
                // grows by speed/10 radians. The positions therefore lie on a circle of radius
                // threshold / (2·sin(Δ/2)), where Δ is the per-call angle step. Speed 1 and
                // threshold 2 give Δ = 0.1 and a radius of about 20, with roughly 63 calls per
                // turn.
                Position = new Vector2((float)(Position.X + threshold * Math.Cos(angle)), (float)(Position.Y + threshold * Math.Sin(angle)));
                angle += (speed / 10.0);
                base.ApplyPhysicsNoTiles(gameTime);
            }
            else if (type == 6) //lemniscate type 2
            {
                // Subtracting the same vector traces the mirror-image circle on the opposite side
                // of the starting point.
                Position = new Vector2((float)(Position.X - threshold * Math.Cos(angle)), (float)(Position.Y - threshold * Math.Sin(angle)));
                angle += (speed / 10.0);
                base.ApplyPhysicsNoTiles(gameTime);
            }
        }// end of Update(...) method

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // A hidden target still moves in Update; only its drawing is skipped.
            if (visible)
            {
                Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color);
            }
        }
    }
}
