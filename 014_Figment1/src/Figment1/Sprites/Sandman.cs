/*
 * Drives the player character. Each update reads input through an InputManager and takes exactly
 * one path: nothing while readyToLeave, portal travel, free ghost flight, a straight pull toward
 * level.Aranha, or normal play. In normal play ApplyPhysics calls DoJump and Attacking, and
 * Additional then runs timers, picks animations and detects landings. Attacks stage a hitbox in
 * nextProj, which Update promotes to attackProj once the attack's timing has passed; air spikes
 * and ghost shots go through two ProjectileManager instances instead. delayTimer, dashTimer, the
 * combo counters and the input was-flags carry state between these methods, so the call order
 * inside Update matters.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;
#endregion
namespace Figment1.Sprites
{
    /// <summary>
    /// Our fearless adventurer!
    /// </summary>
    class Sandman : Aranha
    {
        #region Fields

        //Variabes that can changed per character
        private int p1hitFrame = 1;
        /// <summary>
        /// Milliseconds of punch lockout after the heavy finisher. Attacking copies this into
        /// newComboTimer and accepts no punch until Additional has counted it back to exactly zero.
        /// </summary>
        protected int maxTimeBetweenCombos = 1000;
        /// <summary>
        /// Milliseconds after a special, uppercut or air spike before another of them is accepted.
        /// The countdown lives in newSpecialTimer.
        /// </summary>
        protected int maxTimeBetweenSpecials = 1000;
        /// <summary>
        /// Holds this update's button states and the previous update's was-flags. The press-edge
        /// tests in Attacking and DoJump rely on the was-flags being copied only at the end of
        /// those methods.
        /// </summary>
        private InputManager inputManager = new InputManager();
        /// <summary>
        /// Number of updates at startup during which Update skips GetInput and counts this down
        /// instead, so held buttons are ignored right after creation.
        /// </summary>
        public int loadtimer = 50;

        //Not constants per character only because it's complicated, but could be
        private const int projSpeed = 1200;
        private const float maxDblJumpTime = .5f;
        /// <summary>
        /// Seconds the jump button can keep overriding upward velocity in DoJump. The launch curve
        /// reaches zero exactly at this time.
        /// </summary>
        private const float MaxJumpTime = 0.55f;
        /// <summary>
        /// Starting upward speed of a jump. It is negative because Y grows downward, as the ghost's
        /// up input subtracting from Position.Y shows.
        /// </summary>
        private const float JumpLaunchVelocity = -6000.0f;
        /// <summary>
        /// Exponent in the falloff 1 - (t / max)^0.14. With so small a power, speed drops steeply
        /// in the first updates and then tapers toward zero.
        /// </summary>
        private const float JumpControlPower = 0.14f;
        private const float MoveStickScale = 1.0f;

        //Turing these down down (increase ConstGravityAcceleration) is bad,
        //manipulating delayTimer with movements does not fix the feeling that something's missing
        private const float ConstMaxMoveSpeed = 550.0f;
        /// <summary>
        /// Gravity that Update puts back when the sprite is off a platform and not in the dash
        /// animation. Dash also restores it when a dash ends.
        /// </summary>
        private const float ConstGravityAcceleration = 3500.0f;

        /// <summary>
        /// One template shared by every ghost shot, built once in the constructor.
        /// </summary>
        private AttackProjectile ghostAttProj;

        public bool wasUp;

        /// <summary>
        /// Scratch slot for a ghost shot that has drifted too far. At most one shot is removed per
        /// ghost update.
        /// </summary>
        private Projectiles deadproj;

        /// <summary>
        /// Cue for landing and jump sounds, fetched anew from the sound bank each time it is
        /// played.
        /// </summary>
        public Cue SiftCue;
        /// <summary>
        /// Attacking fetches this sound when an attack starts, but Update plays it only when the
        /// staged hitbox goes live, so sound and hit coincide. The air spike plays it directly when
        /// it fires.
        /// </summary>
        public Cue SAttackCue;
        /// <summary>
        /// Size of the guard box. Additional centres a copy of it on Position each update while the
        /// guard is active.
        /// </summary>
        private Rectangle shieldBoxDef = new Rectangle(0, 0, 250, 400);
        public Rectangle shieldBox = Rectangle.Empty;
        /// <summary>
        /// Updates left before a new dash may start. Every dash update sets it back to 40, so the
        /// cooldown only begins counting down once the dash is over.
        /// </summary>
        public int cantDash = 0;
        public bool dash = false;
        public bool isUp;
        public bool isAssistingUp;
        public bool isAssistingDown;
        /// <summary>
        /// Pair of hitboxes spawned together by AssistAttack, one on each side of the sprite.
        /// </summary>
        public AttackProjectile assistProjL;
        public AttackProjectile assistProjR;
        /// <summary>
        /// projMan holds air-spike shots and ghostProjMan holds ghost shots. Draw renders both.
        /// </summary>
        public ProjectileManager projMan;
        public ProjectileManager ghostProjMan;
        /// <summary>
        /// Updates to wait during an air spike before the projectile fires. A spike start sets it
        /// to 10, it fires at zero, and it is then parked at -1 so it fires only once.
        /// </summary>
        public int projTimer;
        /// <summary>
        /// Ghost-shot cooldown in updates. A shot sets it to 50 and every ghost update lowers it,
        /// so it goes negative while waiting for the next press.
        /// </summary>
        public int canGhostShoot;
        /// <summary>
        /// Offset added to both X and Y of Position while posOverTimer is positive. The air spike
        /// sets it to +5 or -5 depending on the side it fires to.
        /// </summary>
        private float posOver = 0;
        private int posOverTimer = 0;
        /// <summary>
        /// Vertical speed forced onto Velocity for velOverTimer calls of Additional. It briefly
        /// holds the sprite nearly still in the air after an air attack or spike.
        /// </summary>
        private float velOver = 0;
        private int velOverTimer = 0;
        public Rectangle X1;

        private int xleft;
        private int xtop;
        private int xwidth;
        private int xheight;

        /// <summary>
        /// Seconds left in the current dash; zero means no dash. Dash fills it from the dash
        /// animation length and counts it down. Elsewhere, a non-zero value is taken to mean a dash
        /// is running.
        /// </summary>
        private float dashTimer;

        #region RESET_VARIABLES

        //reset variables
        protected int regenRate;
        private float regenTimer;
        /// <summary>
        /// Leash side. It is 1 when the sprite is more than 2000 units right of level.Aranha, -1
        /// when more than 2000 left, and 0 otherwise. It is set during dashes and stops further
        /// motion toward that side.
        /// </summary>
        public int blocked;
        /// <summary>
        /// Position recorded by OnKilled.
        /// </summary>
        public Vector2 deathposition;

        public bool guardOn, aerialAble, aerialReset;
        /// <summary>
        /// comboPunch counts ground hits in the current chain (0 to 4) and comboAir counts air
        /// kicks. Additional resets both once delayTimer and dashTimer reach zero, but comboAir
        /// only while on the ground.
        /// </summary>
        private short comboPunch, comboAir;
        /// <summary>
        /// Milliseconds the current action still locks the sprite. While it is positive, Additional
        /// holds suspendIdle so walk, idle and fall animations cannot replace an attack or landing,
        /// and ApplyPhysics withholds jumps on the ground.
        /// </summary>
        private float delayTimer;
        /// <summary>
        /// Milliseconds of guard charge. It drains while guardOn and refills toward guardMax
        /// otherwise.
        /// </summary>
        private float guardTimer;
        private float guardRegen;
        private float guardMax;
        private bool guardRefresh;
        private bool suspendIdle = false;
        /// <summary>
        /// Milliseconds left in the post-finisher punch lockout. Attacking accepts a punch only
        /// when this is exactly zero.
        /// </summary>
        private float newComboTimer;
        /// <summary>
        /// Milliseconds left in the shared special and uppercut cooldown. Attacking also requires
        /// exactly zero here.
        /// </summary>
        private float newSpecialTimer;

        #endregion

        #region ATTACKS

        /// <summary>
        /// Attack definitions built in LoadContent. Each left entry mirrors its right twin by
        /// negating the x offset and the third constructor argument.
        /// </summary>
        public Attack leftlight1, leftlight2, leftlight3, leftjump1, leftjump2, leftheavy, leftuppercut, leftspecial, rightlight1, rightlight2, rightlight3, rightjump1, rightjump2, rightheavy, rightuppercut, rightspecial, rightairspike, leftairspike;

        /// <summary>
        /// Updates counted since an attack's hitbox was staged. Update promotes nextProj once this
        /// reaches currentAttack.timing, then resets it to zero.
        /// </summary>
        public int attackTiming = 0;
        /// <summary>
        /// Hitbox created by Attacking for the attack just started. It waits for the attack's
        /// timing delay before becoming attackProj.
        /// </summary>
        public AttackProjectile nextProj;

        #endregion

        #region ANIMATIONS

        /// <summary>
        /// Animations assigned in LoadContent. Code throughout compares this.Animation against
        /// these fields by reference to tell which action is playing.
        /// </summary>
        private Animation ghostMovingAnimation;
        private Animation ghostIdleAnimation;
        public Animation dashAnimation;
        private Animation walkAnimation;
        private Animation fallingAnimation;
        private Animation dbljumpAnimation;
        private Animation jumpkickAnimation2;
        private Animation jumpkickAnimation;
        private Animation kickAnimation;
        private Animation punchAnimation;
        private Animation punchAnimation2;
        private Animation punchAnimation3;
        private Animation punchAnimation4;
        private Animation idleAnimation;
        private Animation runAnimation;
        private Animation jumpAnimation;
        private Animation celebrateAnimation;
        private Animation dieAnimation;
        private Animation uppercutAnimation;

        /// <summary>
        /// Its PlayLength also becomes the landing lock in Additional.
        /// </summary>
        private Animation landingAnimation;

        //spiking
        private Animation airSpikeAnimation;
        /// <summary>
        /// Travel and end animations given to each air-spike projectile.
        /// </summary>
        public Animation projAnim, projDest, castingAnimation;

        //hurt
        public Animation hurtAnimation;
        #endregion

        #region SPRITE/SOUNDS
        //facing right flag
        SpriteEffects flip;

        //other sounds
        SoundEffect killedSound;
        SoundEffect jumpSound;
        SoundEffect fallSound;

        //alive flag
        bool isAlive;
        #endregion

        //jump tracking
        public float jumpTime;
        /// <summary>
        /// IsOnGround as of the previous call of Additional. A change from false to true is how
        /// landings are detected.
        /// </summary>
        bool wasOnGround;

        /// <summary>
        /// Set in LoadContent to localBounds enlarged by half its size around the same centre.
        /// </summary>
        public Rectangle shieldRec;


        /// <summary>
        /// Read-only view of isAlive, which OnKilled clears and Reset sets.
        /// </summary>
        public bool IsAlive
        {
            get { return isAlive; }
        }
        /// <summary>
        /// Centre of the shield dust ring, relative to Position.
        /// </summary>
        Vector2 shieldOrigin;
        #region dust
        /// <summary>
        /// Particle systems created in initializeParticleSystems. Update and UpdateParticleSystems
        /// advance them, and DrawParticleSystems renders them.
        /// </summary>
        GhostParticleSystem GPS;
        CheckpointParticleSystem CPPS;
        AmbientParticleSystem ADPS;
        LandingDustParticleSystem LDPS;
        DashDustParticleSystem DDPS;
        SuperBounceParticleSystem SBPS;
        Vector2 DDPSoffset;
        Vector2 takeDamageDustOrigin;
        string dustTextureFile = "Particles/particledust";

        string punchDustTex = "Particles/gold-star-cropped";
        string dashDustTex = "Particles/dashdust";

        /// <summary>
        /// Puff counts fix how many points each path gets in initializeParticleSystems. Each point
        /// holds an x and y offset from Position, an angle in radians, and a fourth value that
        /// grows by 0.1 per point.
        /// </summary>
        int punch1DustNumPuffs = 4;
        List<Vector4> punch1DustPath = new List<Vector4>();

        int punch2DustNumPuffs = 6;
        List<Vector4> punch2DustPath = new List<Vector4>();

        int punch3DustNumPuffs = 8;
        List<Vector4> punch3DustPath = new List<Vector4>();

        int punch4DustNumPuffs = 10;
        List<Vector4> punch4DustPath = new List<Vector4>();

        int jumpKickDustNumPuffs = 10;
        List<Vector4> jumpKickDustPath = new List<Vector4>();

        int shieldDustNumPuffs = 20;
        List<Vector2> shieldDustPath = new List<Vector2>();

        /// <summary>
        /// Index into the active dust path and seconds since its last step. Both reset when the
        /// playing animation changes.
        /// </summary>
        int currentDustPoint;
        float currentDustSpawnTime;
        /// <summary>
        /// Animation recorded by PunchDust at the end of each normal update. Additional runs
        /// earlier in the next update and reads it as last update's animation, so it can skip
        /// landing effects when coming out of a dash.
        /// </summary>
        Animation prevAnimation;
        #endregion

        #endregion

        /// <summary>
        /// Leaves the level, animations and particle systems unset. Everything Update and Draw rely
        /// on is prepared by the other constructor.
        /// </summary>
        public Sandman()
        {
        }
        /// <summary>
        /// Order matters here. Level must be set before LoadContent and initializeParticleSystems
        /// read from it, and Reset must come after LoadContent because it plays idleAnimation.
        /// </summary>
        public Sandman(Level level, Vector2 position)
        {
            // Template passed to every ghost shot fired in Update.
            ghostAttProj = new AttackProjectile(Vector2.Zero, level, 0, Vector2.Zero, 0, 5, 100, 0, 0);

            resetPoint = position;
            isUp = false;
            isAssistingDown = false;
            isAssistingUp = false;
            projTimer = 0;
            velOver = 0;
            velOverTimer = 0;

            // this level member allows the animations to be independent
            // for each AranhaBase-derived instance
            this.Level = level;

            // speeds
            MaxMoveSpeed = ConstMaxMoveSpeed;
            MoveAcceleration = 14000.0f;
            LoadContent();

            // HP starts full, and Reset sets it to maxHP again.
            maxHP = 100;
            maxInvulnTime = 1;
            regenRate = 1;
            HP = maxHP;
            isPlayer = true;
            initializeParticleSystems();

            // Separate managers keep spike shots and ghost shots apart, both for updating and for
            // drawing.
            projMan = new ProjectileManager(level);
            ghostProjMan = new ProjectileManager(level);

            Reset(position);
            // dashAward is handed to every GetInput call.
            dashAward = level.dashAward;
        }

        #region ASSET_LOADING

        /// <summary>
        /// Loads all of the sprite's animation and sound assets.
        /// </summary>
        public override void LoadContent()
        {
            // Clears any partly counted hitbox delay.
            attackTiming = 0;

            // load the animations
            hurtAnimation = level.LM.SandmanHurtAnimation;
            ghostIdleAnimation = level.LM.SandmanGhostIdleAnimation;
            ghostMovingAnimation = level.LM.SandmanGhostMovingAnimation;
            fallingAnimation = level.LM.SandmanFallingAnimation;
            idleAnimation = level.LM.SandmanIdleAnimation;
            runAnimation = level.LM.SandmanRunAnimation;
            jumpAnimation = level.LM.SandmanJumpAnimation;
            deathAnimation = level.LM.SandmanDieAnimation;

            walkAnimation = level.LM.SandmanWalkAnimation;
            dashAnimation = level.LM.SandmanDashAnimation;
            landingAnimation = level.LM.SandmanLandingAnimation;

            kickAnimation = level.LM.SandmanKickAnimation;
            jumpkickAnimation2 = level.LM.SandmanJumpkickAnimation2;
            jumpkickAnimation = level.LM.SandmanJumpkickAnimation;
            punchAnimation = level.LM.SandmanPunchAnimation;
            punchAnimation2 = level.LM.SandmanPunchAnimation2;
            punchAnimation3 = level.LM.SandmanPunchAnimation3;
            punchAnimation4 = level.LM.SandmanPunchAnimation4;
            uppercutAnimation = level.LM.SandmanUppercutAnimation;

            //spiking
            airSpikeAnimation = level.LM.SandmanAirSpikeAnimation;
            projAnim = level.LM.SandmanProjAnim;
            projDest = level.LM.SandmanProjDest;

            // Each attack binds its animation, so the animation fields above must be loaded first.
            // The first jab's offset puts its hitbox 50 units ahead of Position and 70 up.
            rightlight1 = new Attack(new Vector2(50, -70), 15, 10, new Vector2(20, 60), 0, 10, punchAnimation, 0, 20, 8);
            leftlight1 = new Attack(new Vector2(-50, -70), 15, -10, new Vector2(20, 60), 0, 10, punchAnimation, 0, 20, 8);

            rightlight2 = new Attack(new Vector2(50, -70), 15, 10, new Vector2(20, 60), 0, 10, punchAnimation2, 0, 20, 10);
            leftlight2 = new Attack(new Vector2(-50, -70), 15, -10, new Vector2(20, 60), 0, 10, punchAnimation2, 0, 20, 10);

            leftlight3 = new Attack(new Vector2(-50, -90), 20, -10, new Vector2(20, 80), 0, 10, punchAnimation3, 0, 30, 10);
            rightlight3 = new Attack(new Vector2(50, -90), 20, 10, new Vector2(20, 80), 0, 10, punchAnimation3, 0, 30, 10);

            leftheavy = new Attack(new Vector2(-50, -50), 30, -10, new Vector2(20, 40), 1.0f, 15, punchAnimation4, 5, 50, 10);
            rightheavy = new Attack(new Vector2(50, -50), 30, 10, new Vector2(20, 40), 1.0f, 15, punchAnimation4, 5, 50, 10);

            rightuppercut = new Attack(new Vector2(50, -90), 20, 10, new Vector2(20, 60), 0.1f, 23, uppercutAnimation, 10, 100, 8);
            leftuppercut = new Attack(new Vector2(-50, -90), 20, -10, new Vector2(20, 60), 0.1f, 23, uppercutAnimation, 10, 100, 8);

            leftspecial = new Attack(new Vector2(-50, -80), 25, -20, new Vector2(20, 60), MaxSuperJumpTime, 25, kickAnimation, 15, 150, 7);
            rightspecial = new Attack(new Vector2(50, -80), 25, 20, new Vector2(20, 60), MaxSuperJumpTime, 25, kickAnimation, 15, 150, 7);

            // Air kicks have no x offset, so their hitbox sits over the sprite whichever way it
            // faces.
            rightjump1 = new Attack(new Vector2(00, -75), 10, 1, new Vector2(90, 80), 0.1f, 10, jumpkickAnimation, 0, 30, 9);
            rightjump2 = new Attack(new Vector2(00, -75), 10, 1, new Vector2(90, 80), 0.1f, 10, jumpkickAnimation2, 0, 30, 9);
            leftjump1 = new Attack(new Vector2(00, -75), 10, -1, new Vector2(90, 80), 0.1f, 10, jumpkickAnimation, 0, 30, 9);
            leftjump2 = new Attack(new Vector2(00, -75), 10, -1, new Vector2(90, 80), 0.1f, 10, jumpkickAnimation2, 0, 30, 9);

            // Attacking stages no hitbox for air spikes. Update fires a projectile for them
            // instead once projTimer runs out.
            rightairspike = new Attack(new Vector2(0, -50), 20, 10, new Vector2(20, 40), 1.5f, 20, airSpikeAnimation, 0, 50, 10);
            leftairspike = new Attack(new Vector2(0, -50), 20, -10, new Vector2(20, 40), 1.5f, 20, airSpikeAnimation, 0, 50, 10);


            // Calculate bounds within texture size.			
            int width = (int)(idleAnimation.FrameWidth * 0.3);
            // Example: for a 200-pixel-wide frame, width is 60, left is 70 and height is 130, so
            // the box is centred horizontally and rests on the frame's bottom edge. Height is
            // derived from FrameWidth as well.
            int left = (idleAnimation.FrameWidth - width) / 2;
            int height = (int)(idleAnimation.FrameWidth * 0.65);
            int top = idleAnimation.FrameHeight - height;

            localBounds = new Rectangle(left, top, width, height);
            // Enlarges the box by half about the same centre. With the numbers above it spans 90
            // by 195, starting at x 40 and 65 above the body box.
            shieldRec = new Rectangle(left - width / 2, top - height / 2, width * 3 / 2, height * 3 / 2);

            // Places the emote a third of a frame width across and above the sprite.
            emote = new Emoticon(level, new Vector2(idleAnimation.FrameWidth / 3, -idleAnimation.FrameWidth * 4 / 7), this);

            // Guard values are in milliseconds, matching the elapsed-time arithmetic in
            // Additional, so a full charge lasts two seconds of guarding.
            guardMax = 2000;
            guardRegen = .1f;
            guardTimer = guardMax;
        }

        #endregion

        #region HANDLE_INPUT
        /// <summary>
        /// Puts the sprite back at a respawn point alive, out of ghost mode, idle and at full HP.
        /// Velocity is cleared so no fall speed carries over.
        /// </summary>
        public override void Reset(Vector2 position)
        {
            // Position genie at last safe place in level
            Position = position;
            Velocity = Vector2.Zero;
            isAlive = true;
            ghost = false;
            PlayAnimation(idleAnimation);
            HP = maxHP;
        }
        /// <summary>
        /// Runs once per game update for this player. Ghost updates and hurt-flight updates return
        /// early, so they skip the HP check, boxing, particles and idle tracking at the end.
        /// </summary>
        public override void Update(GameTime gameTime, PlayerIndex pix)
        {
            // Ghost and checkpoint particles update before anything else, even while leaving or
            // porting. CPPSmake is a one-update trigger and is cleared just below.
            GPS.Update(gameTime, ghost, new Vector2(Position.X, Position.Y - this.Animation.FrameHeight / 2));
            CPPS.Update(gameTime, CPPSmake, new Vector2(Position.X, Position.Y - (this.Animation.FrameHeight * .35f)));

            // While a non-type-1 emote is visible the emote cooldown is pinned at 30. Emote
            // buttons therefore stay locked until it hides and 30 more updates pass.
            if (emote.visible && emote.type != 1)
                emotionTimer = 30;

            CPPSmake = false;
            
            if (!readyToLeave)
            {
                // Portal travel. Both portal sprites follow the player and the falling animation
                // plays. Once the front portal reaches its last frame, portalFade drops by 1 per
                // 500 ms; at or below zero the front portal is dropped and the back one plays its
                // exit animation. portalback must be set whenever porting is true.
                if (porting)
                {

                    if (portalfront != null)
                    {

                        portalfront.Position = new Vector2(Position.X + 5, Position.Y + 10);

                    }
                    portalback.Position = new Vector2(Position.X + 5, Position.Y + 10);
                    PlayAnimation(fallingAnimation);
                    if (portalfront != null)
                    {
                        portalfront.PlayAnimation(level.LM.inPortal);

                        portalback.PlayAnimation(level.LM.inPortal);
                    }
                    if (portalfront != null && portalfront.FrameIndex == portalfront.Animation.FrameCount - 1)
                    {
                        noDraw = false;
                        portalFade -= gameTime.ElapsedGameTime.Milliseconds / 500f;
                    }
                    if (portalFade <= 0)
                    {
                        portalfront = null;
                        portalback.PlayAnimation(level.LM.outPortal);
                        porting = false;
                        // portalback is cleared on its last exit frame, either here or by the
                        // matching check in the normal path once porting has ended.
                        if(portalback.FrameIndex == portalback.Animation.FrameCount - 1)
                        {
                            portalback = null;
                        }
                    }


                }
                else
                {
                    // Ghost mode. The ghost moves freely within a box around level.Aranha and can
                    // shoot, with no physics, HP or attack handling.
                    if (ghost)
                    {
                        if (level.Aranha != null)
                        {
                            // Clamps the ghost to 600 units left or right of level.Aranha, 400
                            // above and 200 below. Example: with level.Aranha at x 1000, a ghost
                            // at x 1700 is moved to 1600.
                            if (Position.X < level.Aranha.Position.X - 600)
                            {
                                Position = new Vector2(level.Aranha.Position.X - 600, Position.Y);
                                check = true;
                            }
                            if (Position.X > level.Aranha.Position.X + 600)
                            {
                                Position = new Vector2(level.Aranha.Position.X + 600, Position.Y);
                                check = true;
                            }
                            if (Position.Y < level.Aranha.Position.Y - 400)
                            {
                                Position = new Vector2(Position.X, level.Aranha.Position.Y - 400);
                                check = true;
                            }
                            if (Position.Y > level.Aranha.Position.Y + 200)
                            {
                                Position = new Vector2(Position.X, level.Aranha.Position.Y + 200);
                                check = true;
                            }
                            // After a clamp, collisions run once. If they move the ghost, it is
                            // placed on level.Aranha instead, so the clamped spot is used only
                            // when collision handling leaves it untouched.
                            if (check)
                            {
                                check = false;
                                PreviousPosition = Position;
                                HandleGhostCollisions();
                                if (PreviousPosition != Position)
                                {
                                    Position = level.Aranha.Position;
                                }
                            }
                        }
                        DDPS.Update(false, gameTime, Position + DDPSoffset);


                        // Ghost hitbox is narrower, 20% of the ghost frame width, placed 45% of
                        // the spare width from the left.
                        width = (int)(ghostIdleAnimation.FrameWidth * 0.2);
                        left = (int)((ghostIdleAnimation.FrameWidth - width) * 0.45);
                        height = (int)(ghostIdleAnimation.FrameWidth * 0.65);

                        top = (ghostIdleAnimation.FrameHeight - height);
                        localBounds = new Rectangle(left, top, width, height);

                        moving = false;

                        inputManager.GetInput(pix, dashAward);

                        // Camera push has a fixed priority of down, up, right, then left, so only
                        // one direction is taken when several are held.
                        push = cameraPushing.None;
                        if (inputManager.camerapushDown)
                            push = cameraPushing.Down;
                        else if (inputManager.camerapushUp)
                            push = cameraPushing.Up;
                        else if (inputManager.camerapushRight)
                            push = cameraPushing.Right;
                        else if (inputManager.camerapushLeft)
                            push = cameraPushing.Left;


                        // Each held direction moves the ghost 10 units per update, and diagonals
                        // combine. Left and right honour the leash in blocked.
                        if (inputManager.isUp)
                        {
                            moving = true;
                            Position = new Vector2(Position.X, Position.Y - 10);
                        }
                        if (inputManager.isDown)
                        {
                            moving = true;
                            Position = new Vector2(Position.X, Position.Y + 10);
                        }
                        if (inputManager.isLeft && blocked != -1)
                        {
                            moving = true;
                            Position = new Vector2(Position.X - 10, Position.Y);
                            right = false;
                        }
                        if (inputManager.isRight && blocked != 1)
                        {
                            moving = true;
                            Position = new Vector2(Position.X + 10, Position.Y);
                            right = true;
                        }
                        // A punch fires a ghost shot once the cooldown has run out. It starts one
                        // sixth of the frame height above Position, travels at speed 800, and is
                        // pointed at 270 or 90 degrees by facing.
                        if (inputManager.isPunching && canGhostShoot <= 0)
                        {
                            canGhostShoot = 50;
                            if (right)
                                 ghostProjMan.addProjectile(new Projectiles(new Vector2(Position.X, Position.Y - this.Animation.FrameHeight / 6), 800, -1, 1, MathHelper.ToRadians(270), level.LM.SandmanGhostProjAnim, level.LM.SandmanGhostProjAnim, 0, false, this.Level, ghostAttProj));
                            else
                                 ghostProjMan.addProjectile(new Projectiles(new Vector2(Position.X, Position.Y - this.Animation.FrameHeight / 6), 800, -1, -1, MathHelper.ToRadians(90), level.LM.SandmanGhostProjAnim, level.LM.SandmanGhostProjAnim, 0, false, this.Level, ghostAttProj));
                        }
                        // Only the last shot found more than 200 units away horizontally is
                        // picked. It is removed after the loop because removing from a List inside
                        // foreach throws.
                        foreach(Projectiles p in ghostProjMan.projectiles)
                        {
                            if(Math.Abs(p.Position.X - Position.X) > 200)
                            {
                                deadproj = p;                               
                            }
                        }
                        if(deadproj != null)
                        {
                            ghostProjMan.projectiles.Remove(deadproj);
                            deadproj = null;
                        }
                        canGhostShoot--;

                        if (moving)
                        {
                            PlayAnimation(ghostMovingAnimation);
                        }
                        else
                        {
                            PlayAnimation(ghostIdleAnimation);
                        }
                        // protoChanger, changer and floater pass a token along so that ghostFloat
                        // changes by one only every fourth update, rising to 4 and falling to -4.
                        // Its value is added to Position.Y on every ghost update, so the ghost
                        // drifts up and down.
                        if (floater)
                        {
                            if (floatUp)
                            {
                                ghostFloat++;
                                if (ghostFloat > 3)
                                    floatUp = false;
                            }
                            else
                            {
                                ghostFloat--;
                                if (ghostFloat < -3)
                                    floatUp = true;
                            }
                            floater = false;
                        }
                        else if (changer)
                        {
                            floater = true;
                            changer = false;
                        }
                        else if (protoChanger)
                        {
                            changer = true;
                            protoChanger = false;
                        }
                        else
                        {
                            protoChanger = true;
                        }
                        // Collisions are resolved before the bob offset is added.
                        HandleGhostCollisions();
                        Position = new Vector2(Position.X, Position.Y + ghostFloat);
                        emote.Update(gameTime, false);
                        return;


                    }
                    else if (!isAlive)
                    {
                        // A dead sprite that is not a ghost still updates dash dust, with the same
                        // flag UpdateParticleSystems passes when no dash is running.
                        DDPS.Update(false, gameTime, Position + DDPSoffset);
                    }
                    if (portalback != null && portalback.FrameIndex == portalback.Animation.FrameCount - 1)
                    {
                        portalback = null;
                    }
                    // Calculate bounds within texture size.			
                    int boundsWidth = (int)(idleAnimation.FrameWidth * 0.3);
                    // Same body box as in LoadContent. It is the box left in place on hurt-flight
                    // updates, which return before the narrower box below is set.
                    int boundsLeft = (idleAnimation.FrameWidth - boundsWidth) / 2;
                    int boundsHeight = (int)(idleAnimation.FrameWidth * 0.65);
                    int boundsTop = idleAnimation.FrameHeight - boundsHeight;

                    localBounds = new Rectangle(boundsLeft, boundsTop, boundsWidth, boundsHeight);

                    //vibration timer
                    if ((vibration.X > 0 || vibration.Y > 0) && HP > 0)
                    {
                        // Rumble runs while either motor value is positive and HP is above zero.
                        // vibetimer counts down in milliseconds, and once it drops below zero both
                        // motors stop.
                        GamePad.SetVibration(pix, vibration.X, vibration.Y);
                        if (vibetimer < 0 || HP < 1)
                        {
                            vibration = Vector2.Zero;
                            GamePad.SetVibration(pix, 0, 0);
                        }
                        else
                            vibetimer -= gameTime.ElapsedGameTime.Milliseconds;
                    }
                    else
                        GamePad.SetVibration(pix, 0, 0);

                    // While knocked flying with HP left, only the hurt animation plays. Input,
                    // physics and timers wait until flying ends.
                    if (flying && HP != 0)
                    {
                        PlayAnimation(hurtAnimation);
                        return;
                    }
                    // Normal-play box is 20% of the frame width. For example, a 200-pixel frame
                    // gives a width of 40 at x 72, since (200 - 40) * 0.45 = 72.
                    boundsWidth = (int)(idleAnimation.FrameWidth * 0.2);
                    boundsLeft = (int)((idleAnimation.FrameWidth - boundsWidth) * 0.45);
                    boundsHeight = (int)(idleAnimation.FrameWidth * 0.65);

                    boundsTop = (idleAnimation.FrameHeight - boundsHeight);
                    localBounds = new Rectangle(boundsLeft, boundsTop, boundsWidth, boundsHeight);

                    // Reaching the landing animation ends a tracked jump and the super bounce with
                    // it.
                    if (this.Animation == landingAnimation)
                    {
                        if (jumped)
                        {
                            supBounce = false;
                            jumped = false;
                        }
                    }
                    // While bouncing or jumping in the air, a light 0.2 rumble is applied if the
                    // current one is weaker.
                    if (supBounce || jumped || startjump)
                    {
                        if (!IsOnGround && vibration.X < .2f)
                        {
                            vibration = new Vector2(.2f, .2f);
                            vibetimer = 1f;
                        }
                    }
                   
                    // time for invincibility to wear off
                    if (invinceTimer > 0)
                        invinceTimer--;
                    else invince = false;
                    // Both timers count updates, not milliseconds. invince and safe clear on the
                    // update after their timers reach zero.
                    if (safeTimer > 0)
                        safeTimer--;
                    else safe = false;
                    // Standing on a platform zeroes vertical velocity and gravity. Off it, gravity
                    // returns unless the dash animation is playing, since the dash depends on zero
                    // gravity.
                    if (isOnPlatform)
                    {
                        Velocity = new Vector2(Velocity.X, 0);
                        IsOnGround = true;
                        GravityAcceleration = 0;

                    }
                    else if (this.Animation != dashAnimation)
                    {
                        GravityAcceleration = ConstGravityAcceleration;
                    }

                    emote.Update(gameTime, true);
                    emotionTimer--;

                    // Spiking
                    if (this.Animation == airSpikeAnimation)
                    {
                        // During an air spike the sprite is pinned to last update's position
                        // before physics runs. The posOver nudge applied later in Additional is
                        // what moves it.
                        Position = PreviousPosition;
                        //Shooting spikes

                        if (projTimer == 0)
                        {
                            // When the countdown armed by Attacking reaches zero, one spike fires
                            // and the sprite recoils for 5 updates. During those updates vertical
                            // speed is held at 5 and Position is nudged by posOver. Parking
                            // projTimer at -1 stops further shots until another spike sets it back
                            // to 10.
                            velOver = 5;
                            posOverTimer = 5;
                            velOverTimer = 5;
                            SAttackCue = GameMain.soundbank.GetCue("SiftSpikeShotSound");
                            SAttackCue.Play();

                            projTimer = -1;

                            // A left spike fires with direction -1 and nudges the sprite by +5 on
                            // both axes; a right spike fires with direction 1 and nudges by -5.
                            if (currentAttack == leftairspike)
                            {
                                posOver = 5;
                                projMan.addProjectile(new Projectiles(new Vector2(Position.X,
                                            Position.Y - this.Animation.FrameHeight / 6), projSpeed, -1, 1, 45, projAnim, projDest, 10, false, this.Level, null));
                            }
                            else
                            {
                                posOver = -5;
                                projMan.addProjectile(new Projectiles(new Vector2(Position.X,
                                            Position.Y - this.Animation.FrameHeight / 6), projSpeed, 1, 1, 45, projAnim, projDest, 10, false, this.Level, null));
                            }
                        }
                        else
                        {
                            projTimer--;
                        }
                    }

                    // Normal play, when not being pulled toward level.Aranha.
                    if (!pull)
                    {
                        //Handle Projectiles
                        if (attackProj != null)
                        {
                            // A live hitbox follows Position each update and is dropped when its
                            // duration reaches zero. Only then can the next staged hitbox go live.
                            attackProj.Update(Position);
                            if (attackProj.duration == 0)
                                attackProj = null;
                        }
                        else if (currentAttack != null && nextProj != null)
                        {
                            // The staged hitbox waits currentAttack.timing updates and plays the
                            // attack sound when it goes live. Example: with a timing of 8,
                            // attackTiming counts from 0 up to 8 and the promotion happens on the
                            // ninth eligible update.
                            if (currentAttack.timing <= attackTiming)
                            {
                                SAttackCue.Play();
                                attackProj = nextProj;
                                attackTiming = 0;
                                nextProj = null;
                            }
                            else
                                attackTiming++;

                        }

                        //Assist Attack has no timing

                        if (assistProjL != null && assistProjR != null)
                        {
                            // Assist hitboxes have no timing delay and simply follow Position
                            // until they expire.
                            assistProjL.Update(Position);
                            assistProjR.Update(Position);
                            if (assistProjL.duration == 0)
                                assistProjL = null;
                            if (assistProjR.duration == 0)
                                assistProjR = null;
                        }

                        // reset new attack trigger
                        if (isNewAttack)
                        {
                            // isNewAttack lasts one update. It is cleared here before Attacking
                            // may set it again, so the upward-speed cap further down is skipped
                            // only on the update an attack starts.
                            isNewAttack = false;
                        }

                        // Get input states
                        if (this.Animation != deathAnimation && this.Animation != dashAnimation && loadtimer <= 0)
                            inputManager.GetInput(pix, dashAward);
                        else if (loadtimer > 0)
                        {
                            // Input is frozen while dying, while dashing and during the startup
                            // delay. The last values read stay in inputManager, except those that
                            // Additional clears.
                            loadtimer--;
                        }

                        // Same push priority as in ghost mode.
                        push = cameraPushing.None;
                        if (inputManager.camerapushDown)
                            push = cameraPushing.Down;
                        else if (inputManager.camerapushUp)
                            push = cameraPushing.Up;
                        else if (inputManager.camerapushRight)
                            push = cameraPushing.Right;
                        else if (inputManager.camerapushLeft)
                            push = cameraPushing.Left;

                        // Each emote button passes its own second argument to SetEmotion and
                        // starts a 30-update cooldown shared by all four. Idle time also restarts,
                        // which postpones the idle emote.
                        if (inputManager.emoteHappy && emotionTimer < 1)
                        {
                            emote.SetEmotion(0, 3, 50, 0);
                            emotionTimer = 30;
                            idleTime = 0;
                        }
                        if (inputManager.emoteMad && emotionTimer < 1)
                        {
                            emote.SetEmotion(0, 5, 50, 0);
                            emotionTimer = 30;
                            idleTime = 0;
                        }
                        if (inputManager.emoteYes && emotionTimer < 1)
                        {
                            emote.SetEmotion(0, 10, 50, 0);
                            emotionTimer = 30;
                            idleTime = 0;
                        }
                        if (inputManager.emoteNo && emotionTimer < 1)
                        {
                            emote.SetEmotion(0, 6, 50, 0);
                            emotionTimer = 30;
                            idleTime = 0;
                        }
                        // A super bounce in the air cancels attack, spike, dodge and uppercut
                        // input for this update, so Attacking sees no presses.
                        if (supBounce && !IsOnGround)
                        {
                            inputManager.isPunching = false;
                            inputManager.isSpecialing = false;
                            inputManager.isSpiking = false;
                            inputManager.isDodging = false;
                            inputManager.isUpperCut = false;
                        }
                        // Copies of the up and door inputs for code outside this class.
                        isUp = inputManager.isUp;

                        doorUp = inputManager.doorUp;
                        wasUp = inputManager.wasUp;

                        // Pushing toward the leashed side stops horizontal motion, whether the
                        // push comes from a dash, stick input or existing velocity. Since && binds
                        // tighter than ||, each group joined by && is its own case.
                        if (blocked == 1 && dash && right || blocked == -1 && dash && !right
                            || blocked == 1 && inputManager.movement > 0 || blocked == 1 && Velocity.X > 0
                            || blocked == -1 && Velocity.X < 0 || blocked == -1 && inputManager.movement < 0)
                        {
                            movement = 0;

                            this.Velocity = new Vector2(0, Velocity.Y);
                        }
                        else
                        {
                            // In the air during an attack, stick input only counts toward the
                            // facing side, so an air attack cannot be steered backwards. Otherwise
                            // movement keeps its previous value.
                            if (!IsOnGround && Animation.IsAttack)
                            {
                                if (right && inputManager.isRight)
                                    movement = inputManager.movement;
                                else if (!right && inputManager.isLeft)
                                    movement = inputManager.movement;
                            }
                            else
                                movement = inputManager.movement;
                        }

                        // Dash cooldown counts down one per normal update.
                        if (cantDash > 0)
                        {
                            cantDash--;
                        }

                        // Apply psysics and animation logic
                        ApplyPhysics(gameTime);

                        // Additional runs after physics so its landing check sees this update's
                        // IsOnGround, and its velocity and position overrides land after the
                        // physics step.
                        if (this.Animation != deathAnimation)
                        {
                            Additional(gameTime);
                        }

                        halt = 0;
                        // Facing follows the stick only when no attack animation plays, so an
                        // attack's side stays fixed until it ends.
                        if (!this.Animation.IsAttack)
                        {
                            if (inputManager.isLeft)
                            {
                                right = false;

                            }
                            else if (inputManager.isRight)
                            {
                                right = true;
                            }
                        }                
                    }
                    else
                    {
                        // Pulled mode moves the sprite straight toward level.Aranha, one axis at a
                        // time, until both axes arrive.
                        bool xMoving = true, yMoving = true;
                        //tan α
                        double tangent = Math.Abs(Position.Y-level.Aranha.Position.Y) / Math.Abs(Position.X - level.Aranha.Position.X);
                        // A ratio above 100, including the infinity a zero denominator gives, is
                        // replaced by 1 so the step stays bounded.
                        if(tangent > 100)
                        {
                            tangent = 1;
                        }
                        double cotangent = Math.Abs(Position.X - level.Aranha.Position.X) / Math.Abs(Position.Y - level.Aranha.Position.Y);
                        if(cotangent > 100)
                        {
                            cotangent = 1;
                        }

                        // With dx = 300 and dy = 100, cotangent = 3 and tangent = 1/3, giving steps
                        // of 60 in x and about 6.7 in y. An axis snaps onto the target once it is
                        // within one step.
                        if (Position.X + cotangent * 20 < level.Aranha.Position.X)
                        {
                            Position = new Vector2((float)(Position.X + cotangent*20), Position.Y);
                        }
                        else if (Position.X - cotangent * 20 > level.Aranha.Position.X)
                        {
                            Position = new Vector2((float)(Position.X - cotangent*20), Position.Y);
                        }
                        else
                        {
                            Position = new Vector2(level.Aranha.Position.X, Position.Y);
                            xMoving = false;
                        }

                        if (Position.Y + tangent * 20 < level.Aranha.Position.Y)
                        {
                            Position = new Vector2(Position.X, (float)(Position.Y + tangent*20));
                        }
                        else if (Position.Y - tangent * 20 > level.Aranha.Position.Y)
                        {
                            Position = new Vector2(Position.X,(float)(Position.Y - tangent*20));
                        }
                        else
                        {
                            Position = new Vector2(Position.X, level.Aranha.Position.Y);
							yMoving = false;
                        }
						// pull stays true while either axis is still moving. It ends on the first
						// update in which both axes have snapped to the target.
						pull = xMoving ? true : yMoving;

                        if (Velocity.Y < -500)
                        {
                            Velocity = new Vector2(Velocity.X, -500);
                        }
                    }
                    // Upward speed beyond 500 is capped after physics has run, except on an update
                    // where an attack has just started.
                    if (this.Animation != deathAnimation)
                    {
                        if (Velocity.Y < -500 && !isNewAttack)
                        {
                            Velocity = new Vector2(Velocity.X, -500);
                        }
                    }

                    // End-of-update steps shared by normal and pulled play: the death check,
                    // boxing, particles, then idle tracking.
                    handleHP(gameTime);
                    Boxing(gameTime);
                    UpdateParticleSystems(gameTime);



                    // Staying idle for 550 consecutive updates triggers the idle emote. Any other
                    // animation restarts the count.
                    if (this.Animation == idleAnimation)
                    {
                        idleTime++;

                        if (idleTime == 550)
                        {
                            emote.SetEmotion(1, 1, 0, 1);
                        }
                    }
                    else
                    {
                        idleTime = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Additional Handles movement timers and resets as well as ghosting.
        /// </summary>

        public override void Additional(GameTime gameTime)
        {
            #region TIMERS

            // Runs after ApplyPhysics on each normal update. It counts down cooldowns, manages the
            // guard, picks the movement animation, detects landings and applies recoil overrides.
            // A cooldown may dip below zero for one call before being clamped to exactly zero,
            // which is what Attacking waits for. Example: 1000 ms at about 16.7 ms per update
            // reaches zero or below after 60 calls and is set to 0 on the next.
            if (newComboTimer > 0)
            {
                newComboTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
                newComboTimer = 0;

            if (newSpecialTimer > 0)
            {
                newSpecialTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
                newSpecialTimer = 0;


            // For the shell
            if (guardOn && guardTimer > 0)
            {
                // While guarding with charge left, the charge drains in real time and shieldBox is
                // rebuilt as a 250 by 400 box centred on Position. Otherwise the charge refills at
                // the same rate until it reaches guardMax, possibly overshooting by one update's
                // time.
                guardTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                shieldBox = new Rectangle((int)(Position.X - 0.5f * shieldBoxDef.Width),
                    (int)(Position.Y - 0.5f * shieldBoxDef.Height), shieldBoxDef.Width, shieldBoxDef.Height);
            }
            else if (!(guardTimer >= guardMax))
            {
                guardTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            // While an action or dash runs, idle animations are suspended and delayTimer counts
            // down, floored at 0. When both are done the guard drops and the punch chain resets,
            // so the chain window is the lock each hit sets. comboAir resets only on the ground,
            // so a second air chain needs a landing.
            if (delayTimer > 0 || dashTimer > 0)
            {
                suspendIdle = true;
                delayTimer = Math.Max(delayTimer - (float)gameTime.ElapsedGameTime.TotalMilliseconds, 0);
            }
            else
            {
                guardOn = false;
                suspendIdle = false;
                comboPunch = 0;
                if (IsOnGround)
                {
                    comboAir = 0;
                }
            }
            #endregion


            // Speeds within 0.02 of zero give idle, speeds below 350 units per second give walk,
            // and faster speeds give run. Because a running dash keeps suspendIdle set, this
            // choice only takes effect once dash and delay are both over.
            if (dashTimer == 0)
            {
                if (IsAlive && IsOnGround && !suspendIdle)
                {
                    if (Math.Abs(Velocity.X) - 0.02f > 0)
                    {
                        if (Velocity.X < 350 && Velocity.X > -350)
                        {
                            PlayAnimation(walkAnimation);
                        }
                        else
                        {
                            PlayAnimation(runAnimation);
                        }
                    }
                    else if (this.Animation != deathAnimation)
                        PlayAnimation(idleAnimation);
                }

                // Falling is detected from position: Y has grown since the last update while in
                // the air.
                if (PreviousPosition.Y < Position.Y && !suspendIdle && !IsOnGround && IsAlive)
                {
                    PlayAnimation(fallingAnimation);
                }
            }
            // The same choice again without the dashTimer test. It is still gated by suspendIdle.
            if (IsAlive && IsOnGround && !suspendIdle)
            {
                if (Math.Abs(Velocity.X) - 0.02f > 0)
                {
                    if (Velocity.X < 350 && Velocity.X > -350)
                    {
                        PlayAnimation(walkAnimation);
                    }
                    else
                    {
                        PlayAnimation(runAnimation);
                    }
                }
                else if (!suspendIdle && this.Animation != deathAnimation)
                    PlayAnimation(idleAnimation);
            }

            if (PreviousPosition.Y < Position.Y && !suspendIdle && !IsOnGround && IsAlive)
            {
                PlayAnimation(fallingAnimation);
            }



            // Landing is the first grounded update after being airborne, unless the previous
            // animation was the dash or HP is zero. It locks the sprite for the landing
            // animation's length, rumbles, plays the landing sound and puffs dust.
            if (!wasOnGround && IsOnGround && prevAnimation != dashAnimation && HP != 0)
            {
                vibration = new Vector2(.2f, .3f);
                vibetimer = 100;
                delayTimer = landingAnimation.PlayLength;
                SiftCue = GameMain.soundbank.GetCue("SiftLandingSound3");
                SiftCue.Play();
                PlayAnimation(landingAnimation);
                LDPS.AddParticles(Position);
            }
            // Consumes the stick value and jump press, so updates that skip GetInput do not reuse
            // them.
            inputManager.movement = 0;
            wasOnGround = IsOnGround;

            // currentAttack only survives while an attack animation plays, which ends hitbox
            // staging for a finished attack.
            if (!Animation.IsAttack)
                currentAttack = null;

            inputManager.isJumping = false;
            // invulnTimer counts down in seconds.
            invulnTimer -= gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            // Recoil override: vertical speed is forced to velOver for the remaining calls.
            if (velOverTimer > 0)
            {
                Velocity = new Vector2(Velocity.X, velOver);
                velOverTimer--;
            }

            // Recoil nudge: posOver is added to both axes for the remaining calls.
            if (posOverTimer > 0)
            {
                Position = new Vector2(Position.X + posOver, Position.Y + posOver);
                posOverTimer--;
            }
        }
        /// <summary>
        /// Puts this character's jump and attack handling in front of the base physics step, which
        /// still runs during the death animation. Jumps are handled when airborne with jumpTimer
        /// used up, when grounded with no action lock, or during an air spike, but not during a
        /// dash or guard; in the refused cases movement is zeroed so the base step gets no stick
        /// push. Attacking runs unless a super-bounce jump is under way.
        /// </summary>
        public override void ApplyPhysics(GameTime gameTime)
        {
            if (this.Animation != deathAnimation)
            {
                if ((!IsOnGround && jumpTimer <= 0) || (IsOnGround && delayTimer <= 0) || this.Animation == airSpikeAnimation)
                {
                    if (dashTimer == 0 && this.Animation != dashAnimation && !guardOn)
                    {
                        Velocity = new Vector2(Velocity.X, DoJump(Velocity.Y, gameTime));
                    }
                    else
                        movement = 0;
                }
                else
                    movement = 0;
                if (!supBounce || (!startjump && !jumped))
                    Velocity = Attacking(Velocity, gameTime);
            }
            // GravityAcceleration is saved and restored, so whatever base.ApplyPhysics does to it
            // does not carry over. Gravity is decided by Update and Dash.
            float immuneGravity = GravityAcceleration;
            base.ApplyPhysics(gameTime);
            GravityAcceleration = immuneGravity;
        }

        /// <summary>
        /// Turns this update's button presses into attacks, dashes and assists, and returns the
        /// possibly changed velocity. Each action fires on a press edge, meaning the button is held
        /// now but was not before. The was-flags are copied only at the end, so the order of the
        /// checks does not affect the edges.
        /// </summary>
        private Vector2 Attacking(Vector2 velocity, GameTime gameTime)
        {
            if (inputManager.isPunching && !inputManager.wasPunching && !guardOn
                && newComboTimer == 0)
            {
                // deltaT is 100 ms. Later chain hits add it to their lock, and a new hit is
                // accepted once 200 ms or less of an attack's lock remain.
                int deltaT = 100;

                // A punch is accepted when the sprite is free, or during the last 200 ms of an
                // attack's lock.
                if (!suspendIdle || (delayTimer <= 2 * deltaT && Animation.IsAttack))
                {
                    // Ground chain: comboPunch 0, 1, 2 and 3 give jab 1, jab 2, jab 3 and the
                    // heavy finisher. The air chain uses comboAir 0 and 1 for two kicks. Each step
                    // sets delayTimer from the animation length, stages a hitbox at Position plus
                    // the attack offset, and fetches the sound that Update plays when the hitbox
                    // goes live.
                    if (IsOnGround && comboPunch == 0)
                    {
                        if (right)
                        {
                            PlayAnimation(rightlight1.attackAnimation);
                            // The first jab adds to any remaining lock rather than replacing it.
                            delayTimer = rightlight1.attackAnimation.PlayLength + delayTimer;
                            comboPunch++;
                            currentAttack = rightlight1;
                            nextProj = new AttackProjectile(new Vector2(Position.X + rightlight1.offset.X, Position.Y + rightlight1.offset.Y),
                                level, rightlight1.speed, rightlight1.size, rightlight1.angle, rightlight1.force, rightlight1.stunTime, rightlight1.duration, rightlight1.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftPunch1a");
                        }
                        else
                        {
                            PlayAnimation(leftlight1.attackAnimation);
                            delayTimer = leftlight1.attackAnimation.PlayLength + delayTimer;
                            comboPunch++;
                            currentAttack = leftlight1;
                            nextProj = new AttackProjectile(new Vector2(Position.X + leftlight1.offset.X, Position.Y + leftlight1.offset.Y),
                                level, leftlight1.speed, leftlight1.size, leftlight1.angle, leftlight1.force, leftlight1.stunTime, leftlight1.duration, leftlight1.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftPunch1a");
                        }
                    }
                    else if (!IsOnGround && comboAir == 0)
                    {
                        // Air attacks end the held jump by setting jumpTime to MaxJumpTime, which
                        // the next normal DoJump call resets to zero. Velocity -500 pops the
                        // sprite upward for this physics step, and Additional then holds vertical
                        // speed at 5 for ten calls.
                        jumpTime = MaxJumpTime;
                        comboAir++;
                        velocity.Y = -500.0f;
                        velOver = 5f;
                        velOverTimer = 10;
                        if (right)
                        {
                            PlayAnimation(rightjump1.attackAnimation);
                            delayTimer = rightjump1.attackAnimation.PlayLength;
                            currentAttack = rightjump1;
                            nextProj = new AttackProjectile(new Vector2(Position.X + rightjump1.offset.X, Position.Y + rightjump1.offset.Y),
                                level, rightjump1.speed, rightjump1.size, rightjump1.angle, rightjump1.force, rightjump1.stunTime, rightjump1.duration, rightjump1.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftAirSpin");
                        }
                        else
                        {
                            PlayAnimation(leftjump1.attackAnimation);
                            delayTimer = leftjump1.attackAnimation.PlayLength;
                            currentAttack = leftjump1;
                            nextProj = new AttackProjectile(new Vector2(Position.X + leftjump1.offset.X, Position.Y + leftjump1.offset.Y),
                                level, leftjump1.speed, leftjump1.size, leftjump1.angle, leftjump1.force, leftjump1.stunTime, leftjump1.duration, leftjump1.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftAirSpin");
                        }
                    }
                    else if (comboPunch == 1 || comboAir == 1)
                    {
                        // On the ground this step needs comboPunch 1, in the air comboAir 1.
                        // IsOnGround decides which of the two applies.
                        if (IsOnGround)
                        {
                            if (right)
                            {
                                PlayAnimation(rightlight2.attackAnimation);
                                delayTimer = rightlight2.attackAnimation.PlayLength + deltaT;
                                currentAttack = rightlight2;
                                nextProj = new AttackProjectile(new Vector2(Position.X + rightlight2.offset.X, Position.Y + rightlight2.offset.Y),
                                level, rightlight2.speed, rightlight2.size, rightlight2.angle, rightlight2.force, rightlight2.stunTime, rightlight2.duration, rightlight2.damage);
                                SAttackCue = GameMain.soundbank.GetCue("SiftPunch1a");
                            }
                            else
                            {
                                PlayAnimation(leftlight2.attackAnimation);
                                delayTimer = leftlight2.attackAnimation.PlayLength + deltaT;
                                currentAttack = leftlight2;
                                nextProj = new AttackProjectile(new Vector2(Position.X + leftlight2.offset.X, Position.Y + leftlight2.offset.Y),
                                level, leftlight2.speed, leftlight2.size, leftlight2.angle, leftlight2.force, leftlight2.stunTime, leftlight2.duration, leftlight2.damage);
                                SAttackCue = GameMain.soundbank.GetCue("SiftPunch1a");
                            }
                            comboPunch++;
                        }
                        else
                        {
                            jumpTime = MaxJumpTime;
                            velocity.Y = 0.0f;
                            comboAir++;
                            velOver = 5f;
                            velOverTimer = 10;

                            velocity.Y = -500.0f;
                            if (right)
                            {
                                PlayAnimation(rightjump2.attackAnimation);
                                delayTimer = rightjump2.attackAnimation.PlayLength + deltaT;
                                currentAttack = rightjump2;
                                nextProj = new AttackProjectile(new Vector2(Position.X + rightjump2.offset.X, Position.Y + rightjump2.offset.Y),
                                level, rightjump2.speed, rightjump2.size, rightjump2.angle, rightjump2.force, rightjump2.stunTime, rightjump2.duration, rightjump2.damage);
                                SAttackCue = GameMain.soundbank.GetCue("SiftAirSpin");
                            }
                            else
                            {
                                PlayAnimation(leftjump2.attackAnimation);
                                delayTimer = leftjump2.attackAnimation.PlayLength + deltaT;
                                currentAttack = leftjump2;
                                nextProj = new AttackProjectile(new Vector2(Position.X + leftjump2.offset.X, Position.Y + leftjump2.offset.Y),
                                level, leftjump2.speed, leftjump2.size, leftjump2.angle, leftjump2.force, leftjump2.stunTime, leftjump2.duration, leftjump2.damage);
                                SAttackCue = GameMain.soundbank.GetCue("SiftAirSpin");
                            }
                        }
                    }
                    else if (comboPunch == 2)
                    {

                        // The third jab only runs on the ground; in the air this step does
                        // nothing.
                        if (IsOnGround)
                        {

                            if (right)
                            {
                                PlayAnimation(rightlight3.attackAnimation);
                                delayTimer = rightlight3.attackAnimation.PlayLength + deltaT;
                                currentAttack = rightlight3;
                                nextProj = new AttackProjectile(new Vector2(Position.X + rightlight3.offset.X, Position.Y + rightlight3.offset.Y),
                                    level, rightlight3.speed, rightlight3.size, rightlight3.angle, rightlight3.force, rightlight3.stunTime, rightlight3.duration, rightlight3.damage);
                                SAttackCue = GameMain.soundbank.GetCue("SiftPunch2a");
                            }
                            else
                            {
                                PlayAnimation(leftlight3.attackAnimation);
                                delayTimer = leftlight3.attackAnimation.PlayLength + deltaT;
                                currentAttack = leftlight3;
                                nextProj = new AttackProjectile(new Vector2(Position.X + leftlight3.offset.X, Position.Y + leftlight3.offset.Y),
                                    level, leftlight3.speed, leftlight3.size, leftlight3.angle, leftlight3.force, leftlight3.stunTime, leftlight3.duration, leftlight3.damage);
                                SAttackCue = GameMain.soundbank.GetCue("SiftPunch2a");
                            }

                            comboPunch++;
                        }
                    }
                    else if (comboPunch == 3)
                    {
                        // The finisher starts the maxTimeBetweenCombos lockout and takes
                        // comboPunch to 4, which no step matches. The chain cannot restart until
                        // Additional resets it.
                        if (right)
                        {
                            PlayAnimation(rightheavy.attackAnimation);
                            delayTimer = rightheavy.attackAnimation.PlayLength + deltaT;
                            currentAttack = rightheavy;
                            nextProj = new AttackProjectile(new Vector2(Position.X + rightheavy.offset.X, Position.Y + rightheavy.offset.Y),
                            level, rightheavy.speed, rightheavy.size, rightheavy.angle, rightheavy.force, rightheavy.stunTime, rightheavy.duration, rightheavy.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftPunch4");
                        }
                        else
                        {
                            PlayAnimation(leftheavy.attackAnimation);
                            delayTimer = leftheavy.attackAnimation.PlayLength + deltaT;
                            currentAttack = leftheavy;
                            nextProj = new AttackProjectile(new Vector2(Position.X + leftheavy.offset.X, Position.Y + leftheavy.offset.Y),
                            level, leftheavy.speed, leftheavy.size, leftheavy.angle, leftheavy.force, leftheavy.stunTime, leftheavy.duration, leftheavy.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftPunch4");
                        }
                        comboPunch++;
                        newComboTimer = maxTimeBetweenCombos;
                    }
                    // Marks this update so Update leaves upward speed uncapped for it.
                    isNewAttack = true;
                }
            }
            // On the ground the special is a kick with a staged hitbox. In the air it is the air
            // spike, which stages no hitbox and instead arms projTimer, so Update fires a
            // projectile 10 updates later. Either way the punch lockout is cleared and the special
            // cooldown starts.
            if (inputManager.isSpecialing && !inputManager.wasSpecialing && newSpecialTimer == 0)
            {
                if (!suspendIdle || (delayTimer <= 200 && Animation.IsAttack))
                {
                    if (IsOnGround)
                    {
                        if (right)
                        {
                            PlayAnimation(rightspecial.attackAnimation);
                            delayTimer = rightspecial.attackAnimation.PlayLength;
                            currentAttack = rightspecial;
                            nextProj = new AttackProjectile(new Vector2(Position.X + rightspecial.offset.X, Position.Y + rightspecial.offset.Y),
                                    level, rightspecial.speed, rightspecial.size, rightspecial.angle, rightspecial.force, rightspecial.stunTime, rightspecial.duration, rightspecial.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftKick");
                        }
                        else
                        {
                            PlayAnimation(leftspecial.attackAnimation);
                            delayTimer = leftspecial.attackAnimation.PlayLength;
                            currentAttack = leftspecial;
                            nextProj = new AttackProjectile(new Vector2(Position.X + leftspecial.offset.X, Position.Y + leftspecial.offset.Y),
                                    level, leftspecial.speed, leftspecial.size, leftspecial.angle, leftspecial.force, leftspecial.stunTime, leftspecial.duration, leftspecial.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftKick");
                        }
                    }
                    else
                    {
                        // Setting jumpTime to MaxJumpTime ends the held jump, as it does for air
                        // attacks.
                        jumpTime = MaxJumpTime;
                        if (right)
                        {
                            PlayAnimation(rightairspike.attackAnimation);
                            delayTimer = rightairspike.attackAnimation.PlayLength;
                            currentAttack = rightairspike;
                            SAttackCue = GameMain.soundbank.GetCue("SiftSpikeShotSound");
                        }
                        else
                        {
                            PlayAnimation(leftairspike.attackAnimation);
                            delayTimer = leftairspike.attackAnimation.PlayLength;
                            currentAttack = leftairspike;
                            SAttackCue = GameMain.soundbank.GetCue("SiftSpikeShotSound");
                        }
                    }
                    projTimer = 10;
                    newComboTimer = 0;
                    isNewAttack = true;

                    newSpecialTimer = maxTimeBetweenSpecials;
                }
            }

            // The uppercut shares the special cooldown. In the air it produces the same air spike
            // as the special button.
            if (inputManager.isUpperCut && !inputManager.wasUpperCut && newSpecialTimer == 0)
            {
                if (!suspendIdle || (delayTimer <= 200 && Animation.IsAttack))
                {
                    if (IsOnGround)
                    {
                        if (right)
                        {
                            PlayAnimation(rightuppercut.attackAnimation);
                            delayTimer = rightuppercut.attackAnimation.PlayLength;

                            currentAttack = rightuppercut;
                            nextProj = new AttackProjectile(new Vector2(Position.X + rightuppercut.offset.X, Position.Y + rightuppercut.offset.Y),
                                    level, rightuppercut.speed, rightuppercut.size, rightuppercut.angle, rightuppercut.force, rightuppercut.stunTime, rightuppercut.duration, rightuppercut.damage);
                            SAttackCue = GameMain.soundbank.GetCue("SiftUpperKick2");
                        }
                        else
                        {
                            PlayAnimation(leftuppercut.attackAnimation);
                            delayTimer = leftuppercut.attackAnimation.PlayLength;
                            currentAttack = leftuppercut;
                            SAttackCue = GameMain.soundbank.GetCue("SiftUpperKick2");
                            nextProj = new AttackProjectile(new Vector2(Position.X + leftuppercut.offset.X, Position.Y + leftuppercut.offset.Y),
                                    level, leftuppercut.speed, leftuppercut.size, leftuppercut.angle, leftuppercut.force, leftuppercut.stunTime, leftuppercut.duration, leftuppercut.damage);
                        }
                        newComboTimer = 0;
                        isNewAttack = true;

                        newSpecialTimer = maxTimeBetweenSpecials;
                    }
                    else
                    {
                        jumpTime = MaxJumpTime;
                        if (right)
                        {
                            PlayAnimation(rightairspike.attackAnimation);
                            delayTimer = rightairspike.attackAnimation.PlayLength;
                            currentAttack = rightairspike;
                            SAttackCue = GameMain.soundbank.GetCue("SiftSpikeShotSound");
                        }
                        else
                        {
                            PlayAnimation(leftairspike.attackAnimation);
                            delayTimer = leftairspike.attackAnimation.PlayLength;
                            currentAttack = leftairspike;
                            SAttackCue = GameMain.soundbank.GetCue("SiftSpikeShotSound");
                        }
                        projTimer = 10;
                        newComboTimer = 0;
                        isNewAttack = true;

                        newSpecialTimer = maxTimeBetweenSpecials;
                    }
                }
            }

            // A dash starts on a fresh dodge press while grounded and off cooldown. It then
            // continues on every update while dashTimer is non-zero, even after leaving the
            // ground. Guarding prevents it.
            if ((inputManager.isDodging && cantDash <= 0 && !inputManager.wasDodging && IsOnGround) || dashTimer != 0)
            {
                if (!guardOn)
                {
                    // Each dash update refreshes the rumble and sets cantDash to 40. The dash
                    // sound plays on each grounded update.
                    vibetimer = 1d;
                    vibration = new Vector2(.5f, .5f);
                    cantDash = 40;
                    if (IsOnGround && isAlive == true)
                    {
                        AranhaCue = GameMain.soundbank.GetCue("SiftDashSound2");
                        AranhaCue.Play();
                    }
                    bool start = false;
                    if (dashTimer == 0f)
                    {
                        start = true;
                    }
                    if (isAlive)
                    {
                        velocity = Dash(velocity, gameTime);
                    }
                    // Leash check: being more than 2000 units from level.Aranha sets blocked
                    // toward that side and adds one update of dash cooldown. A dash aimed into the
                    // blocked side is reversed.
                    if (level.Aranha != null)
                    {
                        if (level.Aranha.Position.X - this.Position.X > 2000)
                        {
                            blocked = -1;
                            cantDash++;
                        }
                        else if (this.Position.X - level.Aranha.Position.X > 2000)
                        {
                            blocked = 1;
                            cantDash++;
                        }
                        else
                        {
                            blocked = 0;
                        }
                    }
                    if ((blocked == 1 && right) || (blocked == -1 && !right))
                    {
                        velocity *= -1;
                    }
                    // Holding the opposite direction reverses the dash, but only on its first
                    // update.
                    if ((inputManager.isLeft && velocity.X > 0) || (inputManager.isRight && velocity.X < 0))
                    {
                        if (start)
                            velocity *= -1;
                    }
                    dash = true;
                }
                else dash = false;
            }
            else
            {
                dash = false;
            }

            // Assist requests go to the level on every update the flags are set and the level's
            // sandmanAssist count is positive.
            if (isAssistingUp && level.sandmanAssist > 0)
            {
                level.Assist(true);
            }
            if (isAssistingDown && level.sandmanAssist > 0)
            {
                level.Shield();
            }


            // update the wasPunching tracker
            inputManager.wasPunching = inputManager.isPunching;
            // These copies create the next update's press edges. wasUp is copied from doorUp, not
            // from isUp.
            inputManager.wasSpecialing = inputManager.isSpecialing;
            inputManager.wasUpperCut = inputManager.isUpperCut;
            inputManager.wasUp = inputManager.doorUp;
            return velocity;
        }

        /// <summary>
        /// Returns this update's vertical velocity. A jump starts on a fresh press while grounded
        /// and not guarding, and continues while jumpTime is positive and the button is held;
        /// meanwhile jumpTime grows in seconds and the speed follows JumpLaunchVelocity * (1 -
        /// (jumpTime / max)^0.14). Letting go early therefore gives a lower jump. Past the maximum
        /// or on release, jumpTime returns to zero and velocityY is passed through unchanged.
        /// Holding punch or special at the same time suppresses the jump.
        /// </summary>
        private float DoJump(float velocityY, GameTime gameTime)
        {
            // A super bounce uses MaxSuperJumpTime as the maximum and records the jump in
            // startjump and jumped. Update clears them when the landing animation plays.
            if (supBounce)
            {
                if (inputManager.isJumping && !inputManager.isPunching && !inputManager.isSpecialing)
                {
                    if (IsOnGround)
                        startjump = true;
                    if ((!inputManager.wasJumping && IsOnGround && !guardOn) || jumpTime > 0.0f)
                    {
                        // jumpTime is exactly zero only on a jump's first update, so the sound
                        // plays once per jump.
                        if (jumpTime == 0.0f)
                        {
                            SiftCue = GameMain.soundbank.GetCue("SiftJumpSound");
                            SiftCue.Play();
                        }
                        if (IsOnGround)
                        {
                            LDPS.AddParticles(Position);
                        }
                        jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // The jump animation waits until no action lock remains.
                        if (delayTimer == 0f)
                            PlayAnimation(jumpAnimation);
                    }
                    if (0.0f < jumpTime &&
                        jumpTime <= MaxSuperJumpTime)
                    {
                        if (startjump)
                        {
                            jumped = true;
                            startjump = false;
                        }
                        // Same curve as the normal jump, stretched over MaxSuperJumpTime.
                        velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(
                        jumpTime / MaxSuperJumpTime, JumpControlPower));
                    }
                    else
                    {
                        jumpTime = 0.0f;
                    }
                }
                else
                {
                    jumpTime = 0.0f;
                }
                inputManager.wasJumping = inputManager.isJumping;

                if (IsOnGround)
                {
                    aerialReset = true;
                    aerialAble = false;
                }

                // update the genie's y-velocity
                return velocityY;
            }
            else
            {
                if (inputManager.isJumping && !inputManager.isPunching && !inputManager.isSpecialing)
                {
                    if ((!inputManager.wasJumping && IsOnGround && !guardOn) || jumpTime > 0.0f)
                    {
                        if (jumpTime == 0.0f)
                        {
                            SiftCue = GameMain.soundbank.GetCue("SiftJumpSound");
                            SiftCue.Play();
                        }
                        if (IsOnGround)
                        {
                            LDPS.AddParticles(Position);
                        }
                        jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (delayTimer == 0f)
                            PlayAnimation(jumpAnimation);
                    }
                    if (0.0f < jumpTime &&
                        jumpTime <= MaxJumpTime)
                    {
                        // Example: after 1/60 s, jumpTime / MaxJumpTime is about 0.030 and its
                        // 0.14 power about 0.61, giving about -2320. At 0.55 s the speed has
                        // fallen to zero.
                        velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(
                        jumpTime / MaxJumpTime, JumpControlPower));
                    }
                    else
                    {
                        jumpTime = 0.0f;
                    }
                }
                else
                {
                    jumpTime = 0.0f;
                }
                inputManager.wasJumping = inputManager.isJumping;

                // Being on the ground sets the aerial flags for code outside this method.
                if (IsOnGround)
                {
                    aerialReset = true;
                    aerialAble = false;
                }

                // update the genie's y-velocity
                return velocityY;
            }
        }
        /// <summary>
        /// Called when the player has been killed.
        /// </summary>
        /// <param name="killedBy">
        /// The enemy who killed the player. This parameter is null if the player was
        /// not killed by an enemy (fell into a hole).
        /// </param>
        public void OnKilled(Enemy killedBy)
        {
            // Saves where the player died and switches to the death animation. While that
            // animation plays, Update reads no input and ApplyPhysics skips jump and attack
            // handling.
            isAlive = false;
            deathposition = Position;
            PlayAnimation(deathAnimation);
        }

        /// <summary>
        /// Called when this player reaches the level's exit.
        /// </summary>
        public void OnReachedExit()
        {
            // Switches to the celebration animation.
            PlayAnimation(celebrateAnimation);
        }

        #endregion

        #region DRAW

        /// <summary>
        /// Draws the animated player.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // drawTimer cycles from 0 to 6, a seven-update period. During a super bounce, the four
            // updates with drawTimer 3 to 6 draw only particles and a tomato-tinted sprite. The
            // other three fall through to the normal path, which then leaves out the emote.
            if(drawTimer == 6)
            {
                drawTimer = 0;
            }
            else
            {
                drawTimer++;
            }

            // Portals are drawn before the player, and the front portal uses portalFade as its
            // alpha.
            if(portalback != null)
            {
                if (portalfront != null)
                {
                    portalfront.Draw(gameTime, spriteBatch, portalfront.Position, SpriteEffects.None, new Color(255f, 255f, 255f, portalFade), .95f, 1.5f);
                }
                portalback.Draw(gameTime, spriteBatch, portalback.Position, SpriteEffects.None, Color.White, .56f, 1.5f);
            }
            if (supBounce && drawTimer > 2)
            {
                DrawParticleSystems(spriteBatch, gameTime);
                if (right)
                    Draw(gameTime, spriteBatch, Position, SpriteEffects.FlipHorizontally,Color.Tomato, 0.69f);
                else
                    Draw(gameTime, spriteBatch, Position, SpriteEffects.None,Color.Tomato, 0.69f);
            }

            else if (!noDraw || seperated)
            {
                // The normal path runs unless noDraw is set, though a separated sprite draws
                // anyway. Hitboxes and both projectile sets are drawn before the sprite, which is
                // flipped horizontally when facing right.
                if (!supBounce)
                    emote.Draw(gameTime, spriteBatch);
                if (attackProj != null)
                    attackProj.Draw(gameTime, spriteBatch);
                if (assistProjR != null)
                    assistProjR.Draw(gameTime, spriteBatch);
                if (assistProjL != null)
                    assistProjL.Draw(gameTime, spriteBatch);
                projMan.Draw(gameTime, spriteBatch);
                ghostProjMan.Draw(gameTime, spriteBatch);
                if (right)
                    flip = SpriteEffects.FlipHorizontally;
                else
                    flip = SpriteEffects.None;
                Draw(gameTime, spriteBatch, Position, flip, 0.69f);
                DrawParticleSystems(spriteBatch, gameTime);
            }
        }

        /// <summary>
        /// Checks for death after each normal or pulled update. In multiplayer the death animation
        /// plays and the sprite becomes a ghost on its last frame. Otherwise OnKilled runs, and it
        /// runs again on every later update while HP stays at or below zero.
        /// </summary>
        public void handleHP(GameTime gameTime)
        {
            if (HP <= 0)
            {
                if (level.multiplayer)
                {
                    if (this.Animation != deathAnimation)
                    {
                        PlayAnimation(deathAnimation);
                    }
                    if (FrameIndex == this.Animation.FrameCount - 1)
                    {
                        ghost = true;
                    }
                }
                else
                {
                    OnKilled(null);
                }
            }
        }
        #endregion

        #region dust

        /// <summary>
        /// Creates the particle systems and precomputes dust paths as offsets from Position. The
        /// jab paths step 20 units along x at height -100, the heavy and jump-kick paths are rings
        /// with x mirrored and truncated to whole units, and the shield path is a ring of 20
        /// points. Example for the heavy ring, radius 63 about (0, -100): point 1 uses theta =
        /// -2π/10, which gives (-50, -37) and then (-50, -137) after adding the centre.
        /// </summary>
        private void initializeParticleSystems()
        {
            ADPS = new AmbientParticleSystem(15, level.LM.particleDust);
            LDPS = new LandingDustParticleSystem(2, this.Level.LM.landing);
            SBPS = new SuperBounceParticleSystem(1, this.Level.LM.fourPoint);
            GDPS = new BossDeathParticleSystem(1, level.LM.ghostDust);
            EDPS = new CombatParticleSystem(10, level.LM.landing);
            DDPS = new DashDustParticleSystem(40, this.Level.LM.dashDust);
            GPS = new GhostParticleSystem(1, this.Level.LM.ghostDust);
            CPPS = new CheckpointParticleSystem(1, this.Level.LM.combatDust);
            Vector2 front = new Vector2(0, -100);
            int iii;
            // Jab 1 uses four points at x 20, 40, 60 and 80, with fourth values from 1.1 to 1.4.
            for (iii = 1; iii <= punch1DustNumPuffs; iii++)
            {
                punch1DustPath.Add(new Vector4(iii * 20 + front.X, front.Y, MathHelper.ToRadians(90), 1 + iii / 10.0f));
            }


            Vector2 middle = new Vector2(18, -100);
            int jjj;
            for (jjj = 1; jjj <= punch2DustNumPuffs; jjj++)
            {
                // Jab 2 starts 18 units further out, running from x 38 to 138 in six steps.
                punch2DustPath.Add(new Vector4(jjj * 20 + middle.X, middle.Y, MathHelper.ToRadians(90), 1 + jjj / 10.0f));
            }

            Vector2 front1 = new Vector2(18, -100);
            int jjj1;
            for (jjj1 = 1; jjj1 <= punch3DustNumPuffs; jjj1++)
            {
                // Jab 3 has eight steps, from x 38 to 178.
                punch3DustPath.Add(new Vector4(jjj1 * 20 + front1.X, front1.Y, MathHelper.ToRadians(90), 1 + jjj1 / 10.0f));
            }


            Vector2 center = new Vector2(0, -100);
            int radius = 63;
            float twopi = (float)(2 * Math.PI);
            float theta0 = 0;
            int i;
            for (i = 1; i <= punch4DustNumPuffs; i++)
            {
                // Angles step backwards by a tenth of a turn and reach -2π at the last point. The
                // stored angle is theta minus π.
                float theta = (theta0 - twopi) / (punch4DustNumPuffs) * i;
                Vector2 location = new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));

                location *= radius;
                location.X = -(int)location.X;
                location.Y = (int)location.Y;
                location += center;

                punch4DustPath.Add(new Vector4(location, theta - (float)Math.PI, 1 + i / 10.0f));
            }

            radius = 70;
            twopi = (float)(2 * Math.PI);
            theta0 = 0;
            int jj;
            for (jj = 1; jj <= jumpKickDustNumPuffs; jj++)
            {
                float theta = (theta0 - twopi) / (jumpKickDustNumPuffs) * jj;
                Vector2 location = new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));

                location *= radius;
                location.X = -(int)location.X;
                location.Y = (int)location.Y;

                // The jump-kick ring has radius 70 and is centred on Position itself, with no
                // centre offset.
                jumpKickDustPath.Add(new Vector4(location, theta - (float)Math.PI, 1 + jj / 10.0f));
            }

            shieldOrigin = new Vector2(0, -70);

            radius = 120;
            int ii;
            for (ii = 1; ii <= shieldDustNumPuffs; ii++)
            {
                // The shield ring has 20 points 18 degrees apart, at radius 120 around
                // shieldOrigin.
                Vector2 location = new Vector2
                (
                    (float)Math.Cos(ii * 2 * Math.PI / shieldDustNumPuffs),
                    (float)Math.Sin(ii * 2 * Math.PI / shieldDustNumPuffs)
                );

                location *= radius;

                shieldDustPath.Add((location + shieldOrigin));
            }

            takeDamageDustOrigin = new Vector2(10, -70);

            DDPSoffset = new Vector2(0, 0);
        }

        /// <summary>
        /// Picks the dust path for the playing attack animation; for any other animation the path
        /// position is reset. prevAnimation is updated last, so PunchDustHelper, and Additional on
        /// the next update, can tell when the animation changed.
        /// </summary>
        private void PunchDust(GameTime gameTime)
        {
            if (this.Animation == punchAnimation)
            {
                PunchDustHelper(punch1DustPath, gameTime);
            }
            else if (this.Animation == punchAnimation2)
            {
                PunchDustHelper(punch2DustPath, gameTime);
            }
            else if (this.Animation == punchAnimation3)
            {
                PunchDustHelper(punch3DustPath, gameTime);
            }
            else if (this.Animation == punchAnimation4)
            {
                PunchDustHelper(punch4DustPath, gameTime);
            }
            else if (this.Animation == jumpkickAnimation || this.Animation == jumpkickAnimation2)
            {
                PunchDustHelper(jumpKickDustPath, gameTime);
            }
            else
            {
                currentDustPoint = 0;
                currentDustSpawnTime = 0;
            }
            prevAnimation = this.Animation;
        }

        /// <summary>
        /// Steps through the path at an even pace over the animation, using an interval of
        /// PlayLength in seconds divided by the point count. Example: a 400 ms animation with four
        /// points advances every 0.1 s. Each step takes the offset, mirrors x when facing left and
        /// adds Position. Once the index passes the last point nothing more happens until the
        /// animation changes.
        /// </summary>
        private void PunchDustHelper(List<Vector4> path, GameTime gameTime)
        {
            if (prevAnimation != this.Animation)
            {
                currentDustPoint = 0;
                currentDustSpawnTime = 0;
            }
            if ((this.Animation.PlayLength / 1000.0f / path.Count) <= currentDustSpawnTime)
            {
                currentDustPoint++;
                if (currentDustPoint >= path.Count)
                {
                    return;
                }
                Vector4 currentPoint = path[currentDustPoint];

                Vector2 position = new Vector2(currentPoint.X, currentPoint.Y);
                if (!right)
                {
                    position.X = position.X * -1;
                }
                position += this.Position;

                currentDustSpawnTime = 0;
            }
            else
            {
                currentDustSpawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }

        /// <summary>
        /// Advances every particle system once per normal update. GDPSmake and GDPSwhere are
        /// one-update requests and are cleared after use. Dash dust emits while dashTimer is
        /// non-zero, and the super-bounce system follows the current bounding rectangle.
        /// </summary>
        private void UpdateParticleSystems(GameTime gameTime)
        {
            GDPS.Update(gameTime, GDPSmake, GDPSwhere);
            GDPSmake = false;
            GDPSwhere = Vector2.Zero;

            PunchDust(gameTime);
            ADPS.Update(gameTime, Position - new Vector2(0, 100));
            LDPS.Update(gameTime);
            SBPS.Update(gameTime, supBounce, new Vector2(BoundingRectangle.Left, BoundingRectangle.Top), new Vector2(BoundingRectangle.Width, BoundingRectangle.Height));
            DDPS.Update(dashTimer != 0f, gameTime, Position + DDPSoffset);
        }

        /// <summary>
        /// The body-bound systems draw only while alive; ghost and checkpoint particles draw in
        /// every state.
        /// </summary>
        private void DrawParticleSystems(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (this.isAlive)
            {
                ADPS.Draw(spriteBatch, gameTime);
                GDPS.Draw(spriteBatch, gameTime);
                LDPS.Draw(spriteBatch, gameTime);
                SBPS.Draw(spriteBatch, gameTime);
                DDPS.Draw(spriteBatch, gameTime);
            }
            GPS.Draw(spriteBatch, gameTime, .75f);
            CPPS.Draw(spriteBatch, gameTime, .68f);
        }
        #endregion
        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, bypass alone lets a hit through. Otherwise the
        /// hit is refused while invincible, during a checkpoint burst, while leaving, at zero HP,
        /// during the dash animation, or while invulnTimer runs. An accepted hit ends the dash,
        /// cancels the live and staged hitboxes and rumbles before base.takeDamage applies it.
        /// </summary>
        public void takeDamage(AttackProjectile attProj, bool bypass)
        {
            if (bypass || !invince && !CPPSmake && !readyToLeave && HP > 0 && this.Animation != dashAnimation && invulnTimer <= 0)
            {
                dashTimer = 0;
                vibration = new Vector2(.5f, .5f);
                vibetimer = 250;
                attackProj = null;
                nextProj = null;
                Vector2 dustOrigin = new Vector2(takeDamageDustOrigin.X, takeDamageDustOrigin.Y);
                if (!right)
                {
                    dustOrigin.X = dustOrigin.X * -1;
                }
                dustOrigin += Position;

                base.takeDamage(attProj, bypass);
            }
        }
        /// <summary>
        /// Marks the player as leaving, which makes Update skip everything after the first particle
        /// updates. It stops rumble on both pads and stores the destination and opening.
        /// </summary>
        public void GoToLevel(Vector2 nextLevel, int opening)
        {
            readyToLeave = true;
            GamePad.SetVibration(PlayerIndex.One, 0, 0);
            GamePad.SetVibration(PlayerIndex.Two, 0, 0);
            PlayAnimation(idleAnimation);
            destinationLevel = nextLevel;
            destinationOpening = opening;
        }

        /// <summary>
        /// Called on every dash update from Attacking. The first call sets dashTimer to the dash
        /// animation length in seconds, raises MaxMoveSpeed to 2000 and turns gravity off. Each
        /// call returns a flat 1000 units toward the facing side and counts the timer down, and the
        /// call that reaches zero restores speed and gravity. Example: a 300 ms animation lasts
        /// about 18 updates at 60 per second.
        /// </summary>
        protected Vector2 Dash(Vector2 velocity, GameTime gameTime)
        {
            movement = 0;
            if (dashTimer == 0f)
            {
                dashTimer = dashAnimation.PlayLength / 1000f;
                PlayAnimation(dashAnimation);
                MaxMoveSpeed = 2000;
                GravityAcceleration = 0;
            }
            if(dashTimer != 0)
            {
                velocity = new Vector2(1000, 0);
            }
            if (!right)
            {
                velocity *= -1;
            }
            dashTimer = MathHelper.Max(dashTimer - (float)gameTime.ElapsedGameTime.TotalSeconds, 0);
            if (dashTimer == 0)
            {

                MaxMoveSpeed = ConstMaxMoveSpeed;
                GravityAcceleration = ConstGravityAcceleration;
            }

            return velocity;
        }

        /// <summary>
        /// Spawns both uppercut hitboxes at once, one on each side of Position, with no timing
        /// delay. Update then moves them with the sprite.
        /// </summary>
        public void AssistAttack()
        {
            assistProjL = new AttackProjectile(new Vector2(Position.X + leftuppercut.offset.X, Position.Y + leftuppercut.offset.Y),
                    level, leftuppercut.speed, leftuppercut.size, leftuppercut.angle, leftuppercut.force, leftuppercut.stunTime, leftuppercut.duration, leftuppercut.damage);
            assistProjR = new AttackProjectile(new Vector2(Position.X + rightuppercut.offset.X, Position.Y + rightuppercut.offset.Y),
                    level, rightuppercut.speed, rightuppercut.size, rightuppercut.angle, rightuppercut.force, rightuppercut.stunTime, rightuppercut.duration, rightuppercut.damage);
        }

        /// <summary>
        /// Sets HP to zero, so the next handleHP call kills the player or, in multiplayer, turns
        /// them into a ghost.
        /// </summary>
        public void Portal(Vector2 pos)
        {
            HP = 0;
        }
    }


}
