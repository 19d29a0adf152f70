/*
 * Loads the textures the game draws through an XNA ContentManager rooted at the Content folder,
 * and exposes each one as a public field for other code to read. The constructor must run first,
 * because it creates the shared ContentManager that every batch uses. Loading is split into
 * fifteen parameterless batches, Load1 through Load15. Each batch only assigns its own fields and
 * reads none, so the batches can run in any order and a caller can spread them out. A field stays
 * null until the batch that assigns it has run. Plain images are stored as Texture2D; the rest are
 * wrapped in Animation objects, each built from a loaded texture plus a float and one or more
 * bools.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Figment1.Sprites;

    /// <summary>
    /// The class holds no logic beyond loading. Every asset field is public and writable, so
    /// readers share the objects by reference, and replacing a field from outside changes what
    /// every reader sees.
    /// </summary>
    class LoadManager
    {
        /// <summary>
        /// Static, so all LoadManager instances share one ContentManager, and each constructor call
        /// replaces it. Fields already filled by an earlier instance keep the textures they hold.
        /// ContentManager caches by asset name, so a repeated Load of the same name returns the
        /// same Texture2D instance instead of reading the file again.
        /// </summary>
        static ContentManager Content;
        /// <summary>
        /// Stored from the constructor. The load batches never use it to reach the graphics device,
        /// because the ContentManager resolves the device from the service provider it was given.
        /// </summary>
        GraphicsDeviceManager graphics;

        /// <summary>
        /// These fields, through siftConcept, are filled by Load3 together with the ending screens,
        /// and stay null until Load3 has run.
        /// </summary>
        public Texture2D buy;
        public Texture2D onlyfull;
        public Texture2D theEnd;
        public Texture2D siftYay;
        public Texture2D aranhaYay;
        /// <summary>
        /// The six Action fields are numbered by load order, not by asset name. Load3 fills Action3
        /// through Action6 from end4, end8, end9 and end10.
        /// </summary>
        public Texture2D Action1;
        public Texture2D Action2;
        public Texture2D Action3;
        public Texture2D Action4;
        public Texture2D Action5;
        public Texture2D Action6;
        public Texture2D faceConcept;
        public Texture2D aranhaConcept;
        public Texture2D siftConcept;

        public Animation SiftCast;
        public Animation AranhaCast;
        /// <summary>
        /// loadingText is the first asset Load1 assigns, so it can be used as soon as Load1
        /// returns, before any other batch has run.
        /// </summary>
        public Texture2D loadingText;
        /// <summary>
        /// ltrigger is declared among the title textures, but Load14 loads it from the Air Fluff
        /// folder, so it stays null until that late batch runs.
        /// </summary>
        public Texture2D ltrigger;
        public Texture2D logo;
        public Texture2D credits;
        public Texture2D gradient;
        public Texture2D grass;
        public Texture2D hill1;
        public Texture2D hill2;
        public Texture2D playstory;
        public Texture2D rule;
        public Texture2D title;
        public Texture2D titlebuy;
        public Texture2D titleunbuy;
        public Texture2D tree;
        public Texture2D uncredits;
        public Texture2D unplaystory;
        public Texture2D exit;
        public Texture2D unexit;
        /// <summary>
        /// Load3 builds bedRocking through sandmanTitle, while loadASprite and loadSSprite come
        /// from Load2.
        /// </summary>
        public Animation bedRocking;
        public Animation bedRockingKid;
        public Animation bellyMonster;
        public Animation teethMonster;
        public Animation toeMonster;
        public Animation aranhaTitle;
        public Animation sandmanTitle;
        public Animation loadASprite;
        public Animation loadSSprite;
        /// <summary>
        /// All of these come from Backgrounds/characterselect in Load2, as does playerchoose.
        /// onlyfull comes from the same folder but is loaded in Load3.
        /// </summary>
        public Texture2D aranhaUnselected;
        public Texture2D siftUnselected;
        public Texture2D aranhaSelected;
        public Texture2D siftSelected;
        public Texture2D oneup;
        public Texture2D twoup;
        public Texture2D cloudFront;
        public Texture2D cloudScroll;
        public Texture2D sky;
        public Texture2D pressStart;
        /// <summary>
        /// The Aranha move set is split between Load4 and Load5, and the Sandman set between Load6
        /// and Load7, so a caller that needs a whole set must run both of its batches.
        /// </summary>
        public Animation AranhaGhostMovingAnimation;
        public Animation AranhaGhostIdleAnimation;
        public Animation AranhaDeathAnimation;
        public Animation AranhaWalkAnimation;
        public Animation AranhaFallingAnimation;
        public Animation AranhaDodgeAirAnimation;
        public Animation AranhaDodgeGroundAnimation;
        public Animation AranhaGrabAnimation;
        public Animation AranhaDbljumpAnimation;
        public Animation AranhaAirComboAnimation1;
        public Animation AranhaAirComboAnimation2;
        public Animation AranhaAirComboAnimation3;
        public Animation AranhaAirComboAnimation4;
        public Animation AranhaAirAtkUpAnimation;
        public Animation AranhaAirAtkFwdAnimation;
        public Animation AranhaAirAtkDwnAnimation;
        public Animation AranhaHurtAnimation;
        public Animation AranhaKickAnimation;
        public Animation AranhaPunchAnimation1;
        public Animation AranhaPunchAnimation2;
        public Animation AranhaPunchFwdAnimation;
        public Animation AranhaPunchUpAnimation;
        public Animation AranhaPunchDwnAnimation;
        public Animation AranhaPunchAnimation3;
        public Animation AranhaPunchAnimation4;
        public Animation AranhaIdleAnimation;
        public Animation AranhaRunAnimation;
        public Animation AranhaJumpAnimation;
        public Animation AranhaCelebrateAnimation;
        public Animation AranhaLandingAnimation;
        public Animation AranhaGhostProjAnim;
        public Animation SandmanGhostMovingAnimation;
        public Animation SandmanGhostIdleAnimation;
        public Animation SandmanDashAnimation;
        public Animation SandmanWalkAnimation;
        public Animation SandmanFallingAnimation;
        public Animation SandmanDbljumpAnimation;
        public Animation SandmanJumpkickAnimation2;
        public Animation SandmanJumpkickAnimation;
        public Animation SandmanKickAnimation;
        public Animation SandmanPunchAnimation;
        public Animation SandmanPunchAnimation2;
        public Animation SandmanPunchAnimation3;
        public Animation SandmanPunchAnimation4;
        public Animation SandmanIdleAnimation;
        public Animation SandmanRunAnimation;
        public Animation SandmanJumpAnimation;
        public Animation SandmanCelebrateAnimation;
        public Animation SandmanDieAnimation;
        public Animation SandmanUppercutAnimation;
        public Animation SandmanLandingAnimation;
        public Animation SandmanAirSpikeAnimation;
        public Animation SandmanProjAnim;
        public Animation SandmanProjDest;
        public Animation SandmanGhostProjAnim;
        public Animation SandmanHurtAnimation;
        /// <summary>
        /// Dog, Bully, bats and boss assets come from Load8. Wasp, DFly and Charger assets,
        /// including ChargerDust, come from Load9.
        /// </summary>
        public Animation DogRunAnimation;
        public Animation DogWalkAnimation;
        public Animation DogAttackAnimation;
        public Animation DogIdleAnimation;
        public Animation DogHurtAnimation;
        public Animation ChargerRunAnimation;
        public Animation ChargerDazeAnimation;
        public Animation ChargerStandAnimation;
        public Animation ChargerHurtAnimation;
        public Texture2D ChargerDust;
        public Animation BullyHurtAnimation;
        public Animation BullyIdleAnimation;
        public Animation BullySwingAnimation;
        public Animation BullyProjAnimAnimation;
        public Animation BullyProjDieAnimation;
        public Animation BullyHatIdleAnimation;
        public Animation BullySpawnAnimation;
        public Animation BullyDespawnAnimation;
        public Texture2D bats;
        public Animation WaspHurtAnimation;
        public Animation WaspIdleAnimation;
        public Animation WaspShootAnimation;
        public Animation WaspCreditAnimation;
        public Animation WaspProjAnimAnimation;
        public Animation WaspProjDieAnimation;
        public Animation DFlyAttackAnimation;
        public Animation DFlyHurtAnimation;
        public Animation DFlyIdleAnimation;
        public Animation bossAngryAnimation;
        public Animation bossDazeAnimation;
        public Animation bossIdleAnimation;
        /// <summary>
        /// offSwitch and onSwitch wrap the same CheckPoint textures that Load14 wraps again as
        /// checkPointOff and checkPointOn. Because of the ContentManager cache, both pairs share
        /// the textures but are separate Animation objects.
        /// </summary>
        public Animation offSwitch;
        public Animation onSwitch;
        public Animation toeForm;
        public Animation toeJump;
        public Animation kidBlink;
        public Animation kidStill;
        /// <summary>
        /// The lamp circuit, the two bulb images and the two button animations all come from
        /// Sprites/lamp in Load8.
        /// </summary>
        public Texture2D circuit;
        public Texture2D onlightbulb;
        public Texture2D offlightbulb;
        public Animation pushedButton;
        public Animation unpushedButton;
        /// <summary>
        /// Both hand animations and handwheel are loaded in Load10 from Sprites/Hazard.
        /// </summary>
        public Animation HandPitAnimation;
        public Animation HandPitUpsideDown;
        /// <summary>
        /// Wall fluff, wall fluff designs, the down arrow and the three trapdoor textures are all
        /// assigned in Load14.
        /// </summary>
        public Texture2D wallfluff1;
        public Texture2D wallfluff2;
        public Texture2D wallfluff3;
        public Texture2D wallfluff4;
        public Texture2D wallfluffdesign1;
        public Texture2D wallfluffdesign2;
        public Texture2D wallfluffdesign3;
        public Texture2D wallfluffdesign4;
        public Texture2D downarrow;
        public Texture2D trapdoor1;
        public Texture2D trapdoor2;
        public Texture2D trapdoor3;

        /// <summary>
        /// Load14 loads this scenery, together with drawingCaution and drawingDoor from the Air
        /// Fluff folder. largetreefilm is the only Animation among them.
        /// </summary>
        public Texture2D books1, bushes, bushes2, castle, clock, eyeflower;
        public Animation largetreefilm;
        public Texture2D moonflower, starflower, tree1, treeeye, treeeyesmall, treesmall, pillow1, pillow2;
        public Texture2D treelarge, drawingCaution, drawingDoor;

        public Texture2D handwheel;
        public Animation rain;

        /// <summary>
        /// Power-up, toy and parallax layer textures come from Load10. movingPlatform is declared
        /// with the layers but is loaded in Load11.
        /// </summary>
        public Texture2D Bed, BedAnimation, Blanket, MilkAndCookies, NightLight, BullyToy, DogToy, DFlyToy, WaspToy, ChargerToy;
        public Texture2D layer0, layer1, layer2, layer3, movingPlatform;
        /// <summary>
        /// Load11 fills the 22 BlockA fields, numbered 0 to 21, and Load12 fills the 22 BlockB
        /// fields. Each field maps to the asset with the same name under Tiles.
        /// </summary>
        public Texture2D BlockA0, BlockA1, BlockA2, BlockA3, BlockA4, BlockA5, BlockA6, BlockA7, BlockA8, BlockA9, BlockA10, BlockA11, BlockA12, BlockA13, BlockA14, BlockA15, BlockA16, BlockA17, BlockA18, BlockA19, BlockA20, BlockA21;
        public Texture2D BlockB0, BlockB1, BlockB2, BlockB3, BlockB4, BlockB5, BlockB6, BlockB7, BlockB8, BlockB9, BlockB10, BlockB11, BlockB12, BlockB13, BlockB14, BlockB15, BlockB16, BlockB17, BlockB18, BlockB19, BlockB20, BlockB21;
        public Texture2D Onetileshelf;
        /// <summary>
        /// All thirteen emotion animations are built in Load13.
        /// </summary>
        public Animation angry;
        public Animation bored;
        public Animation exclamation;
        public Animation happy;
        public Animation lust;
        public Animation mad;
        public Animation no;
        public Animation poofin;
        public Animation poofout;
        public Animation question;
        public Animation sad;
        public Animation surprised;
        public Animation yes;
        /// <summary>
        /// Load14 builds the checkpoints and doors, and Load15 builds inPortal and outPortal.
        /// </summary>
        public Animation checkPointOn, checkPointOff, DoorClose, DoorOpen, bouncer1f, bouncer4f, inPortal, frontPortal, outPortal;

        /// <summary>
        /// The HUD textures load early, in Load1, while the six pause-screen textures load in
        /// Load3.
        /// </summary>
        public Texture2D deathImage, aranhahealthbg, sandmanhealthbg, healthbar, aranhaAssistIcon, sandmanAssistIcon;
        public Texture2D pauseController, pauseFigment, pauseGame, pauseGradient, pauseMenu, pausePause;

        /// <summary>
        /// playerchoose loads in Load2, open1 and open2 in Load1, and all 16 particle textures on
        /// the next line in Load15.
        /// </summary>
        public Texture2D playerchoose;
        public Texture2D blackStar, combatDust, darkEnemyFroth, combatSpike, dashDust, fourPoint, ghostDust, glowDust, goldStar, landing, particleDust, brickParticle, chaseDust, spikeDust, projBreak, smashDust;
        public Texture2D open1, open2;

        /// <summary>
        /// Creates the shared ContentManager with "Content" as its root folder, so each asset name
        /// passed to Load below is a path relative to that folder, given without an extension.
        /// Nothing is loaded here; assets arrive only when a LoadN method is called.
        /// </summary>
        public LoadManager(IServiceProvider serviceProvider, GraphicsDeviceManager graph)
        {
            Content = new ContentManager(serviceProvider, "Content");
            graphics = graph;
        }

        /// <summary>
        /// Loads the loading-screen text first, then the title menu images, the two opening images
        /// and the HUD. If an asset is missing, ContentManager.Load throws and the batch stops at
        /// that line. Fields assigned before it stay set and those after it stay null; the same
        /// holds for every batch below.
        /// </summary>
        public void Load1()
        {
            loadingText = Content.Load<Texture2D>("Backgrounds/LoadingText");

            logo            = Content.Load<Texture2D>("Backgrounds/logo");
            // Most title menu entries come in pairs, with and without an "un" prefix (credits and
            // uncredits, playstory and unplaystory, exit and unexit). The buy pair sits under the
            // title names titlebuy and titleunbuy.
            uncredits       = Content.Load<Texture2D>("Backgrounds/title/uncredits");
            unplaystory     = Content.Load<Texture2D>("Backgrounds/title/unplaystory");
            credits         = Content.Load<Texture2D>("Backgrounds/title/credits");
            playstory       = Content.Load<Texture2D>("Backgrounds/title/playstory");
            exit            = Content.Load<Texture2D>("Backgrounds/title/exit");
            unexit          = Content.Load<Texture2D>("Backgrounds/title/unexit");
            titlebuy       = Content.Load<Texture2D>("Backgrounds/title/buy");
            titleunbuy     = Content.Load<Texture2D>("Backgrounds/title/unbuy");
            open1           = Content.Load<Texture2D>("Backgrounds/Opening/1");
            open2           = Content.Load<Texture2D>("Backgrounds/Opening/2");

            deathImage       = Content.Load<Texture2D>("hud/deathImage");
            aranhahealthbg   = Content.Load<Texture2D>("hud/aranhaHP");
            sandmanhealthbg  = Content.Load<Texture2D>("hud/siftHP");
            healthbar        = Content.Load<Texture2D>("hud/greenbar");
            aranhaAssistIcon = Content.Load<Texture2D>("hud/spidercounter");
            sandmanAssistIcon= Content.Load<Texture2D>("hud/sandcounter");
            
        }

        /// <summary>
        /// Loads the title backdrop layers and the character-select screen. loadASprite and
        /// loadSSprite wrap the same Walk textures that Load4 and Load6 use for the walk fields.
        /// Thanks to the name cache, whichever call comes first reads the file and the later one
        /// gets that texture, while each field still gets its own Animation object.
        /// </summary>
        public void Load2()
        {
            gradient = Content.Load<Texture2D>("Backgrounds/title/gradient");
            grass = Content.Load<Texture2D>("Backgrounds/title/grass");
            hill1 = Content.Load<Texture2D>("Backgrounds/title/hill1");
            hill2 = Content.Load<Texture2D>("Backgrounds/title/hill2");
            rule = Content.Load<Texture2D>("Backgrounds/title/rule");
            title = Content.Load<Texture2D>("Backgrounds/title/titleText");
            tree = Content.Load<Texture2D>("Backgrounds/title/trees");
            
            // Both pass 0.1f and true, the same values Load4 and Load6 pass when they build the
            // walk fields from these textures.
            loadASprite     = new Animation( Content.Load<Texture2D>("Sprites/Aranha/Walk"), 0.1f, true);
            loadSSprite     = new Animation( Content.Load<Texture2D>("Sprites/Sandman/Walk"), 0.1f, true);
            aranhaSelected  = Content.Load<Texture2D>("Backgrounds/characterselect/AranhaSelected");
            aranhaUnselected= Content.Load<Texture2D>("Backgrounds/characterselect/AranhaUnSelected");
            siftSelected    = Content.Load<Texture2D>("Backgrounds/characterselect/SiftSelected");
            siftUnselected  = Content.Load<Texture2D>("Backgrounds/characterselect/SiftUnSelected");
            oneup           = Content.Load<Texture2D>("Backgrounds/characterselect/1p");
            twoup           = Content.Load<Texture2D>("Backgrounds/characterselect/2p");
            pressStart      = Content.Load<Texture2D>("Backgrounds/characterselect/PushStart");
            cloudFront      = Content.Load<Texture2D>("Backgrounds/characterselect/Cloudfront");
            cloudScroll     = Content.Load<Texture2D>("Backgrounds/characterselect/CloudScroll");
            sky             = Content.Load<Texture2D>("Backgrounds/characterselect/SkyBack");

            playerchoose    = Content.Load<Texture2D>("Backgrounds/characterselect/Choose");
        }

        /// <summary>
        /// Loads the title animations, the pause screen, the buy and trial prompts, the ending
        /// images, the concept art and the two cast animations.
        /// </summary>
        public void Load3()
        {
            // .090f and 0.090f are the same float. The title animations in this batch pass either
            // 0.090f or 0.070f, and all pass true.
            bedRocking = new Animation(Content.Load<Texture2D>("Backgrounds/title/bedrocking"),.090f,true);
            bedRockingKid = new Animation(Content.Load<Texture2D>("Backgrounds/title/bedrockingkid"), 0.090f, true);

            bellyMonster= new Animation(Content.Load<Texture2D>("Backgrounds/title/BellyAnimation"), 0.070f,true);
            teethMonster= new Animation(Content.Load<Texture2D>("Backgrounds/title/TeethAnimation"), 0.070f,true);
            toeMonster  = new Animation(Content.Load<Texture2D>("Backgrounds/title/ToesAnimation"),  0.070f,true);

            aranhaTitle = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Run"), 0.090f,true);
            sandmanTitle= new Animation(Content.Load<Texture2D>("Sprites/Sandman/Run"),0.090f,true);

            pauseController = Content.Load<Texture2D>("Backgrounds/Pause/PauseController");
            pauseFigment = Content.Load<Texture2D>("Backgrounds/Pause/PauseFigment");
            pauseGame = Content.Load<Texture2D>("Backgrounds/Pause/PauseGame");
            pauseGradient = Content.Load<Texture2D>("Backgrounds/Pause/PauseGradient");
            pauseMenu = Content.Load<Texture2D>("Backgrounds/Pause/PauseMenu");
            pausePause = Content.Load<Texture2D>("Backgrounds/Pause/PausePause");
            

            buy         = Content.Load<Texture2D>("Backgrounds/Buy");
            onlyfull    = Content.Load<Texture2D>("Backgrounds/characterselect/ChooseTrial");

            theEnd      = Content.Load<Texture2D>("ending/theend");
            siftYay     = Content.Load<Texture2D>("ending/sandassist");
            aranhaYay   = Content.Load<Texture2D>("ending/aranhaassist");
            Action1     = Content.Load<Texture2D>("ending/end1");
            Action2     = Content.Load<Texture2D>("ending/end2");
            Action3     = Content.Load<Texture2D>("ending/end4");
            Action4     = Content.Load<Texture2D>("ending/end8");
            Action5     = Content.Load<Texture2D>("ending/end9");
            Action6     = Content.Load<Texture2D>("ending/end10");

            faceConcept = Content.Load<Texture2D>("ending/facesConceptart");
            aranhaConcept = Content.Load<Texture2D>("ending/aranhaconcept");
            siftConcept = Content.Load<Texture2D>("ending/siftconcept");

            // SiftCast is built from the ACast strip in the Aranha folder and AranhaCast from the
            // SCast strip in the Sandman folder. Callers pick by field, so these paths decide what
            // each field draws.
            SiftCast    = new Animation(Content.Load<Texture2D>("Sprites/Aranha/ACast"),      .100f, true);
            AranhaCast  = new Animation(Content.Load<Texture2D>("Sprites/Sandman/SCast"),     .100f, true);
        }

        /// <summary>
        /// Loads the first half of Aranha's set: ghost, death, walk, falling, both dodges, double
        /// jump, the four-part air combo and the up attack. The combo and up-attack entries use the
        /// four-argument Animation constructor with 0.03f, false and true, the same form Load5 uses
        /// for the ground attacks.
        /// </summary>
        public void Load4()
        {
            AranhaGhostMovingAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/AranhaGhostMoving"), 0.1f, true);
            AranhaGhostIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/AranhaGhostIdle"), 0.1f, true);

            AranhaDeathAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Death"), 0.1f, false);
            AranhaWalkAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Walk"), 0.1f, true);
            AranhaFallingAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Falling"), 0.1f, true);

            AranhaDodgeAirAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/DodgeA"), 0.1f, false);
            AranhaDodgeGroundAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/DodgeG"), 0.1f, false);
            AranhaDbljumpAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/DblJump"), 0.05f, false);

            AranhaAirComboAnimation1 = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Airattack1"), 0.03f, false, true);
            AranhaAirComboAnimation2 = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Airattack2"), 0.03f, false, true);
            AranhaAirComboAnimation3 = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Airattack3"), 0.03f, false, true);
            AranhaAirComboAnimation4 = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Airattack4"), 0.03f, false, true);
            AranhaAirAtkUpAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/AComboUp"), 0.03f, false, true);

        }

        /// <summary>
        /// Loads the second half of Aranha's set. Idle passes 0.3f, three times the 0.1f passed for
        /// Run and Hurt, and Landing passes 0.04f. These values go to Animation unchanged.
        /// </summary>
        public void Load5()
        {
            AranhaAirAtkFwdAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/AComboFor"), 0.03f, false, true);
            AranhaAirAtkDwnAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/AComboDown"), 0.03f, false, true);
            AranhaHurtAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Hurt"), 0.1f, true);
            AranhaPunchAnimation1 = new Animation(Content.Load<Texture2D>("Sprites/Aranha/GAttk1"), 0.03f, false, true);
            AranhaPunchAnimation2 = new Animation(Content.Load<Texture2D>("Sprites/Aranha/GAttk2"), 0.03f, false, true);
            AranhaPunchFwdAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/GComboFor"), 0.03f, false, true);
            AranhaPunchUpAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/GComboUp"), 0.03f, false, true);
            AranhaPunchAnimation3 = new Animation(Content.Load<Texture2D>("Sprites/Aranha/GAttk3"), 0.03f, false, true);
            AranhaIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Idle"), 0.3f, true);
            AranhaRunAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Run"), 0.1f, true);
            AranhaJumpAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Jump"), 0.05f, false);
            AranhaLandingAnimation = new Animation(Content.Load<Texture2D>("Sprites/Aranha/Land"), 0.04f, false);
            AranhaGhostProjAnim = new Animation(Content.Load<Texture2D>("Sprites/Aranha/GhostShotA"), 0.1f, true);
        }

        /// <summary>
        /// Loads the first half of Sandman's set. The attack strips pass .06f or 0.05f followed by
        /// false and true. The dash uses the three-argument form with 0.075f and false.
        /// </summary>
        public void Load6()
        {
            SandmanGhostMovingAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/SandmanGhostMoving"), 0.1f, true);
            SandmanGhostIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/SandmanGhostIdle"), 0.1f, true);

            SandmanDashAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Dash"), 0.075f, false);
            SandmanWalkAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Walk"), 0.1f, true);
            SandmanFallingAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Falling"), 0.1f, true);
            SandmanJumpkickAnimation2 = new Animation(Content.Load<Texture2D>("Sprites/Sandman/JumpKick2"), 0.05f, false, true);
            SandmanJumpkickAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/JumpKick"), .06f, false, true);
            SandmanKickAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Kick"), .06f, false, true);
            SandmanPunchAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Punch"), .06f, false, true);
            SandmanPunchAnimation2 = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Punch2"), .06f, false, true);
        }

        /// <summary>
        /// Loads the second half of Sandman's set. Punch4 passes 0.055f where Punch3 passes 0.06f,
        /// and Idle passes 0.3f, matching Aranha's idle.
        /// </summary>
        public void Load7()
        {
            SandmanPunchAnimation3 = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Punch3"), 0.06f, false, true);
            SandmanPunchAnimation4 = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Punch4"), 0.055f, false, true);
            SandmanIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Idle"), 0.3f, true);
            SandmanRunAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Run"), 0.1f, true);
            SandmanJumpAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Jump"), 0.05f, false);
            SandmanDieAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Death"), 0.1f, false);
            SandmanUppercutAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Uppercut"), .06f, false, true);
            SandmanLandingAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Land"), 0.05f, false);
            SandmanAirSpikeAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Spikeshot"), 0.06f, false, true);
            SandmanProjAnim = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Sandblast"), 0.1f, true);
            // SandmanProjDest and SandmanProjAnim load the same Sandblast texture with identical
            // arguments, so they share one cached Texture2D but are two separate Animation
            // objects.
            SandmanProjDest = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Sandblast"), 0.1f, true);
            SandmanGhostProjAnim = new Animation(Content.Load<Texture2D>("Sprites/Sandman/GhostShotS"), 0.1f, true);
            SandmanHurtAnimation = new Animation(Content.Load<Texture2D>("Sprites/Sandman/Hurt"), 0.1f, true);
        }

        /// <summary>
        /// Loads the Dog, Bully and boss animations, the checkpoint switches, the toe and kid
        /// animations, and the lamp pieces. Only kidBlink passes 0.5f; the rest pass 0.1f, 0.15f,
        /// 0.05f or 0.01f.
        /// </summary>
        public void Load8()
        {
            DogRunAnimation = new Animation(Content.Load<Texture2D>("Sprites/Dog/Run"), 0.1f, true);
            DogWalkAnimation = new Animation(Content.Load<Texture2D>("Sprites/Dog/Walk"), 0.1f, true);
            DogAttackAnimation = new Animation(Content.Load<Texture2D>("Sprites/Dog/Attack"), 0.1f, true);
            DogIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Dog/Idle"), 0.15f, true);
            DogHurtAnimation = new Animation(Content.Load<Texture2D>("Sprites/Dog/Hurt"), 0.15f, true);
            
            BullyHurtAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/Hurt"), 0.15f, true);
            BullyIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/Idle"), 0.15f, true);
            BullySwingAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/Swing"), 0.05f, false);
            // BullyProjAnimAnimation and BullyProjDieAnimation both wrap the projdie texture with
            // 0.01f and true, so they share the cached texture. BullyHatIdleAnimation passes the
            // same 0.01f.
            BullyProjAnimAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/projdie"), 0.01f, true);
            BullyProjDieAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/projdie"), 0.01f, true);
            BullyHatIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/stillhatbully"), 0.01f, true);
            BullySpawnAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/bullyspawn"), 0.1f, false);
            BullyDespawnAnimation = new Animation(Content.Load<Texture2D>("Sprites/Bully/BullyDespawn"), 0.1f, false);
            bats = Content.Load<Texture2D>("Sprites/Bully/batspawnstill");

            bossAngryAnimation = new Animation(Content.Load<Texture2D>("Sprites/Boss/bossangry"), 0.1f, true);
            bossDazeAnimation = new Animation(Content.Load<Texture2D>("Sprites/Boss/bossdaze"), 0.1f, true);
            bossIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Boss/bossidle"), 0.1f, true);

            offSwitch = new Animation(Content.Load<Texture2D>("Sprites/Other/CheckPointOff"), 0.1f, true);
            onSwitch = new Animation(Content.Load<Texture2D>("Sprites/Other/CheckPointOn"), 0.1f, true);
            
            toeForm = new Animation(Content.Load<Texture2D>("Sprites/Boss/toesform"), 0.1f, false);
            toeJump = new Animation(Content.Load<Texture2D>("Sprites/Boss/toesjump"), 0.1f, false);

            kidBlink = new Animation(Content.Load<Texture2D>("Sprites/Boss/spillkidblink"), 0.5f, true);
            kidStill = new Animation(Content.Load<Texture2D>("Sprites/Boss/spillkidstill"), 0.1f, true);

            circuit = Content.Load<Texture2D>("Sprites/lamp/circuit");
            onlightbulb = Content.Load<Texture2D>("Sprites/lamp/lightbulbon");
            offlightbulb = Content.Load<Texture2D>("Sprites/lamp/lightbulboff");
            pushedButton = new Animation(Content.Load<Texture2D>("Sprites/lamp/pushedbutton"), 0.15f, true);
            unpushedButton = new Animation(Content.Load<Texture2D>("Sprites/lamp/unpushedbutton"), 0.15f, true);

            
        }

        /// <summary>
        /// Loads the Wasp, DFly and Charger assets. WaspCreditAnimation wraps the same Shoot
        /// texture as WaspShootAnimation but passes true instead of false as its third argument.
        /// DFlyAttackAnimation and DFlyIdleAnimation both wrap the DFly idle texture with the same
        /// arguments.
        /// </summary>
        public void Load9()
        {

            WaspHurtAnimation = new Animation(Content.Load<Texture2D>("Sprites/Wasp/Hurt"), 0.15f, true);
            WaspIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Wasp/Idle"), 0.15f, true);
            WaspShootAnimation = new Animation(Content.Load<Texture2D>("Sprites/Wasp/Shoot"), 0.1f, false);
            WaspCreditAnimation = new Animation(Content.Load<Texture2D>("Sprites/Wasp/Shoot"), 0.1f, true);
            WaspProjAnimAnimation = new Animation(Content.Load<Texture2D>("Sprites/Wasp/proj"), 0.1f, true);
            WaspProjDieAnimation = new Animation(Content.Load<Texture2D>("Sprites/Wasp/projdie"), 0.1f, true);

            DFlyAttackAnimation = new Animation(Content.Load<Texture2D>("Sprites/DFly/idle"), 0.1f, true);
            DFlyHurtAnimation = new Animation(Content.Load<Texture2D>("Sprites/DFly/Hurt"), 0.15f, true);
            DFlyIdleAnimation = new Animation(Content.Load<Texture2D>("Sprites/DFly/idle"), 0.1f, true);

            ChargerRunAnimation = new Animation(Content.Load<Texture2D>("Sprites/Charger/run"), 0.1f, true);
            ChargerStandAnimation = new Animation(Content.Load<Texture2D>("Sprites/Charger/stand"), 0.1f, true);
            ChargerDazeAnimation = new Animation(Content.Load<Texture2D>("Sprites/Charger/daze"), 0.15f, true);
            ChargerHurtAnimation = new Animation(Content.Load<Texture2D>("Sprites/Charger/hurt"), 0.15f, true);
            ChargerDust = Content.Load<Texture2D>("Sprites/Charger/dust");
        }

        /// <summary>
        /// Loads the hazards, power-ups, toys and the four parallax layers, Layer0_0 through
        /// Layer3_0.
        /// </summary>
        public void Load10()
        {
            HandPitAnimation = new Animation(Content.Load<Texture2D>("Sprites/Hazard/HandPit"), 0.1f, true);
            // The only five-argument Animation calls in this class are here. HandPitUpsideDown
            // passes false, true after the third argument, and rain passes false, false. What
            // those extra bools do is decided inside Animation.
            HandPitUpsideDown = new Animation(Content.Load<Texture2D>("Sprites/Hazard/topspike"), 0.1f, true, false, true);
            handwheel = Content.Load<Texture2D>("Sprites/Hazard/wheelhazard");
            rain = new Animation(Content.Load<Texture2D>("Sprites/Hazard/rainstrip"), 0.1f, true, false, false);

            Bed             = Content.Load<Texture2D>("Sprites/powerups/bed");
            BedAnimation    = Content.Load<Texture2D>("Sprites/powerups/bedanimate");
            Blanket         = Content.Load<Texture2D>("Sprites/powerups/blanket");
            MilkAndCookies  = Content.Load<Texture2D>("Sprites/powerups/milkandcookies");
            NightLight      = Content.Load<Texture2D>("Sprites/powerups/chargerdashpowerup");
            
            BullyToy        = Content.Load<Texture2D>("Sprites/Toys/bullytoy");
            DogToy          = Content.Load<Texture2D>("Sprites/Toys/dogtoy");
            DFlyToy         = Content.Load<Texture2D>("Sprites/Toys/dflytoy");
            WaspToy         = Content.Load<Texture2D>("Sprites/Toys/wasptoy");
            ChargerToy      = Content.Load<Texture2D>("Sprites/Toys/chargertoy");

            layer0 = Content.Load<Texture2D>("Backgrounds/Layer0_0");
            layer1 = Content.Load<Texture2D>("Backgrounds/Layer1_0");
            layer2 = Content.Load<Texture2D>("Backgrounds/Layer2_0");
            layer3 = Content.Load<Texture2D>("Backgrounds/Layer3_0");
        }

        /// <summary>
        /// Loads the moving platform, the one-tile shelf and BlockA0 through BlockA21, 24 textures
        /// in all.
        /// </summary>
        public void Load11()
        {
            movingPlatform = Content.Load<Texture2D>("Tiles/Moving");
            Onetileshelf = Content.Load<Texture2D>("Tiles/Onetileshelf");
            BlockA0 = Content.Load<Texture2D>("Tiles/BlockA0");
            BlockA1 = Content.Load<Texture2D>("Tiles/BlockA1");
            BlockA2 = Content.Load<Texture2D>("Tiles/BlockA2");
            BlockA3 = Content.Load<Texture2D>("Tiles/BlockA3");
            BlockA4 = Content.Load<Texture2D>("Tiles/BlockA4");
            BlockA5 = Content.Load<Texture2D>("Tiles/BlockA5");
            BlockA6 = Content.Load<Texture2D>("Tiles/BlockA6");
            BlockA7 = Content.Load<Texture2D>("Tiles/BlockA7");
            BlockA8 = Content.Load<Texture2D>("Tiles/BlockA8");
            BlockA9 = Content.Load<Texture2D>("Tiles/BlockA9");
            BlockA10 = Content.Load<Texture2D>("Tiles/BlockA10");
            BlockA11 = Content.Load<Texture2D>("Tiles/BlockA11");
            BlockA12 = Content.Load<Texture2D>("Tiles/BlockA12");
            BlockA13 = Content.Load<Texture2D>("Tiles/BlockA13");
            BlockA14 = Content.Load<Texture2D>("Tiles/BlockA14");
            BlockA15 = Content.Load<Texture2D>("Tiles/BlockA15");
            BlockA16 = Content.Load<Texture2D>("Tiles/BlockA16");
            BlockA17 = Content.Load<Texture2D>("Tiles/BlockA17");
            BlockA18 = Content.Load<Texture2D>("Tiles/BlockA18");
            BlockA19 = Content.Load<Texture2D>("Tiles/BlockA19");
            BlockA20 = Content.Load<Texture2D>("Tiles/BlockA20");
            BlockA21 = Content.Load<Texture2D>("Tiles/BlockA21");

        }

        /// <summary>
        /// Loads BlockB0 through BlockB21, 22 textures, using the same 0 to 21 numbering as the
        /// BlockA set in Load11.
        /// </summary>
        public void Load12()
        {
            BlockB0 = Content.Load<Texture2D>("Tiles/BlockB0");
            BlockB1 = Content.Load<Texture2D>("Tiles/BlockB1");
            BlockB2 = Content.Load<Texture2D>("Tiles/BlockB2");
            BlockB3 = Content.Load<Texture2D>("Tiles/BlockB3");
            BlockB4 = Content.Load<Texture2D>("Tiles/BlockB4");
            BlockB5 = Content.Load<Texture2D>("Tiles/BlockB5");
            BlockB6 = Content.Load<Texture2D>("Tiles/BlockB6");
            BlockB7 = Content.Load<Texture2D>("Tiles/BlockB7");
            BlockB8 = Content.Load<Texture2D>("Tiles/BlockB8");
            BlockB9 = Content.Load<Texture2D>("Tiles/BlockB9");
            BlockB10 = Content.Load<Texture2D>("Tiles/BlockB10");
            BlockB11 = Content.Load<Texture2D>("Tiles/BlockB11");
            BlockB12 = Content.Load<Texture2D>("Tiles/BlockB12");
            BlockB13 = Content.Load<Texture2D>("Tiles/BlockB13");
            BlockB14 = Content.Load<Texture2D>("Tiles/BlockB14");
            BlockB15 = Content.Load<Texture2D>("Tiles/BlockB15");
            BlockB16 = Content.Load<Texture2D>("Tiles/BlockB16");
            BlockB17 = Content.Load<Texture2D>("Tiles/BlockB17");
            BlockB18 = Content.Load<Texture2D>("Tiles/BlockB18");
            BlockB19 = Content.Load<Texture2D>("Tiles/BlockB19");
            BlockB20 = Content.Load<Texture2D>("Tiles/BlockB20");
            BlockB21 = Content.Load<Texture2D>("Tiles/BlockB21");
        }

        /// <summary>
        /// Loads thirteen emotion animations, all passing true. Eleven pass .150f; poofin and
        /// poofout pass .050f, a third of that.
        /// </summary>
        public void Load13()
        {

            angry = new Animation(Content.Load<Texture2D>("Emotions/angry"), .150f, true);
            bored = new Animation(Content.Load<Texture2D>("Emotions/bored"), .150f, true);
            exclamation = new Animation(Content.Load<Texture2D>("Emotions/exclamation"), .150f, true);
            happy = new Animation(Content.Load<Texture2D>("Emotions/happy"), .150f, true);
            lust = new Animation(Content.Load<Texture2D>("Emotions/lust"), .150f, true);
            mad = new Animation(Content.Load<Texture2D>("Emotions/mad"), .150f, true);
            no = new Animation(Content.Load<Texture2D>("Emotions/no"), .150f, true);
            poofin = new Animation(Content.Load<Texture2D>("Emotions/poofin"), .050f, true);
            poofout = new Animation(Content.Load<Texture2D>("Emotions/poofout"), .050f, true);
            question = new Animation(Content.Load<Texture2D>("Emotions/question"), .150f,  true);
            sad = new Animation(Content.Load<Texture2D>("Emotions/sad"), .150f, true);
            surprised = new Animation(Content.Load<Texture2D>("Emotions/surprised"), .150f, true);
            yes = new Animation(Content.Load<Texture2D>("Emotions/yes"), .150f, true);
        }

        /// <summary>
        /// The largest batch: checkpoints, doors, the trigger prompt, wall fluff and its designs,
        /// trapdoors, the down arrow, two drawings and the Fluff scenery. checkPointOn and
        /// checkPointOff reuse the textures that Load8 loaded for onSwitch and offSwitch, but pass
        /// .150f where Load8 passed 0.1f.
        /// </summary>
        public void Load14()
        {
            checkPointOn = new Animation(Content.Load<Texture2D>("Sprites/Other/CheckPointOn"), .150f, true);
            checkPointOff = new Animation(Content.Load<Texture2D>("Sprites/Other/CheckPointOff"), .150f, true);
            DoorClose = new Animation(Content.Load<Texture2D>("Sprites/Door/Close"), .150f, true);
            DoorOpen = new Animation(Content.Load<Texture2D>("Sprites/Door/Open"), .150f, true);

            ltrigger = Content.Load<Texture2D>("Sprites/Air Fluff/ltrigger");

            wallfluff1 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluff1");
            wallfluff2 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluff2");
            wallfluff3 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluff3");
            wallfluff4 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluff4");

            trapdoor1 = Content.Load<Texture2D>("Sprites/Door/trapdoor1");
            trapdoor2 = Content.Load<Texture2D>("Sprites/Door/trapdoor2");
            trapdoor3 = Content.Load<Texture2D>("Sprites/Door/trapdoor3");

            downarrow = Content.Load<Texture2D>("Sprites/Air Fluff/downarrow");

            wallfluffdesign1 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluffdesign1");
            wallfluffdesign2 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluffdesign2");
            wallfluffdesign3 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluffdesign3");
            wallfluffdesign4 = Content.Load<Texture2D>("Sprites/Air Fluff/wallfluffdesign4");
            drawingDoor = Content.Load<Texture2D>("Sprites/Air Fluff/drawingDoor");
            drawingCaution = Content.Load<Texture2D>("Sprites/Air Fluff/drawingCaution");
            
            books1 = Content.Load<Texture2D>("Sprites/Fluff/books1");
            bushes = Content.Load<Texture2D>("Sprites/Fluff/bushes");
            bushes2 = Content.Load<Texture2D>("Sprites/Fluff/bushes2");
            castle = Content.Load<Texture2D>("Sprites/Fluff/castle");
            clock = Content.Load<Texture2D>("Sprites/Fluff/clock");
            eyeflower = Content.Load<Texture2D>("Sprites/Fluff/eyeflower");
            largetreefilm = new Animation(Content.Load<Texture2D>("Sprites/Fluff/largetreefilm"), .150f, true);
            moonflower = Content.Load<Texture2D>("Sprites/Fluff/moonflower");
            starflower = Content.Load<Texture2D>("Sprites/Fluff/starflower");
            tree1 = Content.Load<Texture2D>("Sprites/Fluff/tree1");
            treeeye = Content.Load<Texture2D>("Sprites/Fluff/treeeye");
            treeeyesmall = Content.Load<Texture2D>("Sprites/Fluff/treeeyesmall");
            treesmall = Content.Load<Texture2D>("Sprites/Fluff/treesmall");
            treelarge = Content.Load<Texture2D>("Sprites/Fluff/treelarge");
            pillow1 = Content.Load<Texture2D>("Sprites/fluff/Pillow2Rectangle");
            pillow2 = Content.Load<Texture2D>("Sprites/fluff/Pillow3Rectangle");
        }

        /// <summary>
        /// Loads the two portal animations, both passing 0.06f and false, then 16 particle textures
        /// from the Particles folder. No other batch reads any of these fields.
        /// </summary>
        public void Load15()
        {
            inPortal = new Animation(Content.Load<Texture2D>("Sprites/Other/Portal"), 0.06f, false);
            outPortal = new Animation(Content.Load<Texture2D>("Sprites/Other/Portalout"), 0.06f, false);

            blackStar = Content.Load<Texture2D>("Particles/blackstar");
            spikeDust = Content.Load<Texture2D>("Particles/spikedust");
            smashDust = Content.Load<Texture2D>("Particles/smashdust");
            projBreak = Content.Load<Texture2D>("Particles/projectilebreak");
            brickParticle = Content.Load<Texture2D>("Particles/brickParticle");
            chaseDust = Content.Load<Texture2D>("Particles/chasedust");
            combatDust = Content.Load<Texture2D>("Particles/combatdust");
            combatSpike = Content.Load<Texture2D>("Particles/combatspike");
            dashDust = Content.Load<Texture2D>("Particles/dashdust");
            glowDust = Content.Load<Texture2D>("Particles/glowdust");
            fourPoint = Content.Load<Texture2D>("Particles/fourpoint");
            ghostDust = Content.Load<Texture2D>("Particles/ghostdust");
            goldStar = Content.Load<Texture2D>("Particles/gold-star-cropped");
            landing = Content.Load<Texture2D>("Particles/landing");
            particleDust = Content.Load<Texture2D>("Particles/particledust");
            darkEnemyFroth = Content.Load<Texture2D>("Particles/darkenemyfroth");

        }

    }
