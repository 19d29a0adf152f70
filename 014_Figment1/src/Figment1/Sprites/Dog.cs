/*
 * Drives a ground enemy through behaviours chosen by currentAI. A knockback state counts stuntime
 * down and then returns to the previous behaviour. A searching patrol builds up aggro toward the
 * nearer target. A chase runs at that target and launches a short-range attack. Any other state is
 * an idle wander that counts down to searching again. Every timer here counts updates, not
 * seconds. The random tuning comes from a generator seeded by the spawn position, so dogs spawned
 * at the same spot draw the same random sequence. The attack projectile is created and cleared in
 * Update and drawn, with a bark, in Draw.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;

namespace Figment1.Sprites
{
    class Dog : Enemy
    {
        public Cue DogCue;

        /// <summary>
        /// The X coordinate that the patrol and wander states walk toward; it starts at the spawn
        /// X.
        /// </summary>
        int destination;
        /// <summary>
        /// Updates left to stand still before a new destination is picked; it counts down only
        /// while the dog is standing.
        /// </summary>
        public int waiting;

        //adjustable variables important for AI
        public float walkSpeedMod;
        /// <summary>
        /// The number of searching updates the target must spend within aggroradius before the dog
        /// starts chasing.
        /// </summary>
        public int aggroThreshold;
        /// <summary>
        /// Compared only against horizontal distance; vertical distance is never checked.
        /// </summary>
        public int aggroradius;
        /// <summary>
        /// While chasing, this counts down on each update that the target is beyond aggroradius;
        /// reaching zero sends the dog to the wander state.
        /// </summary>
        public int boredThreshold;
        /// <summary>
        /// Counts down on every update of the wander state; reaching zero sends the dog back to
        /// searching.
        /// </summary>
        public int boredTimer;

        //randomness for the line of GOOD BOYS!
        public Random randy;

        //some info to make attacks location sensitive
        public Attack leftAttack;
        public Attack rightAttack;

        public Animation walkAnimation;

        /// <summary>
        /// Marks that the previous chase update made no horizontal progress.
        /// </summary>
        public bool ready;

        /// <summary>
        /// The direction of the current patrol leg, used to tell when the destination has been
        /// reached or passed.
        /// </summary>
        public bool movingRight;

        //EVIL DOG POO! with a particle system
        public EvilParticleSystem EPS;
        /// <summary>
        /// The cooldown in updates between chase attacks; it ticks only while no attack projectile
        /// is active.
        /// </summary>
        public int attTimer;


        public Dog(Level level, Vector2 position, int maxHP, float weight, int scalar)
        {
            // scalar picks the size tier: 1 and 2 enlarge the hit box and add health below, while
            // other values keep the base size.
            myscale = scalar;
            //randomzing!
            randy = new Random((int)(position.X*position.X + Position.Y*position.Y*position.Y));
            //randomness in the line of dog speeds.
            Level = level;
            Position = position;
            PreviousPosition = Position;
            
            // Next(n) excludes n, so the top speed is 200 to 499 and the acceleration is 5000 to
            // 24999.
            MaxMoveSpeed = 200+ randy.Next(300);
            MoveAcceleration = 5000+randy.Next(20000);

            //which animations to use? grabbing them from lm again. So much necessary pointlessness!
            runAnimation = Level.LM.DogRunAnimation;
            attackAnimation = Level.LM.DogAttackAnimation;
            idleAnimation = Level.LM.DogIdleAnimation;
            hurtAnimation = Level.LM.DogHurtAnimation;

            LoadContent();

            this.maxHP = maxHP;

            //cool local bounds calculations
            int width = (int)(idleAnimation.FrameWidth * 0.35);
            // The box is 35% of the frame width plus 60 px, centred horizontally, with a height of
            // 40% of the frame width resting on the frame's bottom edge: a 200 by 200 frame gives
            // width 130, left 35, height 80 and top 120.
            width += 60;
            int left = (idleAnimation.FrameWidth - width) / 2;
            int height = (int)(idleAnimation.FrameWidth * 0.4);
            int top = idleAnimation.FrameHeight - height;
            if (scalar == 1)
            {
                // Tier 1 grows the box by a quarter while keeping its centre and bottom edge
                // fixed; from the example above it gives left 19, top 100, width 162 and height
                // 100. left and top shift first because they must use the old width and height.
                left -= width / 8;
                top -= height / 4;
                width += width / 4;
                height += height / 4;
                this.maxHP += 20;
            }
            if (scalar == 2)
            {
                // Tier 2 grows the box by a half in the same way, making it 1.5 times the base
                // size.
                left -= width / 4;
                top -= height / 2;
                width += width / 2;
                height += height / 2;
                this.maxHP += 40;
            }
            localBounds = new Rectangle(left, top, width, height);

            //general initializationg stuff, weight and regular health for baddies
            HP = this.maxHP;
            this.weight = weight;

            //-------When timer is above 0, being stunned and showing death flashy-time.
            stuntime = 0;


            //--------aggro AI setups

            walkAnimation = Level.LM.DogWalkAnimation;

            //general attack stuff with directions
            leftAttack = new Attack(new Vector2(0,-50), 20, -10, new Vector2(20f, 40f), 0f, 5, attackAnimation, 0, 5, 8);
            rightAttack = new Attack(new Vector2(0,-50), 20, 10, new Vector2(20f, 40f), 0f, 5, attackAnimation, 0, 5, 8);
            
            GravityAcceleration = 3500f;

            //passive/normal/calculating/aggressive style uh, AI controls. Both this and above for attack making.
            style = EnemyStyle.Normal;
            // previousAI is the state that knockback returns to once stuntime runs out; both start
            // at the same state.
            currentAI = 1;
            previousAI = 1;
            destination = (int)position.X;
            direction = FaceDirection.Right;
            aggro = 0;
            //movements!
            movingRight = true;

            //EPIC CODING MOVE OF DOOM TIME!
            if (style == EnemyStyle.Normal)
            {
                // style was set to Normal just above, so this block always runs here; Update
                // reuses the same ranges when it refills these timers.
                waiting = 50 + randy.Next(100);
                walkSpeedMod = .5f;
                aggroThreshold = 100 + randy.Next(100);
                aggroradius = 500;
                boredThreshold = 300 + randy.Next(100);
                boredTimer = 200;
            }

            //PARTICLE!!!
            EPS = new EvilParticleSystem(20, level.LM.darkEnemyFroth, new Vector2(width/2, height/2));
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
            // A bark goes with every update that has an attack projectile. A new cue is fetched
            // whenever the old one has stopped, because an XACT cue cannot be played again once it
            // has finished.
            if (attproj != null)
            {
                if (DogCue == null)
                {
                    // The first cue fetched here is not yet playing, so the check below replaces
                    // it with a fresh cue and plays that one.
                    DogCue = GameMain.soundbank.GetCue("DogBark2");
                }
                if (!DogCue.IsPlaying)
                {
                    DogCue = GameMain.soundbank.GetCue("DogBark2");
                    DogCue.Play();
                }
                attproj.Draw(gameTime, spriteBatch);
            }
        }

        public void Update(GameTime gameTime, Aranha aranha, Sandman sandman)
        {
            // The froth particles follow the dog on every update, before any state logic, so they
            // keep running while the dog is flying or dead.
            EPS.Update(gameTime, Position);
            if (attproj != null)
            {
                attproj.Update(Position);
                // The projectile tracks the dog's position and is dropped once its duration
                // reaches zero. That is what lets the chase move again and the attack cooldown
                // tick.
                if (attproj.duration == 0)
                    attproj = null;
            }

            // While the dog is airborne from a hit and still alive, only the hurt animation is
            // set; no state logic or physics in this method runs.
            if (flying && HP != 0)
            {
                PlayAnimation(hurtAnimation);
            }
            else
            {
                //who am I attacking closest?

                Aranha target;

                // Picks the target that is nearer on the X axis. A Sandman can be held in the
                // Aranha variable, and a tie keeps aranha.
                if (aranha == null)
                {
                    target = sandman;
                }
                else if (sandman == null)
                {
                    target = aranha;
                }
                else
                {
                    target = aranha;

                    if (Math.Abs(target.Position.X - Position.X) > Math.Abs(sandman.Position.X - this.Position.X))
                    {
                        target = sandman;
                    }
                }



                //EVIL DOG SENSORY RANGE STUFF! Checking and + back infront of, but right below, the dog, for cliff turnarounds
                float infront = Position.X + localBounds.Width / 2 * (int)direction;
                // Takes the tile under the front edge and steps one tile back. The checks below
                // add direction again to look at the front-edge tile, or add one either way to
                // look at each side. With tiles 40 wide, X at 100, a box 130 wide and a direction
                // value of 1, infront is 165, tileX is 3 and the checked tile is 4.
                int tileX = (int)Math.Floor((infront / Tile.Width)) - (int)direction;
                // The row holding the dog's Position.Y; a passable tile in this row means a drop
                // ahead.
                int tileY = (int)Math.Floor((Position.Y / Tile.Height));




                //Stunnage!
                if (HP <= 0)
                {
                    // Death comes before every state, so nothing else in this update runs for a
                    // dead dog.
                    isDead = true;
                }
                else if (currentAI == (int)DogAI.Knockback)
                {
                    // stuntime counts updates; returning to previousAI resumes whatever the dog
                    // was doing before the hit.
                    stuntime--;
                    if (stuntime < 1)
                    {
                        currentAI = previousAI;
                    }
                }
                else if (currentAI == (int)DogAI.Searching)    //--------AI CODE START--------
                {
                    // Saved before physics runs, so the stuck check after ApplyPhysics can see
                    // whether X changed.
                    PreviousPosition = Position;
                    if ((movingRight && Position.X >= destination)
                        || (!movingRight && Position.X <= destination))   //only stand still for waiting time if at designation
                    {
                        // Reaching or passing the destination in the travel direction ends the
                        // leg, so overshooting by a step still stops the dog.
                        movement = 0;
                        PlayAnimation(idleAnimation);
                        waiting--;
                    }
                    else if (Level.GetCollision(tileX + (int)direction, tileY) == TileCollision.Passable)     //stand still at the edge of a drop
                    {
                        movement = 0;
                        PlayAnimation(idleAnimation);
                        waiting--;
                    }
                    else
                    {
                        // Walks at walkSpeedMod times full speed, which is half speed for the
                        // Normal style.
                        PlayAnimation(walkAnimation);
                        if (destination < Position.X)		//Face in direction moving.
                        {
                            direction = FaceDirection.Left;
                            movement = -1.0f * walkSpeedMod;
                        }
                        else
                        {
                            direction = FaceDirection.Right;
                            movement = 1.0f * walkSpeedMod;
                        }
                    }

                    // A new leg of 100 to 399 px starts once waiting runs out. A passable tile on
                    // the right sends the dog left, and one on the left sends it right, so it
                    // heads away from a drop. With solid ground on both sides it picks a side at
                    // random.
                    if (waiting < 1)
                    {
                        //what if there's a chasm, lets not change direction
                        if (Level.GetCollision(tileX + 1, tileY) == TileCollision.Passable)
                        {
                            movingRight = false;
                            destination = (int)Position.X - 100 - randy.Next(300);
                            direction = FaceDirection.Left;
                        }
                        else if (Level.GetCollision(tileX - 1, tileY) == TileCollision.Passable)
                        {
                            movingRight = true;
                            destination = (int)Position.X + 100 + randy.Next(300);
                            direction = FaceDirection.Right;
                        }
                        //new destination selection otherwise
                        else
                        {
                            if (randy.Next(100) < 50)
                            {
                                movingRight = false;
                                destination = (int)Position.X - 100 - randy.Next(300);
                                direction = FaceDirection.Left;
                            }
                            else
                            {
                                movingRight = true;
                                destination = (int)Position.X + 100 + randy.Next(300);
                                direction = FaceDirection.Right;
                            }
                        }

                        // The refill ranges per style are 50 to 149 updates for Normal, 30 to 129
                        // for Aggressive, 100 to 149 for Calculating and 150 to 199 for Passive.
                        if (style == EnemyStyle.Normal)
                        {
                            waiting = 50 + randy.Next(100);
                        }
                        else if (style == EnemyStyle.Aggressive)
                        {
                            waiting = 30 + randy.Next(100);
                        }
                        else if (style == EnemyStyle.Calculating)
                        {
                            waiting = 100 + randy.Next(50);
                        }
                        else if (style == EnemyStyle.Passive)
                        {
                            waiting = 150 + randy.Next(50);
                        }
                    }

                    //okay accel
                    if (Math.Abs(target.Position.X - Position.X) < aggroradius)
                    {
                        // aggro only rises here and is reset only when a chase starts, so time in
                        // range adds up across separate approaches. With a threshold of 150, the
                        // chase starts after 151 updates in range.
                        aggro++;
                    }

                    if (aggro > aggroThreshold)
                    {
                        aggro = 0;
                        currentAI = (int)DogAI.Chasing;
                        PlayAnimation(runAnimation);
                    }


                    base.ApplyPhysics(gameTime);
                    // A walk that produced no horizontal change means the dog hit a wall, and the
                    // leg is ended on the spot with waiting at 0. On the next update, destination
                    // equals X, so the arrival check passes. waiting then drops below 1 and a new
                    // destination is picked.
                    if (PreviousPosition.X == Position.X)
                    {
                        if (this.Animation == walkAnimation)
                        {
                            destination = (int)Position.X;
                            waiting = 0;
                            if (movingRight)
                                movingRight = false;
                            else
                                movingRight = true;
                        }
                    }
                }
                else if (currentAI == (int)DogAI.Chasing)
                {
                    PreviousPosition = Position;
                    if (attproj != null)
                    {
                        // While the attack is out, the dog only plays the attack animation;
                        // movement keeps its last value and attTimer does not tick.
                        PlayAnimation(attackAnimation);
                    }
                    else
                    {
                        //run animation looping bad^

                        if (FrameIndex == Animation.FrameCount - 1)
                        {
                            // Switches back to the run animation only when the current one reaches
                            // its last frame, so an attack animation finishes first.
                            PlayAnimation(runAnimation);
                        }
                        
                        //run towards target
                        direction = target.Position.X < Position.X ? FaceDirection.Left : FaceDirection.Right;
                        // Runs at full speed toward the target, unlike the scaled walking speed of
                        // the other states.
                        movement = (int)direction;


                        if (Level.GetCollision(tileX + (int)direction, tileY) == TileCollision.Passable)     //turn around at the edge of a drop
                        {
                            if (direction == FaceDirection.Left)
                            {
                                direction = FaceDirection.Right;
                            }
                            else
                            {
                                direction = FaceDirection.Left;
                            }
                            movement = (int)direction;
                        }

                        // An attack fires only when the dog faces the target and is within 100 px
                        // of it horizontally. The side decides between leftAttack and rightAttack,
                        // and the projectile starts at the dog's position plus that attack's
                        // offset. attTimer is then set to 20 updates, which count only after the
                        // projectile is gone.
                        if (attTimer < 1)
                        {
                            if (direction == FaceDirection.Left && target.Position.X < Position.X && Math.Abs(target.Position.X - Position.X) < 100)
                            {
                                attproj = new AttackProjectile(new Vector2(Position.X+leftAttack.offset.X, Position.Y + leftAttack.offset.Y), Level, leftAttack.speed, leftAttack.size, leftAttack.angle, leftAttack.force, leftAttack.stunTime, leftAttack.duration, leftAttack.damage);
                                attTimer = 20;
                            }
                            else if (direction == FaceDirection.Right && target.Position.X > Position.X && Math.Abs(Position.X - target.Position.X) < 100)
                            {
                                attproj = new AttackProjectile(new Vector2(Position.X+rightAttack.offset.X, Position.Y + rightAttack.offset.Y), Level, rightAttack.speed, rightAttack.size, rightAttack.angle, rightAttack.force, rightAttack.stunTime, rightAttack.duration, rightAttack.damage);
                                attTimer = 20;
                            }
                        }
                        // Keeps counting below zero while no target is in reach, so the next
                        // attack is ready as soon as one is.
                        attTimer--;
                    }



                    //decrement until getting bored 
                    if (Math.Abs(target.Position.X - Position.X) > aggroradius)
                    {
                        // This count adds up over the whole chase: it is not restored when the
                        // target comes back within aggroradius.
                        boredThreshold--;
                    }
                    if (boredThreshold < 1)
                    {
                        // The refill ranges per style are 300 to 399 for Normal, 600 to 699 for
                        // Aggressive, and 200 to 399 for Calculating and Passive.
                        if (style == EnemyStyle.Normal)
                        {
                            boredThreshold = 300 + randy.Next(100);
                        }
                        else if (style == EnemyStyle.Aggressive)
                        {
                            boredThreshold = 600 + randy.Next(100);
                        }
                        else if (style == EnemyStyle.Calculating)
                        {
                            boredThreshold = 200 + randy.Next(200);
                        }
                        else if (style == EnemyStyle.Passive)
                        {
                            boredThreshold = 200 + randy.Next(200);
                        }
                        currentAI = (int)DogAI.Boring;
                    }

                    
                    base.ApplyPhysics(gameTime);

                    // A reversal needs two updates in a row without horizontal progress. The first
                    // sets ready, the second flips the direction and clears ready, and any update
                    // with progress clears it as well.
                    if ((PreviousPosition.X == Position.X) && ready)//Don't run into walls or off cliffs...
                    {
                        if (direction == FaceDirection.Left)
                        {
                            direction = FaceDirection.Right;
                        }
                        else
                        {
                            direction = FaceDirection.Left;
                        }
                        ready = false;
                    }else{
                        if(PreviousPosition.X == Position.X)
                        {
                            ready = true;
                        }
                        else
                        {
                            ready = false;
                        }
                    }
                }
                else
                {
                    // Covers every state not handled above, the wander state among them. Arrival
                    // here means being within 5 px of the destination on either side, since this
                    // state keeps no travel direction.
                    if (Math.Abs(Position.X - destination) < 5)		//only stand still for waiting time if at designation
                    {
                        movement = 0;
                        PlayAnimation(idleAnimation);
                        waiting--;
                    }
                    else if (Level.GetCollision(tileX + (int)direction, tileY) == TileCollision.Passable)     //stand still at the edge of a drop
                    {
                        movement = 0;
                        PlayAnimation(idleAnimation);
                        waiting--;
                    }
                    else
                    {
                        PlayAnimation(walkAnimation);
                        if (destination < Position.X)		//Face in direction moving.
                        {
                            direction = FaceDirection.Left;
                            movement = -1.0f * walkSpeedMod;
                        }
                        else
                        {
                            direction = FaceDirection.Right;
                            movement = 1.0f * walkSpeedMod;
                        }
                    }

                    if (waiting < 1)
                    {
                        // Wander legs run 100 to 599 px, chosen on a coin flip with no check for
                        // drops.
                        if (randy.Next(100) < 50)
                        {
                            destination = (int)Position.X - 100 - randy.Next(500);
                        }
                        else
                        {
                            destination = (int)Position.X + 100 + randy.Next(500);
                        }

                        if (style == EnemyStyle.Normal)
                        {
                            waiting = 50 + randy.Next(100);
                        }
                        else if (style == EnemyStyle.Aggressive)
                        {
                            waiting = 30 + randy.Next(100);
                        }
                        else if (style == EnemyStyle.Calculating)
                        {
                            waiting = 100 + randy.Next(50);
                        }
                        else if (style == EnemyStyle.Passive)
                        {
                            waiting = 150 + randy.Next(50);
                        }
                    }

                    //decrement until getting edgy 
                    boredTimer--;
                    // boredTimer drops on every update of this state; it refills to 200 for
                    // Normal, 100 for Aggressive and Calculating, and 300 for Passive.
                    if (boredTimer < 1)
                    {
                        if (style == EnemyStyle.Normal)
                        {
                            boredTimer = 200;
                        }
                        else if (style == EnemyStyle.Aggressive)
                        {
                            boredTimer = 100;
                        }
                        else if (style == EnemyStyle.Calculating)
                        {
                            boredTimer = 100;
                        }
                        else if (style == EnemyStyle.Passive)
                        {
                            boredTimer = 300;
                        }
                        currentAI = (int)DogAI.Searching;
                    }

                    // A wandering dog builds no aggro, so it can start chasing only after passing
                    // back through searching.
                    base.ApplyPhysics(gameTime);
                }
            }
        }
    }
}
