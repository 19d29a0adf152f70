/*
 * An enemy that hovers up and down around its starting point, leaving a trail of dust particles.
 * Every Update sets the level's shake flag and timer, then runs the current AI state. State 0
 * counts a stun down and then returns to the previous state. State 1 bobs the sprite 2 units per
 * call around home, emits particles at its position and applies physics without tiles. Draw
 * renders the sprite scaled by 1.5 and then the particle system one depth step lower.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Figment1.Sprites
{
    //project specific using
    using Particles;
    class Chase : Enemy
    {
        //pos and speed vars
        public Vector2 home;
        public Random randy;
        public int speed;
        public bool up = true;
        public bool done;

        public ChaseParticleSystem CPS;


        /// <summary>
        /// Constructor
        /// </summary>
        public Chase(Level level, Vector2 position, float weight)
        {

            randy = new Random();

            // start the boss here
            home = position;
            this.Level = level;
            Position = position;
            MaxMoveSpeed = 700;     // set boss speed
            MoveAcceleration = 14000;
            runAnimation = this.Level.LM.bossAngryAnimation; // set boss animation to attacking
            idleAnimation = this.Level.LM.bossIdleAnimation;

            LoadContent();

            this.weight = weight;
            stuntime = 0;
            direction = FaceDirection.Left;

            GravityAcceleration = 0.0f;
            style = EnemyStyle.Normal;
            // State 1 is the hovering state. previousAI is the state that state 0 falls back to
            // once stuntime runs out.
            currentAI = 1;
            previousAI = 1;

            //set speed
            if (style == EnemyStyle.Normal)
            {
                speed = 450;
            }

            // This replaces the 700 assigned earlier with speed, which is 450 for the Normal style
            // set just above.
            MaxMoveSpeed = speed;




            //play animation
            int width = (int)(idleAnimation.FrameWidth * 1.25);
            int width2 = (int)(idleAnimation.FrameWidth * 1.5);
            int left = (int)(idleAnimation.FrameWidth * -.15);
            int left2 = (int)(idleAnimation.FrameWidth * -.5);
            // Both bounds offsets and the height are derived from the frame width, not the frame
            // height. For a 100-pixel-wide frame this gives Rectangle(-15, -50, 125, 150).
            localBounds = new Rectangle(left, left2, width, width2);
            PlayAnimation(runAnimation);

            CPS = new ChaseParticleSystem(5, new Vector2(0, (float)width2), level.LM.chaseDust);

        } // end of Chase constructor(...) method

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color.White, .91f, 1.5f);
            CPS.Draw(spriteBatch, gameTime, .9f);
        }

        public void Update(GameTime gameTime, Aranha aranha, Sandman sandman)
        {
            // Both values are set again on every call, so the shake keeps going for as long as
            // this enemy is updated.
            level.shake = true;
            level.shaketimer = 20;

            Aranha other;

            if (aranha == null)
            {
                other = sandman;
            }
            else if (sandman == null)
            {
                other = aranha;
            }
            else
            {
                other = aranha;
                if (Math.Abs(other.Position.X - Position.X) >
                    Math.Abs(sandman.Position.X - Position.X))
                {
                    other = sandman;
                }//end of if(Math.Abs(..))
            }

            if (currentAI == 0)
            {
                // stuntime drops by one per call. Once it falls below 1, the stored previous state
                // resumes on that same call.
                stuntime--;
                if (stuntime < 1)
                {
                    currentAI = previousAI;
                }

            }
            else if (currentAI == 1) { //Idle state
                PreviousPosition = Position;
                movement = -1;
                if (up)
                {
                    Position = new Vector2(Position.X, Position.Y - 2);
                    // Direction flips only after the 2-unit step, so the bob overshoots the
                    // 10-unit marks. With home.Y at 100, rising stops at 88 (the first value below
                    // 90) and falling stops at 112.
                    if (Position.Y < home.Y - 10)
                    {
                        up = false;
                    }
                }
                else
                {
                    Position = new Vector2(Position.X, Position.Y + 2);
                    if (Position.Y > home.Y + 10)
                    {
                        up = true;
                    }
                }
                    

                // Particles are emitted at the current position on every idle update.
                CPS.Update(gameTime, true, Position);
                base.ApplyPhysicsNoTiles(gameTime);
            }

        }//end of Update(...) method

        //find the angle
        public float FindAngle(float x1, float x2, float y1, float y2)
        {
            float differenceInX = Math.Abs(x1 - x2);
            float differenceInY = Math.Abs(y1 - y2);
            // Returns the angle measured from the vertical. Equal differences of 3 and 3 give π/4.
            // A Y difference of 0 makes the float division infinite, which gives π/2. Both
            // differences at 0 give NaN.
            float Angle = (float)Math.Atan(differenceInX / differenceInY);

            return Angle;
        }
    }
}
