/*
 * Drives a flying enemy that patrols eight waypoints laid out as a diamond around its spawn point.
 * It pauses at each waypoint, and while idle it switches between invincible and vulnerable spells.
 * The constructor builds the waypoint list, speed, pause length and hit box. Update then runs once
 * per frame: it first feeds the particle system, then picks the hurt, dead, stunned or idle
 * branch. In the idle branch, the destination, the direction flags and buzzAngle are shared state.
 * The arrival tests read the flags set when the destination was chosen, and FindAngle combines
 * with those flags to turn the remaining offset into a velocity whose length is speed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Figment1.Sprites;

namespace Figment1.Sprites
{
    class Dragonfly : Enemy
    {
        /// <summary>
        /// Toggled by the idle branch of Update and passed to DIPS.Update every frame.
        /// </summary>
        public bool invincible;
        /// <summary>
        /// Eight waypoints filled by the constructor; currentPos indexes into this list and numPos
        /// bounds that index.
        /// </summary>
        List<Vector2> positions = new List<Vector2>();
        /// <summary>
        /// True when the destination had a larger X (goRight) or a larger Y (goDown) than the
        /// position when the flags were last set; the arrival tests check in these directions.
        /// </summary>
        public bool goRight = true;
        public bool goDown = true;
        /// <summary>
        /// Reset to false at the start of every idle frame and set true while pausing, either at a
        /// waypoint or before returning to waypoint 0; while true, no velocity is set that frame.
        /// </summary>
        public bool stopped = true;
        /// <summary>
        /// Spawn point; the 300-unit leash in Update is measured from it, and the waypoint diamond
        /// is laid out around it.
        /// </summary>
        public Vector2 home;
        public Vector2 destination;
        private int numPos;
        /// <summary>
        /// Frames left to pause; shared by the waypoint pause and the leash pause, and reset to 40
        /// each time a new destination is picked.
        /// </summary>
        public int wait;

        public System.Random randy;
        public int speed;
        public int currentPos;
        /// <summary>
        /// Angle of the path from the vertical, between 0 and pi/2 as returned by FindAngle; the
        /// velocity's signs come from goRight and goDown instead.
        /// </summary>
        public float buzzAngle;
        
        /// <summary>
        /// Frames left before invincible flips; it starts at 0, so the first idle frame turns
        /// invincibility on for 250 frames.
        /// </summary>
        public int invincetimer;
        public AttackProjectile invinceProjLeft;
        public AttackProjectile invinceProjRight;
        public Particles.DflyInvinceParticleSystem DIPS;

        public Dragonfly(Level level, Vector2 position, int maxHP, float weight)
        {
            randy = new System.Random();
            invinceProjLeft = new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero, (float)Math.PI * 1.8f, 20, 10, 0, 40);
            invinceProjRight = new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero, (float)Math.PI * 0.2f, 20, 10, 0, 40);
            home = position;
            destination = position;
            Level = level;
            Position = position;
            // Overwritten later by MaxMoveSpeed = speed, so the cap ends at 500.
            MaxMoveSpeed = 700f;
            MoveAcceleration = 14000f;

            runAnimation = Level.LM.DFlyIdleAnimation;
            attackAnimation = Level.LM.DFlyAttackAnimation;
            idleAnimation = Level.LM.DFlyIdleAnimation;
            hurtAnimation = Level.LM.DFlyHurtAnimation;

            DIPS = new Particles.DflyInvinceParticleSystem(20, new Vector2(idleAnimation.FrameWidth / 2, idleAnimation.FrameHeight / 4), Level.LM.ChargerDust);


            LoadContent();
            this.maxHP = maxHP;
            this.HP = this.maxHP;
            this.weight = weight;
            this.stuntime = 0;
            direction = FaceDirection.Left;
            GravityAcceleration = 0;
            style = EnemyStyle.Normal;
            // Both states start at Idle, so when a stun ends, Idle resumes.
            currentAI = AI.Idle;
            previousAI = AI.Idle;
            // style was set to Normal just above, so this branch always runs and numPos is always
            // 8.
            if(style == EnemyStyle.Normal)
            {
                speed = 500;
                wait = 40;
                numPos = 8;
            }
            // Waypoints start 150 below the spawn point and step 75 diagonally each time, giving,
            // relative to the spawn point, (0,150), (75,75), (150,0), (75,-75), (0,-150),
            // (-75,-75), (-150,0), (-75,75): a diamond whose corners lie 150 away.
            Vector2 tempPos = new Vector2(position.X, position.Y + 150);
            positions.Add(tempPos);
            tempPos.X += 75;
            tempPos.Y -= 75;
            positions.Add(tempPos);
            tempPos.X += 75;
            tempPos.Y -= 75;
            positions.Add(tempPos);
            tempPos.X -= 75;
            tempPos.Y -= 75;
            positions.Add(tempPos);
            tempPos.X -= 75;
            tempPos.Y -= 75;
            positions.Add(tempPos);
            tempPos.X -= 75;
            tempPos.Y += 75;
            positions.Add(tempPos);
            tempPos.X -= 75;
            tempPos.Y += 75;
            positions.Add(tempPos);
            tempPos.X += 75;
            tempPos.Y += 75;
            positions.Add(tempPos);
            MaxMoveSpeed = speed;
            // Hit box derived from the frame width: for a 200-pixel-wide frame, width is 130, left
            // is 200-130-43 = 27, height is 60, and top sits 60+30+15 = 105 above the frame's
            // bottom edge.
            int width = (int)(idleAnimation.FrameWidth*.65);
            int left = idleAnimation.FrameWidth - width - (width / 3);
            int height = (int)(idleAnimation.FrameWidth*.3);
            int top = idleAnimation.FrameHeight - height - (height / 2) - (height / 4);
            localBounds = new Rectangle(left, top, width, height);
        }
        /// <summary>
        /// Hides rather than overrides Enemy.Draw, so the particles are drawn only when Draw is
        /// called through a Dragonfly-typed reference.
        /// </summary>
        public new void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            DIPS.Draw(spriteBatch, gameTime, .8f);
        }
        public void Update(GameTime gameTime, Aranha aranha, Sandman sandman)
        {
            // The particle system follows a point a third of a frame height above Position, and it
            // is updated even when the dragonfly is hurt, dead or stunned.
            DIPS.Update(gameTime, invincible, new Vector2(Position.X, Position.Y - idleAnimation.FrameHeight / 3));

            // The nearer of the two players by horizontal distance; when one is null, the other is
            // used, and Sandman is assignable to Aranha here.
            Aranha closePlayer;
            if (aranha == null)
            {
                closePlayer = sandman;
            }
            else if (sandman == null)
            {
                closePlayer = aranha;
            }
            else
            {
                closePlayer = aranha;
                if (Math.Abs(closePlayer.Position.X - Position.X) > Math.Abs(sandman.Position.X - Position.X))
                {
                    closePlayer = sandman;
                }
            }

            // A flying enemy with HP left only plays its hurt animation; because HP != 0 is tested
            // first, a flying enemy with negative HP also lands here rather than dying.
            if ((flying) && (HP != 0))
            {
                PlayAnimation(hurtAnimation);
            }
            else if (HP <= 0)
            {
                isDead = true;
            }
            else
            {

                // The stun counts down once per Update call; when it drops below 1, the previous
                // state resumes. No physics step runs while stunned.
                if (currentAI == AI.Stunned)
                {
                    stuntime--;
                    if (stuntime < 1)
                    {
                        currentAI = previousAI;
                    }
                }
                else if (currentAI == AI.Idle)
                {
                    // Velocity is zeroed every idle frame, so the dragonfly stands still unless
                    // the !stopped step below sets a new velocity.
                    stopped = false;
                    PreviousPosition = Position;
                    PlayAnimation(idleAnimation);
                    Velocity = new Vector2(0, 0);
                    invincetimer--;
                    // Invincibility alternates between 250 frames on and 150 frames off.
                    if (invincetimer <= 0)
                    {
                        if (invincible)
                        {
                            invincible = false;
                            invincetimer = 150;
                        }
                        else
                        {
                            invincible = true;
                            invincetimer = 250;
                        }
                    }
                    // Leash: when more than 300 from home on either axis and not already heading
                    // to waypoint 0, it pauses for the wait count and then targets waypoint 0
                    // directly, skipping the rest of the loop.
                    if (Math.Abs(home.X - Position.X) > 300 || Math.Abs(home.Y - Position.Y) > 300)
                    {
                        if (currentPos != 0)
                        {
                            stopped = true;
                            if (wait > 0)
                            {
                                wait--;
                            }
                            else
                            {
                                currentPos = 0;
                                destination = positions[currentPos];
                                goRight = false;
                                goDown = false;
                                if (destination.X > Position.X)
                                {
                                    goRight = true;
                                }
                                if (destination.Y > Position.Y)
                                {
                                    goDown = true;
                                }
                                buzzAngle = FindAngle(Position.X, destination.X, Position.Y, destination.Y);
                                if (style == EnemyStyle.Normal)
                                {
                                    wait = 40;
                                }
                            }
                        }
                    }
                    // Arrival means each axis is at or past the destination in the direction
                    // chosen when the flags were set, so overshooting within one frame still
                    // counts. All four branches do the same thing: pause for wait frames, advance
                    // currentPos (wrapping 7 to 0), take the new destination, recompute the flags
                    // and angle, and reset wait to 40.
                    if (goRight && Position.X >= destination.X)
                    {
                        if (goDown && Position.Y >= destination.Y)
                        {
                            stopped = true;
                            if (wait > 0)
                            {
                                wait--;
                            }
                            else
                            {
                                currentPos++;
                                if (currentPos == numPos)
                                {
                                    currentPos = 0;
                                }
                                destination = positions[currentPos];
                                goRight = false;
                                goDown = false;
                                if (destination.X > Position.X)
                                {
                                    goRight = true;
                                }
                                if (destination.Y > Position.Y)
                                {
                                    goDown = true;
                                }
                                buzzAngle = FindAngle(Position.X, destination.X, Position.Y, destination.Y);
                                if (style == EnemyStyle.Normal)
                                {
                                    wait = 40;
                                }
                            }
                        }
                        else if (!goDown && Position.Y <= destination.Y)
                        {
                            stopped = true;
                            if (wait > 0)
                            {
                                wait--;
                            }
                            else
                            {
                                currentPos++;
                                if (currentPos == numPos)
                                {
                                    currentPos = 0;
                                }
                                destination = positions[currentPos];
                                goRight = false;
                                goDown = false;
                                if (destination.X > Position.X)
                                {
                                    goRight = true;
                                }
                                if (destination.Y > Position.Y)
                                {
                                    goDown = true;
                                }
                                buzzAngle = FindAngle(Position.X, destination.X, Position.Y, destination.Y);
                                if (style == EnemyStyle.Normal)
                                {
                                    wait = 40;
                                }
                            }
                        }
                    }
                    else if (!goRight && Position.X <= destination.X)
                    {
                        if (goDown && Position.Y >= destination.Y)
                        {
                            stopped = true;
                            if (wait > 0)
                            {
                                wait--;
                            }
                            else
                            {
                                currentPos++;
                                if (currentPos == numPos)
                                {
                                    currentPos = 0;
                                }
                                destination = positions[currentPos];
                                goRight = false;
                                goDown = false;
                                if (destination.X > Position.X)
                                {
                                    goRight = true;
                                }
                                if (destination.Y > Position.Y)
                                {
                                    goDown = true;
                                }
                                buzzAngle = FindAngle(Position.X, destination.X, Position.Y, destination.Y);
                                if (style == EnemyStyle.Normal)
                                {
                                    wait = 40;
                                }
                            }
                        }
                        else if (!goDown && Position.Y <= destination.Y)
                        {
                            stopped = true;
                            if (wait > 0)
                            {
                                wait--;
                            }
                            else
                            {
                                currentPos++;
                                if (currentPos == numPos)
                                {
                                    currentPos = 0;
                                }
                                destination = positions[currentPos];
                                goRight = false;
                                goDown = false;
                            
                                if (destination.X > Position.X)
                                {
                                    goRight = true;
                                }
                                if (destination.Y > Position.Y)
                                {
                                    goDown = true;
                                }
                                buzzAngle = FindAngle(Position.X, destination.X, Position.Y, destination.Y);
                                if (style == EnemyStyle.Normal)
                                {
                                    wait = 40;
                                }
                            }
                        }

                    }
                    // While moving, the flags and angle are recomputed every frame from the
                    // current offset, so the heading corrects itself if the position drifts.
                    if (!stopped)
                    {
                        buzzAngle = FindAngle(Position.X, destination.X, Position.Y, destination.Y);
                        
                        
                        if (destination.X > Position.X)
                        {
                            goRight = true;
                        }
                        else
                        { goRight = false; }
                        if (destination.Y > Position.Y)
                        {
                            goDown = true;
                        }
                        else
                        { goDown = false; }
                        // FindAngle gives an unsigned angle from the vertical, so sin gives the
                        // horizontal share, cos gives the vertical share, and the flags supply the
                        // signs. For example, heading from (0,0) to (75,-75) gives angle pi/4,
                        // goRight true and goDown false, so at speed 500 the velocity is about
                        // (354, -354).
                        if (goRight)
                        {
                            if (goDown)
                            {
                                Velocity = new Vector2(
                                    (float)(Math.Sin(buzzAngle) * speed * 1),
                                    (float)(Math.Cos(buzzAngle) * speed * 1));
                            }
                            else
                            {
                                Velocity = new Vector2(
                                    (float)(Math.Sin(buzzAngle) * speed * 1),
                                    (float)(Math.Cos(buzzAngle) * speed * -1));
                            }
                        }
                        else if (goDown)
                        {
                            Velocity = new Vector2(
                                        (float)(Math.Sin(buzzAngle) * speed * -1),
                                        (float)(Math.Cos(buzzAngle) * speed * 1));
                        }
                        else
                        {
                            Velocity = new Vector2(
                                        (float)(Math.Sin(buzzAngle) * speed * -1),
                                        (float)(Math.Cos(buzzAngle) * speed * -1));
                        }
                    }
                    
                    // Called on every idle frame, including paused frames in which Velocity was
                    // left at zero.
                    ApplyPhysicsNoTiles(gameTime);
                }
            }
        }

        /// <summary>
        /// Returns atan(|dx|/|dy|), the angle of the offset from the vertical axis, between 0 and
        /// pi/2. When dy is 0 and dx is not, the double division gives infinity and the result is
        /// pi/2, a purely horizontal heading.
        /// </summary>
        public float FindAngle(float x1, float x2, float y1, float y2)
        {
            float distanceX = Math.Abs(x1 - x2);
            float distanceY = Math.Abs(y1 - y2);

            float angle = (float)Math.Atan((double)distanceX / distanceY);
            
            return angle;
        }
    }
}
