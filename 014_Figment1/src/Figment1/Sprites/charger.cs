/*
 * An enemy driven by currentAI. In state 1 it plays the stand animation with an emote and, on the
 * last frame, turns toward the horizontally closest player and starts running. In state 2 it
 * charges with an attack rectangle kept in front of it. In state 0 it is dazed until waiting runs
 * out, then returns to state 1. A bump flag, or a step with no horizontal progress, knocks the
 * charger back with a zero-damage projectile, plays a thud and dazes it. Dust is emitted while it
 * charges. Draw flickers the run animation chartreuse and flashes red as HP drops.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;
using Microsoft.Xna.Framework.Audio;

namespace Figment1.Sprites
{
    class charger : Enemy
    {
        /// <summary>
        /// −1 means red flashing is off; Update turns it on at 20 once HP falls below 75% of maxHP.
        /// </summary>
        public int redtimer = -1;
        private int destination;
        public int waiting;
        public float walkSpeedMod;
        public int aggroThreshold;
        public int aggroradius;
        public int boredThreshold;
        public int boredTimer;
        public int drawTimer;
        public bool bump;
        public Cue chargerCue;
        public Random randy;

        public Attack leftAttack;
        public Attack rightAttack;
        public Attack meleftAttack;
        public Attack merightAttack;
        public Animation dazeAnimation;
        public Animation standAnimation;
        public Rectangle attackRectangle;
        public bool ready;

        public bool movingRight;

        public ChargerDustParticleSystem CDPS;

        public charger(Level level, Vector2 position, int maxHP, float weight)
        {
            //Constructor sets basic data and creates a charger.

            randy = new Random((int)(position.X * position.X + Position.Y * position.Y * position.Y));
            this.Level = level;
            Position = position;
            PreviousPosition = Position;
            MaxMoveSpeed = 700f;
            MoveAcceleration = 25000f;
            runAnimation = this.Level.LM.ChargerRunAnimation;
            hurtAnimation = this.Level.LM.ChargerHurtAnimation;
            dazeAnimation = this.Level.LM.ChargerDazeAnimation;
            standAnimation = this.Level.LM.ChargerStandAnimation;
            LoadContent();
            CDPS = new ChargerDustParticleSystem(40, Level.LM.ChargerDust, new Vector2(runAnimation.FrameWidth, runAnimation.FrameHeight));
            // Calculate bounds within texture size.
            int width = (int)(runAnimation.FrameWidth * 0.35);
            int left = (runAnimation.FrameWidth - width) / 2;
            int height = (int)(runAnimation.FrameWidth * 0.4);
            int top = runAnimation.FrameHeight - height;
            localBounds = new Rectangle(left, top, width, height);
            // Starts equal to localBounds and is rebuilt on every charging step.
            attackRectangle = localBounds;

            this.maxHP = maxHP;
            HP = this.maxHP;

            this.weight = weight;

            emote = new Emoticon(level, new Vector2(standAnimation.FrameWidth / 5, -standAnimation.FrameWidth * 3 / 5), this);

            // The left and right attacks deal 40 damage with stun 20 and duration 8. The
            // zero-damage meleft and meright attacks supply only angle and force for the
            // self-knockback: a charger facing left uses merightAttack, and one facing right uses
            // meleftAttack.
            leftAttack = new Attack(new Vector2(0, -50), 40, -10, new Vector2(20, 40), 6.5f, 25, attackAnimation, 0, 20, 8);
            rightAttack = new Attack(new Vector2(0, -50), 40, 10, new Vector2(20, 40), 0.5f, 25, attackAnimation, 0, 20, 8);
            meleftAttack = new Attack(new Vector2(0, -50), 0, 10, new Vector2(20, 40), 5.5f, 10, attackAnimation, 0, 0, 0);
            merightAttack = new Attack(new Vector2(0, -50), 0, 10, new Vector2(20, 40), 1.1f, 10, attackAnimation, 0, 0, 0);
            GravityAcceleration = 3500f;

            PlayAnimation(runAnimation);
            // Starts in the standing state, so it winds up before the first charge.
            currentAI = 1;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            CDPS.Draw(spriteBatch, gameTime);
            // drawTimer cycles 0 to 4: calls at 0, 1 and 2 draw normally, and calls at 3 and 4
            // draw tinted chartreuse, so two of every five draws flicker.
            if (Animation == runAnimation)
            {
                if (drawTimer <= 2)
                    base.Draw(gameTime, spriteBatch);
                else
                {
                    if (direction == FaceDirection.Left)
                        Draw(gameTime, spriteBatch, Position, SpriteEffects.FlipHorizontally, Color.Chartreuse);
                    else
                        Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color.Chartreuse);
                }
                if (drawTimer == 4)
                    drawTimer = 0;
                else
                    drawTimer++;

            }
            else
            {
                drawTimer = 0;
                // Counts down once per Draw; at zero an extra red-tinted draw is issued before the
                // normal one, and the next interval is chosen from HP. The checks run in order, so
                // the lowest band wins: at 40% HP the interval is first set to 20, then to 10.
                if (redtimer != -1)
                {
                    redtimer--;
                    if (redtimer < 1)
                    {
                        if (direction == FaceDirection.Left)
                            Draw(gameTime, spriteBatch, Position, SpriteEffects.FlipHorizontally, Color.Red);
                        else
                            Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color.Red);
                        if (HP < maxHP * 0.75)
                            redtimer = 20;
                        if (HP < maxHP * 0.5)
                            redtimer = 10;
                        if (HP < maxHP * 0.25)
                            redtimer = 5;
                    }
                }
                base.Draw(gameTime, spriteBatch);
            }
        }

        /// <summary>
        /// Only lowers HP, without clamping; Update treats any HP at or below 0 as dead.
        /// </summary>
        public void JustTakeDamage(int damage)
        {
            HP -= damage;
        }

        public void Update(GameTime gameTime, Aranha aranha, Sandman sandman)
        {

            // Dust is requested only while charging (state 2).
            CDPS.Update(currentAI == 2, gameTime, Position);
            emote.Update(gameTime, true);
            if (redtimer == -1 && HP < maxHP * 0.75)
                redtimer = 20;

            // While flying with non-zero HP, it only shows the hurt animation, and the AI and
            // death check are skipped.
            if (flying && HP != 0)
            {
                PlayAnimation(hurtAnimation);
            }
            else
            {
                //need to calculate target: the horizontally closest player

                Aranha targeta;
                // Sandman is assignable to Aranha here; when both players exist, the nearer one
                // horizontally is chosen, and a tie keeps Aranha.
                if (aranha == null)
                    targeta = sandman;
                else if (sandman == null)
                    targeta = aranha;
                else
                {
                    targeta = aranha;
                    if (Math.Abs(targeta.Position.X - Position.X) > Math.Abs(sandman.Position.X - Position.X))
                        targeta = sandman;
                }

                if (HP <= 0)
                {
                    isDead = true;
                }
                else if (currentAI == 0)
                {
                    //dazed

                    if (Animation != dazeAnimation)
                        PlayAnimation(dazeAnimation);

                    //the enemy needs to be dazed for some time

                    waiting--;

                    // waiting is set to 100 plus a random 0–99, so a daze lasts 100 to 199
                    // updates.
                    if (waiting < 1)
                    {
                        currentAI = 1;
                    }
                }
                else if (currentAI == 1)
                {
                    // The first call in this state starts the stand animation and the emote; later
                    // calls wait for its final frame before charging.
                    if (Animation != standAnimation)
                    {
                        emote.SetEmotion(0, 0, 30, 0);

                        PlayAnimation(standAnimation);
                    }
                    else if (FrameIndex == standAnimation.FrameCount - 1)
                    {
                        currentAI = 2;
                        movingRight = false;
                        direction = FaceDirection.Left;
                        PlayAnimation(runAnimation);

                        // The charger faces left unless the target is strictly to its right.
                        if (targeta.Position.X > Position.X)
                        {
                            movingRight = true;
                            direction = FaceDirection.Right;
                        }
                    }
                }
                else if (currentAI == 2)
                {
                    // Saved before moving so that the stall check below can compare positions.
                    PreviousPosition = Position;
                    movement = (int)direction;
                    //update attack rectangle so that it is in front of the charger

                    if (direction == FaceDirection.Left)
                        attackRectangle = new Rectangle(BoundingRectangle.Left - BoundingRectangle.Width / 5,
                            BoundingRectangle.Top, BoundingRectangle.Width / 4, BoundingRectangle.Height*3/4);
                    else
                        attackRectangle = new Rectangle(BoundingRectangle.Left + BoundingRectangle.Width*4/5, 
                            BoundingRectangle.Top, BoundingRectangle.Width / 4, BoundingRectangle.Height * 3 / 4);
                    // bump is set from outside this class; it gives a knockback of force 10 plus 0
                    // to 9, then the daze.
                    if (bump)
                    {
                        bump = false;
                        if (direction == FaceDirection.Left)
                            takeDamage(new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero,
                                merightAttack.angle, merightAttack.force + randy.Next(10), 0, 0, 0));
                        else
                            takeDamage(new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero,
                                meleftAttack.angle, meleftAttack.force + randy.Next(10), 0, 0, 0));
                        waiting = 100 + randy.Next(100);
                        currentAI = 0;
                        chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                        chargerCue.Play();
                    }

                    base.ApplyPhysics(gameTime);

                    // No horizontal movement after physics means the charge was blocked. The
                    // knockback is stronger (force 10 plus 0 to 19), and every present player gets
                    // a vibration of 0.9 for 100 ticks.
                    if (Position.X == PreviousPosition.X)
                    {
                        if (direction == FaceDirection.Left)
                            takeDamage(new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero,
                                merightAttack.angle, merightAttack.force + randy.Next(20), 0, 0, 0));
                        else
                            takeDamage(new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero,
                                meleftAttack.angle, meleftAttack.force + randy.Next(20), 0, 0, 0));
                        waiting = 100 + randy.Next(100);
                        currentAI = 0;
                        if (aranha != null)
                        {
                            aranha.vibetimer = 100;
                            aranha.vibration = new Vector2(0.9f, 0.9f);
                        }
                        if (sandman != null)
                        {
                            sandman.vibetimer = 100;
                            sandman.vibration = new Vector2(0.9f, 0.9f);
                        }
                        chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                        chargerCue.Play();
                    }



                }



            }
        }
    

    }
}
