/*
 * Drives the player character Aranha each frame: input, jumping, combo attacks, dodges, knockback,
 * a free-flying ghost form and portal entry, plus her particle effects and drawing. The
 * constructor stores the level, builds animations and the attack table in LoadContent, creates the
 * particle systems and only then calls Reset. Update runs the ghost and checkpoint particles
 * first, then picks one mode: portal entry while porting, ghost flight while ghost, or normal
 * play, which polls input, calls ApplyPhysics (DoJump, then Attacking, then the base physics) and
 * then Additional for timers, landing and animation choice. Attacks are staged: Attacking stores
 * nextProj and currentAttack, and Update makes nextProj the live attackProj once
 * currentAttack.timing frames have passed. Frame counters, millisecond timers and second timers
 * are mixed across the fields, so check which unit a field uses before changing it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;
using Figment1.Particles;

namespace Figment1.Sprites
{
    // Aranha's official move handler
    class Aranha : Sprite
    {

          
            
        // Number of seconds Aranha can hold the jump button for
        private const float MaxJumpTime = 0.35f;
        /// <summary>
        /// Seconds of lift for the double jump; DoJump feeds dblJumpTime / maxDblJumpTime into the
        /// same falloff curve as the normal jump.
        /// </summary>
        private const float maxDblJumpTime = 0.5f;
        /// <summary>
        /// Seconds of lift while supBounce is active, so a super-bounce jump rises for up to 1.2 s
        /// instead of 0.35 s.
        /// </summary>
        public const float MaxSuperJumpTime = 1.2f;
        
        /// <summary>
        /// Negative because screen Y grows downward. DoJump scales it by 1 - (t /
        /// max)^JumpControlPower. For a normal jump at t = 0.035 s, (0.1)^0.14 is about 0.724,
        /// giving about -1654; Update then clamps the stored Velocity.Y to -500 unless an attack
        /// just started. The curve drops below that clamp once t passes about 0.19 s of the 0.35 s
        /// window.
        /// </summary>
        private const float JumpLaunchVelocity = -6000.0f;
        // Damping fraction for controling the jump distance. The higher this is,
        // the less control Aranha has over the height of the jump.
        private const float JumpControlPower = 0.14f; 

        // Whether Aranha is check
        public bool check;
        // The user's input configuration.
        private InputManager inputManager = new InputManager();

        // The speed at which Aranha accelerates
        private const float MoveStickScale = 1.0f;
        // The maximum speed of Aranha
        private const float ConstMaxMoveSpeed = 550.0f;
        // The gravity acceleration of Aranha
        private const float ConstGravityAcceleration = 3500.0f;

        // Number of draw frames Aranha can wait to display her emoticon
        public int emotionTimer;
        // Loading screen counter.
        public int loadtimer = 50;

        // Reset level where the player resets when the player dies
        public Vector2 resetLevel = Vector2.Zero;

        /// <summary>
        /// Rewritten every frame from the camera push inputs, checked in the order Down, Up, Right,
        /// Left, so only the first held direction in that order is kept.
        /// </summary>
        public cameraPushing push = cameraPushing.None;

        public int resetNumber = 0;

        // Check how long is between each float up and down (smoother animation for ghost)
        public bool floatUp = true;
        /// <summary>
        /// While porting, Update keeps her in the falling animation and pins both portal sprites at
        /// her position plus (5, 10); all other movement and input is skipped.
        /// </summary>
        public bool porting = false;
        public Sprite portalfront = null;
        public Sprite portalback = null;
        /// <summary>
        /// Alpha of the front portal, drawn as new Color(255, 255, 255, portalFade). Once the front
        /// portal's last frame shows, it drops by elapsed ms / 500 per frame, so about 500 ms takes
        /// it from 1 to 0 and ends porting.
        /// </summary>
        public float portalFade = 1f;
        /// <summary>
        /// Holds the shots fired in ghost form. Update removes at most one shot per frame, the last
        /// one found more than 200 px away horizontally, and Draw draws all of them.
        /// </summary>
        public ProjectileManager ghostProjMan;

        // If Aranha is a ghost
        public bool ghost = true;
        /// <summary>
        /// When set, Draw skips the sprite, projectiles and emote unless seperated is also set. The
        /// portal sequence clears it when the front portal finishes.
        /// </summary>
        public bool noDraw = false;

        /// <summary>
        /// Reused for one-off sounds (landing, jumps, dodges, pickups); every use replaces the
        /// previous cue with a new one fetched from the sound bank.
        /// </summary>
        public Cue AranhaCue;
        /// <summary>
        /// Loaded when Attacking picks an attack but only played by Update when the staged
        /// projectile goes live, so the sound lines up with the hit, not with the button press.
        /// </summary>
        public Cue AttackCue;

        /// <summary>
        /// Copied from the input manager on every normal frame; Attacking also writes
        /// inputManager.wasUp from doorUp at its end.
        /// </summary>
        public bool wasUp = false;

        protected int maxTimeBetweenCombos = 1000;
        /// <summary>
        /// Cooldown in milliseconds put into newSpecialTimer after a special, uppercut or spike;
        /// while it is above 0, those three moves cannot start again.
        /// </summary>
        protected int maxTimeBetweenSpecials = 1000;

        // Texture paths for the hit effect dust particles
        private string dustTextureFile = "Particles/particledust";
        private string punchDustTex = "Particles/gold-star-cropped";
        private string dashDustTex = "Particles/dashdust";

        //Spawning Attack Dust
        private int punch1DustNumPuffs = 4;
        /// <summary>
        /// Each path below is filled in initializeParticleSystems with as many points as its
        /// NumPuffs field; PunchDustHelper steps through one path while the matching animation
        /// plays.
        /// </summary>
        private List<Vector4> punch1DustPath = new List<Vector4>(); //x y angle scale
        private int punch2DustNumPuffs = 4;
        private List<Vector4> punch2DustPath = new List<Vector4>();
        private int punch3DustNumPuffs = 4;
        private List<Vector4> punch3DustPath = new List<Vector4>();
        /// <summary>
        /// The fourth punch and the jump kick use 10 points laid around a circle instead of a
        /// straight row.
        /// </summary>
        private int punch4DustNumPuffs = 10;
        private List<Vector4> punch4DustPath = new List<Vector4>();
        private int jumpKickDustNumPuffs = 10;
        private List<Vector4> jumpKickDustPath = new List<Vector4>();
        /// <summary>
        /// The shield path stores positions only (no angle or scale): 20 points evenly spaced on a
        /// circle of radius 120.
        /// </summary>
        private int shieldDustNumPuffs = 20;
        private List<Vector2> shieldDustPath = new List<Vector2>();


        // Dust effect origins
        private Vector2 takeDamageDustOrigin;
        /// <summary>
        /// Centre of the shield ring, set to 70 px above her position in initializeParticleSystems.
        /// </summary>
        private Vector2 shieldOrigin;

        /// <summary>
        /// Frame countdown against repeated dodges. A dodge press sets it to 40, Update decrements
        /// it once per normal frame, and while it is above 0 a new press is ignored and
        /// ApplyPhysics skips the jump for as long as dodge is held.
        /// </summary>
        public int cantDodge;
        public bool teleport = false;
        /// <summary>
        /// Passed to the after-image particle system each frame. It turns on when a double jump
        /// starts and is forced off by ghost form, platforms, landing, attacks and new attack
        /// starts.
        /// </summary>
        public bool makeAerialImages = false;
        /// <summary>
        /// The start position given to the constructor.
        /// </summary>
        public Vector2 resetPoint;

        public bool moving = false;
        /// <summary>
        /// startjump and jumped track the super-bounce jump: startjump is set when jump is pressed
        /// on the ground, becomes jumped once the lift starts, and jumped plus supBounce are
        /// cleared when the landing animation plays on the ground.
        /// </summary>
        public bool startjump = false;
        public bool jumped = false;
        /// <summary>
        /// invince blocks damage in takeDamage; it stays true while invinceTimer counts down by 1
        /// per normal frame and turns off once the timer reaches 0.
        /// </summary>
        public bool invince = false;
        public bool supBounce = false;
        /// <summary>
        /// The safe flag follows the same pattern as invince, cleared once safeTimer has counted
        /// down to 0.
        /// </summary>
        public bool safe = false;
        public bool isUp = false;
        /// <summary>
        /// Set by GoToLevel. While true, Update does nothing but the ghost and checkpoint
        /// particles, which freezes input, physics and animation choice.
        /// </summary>
        public bool readyToLeave = false;
        /// <summary>
        /// Destination stored by GoToLevel for whatever handles the level change; this class does
        /// not read it.
        /// </summary>
        public Vector2 destinationLevel = Vector2.Zero;
        public int destinationOpening = 0;

        /// <summary>
        /// While set and level.aranhaAssist is above 0, Attacking calls level.Assist(false) every
        /// frame; isAssistingDown calls level.Pull() the same way, but only while she stands on the
        /// ground.
        /// </summary>
        public bool isAssistingUp = false;
        public bool isAssistingDown = false;
        /// <summary>
        /// protoChanger, changer and floater form a chain that advances one step per ghost frame,
        /// so ghostFloat changes only on every fourth ghost frame.
        /// </summary>
        public bool protoChanger = false;
        public bool changer = false;
        public bool floater = false;
        /// <summary>
        /// Added to Position.Y on every ghost frame, so it works as a vertical drift speed. It
        /// climbs until it exceeds 3 and falls until it is below -3, giving a range of -4 to 4 px
        /// per frame.
        /// </summary>
        public int ghostFloat = 0;
        public bool doorUp = false;
        /// <summary>
        /// Counted in frames, not seconds; invincible() sets it to 50.
        /// </summary>
        public int invinceTimer = 0;
        public int safeTimer = 0;
        /// <summary>
        /// Milliseconds. Each attack start sets it to 100, and while it is above 0, ApplyPhysics
        /// skips DoJump and zeroes movement, so a jump cannot start in the first 100 ms of an
        /// attack.
        /// </summary>
        public float jumpTimer;
        /// <summary>
        /// Draw steps it through 1, 2, ... 6, 0. With supBounce, values above 2 draw the gold
        /// sprite, so 4 of every 7 draws are gold and 3 are normal.
        /// </summary>
        public float drawTimer;
        /// <summary>
        /// Frame cooldown for ghost shots: set to 50 after a shot and decremented on every ghost
        /// frame, even below zero, since only "&lt;= 0" is tested.
        /// </summary>
        public int canGhostShoot;

        /// <summary>
        /// Set together by AssistAttack. Update advances them only while both are non-null; each
        /// one is dropped when its duration reaches 0.
        /// </summary>
        public AttackProjectile assistProjL;
        public AttackProjectile assistProjR;

        /// <summary>
        /// Frame countdown; while it is above 0, shielded is set on each normal frame.
        /// </summary>
        public int shieldTimer = 0;
        /// <summary>
        /// Allows one air dodge per airborne stretch: Dodge sets it, and only the landing code in
        /// Additional clears it.
        /// </summary>
        private bool airDodged = false;

        /// <summary>
        /// For velOverTimer frames, Additional overwrites Velocity.Y with velOver. Aerial attacks
        /// set 5 and 10, so she nearly hangs in the air for 10 frames after each aerial strike.
        /// </summary>
        private float velOver = 0;
        private int velOverTimer = 0;

        /// <summary>
        /// Milliseconds left for the current rumble. Update subtracts the elapsed ms and switches
        /// the rumble off once the value drops below 0.
        /// </summary>
        public double vibetimer = 0;
        public Vector2 vibration = new Vector2(0, 0);

        /// <summary>
        /// Knockback state for Fly. flyforcevelocity grows by 1 on each call and is added to the
        /// downward step like gravity; stuntime counts calls; angle and force set the launch;
        /// fallheight limits how far she drops per call.
        /// </summary>
        public int flyforcevelocity = 0;
        public float stuntime = 0;
        public float angle = 0;
        public int force = 0;
        public int fallheight = 0;

        /// <summary>
        /// flying is set by takeDamage; while it is set and HP is not 0, Update shows the hurt
        /// animation and skips all normal input and physics. flyright gives the horizontal
        /// direction for Fly.
        /// </summary>
        public bool flying = false;
        public bool flyright = false;
        /// <summary>
        /// When set, the combat dust system is updated with spawning on, and Draw draws it and the
        /// sprite even if noDraw is set.
        /// </summary>
        public bool seperated = false;
        public bool DrawSeperated = false;

        private int xleft;
        private int xtop;
        private int xwidth;
        private int xheight;

        public Rectangle X1 = new Rectangle();
        protected int b = 1;

        private float regenTimer;

        /// <summary>
        /// Passed to the input manager on every poll. It is copied from the level in the
        /// constructor and set on both by nightlight().
        /// </summary>
        public bool dashAward = false;
        /// <summary>
        /// Side that is blocked: -1 stops leftward motion and 1 stops rightward motion, as the
        /// tests against isLeft and isRight show; 0 is free.
        /// </summary>
        public int blocked = 0;

        /// <summary>
        /// Position recorded by OnKilled at the moment of death.
        /// </summary>
        public Vector2 deathposition;

        /// <summary>
        /// Facing: true faces right. Draw flips the sprite horizontally when this is true, and the
        /// attack, dust and dash code use it to pick a side.
        /// </summary>
        public bool right = true;
        /// <summary>
        /// Blocks punches, uppercuts, spikes and starting jumps while true; Additional clears it
        /// when delayTimer runs out.
        /// </summary>
        public bool guardon = false;

        /// <summary>
        /// Double-jump gating: aerialAble turns on once she is airborne with jump released,
        /// aerialReset turns on when she is grounded, and both must be true for a double jump;
        /// using it clears both, so there is one per airborne stretch.
        /// </summary>
        public bool aerialAble = false;

        public bool aerialReset = true;

        /// <summary>
        /// Seconds into the double jump's lift, or 0 when none is active.
        /// </summary>
        public float dblJumpTime = 0;

        /// <summary>
        /// Step counters for the ground punch chain (0 to 3) and the air chain (0 to 4). comboPunch
        /// resets whenever delayTimer runs out; comboAir resets only if she is also on the ground
        /// then.
        /// </summary>
        private short comboPunch;
        private short comboAir;
        /// <summary>
        /// Milliseconds of animation lock. Attacks set it to their animation's PlayLength (plus 100
        /// for ground light punches). While it is above 0, suspendIdle holds the animation; a new
        /// attack is accepted only once it is at or below 200 and an attack animation plays. For
        /// example, PlayLength 400 gives 500, so the next press is accepted after 300 ms.
        /// </summary>
        private float delayTimer;
        /// <summary>
        /// Counted down in Additional like the other ms timers.
        /// </summary>
        private float guardTimer = 0;

        /// <summary>
        /// True while delayTimer runs; it stops Additional from replacing the current animation
        /// with walk, run, idle or falling.
        /// </summary>
        private bool suspendIdle = false;

        /// <summary>
        /// Milliseconds. Each of these is counted down in Additional and snapped to 0 on the frame
        /// after it goes non-positive, which is what the "== 0" tests in Attacking depend on.
        /// </summary>
        private float newComboTimer = 0;
        private float newSpecialTimer = 0;
        private float newAirTimer = 0;

        /// <summary>
        /// Attack definitions come in left/right pairs that differ only in the sign of the third
        /// constructor argument; all are built in LoadContent.
        /// </summary>
        public Attack leftlight1;
        public Attack leftlight2;

        public Attack leftjump1;
        public Attack leftjump2;
        public Attack leftjump3;
        public Attack leftjump4;

        public Attack leftlight3;
        public Attack leftuppercut;
        public Attack leftspecial;

        public Attack leftairup;
        public Attack leftairfwd;
        public Attack leftairdown;

        public Attack rightlight1;
        public Attack rightlight2;

        public Attack rightjump1;
        public Attack rightjump2;
        public Attack rightjump3;
        public Attack rightjump4;

        public Attack rightlight3;
        public Attack rightuppercut;
        public Attack rightspecial;

        public Attack rightairup;
        public Attack rightairfwd;
        public Attack rightairdown;

        /// <summary>
        /// Frames counted since nextProj was staged; compared with currentAttack.timing to decide
        /// when the hit goes live.
        /// </summary>
        public int attackTiming = 0;
        /// <summary>
        /// attackProj is the live hitbox that follows her; nextProj is the one waiting to go live.
        /// takeDamage and a jump start clear attackProj.
        /// </summary>
        public AttackProjectile attackProj;
        public AttackProjectile nextProj;


        Animation ghostMovingAnimation;
        Animation ghostIdleAnimation;
        public Animation deathAnimation;
        Animation walkAnimation;
        Animation fallingAnimation;
        public Animation dodgeAirAnimation;
        Animation dodgeGroundAnimation;
        Animation grabAnimation;
        Animation dbljumpAnimation;

        Animation airComboAnimation1;
        Animation airComboAnimation2;
        Animation airComboAnimation3;
        Animation airComboAnimation4;

        Animation airAtkUpAnimation;
        Animation airAtkFwdAnimation;
        Animation airAtkDwnAnimation;

        Animation hurtAnimation;
        Animation kickAnimation;

        Animation punchAnimation1;
        Animation punchAnimation2;
        Animation punchFwdAnimation;
        Animation punchUpAnimation;
        Animation punchDwnAnimation;
        Animation punchAnimation3;
        Animation punchAnimation4;

        Animation idleAnimation;
        Animation runAnimation;
        Animation jumpAnimation;
        Animation celebrateAnimation;
        Animation landingAnimation;

        SpriteEffects flip = SpriteEffects.None;

        /// <summary>
        /// Both are set to the same animation in LoadContent and passed to every ghost shot.
        /// </summary>
        Animation projAnim;
        Animation projDest;
        /// <summary>
        /// One-frame triggers: each is passed to its particle system's Update and then cleared, so
        /// a single assignment produces effects for one frame. CPPSmake also blocks damage in
        /// takeDamage until Update clears it.
        /// </summary>
        public bool GDPSmake = false;
        public bool CPPSmake = false;
        /// <summary>
        /// One instance is shared by every ghost shot rather than built per shot.
        /// </summary>
        AttackProjectile ghostAttProj;
        /// <summary>
        /// Holds the shot to remove, because removing from ghostProjMan.projectiles inside the
        /// foreach would break the enumeration.
        /// </summary>
        Projectiles deadproj = null;

        /// <summary>
        /// Collision box inside the animation frame, recomputed from the idle or ghost idle frame
        /// each Update and stored into localBounds.
        /// </summary>
        public int left;
        public int top;
        public int width;
        public int height;
        /// <summary>
        /// Counts consecutive frames in the idle animation; at exactly 550 an emote is shown, and
        /// any other animation or an emote button resets it.
        /// </summary>
        public int idleTime;
        public bool IsAlive
        {
            get { return isAlive; }
        }
        bool isAlive;

        /// <summary>
        /// Seconds into the current jump's lift. Attacks and air dodges set it to MaxJumpTime, the
        /// end of the lift curve where the formula gives 0, which ends a rising jump.
        /// </summary>
        public float jumpTime;
        /// <summary>
        /// Ground state from the previous Additional call; comparing it with IsOnGround detects the
        /// landing frame.
        /// </summary>
        bool wasOnGround;

        public bool pull = false;

        /// <summary>
        /// Set while a normal jump applies lift and cleared on landing.
        /// </summary>
        private bool didJump = false;

        private AfterImageParticleSystem AIPS;
        private LandingDustParticleSystem LDPS;
        private GhostParticleSystem GPS;
        private CheckpointParticleSystem CPPS;
        public SuperBounceParticleSystem SBPS;
        public CombatParticleSystem EDPS;
        public BossDeathParticleSystem GDPS;
        /// <summary>
        /// Position handed to the boss-death system with GDPSmake; both are reset after each
        /// update.
        /// </summary>
        public Vector2 GDPSwhere = Vector2.Zero;


        // Takedamage dust variables
        private int currentDustPoint;
        /// <summary>
        /// currentDustPoint is the index in the active dust path; currentDustSpawnTime is the
        /// seconds since the last step. Both reset when a dust animation starts or ends.
        /// </summary>
        private float currentDustSpawnTime;
        private Animation prevAnimation; //only need to reset the dust when we change animations


        /// <summary>
        /// Seconds left in a dodge or dash. While it is not 0, Additional skips its walk, run, idle
        /// and falling choice so the dodge animation stays on screen.
        /// </summary>
        private float dodgeTimer = 0.0f;
        /// <summary>
        /// Set during a dodge to -1 when moving right and 1 when moving left, and back to 0 when
        /// the dodge ends.
        /// </summary>
        protected int faceDir;
                

        /// <summary>
        /// Creates an instance without a level, content or particle systems; only the declared
        /// field defaults apply.
        /// </summary>
        public Aranha()
        {
        }

        /// <summary>
        /// Order matters here: the level must be stored before LoadContent and
        /// initializeParticleSystems read from it, and LoadContent must run before Reset, which
        /// plays idleAnimation.
        /// </summary>
        public Aranha(Level level, Vector2 position)
        {
            ghostAttProj = new AttackProjectile(
                Vector2.Zero,   //position
                level,          //level
                0,           //speed
                Vector2.Zero,   //size
                0,            //angle
                5,           //force
                100,           //time
                0,
                0);
            // Kept as the spot she was created at; Reset receives the same position below.
            resetPoint = position;
            readyToLeave = false;

            isUp = false;
            isAssistingDown = false;
            isAssistingUp = false;
            shieldTimer = 0;
            airDodged = false;
            velOver = 0;
            velOverTimer = 0;

            this.Level = level;

            // Dodge and Dash raise MaxMoveSpeed while they run and restore ConstMaxMoveSpeed when
            // they end.
            MaxMoveSpeed = ConstMaxMoveSpeed;

            MoveAcceleration = 14000.0f;

            // Load content
            LoadContent();

            // Setting HP and character specific stats
            maxHP = 100;
            // Seconds. Update counts invulnTimer down by the elapsed seconds and never below 0.
            maxInvulnTime = 0.75f;
            b = 1;
            HP = maxHP;

            isPlayer = true;
            // Must come after LoadContent's animation setup and before Reset, because Update draws
            // on these systems every frame.
            initializeParticleSystems();

            ghostProjMan = new ProjectileManager(level);

            // Places Aranha at her start position
            Reset(position);

            // Set gravity acceleration
            GravityAcceleration = ConstGravityAcceleration;
            // Carries the dash unlock over to a new instance made for a new level.
            dashAward = level.dashAward;
        }

        /// <summary>
        /// Pulls every animation from the level, then builds 24 Attack definitions: five ground
        /// moves, four air-chain strikes and three aerial specials, each in a left and a right
        /// version. It also sets the collision box and emote offset from the idle frame size.
        /// </summary>
        public virtual void LoadContent()
        {
            projAnim = level.LM.AranhaGhostProjAnim;
            projDest = level.LM.AranhaGhostProjAnim;
            // No hit is live at the start.
            attackProj = null;
            // Sets specific animations and timings of those animations

            hurtAnimation = level.LM.AranhaHurtAnimation;

            ghostIdleAnimation = level.LM.AranhaGhostIdleAnimation;
            ghostMovingAnimation = level.LM.AranhaGhostMovingAnimation;

            fallingAnimation = level.LM.AranhaFallingAnimation;

            // Double jump reuses the same animation as the normal jump.
            dbljumpAnimation = level.LM.AranhaJumpAnimation;

            dodgeAirAnimation = level.LM.AranhaDodgeAirAnimation;

            dodgeGroundAnimation = level.LM.AranhaDodgeGroundAnimation;

            idleAnimation = level.LM.AranhaIdleAnimation;

            runAnimation = level.LM.AranhaRunAnimation;

            jumpAnimation = level.LM.AranhaJumpAnimation;

            deathAnimation = level.LM.AranhaDeathAnimation;

            walkAnimation = level.LM.AranhaWalkAnimation;

            landingAnimation = level.LM.AranhaLandingAnimation;

            // Loading attack animations
            airComboAnimation1 = level.LM.AranhaAirComboAnimation1;
            airComboAnimation2 = level.LM.AranhaAirComboAnimation2;
            airComboAnimation3 = level.LM.AranhaAirComboAnimation3;
            airComboAnimation4 = level.LM.AranhaAirComboAnimation4;

            airAtkUpAnimation = level.LM.AranhaAirAtkUpAnimation;
            airAtkFwdAnimation = level.LM.AranhaAirAtkFwdAnimation;
            airAtkDwnAnimation = level.LM.AranhaAirAtkDwnAnimation;

            punchAnimation1 = level.LM.AranhaPunchAnimation1;
            punchAnimation2 = level.LM.AranhaPunchAnimation2;
            punchAnimation3 = level.LM.AranhaPunchAnimation3;

            punchFwdAnimation = level.LM.AranhaPunchFwdAnimation;
            punchUpAnimation = level.LM.AranhaPunchUpAnimation;

            // Boundary values
            Rectangle jumpBoundingBox = new Rectangle(0, 0, 100, 180);

            // Initial left and right punch throws
            Rectangle[] palcerectangles = { new Rectangle(0, -150, 50, 150), new Rectangle(0, -150, 92, 150),
                    new Rectangle(0, -150, 110, 150), new Rectangle(0, -190, 88, 190), Rectangle.Empty };

            // Every AttackProjectile made from these in Attacking copies offset, speed, size,
            // angle, force, stunTime, duration and damage from the chosen Attack.
            rightlight1 = new Attack(new Vector2(0, -90), 10, 10, new Vector2(20, 80), 0.0f, 10, punchAnimation1, 0, 10, 10);
            leftlight1 = new Attack(new Vector2(0, -90), 10, -10, new Vector2(20, 80), 0.0f, 10, punchAnimation1, 0, 10, 10);


            // Second soft light punch by Aranha
            Rectangle[] palcerectangles2 = { new Rectangle(0, -150, 93, 150), new Rectangle(0, -150, 120, 150),
                    new Rectangle(0, -190, 89, 270) };

            // Punch Combo 2
            rightlight2 = new Attack(new Vector2(0, -90), 10, 10, new Vector2(20, 80), 0.0f, 10, punchAnimation2, 0, 10, 10);
            leftlight2 = new Attack(new Vector2(0, -90), 10, -10, new Vector2(20, 80), 0.0f, 10, punchAnimation2, 0, 10, 10);

            // Final light punch
            leftlight3 = new Attack(new Vector2(0, -80), 10, -10, new Vector2(20, 70), 0.0f, 10, punchAnimation3, 0, 10, 10);
            rightlight3 = new Attack(new Vector2(0, -80), 10, 10, new Vector2(20, 70), 0.0f, 10, punchAnimation3, 0, 10, 10);

            // Light-ground attack
            rightuppercut = new Attack(new Vector2(0, -90), 15, 10, new Vector2(20, 80), 0.0f, 20, punchUpAnimation, 0, 100, 8);
            leftuppercut = new Attack(new Vector2(0, -90), 15, -10, new Vector2(20, 80), 0.0f, 20, punchUpAnimation, 0, 100, 8);

            leftspecial = new Attack(new Vector2(0, -50), 15, -10, new Vector2(20, 40), 0.1f, 10, punchFwdAnimation, 0, 50, 8);
            rightspecial = new Attack(new Vector2(0, -50), 15, 10, new Vector2(20, 40), 0.1f, 10, punchFwdAnimation, 0, 50, 8);

            // Aerial punches
            rightjump1 = new Attack(new Vector2(0, -90), 15, 10, new Vector2(20, 80), 0.0f, 7, airComboAnimation1, 0, 10, 10);
            rightjump2 = new Attack(new Vector2(0, -90), 15, 10, new Vector2(20, 80), 0.0f, 7, airComboAnimation2, 0, 10, 10);

            leftjump1 = new Attack(new Vector2(0, -90), 15, -10, new Vector2(20, 80), 0.0f, 7, airComboAnimation1, 0, 10, 10);
            leftjump2 = new Attack(new Vector2(0, -90), 15, -10, new Vector2(20, 80), 0.0f, 7, airComboAnimation2, 0, 10, 10);


            rightjump3 = new Attack(new Vector2(0, -80), 15, 10, new Vector2(20, 70), 0.0f, 7, airComboAnimation3, 0, 10, 10);
            rightjump4 = new Attack(new Vector2(0, -50), 30, 10, new Vector2(20, 40), 0.0f, 7, airComboAnimation4, 0, 10, 10);

            leftjump3 = new Attack(new Vector2(0, -80), 15, -10, new Vector2(20, 70), 0.0f, 7, airComboAnimation3, 0, 10, 10);
            leftjump4 = new Attack(new Vector2(0, -50), 30, -10, new Vector2(20, 40), 0.0f, 7, airComboAnimation4, 0, 10, 10);


            leftairdown = new Attack(new Vector2(0, -50), 20, -10, new Vector2(20, 40), 2.7f, 20, airAtkDwnAnimation, 0, 50, 10);
            leftairfwd = new Attack(new Vector2(0, -50), 20, -10, new Vector2(20, 40), 1.2f, 20, airAtkFwdAnimation, 0, 50, 10);
            leftairup = new Attack(new Vector2(0, -90), 20, -10, new Vector2(20, 80), 0.0f, 25, airAtkUpAnimation, 0, 100, 10);

            rightairdown = new Attack(new Vector2(0, -50), 20, 10, new Vector2(20, 40), 2.7f, 25, airAtkDwnAnimation, 0, 50, 10);
            rightairfwd = new Attack(new Vector2(0, -50), 20, 10, new Vector2(20, 40), 1.2f, 25, airAtkFwdAnimation, 0, 50, 10);
            rightairup = new Attack(new Vector2(0, -90), 20, 10, new Vector2(20, 80), 0.0f, 25, airAtkUpAnimation, 0, 100, 10);

            // Dimensions of Aranha
            width = (int)(idleAnimation.FrameWidth * 0.2);
            left = (int)((idleAnimation.FrameWidth - width) * 0.45);
            height = (int)(idleAnimation.FrameHeight * 0.55);
            top = idleAnimation.FrameHeight - height;
            localBounds = new Rectangle(left, top, width, height);


            // Emote offset from the frame width: for a width of 200 it sits at (40, -120) relative
            // to her.
            emote = new Emoticon(level, new Vector2(idleAnimation.FrameWidth / 5, -(idleAnimation.FrameWidth * 3 / 5)), this);

        }

        // Reset values for animations, velocities in game
        public virtual void Reset(Vector2 position)
        {
            // Restores position, zero velocity, alive state, normal form, idle animation and full
            // HP. Timers, combos, flags such as supBounce and particle state are left as they are.
            Position = position;
            Velocity = Vector2.Zero;
            isAlive = true;
            ghost = false;
            PlayAnimation(idleAnimation);
            HP = maxHP;
        }

        // Handles input, performs physics, and animates the player sprite.
        public virtual void Update(GameTime gameTime, PlayerIndex pix)
        {
            // Runs before any mode check, so the ghost and checkpoint effects keep updating even
            // while readyToLeave freezes everything else. Clearing CPPSmake right after makes one
            // request last one frame.
            GPS.Update(gameTime, ghost, new Vector2(Position.X, (Position.Y - (Animation.FrameHeight / 2))));
            CPPS.Update(gameTime, CPPSmake, new Vector2(Position.X, (float)(Position.Y - Animation.FrameHeight * .35)));
            CPPSmake = false;

            // While an emote other than type 1 is visible, emotionTimer is held at 30, so the
            // emote buttons (which need it below 1) stay locked until it disappears.
            if (emote.visible)
            {
                if (emote.type != 1)
                {
                    emotionTimer = 30;
                }
            }

            // Once GoToLevel sets readyToLeave, nothing below runs: no input, physics or animation
            // change.
            if (!readyToLeave)
            {
                // The portal sequence owns this frame: portals follow her, she shows the falling
                // animation, and the fade starts only when the front portal reaches its last
                // frame.
                if (porting)
                {
                    if (portalfront != null)
                        portalfront.Position = new Vector2(this.Position.X + 5, this.Position.Y + 10);
                    portalback.Position = new Vector2(this.Position.X + 5, this.Position.Y + 10);
                    PlayAnimation(fallingAnimation);
                    if (portalfront != null)
                    {
                        // Fade step example: at a 16 ms frame, portalFade drops by 0.032, so it
                        // reaches 0 after about 31 frames.
                        if (portalfront.FrameIndex == portalfront.Animation.FrameCount - 1)
                        {
                            noDraw = false;
                            portalFade -= gameTime.ElapsedGameTime.Milliseconds / 500.0f;
                            
                        }
                    }
                    // After the fade, the back portal switches to the outPortal animation and
                    // porting ends. If that animation is not on its last frame yet, the normal
                    // branch below clears portalback later.
                    if (portalFade <= 0)
                    {
                        portalfront = null;
                        portalback.PlayAnimation(level.LM.outPortal);
                        porting = false;
                        if (portalback.FrameIndex == portalback.Animation.FrameCount - 1)
                            portalback = null;
                    }
                }
                else
                {
                    // Ghost form is kept inside a box around level.Sandman: 600 px to either side,
                    // 400 px above and 200 px below.
                    if (ghost)
                    {
                        if (this.level.Sandman != null)
                        {
                            if (this.Position.X < this.level.Sandman.Position.X - 600)
                            {
                                Position = new Vector2(this.level.Sandman.Position.X - 600, this.Position.Y);
                                check = true;
                            }
                            if (this.Position.X > this.level.Sandman.Position.X + 600)
                            {
                                Position = new Vector2(this.level.Sandman.Position.X + 600, this.Position.Y);
                                check = true;
                            }
                            if (this.Position.Y < this.level.Sandman.Position.Y - 400)
                            {
                                Position = new Vector2(this.Position.X, this.level.Sandman.Position.Y - 400);
                                check = true;
                            }
                            if (this.Position.Y > this.level.Sandman.Position.Y + 200)
                            {
                                Position = new Vector2(this.Position.X, this.level.Sandman.Position.Y + 200);
                                check = true;
                            }
                            // After a clamp, tile collisions are checked; if they moved her, she
                            // is placed on the Sandman's position instead of being left where the
                            // tiles pushed her.
                            if (check)
                            {
                                check = false;
                                this.PreviousPosition = this.Position;
                                HandleGhostCollisions();
                                if (this.PreviousPosition != this.Position)
                                {
                                    Position = this.level.Sandman.Position;
                                }
                            }
                        }
                        // Ghost form never spawns after-images; the system is still updated so
                        // existing images play out.
                        emote.Update(gameTime, false);
                        makeAerialImages = false;
                        AIPS.Update(gameTime, Position - new Vector2(0, BoundingRectangle.Height - 31), makeAerialImages, right, this.Animation, FrameIndex);

                        // Ghost box from the ghost idle frame; its height is 0.65 of the frame
                        // width. For a 200 x 250 frame: width 40, left 72, height 130, top 120.
                        width = (int)(ghostIdleAnimation.FrameWidth * 0.2);
                        left = (int)((ghostIdleAnimation.FrameWidth - width) * 0.45);
                        height = (int)(ghostIdleAnimation.FrameWidth * 0.65);
                        top = ghostIdleAnimation.FrameHeight - height;
                        localBounds = new Rectangle(left, top, width, height);
                        moving = false;

                        // Unlike normal form, ghost input is polled every frame with no loadtimer
                        // wait.
                        inputManager.GetInput(pix, dashAward);

                        push = cameraPushing.None;

                        if (inputManager.camerapushDown)
                        {
                            push = cameraPushing.Down;


                        }

                        else if (inputManager.camerapushUp)
                        {
                            push = cameraPushing.Up;
                        }

                        else if (inputManager.camerapushRight)
                        {
                            push = cameraPushing.Right;
                        }

                        else if (inputManager.camerapushLeft)
                        {
                            push = cameraPushing.Left;
                        }



                        // Movement is a fixed 10 px per frame per held direction, not scaled by
                        // elapsed time. Up and down held together cancel out, and blocked stops
                        // the matching horizontal side.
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
                        // A shot starts a sixth of the frame height above her feet. Facing sets a
                        // direction sign of 1 or -1 and an angle of 3π/2 or π/2, and canGhostShoot
                        // then blocks shooting for 50 frames.
                        if (inputManager.isPunching && canGhostShoot <= 0)
                        {
                            canGhostShoot = 50;
                            if (right)
                                ghostProjMan.addProjectile(new Projectiles(new Vector2(Position.X, Position.Y - this.Animation.FrameHeight / 6), 800, -1, 1, (float)(3 * Math.PI / 2), projAnim, projDest, 0, false, this.Level, ghostAttProj));
                            else
                                ghostProjMan.addProjectile(new Projectiles(new Vector2(Position.X, Position.Y - this.Animation.FrameHeight / 6), 800, -1, -1, (float)(Math.PI / 2), projAnim, projDest, 0, false, this.Level, ghostAttProj));
                        }
                        // Shots more than 200 px away horizontally are marked; the removal happens
                        // after the loop, and only the last marked shot is removed on this frame.
                        foreach (Projectiles proj in ghostProjMan.projectiles)
                        {
                            if (Math.Abs(proj.Position.X - Position.X) > 200)
                            {
                                deadproj = proj;
                            }
                        }
                        if (deadproj != null)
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

                        // Each full pass of the chain runs on the fourth ghost frame: ghostFloat
                        // moves by 1 toward the current direction, and the direction flips once it
                        // passes 3 or -3.
                        if (floater)
                        {
                            if (floatUp)
                            {
                                ghostFloat++;
                                if (ghostFloat > 3)
                                {
                                    floatUp = false;
                                }
                            }
                            else
                            {
                                ghostFloat--;
                                if (ghostFloat < -3)
                                {
                                    floatUp = true;
                                }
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
                        // Collisions are resolved before the float drift is added to Y.
                        HandleGhostCollisions();
                        Position = new Vector2(Position.X, Position.Y + ghostFloat);
                    }
                    else
                    {
                        // Drops the back portal once its outPortal animation, started by the
                        // portal sequence, reaches its last frame.
                        if (portalback != null)
                        {
                            if (portalback.FrameIndex == portalback.Animation.FrameCount - 1)
                                portalback = null;
                        }


                        // The box is rebuilt from the idle frame every normal frame, which also
                        // undoes the 20 px shift made when she turns left; that shift lasts only
                        // for the rest of the frame in which she turned.
                        width = (int)(idleAnimation.FrameWidth * 0.2);
                        left = (int)((idleAnimation.FrameWidth - width) * 0.45);
                        height = (int)(idleAnimation.FrameHeight * 0.55);
                        top = idleAnimation.FrameHeight - height;

                        localBounds = new Rectangle(left, top, width, height);

                        // Rumble runs while either motor value is above 0. vibetimer is reduced by
                        // the elapsed ms each frame, and when it falls below 0 both motors stop
                        // and vibration is zeroed. At HP 0 the motors are switched off without
                        // clearing vibration.
                        if (vibration.X > 0 || vibration.Y > 0)
                        {


                            if (HP > 0)
                            {
                                GamePad.SetVibration(pix, vibration.X, vibration.Y);
                                if (vibetimer < 0d)
                                {
                                    vibration = Vector2.Zero;
                                    GamePad.SetVibration(pix, 0f, 0f);
                                }
                                else
                                {
                                    vibetimer -= gameTime.ElapsedGameTime.Milliseconds; //decrement at rate of time passing
                                }
                            }
                            else
                                GamePad.SetVibration(pix, 0, 0);
                        }
                        else
                            GamePad.SetVibration(pix, 0, 0);//set vibration to off

                        // While knocked back and not at 0 HP, this frame only shows the hurt
                        // animation and updates after-images with spawning off; input, timers and
                        // physics below are skipped.
                        if (flying && HP != 0)
                        {
                            PlayAnimation(hurtAnimation);
                            AIPS.Update(gameTime, Position, false, false, this.Animation, 0);
                        }
                        else
                        {
                            // Landing after a super-bounce jump ends the super bounce: both
                            // supBounce and jumped are cleared.
                            if (this.Animation == landingAnimation && jumped && this.IsOnGround)
                            {
                                supBounce = false;
                                jumped = false;
                            }
                            // Pulsing rumble while airborne in a super bounce. vibetimer 1 lasts
                            // one decrement, the next frame zeroes vibration, and the check here
                            // then restarts it because X is below 0.2 again, so the motors cycle
                            // on and off every few frames.
                            if (supBounce || jumped || startjump)
                            {
                                if (this.IsOnGround == false)
                                {
                                    if (vibration.X < 0.2)
                                    {
                                        vibration = new Vector2(.2f, .2f);
                                        vibetimer = 1;
                                    }
                                }
                            }
                            // Counted in frames. invincible() sets 50, so invince ends on the
                            // first frame after 50 normal frames have counted it down.
                            if (invinceTimer > 0)
                            {
                                invinceTimer--;
                            }
                            else
                            {
                                invince = false;
                            }
                            if (safeTimer > 0)
                            {
                                safeTimer--;
                            }
                            else
                            {
                                safe = false;
                            }
                            // isOnPlatform is cleared at the end of ApplyPhysics, so it only holds
                            // for the frame in which it was set before this Update. While it holds
                            // she stands with no vertical speed or gravity.
                            if (isOnPlatform)
                            {
                                makeAerialImages = false;
                                Velocity = new Vector2(Velocity.X, 0);
                                IsOnGround = true;
                                GravityAcceleration = 0.0f;
                            }
                            else
                            {
                                GravityAcceleration = ConstGravityAcceleration;
                            }

                            emote.Update(gameTime, true);
                            // Runs every normal frame and can go far below zero; the emote buttons
                            // need it below 1, and an emote sets it back to 30, which is the
                            // lockout.
                            emotionTimer--;

                            // shielded follows shieldTimer: true on each frame that the timer
                            // still had time left.
                            if (shieldTimer > 0)
                            {
                                shieldTimer--;
                                shielded = true;
                            }
                            else
                            {
                                shielded = false;
                            }

                            // Only one hit is live at a time. A live attackProj follows her
                            // position until its duration hits 0. Otherwise a staged nextProj
                            // waits attackTiming frames up to currentAttack.timing; then the
                            // attack cue plays and the hit goes live.
                            if (attackProj != null)
                            {
                                makeAerialImages = false;
                                attackProj.Update(this.Position);
                                if (attackProj.duration == 0)
                                {
                                    attackProj = null;
                                }
                            }
                            else
                                if (currentAttack != null && nextProj != null)
                                {
                                    if (currentAttack.timing <= attackTiming)
                                    {
                                        AttackCue.Play();
                                        attackProj = nextProj;
                                        attackTiming = 0;
                                        nextProj = null;
                                    }
                                    else
                                    {
                                        attackTiming = attackTiming + 1;
                                    }
                                }
                            // Both assist hits are advanced only while both exist; once one has
                            // expired, the other is no longer updated or moved.
                            if (assistProjL != null && assistProjR != null)
                            {
                                assistProjL.Update(this.Position);
                                assistProjR.Update(this.Position);
                                if (assistProjL.duration == 0)
                                {
                                    assistProjL = null;
                                }
                                if (assistProjR.duration == 0)
                                {
                                    assistProjR = null;
                                }
                            }

                            // Cleared here and set again by Attacking inside ApplyPhysics, so it
                            // is true for the rest of the frame in which an attack starts; the
                            // -500 upward clamp further down is skipped on that frame.
                            if (isNewAttack)
                            {
                                makeAerialImages = false;
                                this.isNewAttack = false;
                            }
                            // Input is not polled for the first 50 normal frames or while the
                            // death animation plays; loadtimer counts down only on frames that
                            // skip polling.
                            if (this.Animation != deathAnimation && loadtimer <= 0)
                            {

                                inputManager.GetInput(pix, dashAward);


                            }
                            else
                            { loadtimer--; }

                            // Same camera push priority as in ghost form: Down, Up, Right, Left.
                            push = cameraPushing.None;

                            if (inputManager.camerapushDown)
                            {
                                push = cameraPushing.Down;


                            }

                            else if (inputManager.camerapushUp)
                            {
                                push = cameraPushing.Up;
                            }

                            else if (inputManager.camerapushRight)
                            {
                                push = cameraPushing.Right;
                            }

                            else if (inputManager.camerapushLeft)
                            {
                                push = cameraPushing.Left;
                            }

                            // During a super-bounce jump in the air, the attack and dodge presses
                            // are discarded so none of them can start.
                            if (jumped && !IsOnGround)
                            {
                                inputManager.isPunching = false;
                                inputManager.isSpecialing = false;
                                inputManager.isSpiking = false;
                                inputManager.isDodging = false;
                                inputManager.isUpperCut = false;
                            }

                            // Only the first emote in this order fires in a frame, because it sets
                            // emotionTimer to 30, which fails the checks that follow.
                            if (inputManager.emoteHappy & emotionTimer < 1)
                            {
                                emote.SetEmotion(0, 3, 50, 0);
                                emotionTimer = 30;
                                idleTime = 0;
                            }
                            if (inputManager.emoteMad & emotionTimer < 1)
                            {
                                emote.SetEmotion(0, 5, 50, 0);
                                emotionTimer = 30;
                                idleTime = 0;
                            }
                            if (inputManager.emoteYes & emotionTimer < 1)
                            {
                                emote.SetEmotion(0, 10, 50, 0);
                                emotionTimer = 30;
                                idleTime = 0;
                            }
                            if (inputManager.emoteNo & emotionTimer < 1)
                            {
                                emote.SetEmotion(0, 6, 50, 0);
                                emotionTimer = 30;
                                idleTime = 0;
                            }
                            // Copied before physics so other code sees this frame's up and door
                            // input.
                            isUp = inputManager.isUp;
                            doorUp = inputManager.doorUp;
                            wasUp = inputManager.wasUp;

                            // Since && binds tighter than ||, the death-animation test applies
                            // only to the first case. Pressing or moving toward a blocked side
                            // zeroes horizontal speed and movement and forces the idle animation.
                            if (this.Animation != this.deathAnimation && blocked == 1 && (inputManager.movement > 0) || (blocked == 1 && Velocity.X > 0) || (blocked == -1 && Velocity.X < 0) || (blocked == -1 && inputManager.movement < 0))
                            {
                                movement = 0;
                                Velocity = new Vector2(0, Velocity.Y);
                                PlayAnimation(idleAnimation);
                            }
                            else
                            {
                                // Mid-air during an attack, steering is taken only when pushing
                                // toward her facing side; otherwise movement keeps the value it
                                // had before.
                                if (!IsOnGround && this.Animation.IsAttack)
                                {
                                    if (right && inputManager.isRight)
                                    {
                                        movement = inputManager.movement;
                                    }
                                    else if (!right && inputManager.isLeft)
                                    {
                                        movement = inputManager.movement;
                                    }
                                }
                                else
                                {
                                    movement = inputManager.movement;
                                }
                                // Ground attacks root her in place.
                                if (IsOnGround)
                                {
                                    if (this.Animation.IsAttack)
                                    {
                                        movement = 0;
                                    }
                                }
                            }
                            if (cantDodge > 0)
                            {
                                cantDodge--;
                            }
                            // Physics runs before Additional so that Additional compares the
                            // updated IsOnGround with wasOnGround to detect landing.
                            ApplyPhysics(gameTime); //takes calculations from above and applies them to the movement

                            Additional(gameTime);

                            // Facing can change only outside attack animations. Turning left
                            // shifts the box 20 px for the rest of this frame.
                            if (inputManager.isLeft && !this.Animation.IsAttack)
                            {
                                if (right)
                                {
                                    localBounds = new Rectangle(left + 20, top, width, height);
                                }
                                right = false;
                            }
                            else if (inputManager.isRight && !this.Animation.IsAttack)
                            {
                                if (!right)
                                {
                                    localBounds = new Rectangle(left, top, width, height);
                                }
                                right = true;
                            }

                            // Seconds of hit protection left; takeDamage refuses hits while it is
                            // above 0.
                            if (invulnTimer != 0f)
                            {
                                invulnTimer = Math.Max(invulnTimer - (float)gameTime.ElapsedGameTime.TotalSeconds, 0f);
                            }
                            // Caps the upward speed at 500 px/s, except on a frame where an attack
                            // just started.
                            if (Velocity.Y < -500 && !this.isNewAttack)
                            {
                                Velocity = new Vector2(Velocity.X, -500);
                            }
                            if (IsOnGround == true)
                            {
                                makeAerialImages = false;
                            }
                            // HP is checked after movement, so a killing hit takes effect on the
                            // same frame's death handling.
                            handleHP(gameTime);
                            Boxing(gameTime);
                            UpdateParticleSystems(gameTime);
                            // After 550 consecutive idle frames, an emote with first argument 1 is
                            // shown, the type that Update does not pin emotionTimer for.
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
            }
        }              

        
        /// <summary>
        /// Runs after ApplyPhysics each normal frame. It counts down the ms timers, handles landing
        /// and the end of the animation lock, picks walk, run, idle or falling, and clears
        /// per-frame input so held values do not carry into a frame without polling.
        /// </summary>
        public virtual void Additional(GameTime gameTime)
        {
            if (jumpTimer > 0)
            {
                jumpTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }

            // Each ms timer is snapped to 0 on the frame after it goes non-positive; for example,
            // 10 ms left with a 16 ms frame gives -6, then 0 on the next call.
            if (newComboTimer > 0)
            {
                newComboTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
            {
                newComboTimer = 0;
            }

            if (newSpecialTimer > 0)
            {
                newSpecialTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
            {
                newSpecialTimer = 0;

            }

            if (newAirTimer > 0)
            {
                newAirTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
            {
                newAirTimer = 0;
            }

            if (guardTimer > 0)
            {
                guardTimer -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else

            {
                guardTimer = 0;
            }
            // On the landing frame, any attack lock and jump flag are cleared; the landing block
            // further down then sets a new lock for the landing animation in the same call.
            if (IsOnGround && !wasOnGround)
            {
                delayTimer = 0;
                didJump = false;
            }
            // Clamped at 0 so the "delayTimer == 0" tests in DoJump and the combo windows in
            // Attacking see an exact zero.
            if (delayTimer > 0)
            {
                suspendIdle = true;
                delayTimer = MathHelper.Max(delayTimer - (float)gameTime.ElapsedGameTime.TotalMilliseconds, 0);
            }
            else
            {

                // When the lock ends, guard and the ground chain reset. comboAir resets only on
                // the ground, so air strikes spaced out in one airborne stretch keep climbing the
                // chain up to four.
                guardon = false;
                suspendIdle = false;
                comboPunch = 0;

                if (IsOnGround == true)
                {
                    comboAir = 0;
                }

            }

            //added check for dodge time so that feet stop running animation when dodging (because the dodge plays over it)
            if(this.dodgeTimer == 0)
            {
            // Speed bands on the ground: above 0.02 px/s counts as moving; under 350 walks, 350
            // and above runs (the normal cap is 550). A stationary or blocked position plays
            // nothing new in that band.
            if (IsAlive && IsOnGround && !suspendIdle)
            {
                if (Math.Abs(Velocity.X) - 0.02f > 0)
                {
                    if (blocked == 0 && Position != PreviousPosition)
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
                }
                else
                {
                            if (this.Animation != deathAnimation)
                            {
                                PlayAnimation(idleAnimation);
                            }
                }
            }

            // Y growing means she moves down, so the falling animation shows once the lock is
            // over.
            if (PreviousPosition.Y < Position.Y && !suspendIdle && !IsOnGround && IsAlive)
            {
                PlayAnimation(fallingAnimation);
            }

                
            }
                
            // Same falling check outside the dodge guard, with the dodge test in the condition
            // itself.
            if (PreviousPosition.Y < Position.Y && this.dodgeTimer <=0 && !suspendIdle && !IsOnGround && IsAlive)
            {
                PlayAnimation(fallingAnimation);
            }
    

            // Landing: rumble for 100 ms, restore the air dodge, play the landing sound, lock the
            // landing animation for its PlayLength and spawn landing dust.
            if (!wasOnGround && IsOnGround && HP != 0)
                {
                    vibration = new Vector2(.2f, .3f);
                    vibetimer = 100;
                    airDodged = false;
                    AranhaCue = GameMain.soundbank.GetCue("AranhaLandingSound");
                    AranhaCue.Play();
                    delayTimer = landingAnimation.PlayLength;
                    PlayAnimation(landingAnimation);
                    LDPS.AddParticles(Position);
            }
            // Movement and the jump flag are cleared after use, so a frame that does not poll
            // input starts with no movement and no jump.
            inputManager.movement = 0;

            wasOnGround = IsOnGround;

            // Leaving an attack animation drops currentAttack, which stops Update from promoting
            // any nextProj still staged.
            if (!this.Animation.IsAttack)
            {
                currentAttack = null;
            }

            inputManager.isJumping = false;
            // After an aerial attack, Y speed is forced to velOver for the next velOverTimer
            // frames, overriding gravity.
            if (velOverTimer > 0)
            {
                Velocity = new Vector2(Velocity.X, velOver);
                velOverTimer--;
            }
        }

        /// <summary>
        /// Vertical input first, then attacks and dodges, then the base physics; the order matters
        /// because Attacking can override the Y speed DoJump just set.
        /// </summary>
        public override void ApplyPhysics(GameTime gameTime)
        {
            // Vertical velocity
            if (jumpTimer <= 0 && (!inputManager.isDodging || cantDodge <= 0))
            {
                // DoJump is skipped while jumpTimer runs or while dodge is held with cantDodge
                // still above 0.
                Velocity = new Vector2(Velocity.X, DoJump(Velocity.Y, gameTime));
            }
            else
            {
                movement = 0;
            }
            
            // Horizontal velocity
            if (!(supBounce && (startjump || jumped)))
            {
                // Skipped during a super-bounce jump, so no attack, dodge or assist starts then,
                // and the input manager's "was" flags are not updated on those frames.
                Velocity = Attacking(Velocity, gameTime);
            }
            // Base velocity
            base.ApplyPhysics(gameTime);
            // Reset platforming flag of the base method
            isOnPlatform = false;
        }


        // Method to check if any attacks have been done by checking input in the
        // input manager.
        private Vector2 Attacking(Vector2 velocity, GameTime gameTime)
        {
            // Edge-triggered: a punch starts only on the frame the button goes down, which relies
            // on the "was" flags copied at the end of this method.
            if ((inputManager.isPunching && !inputManager.wasPunching) && !guardon && newComboTimer == 0)
            {
                if (suspendIdle == false || (delayTimer <= 200 && this.Animation.IsAttack))
                {
                    // Blocks the jump for 100 ms after any punch press that gets past the combo
                    // window.
                    jumpTimer = 100;

                    // Left-punch animations
                    if (IsOnGround && comboPunch == 0)
                    {
                        // Handling animation according to direction facing
                        if (right == true)
                        {
                            PlayAnimation(rightlight1.attackAnimation);
                            delayTimer = rightlight1.attackAnimation.PlayLength + 100;
                            comboPunch += 1;
                            currentAttack = rightlight1;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightlight1.offset.X, this.Position.Y + rightlight1.offset.Y), level, rightlight1.speed, rightlight1.size, rightlight1.angle, rightlight1.force, rightlight1.stunTime, rightlight1.duration, rightlight1.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                        }
                        else
                        {
                            PlayAnimation(leftlight1.attackAnimation);
                            delayTimer = leftlight1.attackAnimation.PlayLength + 100;
                            comboPunch += 1;
                            currentAttack = leftlight1;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftlight1.offset.X, this.Position.Y + leftlight1.offset.Y), level, leftlight1.speed, leftlight1.size, leftlight1.angle, leftlight1.force, leftlight1.stunTime, leftlight1.duration, leftlight1.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                        }
                    }
                    // Air punch handling
                    else
                        if (IsOnGround == false && comboAir == 0)
                        {
                            // Air chain step. jumpTime at MaxJumpTime ends any rising jump,
                            // velocity.Y -500 gives a small hop this frame, and velOver then holds
                            // Y speed at 5 for 10 frames.
                            jumpTime = MaxJumpTime;
                            comboAir = (short)(comboAir + 1);
                            velOver = 5;
                            velOverTimer = 10;
                            velocity.Y = -500;
                            if (right == true)
                            {
                                PlayAnimation(rightjump1.attackAnimation);
                                delayTimer = rightjump1.attackAnimation.PlayLength;
                                currentAttack = rightjump1;
                                nextProj = new AttackProjectile(new Vector2(this.Position.X + rightjump1.offset.X, this.Position.Y + rightjump1.offset.Y), level, rightjump1.speed, rightjump1.size, rightjump1.angle, rightjump1.force, rightjump1.stunTime, rightjump1.duration, rightjump1.damage);
                                AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                            }
                            else
                            {
                                PlayAnimation(leftjump1.attackAnimation);
                                delayTimer = leftjump1.attackAnimation.PlayLength;
                                currentAttack = leftjump1;
                                nextProj = new AttackProjectile(new Vector2(this.Position.X + leftjump1.offset.X, this.Position.Y + leftjump1.offset.Y), level, leftjump1.speed, leftjump1.size, leftjump1.angle, leftjump1.force, leftjump1.stunTime, leftjump1.duration, leftjump1.damage);
                                AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                            }
                        }
                        // Combo 2
                        else
                            if (comboPunch == 1 || comboAir == 1)
                            {
                                if (IsOnGround)
                                {
                                    if (right == true)
                                    {
                                        PlayAnimation(rightlight2.attackAnimation);
                                        delayTimer = rightlight2.attackAnimation.PlayLength + 100;
                                        currentAttack = rightlight2;
                                        nextProj = new AttackProjectile(new Vector2(this.Position.X + rightlight2.offset.X, this.Position.Y + rightlight2.offset.Y), level, rightlight2.speed, rightlight2.size, rightlight2.angle, rightlight2.force, rightlight2.stunTime, rightlight2.duration, rightlight2.damage);
                                        AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                    }
                                    else
                                    {
                                        PlayAnimation(leftlight2.attackAnimation);
                                        delayTimer = leftlight2.attackAnimation.PlayLength + 100;
                                        currentAttack = leftlight2;
                                        nextProj = new AttackProjectile(new Vector2(this.Position.X + leftlight2.offset.X, this.Position.Y + leftlight2.offset.Y), level, leftlight2.speed, leftlight2.size, leftlight2.angle, leftlight2.force, leftlight2.stunTime, leftlight2.duration, leftlight2.damage);
                                        AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                    }
                                    comboPunch += 1;
                                }
                                else
                                {
                                    jumpTime = MaxJumpTime;
                                    velocity.Y = 0;
                                    comboAir = (short)(comboAir + 1);
                                    velOver = 5;
                                    velOverTimer = 10;
                                    velocity.Y = -500;
                                    if (right == true)
                                    {
                                        PlayAnimation(rightjump2.attackAnimation);
                                        delayTimer = rightjump2.attackAnimation.PlayLength;
                                        currentAttack = rightjump2;
                                        nextProj = new AttackProjectile(new Vector2(this.Position.X + rightjump2.offset.X, this.Position.Y + rightjump2.offset.Y), level, rightjump2.speed, rightjump2.size, rightjump2.angle, rightjump2.force, rightjump2.stunTime, rightjump2.duration, rightjump2.damage);
                                        AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                    }
                                    else
                                    {
                                        PlayAnimation(leftjump2.attackAnimation);
                                        delayTimer = leftjump2.attackAnimation.PlayLength;
                                        currentAttack = leftjump2;
                                        nextProj = new AttackProjectile(new Vector2(this.Position.X + leftjump2.offset.X, this.Position.Y + leftjump2.offset.Y), level, leftjump2.speed, leftjump2.size, leftjump2.angle, leftjump2.force, leftjump2.stunTime, leftjump2.duration, leftjump2.damage);
                                        AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                    }
                                }
                            }
                            else
                                if (comboPunch == 2 || comboAir == 2)
                                {
                                    if (IsOnGround)
                                    {
                                        if (right == true)
                                        {
                                            PlayAnimation(rightlight3.attackAnimation);
                                            delayTimer = rightlight3.attackAnimation.PlayLength + 100;
                                            currentAttack = rightlight3;
                                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightlight3.offset.X, this.Position.Y + rightlight3.offset.Y), level, rightlight3.speed, rightlight3.size, rightlight3.angle, rightlight3.force, rightlight3.stunTime, rightlight3.duration, rightlight3.damage);
                                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                        }
                                        else
                                        {
                                            PlayAnimation(leftlight3.attackAnimation);
                                            delayTimer = leftlight3.attackAnimation.PlayLength + 100;
                                            currentAttack = leftlight3;
                                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftlight3.offset.X, this.Position.Y + leftlight3.offset.Y), level, leftlight3.speed, leftlight3.size, leftlight3.angle, leftlight3.force, leftlight3.stunTime, leftlight3.duration, leftlight3.damage);
                                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                        }

                                        comboPunch += 1;
                                    }
                                    else
                                    {
                                        jumpTime = MaxJumpTime;
                                        velocity.Y = 0;
                                        comboAir = (short)(comboAir + 1);
                                        velOver = 5;
                                        velOverTimer = 10;
                                        velocity.Y = -500;
                                        if (right == true)
                                        {
                                            PlayAnimation(rightjump3.attackAnimation);
                                            delayTimer = rightjump3.attackAnimation.PlayLength;
                                            currentAttack = rightjump3;
                                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightjump3.offset.X, this.Position.Y + rightjump3.offset.Y), level, rightjump3.speed, rightjump3.size, rightjump3.angle, rightjump3.force, rightjump3.stunTime, rightjump3.duration, rightjump3.damage);
                                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                        }
                                        else
                                        {
                                            PlayAnimation(leftjump3.attackAnimation);
                                            delayTimer = leftjump3.attackAnimation.PlayLength;
                                            currentAttack = leftjump3;
                                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftjump3.offset.X, this.Position.Y + leftjump3.offset.Y), level, leftjump3.speed, leftjump3.size, leftjump3.angle, leftjump3.force, leftjump3.stunTime, leftjump3.duration, leftjump3.damage);
                                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                        }
                                    }

                                }
                                else
                                    if (comboAir == 3 && IsOnGround == false)
                                    {
                                        jumpTime = MaxJumpTime;
                                        velocity.Y = 0;
                                        comboAir = (short)(comboAir + 1);
                                        velOver = 5;
                                        velOverTimer = 10;
                                        velocity.Y = -500;
                                        if (right == true)
                                        {
                                            PlayAnimation(rightjump4.attackAnimation);
                                            delayTimer = rightjump4.attackAnimation.PlayLength;
                                            currentAttack = rightjump4;
                                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightjump4.offset.X, this.Position.Y + rightjump4.offset.Y), level, rightjump4.speed, rightjump4.size, rightjump4.angle, rightjump4.force, rightjump4.stunTime, rightjump4.duration, rightjump4.damage);
                                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                        }
                                        else
                                        {
                                            PlayAnimation(leftjump4.attackAnimation);
                                            delayTimer = leftjump4.attackAnimation.PlayLength;
                                            currentAttack = leftjump4;
                                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftjump4.offset.X, this.Position.Y + leftjump4.offset.Y), level, leftjump4.speed, leftjump4.size, leftjump4.angle, leftjump4.force, leftjump4.stunTime, leftjump4.duration, leftjump4.damage);
                                            AttackCue = GameMain.soundbank.GetCue("AranhaSlash");
                                        }
                                    }
                    // Set even when no branch above fired, so the -500 clamp in Update is skipped
                    // on any accepted punch press.
                    isNewAttack = true;
                }
            } if ((inputManager.isSpecialing && !inputManager.wasSpecialing) && (newComboTimer == 0 && newSpecialTimer == 0))
            {
                if(suspendIdle == false || (delayTimer <= 200 && this.Animation.IsAttack))
                {
                    jumpTimer = 100;

                    // Special move on ground with animation setting
                    if (IsOnGround)
                    {
                        if (right == true)
                        {
                            PlayAnimation(rightspecial.attackAnimation);
                            delayTimer = rightspecial.attackAnimation.PlayLength;
                            currentAttack = rightspecial;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightspecial.offset.X, this.Position.Y + rightspecial.offset.Y), level, rightspecial.speed, rightspecial.size, rightspecial.angle, rightspecial.force, rightspecial.stunTime, rightspecial.duration, rightspecial.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaStab");
                        }
                        else
                        {
                            PlayAnimation(leftspecial.attackAnimation);
                            delayTimer = leftspecial.attackAnimation.PlayLength;
                            currentAttack = leftspecial;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftspecial.offset.X, this.Position.Y + leftspecial.offset.Y), level, leftspecial.speed, leftspecial.size, leftspecial.angle, leftspecial.force, leftspecial.stunTime, leftspecial.duration, leftspecial.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaStab");
                        }
                        newComboTimer = 0;
                        isNewAttack = true;
                        newSpecialTimer = maxTimeBetweenSpecials;
                    }
                    else
                    {
                        // Air special: the forward aerial strike, with the same jump end, hop and
                        // 10-frame hover as the air chain.
                        jumpTime = MaxJumpTime;
                        velocity.Y = -500;
                        velOver = 5;
                        velOverTimer = 10;
                        if (right == true)
                        {
                            PlayAnimation(rightairfwd.attackAnimation);
                            delayTimer = rightairfwd.attackAnimation.PlayLength;
                            currentAttack = rightairfwd;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightairfwd.offset.X, this.Position.Y + rightairfwd.offset.Y), level, rightairfwd.speed, rightairfwd.size, rightairfwd.angle, rightairfwd.force, rightairfwd.stunTime, rightairfwd.duration, rightairfwd.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaStab");
                        }
                        else
                        {
                            PlayAnimation(leftairfwd.attackAnimation);
                            delayTimer = leftairfwd.attackAnimation.PlayLength;
                            currentAttack = leftairfwd;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftairfwd.offset.X, this.Position.Y + leftairfwd.offset.Y), level, leftairfwd.speed, leftairfwd.size, leftairfwd.angle, leftairfwd.force, leftairfwd.stunTime, leftairfwd.duration, leftairfwd.damage);

                            AttackCue = GameMain.soundbank.GetCue("AranhaStab");
                        }


                        newComboTimer = 0;
                        isNewAttack = true;
                        newSpecialTimer = maxTimeBetweenSpecials;

                    }
                }

            }
            // Uppercut needs no guard, a clear combo timer and a clear special cooldown; it shares
            // that cooldown with specials and spikes.
            if ((inputManager.isUpperCut && !inputManager.wasUpperCut) && (!guardon && newComboTimer == 0 && newSpecialTimer == 0))
            {
                if (suspendIdle == false || (delayTimer <= 200 && this.Animation.IsAttack))
                {
                    jumpTimer = 100;
                    // Light attack up on ground

                    if (IsOnGround)
                    {
                        if (right == true)
                        {
                            PlayAnimation(rightuppercut.attackAnimation);
                            delayTimer = rightuppercut.attackAnimation.PlayLength;
                            currentAttack = rightuppercut;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightuppercut.offset.X, this.Position.Y + rightuppercut.offset.Y), level, rightuppercut.speed, rightuppercut.size, rightuppercut.angle, rightuppercut.force, rightuppercut.stunTime, rightuppercut.duration, rightuppercut.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaUppercut3");
                        }
                        else
                        {
                            PlayAnimation(leftuppercut.attackAnimation);
                            delayTimer = leftuppercut.attackAnimation.PlayLength;
                            currentAttack = leftuppercut;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftuppercut.offset.X, this.Position.Y + leftuppercut.offset.Y), level, leftuppercut.speed, leftuppercut.size, leftuppercut.angle, leftuppercut.force, leftuppercut.stunTime, leftuppercut.duration, leftuppercut.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaUppercut3");
                        }


                        newComboTimer = 0;
                        isNewAttack = true;
                        newSpecialTimer = maxTimeBetweenSpecials;

                    }
                    else
                    {
                        jumpTime = MaxJumpTime;
                        velocity.Y = -500;
                        velOver = 5;
                        velOverTimer = 10;
                        if (right == true)
                        {
                            PlayAnimation(rightairup.attackAnimation);
                            delayTimer = rightairup.attackAnimation.PlayLength;
                            currentAttack = rightairup;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + rightairup.offset.X, this.Position.Y + rightairup.offset.Y), level, rightairup.speed, rightairup.size, rightairup.angle, rightairup.force, rightairup.stunTime, rightairup.duration, rightairup.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaUppercut3");
                        }
                        else
                        {
                            PlayAnimation(leftairup.attackAnimation);
                            delayTimer = leftairup.attackAnimation.PlayLength;
                            currentAttack = leftairup;
                            nextProj = new AttackProjectile(new Vector2(this.Position.X + leftairup.offset.X, this.Position.Y + leftairup.offset.Y), level, leftairup.speed, leftairup.size, leftairup.angle, leftairup.force, leftairup.stunTime, leftairup.duration, leftairup.damage);
                            AttackCue = GameMain.soundbank.GetCue("AranhaUppercut3");
                        }
                        newComboTimer = 0;
                        isNewAttack = true;
                        newSpecialTimer = maxTimeBetweenSpecials;
                    }
                }
            }

            // Spike has no animation-lock check, so it can cut into any current animation. In the
            // air it is the downward strike; on the ground it falls back to the ground special
            // with its stab sound.
            if ((inputManager.isSpiking && !inputManager.wasSpiking) && (!guardon && newSpecialTimer == 0))
            {
                jumpTimer = 100;
                // Spiking attack if Aranha is in air
                if (IsOnGround == false)
                {
                    jumpTime = MaxJumpTime;
                    velocity.Y = -500;
                    velOver = 5;
                    velOverTimer = 10;
                    if (right == true)
                    {
                        PlayAnimation(rightairdown.attackAnimation);
                        delayTimer = rightairdown.attackAnimation.PlayLength;
                        currentAttack = rightairdown;
                        nextProj = new AttackProjectile(new Vector2(this.Position.X + rightairdown.offset.X, this.Position.Y + rightairdown.offset.Y), level, rightairdown.speed, rightairdown.size, rightairdown.angle, rightairdown.force, rightairdown.stunTime, rightairdown.duration, rightairdown.damage);
                        AttackCue = GameMain.soundbank.GetCue("AranhaUppercut3");
                    }
                    else
                    {
                        PlayAnimation(leftairdown.attackAnimation);
                        delayTimer = leftairdown.attackAnimation.PlayLength;
                        currentAttack = leftairdown;
                        nextProj = new AttackProjectile(new Vector2(this.Position.X + leftairdown.offset.X, this.Position.Y + leftairdown.offset.Y), level, leftairdown.speed, leftairdown.size, leftairdown.angle, leftairdown.force, leftairdown.stunTime, leftairdown.duration, leftairdown.damage);
                        AttackCue = GameMain.soundbank.GetCue("AranhaUppercut3");
                    }
                    newComboTimer = 0;
                    isNewAttack = true;
                    newSpecialTimer = maxTimeBetweenSpecials;
                }
                else
                {
                    if (right == true)
                    {
                        PlayAnimation(rightspecial.attackAnimation);
                        delayTimer = rightspecial.attackAnimation.PlayLength;
                        currentAttack = rightspecial;
                        nextProj = new AttackProjectile(new Vector2(this.Position.X + rightspecial.offset.X, this.Position.Y + rightspecial.offset.Y), level, rightspecial.speed, rightspecial.size, rightspecial.angle, rightspecial.force, rightspecial.stunTime, rightspecial.duration, rightspecial.damage);
                        AttackCue = GameMain.soundbank.GetCue("AranhaStab");
                    }
                    else
                    {

                        PlayAnimation(leftspecial.attackAnimation);
                        delayTimer = leftspecial.attackAnimation.PlayLength;
                        currentAttack = leftspecial;
                        nextProj = new AttackProjectile(new Vector2(this.Position.X + leftspecial.offset.X, this.Position.Y + leftspecial.offset.Y), level, leftspecial.speed, leftspecial.size, leftspecial.angle, leftspecial.force, leftspecial.stunTime, leftspecial.duration, leftspecial.damage);
                        AttackCue = GameMain.soundbank.GetCue("AranhaStab");
                    }
                    newComboTimer = 0;
                    isNewAttack = true;
                    newSpecialTimer = maxTimeBetweenSpecials;

                }
            }

            // A dodge starts on a fresh press when cantDodge is spent, and keeps running on every
            // later frame while dodgeTimer is not 0.
            if ((inputManager.isDodging && cantDodge <= 0 && !inputManager.wasDodging) || dodgeTimer != 0)
            {
                if (inputManager.isDodging && cantDodge <= 0 && !inputManager.wasDodging)
                {
                    cantDodge = 40;
                    if (IsOnGround)
                    {
                        AranhaCue = GameMain.soundbank.GetCue("AranhaGroundDodge");
                        AranhaCue.Play();
                    }
                    else if (airDodged == false)
                    {
                        AranhaCue = GameMain.soundbank.GetCue("AranhaAirDodge");
                        AranhaCue.Play();

                    }
                }
                // Ground dodges become dashes. The animation test keeps a dash going if she leaves
                // the ground partway through it.
                if (IsOnGround || this.Animation == dodgeGroundAnimation)
                {
                    velocity = Dash(velocity, gameTime);
                }
                else
                {
                    // Ending the jump's lift here keeps DoJump from adding rise during an air
                    // dodge.
                    jumpTime = MaxJumpTime;

                    velocity = Dodge(velocity, gameTime);
                }
            }


            // These run every frame the flags are set; the level side decides what each call does.
            if (isAssistingUp && level.aranhaAssist > 0)
            {
                level.Assist(false);
            }
            if (IsOnGround && isAssistingDown && level.aranhaAssist > 0)
            {
                level.Pull();
            }

            //Updates Aranha's last action
            inputManager.wasPunching = inputManager.isPunching;
            inputManager.wasSpecialing = inputManager.isSpecialing;
            inputManager.wasUpperCut = inputManager.isUpperCut;
            inputManager.wasDodging = inputManager.isDodging;
            inputManager.wasSpiking = inputManager.isSpiking;
            inputManager.wasUp = inputManager.doorUp;
            return velocity;
        }

        // Method to allow Aranha the ability to jump, including double jumps
        private float DoJump(float velocityY, GameTime gameTime)
        {
            // Super Bounce Count Jump (repetitive jumps if you can spam the right time)
            if (supBounce)
            {
                // Super-bounce jumping: holding jump on the ground starts a jump that rises for up
                // to 1.2 s. For example, at jumpTime 0.6 the curve gives about -555, and the lift
                // ends after 1.2 s.
                if (inputManager.isJumping)
                {
                    if (IsOnGround)
                    {
                        //Starts the super jump
                        startjump = true;
                    }
                    // Lift starts on a fresh press on the ground with no guard and then keeps
                    // going while jumpTime is above 0.
                    if ((!inputManager.wasJumping && IsOnGround && !guardon) || jumpTime > 0.0f)
                    {
                        // jumpTime is 0 only on the first lift frame, so the sound plays once per
                        // jump.
                        if (jumpTime == 0.0f)
                        {
                            AranhaCue = GameMain.soundbank.GetCue("AranhaJumpSound");
                            AranhaCue.Play();
                        }
                        if (IsOnGround)
                        {
                            LDPS.AddParticles(Position);
                        }
                        jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // Animate jumps here
                        if (delayTimer == 0)
                        {
                            PlayAnimation(jumpAnimation);
                        }
                    }

                    // Wave-point jumps Aranha yields at certain timings of the jump (press A at the right times)
                    if ((0.0f < jumpTime && jumpTime <= MaxSuperJumpTime))
                    {
                        // The first lift frame turns startjump into jumped, which Update uses to
                        // end the super bounce on landing.
                        if (startjump)
                        {
                            jumped = true;
                            startjump = false;
                        }
                        velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(jumpTime / MaxSuperJumpTime,
                                                                      JumpControlPower));
                    }
                    else
                    {
                        
                        // Past the window the lift stops; holding the button does not restart it
                        // because wasJumping stays true.
                        jumpTime = 0.0f;
                    }
                }
                else
                {
                    // Releasing jump ends both lifts at once.
                    jumpTime = 0.0f;
                    dblJumpTime = 0f;
                }
                inputManager.wasJumping = inputManager.isJumping;
                if (IsOnGround)
                {
                    aerialReset = true;
                    aerialAble = false;
                }
                // The super-bounce branch returns here, so no double jump is available in that
                // mode.
                return velocityY;
            }
            // Normal Jumps for Aranha
            if (inputManager.isJumping && !inputManager.isDodging && this.Animation != dodgeAirAnimation)
            {
                

                // A double jump needs a fresh press in the air after jump was released, with the
                // one double jump still unused, and then keeps running while dblJumpTime is above
                // 0.
                if ((aerialAble && aerialReset && !inputManager.wasJumping && !guardon) || dblJumpTime > 0.0f)
                {
                    // First frame of the double jump: after-images start, the attack lock is
                    // cancelled, both double-jump flags are spent and jumpTime is zeroed so the
                    // ground jump's lift stops.
                    if (dblJumpTime == 0.0f)
                    {
                        makeAerialImages = true;
                        AranhaCue = GameMain.soundbank.GetCue("AranhaJumpSound");
                        AranhaCue.Play();
                        delayTimer = 0;
                        aerialReset = false;
                        aerialAble = false;
                        jumpTime = 0;
                    }
                    dblJumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // Animate jumps here
                    if (delayTimer == 0)
                    {
                        PlayAnimation(dbljumpAnimation);
                    }

                }
                // Same falloff over 0.5 s; for example, at dblJumpTime 0.25 the curve gives about
                // -6000 * (1 - 0.5^0.14), roughly -555.
                if ((0.0f < dblJumpTime && dblJumpTime <= maxDblJumpTime))
                {
                    velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(dblJumpTime / maxDblJumpTime,
                                                                  JumpControlPower));
                    if (IsOnGround)
                    {
                        LDPS.AddParticles(Position);
                    }
                }
                else
                {
                    dblJumpTime = 0.0f;
                }

                // Ground jump: fresh press on the ground without guard, or lift already under way.
                if ((!inputManager.wasJumping && IsOnGround && !guardon) || jumpTime > 0.0f)
                {
                    if (jumpTime == 0.0f)
                    {
                        AranhaCue = GameMain.soundbank.GetCue("AranhaJumpSound");
                        AranhaCue.Play();
                    }
                    if (IsOnGround)
                    {
                        LDPS.AddParticles(Position);
                    }
                    jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // Animate jumps here
                    if (delayTimer == 0 || IsOnGround == true)
                    {
                        PlayAnimation(jumpAnimation);
                    }
                    // Starting or holding a jump cancels any live hit.
                    attackProj = null;
                }

                // Wave-point jumps Aranha yields at certain timings of the jump (press A at the right times)
                if ((0.0f < jumpTime && jumpTime <= MaxJumpTime))
                {
                    didJump = true;
                    velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(jumpTime / MaxJumpTime,
                                                                  JumpControlPower));
                }
                else
                {
                    
                    jumpTime = 0.0f;
                }
            }
            
            else
            {
                // Jump released, or jumping while dodging, or during the air dodge animation: both
                // lifts reset.
                jumpTime = 0.0f;
                dblJumpTime = 0f;
            }
            inputManager.wasJumping = inputManager.isJumping;

            // Releasing jump while airborne is what allows the double jump.
            if (!IsOnGround && !inputManager.isJumping)
            {
                aerialAble = true;
            }

            // On the ground the double jump is re-armed but not yet allowed, since aerialAble
            // requires being airborne with jump released.
            if (IsOnGround)
            {
                aerialReset = true;
                aerialAble = false;
            }
            return velocityY;
        }

        public void OnKilled(Enemy killedBy)
        {
            // Single-player death path, reached from handleHP; Update keeps running in the death
            // animation with input polling off.
            deathposition = this.Position;
            isAlive = false;
            PlayAnimation(deathAnimation);
        }

        public void OnReachedExit()
        {
            PlayAnimation(celebrateAnimation);
        }

        /// <summary>
        /// Empty here and called on every normal frame after handleHP; being virtual, a subclass
        /// can add per-frame behaviour.
        /// </summary>
        public virtual void Boxing(GameTime gameTime)
        {
        }
        
        /// <summary>
        /// Draw order: portals first (the front one at its current fade), then either the gold
        /// super-bounce flash or the normal sprite with its emote, projectiles and particles. The
        /// layer depths 0.95, 0.56 and 0.691 place the portals relative to her.
        /// </summary>
        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (portalback != null)
            {

                if (portalfront != null)
                {
                    portalfront.Draw(gameTime, spriteBatch, portalfront.Position, SpriteEffects.None, new Color(255, 255, 255, portalFade), .95f, 1.5f);

                }
                portalback.Draw(gameTime, spriteBatch, portalback.Position, SpriteEffects.None, Color.White, .56f, 1.5f);
            }

            // Cycles drawTimer through 1 to 6 and 0 once per Draw call; only the supBounce flash
            // reads it.
            if (drawTimer == 6)
            {
                drawTimer = 0;
            }
            else
            {
                drawTimer++;
            }
            if (seperated)
            {
                EDPS.Draw(spriteBatch, gameTime);
            }
            // Gold frames draw particles and a gold-tinted sprite only; the emote and projectiles
            // are left out on those frames.
            if (supBounce && drawTimer > 2)
            {
                DrawParticleSystems(spriteBatch, gameTime);
                if (right)
                {
                    Draw(gameTime, spriteBatch, Position, SpriteEffects.FlipHorizontally,Color.Gold, .691f);
                }
                else
                {
                    Draw(gameTime, spriteBatch, Position, SpriteEffects.None, Color.Gold, .691f);
                }
            }
            else
            {
                // noDraw hides her, her projectiles and her emote unless seperated is set.
                if (!noDraw || seperated)
                {
                    if (portalback != null)
                    {

                        if (portalfront != null)
                        {
                            portalfront.Draw(gameTime, spriteBatch, portalfront.Position, SpriteEffects.None, new Color(255, 255, 255, portalFade), .95f, 1.5f);

                        }
                        portalback.Draw(gameTime, spriteBatch, portalback.Position, SpriteEffects.None, Color.White, .56f, 1.5f);
                    }

                    if (supBounce == false)
                        emote.Draw(gameTime, spriteBatch);
            
                    ghostProjMan.Draw(gameTime, spriteBatch);
                    if (assistProjR != null)
                    {
                        assistProjR.Draw(gameTime, spriteBatch);
                    }
                    if (assistProjL != null)
                    {
                        assistProjL.Draw(gameTime, spriteBatch);
                    }
                    if (attackProj != null)
                    {
                        attackProj.Draw(gameTime, spriteBatch);
                    }
                    // Art faces left, so facing right needs a horizontal flip.
                    if (right)
                    {
                        flip = SpriteEffects.FlipHorizontally;
                    }
                    else
                    {
                        flip = SpriteEffects.None;
                    }

                    Draw(gameTime, spriteBatch, Position, flip, .691f);
                    DrawParticleSystems(spriteBatch, gameTime);
                }
            }
        }

        // Handle HP of player
        public void handleHP(GameTime gameTime)
        {
            // In multiplayer, a player at 0 HP plays the death animation and becomes a ghost on
            // its last frame; in single player OnKilled runs instead. Once isDead is set, this no
            // longer reacts.
            if (this.HP <= 0 && isDead == false)
            {
                if (this.level.multiplayer == true)
                {
                    if (this.Animation != this.deathAnimation)
                    {
                        PlayAnimation(deathAnimation);
                    }
                    if (FrameIndex == this.Animation.FrameCount - 1)
                    {
                        this.ghost = true;
                    }
                }
                else
                {
                    OnKilled(null);
                }

            }
        }

        /// <summary>
        /// Creates the particle systems and precomputes each dust path as offsets from her feet,
        /// with positive X toward the right-facing side.
        /// </summary>
        private void initializeParticleSystems()
        {
            AIPS = new AfterImageParticleSystem(40);
            GPS = new GhostParticleSystem(1, level.LM.ghostDust);
            CPPS = new CheckpointParticleSystem(1, level.LM.combatDust);
            GDPS = new BossDeathParticleSystem(1, level.LM.ghostDust);
            LDPS = new LandingDustParticleSystem(10, level.LM.landing);
            EDPS = new CombatParticleSystem(10, level.LM.landing);
            SBPS = new SuperBounceParticleSystem(1, this.Level.LM.fourPoint);
            
            // Straight row for punch 1: points at x 20, 40, 60, 80 and y -100, angle 90 degrees,
            // scale 1.1 to 1.4.
            Vector2 origin = new Vector2(00, -100);  //bottom,center of hand - offset

            for (int i = 1; i <= punch1DustNumPuffs; i++)
            {
                punch1DustPath.Add(new Vector4(i * 20 + origin.X, origin.Y, MathHelper.ToRadians(90), (1 + i / 10f)));
            }

            // Same row for punch 2 moved 18 px forward: x 38 to 98.
            Vector2 origin2 = new Vector2(18, -100);  //bottom,center of hand - offset
            for (int i = 1; i <= punch2DustNumPuffs; i++)
            {
                punch2DustPath.Add(new Vector4(i * 20 + origin2.X, origin2.Y, MathHelper.ToRadians(90), (1 + i / 10f)));
            }

            Vector2 origin3 = new Vector2(18, -100);  //bottom,center of hand - offset
            for (int i = 1; i <= punch3DustNumPuffs; i++)
            {
                punch3DustPath.Add(new Vector4(i * 20 + origin3.X, origin3.Y, MathHelper.ToRadians(90), (1 + i / 10f)));
            }

            //outward from this point
            Vector2 centerOfPunchExplosion4 = new Vector2(0, - 100);
            // The sweep is π and the start is -π, so each step is (-π - π) / 10 = -0.2π and the
            // ten angles go once around the circle in 36 degree steps.
            float radius4 = 63;
            float effectiveSweepAngle4 = (float)(3 * Math.PI / 2 - Math.PI / 2);
            float startAngle4 = (float)(0 - Math.PI);

            for (int i = 1; i <= punch4DustNumPuffs; i++)
            {

                // Example for i = 1: angle -0.628, cos 0.809, sin -0.588; times 63 gives (50.97,
                // -37.04); mirroring X and truncating gives (-50, -37), and adding the centre
                // gives (-50, -137).
                float angle = ((startAngle4 - effectiveSweepAngle4) / punch4DustNumPuffs) * i;
                Vector2 pos = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                pos *= radius4;//places pos onto the unit circle with radius - the same shape but wider by radius amount
                pos.X = (int)-pos.X;
                pos.Y = (int)pos.Y;

                pos += centerOfPunchExplosion4;
                punch4DustPath.Add(new Vector4(pos, angle, (1 + i / 10f)));
            }

            Vector2 centerOfPunchExplosionjumpkick = new Vector2(-10, -100);
            double radiusjumpkick = 70;
            float startAnglejumpkick = (float)(0 - Math.PI);
            float effectiveSweepAnglejumpkick = (float)(3 * Math.PI / 2 - Math.PI / 2);



            // Ring of radius 70 around her feet with the same 36 degree steps and X mirrored;
            // scale grows from 1.1 to 2.0.
            for (int i = 1; i <= jumpKickDustNumPuffs; i++)
            {
                float angle = ((startAnglejumpkick - effectiveSweepAnglejumpkick) / jumpKickDustNumPuffs) * i;
                Vector2 pos = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                pos *= (float)radiusjumpkick;//places pos onto the unit circle with radius - the same shape but wider by radius amount
                pos.X = (int)-pos.X;
                pos.Y = (int)pos.Y;

                jumpKickDustPath.Add(new Vector4(pos, angle, (1 + i / 10f)));
            }

            // 20 points 18 degrees apart on a radius of 120 around a centre 70 px above her; for i
            // = 5 the angle is π/2, giving (0, 120) + (0, -70) = (0, 50).
            shieldOrigin = new Vector2(0, -70);
            double radiusShield = 120;
            for (int i = 1; i <= shieldDustNumPuffs; i++)
            {
                Vector2 pos = new Vector2((float)Math.Cos(i * 2 * Math.PI / shieldDustNumPuffs), (float)Math.Sin(i * 2 * Math.PI / shieldDustNumPuffs));
                pos *= (float)radiusShield;
                shieldDustPath.Add(pos + shieldOrigin);
            }

            // Point for damage dust: 10 px forward and 70 px up, mirrored by takeDamage when she
            // faces left.
            takeDamageDustOrigin = new Vector2(10, -70);

        }

        /// <summary>
        /// Chooses the dust path from the current animation. Any other animation resets the dust
        /// step, and prevAnimation is saved afterwards so the helper can spot a change on the next
        /// call.
        /// </summary>
        private void PunchDust(GameTime gameTime)
        {
            if (this.Animation == punchAnimation1)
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
            else if (this.Animation == airComboAnimation1)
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
        /// Steps through the path at even intervals: the animation's PlayLength divided by 1000 and
        /// by the point count. For PlayLength 4000 and 4 points a new point is reached every
        /// second. The index is raised before use, so the first point taken is index 1.
        /// </summary>
        private void PunchDustHelper(List<Vector4> path, GameTime gameTime)
        {
            // A new animation restarts the path from the beginning.
            if (this.prevAnimation != this.Animation)
            {
                currentDustPoint = 0;
                currentDustSpawnTime = 0;
            }

            if (((this.Animation.PlayLength / 1000) / path.Count <= currentDustSpawnTime))
            {
                currentDustPoint++;
                if (currentDustPoint >= path.Count) return;
                Vector4 currentPoint = path[currentDustPoint];
                Vector2 position = new Vector2(currentPoint.X, currentPoint.Y);
                if (right == false)
                {
                    position.X *= -1;
                }
                position += Position;
                currentDustSpawnTime = 0;
                return;
            }

            // Time since the last step, in seconds.
            currentDustSpawnTime = currentDustSpawnTime + (float)gameTime.ElapsedGameTime.TotalSeconds;

        }

        /// <summary>
        /// Order: boss-death burst (one-frame trigger), punch dust, after-images 31 px below her
        /// box top, landing dust, combat dust and the super-bounce sparkles, which get her box's
        /// top-left corner and size.
        /// </summary>
        private void UpdateParticleSystems(GameTime gameTime)
        {
            GDPS.Update(gameTime, GDPSmake, GDPSwhere);
            GDPSmake = false;
            GDPSwhere = Vector2.Zero;
            
            PunchDust(gameTime);
            AIPS.Update(gameTime, Position - new Vector2(0, BoundingRectangle.Height - 31), makeAerialImages, right, this.Animation, FrameIndex);
            LDPS.Update(gameTime);
            EDPS.Update(gameTime, seperated, Position);
            SBPS.Update(gameTime, supBounce, new Vector2(BoundingRectangle.Left, BoundingRectangle.Top), new Vector2(BoundingRectangle.Width, BoundingRectangle.Height));
        }

        /// <summary>
        /// Draws every particle system in a fixed order; Draw calls this after her sprite on normal
        /// frames and before the gold sprite on flash frames.
        /// </summary>
        private void DrawParticleSystems(SpriteBatch spriteBatch, GameTime gameTime)
        {
            AIPS.Draw(spriteBatch, gameTime);
            LDPS.Draw(spriteBatch, gameTime);
            EDPS.Draw(spriteBatch, gameTime);
            GPS.Draw(spriteBatch, gameTime, 0.75f);
            CPPS.Draw(spriteBatch, gameTime, 0.68f);
            GDPS.Draw(spriteBatch, gameTime);
            SBPS.Draw(spriteBatch, gameTime);
        }

        /// <summary>
        /// A hit lands if bypass is set or if she is not invincible, still has HP, is not at a
        /// checkpoint burst or leaving the level, is not air-dodging and has no invulnerability
        /// time left.
        /// </summary>
        public void takeDamage(AttackProjectile attProj, bool bypass)
        {
            if (bypass || (!invince && HP > 0 && !CPPSmake && !readyToLeave && this.Animation != this.dodgeAirAnimation && invulnTimer <= 0)) 
            {
                // Strong rumble for 250 ms, and both the live and staged attacks are cancelled.
                vibration = new Vector2(.5f, .5f);
                vibetimer = 250;
                attackProj = null;
                nextProj = null;

                Vector2 pos = new Vector2(takeDamageDustOrigin.X, takeDamageDustOrigin.Y);
                if (right == false)
                {
                    pos.X *= -1;
                }
                pos += Position;

                // Sets up the knockback that Fly carries out: a fresh fall speed, stun length from
                // the hit, and direction from the sign of the projectile speed.
                flyforcevelocity = 0;
                stuntime = attProj.stunTime;
                base.takeDamage(attProj, bypass);
                flying = true;

                if (attProj.speed > 0)
                {
                    flyright = true;
                }
                else
                {
                    flyright = false;
                }

                // fallheight starts at her current Y, so Fly can check how far below the hit point
                // she has dropped.
                fallheight = (int)this.Position.Y;
                // Only a grounded hit launches her; an air hit gives zero force, so Fly only drops
                // her with the growing fall speed.
                if (this.IsOnGround == true)
                {
                    angle = attProj.angle;
                    force = attProj.force;
                }
                else
                {
                    angle = 0;
                    force = 0;
                }
                this.IsOnGround = false;
            }
        }

        /// <summary>
        /// Air dodge: sets a fixed 750 px/s horizontal speed with zero vertical speed, lasting for
        /// the dodge animation's length, once per airborne stretch.
        /// </summary>
        private Vector2 Dodge(Vector2 velocity, GameTime gameTime)
        {
            // Direction sign: at the start it follows held left, or her facing if neither
            // direction is held; later it follows the current velocity sign.
            int n = 1;

           
            if ((dodgeTimer <= 0.0f && inputManager.isLeft) ||
                (dodgeTimer > 0.0f && velocity.X < 0.0f))
                n = -1;
            

            if (dodgeTimer <= 0.0f && !inputManager.isLeft && !inputManager.isRight)
            {
                if (right == true)
                {
                    n = 1;
                }
                else
                {
                    n = -1;
                }
            }
            // Initiate the dodging (in the air)
            if (dodgeTimer <= 0.0f)
            {
                // A grounded start without a jump in progress plays the ground dodge with gravity
                // off; otherwise the air dodge plays only if it is still unused. For a PlayLength
                // of 500, dodgeTimer becomes 0.5 s.
                if (IsOnGround && jumpTime <= 0 && dblJumpTime <= 0)
                {
                    dodgeTimer = (dodgeGroundAnimation.PlayLength / 1000.0f) + 0.0f;
                    PlayAnimation(dodgeGroundAnimation);

                    MaxMoveSpeed = 1000;
                    GravityAcceleration = 0.0f;
                }
                else
                    if (airDodged == false)
                    {
                        dodgeTimer = (dodgeAirAnimation.PlayLength / 1000.0f) + 0.0f;
                        PlayAnimation(dodgeAirAnimation);
                        

                        MaxMoveSpeed = 1000;
                        airDodged = true;

                    }
            }
            // While dodging (in the air)
            if (dodgeTimer >= 0.0f)
            {
                // Because dodgeTimer is clamped at zero, this test passes on every call, so each
                // call sets the 750 px/s speed toward n unless n equals blocked.
                if (n != blocked)
                {
                    velocity = new Vector2((float)(n * 750), 0.0f);
                }
            }
            // faceDir is -1 while dodging right and 1 while dodging left.
            if ((!IsOnGround && (this.Animation == dodgeAirAnimation || this.Animation == dodgeGroundAnimation) && dodgeTimer <= 0) || dodgeTimer > 0)
            {
                if (dodgeTimer > 0)
                {
                    if (velocity.X > 0)
                    {
                        faceDir = -1;
                    }
                    else
                    {
                        faceDir = 1;
                    }
                }
            }
            // When the dodge time runs out, the speed cap, gravity and faceDir go back to normal.
            dodgeTimer = MathHelper.Max(dodgeTimer - (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
            if (dodgeTimer <= 0)
            {
                MaxMoveSpeed = ConstMaxMoveSpeed;
                GravityAcceleration = ConstGravityAcceleration;
                faceDir = 0;
            }
            return velocity;
        }

        /// <summary>
        /// Ground dash: lasts a third of the ground dodge animation's length in seconds (PlayLength
        /// 600 gives 0.2 s), raises the speed cap to 2000 and turns gravity off. Movement input is
        /// ignored during it.
        /// </summary>
        protected Vector2 Dash(Vector2 velocity, GameTime gameTime)
        {
            movement = 0;
            if (this.dodgeTimer == 0)
            {
                this.dodgeTimer = 0 + (dodgeGroundAnimation.PlayLength / 3000.0f);
                PlayAnimation(dodgeGroundAnimation);
                MaxMoveSpeed = 2000;
                GravityAcceleration = 0.0f;
            }
            // The base dash is 1000 px/s to the left unless the left side is blocked; facing right
            // with the right side free flips it, so an unblocked right-facing dash gives +1000.
            if (dodgeTimer != 0 && blocked != -1)
            {
                velocity = new Vector2(-1000, 0);
            }
            if (this.right && blocked != 1)
            {
                velocity *= -1;
            }
            // Ends the dash by restoring the normal speed cap and gravity.
            this.dodgeTimer = MathHelper.Max(this.dodgeTimer - (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
            if (dodgeTimer == 0)
            {
                MaxMoveSpeed = ConstMaxMoveSpeed;
                GravityAcceleration = ConstGravityAcceleration;
            }
            return velocity;
        }

        // Method to activate assist attack
        public void AssistAttack()
        {
            // Fires both uppercut hitboxes at once, one to each side; Update moves them with her
            // while both exist.
            assistProjL = new AttackProjectile(new Vector2(this.Position.X + leftuppercut.offset.X, this.Position.Y + leftuppercut.offset.Y), level, leftuppercut.speed, leftuppercut.size, leftuppercut.angle, leftuppercut.force, leftuppercut.stunTime, leftuppercut.duration, leftuppercut.damage);
            assistProjR = new AttackProjectile(new Vector2(this.Position.X + rightuppercut.offset.X, this.Position.Y + rightuppercut.offset.Y), level, rightuppercut.speed, rightuppercut.size, rightuppercut.angle, rightuppercut.force, rightuppercut.stunTime, rightuppercut.duration, rightuppercut.damage);
        }
        // Method for aranha to be invincible.
        public void invincible()
        {
            // Invincibility lasts 50 normal frames, counted down by invinceTimer in Update.
            AranhaCue = GameMain.soundbank.GetCue("PowerupPickedUp");
            AranhaCue.Play();
            invince = true;
            invinceTimer = 50;
        }

        // Method toheal Aranha to full HP
        public void heal()
        {
            AranhaCue = GameMain.soundbank.GetCue("PowerupPickedUp");
            AranhaCue.Play();
            // Refills HP and plays the pickup sound; only this and Reset restore full HP.
            HP = maxHP;
        }

        // Method to obtain superbounce
        public void superbounce()
        {
            // A second pickup while active does nothing; the effect ends when she lands after a
            // super-bounce jump.
            if (supBounce == false)
            {
                AranhaCue = GameMain.soundbank.GetCue("PowerupPickedUp");
                AranhaCue.Play();
                supBounce = true; 
            }
        }

        // Method obtaining the dash award
        public void nightlight()
        {
            // Set on the level as well so a new instance built for the next level copies it in the
            // constructor.
            level.dashAward = true;
            dashAward = true;
            AranhaCue = GameMain.soundbank.GetCue("Whoooo-Ah-fadeout");
            AranhaCue.Play();
            AttackCue = GameMain.soundbank.GetCue("PowerupPickedUp");
            AttackCue.Play();
        }

        public void honey()
        {

        }
        // Method to calculate angles
        public float FindAngle(float x1, float x2, float y1, float y2)
        {
            // Angle from the vertical between two points, in the range 0 to π/2, with direction
            // ignored: differences of 3 and 3 give π/4. A zero Y difference with a non-zero X
            // difference gives +∞ inside Atan and so π/2; two equal points give NaN.
            float deltax = Math.Abs(x1 - x2);
            float deltay = Math.Abs(y1 - y2);
            float angle = (float)Math.Atan(deltax / deltay);
            return angle;
        }

        // A method to go to another level based on boundaries
        public void GoToLevel(Vector2 nextLevel, int opening)
        {
            // Freezes Update, stops both the first and the second controller's rumble (literal 0
            // converts to PlayerIndex.One), shows idle and stores the destination for the caller.
            readyToLeave = true;
            GamePad.SetVibration(0, 0, 0);
            GamePad.SetVibration(PlayerIndex.Two, 0, 0);
            PlayAnimation(idleAnimation);
            destinationLevel = nextLevel;
            destinationOpening = opening;
        }

        // Moves Aranha along her knockback after being hit
        public void Fly()
        {

            // One knockback step per call. X moves by force * sin(angle) in the fly direction, and
            // Y by force * cos(angle) upward plus the growing fall speed; both are truncated to
            // whole pixels. With force 10 and angle 0, she rises 10, then 9, and so on, and starts
            // falling after about 10 calls.
            PreviousPosition = this.Position;
            if (flyright)
            {
                Position = new Vector2((int)(this.Position.X + force * Math.Sin(angle)), (int)(flyforcevelocity + this.Position.Y - force * Math.Cos(angle)));

            }
            else
            {
                Position = new Vector2((int)(this.Position.X - force * Math.Sin(angle)), (int)(flyforcevelocity + this.Position.Y - force * Math.Cos(angle)));
            }

            // Once she is more than 1 px below fallheight she is put back on it and the limit
            // drops 48 px, so the descent is held to about 48 px per call.
            if (Position.Y > 1 + fallheight)
            {
                Position = new Vector2(Position.X, fallheight);
                fallheight += 48;

            }
            HandleTileCollisions();
            // Checked before the decrement, so a stuntime of 2 ends flying on the fourth call.
            if (stuntime < 0)
            {
                flying = false;
                flyforcevelocity = 0;
            }
            
            // No horizontal progress, such as when a wall stops her, reverses the fly direction
            // for the next step.
            if (PreviousPosition.X == Position.X)
            {
                if (flyright)
                {
                    flyright = false;
                }
                else
                {
                    flyright = true;
                }
            }
            stuntime--;
            // Touching ground stops both the launch and the fall speed; the fall speed then grows
            // again from 1.
            if (this.IsOnGround)
            {
                flyforcevelocity = 0;
                force = 0;
            }
            this.flyforcevelocity = this.flyforcevelocity + 1;
        }

        // Handling portal when activated
        public void Portal(Vector2 pos)
        {
            // Only sets HP to 0; the next normal frame's handleHP then runs the death path.
            HP = 0;
        }

        // Method for Aranha to collide in ghost form.
        public void HandleGhostCollisions()
        {
            // Tile range covered by her box. With tiles 64 wide, Left 130 gives tile 2 and Right
            // 170 gives ceil(2.66) - 1 = 2; the top row divides by 64.
            Rectangle bounds = BoundingRectangle;
            int leftTile = (int)Math.Floor((float)bounds.Left / Tile.Width);
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / Tile.Width)) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / 64);
            int bottomTile = (int)Math.Ceiling(((float)bounds.Bottom / Tile.Height)) - 1;
            // She counts as airborne unless a platform holds her or a tile below is found in this
            // pass.
            if (!isOnPlatform)
            {
                IsOnGround = false;
            }
            for (int y = topTile; y <= bottomTile; y++)
            {
                for (int x = leftTile; x <= rightTile; x++)
                {
                    TileCollision collision = this.Level.GetCollision(x, y);

                    if (collision == TileCollision.Impassable)
                    {
                        Rectangle tileBounds = this.Level.GetBounds(x, y);
                        Vector2 depth = bounds.GetIntersectionDepth(tileBounds);
                        if (depth != Vector2.Zero)
                        {
                            float absDepthX = Math.Abs(depth.X);
                            float absDepthY = Math.Abs(depth.Y);
                            // Each overlap is pushed out along its shallower axis. A vertical push
                            // marks ground only if her bottom on the last pass was at or above the
                            // tile top.
                            if (absDepthY < absDepthX)
                            {
                                if (previousBottom <= tileBounds.Top)
                                {
                                    this.IsOnGround = true;
                                }
                                if (collision == TileCollision.Impassable || IsOnGround)
                                {
                                    Position = new Vector2(Position.X, this.Position.Y + depth.Y);
                                    // The box is refreshed after every push so later tiles are
                                    // tested against her new position.
                                    bounds = BoundingRectangle;
                                }

                            }
                            else if (collision == TileCollision.Impassable)
                            {
                                Position = new Vector2(Position.X + depth.X, this.Position.Y);
                                bounds = BoundingRectangle;
                            }
                        }
                    }
                }
            }
            // Saved for the ground test on the next call.
            previousBottom = bounds.Bottom;
        }
    }

}
