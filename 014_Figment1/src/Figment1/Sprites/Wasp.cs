/*
 * A hovering enemy that patrols around its spawn point, locks onto a player and keeps firing
 * projectiles from a fixed offset above it. The constructor randomizes speed, the first shot pause
 * and the aggro threshold, turns gravity off, and builds one AttackProjectile that every shot is
 * given. Update first advances the projectile manager and picks the horizontally nearer non-ghost
 * player. It then runs a state machine on currentAI: 0 waits out a stun, 1 patrols and builds
 * aggro, 2 hovers and shoots until unaggroThreshold runs out, and any other value rests until
 * boredThreshold runs out and then returns to 2. While knocked into flight, the wasp only plays
 * its hurt animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using Figment1;
using Figment1.Sprites;
using Figment1.Particles;

namespace Figment1.Sprites
{
    class Wasp : Enemy
    {
        /// <summary>
        /// The damage carrier passed to every shot, built once from projAttack's force, stun time
        /// and damage.
        /// </summary>
        public AttackProjectile projattproj;
        private const int projSpeed = 800;
        public Microsoft.Xna.Framework.Audio.Cue WaspCue; 
        Random randy = new Random();
        
        /// <summary>
        /// Frames left until the next shot; it counts down only while the current animation is not
        /// an attack.
        /// </summary>
        public int pause;
        public bool isAttacking;
        public ProjectileManager projMan;
        public Animation projAnim;
        public Animation projDest;
        /// <summary>
        /// The spawn position; patrol X goals and the vertical bob are both measured from it.
        /// </summary>
        private Vector2 home;
        /// <summary>
        /// The hover offset from the target in the attack state, used both horizontally and upward.
        /// </summary>
        public int distance;
        /// <summary>
        /// Aggro grows by one per patrol frame while the target is within aggroradius on both axes,
        /// and the wasp starts attacking once aggro exceeds aggroThreshold.
        /// </summary>
        public int aggroThreshold;
        public int aggroradius;
        /// <summary>
        /// Frame counters for how long an attack lasts (unaggroThreshold) and how long a rest lasts
        /// (boredThreshold); with the Normal style each is refilled to 300 when it runs out.
        /// </summary>
        public int unaggroThreshold;
        public int unaggroradius;
        public int boredThreshold;
        /// <summary>
        /// The patrol X goal; reaching it flips movingRight and picks a new goal 100 to 299 pixels
        /// past home on the other side.
        /// </summary>
        public int destination;
        public bool movingRight;
        public bool movingUp;
        public Aranha target;
        public Attack projAttack;
        public Animation shootAnimation;

        public Wasp(Level level, Vector2 position, int maxHP, float weight)
        {
            // Of this Attack, only force, stunTime and damage are read here, to build projattproj.
            projAttack = new Attack(new Vector2(0, -50), 10, -10,
                new Vector2(20, 40), 0, 20, null, 0, 10, 8);
            projattproj =
                new AttackProjectile(Vector2.Zero, level, 0,
                    Vector2.Zero, 0,
                    projAttack.force, projAttack.stunTime, 0, projAttack.damage);
            projMan = new ProjectileManager(level);
            this.isAttacking = false;
            this.pause = 0;
            
            this.Level = level;
            Position = position;
            home = position;
            MoveAcceleration = 14000.0f;
            // style is fixed to Normal here, so only the Normal branch below runs, though the shot
            // pause later also handles the other styles.
            this.style = EnemyStyle.Normal;

            this.currentAI = 1;
            this.previousAI = 1;
            destination = (int)position.X;

            direction = FaceDirection.Right;

            this.aggro = 0;
            target = null;

            movingRight = true;
            movingUp = true;

            if (this.style == EnemyStyle.Normal)
            {
                distance = 200;
                // Next(n) gives 0 to n-1, so MaxMoveSpeed is 100 to 299, the first pause is 50 to
                // 149 frames and aggroThreshold is 100 to 199.
                MaxMoveSpeed = 100 + randy.Next(200);
                pause = 50 + randy.Next(100);
                aggroThreshold = 100 + randy.Next(100);
                aggroradius = 500;
                unaggroThreshold = 300;
                boredThreshold = 300;
            }

            

            // The animations must be set before LoadContent, which plays idleAnimation, and before
            // the bounds, which use its frame size.
            runAnimation = Level.LM.WaspIdleAnimation;
            attackAnimation = Level.LM.WaspShootAnimation;
            idleAnimation = Level.LM.WaspIdleAnimation;
            hurtAnimation = Level.LM.WaspHurtAnimation;

            LoadContent();

            // The hit box is 35% of the frame width, centred, and 70% of the frame width tall,
            // ending 0.3 of its height above the frame bottom; a 100x100 frame gives left 32, top
            // 9, width 35 and height 70.
            int width = (int)(idleAnimation.FrameWidth * 0.35);
            int left = (idleAnimation.FrameWidth - width) / 2;
            int height = (int)(idleAnimation.FrameWidth * 0.7);
            int top = idleAnimation.FrameHeight - (int)(height * 1.3);
            localBounds = new Rectangle(left, top, width, height);
            projAnim = Level.LM.WaspProjAnimAnimation;
            projDest = Level.LM.WaspProjDieAnimation;
            shootAnimation = Level.LM.WaspShootAnimation;
            this.maxHP = maxHP;
            HP = this.maxHP;

            this.weight = weight;
            stuntime = 0;

            // With no gravity the wasp hovers, and its vertical motion comes only from the direct
            // Position changes in Update.
            GravityAcceleration = 0f;
        }

        public void Update(GameTime gameTime, Aranha aranha, Sandman sandman)
        {
            Aranha newtarget;
            // Projectiles advance on every call, whatever state the wasp is in.
            projMan.Update(gameTime, Position.Y);
            // Sandman is taken when Aranha is missing or a ghost, and Aranha when Sandman is
            // missing or a ghost; otherwise the horizontally nearer one is taken, with Aranha
            // winning a tie.
            if (aranha == null || aranha.ghost)
            {
                newtarget = sandman;
            }
            else if (sandman == null || sandman.ghost)
            {
                newtarget = aranha;
            }
            else
            {
                newtarget = aranha;
                if (
                    Math.Abs((newtarget.Position.X) - Position.X) >
                    Math.Abs((sandman.Position.X) - Position.X))
                {
                    newtarget = sandman;
                }
            }

            // While knocked into the air with HP not zero, only the hurt animation plays and the
            // AI is skipped.
            if (flying && HP != 0)
            {
                PlayAnimation(hurtAnimation);
            }
            else
            {
                // When both players exist, a player that has become a ghost is swapped out of
                // target for the other one.
                if (aranha != null)
                {
                    if (sandman != null)
                    {
                        if (aranha.ghost)
                        {
                            target = sandman;
                        }
                        if (sandman.ghost)
                        {
                            target = aranha;
                        }
                    }
                }
                if (HP <= 0)
                {
                    this.isDead = true;
                }
                else if (currentAI == 0)
                {
                    // The stun counts down by one per frame, and the wasp returns to its previous
                    // AI once it drops below 1.
                    stuntime--;
                    if (stuntime < 1)
                    {
                        currentAI = previousAI;
                    }
                }
                else if (currentAI == 1)
                {
                    this.PreviousPosition = Position;
                    PlayAnimation(idleAnimation);
                    // On reaching destination the patrol turns around and draws a new goal beyond
                    // home on the new side; with home X at 500, a left goal is 201 to 400 and a
                    // right goal is 600 to 799.
                    if ((movingRight && Position.X >= destination) ||
                       (!movingRight && Position.X <= destination))
                    {
                        if (movingRight)
                        {
                            movingRight = false;
                            destination = (int)home.X - 100 - randy.Next(200);
                        }
                        else
                        {
                            movingRight = true;
                            destination = (int)home.X + 100 + randy.Next(200);
                        }
                    }
                    // A vertical bob of one pixel per frame, turning around 100 pixels above or
                    // below home.
                    if ((movingUp && Position.Y <= home.Y - 100) ||
                       (!movingUp && Position.Y >= home.Y + 100))
                    {
                        if (movingUp)
                        {
                            movingUp = false;
                        }
                        else
                        {
                            movingUp = true;
                        }
                    }

                    if (movingRight)
                    {
                        movement = 1;
                    }
                    else
                    {
                        movement = -1;
                    }

                    if (movingUp)
                    {
                        Position = new Vector2(Position.X, Position.Y - 1);
                    }
                    else
                    {
                        Position = new Vector2(Position.X, Position.Y + 1);
                    }

                    // Aggro grows while newtarget is inside a square of half-size aggroradius
                    // around the wasp; once it passes aggroThreshold, the wasp locks target,
                    // clears aggro and switches to attacking.
                    if (Math.Abs(newtarget.Position.X - Position.X) <
                                        aggroradius
                                        &&
                                        Math.Abs(newtarget.Position.Y - Position.Y) <
                                        aggroradius)
                    {
                        aggro++;
                    }

                    if (aggro > aggroThreshold)
                    {
                        target = newtarget;
                        aggro = 0;
                        currentAI = 2;
                    }

                    base.ApplyPhysics(gameTime);
                }
                else if (currentAI == 2)
                {
                    PlayAnimation(idleAnimation);
                    if (target == null)
                        target = newtarget;
                    // The hover point is distance pixels to the target's near side; with distance
                    // 200 and a target at X 1000 approached from the left, the wasp heads for X
                    // 800 and stops within 20 pixels of it.
                    if (this.Position.X < target.Position.X)
                    {
                        direction = FaceDirection.Right;
                        if (this.Position.X < target.Position.X - distance)
                        {
                            movement = 1;
                        }
                        else if (this.Position.X >
                            target.Position.X - distance)
                        {
                            movement = -1;
                        }
                        if (Math.Abs(Position.X -
                            (target.Position.X - distance)) < 20)
                        {
                            movement = 0;
                        }
                    }
                    else
                    {
                        direction = FaceDirection.Left;

                        if (this.Position.X < target.Position.X + distance)
                        {
                            movement = 1;
                        }
                        else if (this.Position.X >
                            target.Position.X + distance)
                        {
                            movement = -1;
                        }
                        if (Math.Abs(Position.X -
                            (target.Position.X + distance)) < 20)
                        {
                            movement = 0;
                        }
                    }

                    // The vertical approach is 5 pixels per frame toward distance above the
                    // target, snapping exactly onto that height once within 10 pixels so the
                    // 5-pixel steps cannot overshoot back and forth.
                    if (this.Position.Y < target.Position.Y - distance)
                    {
                        Position = new Vector2(Position.X, Position.Y + 5);
                    }
                    else if (this.Position.Y >
                        target.Position.Y - distance)
                    {
                        Position = new Vector2(Position.X, Position.Y - 5);
                    }
                    if (Math.Abs(Position.Y -
                        (target.Position.Y - distance)) < 10)
                    {
                        Position = new Vector2(Position.X, target.Position.Y - distance);
                    }

                    // A shoot animation that has reached its last frame returns to idle.
                    if (Animation == shootAnimation)
                    {
                        if (Animation.FrameCount - 1 == FrameIndex)
                        {
                            PlayAnimation(idleAnimation);
                        }
                    }
                    if (Animation.IsAttack == false)
                    {
                        if (pause == 0)
                        {
                            // Each shot plays the cue, starts the shoot animation and fires from
                            // half a frame height above Position, aimed by FindAngle at newtarget;
                            // the two sign arguments follow the facing and whether newtarget has a
                            // larger Y.
                            WaspCue = GameMain.soundbank.GetCue("WaspShotBeta");
                            WaspCue.Play();
                            PlayAnimation(shootAnimation);
                            if (this.direction == FaceDirection.Right)
                            {
                                if (this.Position.Y < newtarget.Position.Y)
                                {
                                    projMan.addProjectile(new Projectiles(
                                            new Vector2(Position.X, 
                                            Position.Y - Animation.FrameHeight/2), 
                                        projSpeed, 1, 1,
                                        projMan.FindAngle(Position.X,
                                        newtarget.Position.X,
                                        Position.Y,
                                        newtarget.Position.Y),
                                        projAnim,
                                        projDest,
                                        10,
                                        false,
                                        Level,
                                        projattproj));
                                }
                                else
                                {
                                    projMan.addProjectile(new Projectiles(
                                        new Vector2(Position.X,
                                        Position.Y - Animation.FrameHeight/2), 
                                        projSpeed, 1, -1,
                                        projMan.FindAngle(Position.X,
                                        newtarget.Position.X,
                                        Position.Y,
                                        newtarget.Position.Y),
                                        projAnim, 
                                        projDest,
                                        10, 
                                        false,
                                        Level,
                                        projattproj));
                                }
                            }
                            else
                            {
                                if (this.Position.Y < newtarget.Position.Y)
                                {
                                    projMan.addProjectile(
                                        new Projectiles(new Vector2(
                                            Position.X, 
                                            Position.Y - Animation.FrameHeight/2),
                                        projSpeed, - 1, 1,
                                        projMan.FindAngle(
                                        Position.X, newtarget.Position.X,
                                        Position.Y, newtarget.Position.Y),
                                        projAnim, projDest,
                                        10, 
                                        false,
                                        Level,
                                        projattproj));
                                }
                                else
                                {
                                    projMan.addProjectile(
                                        new Projectiles(new Vector2(
                                            Position.X, Position.Y - Animation.FrameHeight/2), projSpeed, -1, -1,
                                        projMan.FindAngle(
                                        Position.X, newtarget.Position.X,
                                        Position.Y, newtarget.Position.Y),
                                        projAnim, projDest,
                                        10, 
                                        false,
                                        Level,
                                        projattproj));
                                }
                            }
                            // The next pause depends on style: Normal 50 to 149, Aggressive 30 to
                            // 79, Calculating 100 to 149 and Passive 100 to 199 frames.
                            if (this.style == EnemyStyle.Normal)
                            {
                                this.pause = 50 + randy.Next(100);
                            }
                            else if (this.style == EnemyStyle.Aggressive)
                            {
                                this.pause = 30 + randy.Next(50); 
                            }
                            else if (this.style == EnemyStyle.Calculating)
                            {
                                this.pause = 100 + randy.Next(50);
                            }
                            else if (this.style == EnemyStyle.Passive)
                            {
                                this.pause = 100 + randy.Next(100);
                            }
                        }
                        // This also runs right after a reset, so a shot that sets pause to 80
                        // leaves 79.
                        this.pause -= 1;
                    }
                    // The attack state lasts unaggroThreshold frames before switching to the rest
                    // state 3.
                    unaggroThreshold -= 1;
                    if (unaggroThreshold < 1)
                    {
                        if (this.style == EnemyStyle.Normal)
                        {
                            this.unaggroThreshold = 300;
                        }
                        currentAI = 3;
                    }

                    base.ApplyPhysics(gameTime);
                }
                else
                {
                    // In the rest state there is no horizontal input, and after boredThreshold
                    // frames the wasp returns to attacking, not to patrolling.
                    boredThreshold -= 1;
                    movement = 0;
                    if (boredThreshold < 1)
                    {
                        if (this.style == EnemyStyle.Normal)
                        {
                            this.boredThreshold = 300;
                        }
                        currentAI = 2;
                    }

                    base.ApplyPhysics(gameTime);
                }
            }
        }
    }
}
