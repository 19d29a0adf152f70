/*
 * Drives a hat-hiding enemy through a per-update state machine held in currentAI: 1 waits hidden
 * and builds aggro, 2 faces the nearer player and throws volleys of projectiles, any other value
 * idles until a bored timer returns it to 1, and 0 counts down stun and then restores previousAI.
 * The constructor sets up animations, hitbox, emoticon, particles and one shared projectile
 * attack. Update must then be called once per frame with the two players, at least one of them
 * non-null. Thrown shots live in the instance's own ProjectileManager, which is updated on every
 * call before any state check, so they keep moving while the enemy is stunned, hurt or dead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Figment1.Particles;
using Figment1.Sprites;

namespace Figment1.Sprites
{
    class Bully : Enemy
    {
        //
		// State
		//

        private const int projSpeed = 800;

        private Random randy = new Random();

        public Animation hatIdle;		// idle when inactive
        public Animation bullyDespawn;
        public Animation spawn;         //spawns

        public Cue BullyCue;

        /// <summary>
        /// Counted in Update calls; aggro rises by one per update in state 1 and must exceed this
        /// before the enemy spawns.
        /// </summary>
        public int aggroThreshold;		// time spent until spawns
		public int aggroradius;			// aggro range
		public int boredThreshold;		// time until he gets bored
		public int boredTimer;
        /// <summary>
        /// Countdown of updates before the next throw. It is only decremented in state 2 while the
        /// current animation is not an attack, so its value carries over through states 1 and 3.
        /// </summary>
        public int pause = 0;

        public ProjectileManager projMan;
		public Animation projAnim;		
        public Animation projDest;
        public Animation swingAnimation;

        public AttackProjectile projattproj;
        public Attack projAttack;

        public Texture2D bats;
        /// <summary>
        /// Volleys thrown during the current visit to state 2; the third one sends the enemy to
        /// state 3.
        /// </summary>
        private int numAtk;

        #region Particles
        public EvilParticleSystem EPS;
        #endregion

        public Bully(Level level, Vector2 position, int maxHP, float weight, int scalar)
            : base()
        {
            myscale = scalar;
            hatIdle = level.LM.BullyHatIdleAnimation;    // idle when inactive
            spawn = level.LM.BullySpawnAnimation;         //spawns

            // Template attack whose force, stun time and damage are passed into projattproj, the
            // one AttackProjectile handed to every thrown projectile.
            projAttack = new Attack(
                    new Vector2(0, -50),               // location start
                    20,                                // size
                    -10,                                 // damage
                    new Vector2(20, 40),               // knockback
                    0f,                                // stun
                    20,                                // hitstun
                    null,                              // soundName
                    0,                                 // freeze
                    5,                                 // knockbacktime
                    8                                 // knockbackspeed
                    );
            projattproj = new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero, 0f, projAttack.force, projAttack.stunTime, 0, projAttack.damage);

            projMan = new ProjectileManager(level);

            isAttacking = false;

            pause = 0;

            this.Level = level;
            this.Position = position;

            this.MaxMoveSpeed = 128f;
            this.MoveAcceleration = 14000f;

            this.runAnimation = this.Level.LM.BullyIdleAnimation;
            this.attackAnimation = this.Level.LM.BullySwingAnimation;
            this.idleAnimation = this.Level.LM.BullyIdleAnimation;
            this.hurtAnimation = this.Level.LM.BullyHurtAnimation;
            this.bullyDespawn = this.Level.LM.BullyDespawnAnimation;


            LoadContent();

            // The hitbox is 35% of the frame width wide and horizontally centred, and it is
            // bottom-aligned with a height of 60% of the frame width, not the frame height; a
            // 200-pixel-wide frame gives a 70x120 box starting at x=65.
            int width = (int)(idleAnimation.FrameWidth * 0.35);
            int left = (idleAnimation.FrameWidth - width) / 2;
            int height = (int)(idleAnimation.FrameWidth * 0.60);
            int top = idleAnimation.FrameHeight - height;
            localBounds = new Rectangle(left, top, width, height);


            
            this.emote  = new Emoticon(level, new Vector2(idleAnimation.FrameWidth / 5, -((idleAnimation.FrameWidth * 3) / 5)), this);
            

            this.projAnim = this.Level.LM.BullyProjAnimAnimation;
            this.swingAnimation = this.Level.LM.BullySwingAnimation;
            this.projDest = this.Level.LM.BullyProjDieAnimation;
            this.maxHP = maxHP;
            this.HP = this.maxHP;
            this.weight = weight;



            this.style = EnemyStyle.Normal; //defaults to normal but it should not matter?
            currentAI = 1;
            previousAI = 1;
            this.direction = FaceDirection.Right;
            this.aggro = 0;

            if (style == EnemyStyle.Normal)
            {
				// Next(75) returns 0..74, so the threshold lands in 75..149 updates.
				aggroThreshold = 75 + randy.Next(75);
				aggroradius = 1000;
                boredThreshold = 300 + randy.Next(100);
                boredTimer = 100;
                // The first visit to state 2 waits until this count of 100 runs down before the
                // first swing can start.
                pause = 100;
				
				
			}

            // Particle spread is half the hitbox width across and a quarter of its height up.
            EPS = new EvilParticleSystem(20, level.LM.darkEnemyFroth, new Vector2(width / 2, height / 4));

            this.stuntime = 0;

        }
		
		public void Update(GameTime gameTime, Aranha aranha, Sandman sandman)
        {
            

            emote.Update(gameTime, true);
            

            #region particles
            EPS.Update(gameTime, this.Position);
            #endregion

            // Sandman is assigned to an Aranha variable, so its Position, HP and ghost are read
            // through that type. A ghost is skipped: if both are ghosts, sandman is chosen.
            // Otherwise the smaller horizontal distance wins, a tie keeps aranha, and vertical
            // distance is ignored.
            Aranha closercharacter;

            //they cant both be null, so meh
            if (aranha == null)
            {
                
                closercharacter = sandman;
            }
            else if (sandman == null)
            {
                
                closercharacter = aranha;
            }
            else if (aranha.ghost == true)
            {
                closercharacter = sandman;
            }
            else if (sandman.ghost == true)
            {
                closercharacter = aranha;
            }
            else
            {
                closercharacter = aranha;

                if (Math.Abs(closercharacter.Position.X - this.Position.X) > (Math.Abs(sandman.Position.X - this.Position.X)))
                {
                    closercharacter = sandman;
                }
            }






            projMan.Update(gameTime, this.Position.Y);
            // While flying with nonzero HP the enemy only shows its hurt animation; no AI or
            // physics runs in this method that frame.
            if (this.flying == true && HP != 0)
            {
                this.PlayAnimation(hurtAnimation);
            }
            else if (this.HP <= 0)
            {
                this.isDead = true;
            }
			else
			{
                //If stunned, make things happen when stunned is up
                if (this.currentAI == 0)
                {
                    // Stun counts down one per update; with stuntime 3, the previous state is
                    // restored on the third update.
                    this.stuntime--;
                    if (stuntime < 1)
                    {
                        this.currentAI = this.previousAI;
                    }
                }
                else
                {
                    if (this.currentAI == 1)
                    {
                        this.PreviousPosition = Position;
                        // The despawn animation is left to play until it is within its last two
                        // frames; only then does the hat idle take over.
                        if (this.Animation != bullyDespawn || this.FrameIndex >= bullyDespawn.FrameCount-2)
                        {
                            this.PlayAnimation(hatIdle);
                        }
                        // With a threshold of 100, the spawn happens on the 101st update in this
                        // state.
                        aggro = aggro + 1;
                        
                        if (aggro > this.aggroThreshold)
                        {
                            aggro = 0;
                            this.currentAI = 2;
                            emote.SetEmotion(0, 0, 30, 0);
                            this.PlayAnimation(spawn);
                        }
                        base.ApplyPhysics(gameTime);
                    } //if ai = 1
                    else
                    {
                        if (this.currentAI == 2)
                        {
                            // Equal X positions face left.
                            if (this.Position.X < closercharacter.Position.X)
                            {
                                this.direction = FaceDirection.Right;
                            }
                            else
                            {
                                this.direction = FaceDirection.Left;
                            }
                           
                            // Dropping back to idle on the last frame of spawn or swing is what
                            // lets the next swing start, because a new swing only starts when the
                            // animation is not already the swing.
                            if(Animation == swingAnimation || Animation == spawn)
                            {
                                if(Animation.FrameCount - 1 == FrameIndex)
                                PlayAnimation(idleAnimation);
                            }
                            if (!(this.Animation.IsAttack))
                            {
                                if (pause <= 0)
                                {
                                    // A swing needs the target's HP to be nonzero, and each swing
                                    // started plays the throw sound.
                                    if(Animation!= swingAnimation && closercharacter.HP != 0)
                                    {
                                        BullyCue = GameMain.soundbank.GetCue("BullyThrow");
                                        BullyCue.Play();
                                        PlayAnimation(swingAnimation);
                                    
                                    }
                                    // FrameIndex of the current animation is compared against the
                                    // swing's frame count. Setting pause to 30 right after firing
                                    // stops the next update from throwing again while the swing is
                                    // still on its late frames.
                                    if (FrameIndex >= swingAnimation.FrameCount-2)
                                    {

                                        if (direction == FaceDirection.Right)
                                        {
                                            // Facing right throws one shot at speed 1400, plus a
                                            // second at 800 when myscale is 1, each starting a
                                            // quarter frame width ahead of the enemy.
                                            projMan.addProjectile(new Projectiles(new Vector2(this.Position.X + this.Animation.FrameWidth /4, this.Position.Y), 1400f, 1, -1, .31415926f, projAnim, projDest, 10, true, this.Level, projattproj));
                                            if (myscale == 1)
                                                projMan.addProjectile(new Projectiles(new Vector2(this.Position.X + this.Animation.FrameWidth /4, this.Position.Y), 800f, 1, -1, .31415926f, projAnim, projDest, 10, true, this.Level, projattproj));
                                        }
                                        else
                                        {

                                            // Facing left uses speeds 1600 and, when myscale is 1,
                                            // 1400.
                                            projMan.addProjectile(new Projectiles(new Vector2(this.Position.X - this.Animation.FrameWidth / 4, this.Position.Y), 1600f, -1, -1, .31415926f, projAnim, projDest, 10, true, this.Level, projattproj));
                                            if (myscale == 1)
                                                projMan.addProjectile(new Projectiles(new Vector2(this.Position.X + this.Animation.FrameWidth /4, this.Position.Y), 1400f, -1, -1, .31415926f, projAnim, projDest, 10, true, this.Level, projattproj));

                                        }
                                        if (this.style == EnemyStyle.Normal)
                                        {
                                            this.pause = 30;
                                            this.numAtk++;
                                        }

                                    }

                                }
                                // This runs in the same update as a volley, so a fresh pause of 30
                                // is already 29 on the next update.
                                pause--;
                                // The third volley leaves numAtk at 3. The enemy moves to state 3
                                // with pause reset to 30, so its next visit to state 2 waits 30
                                // non-attack updates before throwing.
                                if (numAtk > 2)
                                {
                                    currentAI = 3;
                                    numAtk = 0;
                                    pause = 30;
                                    
                                }
                            }
                            base.ApplyPhysics(gameTime);
                        }
                        else
                        {
                            

                            // With boredTimer at 100, the enemy returns to state 1 on the 100th
                            // update here and plays the despawn animation, which state 1 then lets
                            // finish.
                            this.PlayAnimation(idleAnimation);
                            boredTimer--;
                            if (boredTimer < 1 && style == EnemyStyle.Normal)
                            {
                                currentAI = 1;
                                boredTimer = 100;
                                PlayAnimation(bullyDespawn);
                            }

                            base.ApplyPhysics(gameTime);
                        }
                    }

                }
            }
            
        }
    }
}
