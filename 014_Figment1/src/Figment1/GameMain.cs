/*
 * Runs the whole game loop: a logo fade that also loads the title assets, a title menu over a
 * scrolling backdrop, character select for one or two pads, a timed asset-loading screen, a
 * scrollable opening sequence, the levels, a trial purchase screen, a death wipe that rebuilds the
 * level at its checkpoint, and an ending credits roll. Shared flags such as inMain,
 * characterSelect, loading, opening, inGame, end, buyNow, pause and done are changed by Update and
 * HandleInput and read by Draw and DrawHud. Most timing uses counters bumped once per frame, so
 * thresholds are frame counts at the fixed 60 Hz step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Figment1.Sprites;

namespace Figment1
{
    /// <summary>
    /// Holds at most one Level in level. When level is null, a menu, loading, purchase or ending
    /// screen is showing instead. The music cue in musicCue is swapped by name as play moves
    /// between title, level, boss and ending.
    /// </summary>
    public class GameMain : Microsoft.Xna.Framework.Game
    {
        #region Fields

        //MUSIC VARIABLES
        private AudioEngine engine;
        /// <summary>
        /// Static, so the cue bank can be reached through the type. It is created in Initialize,
        /// which finishes before the first Update or Draw asks it for a cue.
        /// </summary>
        public static SoundBank soundbank;
        /// <summary>
        /// Wave data that the sound bank's cues play from. It is created right after the sound bank
        /// on the same engine.
        /// </summary>
        private WaveBank wavebank;
        /// <summary>
        /// Current music cue. Update and LoadNextLevel compare its Name to decide whether to
        /// replace it. The logo phase first assigns it the Title cue, and that happens before any
        /// code reads its Name.
        /// </summary>
        private Cue musicCue;

        private const int TargetFrameRate = 60;
        /// <summary>
        /// The preferred back buffer is 1280 by 720. Most positions below are derived from the
        /// viewport size, so the worked examples take the width W as 1280 and the height H as 720.
        /// </summary>
        private const int BackBufferWidth = 1280;
        /// <summary>
        /// Also used directly as the height of the death wipe rectangles in Draw.
        /// </summary>
        private const int BackBufferHeight = 720;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Loads textures and animations in numbered stages, Load1 to Load15, and exposes them as
        /// fields. This class copies many of them into its own fields after each stage has run.
        /// </summary>
        LoadManager LM;

        /// <summary>
        /// Ending-card textures. They are copied from LoadManager on every ending frame in Draw.
        /// </summary>
        private Texture2D TheEnd;
        private Texture2D SiftYay;
        private Texture2D AranhaYay;

        private Texture2D ActionShot1;
        private Texture2D ActionShot2;
        private Texture2D ActionShot3;
        private Texture2D ActionShot4;
        private Texture2D ActionShot5;
        private Texture2D ActionShot6;

        /// <summary>
        /// Concept pictures shown beside the staff cards of the ending roll.
        /// </summary>
        private Texture2D FaceConcept;
        private Texture2D AranhaConcept;
        private Texture2D SiftConcept;

        /// <summary>
        /// Set when a trial player reaches the boss of sublevel 6. While it is set, Update routes
        /// input to HandleBuyInput and Draw shows the purchase picture.
        /// </summary>
        public bool buyNow = false; //initialize before load content
        public bool purchased = false;

        /// <summary>
        /// Lines of the credits text file, filled by readCredits. maxI holds how many lines were
        /// read.
        /// </summary>
        public List<String> myCredits = new List<String>();
        /// <summary>
        /// Latch for the boss music. It is set when RockOpening starts so the cue is not restarted
        /// each frame. It is cleared on level load, on death, on reaching the exit and on confirm
        /// presses, so the next boss can start it again.
        /// </summary>
        public bool onlyOnce = false;

        /// <summary>
        /// Set once the opening images have finished. The next loading Update then builds the first
        /// level.
        /// </summary>
        public bool opening = false;
        /// <summary>
        /// Reset to 0 whenever a level is loaded or the opening starts or ends.
        /// </summary>
        public int openTimer = 0;
        /// <summary>
        /// The two halves of the opening strip, drawn side by side while scrolling left.
        /// </summary>
        public Texture2D openingImage;
        public Texture2D openingImage2;
        /// <summary>
        /// Alpha of the opening images. It stays at 1 until the player skips or the images scroll
        /// past the center. It then drops by 0.01 per frame, taking about 100 frames to reach 0.
        /// </summary>
        public float openfade = 1;
        /// <summary>
        /// Top-left corners of the two opening images. The second starts one image width to the
        /// right of the first, so the pair forms one strip.
        /// </summary>
        public Vector2 openingPosition;
        public Vector2 openingPosition2;

        /// <summary>
        /// creditFont draws ending cards and the body of the credits file. bigFont draws the
        /// credits headings.
        /// </summary>
        public SpriteFont creditFont;
        public SpriteFont bigFont;
        public bool inCredits = false;
        /// <summary>
        /// Scratch string reused by the credits drawing for each line it measures and then draws.
        /// </summary>
        public String nextCredit = "";
        public int creditY = 0;
        /// <summary>
        /// Copied from the level after each level update and passed into each new Level, so it
        /// carries across level changes and checkpoint reloads. Quitting from the pause screen
        /// clears it.
        /// </summary>
        public bool dashAward = false;

        /// <summary>
        /// While set, level updates and level drawing stop and DrawHud shows the pause overlay.
        /// HandleInput toggles it, and opening the system guide also sets it.
        /// </summary>
        public bool pause = false;

        public int maxI = 0;
        /// <summary>
        /// Scroll offsets for the parallax layers on the title and character-select screens. Each
        /// frame they move left by 4, 3, 2 and 1 pixels, and each wraps to 0 after passing one
        /// viewport width.
        /// </summary>
        private int place1;
        private int place2;
        private int place3;
        private int place4;
        /// <summary>
        /// Frame counter that makes the character-select prompt blink. It runs from 0 to 40 and
        /// then wraps.
        /// </summary>
        private int pressStartTimer = 0;

        private Texture2D deathImage;
        /// <summary>
        /// X position of the death wipe. At rest it is -2W (-2560 at W = 1280), where both wipe
        /// images are off screen. A death raises it by 20 per frame up to 0, where the screen is
        /// covered and the level is rebuilt. It then keeps rising past 3W and snaps back to rest.
        /// </summary>
        public int deathposition;
        private int deathcount = 50;

        /// <summary>
        /// HUD pieces: health backgrounds for each character, a bar texture stretched to the
        /// current HP, and assist icons repeated once per available assist.
        /// </summary>
        private Texture2D aranhahealthbg;
        private Texture2D sandmanhealthbg;
        private Texture2D healthbar;
        private Texture2D aranhaAssistIcon;
        private Texture2D sandmanAssistIcon;
        private Texture2D drawBackground;
        private Texture2D creditsBackground;
        private Texture2D controlBackground;
        /// <summary>
        /// Character-select portraits. drawAranha and drawSift point at whichever selected or
        /// unselected version is currently shown.
        /// </summary>
        private Texture2D aranhaUnselected;
        private Texture2D siftUnselected;
        private Texture2D aranhaSelected;
        private Texture2D siftSelected;
        private Texture2D drawSift;
        private Texture2D drawAranha;
        private Texture2D logo;
        private Texture2D ending;
        private Texture2D loadingText;
        private Texture2D controls;
        private Texture2D credits;
        private Texture2D extras;
        private Texture2D gradient;
        private Texture2D grass;
        private Texture2D hill1;
        private Texture2D hill2;
        private Texture2D playstory;
        private Texture2D exit;
        private Texture2D unexit;
        private Texture2D rule;
        private Texture2D title;
        private Texture2D tree;
        private Texture2D uncontrols;
        private Texture2D uncredits;
        private Texture2D unextras;
        private Texture2D unplaystory;
        /// <summary>
        /// Highlighted and plain pictures for the buy entry. They are loaded in the first stage so
        /// the trial menu can list the entry from the start.
        /// </summary>
        private Texture2D titleunbuy;
        private Texture2D titlebuy;
        private Texture2D oneup;
        private Texture2D twoup;
        private Texture2D cloudFront;
        private Texture2D cloudScroll;
        private Texture2D sky;
        private Texture2D pressStart;
        private Texture2D choose;

        /// <summary>
        /// Animated title-scene figures. They are drawn black as silhouettes, and the logo phase
        /// starts their animations once Load3 has run.
        /// </summary>
        private Sprite bedRocking;
        private Sprite bellyMonster;
        private Sprite teethMonster;
        private Sprite toeMonster;
        private Sprite aranhaTitle;
        private Sprite sandmanTitle;
        /// <summary>
        /// Blink counters for the low-health bars. Each one cycles from 0 to 4.
        /// </summary>
        private int aranhaDrawTimer = 0;
        private int sandmanDrawTimer = 0;

        /// <summary>
        /// Logo brightness. It rises by 0.01 per frame until it passes 1.4, then falls back below
        /// 0. ready marks the turn and pastLogo marks the end of the logo phase.
        /// </summary>
        private float fade = 0f;
        private bool ready = false;
        private bool pastLogo = false;

        //Menu
        private List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Highlighted menu entry. Up and down input move it through menuEntries, and its type
        /// picks the action when confirm is pressed.
        /// </summary>
        MenuEntry selected;
        /// <summary>
        /// The buy entry, kept separately so it can be added in trial mode and removed once the
        /// full game is owned.
        /// </summary>
        MenuEntry menubuy;

        //Character Select
        playerSelect player1;
        /// <summary>
        /// The character each player controls. player2 is none in single player.
        /// </summary>
        playerSelect player2;
        bool multiplayer = false;
        bool inGame = false;
        /// <summary>
        /// True on the title menu. characterSelect and inCredits mark the other two menu screens.
        /// </summary>
        bool inMain = true;
        bool characterSelect;
        /// <summary>
        /// True from confirming character select until the first level is built. It covers both the
        /// timed asset loading and the opening images.
        /// </summary>
        public bool loading = false;
        /// <summary>
        /// Confirm button on a pad. Start and Enter also confirm.
        /// </summary>
        private const Buttons ContinueButton = Buttons.A;

        //LoadingScreen
        private int loadingtime = 130;
        /// <summary>
        /// Two animated sprites shown at the bottom right of the loading screen. Update sets their
        /// positions on each loading frame.
        /// </summary>
        Sprite loadASprite;
        Sprite loadSSprite;

        int elapsed = 0;

        /// <summary>
        /// Frames spent on the ending. Draw picks a credits card from it, and Update returns to the
        /// title after 3300 frames, which is 55 seconds at 60 updates a second.
        /// </summary>
        private int pastEnd = 0;
        private bool debugMode;
        private bool intro;
        /// <summary>
        /// Set when the next level file does not exist, which starts the ending.
        /// </summary>
        private bool end;
        /// <summary>
        /// Set while a death wipe is running. It holds off level updates and music changes until
        /// the replacement level is built.
        /// </summary>
        public bool done;

        //Ending
        private Sprite endSprite;


        #endregion

        #region Initialization

        /// <summary>
        /// Controller that opened character select. p2pix is the one that joined as player two.
        /// p1set and p2set record whether each slot has been claimed, and Update uses them to
        /// choose which pads to poll.
        /// </summary>
        public PlayerIndex p1pix;
        public PlayerIndex p2pix = PlayerIndex.Two;
        public bool p1set = false;
        public bool p2set = false;


        /// <summary>
        /// Constructor. init player and frame rate needs
        /// </summary>
        public GameMain()
        {
            // Clear the per-controller held flags that HandleInput uses to act only once per
            // press.
            for (int i = 0; i < 4; i++)
            { 
                pressed[i] = false;

            
            }    
        inGame = false;
            //init managers
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = BackBufferWidth;
            graphics.PreferredBackBufferHeight = BackBufferHeight;

            player1 = playerSelect.none;
            player2 = playerSelect.none;

            loadASprite = new Sprite();
            loadSSprite = new Sprite();
            endSprite = new Sprite();
            bedRocking = new Sprite();
            bellyMonster = new Sprite();
            teethMonster = new Sprite();
            toeMonster = new Sprite();
            aranhaTitle = new Sprite();
            sandmanTitle = new Sprite();

            Content.RootDirectory = "Content";

            multiplayer = false;
            // The later assignment wins, so a new session starts single player with Aranha chosen
            // for player one.
            player1 = playerSelect.aranha;

            // 166666 ticks of 100 ns each is about 16.67 ms. That gives a fixed step of about 60
            // updates per second, the rate named by TargetFrameRate.
            TargetElapsedTime = TimeSpan.FromTicks(166666);
            // LoadManager receives the service provider and graphics manager here. Its stages run
            // later: in LoadContent, during the logo fade, and on the loading countdown.
            LM = new LoadManager(Services, graphics);

        }

        /// <summary>
        /// Sets up gamer services and the audio banks.
        /// </summary>
        protected override void Initialize()
        {
            // XNA's base.Initialize calls LoadContent. So LoadContent runs before the gamer
            // services component and the audio banks below are created.
            base.Initialize();

            //MUSIC
            GamerServicesComponent gamerServicesComponent = new GamerServicesComponent(this);
            gamerServicesComponent.Initialize();
            Components.Add(gamerServicesComponent);

            //music stuff goes in here for lul.
            engine = new AudioEngine("Content\\audio\\FigmentXact.xgs");
            // The engine must exist before the banks. Cue names such as Title, Loop, RockLoop and
            // Ending are fetched from this sound bank.
            soundbank = new SoundBank(engine, "Content\\audio\\Sound Bank.xsb");
            wavebank = new WaveBank(engine, "Content\\Audio\\Wave Bank.xwb");

        }

        /// <summary>
        /// Loads the first content set and builds the main menu
        /// </summary>
        protected override void LoadContent()
        {
            
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Fonts for the credits file and the ending cards.
            creditFont = Content.Load<SpriteFont>("credits/credits");
            bigFont = Content.Load<SpriteFont>("credits/big");
            
            // First load stage. The textures it provides are copied into fields below. Later
            // stages run from the logo fade and the loading countdown.
            LM.Load1();

            // Rest value of the death wipe. Several checks compare against this exact value to
            // tell that no wipe is in progress.
            deathposition = -2 * GraphicsDevice.Viewport.Width;
            loadingText = LM.loadingText;
            logo = LM.logo;
            deathImage = LM.deathImage;
            aranhahealthbg = LM.aranhahealthbg;
            sandmanhealthbg = LM.sandmanhealthbg;
            healthbar = LM.healthbar;
            aranhaAssistIcon = LM.aranhaAssistIcon;
            sandmanAssistIcon = LM.sandmanAssistIcon;
            credits = LM.credits;
            playstory = LM.playstory;
            exit = LM.exit;
            uncredits = LM.uncredits;
            unplaystory = LM.unplaystory;
            unexit = LM.unexit;
            titlebuy = LM.titlebuy;
            titleunbuy = LM.titleunbuy;
            openingImage = LM.open1;
            openingImage2 = LM.open2;
            // The opening strip starts just past the right edge. The second image sits directly
            // after the first and is centered vertically. The loading path later resets both
            // images to this layout, centering the first as well.
            openingPosition = new Vector2(GraphicsDevice.Viewport.Width, 0);
            openingPosition2 = new Vector2(GraphicsDevice.Viewport.Width + openingImage.Width, GraphicsDevice.Viewport.Height / 2 - openingImage.Height / 2);
            

            //menu
            menuEntries.Add(new MenuEntry(playstory, unplaystory, 0)); //enter
            // Entry types 0 to 3 select the action in HandleInput's switch: play, credits, exit
            // and buy.
            menuEntries.Add(new MenuEntry(credits, uncredits, 1));    //enter
            menuEntries.Add(new MenuEntry(exit, unexit, 2));       //enter
            menubuy = new MenuEntry(titlebuy, titleunbuy, 3); // buy NOW buttn
            // The buy entry is listed only in trial mode and is added last. Because it is last,
            // Update can step the selection up by one before removing it.
            if (Guide.IsTrialMode)
            {
                menuEntries.Add(menubuy);
            }

            // Highlight the first entry so selected is set before any input is handled.
            selected = menuEntries.First();
            selected.SetSelected(true);

        }

        #endregion

        /// <summary>
        /// Handle buying from the marketplace screens
        /// </summary>
        /// <param name="gameTime"></param>
        private void HandleBuyInput(GameTime gametime, PlayerIndex pix1, PlayerIndex pix2)
        {

            // Look up inputs for the active player profile.
            GamePadState gamePad1 = GamePad.GetState(pix1);
            GamePadState gamePad2 = GamePad.GetState(pix2);

            // X opens the marketplace for player one's pad, but only when that signed-in profile
            // may buy content. B quits the game. Update leaves this screen once trial mode ends.
            if (gamePad1.IsButtonDown(Buttons.X))
            {
                if (Gamer.SignedInGamers[pix1].Privileges.AllowPurchaseContent)
                    Guide.ShowMarketplace(pix1);
            }
            else if (gamePad1.IsButtonDown(Buttons.B))
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Handle game input []s
        /// </summary>
        /// <param name="gameTime"></param>
        private void HandleInput(GameTime gametime, PlayerIndex pix1, PlayerIndex pix2)
        {
            // Look up inputs for the active player profile.
            KeyboardState keyboard = pix1 == PlayerIndex.One ? Keyboard.GetState() : new KeyboardState();
            // The keyboard is read only in the pass where pix1 is controller one, so it acts as
            // that pad. Other passes see an empty keyboard state.
            GamePadState gamePad1 = GamePad.GetState(pix1);
            GamePadState gamePad2 = GamePad.GetState(pix2);

            //do pressed stuff..
            bool thisPressed;

            // Load the held flag for pix1's slot. A command fires only while this flag is false
            // and then sets it true. The flag is cleared once no handled input is down, so holding
            // A for ten frames confirms only on the first.
            if (pix1 == PlayerIndex.One)
            {

                thisPressed = pressed[0];
            }
            else if (pix1 == PlayerIndex.Two)
            {
                thisPressed = pressed[1];
            }
            else if (pix1 == PlayerIndex.Three)
            {
                thisPressed = pressed[2];
            }
            else
            {
                thisPressed = pressed[3];
            }

            //pause
            if (pause)
            {


                // While paused, Space or Back quits to the title. The level is dropped, title
                // music starts, and the player choice returns to single-player Aranha.
                if (keyboard.IsKeyDown(Keys.Space) || gamePad1.Buttons.Back == ButtonState.Pressed)
                {
                    multiplayer = false;
                    dashAward = false;
                    pause = false;
                    musicCue = soundbank.GetCue("Title");
                    musicCue.Play();
                    level = null;
                    inMain = true;
                    levelIndex = -1;
                    inGame = false;
                    characterSelect = false;
                    drawAranha = aranhaSelected;
                    drawSift = siftUnselected;
                    player1 = playerSelect.aranha;
                    player2 = playerSelect.none;
                    p1set = false;
                    p2set = false;


                }
            }

            // In-game branch, which only handles pausing. The menu and opening branch below runs
            // when there is no level.
            if (level != null)
            {
                // Opening the system guide pauses the game and stops rumble on the active pads.
                if (Guide.IsVisible)
                {
                    GamePad.SetVibration(p1pix, 0, 0);
                    if (multiplayer)
                        GamePad.SetVibration(p2pix, 0, 0);
                    musicCue.Pause();
                    pause = true;
                }

                // Escape, Start on either pad, or the big button toggles pause.
                if (keyboard.IsKeyDown(Keys.Escape) ||
                   gamePad1.IsButtonDown(Buttons.Start) ||
                   gamePad2.IsButtonDown(Buttons.Start) ||
                   gamePad1.IsButtonDown(Buttons.BigButton) ||
                   gamePad1.IsButtonDown(Buttons.BigButton))
                {
                    if (!thisPressed)
                    { //display a menu with return to game or return to menu
                        // Pausing is refused while a death wipe is on screen, meaning whenever
                        // deathposition is away from its rest value.
                        if (deathposition == -2 * GraphicsDevice.Viewport.Width)
                        {
                            thisPressed = true;
                            if (pause)
                            {
                                // Unpausing resumes the paused cue where it stopped instead of
                                // restarting it.
                                musicCue.Resume();
                                pause = false;
                            }
                            else
                            {
                                GamePad.SetVibration(p1pix, 0, 0);
                                if (multiplayer)
                                    GamePad.SetVibration(p2pix, 0, 0);
                                musicCue.Pause();
                                pause = true;
                            }
                        }
                    }
                }
                else
                {
                    // Releasing every pause key clears the held flag, so the next press toggles
                    // again.
                    thisPressed = false;
                }

            }
            else
            {
                // Once the loading countdown has run out, the opening images are showing. P or
                // Start begins a skip by nudging openfade below 1, and Update then fades it to 0.
                if (loadingtime < 1)
                {
                    if (keyboard.IsKeyDown(Keys.P) || gamePad1.IsButtonDown(Buttons.Start) || gamePad2.IsButtonDown(Buttons.Start))
                    {
                        openfade = openfade - .01f;
                    }
                }
                else if (!intro && !end) //menus.
                {

                    // Stick deflection beyond 0.2 counts as a direction, the same as the d-pad or
                    // arrow keys. Moving the selection applies only on the title menu.
                    if (gamePad1.ThumbSticks.Left.Y > 0.2 || gamePad1.IsButtonDown(Buttons.DPadUp) || keyboard.IsKeyDown(Keys.Up))
                    {
                        if (!thisPressed)
                        {
                            //move the thing up
                            if (!inGame && inMain)
                            {
                                // Stop at the first entry, since the selection does not wrap.
                                if (selected != menuEntries.First())
                                {
                                    selected.SetSelected(false);
                                    // IndexOf finds the current entry and ElementAt the one above
                                    // it. With the selection at index 1, this moves it to index 0.
                                    selected = menuEntries.ElementAt(menuEntries.IndexOf(selected) - 1);
                                    selected.SetSelected(true);
                                    thisPressed = true;
                                }
                            }

                        }
                    }

                    else if (gamePad1.ThumbSticks.Left.Y < -0.2 || gamePad1.IsButtonDown(Buttons.DPadDown) || keyboard.IsKeyDown(Keys.Down))
                    {
                        if (!thisPressed)
                        {
                            //move the thing down
                            if (!inGame && inMain)
                            {
                                // Stop at the last entry. In trial mode the buy entry is last.
                                if (selected != menuEntries.Last())
                                {
                                    selected.SetSelected(false);
                                    selected = menuEntries.ElementAt(menuEntries.IndexOf(selected) + 1);
                                    selected.SetSelected(true);
                                    thisPressed = true;
                                }
                            }
                        }
                    }

                    else if (gamePad1.IsButtonDown(ContinueButton) || gamePad1.IsButtonDown(Buttons.Start) || keyboard.IsKeyDown(Keys.Enter))
                    {
                        // Every confirm press clears the boss-music latch, even when the press
                        // does nothing else.
                        onlyOnce = false;
                        // The menu switch runs only on the title menu. A confirm during character
                        // select falls through to the else branch and starts loading.
                        if (!thisPressed && !characterSelect && !inGame && !loading)
                        {
                            switch (selected.type)
                            {

                                // Play opens character select and records the pressing pad as
                                // player one. From then on Update polls that pad paired with each
                                // other pad.
                                case 0: //EXPEREIMENT SELECT
                                    inMain = false;
                                    characterSelect = true;
                                    p1pix = pix1;
                                    p1set = true;
                                    break;

                                // Credits are read from file on each visit. Draw shows them while
                                // neither inMain nor characterSelect is set.
                                case 1:
                                    //credits
                                   readCredits();
                                    inCredits = true;
                                    inMain = false;
                                    break;

                                case 2: //EXIT
                                    Exit();
                                    inMain = false;
                                    break;

                                // Buy opens the marketplace, but only for a profile allowed to
                                // purchase.
                                case 3:
                                    //BUY NOW
                                   if (Gamer.SignedInGamers[pix1].Privileges.AllowPurchaseContent)
                                        Guide.ShowMarketplace(pix1);
                                    break;
                            }
                            thisPressed = true;
                        }
                        else if (!inGame)
                        {
                            // Confirm on character select begins loading once player one has a
                            // character. Update then counts loadingtime down and runs the load
                            // stages.
                            if (!thisPressed && player1 != playerSelect.none)
                            {
                                thisPressed = true;
                                //load game
                                inMain = false;
                                characterSelect = true;
                                loading = true;
                            }
                        }
                    }

                    else if (gamePad1.IsButtonDown(Buttons.B) || keyboard.IsKeyDown(Keys.Space))
                    {
                        // B or Space leaves credits or character select for the title menu. It
                        // resets both claims and the choice to single-player Aranha, and does
                        // nothing inside a level.
                        if (!inGame)
                        {
                            inMain = true;
                            characterSelect = false;
                            multiplayer = false;
                            p1set = false;
                            p2set = false;
                            inCredits = false;
                            drawAranha = aranhaSelected;
                            drawSift = siftUnselected;
                            player1 = playerSelect.aranha;
                            player2 = playerSelect.none;
                            
                        }
                    }
                    else if (gamePad1.ThumbSticks.Left.X < -.2 || keyboard.IsKeyDown(Keys.Left))
                    {
                        // Left picks Aranha for player one. In two-player mode player two gets
                        // Sandman, and both portraits stay highlighted.
                        if (characterSelect && !inGame)
                        {
                            drawAranha = aranhaSelected;
                            drawSift = siftUnselected;
                            player1 = playerSelect.aranha; 
                            if (multiplayer)
                            {
                                drawSift = siftSelected;
                                player2 = playerSelect.sandman; 
                            }
                        }
                    } //left
                    else if (gamePad1.ThumbSticks.Left.X > .2 || keyboard.IsKeyDown(Keys.Right))
                    {
                        // Right picks Sandman for player one. In two-player mode player two gets
                        // Aranha.
                        if (characterSelect && !inGame)
                        {
                            drawAranha = aranhaUnselected;
                            drawSift = siftSelected;
                            player1 = playerSelect.sandman; 
                            if (multiplayer)
                            {
                                drawAranha = aranhaSelected;
                                player2 = playerSelect.aranha;
                            }
                        }
                    } //right
                    else if (gamePad2.IsButtonDown(ContinueButton) || gamePad2.IsButtonDown(Buttons.Start) || keyboard.IsKeyDown(Keys.O))
                    {
                        // A second pad pressing A or Start, or the O key, joins as player two
                        // outside trial mode. Player two takes whichever character player one does
                        // not have.
                        if (characterSelect && !inGame && !Guide.IsTrialMode)
                        {
                            multiplayer = true;
                            p2pix = pix2;
                            p2set = true;
                            drawAranha = aranhaSelected;
                            drawSift = siftSelected;
                            if (player1 == playerSelect.aranha)
                            {
                                player2 = playerSelect.sandman;
                            }
                            if (player1 == playerSelect.sandman)
                            {
                                player2 = playerSelect.aranha;
                            }
                        }
                    } //o

                    else
                    {
                        {
                            // No handled input is down, so clear the held flag.
                            thisPressed = false;
                        }
                    }
                }



            }
            //update to input list
            if (pix1 == PlayerIndex.One)
                pressed[0] = thisPressed;
            else if (pix1 == PlayerIndex.Two)
                pressed[1] = thisPressed;
            else if (pix1 == PlayerIndex.Three)
                pressed[2] = thisPressed;
            else
                pressed[3] = thisPressed;
        }

        //LOGIC
        private Level level;
        private bool wasContinuePressed = false; 

        /// <summary>
        /// Tracks the next level being loaded
        /// </summary>
        private int levelIndex = -1;

        /// <summary>
        /// Builds the path of the next intro level based on pattern Levels/Intro{index}
        /// </summary>
        private void LoadNextIntroLevel()
        { 
            // The index is pre-incremented to build the file name and then stepped back, so
            // levelIndex ends where it began. With levelIndex at -1, the name is Intro0.
            string levelPath;

            levelPath = string.Format("Levels/Intro{0}.txt", ++levelIndex);
            levelPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);
            levelIndex = levelIndex - 1;
        }

        /// <summary>
        /// Seconds of fade-to-black between levels. DrawHud raises it by frame time while the level
        /// is finished and lowers it afterwards. Update loads the next level once it passes 1.3,
        /// and the overlay uses it as alpha.
        /// </summary>
        public float transfer = 0;
        private void LoadNextLevel(Vector2 nextLevel, int entrancenumber, int ghost, GameTime gametime, Vector2 healths, Vector2 checkPoints, int checknumber)
        {
            openTimer = 0;
            string levelPath;
            // The Vector2 parts are floats, but whole numbers format without a decimal point, so
            // (1, 6) gives Levels/1_6.txt.
            levelPath = string.Format("Levels/{0}_{1}.txt", nextLevel.X, nextLevel.Y);
            levelPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);
            // A missing level file means the game is over: end starts the credits and the level is
            // dropped.
            if (!System.IO.File.Exists(levelPath))
            {
                //stop with a thank you screen
                end = true;
                level = null;
            }

            // Dispose the outgoing level before building the next one. When the game is ending,
            // level is already null here.
            if (level != null)
                level.Dispose();

            if (!end)
            {
                // Leaving a boss level stops its rock music and clears the latch, so the next boss
                // can start RockOpening again. Other cues keep playing into the next level.
                if (musicCue.Name == "RockLoop" || musicCue.Name == "RockOpening")
                {
                    onlyOnce = false;
                    musicCue.Stop(AudioStopOptions.Immediate);
                }
                GamePad.SetVibration(PlayerIndex.One, 0, 0);
                GamePad.SetVibration(PlayerIndex.Two, 0, 0);
                // Health, checkpoint and dash award carry into the new level, and the trial flag
                // is passed through.
                level = new Level(LM, multiplayer, player1, player2, p1pix, p2pix, Services, levelPath, nextLevel, entrancenumber, spriteBatch.GraphicsDevice.Viewport.Width, debugMode, ghost, healths, checkPoints, checknumber, dashAward, Guide.IsTrialMode);
            }
        }

        /// <summary>
        /// Steps the level index back by one
        /// </summary>
        private void ReloadCurrentLevel(Vector2 currentLevel)
        {
            --levelIndex;
        }

        /// <summary>
        /// One held flag per controller, indexed 0 to 3 for PlayerIndex One to Four. HandleInput
        /// reads and writes the slot that belongs to its pix1.
        /// </summary>
        private bool[] pressed = new bool[4];

        /// <summary>
        /// Updates our little logic
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Update(GameTime gameTime)
        {

            //full version takes away the buy entry
            if (!Guide.IsTrialMode)
            {
                // The buy entry is last, so stepping back one index lands on the entry above it.
                // Remove returns false once the entry is gone, so repeating this every frame
                // changes nothing.
                if (selected.type == 3)
                    selected = menuEntries.ElementAt(menuEntries.IndexOf(selected) - 1);
                menuEntries.Remove(menubuy);
            }

            //Garbage Collect

            System.GC.Collect();

            // On the purchase screen, input goes to HandleBuyInput. Once trial mode ends, play
            // resumes directly at Levels/1_6.txt: single player, both healths at 100, with (1, 6)
            // as the checkpoint.
            if (buyNow)
            {
                HandleBuyInput(gameTime, p1pix, p2pix);
                if (!Guide.IsTrialMode)
                {
                    string levelPath;
                    levelPath = string.Format("Levels/1_6.txt");
                    levelPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);
                    buyNow = false;
                    level = new Level(LM, false, player1, player2, p1pix, p2pix, Services, levelPath, new Vector2(1, 6), 0, spriteBatch.GraphicsDevice.Viewport.Width, false, 0, new Vector2(100f, 100f), new Vector2(1, 6), 0, false, false);
                }
            }
            //player is dead make him go away
            if (level != null)
            {
                // A trial player is stopped at sublevel 6 once its boss has begun and the level
                // fade passes 1.2. The level is dropped, rumble and music stop, and the purchase
                // screen shows.
                if (Guide.IsTrialMode && level.sublevelID == 6 && level.inBoss && level.fade > 1.2f)
                {
                    GamePad.SetVibration(p1pix, 0, 0);
                    onlyOnce = false;
                    buyNow = true;
                    level = null;
                    musicCue.Stop(AudioStopOptions.Immediate);
                }
                else if (!done && deathposition >= 0)
                {
                    // This branch runs after a wipe has rebuilt the level. deathposition climbs
                    // from 0 by 20 a frame while the new level runs with the characters held by
                    // loadtimer. Past 3W (3840 at W = 1280) it snaps back to rest.
                    if (level.Aranha != null)
                        level.Aranha.loadtimer = 1;
                    if (level.Sandman != null)
                        level.Sandman.loadtimer = 1;

                    deathposition += 20;
                    if (deathposition > 3 * GraphicsDevice.Viewport.Width)
                    {
                        deathposition = -2 * GraphicsDevice.Viewport.Width;
                    }

                    // The level is updated here during the reveal, because the main update further
                    // down runs only at rest.
                    level.Update(gameTime);
                    dashAward = level.dashAward;
                }
            }
            if (level != null)
            {
                // Entering a boss stops the level music and starts RockOpening once, guarded by
                // the latch.
                if (level.inBoss && !onlyOnce && !done)
                {
                    onlyOnce = true;
                    musicCue.Stop(AudioStopOptions.Immediate);
                    
                    musicCue = soundbank.GetCue("RockOpening");
                    musicCue.Play();
                }

                // When a cue ends, pick the next one: RockLoop in a boss, Loop otherwise. During a
                // wipe the old cue is kept, and an Ending cue is fetched again rather than
                // replayed.
                if (musicCue.IsStopped)
                {
                    if (level.inBoss && !done)
                    {
                        musicCue = soundbank.GetCue("RockLoop");
                    }
                    else if (!done) { musicCue = soundbank.GetCue("Loop"); }
                    if (musicCue.Name == "Ending")
                    {
                        musicCue = soundbank.GetCue("Ending");
                        musicCue.Play();
                    }
                    else {musicCue.Play();}
                }

                // In two-player mode, both characters turning ghost counts as a death. done is
                // set, Ending plays, and the wipe advances 20 per frame. From -2560 it reaches 0
                // after 128 frames, and the level is then rebuilt at Aranha's saved reset level
                // and number.
                if (level.multiplayer && level.Aranha.ghost && level.Sandman.ghost)
                {
                    done = true;
                    deathposition = deathposition + 20;
                    if (musicCue.Name != "Ending")
                    {
                        musicCue.Stop(AudioStopOptions.Immediate);
                        musicCue = soundbank.GetCue("Ending");
                        musicCue.Play();
                    }
                    // The rebuild fires only when deathposition lands exactly on 0. Steps of 20
                    // from -2W reach 0 because 2560 is a multiple of 20.
                    if (deathposition == 0)
                    {
                        done = false;
                        string levelPath;
                        levelPath = string.Format("Levels/{0}_{1}.txt", level.Aranha.resetLevel.X, level.Aranha.resetLevel.Y);
                        levelPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);


                        GamePad.SetVibration(p1pix, 0, 0);
                        GamePad.SetVibration(p2pix, 0, 0);


                        onlyOnce = false;

                        //make a new level, restting to the saved point
                        level = new Level(LM, multiplayer, player1, player2, p1pix, p2pix, Services, levelPath, level.Aranha.resetLevel, level.Aranha.resetNumber, spriteBatch.GraphicsDevice.Viewport.Width, debugMode, 0, new Vector2(100f, 100f), level.Aranha.resetLevel, level.Aranha.resetNumber, dashAward, Guide.IsTrialMode);
                    }
                }

                // Single-character death. The Sandman branch is reached only when the level has no
                // Aranha, so whenever Aranha exists her death alone drives the wipe.
                if (level.Aranha != null)
                { 
                    // Ending music starts as soon as the death animation plays. The wipe waits
                    // until that animation reaches its last frame.
                    if (!level.Aranha.IsAlive && level.Aranha.Animation == level.Aranha.deathAnimation)
                    {

                        if (musicCue.Name != "Ending")
                        {
                            musicCue.Stop(AudioStopOptions.Immediate);
                            musicCue = soundbank.GetCue("Ending");
                            musicCue.Play();
                        }
                        if (level.Aranha.FrameIndex == level.Aranha.deathAnimation.FrameCount - 1)
                        {
                            done = true;
                            onlyOnce = false;
                        
                            deathposition = deathposition + 20;
                            if (deathposition == 0)
                            {
                                // The rebuilt level starts both healths at 100 and keeps the saved
                                // reset point as its checkpoint.
                                done = false;
                                string levelPath;
                                levelPath = string.Format("Levels/{0}_{1}.txt", level.Aranha.resetLevel.X, level.Aranha.resetLevel.Y);
                                levelPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);


                                GamePad.SetVibration(p1pix, 0, 0);
                                GamePad.SetVibration(p2pix, 0, 0);

                                //make a new level, restting to the saved point
                                level = new Level(LM, multiplayer, player1, player2, p1pix, p2pix, Services, levelPath, level.Aranha.resetLevel, level.Aranha.resetNumber, spriteBatch.GraphicsDevice.Viewport.Width, debugMode, 0, new Vector2(100f, 100f), level.Aranha.resetLevel, level.Aranha.resetNumber, dashAward, Guide.IsTrialMode);
                            }
                        }
                    }
                }
                else if (level.Sandman != null && !level.Sandman.IsAlive && level.Sandman.Animation.Equals((level.Sandman.deathAnimation)))
                {
                    if (musicCue.Name != "Ending")
                    {
                        musicCue.Stop(AudioStopOptions.Immediate);
                        musicCue = soundbank.GetCue("Ending");
                        musicCue.Play();
                    }
                    // Same flow as Aranha's death, using Sandman's reset level and number.
                    if (level.Sandman.FrameIndex == level.Sandman.deathAnimation.FrameCount - 1)
                    {
                        done = true;
                        onlyOnce = false;
                        deathposition = deathposition + 20;
                        if (deathposition == 0)
                        {
                            done = false;
                            string levelPath;
                            levelPath = string.Format("Levels/{0}_{1}.txt", level.Sandman.resetLevel.X, level.Sandman.resetLevel.Y);
                            levelPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);


                            GamePad.SetVibration(PlayerIndex.One, 0, 0);
                            GamePad.SetVibration(PlayerIndex.Two, 0, 0);

                            //make a new level, restting to the saved point
                            level = new Level(LM, multiplayer, player1, player2, p1pix, p2pix, Services, levelPath, level.Sandman.resetLevel, level.Sandman.resetNumber, spriteBatch.GraphicsDevice.Viewport.Width, debugMode, 0, new Vector2(100f, 100f), level.Sandman.resetLevel, level.Sandman.resetNumber, dashAward, Guide.IsTrialMode);
                        }
                    }
                }

                //failsafes
                if (level.ReachedExit)
                {
                    // Reaching the exit clears the boss latch ahead of the next level.
                    onlyOnce = false;
                }
            }

            if (loading)
            {
                // After the countdown the opening runs. The branches are checked in order: build
                // the first level once opening is set; start the final fade once the second
                // image's right edge passes the center; finish a player skip; otherwise scroll the
                // images.
                if (loadingtime < 1)
                {
                    if (opening)
                    {
                        // Later games restart the countdown from 5. It then takes five frames and
                        // runs no load stage, because all stages are keyed to 120 down to 10.
                        loadingtime = 5;
                        openTimer = 0;
                        // The first level is Levels/1_0.txt at entrance 0, with full health and no
                        // checkpoint. The opening images and fade are reset for the next new game.
                        LoadNextLevel(new Vector2(1, 0), 0, 0, gameTime, new Vector2(100f, 100f), Vector2.Zero, 0);
                        openfade = 1f;
                        inGame = true;
                        loading = false;
                        opening = false;
                        openingImage = LM.open1;
                        openingImage2 = LM.open2;
                        openingPosition = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height / 2 - openingImage.Height / 2);
                        openingPosition2 = new Vector2(GraphicsDevice.Viewport.Width + openingImage.Width, GraphicsDevice.Viewport.Height / 2 - openingImage.Height / 2);
                    }
                    else if (openingPosition2.X + openingImage2.Width < GraphicsDevice.Viewport.Width / 2)
                    {
                        // Opening is marked once the fade reaches 0, and the Start cue replaces
                        // the title music.
                        if (openfade <= 0)
                        {
                            openTimer = 0;
                            opening = true;
                            //stop music cue and play opening cue
                            musicCue.Stop(AudioStopOptions.Immediate);
                            musicCue = soundbank.GetCue("Start");
                            musicCue.Play();
                        }
                        else
                            openfade = openfade - .01f;
                    }
                    else if (openfade != 1f && openfade >= 0)
                    {
                        // openfade below 1 here means the player skipped. When it reaches 0, both
                        // images jump so the second one's right edge sits at the center, and the
                        // branch above then ends the sequence on a later frame.
                        openfade = openfade - .01f;
                        if (openfade <= 0)
                        {
                            openingPosition2 = new Vector2(GraphicsDevice.Viewport.Width / 2 - openingImage2.Width, openingPosition2.Y);
                            openingPosition = new Vector2(openingPosition2.X - openingImage.Width, openingPosition.Y);
                        }
                    }
                    else
                    {
                        // Any of the four pads or the arrow keys steer the scroll. Right speeds it
                        // to 4 pixels per frame, left reverses it at 2, and otherwise it drifts
                        // left by 1.
                        GamePadState gamePad1 = GamePad.GetState(PlayerIndex.One);
                        if (gamePad1.IsButtonDown(Buttons.DPadRight) || GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X > .05 || GamePad.GetState(PlayerIndex.Two).IsButtonDown(Buttons.DPadRight) || GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left.X > .05 || GamePad.GetState(PlayerIndex.Three).IsButtonDown(Buttons.DPadRight) || GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left.X > .05 || GamePad.GetState(PlayerIndex.Four).IsButtonDown(Buttons.DPadRight) || GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left.X > .05 || Keyboard.GetState().IsKeyDown(Keys.Right))
                        {
                            openingPosition = new Vector2(openingPosition.X - 4, openingPosition.Y);
                            openingPosition2 = new Vector2(openingPosition2.X - 4, openingPosition2.Y);
                        }
                        else if (gamePad1.IsButtonDown(Buttons.DPadLeft) || GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X < -.05 || GamePad.GetState(PlayerIndex.Two).IsButtonDown(Buttons.DPadLeft) || GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left.X < -.05 || GamePad.GetState(PlayerIndex.Three).IsButtonDown(Buttons.DPadLeft) || GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left.X < -.05 || GamePad.GetState(PlayerIndex.Four).IsButtonDown(Buttons.DPadLeft) || GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left.X < -.05 || Keyboard.GetState().IsKeyDown(Keys.Left))
                        {
                            openingPosition = new Vector2(openingPosition.X + 2, openingPosition.Y);
                            openingPosition2 = new Vector2(openingPosition2.X + 2, openingPosition2.Y);
                        }
                        else
                        {
                            openingPosition = new Vector2(openingPosition.X - 1, openingPosition.Y);
                            openingPosition2 = new Vector2(openingPosition2.X - 1, openingPosition2.Y);
                        }
                    }
                }
                else
                {
                    // Load stages 4 to 15 run one every 10 frames as loadingtime counts from 120
                    // down to 10. That is twelve stages over about two seconds, so no single frame
                    // does all the loading.
                    if (loadingtime == 120)
                        LM.Load4();
                    if (loadingtime == 110)
                        LM.Load5();
                    if (loadingtime == 100)
                        LM.Load6();
                    if (loadingtime == 90)
                        LM.Load7();
                    if (loadingtime == 80)
                        LM.Load8();
                    if (loadingtime == 70)
                        LM.Load9();
                    if (loadingtime == 60)
                        LM.Load10();
                    if (loadingtime == 50)
                        LM.Load11();
                    if (loadingtime == 40)
                        LM.Load12();
                    if (loadingtime == 30)
                        LM.Load13();
                    if (loadingtime == 20)
                        LM.Load14();
                    if (loadingtime == 10)
                        LM.Load15();

                    // The Aranha sprite sits 200 pixels from the right edge and the Sandman sprite
                    // 300, both 50 pixels above the bottom.
                    loadASprite.Position = new Vector2(GraphicsDevice.Viewport.Width - 200, GraphicsDevice.Viewport.Height - 50);
                    loadSSprite.Position = new Vector2(GraphicsDevice.Viewport.Width - 300, GraphicsDevice.Viewport.Height - 50);
                    loadingtime--;
                }
            }

            // Music is stopped on every ending frame. After 3300 frames the title music starts,
            // and every menu flag, player choice and held flag is reset for a new game.
            if (end)
            {

                //turn off music cue and play ending cue
                musicCue.Stop(AudioStopOptions.Immediate);

                if (pastEnd > 3300)
                {
                    musicCue = soundbank.GetCue("Title");
                    musicCue.Play();

                    //send to title
                    intro = false;
                    inMain = true;
                    inGame = false;
                    end = false;
                    multiplayer = false;
                    characterSelect = false;
                    levelIndex = -1;
                    drawAranha = aranhaSelected;
                    drawSift = siftUnselected;
                    player1 = playerSelect.aranha;
                    player2 = playerSelect.none;
                    for (int i = 0; i < 4; i++)
                        pressed[i] = false;
                    pastEnd = 0;
               
                }


                pastEnd = pastEnd + 1;
            }
            else if (pastLogo && !end)
            {

                //Handle polling for settings of the PlayerIndex.
                //This allows everyone to use the menu with a seperate controller.

                if (!loading || loadingtime < 1)
                {
                    // Polling depends on who has claimed a pad. With both claimed, only those two
                    // are read. With only player one claimed, player one is paired with each other
                    // pad so any of them can join. Otherwise every pad is polled as its own player
                    // one, so whichever presses first drives the menu.
                    if (p1set && p2set)
                    {
                        HandleInput(gameTime, p1pix, p2pix);
                    }
                    else if (p1set)
                    {
                        if (p1pix != PlayerIndex.One)
                            HandleInput(gameTime, p1pix, (PlayerIndex.One));
                        if (p1pix != PlayerIndex.Two)
                            HandleInput(gameTime, p1pix, (PlayerIndex.Two));
                        if (p1pix != PlayerIndex.Three)
                            HandleInput(gameTime, p1pix, (PlayerIndex.Three));
                        if (p1pix != PlayerIndex.Four)
                            HandleInput(gameTime, p1pix, (PlayerIndex.Four));
                    }
                    else
                    {
                        HandleInput(gameTime, PlayerIndex.One, PlayerIndex.One);
                        HandleInput(gameTime, PlayerIndex.Two, PlayerIndex.Two);
                        HandleInput(gameTime, PlayerIndex.Three, PlayerIndex.Three);
                        HandleInput(gameTime, PlayerIndex.Four, PlayerIndex.Four);
                    }

                }


                if (level == null)
                {
                    // Parallax layers move left at 4, 3, 2 and 1 pixels a frame and wrap to 0 once
                    // past -W. At W = 1280 the grass wraps about every 320 frames and the far
                    // hills about every 1280.
                    if (inMain || characterSelect)
                    {
                        place1 = place1 - 4;
                        place2 = place2 - 3;
                        place3 = place3 - 2;
                        place4 = place4 - 1;

                        if (place1 < -GraphicsDevice.Viewport.Width * 1)
                        {
                            place1 = 0;
                        }

                        if (place2 < -GraphicsDevice.Viewport.Width * 1)
                        {
                            place2 = 0;
                        }

                        if (place3 < -GraphicsDevice.Viewport.Width * 1)
                        {
                            place3 = 0;
                        }

                        if (place4 < -GraphicsDevice.Viewport.Width * 1)
                        {
                            place4 = 0;
                        }
                        //The menu we have will be so small and limited that we don't require any sort of scrolling.
                        foreach (MenuEntry menuEntry in menuEntries)
                        {
                            // Entries update every frame so the highlighted one can animate.
                            menuEntry.Update(gameTime);
                        }
                    }
                }
                // Level logic runs only while no wipe is running and the game is not paused.
                if (level != null && !done && !pause)
                {
                    if (deathposition == -2 * GraphicsDevice.Viewport.Width)
                    {
                        // Outside a wipe, the level updates only when deathposition is at rest.
                        // The reveal branch earlier in Update covers the rest of the wipe.
                        level.Update(gameTime);
                        dashAward = level.dashAward;
                    }

                    // exit the level when reached the goal
                    if (level.finished && transfer > 1.3)
                    {
                        // Once the finished level has faded for 1.3 seconds, load its destination
                        // level and entrance. Ghost state and health carry over, along with the
                        // reset point of Aranha, or of Sandman when there is no Aranha.
                        openTimer = 0;
                        if (level.Aranha != null)
                        {
                            LoadNextLevel(level.destinationLevel, level.destinationOpening, level.ghostly, gameTime, level.healths, level.Aranha.resetLevel, level.Aranha.resetNumber);
                        }
                        else
                            LoadNextLevel(level.destinationLevel, level.destinationOpening, level.ghostly, gameTime, level.healths, level.Sandman.resetLevel, level.Sandman.resetNumber);
                    }
                }
            }

            // Updates registered components, including gamer services.
            base.Update(gameTime);
        }
        #region Drawing

        /// <summary>
        /// Draws the game and the menu interface
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);

            // The purchase picture is centered on screen over the black clear.
            if (buyNow)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(LM.buy, new Vector2((GraphicsDevice.Viewport.Width / 2) - (LM.buy.Width / 2), (GraphicsDevice.Viewport.Height / 2) - (LM.buy.Height / 2)), Color.White);
                spriteBatch.End();

            }

            // The card is chosen by pastEnd in steps of 200 frames, checked from the highest
            // threshold down. For example, at 1620 every test down to 1700 fails and the one above
            // 1500 matches, showing the Sift card. The first 300 frames show the title image, and
            // past 3100 the closing message stays until Update returns to the title at 3300.
            if (end)
            {
                
                TheEnd = LM.theEnd;
                SiftYay = LM.siftYay;
                AranhaYay = LM.aranhaYay;

                ActionShot1 = LM.Action1;
                ActionShot2 = LM.Action2;
                ActionShot3 = LM.Action3;
                ActionShot4 = LM.Action4;
                ActionShot5 = LM.Action5;
                ActionShot6 = LM.Action6;

                FaceConcept = LM.faceConcept;
                AranhaConcept = LM.aranhaConcept;
                SiftConcept = LM.siftConcept;

                spriteBatch.Begin();
                if (pastEnd > 3100)
                {
                    nextCredit = "Look forward to seeing more free updates on Figment!";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 2)), Color.White);
                    nextCredit = "New levels.. new special moves.. new enemies.. more puzzles, more bosses!";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 2 + 2 * creditFont.LineSpacing)), Color.White);
                    spriteBatch.Draw(TheEnd, new Vector2(GraphicsDevice.Viewport.Width / 2 - TheEnd.Width / 2, (GraphicsDevice.Viewport.Height / 4 - TheEnd.Height / 2)), Color.White);
                }
                else if (pastEnd > 2900)
                {

                    nextCredit = "Creeper";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    // endSprite is shared by all the enemy cards. Each frame it is switched to
                    // that card's animation and drawn mirrored at three quarters of the screen
                    // height.
                    endSprite.PlayAnimation(LM.bossAngryAnimation);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                }
                else if (pastEnd > 2700)
                {
                    nextCredit = "Charger";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    endSprite.PlayAnimation(LM.ChargerDazeAnimation);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                }
                else if (pastEnd > 2500)
                {
                    nextCredit = "DragonFly";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    endSprite.PlayAnimation(LM.DFlyIdleAnimation);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                }
                else if (pastEnd > 2300)
                {
                    nextCredit = "Wasp";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    endSprite.PlayAnimation(LM.WaspCreditAnimation);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                }
                else if (pastEnd > 2100)
                {
                    nextCredit = "Bully";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    endSprite.PlayAnimation(LM.BullyIdleAnimation);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                }
                else if (pastEnd > 1900)
                {
                    nextCredit = "Dog";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    endSprite.PlayAnimation(LM.DogWalkAnimation);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                }
                else if (pastEnd > 1700)
                {
                    nextCredit = "Aranha";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height * 4 / 5)), Color.White);
                    endSprite.PlayAnimation(LM.SiftCast);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                    spriteBatch.Draw(AranhaYay, new Vector2(GraphicsDevice.Viewport.Width / 2 - AranhaYay.Width / 2, (GraphicsDevice.Viewport.Height / 4 - AranhaYay.Height / 2)), Color.White);
                }
                else if (pastEnd > 1500)
                {
                    nextCredit = "Sift";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height * 4 / 5)), Color.White);
                    endSprite.PlayAnimation(LM.AranhaCast);
                    endSprite.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height * 3 / 4), SpriteEffects.FlipHorizontally);
                    spriteBatch.Draw(SiftYay, new Vector2(GraphicsDevice.Viewport.Width / 2 - SiftYay.Width / 2, (GraphicsDevice.Viewport.Height / 4 - SiftYay.Height / 2)), Color.White);
                
                
                }
                else if (pastEnd > 1300)
                {
                    // The cast card and the staff cards before it show two action pictures,
                    // centered at a quarter and three quarters of the height.
                    nextCredit = "-The Cast-";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 2)), Color.White);
                    spriteBatch.Draw(ActionShot5, new Vector2(GraphicsDevice.Viewport.Width / 2 - ActionShot5.Width / 2, (GraphicsDevice.Viewport.Height / 4 - ActionShot5.Height / 2)), Color.White);
                    spriteBatch.Draw(ActionShot6, new Vector2(GraphicsDevice.Viewport.Width / 2 - ActionShot6.Width / 2, (GraphicsDevice.Viewport.Height * 3 / 4 - ActionShot6.Height / 2)), Color.White);
                }
                else if (pastEnd > 1100)
                {
                    nextCredit = "Special Thanks to...";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 2 - creditFont.LineSpacing)), Color.White);
                    nextCredit = "The Doctor and Mongolian Chop Squad";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 2)), Color.White);
                    spriteBatch.Draw(ActionShot3, new Vector2(GraphicsDevice.Viewport.Width / 2 - ActionShot3.Width / 2, (GraphicsDevice.Viewport.Height / 4 - ActionShot3.Height / 2)), Color.White);
                    spriteBatch.Draw(ActionShot4, new Vector2(GraphicsDevice.Viewport.Width / 2 - ActionShot4.Width / 2, (GraphicsDevice.Viewport.Height * 3 / 4 - ActionShot4.Height / 2)), Color.White);
                }
                else if (pastEnd > 900)
                {
                    nextCredit = "Testers, Supporters and All-Around Good Guys";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 2 - creditFont.LineSpacing)), Color.White);
                    nextCredit = "Alan Brook, Tom Fielding, Peter Vale";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 2)), Color.White);
                    spriteBatch.Draw(ActionShot1, new Vector2(GraphicsDevice.Viewport.Width / 2 - ActionShot1.Width / 2, (GraphicsDevice.Viewport.Height / 4 - ActionShot1.Height / 2)), Color.White);
                    spriteBatch.Draw(ActionShot2, new Vector2(GraphicsDevice.Viewport.Width / 2 - ActionShot2.Width / 2, (GraphicsDevice.Viewport.Height * 3 / 4 - ActionShot2.Height / 2)), Color.White);
                }
                else if (pastEnd > 700)
                {
                    nextCredit = "Programmer - Daniel Marsh";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    spriteBatch.Draw(FaceConcept, new Vector2(GraphicsDevice.Viewport.Width / 2 - FaceConcept.Width / 2, (GraphicsDevice.Viewport.Height * 3 / 4 - FaceConcept.Height / 2)), Color.White);
                }
                else if (pastEnd > 500)
                {
                    nextCredit = "Artist - Laura Vale";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    spriteBatch.Draw(AranhaConcept, new Vector2(GraphicsDevice.Viewport.Width / 2 - AranhaConcept.Width / 2, (GraphicsDevice.Viewport.Height * 3 / 4 - AranhaConcept.Height / 2)), Color.White);
                }
                else if (pastEnd > 300)
                {
                    nextCredit = "Director - Carlos Brennan";
                    spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, (GraphicsDevice.Viewport.Height / 4)), Color.White);
                    spriteBatch.Draw(SiftConcept, new Vector2(GraphicsDevice.Viewport.Width / 2 - SiftConcept.Width / 2, (GraphicsDevice.Viewport.Height * 3 / 4 - SiftConcept.Height / 2)), Color.White);
                }
                else
                {
                    // The first 300 ending frames show the title picture centered.
                    spriteBatch.Draw(title, new Vector2(GraphicsDevice.Viewport.Width / 2 - title.Width / 2, GraphicsDevice.Viewport.Height / 2 - title.Height / 2), Color.White);
                }
                spriteBatch.End();
            }
            else if (loading)
            {
                // While assets load, the loading text sits at a third of the screen with the two
                // running sprites. Once loadingtime drops below 2, the opening images take over.
                if (loadingtime > 1)
                {
                    spriteBatch.Begin();
                    graphics.GraphicsDevice.Clear(Color.Black);
                    spriteBatch.Draw(loadingText, new Vector2(GraphicsDevice.Viewport.Width / 3, GraphicsDevice.Viewport.Height / 3), Color.White);
                    loadASprite.Draw(gameTime, spriteBatch, loadASprite.Position, SpriteEffects.FlipHorizontally);
                    loadSSprite.Draw(gameTime, spriteBatch, loadSSprite.Position, SpriteEffects.FlipHorizontally);
                    spriteBatch.End();
                }
                else
                {
                    spriteBatch.Begin();
                    graphics.GraphicsDevice.Clear(Color.Black);
                    // stretchMultiple is the title-safe height divided by the image height using
                    // integer division, so it is a whole number. With a 700-pixel safe area, a
                    // 720-pixel image gives 0, so the scale stays 0.9, while a 360-pixel image
                    // gives 1. Each image is drawn at the full safe height, with its width
                    // multiplied by the scale.
                    float stretchMultiple = 0.9f;
                    if (0.1f < spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height / openingImage.Height)
                        stretchMultiple = spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height / openingImage.Height;
                    // The alpha follows openfade only once it has dropped below 1.
                    if (openfade < 1)
                    {
                        spriteBatch.Draw(openingImage, new Rectangle((int)openingPosition.X,
                            spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Y,
                            (int)(openingImage.Width * stretchMultiple), spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height), new Color(255, 255, 255, openfade));
                        // The second image is pulled left by the width the first lost to scaling,
                        // so the pair stays joined. At scale 0.9 with a 1000-pixel first image,
                        // the shift is 100 pixels.
                        spriteBatch.Draw(openingImage2, new Rectangle((int)(openingPosition2.X - openingImage.Width * (1 - stretchMultiple)),
                            spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Y,
                            (int)(openingImage2.Width * stretchMultiple), spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height), new Color(255, 255, 255, openfade));

                    }
                    else
                    {
                        spriteBatch.Draw(openingImage, new Rectangle((int)openingPosition.X,
                            spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Y,
                            (int)(openingImage.Width * stretchMultiple), spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height), Color.White);
                        spriteBatch.Draw(openingImage2, new Rectangle((int)(openingPosition2.X - openingImage.Width * (1 - stretchMultiple)),
                            spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Y,
                            (int)(openingImage2.Width * stretchMultiple), spriteBatch.GraphicsDevice.Viewport.TitleSafeArea.Height), Color.White);
                    }
                    spriteBatch.End();
                }
            }
            // Only focus control if there's no level
            else if (level == null && !end && !loading && !buyNow)
            {
                // Logo phase, run from Draw. Brightness rises 0.01 per frame. When it passes 1.4,
                // stages 2 and 3 load the title and character-select assets and brightness starts
                // falling. Below 0, the menu takes over with title music.
                if (!pastLogo)
                {
                    spriteBatch.Begin();
                    if (ready == false)
                    {
                        fade = fade + 0.01f;
                    }
                    else
                    {
                        fade = fade - 0.01f;
                    }
                    if (fade > 1.4f)
                    {
                        // This stage runs during Draw, at the peak of the fade, while the logo is
                        // fully bright.
                        LM.Load2();

                        gradient = LM.gradient;
                        grass = LM.grass;
                        hill1 = LM.hill1;
                        hill2 = LM.hill2;
                        rule = LM.rule;
                        title = LM.title;
                        tree = LM.tree;

                        // The loading-screen sprites get their animations here, before loading can
                        // start.
                        loadASprite.PlayAnimation(LM.loadASprite);
                        loadSSprite.PlayAnimation(LM.loadSSprite);

                        //character select
                        choose = LM.playerchoose;
                        aranhaSelected = LM.aranhaSelected;
                        aranhaUnselected = LM.aranhaUnselected;
                        siftSelected = LM.siftSelected;
                        siftUnselected = LM.siftUnselected;
                        drawAranha = aranhaSelected;
                        drawSift = siftUnselected;
                        oneup = LM.oneup;
                        twoup = LM.twoup;
                        pressStart = LM.pressStart;
                        cloudFront = LM.cloudFront;
                        cloudScroll = LM.cloudScroll;
                        sky = LM.sky;

                        LM.Load3();

                        //idol sprites.
                        bedRocking.PlayAnimation(LM.bedRocking);
                        bellyMonster.PlayAnimation(LM.bellyMonster);
                        teethMonster.PlayAnimation(LM.teethMonster);
                        toeMonster.PlayAnimation(LM.toeMonster);
                        aranhaTitle.PlayAnimation(LM.aranhaTitle);
                        sandmanTitle.PlayAnimation(LM.sandmanTitle);

                        ready = true;
                    }
                    // Title music starts here; this is where musicCue is first assigned.
                    if (ready && fade < 0f)
                    {
                        pastLogo = true;
                        musicCue = soundbank.GetCue("Title");
                        musicCue.Play();
                    }
                    // Color channels above 1 saturate to white, so the logo holds full brightness
                    // while fade is between 1 and 1.4, about 40 frames on each side of the peak.
                    spriteBatch.Draw(logo, new Vector2(GraphicsDevice.Viewport.Width / 2 - logo.Width / 2, GraphicsDevice.Viewport.Height / 2 - logo.Height / 2), new Color(fade, fade, fade));
                }
                else if (!intro && !buyNow)
                {
                    // Menu entries start 50 pixels down, an eighth of the play entry's width left
                    // of center. Each following entry is placed below the last by that entry's
                    // height.
                    Vector2 position = new Vector2(GraphicsDevice.Viewport.Width / 2 - (playstory.Width / 8), 50);
                    spriteBatch.Begin();

                    if (!characterSelect && !inMain)
                    {
                        spriteBatch.Draw(sky, Vector2.Zero, new Color(125, 125, 125));
                        spriteBatch.Draw(cloudFront, Vector2.Zero, new Color(125, 125, 125));
                        spriteBatch.Draw(aranhaUnselected, Vector2.Zero, new Color(125, 125, 125));
                        spriteBatch.Draw(siftUnselected, new Vector2(GraphicsDevice.Viewport.Width - drawSift.Width, 0), new Color(125, 125, 125));
                        creditY = GraphicsDevice.Viewport.TitleSafeArea.Top;

                        nextCredit = myCredits.ElementAt(0);
                        creditY = creditY + 5 + (int)bigFont.MeasureString(nextCredit).Y;
                        spriteBatch.DrawString(bigFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - bigFont.MeasureString(nextCredit).X / 2, creditY), Color.Gold);
                        nextCredit = myCredits.ElementAt(1);
                        creditY = creditY + 5 + (int)bigFont.MeasureString(nextCredit).Y;
                        spriteBatch.DrawString(bigFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - bigFont.MeasureString(nextCredit).X / 2, creditY), Color.Gold);


                        nextCredit = myCredits.ElementAt(1);
                        creditY = creditY + 5 + (int)bigFont.MeasureString(nextCredit).Y;
                        
                        for (int i = 3; i < 12; i++)
                        {
                            nextCredit = myCredits.ElementAt(i);
                            creditY = creditY + 5 + (int)creditFont.MeasureString(nextCredit).Y;
                            spriteBatch.DrawString(creditFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - creditFont.MeasureString(nextCredit).X / 2, creditY), Color.White);
                        }


                        for (int i = 12; i < maxI; i++)
                        {
                            nextCredit = myCredits.ElementAt(i);
                            creditY = creditY + 5 + (int)bigFont.MeasureString(nextCredit).Y;
                            spriteBatch.DrawString(bigFont, nextCredit, new Vector2(GraphicsDevice.Viewport.Width / 2 - bigFont.MeasureString(nextCredit).X / 2, creditY), Color.Goldenrod);

                        }
                        creditY = 20;


                    }

                    // Drawn back to front: tiled sky gradient, tiled rule strip, far hills, trees
                    // at half scale, near hills, black silhouettes of the characters and monsters,
                    // grass, title, then menu. Each scrolling layer is drawn twice, one hill width
                    // apart, so the wrap back to 0 stays seamless.
                    if (inMain)
                    { 
                        //draw BLOOOOODDYYY background no matter tthe screen size (sorta works lessen hills as image size increases)
                        for (int i = 0; i < GraphicsDevice.Viewport.Width; i = i + gradient.Width)
                        {
                            // Tiles start at x 0 and repeat by texture width until they pass the
                            // right edge, so the row covers any viewport width.
                            spriteBatch.Draw(gradient, new Vector2(i, (-hill1.Height / 4)), Color.White);
                        }

                        for (int i = 0; i < GraphicsDevice.Viewport.Width; i = i + rule.Width)
                        {
                            spriteBatch.Draw(rule, new Vector2(i, (hill1.Height * 3 / 4) + rule.Height), Color.White);
                        }
                        spriteBatch.Draw(hill2, new Vector2(place4, (-hill1.Height / 4)), Color.White);
                        spriteBatch.Draw(hill2, new Vector2(place4 + hill1.Width, (-hill1.Height / 4)), Color.White);
                        spriteBatch.Draw(tree, new Vector2(place3, tree.Height / 2 - (hill1.Height / 4)), null, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.FlipHorizontally, 0);
                        spriteBatch.Draw(tree, new Vector2(place3 + hill1.Width, tree.Height / 2 - (hill1.Height / 4)), null, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.FlipHorizontally, 0);
                        spriteBatch.Draw(hill1, new Vector2(place2, (-hill1.Height / 4)), Color.White);
                        spriteBatch.Draw(hill1, new Vector2(place2 + hill1.Width, (-hill1.Height / 4)), Color.White);
                        // Characters are placed from a tenth of the width, and monsters from the
                        // right edge, using the teeth monster's frame width as spacing.
                        aranhaTitle.Draw(gameTime, spriteBatch, new Vector2(100 + GraphicsDevice.Viewport.Width / 10, hill1.Height * 3 / 4), SpriteEffects.FlipHorizontally, Color.Black);
                        sandmanTitle.Draw(gameTime, spriteBatch, new Vector2(100 + aranhaTitle.Animation.FrameWidth / 2 + GraphicsDevice.Viewport.Width / 10, hill1.Height * 3 / 4), SpriteEffects.FlipHorizontally, Color.Black);
                        teethMonster.Draw(gameTime, spriteBatch, new Vector2(-100 + GraphicsDevice.Viewport.Width - teethMonster.Animation.FrameWidth / 2, hill1.Height * 3 / 4), SpriteEffects.None, Color.Black);
                        toeMonster.Draw(gameTime, spriteBatch, new Vector2(-100 + GraphicsDevice.Viewport.Width - teethMonster.Animation.FrameWidth - 50, hill1.Height * 3 / 4), SpriteEffects.None, Color.Black);
                        bellyMonster.Draw(gameTime, spriteBatch, new Vector2(-100 + GraphicsDevice.Viewport.Width - 3 * (teethMonster.Animation.FrameWidth / 2) - 75 , hill1.Height * 3 / 4), SpriteEffects.None, Color.Black);
                        bedRocking.Draw(gameTime, spriteBatch, new Vector2(-100 + GraphicsDevice.Viewport.Width - teethMonster.Animation.FrameWidth - 55, hill1.Height * 3 / 4 - 70), SpriteEffects.None, Color.Black);
                        spriteBatch.Draw(grass, new Vector2(place1, (hill1.Height * 3 / 4) - (grass.Height)), Color.White);
                        spriteBatch.Draw(grass, new Vector2(place1 + hill1.Width, (hill1.Height * 3 / 4) - (grass.Height)), Color.White);
                        // The title is drawn at 0.7 scale, so offsetting by 7/20 of its width,
                        // half of 0.7, centers it. On a 1280 screen, a 1000-pixel title starts at
                        // 640 - 350 = 290.
                        spriteBatch.Draw(title, new Vector2(GraphicsDevice.Viewport.Width / 2 - title.Width * 7 / 20, hill1.Height * 3 / 4 + title.Height / 5 -20), null, Color.White, 0, Vector2.Zero, .7f, SpriteEffects.None, 0);
                        foreach (MenuEntry menuEntry in menuEntries)
                        {
                            menuEntry.Draw(position, gameTime, spriteBatch);
                            position.Y = position.Y + menuEntry.Height();
                        }
                         
                    }
                    if(characterSelect)
                    {
                        // Character select: sky, clouds scrolling with the slowest layer offset,
                        // then the two portraits, which input toggles between their selected and
                        // unselected pictures.
                        spriteBatch.Draw(sky, Vector2.Zero, Color.White);
                        spriteBatch.Draw(cloudScroll, new Vector2(place4, 0), Color.White);
                        spriteBatch.Draw(cloudScroll, new Vector2(place4 + cloudScroll.Width, 0), Color.White);
                        spriteBatch.Draw(cloudFront, Vector2.Zero, Color.White);
                        spriteBatch.Draw(drawAranha, Vector2.Zero, Color.White);
                        spriteBatch.Draw(drawSift, new Vector2(GraphicsDevice.Viewport.Width - drawSift.Width, 0), Color.White);
                        // The prompt blinks. pressStartTimer runs from 0 to 40 and wraps, and the
                        // prompt shows while it is 21 to 40, which is 20 of every 41 frames. Trial
                        // mode shows the full-version-only picture in place of press start.
                        if (pressStartTimer > 20)
                        {
                            spriteBatch.Draw(choose, new Vector2(GraphicsDevice.Viewport.Width / 2 - choose.Width / 2, choose.Height / 2), Color.White);
                            if (!multiplayer && !Guide.IsTrialMode)
                            {
                                spriteBatch.Draw(pressStart, new Vector2(GraphicsDevice.Viewport.Width / 2 - pressStart.Width / 2, GraphicsDevice.Viewport.Height - (pressStart.Height * 3 / 2)), Color.White);
                            }
                            else if (Guide.IsTrialMode)
                            {
                                spriteBatch.Draw(LM.onlyfull, new Vector2(GraphicsDevice.Viewport.Width / 2 - pressStart.Width / 2, GraphicsDevice.Viewport.Height - (pressStart.Height * 3 / 2)), Color.White);
                            }
                        }
                        pressStartTimer++;
                        if (pressStartTimer > 40)
                        {
                            pressStartTimer = 0;
                        }
                        // The 1UP marker goes under player one's character: Aranha on the left at
                        // a tenth of the width, or Sandman on the right at five sixths. 2UP goes
                        // under the other character.
                        if (player1 == playerSelect.aranha)
                        {
                            spriteBatch.Draw(oneup, new Vector2(GraphicsDevice.Viewport.Width / 10, GraphicsDevice.Viewport.Height * 3 / 4), Color.White);
                            if (multiplayer)
                            {
                                spriteBatch.Draw(twoup, new Vector2(GraphicsDevice.Viewport.Width * 5 / 6, GraphicsDevice.Viewport.Height * 3 / 4), Color.White);
                            }
                        }
                        else
                        {
                            spriteBatch.Draw(oneup, new Vector2(GraphicsDevice.Viewport.Width * 5 / 6, GraphicsDevice.Viewport.Height * 3 / 4), Color.White);
                            if (multiplayer)
                            {
                                spriteBatch.Draw(twoup, new Vector2(GraphicsDevice.Viewport.Width / 10, GraphicsDevice.Viewport.Height * 3 / 4), Color.White);
                            }
                        }
                    }
                    if (loading)
                    {
                        spriteBatch.Draw(controlBackground, Vector2.Zero, Color.Black);
                    }
                }

                

              
                spriteBatch.End();
            }
            // The level draws itself, then the death wipe on top. The wipe is two 2W rectangles,
            // the second flipped, placed at deathposition minus 2W and at deathposition. At rest
            // both sit left of the screen. At 0 the flipped one spans 0 to 2560 and hides the
            // level swap.
            if (level != null && !loading && !pause)
            {
                level.Draw(gameTime, spriteBatch);
                spriteBatch.Begin();
                spriteBatch.Draw(deathImage, new Rectangle(deathposition - GraphicsDevice.Viewport.Width * 2, 0, GraphicsDevice.Viewport.Width * 2, BackBufferHeight), Color.Black);
                spriteBatch.Draw(deathImage, new Rectangle(deathposition, 0, GraphicsDevice.Viewport.Width * 2, BackBufferHeight), null, Color.Black, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
                spriteBatch.End();
            }
            // Display HUD, when loaded
            if (!loading)
            {
                // DrawHud is called outside loading as well, but everything it draws depends on a
                // level being present.
                DrawHud(gameTime);
            }

            base.Draw(gameTime);
        }
        #region HUD

        /// <summary>
        /// Draws hud overlay
        /// </summary>
        /// <param name="gameTime"></param>
        private void DrawHud(GameTime gametime)
        {
            //using alphablend, cause it doesnt matter at this time
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 hudLocation = new Vector2(titleSafeArea.X, titleSafeArea.Y);
            // Center of the title-safe area, used to center a status picture.
            Vector2 center = new Vector2(titleSafeArea.X + titleSafeArea.Width / 2.0f,
                titleSafeArea.Y + titleSafeArea.Height / 2.0f);
            if (level != null)
            {
                // Fade to black between levels. transfer grows by frame seconds while the level is
                // finished, about 0.016 per 16 ms frame, and shrinks afterwards. Both characters'
                // loadtimer is held at 10 the whole time. Update reads transfer to load the next
                // level once it passes 1.3.
                if (level.finished)
                {
                    //fade to black!
                    transfer = transfer + (gametime.ElapsedGameTime.Milliseconds / 1000f);
                    if (level.Aranha != null)
                        level.Aranha.loadtimer = 10;
                    if (level.Sandman != null)
                        level.Sandman.loadtimer = 10;
                }
                else if (transfer > 0)
                {
                    transfer = transfer - (gametime.ElapsedGameTime.Milliseconds / 1000f);
                    if (level.Aranha != null)
                        level.Aranha.loadtimer = 10;
                    if (level.Sandman != null)
                        level.Sandman.loadtimer = 10;
                }
                // The overlay stretches the rule texture over twice the viewport from a
                // quarter-screen offset. It is tinted black with transfer as alpha, so values of 1
                // or more draw fully opaque.
                spriteBatch.Draw(level.LM.rule, new Rectangle(-GraphicsDevice.Viewport.Width / 4, -GraphicsDevice.Viewport.Height / 4, GraphicsDevice.Viewport.Width * 2, GraphicsDevice.Viewport.Height * 2), null, new Color(0, 0, 0, transfer), 0f, Vector2.Zero, SpriteEffects.None, .99f);
            }
            if (level != null && !pause)
            {
                // Aranha's bar is anchored at W - 225 and grows left by 2.7 pixels per HP. At 100
                // HP it is 270 pixels wide, spanning W - 495 to W - 225.
                if (player1 == playerSelect.aranha || player2 == playerSelect.aranha)
                {
                    spriteBatch.Draw(aranhahealthbg, new Vector2(GraphicsDevice.Viewport.Width - aranhahealthbg.Width - 120, 10), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .97f);
                    // Below 50 HP the bar blinks. The timer cycles from 0 to 4, and the bar is red
                    // on 3 and 4 and white on 0 to 2.
                    if (level.Aranha.HP < 50)
                    {
                        if (aranhaDrawTimer > 2)
                        {
                            spriteBatch.Draw(healthbar, new Rectangle(GraphicsDevice.Viewport.Width - 225 - (int)(2.7 * level.Aranha.HP), 52, (int)(2.7 * level.Aranha.HP), 20), null, Color.Red, 0, Vector2.Zero, SpriteEffects.None, .98f);
                        }
                        else
                        {
                            spriteBatch.Draw(healthbar, new Rectangle(GraphicsDevice.Viewport.Width - 225 - (int)(2.7 * level.Aranha.HP), 52, (int)(2.7 * level.Aranha.HP), 20), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, .98f);
                        }
                        if (aranhaDrawTimer == 4)
                            aranhaDrawTimer = 0;
                        else
                            aranhaDrawTimer++;
                    }
                    else
                    {
                        spriteBatch.Draw(healthbar, new Rectangle(GraphicsDevice.Viewport.Width - 225 - (int)(2.7 * level.Aranha.HP), 52, (int)(2.7 * level.Aranha.HP), 20), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, .98f);
                    }

                    // One half-size icon per available assist, up to three, placed 100 pixels
                    // apart leftward from W - 300.
                    if (level.aranhaAssist > 0)
                    {
                        spriteBatch.Draw(aranhaAssistIcon, new Rectangle(GraphicsDevice.Viewport.Width - 300, 100, aranhaAssistIcon.Width / 2, aranhaAssistIcon.Height / 2), Color.White);
                    }
                    if (level.aranhaAssist > 1)
                    {
                        spriteBatch.Draw(aranhaAssistIcon, new Rectangle(GraphicsDevice.Viewport.Width - 400, 100, aranhaAssistIcon.Width / 2, aranhaAssistIcon.Height / 2), Color.White);
                    }
                    if (level.aranhaAssist > 2)
                    {
                        spriteBatch.Draw(aranhaAssistIcon, new Rectangle(GraphicsDevice.Viewport.Width - 500, 100, aranhaAssistIcon.Width / 2, aranhaAssistIcon.Height / 2), Color.White);
                    }
                }

                if (player1 == playerSelect.sandman || player2 == playerSelect.sandman)
                {
                    // Sandman's bar is anchored at x 240, y 97 and grows right by 2.7 pixels per
                    // HP, blinking below 50 HP like Aranha's.
                    spriteBatch.Draw(sandmanhealthbg, new Vector2(120, 20), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .97f);
                    if (level.Sandman.HP < 50)
                    {
                        if (sandmanDrawTimer > 2)
                        {
                            spriteBatch.Draw(healthbar, new Rectangle(240, 97, (int)(level.Sandman.HP *2.7), 20), null, Color.Red, 0, Vector2.Zero, SpriteEffects.None, .98f);
                        }
                        else
                        {
                            spriteBatch.Draw(healthbar, new Rectangle(240, 97, (int)(level.Sandman.HP * 2.7), 20), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, .98f);
                        }
                        if (sandmanDrawTimer == 4)
                            sandmanDrawTimer = 0;
                        else
                            sandmanDrawTimer++;
                    }
                    else
                    {
                        spriteBatch.Draw(healthbar, new Rectangle(240, 97, (int)(level.Sandman.HP * 2.7), 20), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, .98f);
                    }
                    // One full-size icon per available assist, up to three, placed 100 pixels
                    // apart rightward from x 250.
                    if (level.sandmanAssist > 0)
                    {
                        spriteBatch.Draw(sandmanAssistIcon, new Vector2(250, 30), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .96f);
                    }
                    if (level.sandmanAssist > 1)
                    {
                        spriteBatch.Draw(sandmanAssistIcon, new Vector2(350, 30), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .96f);
                    }
                    if (level.sandmanAssist > 2)
                    {
                        spriteBatch.Draw(sandmanAssistIcon, new Vector2(450, 30), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .96f);
                    }
                }
                
            }
                
            // The level's own fade darkens the whole viewport with level.fade as alpha. Zero skips
            // the draw.
            if (level != null && !pause && level.fade != 0)
            {
                spriteBatch.Draw(LM.rule, new Rectangle(GraphicsDevice.Viewport.X, GraphicsDevice.Viewport.Y, GraphicsDevice.Viewport.Width, spriteBatch.GraphicsDevice.Viewport.Height), new Color(0, 0, 0, level.fade));
            }

            // Pause screen: the pause gradient is tiled across the width at y 50 with a rule strip
            // tiled under the header. The header, controller diagram and pause legend are
            // centered, and the menu and game captions sit toward the left and right of the
            // title-safe area.
            if (level != null && pause)
            {
                for (int i = 0; i < GraphicsDevice.Viewport.Width; i = i + level.LM.pauseGradient.Width)
                {
                    spriteBatch.Draw(level.LM.pauseGradient, new Vector2(i, 50), Color.White);
                }

                for (int i = 0; i < GraphicsDevice.Viewport.Width; i = i + rule.Width)
                {
                    spriteBatch.Draw(rule, new Vector2(i, (level.LM.pauseFigment.Height) + rule.Height + 50), Color.White);
                }
                spriteBatch.Draw(level.LM.pauseFigment, new Vector2(GraphicsDevice.Viewport.Width / 2 - level.LM.pauseFigment.Width / 2, 50), Color.White);
                spriteBatch.Draw(level.LM.pauseController, new Vector2(GraphicsDevice.Viewport.Width / 2 - level.LM.pauseController.Width / 2, level.LM.pauseFigment.Height + 100), Color.White);
                spriteBatch.Draw(level.LM.pausePause, new Vector2(GraphicsDevice.Viewport.Width / 2 - level.LM.pausePause.Width / 2, level.LM.pauseController.Height + level.LM.pauseFigment.Height + 100), Color.White);
                spriteBatch.Draw(level.LM.pauseMenu, new Vector2(titleSafeArea.X + level.LM.pauseMenu.Width / 4 - 100, level.LM.pauseController.Height + level.LM.pauseFigment.Height + 100), Color.White);
                spriteBatch.Draw(level.LM.pauseGame, new Vector2(titleSafeArea.X + titleSafeArea.Width - level.LM.pauseMenu.Width - level.LM.pauseMenu.Width / 4 + 100, level.LM.pauseController.Height + level.LM.pauseFigment.Height + 100), Color.White);
            }

            Texture2D status = null;
            if (level != null)
            {
                if (level.Aranha != null)
                { 
                    if (!level.Aranha.IsAlive)
                    {
                    }
                }
                else
                {
                    if (!level.Sandman.IsAlive)
                    {
                    }
                }

                if (level.ReachedExit)
                {
                }
            }

            if (status != null)
            {
                // Draw status message
                Vector2 statusSize = new Vector2(status.Width, status.Height);
                spriteBatch.Draw(status, center - statusSize / 2, null, Color.White, 0,
                    Vector2.Zero, 1, SpriteEffects.None, .99f);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws shadowed text each in its own corner of the viewport.
        /// </summary>
        private void DrawShadowedString(SpriteFont font, string value, Vector2 position, Color color)
        {
            // set .99f layer, so its on top of everything off screen
            spriteBatch.DrawString(font, value, position + new Vector2(1.0f, 1.0f), Color.Black, 0, Vector2.Zero, 0, SpriteEffects.None, .99f);
            // Drawn second, so the colored text lies over the black copy offset one pixel down and
            // right.
            spriteBatch.DrawString(font, value, position, color, 0, Vector2.Zero, 0, SpriteEffects.None, .99f);
        }

        #endregion

        #endregion

        /// <summary>
        /// Reads credits/Credits.txt under the title's Content folder into a fresh list, one entry
        /// per line including blank ones, with maxI as the count. The credits drawing indexes these
        /// lines by number up to maxI.
        /// </summary>
        private void readCredits()
        {
            string levelPath;

            levelPath = string.Format("credits/Credits.txt");
            levelPath = System.IO.Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);

            maxI = 0;
            myCredits = new List<string>();
            using (System.IO.StreamReader reader = new System.IO.StreamReader(levelPath))
            {

                String credit = reader.ReadLine();
                while (credit != null)
                {
                    maxI++;
                    myCredits.Add(credit);
                    credit = reader.ReadLine();
                }
            }
           

        }


        //check for active controller
        private static bool IsActiveGamePad(GamePadState gamePadState)
        {
            // A connected pad counts as active if any face, shoulder, stick-click, Start, Back or
            // d-pad button is down. Triggers and stick deflection do not count, and a disconnected
            // pad returns false.
            if (gamePadState.IsConnected)
            {
                return gamePadState.Buttons.A == ButtonState.Pressed ||
                    gamePadState.Buttons.B == ButtonState.Pressed ||
                    gamePadState.Buttons.X == ButtonState.Pressed ||
                    gamePadState.Buttons.Y == ButtonState.Pressed ||
                    gamePadState.Buttons.Start == ButtonState.Pressed ||
                    gamePadState.Buttons.Back == ButtonState.Pressed ||
                    gamePadState.Buttons.LeftShoulder == ButtonState.Pressed ||
                    gamePadState.Buttons.RightShoulder == ButtonState.Pressed ||
                    gamePadState.Buttons.LeftStick == ButtonState.Pressed ||
                    gamePadState.Buttons.RightStick == ButtonState.Pressed ||
                    gamePadState.DPad.Up == ButtonState.Pressed ||
                    gamePadState.DPad.Left == ButtonState.Pressed ||
                    gamePadState.DPad.Right == ButtonState.Pressed ||
                    gamePadState.DPad.Down == ButtonState.Pressed;
            }

            return false;
        }
        private static readonly TimeSpan WarningTime = TimeSpan.FromSeconds(30.0);

        public int levelMax = 3;
    }
}
