/*
 * Drives a flying boss as a state machine that runs once per Update. currentAI picks the
 * behaviour, currentsubAI picks the step inside it, and vibe counts reversals before a state moves
 * on. The boss forms, rises to its home point, then keeps returning home and rolling one of three
 * attacks: a shake-then-charge along a grind line, a wide patrol, or a dive at the nearest player.
 * Some steps set Velocity and call ApplyPhysics, while others move Position directly. When HP
 * reaches zero the boss drifts home at half speed and marks itself dead, and each update also
 * advances two particle systems.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Figment1.Particles;

namespace Figment1.Sprites
{
    class EyeBoss : Enemy
    {
        /// <summary>
        /// Private random source, used only for the attack roll in state 1.
        /// </summary>
        System.Random randy = new System.Random();

        public Animation preFlyAnimation;
        public Animation jumpAnimation;
        public Animation dazeAnimation;
        public Cue BossCue;
        /// <summary>
        /// Counts updates spent on the last frame of the forming animation. State -2 ends once it
        /// drops below 1, after 100 such updates.
        /// </summary>
        public int preFlyTimer = 100;

        /// <summary>
        /// Fixed anchor the boss returns to between attacks. It is taken from the constructor's
        /// position before the 300 offset is applied.
        /// </summary>
        Vector2 home;

        /// <summary>
        /// Sign flags for the next velocity or step. FindAngle returns only a magnitude, so these
        /// two flags choose the quadrant.
        /// </summary>
        public bool movingRight;
        public bool movingUp;

        

        public Attack bossatt;
        public AttackProjectile bossattproj;

        /// <summary>
        /// Reversal counter for the oscillating states. Each attack reloads it (20, 2 or 10) and
        /// moves on once it falls below 1.
        /// </summary>
        public int vibe = 10;

        /// <summary>
        /// speed is the working base speed, switched between fullspeed (500) and halfspeed (150).
        /// </summary>
        public int speed;
        public int halfspeed;
        public int fullspeed;
        public int result;
        public int currentsubAI;

        public float moveAngle;

        /// <summary>
        /// End points of the state-2 charge. The boss flies to leftGrind, 650 left of home and 300
        /// greater in Y, then charges right until it is past rightGrind.X, 950 right of home.
        /// </summary>
        public Vector2 leftGrind;
        public Vector2 rightGrind;
        
        public BossDeathParticleSystem BDPS;
        /// <summary>
        /// Set for one update to request a burst from BDPS; Update clears it after passing it on.
        /// </summary>
        public bool BPDSMake;

        public EvilParticleSystem EPS;
        public EyeBoss(Level level, Vector2 position, int maxHP, float weight)
            :base()
        {
            BDPS = new BossDeathParticleSystem(1, level.LM.dashDust);
            bossatt = new Attack(new Vector2(0f, -50f), 10, -10, new Vector2(20f, 40f), 0f, 20, null, 0, 10, 8);
            // The projectile takes its force, stunTime and damage from bossatt, so both share
            // those values.
            bossattproj = new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero, 0f, bossatt.force, bossatt.stunTime, 0, bossatt.damage);

            this.Level = level;
            // The boss starts 300 greater in Y than home. State -1 subtracts 5 per update, so it
            // needs 61 updates to get past home.Y.
            this.Position = new Vector2(position.X, position.Y + 300);
            speed = 500;
            fullspeed = 500;
            halfspeed = 150;
            home = position;

            leftGrind = new Vector2(home.X - 650, home.Y + 300);
            rightGrind = new Vector2(home.X + 950, home.Y + 300);

            MaxMoveSpeed = 2500f;
            MoveAcceleration = 14000f;

            // -2 is the forming state. A previousAI of 1 leaves the first attack roll
            // unrestricted.
            currentAI = -2;
            previousAI = 1;

            direction = FaceDirection.Right;

            movingRight = true;
            movingUp = true;

            runAnimation = this.Level.LM.bossIdleAnimation;
            attackAnimation = this.Level.LM.bossAngryAnimation;
            idleAnimation = this.Level.LM.bossIdleAnimation;
            dazeAnimation = this.Level.LM.bossDazeAnimation;
            preFlyAnimation = level.LM.toeForm;
            jumpAnimation = level.LM.toeJump;
            LoadContent();

            // The hit box is 80% of the frame width, inset by 40% of the leftover width. A
            // 100-pixel-wide frame gives an 80-wide box that starts 8 pixels in.
            int collWidth = (int)(attackAnimation.FrameWidth * 0.8);
            int bWidth = (int)((attackAnimation.FrameWidth - collWidth) * 0.4);
            int collHeight = (int)(attackAnimation.FrameWidth * 0.7);
            int bHeight = attackAnimation.FrameHeight - (int)(collHeight * 1.3);

            localBounds = new
                          Rectangle(bWidth,
                                    bHeight,
                                    collWidth,
                                    collHeight);

            this.maxHP = maxHP;
            HP = this.maxHP;
            this.weight = weight;

            this.stuntime = 0f;

            // With no gravity, the boss moves only as the states set Velocity or Position.
            this.GravityAcceleration = 0f;
            PlayAnimation(preFlyAnimation);

            // Integer division places the froth at half the box width and a quarter of its height.
            EPS = new EvilParticleSystem(20, level.LM.darkEnemyFroth, new Vector2(collWidth/2,collHeight/4));
        }


        public void Update(
            GameTime gameTime, Aranha aranha, Sandman sandman)
        {
            EPS.Update(gameTime, Position);
            // closePLAYER is whichever non-ghost player is horizontally nearer, with ties going to
            // aranha. If aranha is null or a ghost, sandman is taken as is, even when it is null
            // or a ghost itself. Only the dive attack reads it.
            Sprite closePLAYER;

            if (aranha != null && !aranha.ghost)
            {
                if (sandman != null && !sandman.ghost)
                {
                    closePLAYER = aranha;
                    if (Math.Abs(closePLAYER.Position.X - this.Position.X) > Math.Abs(sandman.Position.X - this.Position.X))
                    {
                        closePLAYER = sandman;
                    }
                }
                else
                {
                    closePLAYER = aranha;
                }
            }
            else
            {
                closePLAYER = sandman;
            }
             
            

         

            // While flying with nonzero HP, Fly moves the boss and the state machine is skipped
            // for this update. The states resume once flying ends.
            if (flying && HP != 0)
            {
               

                this.Fly();
                PlayAnimation(dazeAnimation);
            }
            else
            {
                // When both players exist, a ghost gives way to the other player. If both are
                // ghosts, aranha is left selected.
                if (aranha != null && sandman != null)
                {
                    

                    if (aranha.ghost == true)
                    {
                        closePLAYER = sandman;
                    }
                    if (sandman.ghost == true)
                    {
                        closePLAYER = aranha;
                    }
                }
               

                // HP at or below zero overrides every state. The boss heads home at halfspeed and
                // is marked dead once it is within 20 units on both axes.
                if (HP <= 0)
                {
                    
                    PreviousPosition = this.Position;

                    direction = FaceDirection.Right;
                    speed = halfspeed;

                    movingRight = true;
                    if (home.X < Position.X)
                    {
                        direction = FaceDirection.Left;
                        movingRight = false;
                    }

                    movingUp = true;
                    if (home.Y > Position.Y)
                    {
                        movingUp = false;
                    }

                    moveAngle = FindAngle(Position.X, home.X, Position.Y, home.Y);




                    // FindAngle gives the angle from vertical, so sine is the horizontal share and
                    // cosine the vertical share, with signs from the flags. From (100, 400) toward
                    // home (400, 0), dx 300 and dy 400 give sin 0.6 and cos 0.8, so at speed 150
                    // the velocity is (90, -120).
                    if (movingRight == true)
                    {
                        if (movingUp == false)
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * 1.0), (float)(Math.Cos(moveAngle) * speed * 1.0));
                        }
                        else
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * 1.0), (float)(Math.Cos(moveAngle) * speed * -1.0));
                        }
                    }
                    else
                    {
                        if (movingUp == false)
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * -1.0), (float)(Math.Cos(moveAngle) * speed * 1.0));
                        }
                        else
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * -1.0), (float)(Math.Cos(moveAngle) * speed * -1.0));
                        }
                    }


                    if (Math.Abs(Position.X - home.X) < 20f && Math.Abs(Position.Y - home.Y) < 20f)
                    {
                        this.isDead = true;
                    }


                    
                    base.ApplyPhysics(gameTime);
                    
                }
                else if (currentAI == -2)
                {
                    PlayAnimation(preFlyAnimation);
                    // The timer counts down only while the forming animation sits on its final
                    // frame.
                    if (FrameIndex == preFlyAnimation.FrameCount-1)
                    {
                        preFlyTimer--;
                    }
                    if (preFlyTimer < 1)
                    {
                        currentAI = -1;
                    }
                }
                else if (currentAI == -1)
                {
                    PlayAnimation(jumpAnimation);
                    // Rises 5 units per update by editing Position directly. On passing home.Y it
                    // requests one particle burst and switches to returning home.
                    Position = new Vector2(Position.X, Position.Y - 5);

                    if (Position.Y < home.Y)
                    {
                        BPDSMake = true;
                        currentAI = 1;
                    }
                }

                else if (currentAI == 0)
                {
                    PlayAnimation(dazeAnimation);
                    // Stun time counts down once per update, and only while the boss is not
                    // flying. Below 1, the boss goes back to returning home with the substep
                    // reset.
                    if (!flying)
                    {
                        stuntime -= 1;
                        if (stuntime < 1)
                        {
                            currentAI = 1;
                            currentsubAI = 0;
                        }
                    }
                }
                else if (currentAI == 1)
                {

                    // Returns home at 1.5 times speed and rolls the next attack only once it is
                    // within 20 units on both axes.
                    PreviousPosition = this.Position;

                    PlayAnimation(idleAnimation);
                    direction = FaceDirection.Right;
                    movingRight = true;
                    if (home.X < Position.X)
                    {
                        direction = FaceDirection.Left;
                        movingRight = false;
                    }

                    movingUp = true;
                    if (home.Y > Position.Y)
                    {
                        movingUp = false;
                    }

                    moveAngle = FindAngle(Position.X, home.X, Position.Y, home.Y);




                    if (movingRight == true)
                    {
                        if (movingUp == false)
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * 1.5), (float)(Math.Cos(moveAngle) * speed * 1.5));
                        }
                        else
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * 1.5), (float)(Math.Cos(moveAngle) * speed * -1.5));
                        }
                    }
                    else
                    {
                        if (movingUp == false)
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * -1.5), (float)(Math.Cos(moveAngle) * speed * 1.5));
                        }
                        else
                        {
                            this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * -1.5), (float)(Math.Cos(moveAngle) * speed * -1.5));
                        }
                    }


                    if (Math.Abs(Position.X - home.X) < 20f && Math.Abs(Position.Y - home.Y) < 20f)
                    {
                        // The roll maps 0-19 to the grind charge, 20-39 to the patrol and 40-99 to
                        // the dive. Rerolling while previousAI is 3 keeps the patrol from running
                        // twice in a row, and previousAI is then reset to 1.
                        result = randy.Next(100);
                        while (previousAI == 3 && result > 19 && result < 40)
                        {
                            result = randy.Next(100);
                        }
                        previousAI = 1;
                        if (result < 20)
                        {

                            movingRight = true;
                            currentAI = 2;
                            vibe = 20;
                        }
                        else if (result < 40)
                        {

                            currentAI = 3;
                            movingRight = true;
                            movingUp = true;
                            vibe = 2;
                        }
                        else
                        {

                            currentAI = 4;
                            vibe = 10;
                        }

                    }

                    base.ApplyPhysics(gameTime);
                    
                }
                else if (currentAI == 2)
                {


                    // Vertical velocity is cleared on every update of this state, before the
                    // substep sets its own.
                    this.Velocity = new Vector2(Velocity.X, 0);

                    PlayAnimation(attackAnimation);


                    if (currentsubAI == 0)
                    {
                        direction = FaceDirection.Right;
                        // Substep 0 shakes in place. movement flips between 20 and -20 each time
                        // the boss passes 5 units either side of home.X, and 20 reversals end the
                        // shake.
                        if (vibe < 1)
                        {
                            currentsubAI = 1;
                            vibe = 20;
                            moveAngle = FindAngle(Position.X, leftGrind.X, Position.Y, leftGrind.Y);
                        }
                        else
                        {
                            if (movingRight)
                            {
                                movement = 20;
                                if (Position.X > home.X + 5)
                                {
                                    movingRight = false;
                                    vibe -= 1;
                                }
                            }
                            else
                            {
                                movement = -20;
                                if (Position.X < home.X - 5)
                                {
                                    movingRight = true;
                                    vibe -= 1;
                                }
                            }
                        }


                    }
                    else if (currentsubAI == 1)
                    {
                        direction = FaceDirection.Right;

                        // Substep 1 heads for leftGrind using the sign flags. It ends once the
                        // boss is within 20 units of leftGrind.Y, whatever the X distance.
                        movingRight = true;
                        if (leftGrind.X < Position.X)
                        {
                            direction = FaceDirection.Left;
                            movingRight = false;
                            // A new growl cue is fetched and played on each update in which
                            // leftGrind lies to the left.
                            BossCue = GameMain.soundbank.GetCue("bossgrowl");
                            BossCue.Play();
                        }

                        movingUp = true;
                        if (leftGrind.Y > Position.Y)
                        {
                            movingUp = false;
                        }

                        moveAngle = FindAngle(leftGrind.X, Position.X, leftGrind.Y, Position.Y);




                        if (movingRight == true)
                        {
                            if (movingUp == false)
                            {
                                this.Velocity = new Vector2((float)(Math.Cos(moveAngle) * speed * 1), (float)(Math.Sin(moveAngle) * speed * 1));
                            }
                            else
                            {
                                this.Velocity = new Vector2((float)(Math.Cos(moveAngle) * speed * 1), (float)(Math.Sin(moveAngle) * speed * -1));
                            }
                        }
                        else
                        {
                            if (movingUp == false)
                            {
                                this.Velocity = new Vector2((float)(Math.Cos(moveAngle) * speed * -1), (float)(Math.Sin(moveAngle) * speed * 1));
                            }
                            else
                            {
                                this.Velocity = new Vector2((float)(Math.Cos(moveAngle) * speed * -1), (float)(Math.Sin(moveAngle) * speed * -1));
                            }
                        }

                        

                        if (Math.Abs(Position.Y - leftGrind.Y) < 20f )
                        {
                            currentsubAI = 2;
                        }
                    }
                    else
                    {
                        // Substep 2 charges right at three times speed. It renews a 5-tick level
                        // shake on every update of the charge.
                        movement = 1;
                        direction = FaceDirection.Right;
                        this.Velocity = new Vector2(speed * 3, 0);

                        Level.shake = true;
                        Level.shaketimer = 5;


                    }

                    base.ApplyPhysics(gameTime);

                    // The charge ends only once ApplyPhysics leaves Velocity.X at zero and the
                    // boss is past rightGrind.X. The boss then returns home.
                    if (Velocity.X == 0 && currentsubAI == 2 && Position.X > rightGrind.X)
                    {
                        currentsubAI = 0;
                        currentAI = 1;
                    }
                    
                }
                else if (currentAI == 3)
                {
                    // The patrol runs at halfspeed with MaxMoveSpeed capped at 500. Both return to
                    // their full values when it ends after two reversals at 700 units either side
                    // of home.
                    speed = halfspeed;
                    MaxMoveSpeed = 500;

                    PlayAnimation(runAnimation);

                    if (vibe < 1)
                    {
                        previousAI = 3;
                        currentAI = 1;
                        speed = fullspeed;
                        MaxMoveSpeed = 2500;
                    }
                    else
                    {
                        if (movingRight)
                        {
                            direction = FaceDirection.Right;
                            movement = 1;
                            if (Position.X > home.X + 700)
                            {
                                movingRight = false;
                                vibe -= 1;
                            }
                        }
                        else
                        {
                            direction = FaceDirection.Left;
                            movement = -1;
                            if (Position.X < home.X - 700)
                            {
                                movingRight = true;
                                vibe -= 1;
                            }
                        }
                        // Bobs 1 unit per update between 20 above and 20 below home.Y, moving
                        // Position directly instead of through Velocity.
                        if (movingUp)
                        {
                            Position = new Vector2(Position.X, Position.Y - 1);
                            if (Position.Y < home.Y - 20)
                            {
                                movingUp = false;
                            }
                        }
                        else
                        {
                            Position = new Vector2(Position.X, Position.Y + 1);
                            if (Position.Y > home.Y + 20)
                            {
                                movingUp = true;
                            }
                        }
                    }

                    // Clearing vertical velocity leaves the bob as the only vertical motion during
                    // the patrol.
                    Velocity = new Vector2(Velocity.X, 0);
                    base.ApplyPhysics(gameTime);
                   
                }
                else
                {
                    PlayAnimation(attackAnimation);

                    if (currentsubAI == 0)
                    {
                        // Substep 0 bobs 3 units per update between 10 either side of home.Y for
                        // ten bounces. It then locks the angle and direction toward closePLAYER;
                        // with no player it keeps bobbing.
                        if (vibe < 1 && closePLAYER != null)
                        {
                            currentsubAI = 1;
                            moveAngle = FindAngle(Position.X, closePLAYER.Position.X, Position.Y, closePLAYER.Position.Y);
                            movingRight = true;
                            if (closePLAYER.Position.X < Position.X)
                            {
                                movingRight = false;
                            }

                            movingUp = true;
                            if (Position.Y < closePLAYER.Position.Y)
                            {
                                movingUp = false;
                            }

                        }
                        else 
                        {
                            movement = 0;
                            if (movingUp)
                            {
                                Position = new Vector2(Position.X, Position.Y - 3);
                                if (Position.Y < home.Y - 10)
                                {
                                    movingUp = false;
                                    vibe -= 1;
                                }
                            }
                            else
                            {
                                Position = new Vector2(Position.X, Position.Y + 3);
                                if (Position.Y > home.Y + 10)
                                {
                                    movingUp = true;
                                    vibe -= 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The dive flies along the angle and flags locked in substep 0 at twice
                        // speed, so it does not follow the player after launch.
                        if (movingRight == true)
                        {
                            direction = FaceDirection.Right;
                            if (movingUp == false)
                            {
                                this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * 2), (float)(Math.Cos(moveAngle) * speed * 2));
                            }
                            else
                            {
                                this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * 2), (float)(Math.Cos(moveAngle) * speed * -2));
                            }
                        }
                        else
                        {
                            direction = FaceDirection.Left;
                            if (movingUp == false)
                            {
                                this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * -2), (float)(Math.Cos(moveAngle) * speed * 2));
                            }
                            else
                            {
                                this.Velocity = new Vector2((float)(Math.Sin(moveAngle) * speed * -2), (float)(Math.Cos(moveAngle) * speed * -2));
                            }
                        }

                        base.ApplyPhysics(gameTime);

                        // The dive ends when ApplyPhysics leaves Velocity.X at zero, or leaves
                        // Velocity.Y at zero more than 50 units from home.X. The level then shakes
                        // for 20, a breaking sound plays and the boss returns home.
                        if (Velocity.X == 0 || (Velocity.Y == 0 &&  Math.Abs(Position.X - home.X) > 50f))
                        {
                            Level.shake = true;
                            Level.shaketimer = 20;

                            BossCue = GameMain.soundbank.GetCue("BlocksBreaking");
                            BossCue.Play();
                            currentsubAI = 0;
                            currentAI = 1;
                        }
                    }
                }
            }

            // The burst is placed half an idle frame above Position. Clearing the flag afterwards
            // means a burst is requested only on the update that set it.
            BDPS.Update(gameTime, BPDSMake, new Vector2(Position.X, Position.Y - idleAnimation.FrameHeight / 2));
            BPDSMake = false;
        }

        /// <summary>
        /// Returns the angle from vertical between two points, atan(|dx| / |dy|), in radians from 0
        /// to π/2; callers supply the signs. Equal coordinates are nudged by 2 so that neither
        /// difference is zero. The same point twice gives atan(2 / 2) = π/4 instead of NaN from 0 /
        /// 0.
        /// </summary>
        public float FindAngle(float x1, float x2, float y1, float y2)
        {
            if (x1 == x2)
            {
                x1 += 2f;
            }
            if (y1 == y2)
            {
                y1 += 2f;
            }
            float x = Math.Abs(x1 - x2);
            float y = Math.Abs(y1 - y2);
            float angle = (float)Math.Atan((double)x / y);
            

            return angle;
        }

        /// <summary>
        /// Lowers HP with no floor, so HP may go negative. Update treats anything at or below zero
        /// as defeated.
        /// </summary>
        public void JustTakeDamage(int damage)
        {
            HP -= damage;
        }
    }
}
