/*
 * Builds a side-scrolling level from a text grid and runs it each frame. LoadTiles turns every
 * character into a Tile, and many characters also create enemies, hazards, platforms, exits,
 * triggers or the player characters inside the SpriteManager; exit, power-up and fluff details
 * come from separate dot-separated tables matched by level, sublevel and tile position. Update
 * plays a portal entry first, then steps the sprite manager, triggers, platforms and balls and
 * applies movement blocks, deaths and exits. Draw moves the camera, eases zoom, push and shake,
 * then draws parallax layers, tiles, sprites and overlays.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Figment1.Sprites;
#endregion

namespace Figment1
{
    class Level : IDisposable
    {
        #region Fields
        /// <summary>
        /// Index of the last background layer Draw renders; the loop is inclusive, so with the four
        /// layers built in the constructor the value must stay at most 3.
        /// </summary>
        const int EntityLayer = 3;
        const int PointsPerSecond = 5;

        // Physical structure of the level.
        private Tile[,] tiles;
        /// <summary>
        /// Four parallax layers, built at the end of the constructor from LoadManager textures and
        /// drawn before the world in their own unscaled batch.
        /// </summary>
        private Layer[] layers;

        /// <summary>
        /// Set on sublevel 20 once the toy boss has been replaced by props; from then on leavetimer
        /// counts down and the level exits when it drops below 1.
        /// </summary>
        public bool startleave = false;
        /// <summary>
        /// Decremented only on updates where spriteManager.toyBoss is null, so 300 means 300 such
        /// updates before OnExitReached is called with destination (99, 99).
        /// </summary>
        public int leavetimer = 300;
        /// <summary>
        /// Alpha of the front portal during the entry sequence; after the portal animation reaches
        /// its last frame it loses elapsed milliseconds / 500 per update, so it empties in about
        /// half a second, and at zero or below the front portal is dropped.
        /// </summary>
        public float portalFade = 1.0f;
        /// <summary>
        /// Camera nudge offsets in pixels, moved in steps of 5 by the characters' push state in
        /// Draw and clamped to -150..150.
        /// </summary>
        public int xpush = 0;
        public int ypush = 0;
        /// <summary>
        /// On sublevel 20 this makes fade grow by 0.01 per update; it is set when the toy boss
        /// reports done but is not yet dead.
        /// </summary>
        public bool startfade = false;
        /// <summary>
        /// Copied from the constructor's intrial argument; on sublevel 6 it lets fade grow while
        /// the boss fight is on.
        /// </summary>
        public bool trialfade = false;
        public float fadetrial = 0.0f;
        /// <summary>
        /// Shared counter for the sublevel 6 and 20 fades; on sublevel 20, passing 2.9 (roughly 290
        /// updates from zero) ends the toy boss and resets it to 0.
        /// </summary>
        public float fade = 0f;
        // Entities in the level.
        private Aranha aranha;
        /// <summary>
        /// Player characters: either may be null in single-player and both exist only when
        /// multiplayer is true. LoadStartTile creates them, so they stay null until the tile scan
        /// reaches the chosen start.
        /// </summary>
        private Sandman sandman;
        /// <summary>
        /// True puts both characters at the same start tile and enables the leash, the split zoom
        /// target and the combined camera focus.
        /// </summary>
        public bool multiplayer;
        /// <summary>
        /// Which character each player controls; in single-player player1 decides the lone
        /// character, and anything but aranha yields Sandman.
        /// </summary>
        public playerSelect player1;
        /// <summary>
        /// The level file path passed to the constructor, kept as given.
        /// </summary>
        public String myString;
        public playerSelect player2;
        /// <summary>
        /// While true, each Draw jitters the camera by -5..4 pixels on both axes and decrements
        /// shaketimer; shake turns itself off once the timer drops below 1.
        /// </summary>
        public bool shake;
        public int shaketimer = 0;
        /// <summary>
        /// Set by triggerEvent when a sublevel 6 or 20 boss trigger fires; switches Draw and
        /// ScrollCamera to their fixed or widened boss framing.
        /// </summary>
        public bool inBoss = false;
        /// <summary>
        /// Latched on sublevel 20 the first update the sprite manager's boss has HP below 1.
        /// </summary>
        public bool bossdone = false;
        private Microsoft.Xna.Framework.Audio.Cue SoundCue;
        /// <summary>
        /// True when the constructor gets a negative entrance number; the start is then taken from
        /// a '|' checkpoint tile instead of a '1' tile.
        /// </summary>
        public bool rezz = false;
        List<Gem> gems = new List<Gem>();
        /// <summary>
        /// Camera focus helper: in two-player it holds the players' X midpoint and then their Y
        /// midpoint during ScrollCamera; otherwise it is counted down by 1 per call toward 0.
        /// </summary>
        public float middlepos = 0;

        /// <summary>
        /// Owns every object the tile loaders create; Update and Draw hand most per-frame work to
        /// it.
        /// </summary>
        SpriteManager spriteManager = new SpriteManager();

        /// <summary>
        /// Portal sprites and animations for the entry sequence; the sprites exist only when
        /// portaledIn starts false, and each is set to null when its part of the sequence ends.
        /// </summary>
        public Sprite portalback;
        public Sprite portalfront;
        public Animation inPortal;
        public Animation frontPortal;
        public Animation outPortal;
        /// <summary>
        /// False only when the constructor gets sublevel 0 and entrance 0; Update then plays the
        /// portal entry and skips all other simulation until it sets this back to true.
        /// </summary>
        public bool portaledIn = true;
        public int transfer = 0;
        /// <summary>
        /// Filled by OnExitReached with Aranha's HP in X and Sandman's in Y, 0 for an absent
        /// character, the same layout the constructor reads from its healths argument.
        /// </summary>
        public Vector2 healths = new Vector2(0, 0);
        /// <summary>
        /// Filled by OnExitReached in multiplayer: 1 when Aranha is a ghost, 2 when Sandman is,
        /// else 0, matching the constructor's ghost argument.
        /// </summary>
        public int ghostly = 0;
        /// <summary>
        /// Supplies textures, animations and particle assets; it is set before LoadTiles runs
        /// because the tile loaders read from it.
        /// </summary>
        public LoadManager LM;

        // Key locations in the level.

        private Vector2 start;
        //environmental variables
        public int levelID;
        /// <summary>
        /// Shifts the camera's horizontal dead zone right in two-player; grows by 10 per
        /// ScrollCamera while the players are over 1000 px apart, up to 410, and shrinks by 10 once
        /// they are closer.
        /// </summary>
        float marginMod;
        public int sublevelID;
        /// <summary>
        /// Counter of start candidates seen so far in the scan: it counts up from 0 over '1' tiles,
        /// or down from -1 over '|' tiles when rezz is set.
        /// </summary>
        private int currentEnt = 0;
        /// <summary>
        /// Which start candidate to use: n of 0 or more picks the (n+1)th '1' tile in scan order,
        /// -n picks the nth '|' tile.
        /// </summary>
        public int entrence = 0;
        /// <summary>
        /// Viewport width from the constructor; the gate check in Update treats cameraXPosition
        /// plus this as the camera's right edge.
        /// </summary>
        private int screenwidth = 0;
        /// <summary>
        /// Set by OnExitReached; together with destinationLevel and destinationOpening it tells the
        /// owner of the level where to go next.
        /// </summary>
        public bool finished = false;
        /// <summary>
        /// (-1, -1) and -1 until an exit is reached; afterwards the next level/sublevel pair and
        /// the opening number.
        /// </summary>
        public Vector2 destinationLevel = new Vector2(-1, -1);
        public int destinationOpening = -1;

        /// <summary>
        /// Current and target world zoom; Draw moves currentscalar 0.01 per call toward the target
        /// and stops within 0.01. Targets used are 0.8 normally, 0.5 when two players are far apart
        /// and 0.6 in boss fights.
        /// </summary>
        public float currentscalar = .8f;
        public float destinationscalar = .8f;

        /// <summary>
        /// Number for the next checkpoint; each '|' tile takes the current value and lowers it, so
        /// checkpoints are numbered -1, -2, -3 in scan order.
        /// </summary>
        public int curcheck = -1;
        Sun sun;
        public Gate gate;
        /// <summary>
        /// Scratch value for the animated-tile Draw: 16 while building the source rectangle of a
        /// 48-pixel-high strip, 0 otherwise.
        /// </summary>
        public int tileoffset = 0;
        private bool debugMode;
        /// <summary>
        /// Extra vertical camera offset; each 0.01 zoom step in Draw moves it 10 px the other way,
        /// so zooming out from 0.8 to 0.5 raises it by about 300.
        /// </summary>
        private float cameraYadd = 200;
        /// <summary>
        /// Shake offsets, refreshed only while shake is true, so the last values stay in the world
        /// transform after shaking stops.
        /// </summary>
        private float cameraXshake = 0;
        private float cameraYshake = 0;

        /// <summary>
        /// Top-left of the view in unscaled world pixels, moved by ScrollCamera and by the boss
        /// framing in Draw, and clamped to the level in ScrollCamera.
        /// </summary>
        private float cameraXPosition;
        private float cameraYPosition;
      
        // Level game state.
        public Random random = new Random(354668); // Arbitrary, but constant seed

        private int score;
        private bool reachedExit;
        /// <summary>
        /// Assist counters spent by Assist, Shield and Pull; an Aranha action spends sandmanAssist
        /// and a Sandman action spends aranhaAssist.
        /// </summary>
        public int aranhaAssist = 0;
        public int sandmanAssist = 0;
        private List<Enemy> enemies = new List<Enemy>();
        /// <summary>
        /// Triggers created by the '!', '@', '#' and '$' tiles; triggerEvent appends follow-up
        /// triggers during play.
        /// </summary>
        private List<Trigger> triggers = new List<Trigger>();
        private List<restartPosition> restarts = new List<restartPosition>();
        private SoundEffect exitReachedSound;
        public bool dashAward = false;
        /// <summary>
        /// Controller index for each player, handed to the sprite manager in LoadStartTile.
        /// </summary>
        public PlayerIndex p1pix;
        public PlayerIndex p2pix;
        #endregion

        #region Properties
        /// <summary>
        /// Null when this level did not create Aranha; Sandman below likewise.
        /// </summary>
        public Aranha Aranha
        {
            get { return aranha; }
        }

        public Sandman Sandman
        {
            get { return sandman; }
        }


        public int Score
        {
            get { return score; }
        }

        private static readonly Point InvalidPosition = new Point(-1, -1);

        public bool ReachedExit
        {
            get { return reachedExit; }
        }
        /// <summary>
        /// Static, so it is shared by every Level: each constructor replaces it, and Content and
        /// Dispose act on the most recently created one.
        /// </summary>
        private static ContentManager content;

        public static ContentManager Content
        {
            get { return content; }
        }
        #endregion

        #region Loading

        /// <summary>
        /// Order matters: LoadTiles creates the characters, so the checkpoint, ghost and HP
        /// settings only take effect after it. levelnumber holds the level in X and the sublevel in
        /// Y; entnumber picks the start (see entrence); ghost 1 or 2 marks Aranha or Sandman as a
        /// ghost and expects that character to exist; healths gives Aranha's HP in X and Sandman's
        /// in Y.
        /// </summary>
        public Level(LoadManager lm, bool multi, playerSelect p1, playerSelect p2, PlayerIndex p1pix, PlayerIndex p2pix, IServiceProvider serviceProvider, String path, Vector2 levelnumber, int entnumber, int viewWidth, bool dMode, int ghost, Vector2 healths, Vector2 checkpoint, int checknumber, bool dashaward, bool intrial)
        {
            this.p1pix = p1pix;
            this.p2pix = p2pix;
            this.trialfade = intrial;
            this.dashAward = dashaward;
            LM = lm;
            finished = false;
            destinationLevel = new Vector2(-1, -1);
            destinationOpening = -1;
            cameraYadd = 200;
            currentscalar = .8f;
            destinationscalar = .8f;
            aranhaAssist = 0;
            sandmanAssist = 0;
            debugMode = dMode;
            multiplayer = multi;
            player1 = p1;
            player2 = p2;
            myString = path;
            // A new ContentManager rooted at the Content folder, stored in the static field that
            // Dispose later unloads.
            content = new ContentManager(serviceProvider, "Content");
            screenwidth = viewWidth;
            // The gate is built before the tile scan; Update checks its Gating flag every frame.
            gate = new Gate(this);            
            levelID = (int)levelnumber.X;
            sublevelID = (int)levelnumber.Y;
            // Only sublevel 0 entered at entrance 0 starts with the portal entry sequence.
            if (sublevelID == 0 && entnumber ==0)
            {
                portaledIn = false;
            }
            currentEnt = 0;
            entrence = entnumber;
            // A negative entrance switches start selection to checkpoint tiles; currentEnt starts
            // at -1 so the first '|' tile matches entrance -1, the second matches -2, and so on.
            if (entrence < 0)
            {

                currentEnt--;
                rezz = true;
            }
          
             // Portal sprites are created only here, so portalback and portalfront are null for
             // any other entry.
             if (portaledIn == false)
                {
                    inPortal = LM.inPortal;
                    outPortal = LM.outPortal;
                    portalback = new Sprite();
                    portalfront = new Sprite();
                }
                
            // Runs after LM, multiplayer, player1/2, levelID, sublevelID, rezz and entrence are
            // set, since tile loading reads all of them.
            LoadTiles(path);

            // The checkpoint and its number become each existing character's reset data.
            if (aranha != null)
            {
                this.aranha.resetLevel = checkpoint;
                this.aranha.resetNumber = checknumber;
            }
            if (sandman != null)
            {
                this.sandman.resetLevel = checkpoint;
                this.sandman.resetNumber = checknumber;
            }
            // A ghost value of 1 or 2 must name a character this level created, otherwise the
            // field access fails.
            if (ghost == 1)
            {
                this.aranha.ghost = true;
            }
            else if (ghost == 2)
            {
                this.sandman.ghost = true;
            }

            // HP carried over from the previous level, cast from the vector's float components.
            if (aranha != null)
            {
                this.aranha.HP = (int)healths.X;
            }

            if (sandman != null)
            {
                this.sandman.HP = (int)healths.Y;
            }

                // Each layer gets a LoadManager texture and scroll numbers; Draw renders them in
                // index order, so layer 0 ends up behind layer 3.
                layers = new Layer[4];
                layers[0] = new Layer(Content, LM.layer0, .05f, 0f);
                layers[1] = new Layer(Content, LM.layer1, .25f, 0f);
                layers[2] = new Layer(Content, LM.layer2, .50f, .03f);
                layers[3] = new Layer(Content, LM.layer3, .75f, 0f);

            // Registered after the tile scan; each call hands the sprite manager a count and a
            // LoadManager asset.
            spriteManager.AddCPS(4, LM.glowDust);
            spriteManager.AddBPPS(4,LM.projBreak);
            spriteManager.AddBDPS(1,LM.darkEnemyFroth);
            spriteManager.AddDDPS(1,LM.spikeDust);
            spriteManager.AddDFPS(2, LM.dashDust);
            spriteManager.AddEDPS(2, LM.blackStar);
            spriteManager.AddPUPS(2, LM.fourPoint);
        }
        /// <summary>
        /// Iterates over every tile in the structure file and loads its type.
        /// </summary>
        private void LoadTiles(String path)
        {

            // Load the level and ensure all of the lines are the same length.
            int width;
            // The whole file is read first so every line can be checked against the first line's
            // width; a line of another length throws with its 1-based line number. An empty file
            // makes the first ReadLine return null, so the Length read throws before the loop.
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(path))
            {
                string line = reader.ReadLine();
                width = line.Length;
                while (line != null)
                {
                    lines.Add(line);
                    if (line.Length != width)
                        throw new Exception(String.Format("The length of line {0} is different from all preceeding lines.", lines.Count));
                    line = reader.ReadLine();
                }
            }

            // Allocate the tile grid.
            tiles = new Tile[width, lines.Count];

            // Loop over every tile position,
            for (int y = 0; y < Height; ++y)
            {
                // The grid is indexed [x, y] while the text is lines[y][x]; cells are scanned row
                // by row, top to bottom and left to right, which is the order start and checkpoint
                // counting relies on.
                for (int x = 0; x < Width; ++x)
                {
                    // to load each tile.
                    char tileType = lines[y][x];
                    // LoadTile may register entities as a side effect; the Tile it returns only
                    // carries texture, collision, depth and animation.
                    tiles[x, y] = LoadTile(tileType, x, y);
                }
            }

            // Verify that the level has a beginning and an end.
            if (aranha == null && sandman == null)
                throw new NotSupportedException("A level must have a starting point.");
        }

        /// <summary>
        /// Loads an individual tile's appearance and behavior.
        /// </summary>
        /// <param name="tileType">
        /// The character loaded from the structure file which
        /// indicates what should be loaded.
        /// </param>
        /// <param name="x">
        /// The X location of this tile in tile space.
        /// </param>
        /// <param name="y">
        /// The Y location of this tile in tile space.
        /// </param>
        /// <returns>The loaded tile.</returns>
        private Tile LoadTile(char tileType, int x, int y)
        {
            // Plain terrain characters return a textured Tile; entity characters register an
            // object with the sprite manager or a list and return an empty Tile whose depth never
            // shows because it has no texture. Any character not listed throws
            // NotSupportedException naming it and its position.
            switch (tileType)
            {
                // Blank space
                case '.':
                    return new Tile(null, TileCollision.Passable, .1f, null);
                    // Exits take their destination from the hallway table, matched by this level,
                    // sublevel and tile position.
                    case '9':
                    return LoadExitTile(x,y, 0.55f);
                    case '2':
                    return LoadDogTile(x,y);
                    case '3':
                    return LoadBullyTile(x,y);//bully
                    case '4':
                    return LoadDragonflyTile(x,y);
                    case '5':
                    return LoadWaspTile(x, y);
                    // Places a chaser one row lower, or 14 columns further right when respawning
                    // from a checkpoint.
                    case '?':
                    return LoadChaseTile(x, y);
                // An invisible platform: Platform collision with no texture, at the default depth
                // 0.3.
                case '`':
                    return LoadTile(null, TileCollision.Platform); //platform
                case '~':
                    return LoadAcidTile(x, y);
                // Falling Hazard
                case '6':// Falling Hazard
                    // Hand hazards use the LoadManager's normal or upside-down animation; the grid
                    // cell itself is Deadly.
                    return LoadHazard(x,y,LM.HandPitAnimation);
                // Raising Hazard
                case '7':
                    return LoadHazard(x, y, LM.HandPitUpsideDown);
                // The hand wheel also leaves a Deadly cell.
                case '8':
                    return LoadWheel(x, y, LM.handwheel);
                // Trigger characters map to styles 0 to 3, and the style decides which branch of
                // triggerEvent runs.
                case '!':
                    return LoadTriggerTile(x, y, 0);//trigger
                case '@':
                    return LoadTriggerTile(x, y, 1); //triggerpowerup
                case '#':
                    return LoadTriggerTile(x, y, 2); //triggerswap
                case '$':
                    return LoadTriggerTile(x, y, 3); //boss start
                // An entrance. With rezz set none is used. Otherwise each '1' bumps currentEnt and
                // the one whose count equals entrence becomes the start: with entrence 1, the
                // first '1' in scan order is skipped and the second spawns the characters.
                case '1':
                if (rezz == false)
                {
                    if (currentEnt == entrence)
                    {
                        currentEnt++;
                        return LoadStartTile(x, y);

                    }
                    else
                    {
                        currentEnt++;
                    }
                }
                     // Every '1' that is not the chosen start becomes empty space.
                     return new Tile(null, TileCollision.Passable, .9f, null);
                // Upper-case letters use the BlockA textures ('X' the one-tile shelf), lower-case
                // letters the BlockB set, and each letter fixes its own collision and depth. 'W',
                // 'Y', 'Z', 'x', 'y' and 'z' are not mapped and reach the default case.
                case 'A':
                    return LoadTile(this.LM.BlockA0, TileCollision.Passable, .32f);
                
                case 'B':
                    return LoadTile(this.LM.BlockA1, TileCollision.Platform,.31f);//platform
                case 'C':
                    return LoadTile(this.LM.BlockA2, TileCollision.Platform, .31f);//platform
                case 'D':
                    return LoadTile(this.LM.BlockA3, TileCollision.Platform, .31f);//platform
                
                    case 'E':
                    return LoadTile(this.LM.BlockA4, TileCollision.Impassable,.31f);
                case 'F':
                    return LoadTile(this.LM.BlockA5, TileCollision.Impassable, .31f);
                case 'G':
                    return LoadTile(this.LM.BlockA6, TileCollision.Impassable, .31f);
                
                    case 'H':
                    return LoadTile(this.LM.BlockA7, TileCollision.Platform, .3f);//platform
                case 'I':
                    return LoadTile(this.LM.BlockA8, TileCollision.Platform, .3f);//platform
                case 'J':
                    return LoadTile(this.LM.BlockA9, TileCollision.Platform, .3f);//platform
               
                    case 'K':
                    return LoadTile(this.LM.BlockA10, TileCollision.Passable, .3f);
                case 'L':
                    return LoadTile(this.LM.BlockA11, TileCollision.Passable, .3f);
                case 'M':
                    return LoadTile(this.LM.BlockA12, TileCollision.Passable, .3f);
                case 'N':
                    return LoadTile(this.LM.BlockA13, TileCollision.Passable, .3f);
                
                    case 'O':
                    return LoadTile(this.LM.BlockA14, TileCollision.Impassable, .31f);
                case 'P':
                    return LoadTile(this.LM.BlockA15, TileCollision.Impassable, .31f);
                case 'Q':
                    return LoadTile(this.LM.BlockA16, TileCollision.Impassable, .39f);
                case 'R':
                    return LoadTile(this.LM.BlockA17, TileCollision.Platform, .31f);//platform
                case 'S':
                    return LoadTile(this.LM.BlockA18, TileCollision.Passable, .3001f);
                case 'T':
                    return LoadTile(this.LM.BlockA19, TileCollision.Passable, .3001f);
                    
                    
                case 'U':
                    return LoadTile(this.LM.BlockA20, TileCollision.Impassable, 0.39f);
                case 'V':
                    return LoadTile(this.LM.BlockA21, TileCollision.Impassable, 0.39f);
                case 'X':
                    return LoadTile(this.LM.Onetileshelf, TileCollision.Impassable, 0.39f);

                case 'a':
                    return LoadTile(this.LM.BlockB0, TileCollision.Impassable, .39f);
                case 'b':
                    return LoadTile(this.LM.BlockB1, TileCollision.Impassable, 0.39f);
                case 'c':
                    return LoadTile(this.LM.BlockB2, TileCollision.Impassable, 0.39f);
      
                case 'd':
                    return LoadTile(this.LM.BlockB3, TileCollision.Impassable, .39f);
                case 'e':
                    return LoadTile(this.LM.BlockB4, TileCollision.Impassable, 0.39f);
                case 'f':
                    return LoadTile(this.LM.BlockB5, TileCollision.Impassable, 0.39f);
                   
                case 'g':
                    return LoadTile(this.LM.BlockB6, TileCollision.Impassable, 0.39f);
                case 'h':
                    return LoadTile(this.LM.BlockB7, TileCollision.Impassable, 0.39f);
                case 'i':
                    return LoadTile(this.LM.BlockB8, TileCollision.Impassable, 0.39f);
                           
                case 'j':
                    return LoadTile(this.LM.BlockB9, TileCollision.Passable, 0.29f);
                case 'k':
                    return LoadTile(this.LM.BlockB10, TileCollision.Platform, 0.39f);//platform
                case 'l':
                    return LoadTile(this.LM.BlockB11, TileCollision.Impassable, 0.39f);
                           
                case 'm':
                    return LoadTile(this.LM.BlockB12, TileCollision.Impassable, 0.39f);
                case 'n':
                    return LoadTile(this.LM.BlockB13, TileCollision.Impassable, 0.39f);
                case 'o':
                    return LoadTile(this.LM.BlockB14, TileCollision.Impassable, 0.39f);
                case 'p':
                    return LoadTile(this.LM.BlockB15, TileCollision.Impassable, 0.39f);
                                    
                case 'q':
                    return LoadTile(this.LM.BlockB16, TileCollision.Impassable, .32f);
                case 'r':
                    return LoadTile(this.LM.BlockB17, TileCollision.Platform, .31f);
                case 's':
                    return LoadTile(this.LM.BlockB18, TileCollision.Platform, .31f);//platform
                case 't':
                    return LoadTile(this.LM.BlockB19, TileCollision.Platform, .31f);//platform

                case 'u':
                    return LoadTile(this.LM.BlockB20, TileCollision.Impassable, .39f);
                case 'v':
                    return LoadTile(this.LM.BlockB21, TileCollision.Impassable, .39f);
                
                // Platform block
                case '+': //up moving neutral platform
                    // Moving platforms: '+' up, ';' down, '[' left, ':' right. The platform is a
                    // sprite with Impassable collision; the grid cell left behind is Passable.
                    return LoadMovingTile(this.LM.movingPlatform, TileCollision.Impassable, MoveDirection.Up, x, y);
                    
                case ';': //down moving neutral platform
                    return LoadMovingTile(this.LM.movingPlatform, TileCollision.Impassable, MoveDirection.Down, x, y);
                    
                case '[': //left moving neutral platform
                    return LoadMovingTile(this.LM.movingPlatform, TileCollision.Impassable, MoveDirection.Left, x, y);
                    
                case ':': //right moving neutral platform
                    return LoadMovingTile(this.LM.movingPlatform, TileCollision.Impassable, MoveDirection.Right, x, y);
                    
                case ']': //neutral platform Stop
                    // A stop that UpdateMovingPlatforms tests every platform against, calling
                    // Switch on overlap.
                    return LoadStopTile(this.LM.movingPlatform,  x, y);

                case '|':
                    // A checkpoint numbered from curcheck. When respawning, currentEnt counts down
                    // across '|' tiles and the one equal to entrence also becomes the start; its
                    // checkpoint is still registered, but the Tile returned is the start's.
                    if (rezz == true)
                    {
                        if (currentEnt == entrence)
                        {
                            currentEnt--;
                            //sets aranhas restart to the last checkpoint in starting level.
                            this.LoadCheckpoint(x, y, curcheck--);
                            return LoadStartTile(x, y);
                            
                        }
                        else
                        {
                            currentEnt--;
                        }
                    }
                    return LoadCheckpoint(x, y, curcheck--);

                case '/':
                    // A door, anchored one row up, leaving a Platform cell that characters can
                    // stand on.
                    return LoadDoor(x, y);
                case 'w': //Vertical bumper
                    return LoadBumper(x, y);
                case '*': 
                    // Power-ups and fluff look up their numbers in their own tables by this tile's
                    // position.
                    return LoadPowerUp(x, y);

                case '&':
                    return LoadFluff(x, y);
                default:
                    // Unknown characters abort the whole load, so the level file may only use the
                    // characters above.
                    throw new NotSupportedException(String.Format("Unsupported tile type character '{0}' at position {1}, {2}.", tileType, x, y));
            }
        }

        /// <summary>
        /// Creates a new tile.
        /// </summary>
        private Tile LoadTile(Texture2D texture, TileCollision collision)
        {
            // The overloads differ only in defaults: depth 0.3 and no animation when omitted.
            return new Tile(texture, collision, .3f, null);
        }
        private Tile LoadTile(Texture2D texture, TileCollision collision, Animation animation)
        {
            return new Tile(texture, collision, .3f, animation);
        }

        private Tile LoadTile(Texture2D texture, TileCollision collision, float depth)
        {
            return new Tile(texture, collision, depth, null);
        }

        private Tile LoadTile(Texture2D texture, TileCollision collision, float depth, Animation animation)
        {
            return new Tile(texture, collision, depth, animation);
        }

        /// <summary>
        /// Loads a tile with a random appearance.
        /// </summary>
        /// <remarks>
        /// The tiles are chosen based on a random value.
        /// </remarks>
        private Tile LoadVarietyTile(Texture2D texture, int variationCount, TileCollision collision)
        {
            int index = random.Next(variationCount);
            return LoadTile(texture, collision);
        }

        /// <summary>
        /// Adds a moving platform to the level.
        /// </summary>
        private Tile LoadMovingTile(Texture2D texture,  TileCollision collision, MoveDirection direction, int x, int y)
        {
            // The platform and its collision live in the sprite manager; the grid cell under it is
            // Passable at depth 0.5.
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            spriteManager.AddMovingPlatform(new MovingPlatform(this, position, texture, direction, collision));
           
            return new Tile(null, TileCollision.Passable, .5f, null);

        }

        private Tile LoadRestart(int x, int y)
        {
            
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            restarts.Add(new restartPosition(this,position));
            return new Tile(null, TileCollision.Passable, .8f, null);

        }



        private Tile LoadStopTile(Texture2D texture, int x, int y)
        {
            //getBounds returns only single tile sizes, but stop tile is 2tile sizes.
            //so calculate locale manually.
            Vector2 position = new Vector2(x, y) * Tile.Size;
            // Anchored at the cell's top-left pixel corner, without the 16-pixel downward shift
            // GetBounds adds.
            spriteManager.AddStopTile(new StopTile(this, position, texture));
            return new Tile(null, TileCollision.Passable, .8f, null);

        }

        private Tile LoadDoor(int x, int y)
        {
            
            // Uses the bounds of the row above, whose bottom edge is at y * Tile.Height + 18, two
            // pixels below the top of this cell's own bounds; 200 is passed to Door as given.
            Vector2 position = GetBounds(x, y-1).GetBottomCenter();
            spriteManager.AddDoor(new Door(this, position, 200));  
            return new Tile(null, TileCollision.Platform, .8f, null);

        }

        private Tile LoadBumper(int x, int y)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();
            spriteManager.AddBumper(new Bumper(this, position));
            return new Tile(null, TileCollision.Passable, .8f, null);

        }

        private Tile LoadBallTile(Texture2D texture, int x, int y)
        {
            
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            spriteManager.AddBall(new Ball(this, position, texture));
            return new Tile(null, TileCollision.Passable, .8f, null);

        }

        /// <summary>
        /// Instantiates the player and saves the starting point.
        /// </summary>
        private Tile LoadStartTile(int x, int y)
        {
            // Only one start is allowed; the check looks at aranha, so it catches a second start
            // only when the first one created Aranha.
            if (aranha != null)
                throw new NotSupportedException("A level may only have one starting point.");

            start = GetBounds(x, y).GetBottomCenter();
           // Multiplayer creates both characters on the same spot; single-player creates Aranha
           // only when player1 is aranha, and Sandman for any other choice, none included.
           if (multiplayer == true)
           {
               aranha = new Aranha(this, start);
               sandman = new Sandman(this, start);

               this.spriteManager.SetAranha(this.Aranha);
               this.spriteManager.SetSandman(this.Sandman);
           }
           else if (player1 == playerSelect.aranha)
           {
               aranha = new Aranha(this, start);
               this.spriteManager.SetAranha(this.Aranha);
           }
           else
           {
               sandman = new Sandman(this, start);
               this.spriteManager.SetSandman(this.Sandman);
           }

           // Controller slots are registered separately from which characters exist; a player set
           // to none registers nothing.
           if (player1 == playerSelect.aranha)
           {
               spriteManager.setP1(playerSelect.aranha,p1pix);
           }
           else if (player1 == playerSelect.sandman)
           {
               spriteManager.setP1(playerSelect.sandman,p1pix);
           }
           if (player2 == playerSelect.aranha)
           {
               spriteManager.setP2(playerSelect.aranha,p2pix);
           }
           else if (player2 == playerSelect.sandman)
           {
               spriteManager.setP2(playerSelect.sandman, p2pix);
           }


           return new Tile(null, TileCollision.Passable, .8f, null);
        }



        /// <summary>
        /// Remembers the location of the level's exit.
        /// </summary>
        private Tile LoadExitTile(int x, int y, float depth)
        {
           
            // The exit's destination, map number and orientation come from ReadExit; the cell
            // keeps the depth passed in.
            spriteManager.AddExit(ReadExit(x, y));

            return new Tile(null, TileCollision.Passable, depth, null);
        }

        private Tile LoadPowerUp(int x, int y)
        {

            // The multiplayer flag goes to the sprite manager along with the power-up.
            spriteManager.Addpowerup(ReadPowerUp(x, y), multiplayer);
        
            return new Tile(null, TileCollision.Passable, .9f, null);
        }

        private Tile LoadFluff(int x, int y)
        {

            spriteManager.AddFluff(ReadFluff(x, y));

            return new Tile(null, TileCollision.Passable, .9f, null);
        }

        private Tile LoadCheckpoint(int x, int y, int num)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();
            spriteManager.AddCheckpoint(new Checkpoint(this, position, num));
            return new Tile(null, TileCollision.Passable, .9f, null);

        }

        private Tile LoadTriggerTile(int x, int y, int style) //trigger style is important. 0 for charger, 1 for powerup, 2 for swap, 3 for boss1
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();
            Vector2 threshold = new Vector2(0f);
            // Threshold passed to Trigger: (-1, -1) for every trigger in level 5; otherwise
            // sublevel 1 gives (-1, 5), sublevel 2 gives (5000, 5000), sublevels 6 and 20 give
            // (-1, 5) for style 0 only, and every other case keeps (0, 0).
            if (this.levelID == 5)
            {
                threshold.X = -1;
                threshold.Y = -1;
            }
            else
            {
                switch (this.sublevelID)
                {
                    case 1: threshold.X = -1;
                        threshold.Y = 5;
                        break;
                    case 2: threshold.X = 5000;
                        threshold.Y = 5000;
                        break;
                    case 6: if (style == 0)
                        {
                            threshold.X = -1;
                            threshold.Y = 5;
                            break;
                        }
                        break;
                    case 20: if (style == 0)
                        {
                            threshold.X = -1;
                            threshold.Y = 5;
                            break;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Each trigger is given the current sublevel; triggerEvent later switches on its
            // LevelId.
            triggers.Add(new Trigger(this, position, style, this.sublevelID, threshold));
            return new Tile(null, TileCollision.Passable, .8f, null);

        }

        /// <summary>
        /// Instantiates a enemy and puts it in the level.
        /// The other enemy types follow this same pattern.
        /// </summary>
        private Tile LoadDogTile(int x, int y)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();
            // Dogs and bullies pass 1 as their last argument on sublevels 7, 14, 16, 17, 18, 19
            // and 21 and 0 elsewhere; the other numbers go to the enemy as given.
            if (this.sublevelID == 19 || this.sublevelID == 7 || this.sublevelID == 17 || this.sublevelID == 14 || this.sublevelID == 18 || this.sublevelID == 21 || this.sublevelID == 16)
            {
                spriteManager.AddEnemy(new Dog(this, position, 70, 1f,1));
            }
            else
            {
                spriteManager.AddEnemy(new Dog(this, position, 70, 1f, 0));
            }
            return new Tile(null, TileCollision.Passable, .8f, null);
        }
        private Tile LoadChaseTile(int x, int y)
        {

            Vector2 position;
            // Chasers stand one row below their cell; when respawning they start 14 columns to the
            // right of it.
            if (rezz == false)
            {
               position = GetBounds(x, y + 1).GetBottomCenter();
                
            }
            else
            {
                 position= GetBounds(x + 14, y + 1).GetBottomCenter();
            }
            spriteManager.AddEnemy(new Chase(this, position,1f));
            return new Tile(null, TileCollision.Passable, .8f, null);
        }
        private Tile LoadHazard(int x, int y, Animation ani)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();
            AttackProjectile proj;
            Animation temp = ani;
            // The hazard is sized from the animation's frame width and height and carries an
            // AttackProjectile created at the same anchor.
            if (aranha != null)
            {
                proj = new AttackProjectile(position, this, 0, Vector2.Zero, 0f, 0, 0, 0,1000);
            }
            else
            {
                proj = new AttackProjectile(position, this, 0, Vector2.Zero, 0f, 0, 0, 0, 1000);

            }
            if (aranha != null)
            {
                spriteManager.AddHazard(new Hazard(position, 0f, 0, 0, 0f, 1000, false, this, 0, temp.FrameWidth, temp.FrameHeight, proj, temp));
            }
            else
            {
                spriteManager.AddHazard(new Hazard(position, 0f, 0, 0, 0f, 1000, false, this, 0, temp.FrameWidth, temp.FrameHeight, proj, temp));

            }
            // Hazard, acid and wheel cells are Deadly, so GetCollision reports the danger at those
            // cells on its own.
            return new Tile(null, TileCollision.Deadly, .8f, null);

        }
        private Tile LoadAcidTile(int x, int y)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();
            spriteManager.AddAcid(new Acid(this, position));
            return new Tile(null, TileCollision.Deadly, .8f, null);

        }

        private Tile LoadWheel(int x, int y,Texture2D tex)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();

            spriteManager.AddWheel(new HandWheel(position, this));

            return new Tile(null, TileCollision.Deadly, .8f, null);

        }
        private Tile LoadBullyTile(int x, int y)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();
            if (this.sublevelID == 19 || this.sublevelID == 7 || this.sublevelID == 17 || this.sublevelID == 14 || this.sublevelID == 18 || this.sublevelID == 21 || this.sublevelID == 16)
            {
                spriteManager.AddEnemy(new Bully(this, position, 50, 1f,1));
            }
            else
            {
                spriteManager.AddEnemy(new Bully(this, position, 50, 1f,0));
            }
            return new Tile(null, TileCollision.Passable, .8f, null);
        }
        private Tile LoadDragonflyTile(int x, int y)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();

            // Dragonflies and wasps take no sublevel-dependent argument.
            spriteManager.AddEnemy(new Dragonfly(this, position, 30, 1f));
            return new Tile(null, TileCollision.Passable, .8f, null);
        }

        private Tile LoadWaspTile(int x, int y)
        {

            Vector2 position = GetBounds(x, y).GetBottomCenter();

            spriteManager.AddEnemy(new Wasp(this, position, 20, 1f));
            return new Tile(null, TileCollision.Passable, .8f, null);
        }

        private Tile LoadGemTile(int x, int y)
        {
            // Gems use the centre of the cell's bounds rather than the bottom-centre anchor the
            // other loaders use.
            Point position = GetBounds(x, y).Center;
            gems.Add(new Gem(this, new Vector2(position.X,position.Y)));

            return new Tile(null, TileCollision.Passable, .8f, null);
        }
        #endregion

        #region Unloading

        /// <summary>
        /// Unloads the level's content.
        /// </summary>
        public void Dispose()
        {
            // Unloads through the static Content, which belongs to the most recently constructed
            // Level.
            Content.Unload();
        }

        #endregion

        #region Bounds and collision

        /// <summary>
        /// Gets the collision mode of the tile at a particular location.
        /// This method handles tiles outside of the levels boundries by making it
        /// impossible to escape past the left or right edges, but allowing things
        /// to jump beyond the top of the level and fall off the bottom.
        /// </summary>
        public TileCollision GetCollision(int x, int y)
        {
            // The horizontal test runs first, so a cell outside both ranges, such as (-1, -1),
            // counts as Impassable.
            if (x < 0 || x >= Width)
                return TileCollision.Impassable;

            if (y < 0 || y >= Height)
                return TileCollision.Passable;

            return tiles[x, y].Collision;
            
        }

        /// <summary>
        /// Gets the bounding rectangle of a tile in world space.
        /// </summary>        
        public Rectangle GetBounds(int x, int y)
        {
            // Shifted 16 px down and 2 px taller than a tile: for cell (x, y) the rectangle spans
            // y * Tile.Height + 16 to y * Tile.Height + Tile.Height + 18, so entities anchored to
            // it sit lower than the drawn tile, which DrawTiles places at (x, y) * Tile.Size with
            // no shift.
            return new Rectangle(x * Tile.Width, y * Tile.Height + 16, Tile.Width, Tile.Height + 2);
        }

        #endregion

        public int Width
        {
            // Width and Height read the grid built in LoadTiles and fail if called before it
            // exists.
            get { return tiles.GetLength(0); }
        }

        public int Height
        {
            get { return tiles.GetLength(1); }
        }
        #region Update

        /// <summary>
        /// Updates all objects in the world and performs collision between them.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            //For the boss mission reward
            if (this.sublevelID == 6 && this.inBoss && this.trialfade == true)
            {
                // On sublevel 6 in a trial run, fade rises by 0.01 per update during the boss
                // fight; nothing here resets it.
                fade += .01f;
            }
            // Sublevel 20 ending: when the toy boss reports done, startfade starts fade; once fade
            // passes 2.9 the toy boss is marked dead and three props take its place, and the leave
            // timer then runs.
            if (this.sublevelID == 20)
            {
                if (startfade == true)
                {
                    fade += .01f;
                }
                if (fade > 2.9f && spriteManager.toyBoss.dead != true)
                {
                    // Prop X positions depend on the teeth monster's frame width w: 0, then -w/2
                    // minus half the belly monster's width, then -w/2 for the bed 70 px higher,
                    // all at the toy boss's Y.
                    spriteManager.AddProp(new Prop(this, new Vector2(-LM.teethMonster.FrameWidth / 2 + LM.teethMonster.FrameWidth / 2,spriteManager.toyBoss.Position.Y),LM.teethMonster,false));
                    spriteManager.AddProp(new Prop(this, new Vector2(-LM.teethMonster.FrameWidth / 2 -LM.bellyMonster.FrameWidth/2,spriteManager.toyBoss.Position.Y),LM.bellyMonster,false));
                    spriteManager.AddProp(new Prop(this, new Vector2(-(LM.teethMonster.FrameWidth/2), spriteManager.toyBoss.Position.Y - 70), LM.bedRocking, true));
                    spriteManager.toyBoss.dead = true;
                    fade = 0;
                    startfade = false;
                    startleave = true;
                }
                if (startleave == true)
                {
                    // The timer runs only once the sprite manager has dropped the toy boss; after
                    // it passes below 1, OnExitReached is called on every following update.
                    if (spriteManager.toyBoss == null)
                    {
                        leavetimer--;
                    }
                    if (leavetimer < 1)
                    {
                        this.OnExitReached(new Vector2(99, 99),0);
                    }
                }
                if (spriteManager.boss != null && bossdone == false && spriteManager.boss.HP < 1)
                {
                    bossdone = true;
                }
                if (spriteManager.toyBoss != null)
                {
                    if (spriteManager.toyBoss.done == true && spriteManager.toyBoss.dead == false)
                    {
                        startfade = true;
                    }
                }
                // With no door left in the sprite manager, every Platform cell becomes Passable
                // for good; the full-grid scan repeats each update while hasdoor stays false.
                if (spriteManager.hasdoor == false)
                {
                    for (int x = 0; x < this.Width; ++x)
                    {
                        for (int y = 0; y < this.Height; ++y)
                        {
                            if (this.tiles[x,y].Collision == TileCollision.Platform)
                            {
                                this.tiles[x,y].Collision = TileCollision.Passable;
                            }
                        }
                    }
                }
            }
            // Portal entry: until portaledIn turns true only this branch runs, so the sprite
            // manager, triggers and exits are not updated.
            if (portaledIn == false)
            {
                if (aranha != null)
                {
                    // The character is forced to face right and placed inside the portal, offset
                    // (5, 10) for Aranha or (25, 10) for Sandman, and stays hidden while the front
                    // portal exists.
                    this.aranha.right = true;
                    if (portalfront != null)
                    {
                        this.portalfront.Position = new Vector2(this.aranha.Position.X + 5, this.aranha.Position.Y + 10);
                        this.aranha.noDraw = true;
                    }
                    this.portalback.Position = new Vector2(this.aranha.Position.X + 5, this.aranha.Position.Y + 10);
                    this.aranha.PlayAnimation(LM.AranhaFallingAnimation);
                }
                else
                {
                    this.sandman.right = true;
                    if (portalfront != null)
                    {
                        this.portalfront.Position = new Vector2(this.sandman.Position.X + 25, this.sandman.Position.Y + 10);
                    }
                    this.portalback.Position = new Vector2(this.sandman.Position.X + 25, this.sandman.Position.Y + 10);
                }
                // Sandman gets the falling animation and is hidden even in multiplayer, where the
                // portal follows Aranha.
                if (sandman != null)
                {
                    if (portalfront != null)
                    {
                        this.sandman.PlayAnimation(LM.SandmanFallingAnimation);
                        this.sandman.noDraw = true;
                    }
                }
                if (portalfront != null)
                {
                    this.portalfront.PlayAnimation(inPortal);
                    this.portalback.PlayAnimation(inPortal);
                }
                if (portalfront != null)
                {
                    // When the front portal shows its last frame both characters become visible
                    // and portalFade starts dropping by elapsed ms / 500: at 16 ms per update, 1.0
                    // lasts about 32 updates.
                    if (portalfront.FrameIndex == portalfront.Animation.FrameCount - 1)
                    {
                        if (aranha != null)
                        {
                            aranha.noDraw = false;
                        }
                        if (sandman != null)
                        {
                            sandman.noDraw = false;
                        }
                        portalFade -= (gameTime.ElapsedGameTime.Milliseconds / 500f);
                    }
                }
                if (portalFade <= 0)
                {
                    // The front portal is dropped and the back portal switches to the exit
                    // animation; portaledIn becomes true, and the else branch clears portalback
                    // once that animation reaches its last frame.
                    portalfront = null;
                    portalback.PlayAnimation(LM.outPortal);
                    portaledIn = true;
                    if (portalback.FrameIndex == portalback.Animation.FrameCount - 1)
                    {
                        portalback = null;
                      
                    }
                }
            }
            else
            {
                if (portalback != null)
                {
                    if (this.portalback.FrameIndex == this.portalback.Animation.FrameCount - 1)
                    {
                        portalback = null;
                     
                    }
                }
                
                // Dead characters still get ApplyPhysics here; while Aranha is dead Sandman gets
                // this call as well, and in a Sandman-only level only a dead Sandman does.
                if (aranha != null)
                {
                    if (aranha.IsAlive == false)
                    {
                        aranha.ApplyPhysics(gameTime);
                        if (sandman != null)
                        {
                            sandman.ApplyPhysics(gameTime);
                        }
                    }
                }
                else
                {
                   
                        if (sandman.IsAlive == false)
                        {
                            sandman.ApplyPhysics(gameTime);
                        }
                   
                }

                if (this.ReachedExit)
                {
                    int seconds = (int)Math.Round(gameTime.ElapsedGameTime.TotalSeconds * 100.0f);
                }
                else
                {
                    // Two-player leash, skipped only when both are ghosts: past a 2000 px
                    // horizontal gap the right-hand character gets blocked 1 and the left-hand one
                    // -1, the same signs the gate uses for the right and left screen edges, and
                    // Sandman's cantDash grows each such update. E.g. Aranha at 3100, Sandman at
                    // 1000: Aranha 1, Sandman -1. These values are in place while
                    // spriteManager.Update runs; the gate and door checks below then overwrite
                    // blocked.
                    if (aranha != null&&sandman!=null)
                    {
                        if (aranha.ghost != true || sandman.ghost != true)
                        {
                            if (aranha.Position.X - sandman.Position.X > 2000)
                            {
                                aranha.blocked = 1;
                                sandman.blocked = -1;
                                sandman.cantDash++;
                            }
                            else if (sandman.Position.X - aranha.Position.X > 2000)
                            {
                                aranha.blocked = -1;
                                sandman.blocked = 1;
                                sandman.cantDash++;
                            }
                            else
                            {
                                aranha.blocked = 0;
                                sandman.blocked = 0;
                            }
                        }
                    }

                    // Sprites move first, then triggers see the new positions, then platform stops
                    // and ball kicks are resolved.
                    spriteManager.Update(gameTime);
                  
                    UpdateTriggers(gameTime);
                    UpdateMovingPlatforms(gameTime);
                        UpdateBalls(gameTime);
                        // While the gate is closed the characters are held on screen: a half-frame
                        // edge at or past cameraXPosition + screenwidth sets blocked to 1, at or
                        // before cameraXPosition sets -1. E.g. camera 1000, width 1280, frame
                        // width 60: a character at X 2250 has its right edge at 2280 and gets 1.
                        // With the gate open blocked is cleared.
                        if (gate.Gating == true)
                        {
                            if (aranha != null)
                            {
                                if ((aranha.Position.X + (aranha.Animation.FrameWidth / 2)) >= cameraXPosition + screenwidth)
                                {
                                    aranha.blocked = 1;
                                }
                                else if ((aranha.Position.X - (aranha.Animation.FrameWidth / 2)) <= cameraXPosition)
                                {
                                    aranha.blocked = -1;

                                }
                                else
                                {
                                    aranha.blocked = 0;
                                }
                            }
                            if (sandman != null)
                            {
                                if ((sandman.Position.X + (sandman.Animation.FrameWidth / 2)) >= cameraXPosition + screenwidth)
                                {
                                    sandman.blocked = 1;
                                }
                                else if ((sandman.Position.X - (sandman.Animation.FrameWidth / 2)) <= cameraXPosition)
                                {
                                    sandman.blocked = -1;

                                }
                                else
                                {
                                    sandman.blocked = 0;
                                }
                            }
                        }
                        else
                        {
                            if (aranha != null)
                            {
                                aranha.blocked = 0;
                            }
                            if (sandman != null)
                            {
                                sandman.blocked = 0;
                            }
                        }

                        // Overlapping a door blocks movement toward it: a character left of the
                        // door's X gets 1, otherwise -1. This runs after the gate check, so a door
                        // wins when both apply.
                        foreach (Door d in spriteManager.doors)
                        {
                            if (aranha != null)
                            {
                                Rectangle temp2 = this.aranha.BoundingRectangle;
                                if (temp2.Intersects(d.BoundingRectangle))
                                {
                                    if (aranha.Position.X < d.Position.X)
                                    {
                                        aranha.blocked = 1;
                                    }
                                    else
                                    {
                                        aranha.blocked = -1;
                                    }
                                }
                            }
                            if (sandman != null)
                            {
                                Rectangle temp3 = this.sandman.BoundingRectangle;
                                if (temp3.Intersects(d.BoundingRectangle))
                                {
                                    if (sandman.Position.X < d.Position.X)
                                    {
                                        sandman.blocked = 1;
                                    }
                                    else
                                    {
                                        sandman.blocked = -1;
                                    }
                                }
                            }
                        }   
                    
                    // Falling off the bottom of the level kills the player.
                    if (aranha != null)
                    {
                        Rectangle bounds = this.aranha.BoundingRectangle;
                        // Falling two tile rows past the grid's bottom kills: in two-player the
                        // character's HP is set to 0, in single-player OnPlayerKilled runs once
                        // while the character is alive.
                        if (bounds.Top >= (Height + 2) * Tile.Height)
                        {
                            if (sandman != null)
                            {
                                aranha.HP = 0;
                            }
                            else
                            {
                                if (aranha.IsAlive == true)
                                {
                                    OnPlayerKilled(null);
                                }
                            }
                        }
                    }
                        if (sandman != null)
                        {
                            Rectangle bounds2 = this.sandman.BoundingRectangle;
                            if (bounds2.Top >= (Height + 2) * Tile.Height)
                            {
                                if (aranha != null)
                                {
                                    sandman.HP = 0;
                                }
                                else
                                {
                                    if (sandman.IsAlive == true)
                                    {
                                        OnPlayerKilled(null);
                                    }
                                }
                            }
                        }

                    if (aranha != null)
                    {
                        // A character flagged readyToLeave ends the level with its own
                        // destination; if both are ready in the same update, Sandman's call runs
                        // last and its destination is kept.
                        if (aranha.readyToLeave == true)
                        {
                            OnExitReached(this.aranha.destinationLevel, this.aranha.destinationOpening);
                        }
                    }
                    if (sandman != null)
                    {
                        if (sandman.readyToLeave == true)
                        {
                            OnExitReached(this.sandman.destinationLevel, this.sandman.destinationOpening);
                        }
                    }
                }
                    
                }
        }
        private void UpdateTriggers(GameTime gameTime)
        {
            // Two passes: every trigger is updated first, then tripped ones fire. With one
            // character its position is passed for both players.
            for (int i = 0; i < triggers.Count; ++i)
            {
                Trigger trig = triggers[i];
                if (aranha == null)
                {
                    trig.Update(gameTime, sandman.Position.X, sandman.Position.Y, sandman.Position.X, sandman.Position.Y);
                }
                else if (sandman == null)
                {
                    trig.Update(gameTime, aranha.Position.X, aranha.Position.Y, aranha.Position.X, aranha.Position.Y);
                }
                else
                {
                    trig.Update(gameTime, aranha.Position.X, aranha.Position.Y, sandman.Position.X, sandman.Position.Y);
                }
            }

            // Count is reread on every step, so a trigger that triggerEvent appends here is
            // visited in this same pass, before it has had its first Update.
            for (int i = 0; i < triggers.Count; ++i)
            {
                Trigger trig = triggers[i];

                if (trig.Trip == true)
                {
                    this.triggerEvent(trig.Style, trig.LevelId, trig);
                }
            }
        }

        private void UpdateMovingPlatforms(GameTime gameTime)
        {

            
                // Switch is called on every update for as long as a platform overlaps a stop, once
                // per overlapping stop.
                foreach (MovingPlatform p in spriteManager.platforms)
                {
                    foreach (StopTile s in spriteManager.stops)
                    {
                        if (p.BoundingRectangle.Intersects(s.BoundingRectangle))
                        {
                            p.Switch(gameTime);
                        }
                    }
                }
            
        }

     
        private void UpdateBalls(GameTime gameTime)
        {


            // A character touching a ball kicks it: facing right gives speed 1000 and
            // ApplyPhysics(75, 1000, 1), facing left the mirrored -1000 and (105, 1000, -1). When
            // both characters touch it in one update, Sandman's kick is applied second.
            foreach (Ball b in spriteManager.balls)
            {
                //if aranha and ball touch.
                if (this.aranha != null)
                {
                 
                        Rectangle temp = this.aranha.BoundingRectangle;
                        if (temp.Intersects(b.BoundingRectangle))
                        {
                            if (this.aranha.right)
                            {
                                b.SetSpeed(1000);
                                b.ApplyPhysics(75, 1000,1, gameTime);
                            }
                            else
                            {
                                b.SetSpeed(-1000);
                                b.ApplyPhysics(105, 1000,-1, gameTime);
                            }
                           
                        }
                    
                }
                if (this.sandman != null)
                {
                    
                            Rectangle temp2 = this.sandman.BoundingRectangle;
                            if (temp2.Intersects(b.BoundingRectangle))
                            {
                                if (this.sandman.right)
                                {
                                    b.SetSpeed(1000);
                                    b.ApplyPhysics(75, 1000,1, gameTime);
                                }
                                else
                                {
                                    b.SetSpeed(-1000);
                                    b.ApplyPhysics(105, 1000, -1, gameTime);
                                }
                               
                            }
                        
                    

                }
            }

           
            
        }

        public void Assist(bool isArranha)
        {
            // isArranha true makes Aranha attack and spends sandmanAssist; false makes Sandman
            // attack and spends aranhaAssist. Neither the counter nor the character is checked
            // here, so a counter can go below zero.
            if (isArranha)
            {
                this.aranha.AssistAttack();
                this.sandmanAssist--;
            }
            else
            {
                this.sandman.AssistAttack();
                this.aranhaAssist--;
            }
        }
        public void Shield()
        {

            
               
                // Acts on Aranha only, setting shieldTimer to 100 and spending sandmanAssist;
                // Aranha must exist.
                this.aranha.shieldTimer = 100;
                this.sandmanAssist--;
            
            
            
        }
        public void Pull()
        {
            
             
                // Acts on Sandman only and spends aranhaAssist; Sandman must exist.
                this.sandman.pull = true;
                this.aranhaAssist--;
             
            
            
        }

        private void triggerEvent(int style, int subLevelId, Trigger trigger)
        {
            // Dispatch is on the LevelId passed in, not on the style, except in sublevels 6 and
            // 20, where style 0 starts the fight and any other style waits for the enemies to be
            // gone. Each branch sets Triggered so its effect happens once per trigger.
            switch (subLevelId)
            {
                case 1:
                    if (trigger.Triggered == false)
                    {
                        // Two chargers, 500 px left and right of the trigger and 500 px above it,
                        // each given 250.
                        this.spriteManager.AddEnemy(new charger(this, new Vector2(trigger.Position.X - 500, trigger.Position.Y - 500), 250, 1f));
                        this.spriteManager.AddEnemy(new charger(this, new Vector2(trigger.Position.X + 500, trigger.Position.Y - 500), 250, 1f));
                        trigger.Triggered = true;
                    }
                    break;
                case 2:
                    // Sublevel 2 opens its exits only once the sprite manager has no enemies left,
                    // then sets both characters' emotion and plays the PowerupPickedUp cue; until
                    // then it retries on every update the trigger is tripped.
                    if ((trigger.Triggered == false))
                    {
                        if ((this.spriteManager.enemies.Count == 0))
                        {
                            foreach (LevelExit exit in spriteManager.exits)
                            {
                                exit.Open();
                            }
                            trigger.Triggered = true;
                            if (this.Aranha != null)
                            {
                                this.Aranha.emote.SetEmotion(0, 2, 40, 0);
                            }
                            if (this.Sandman != null)
                            {
                                this.Sandman.emote.SetEmotion(0, 2, 40, 0);
                            }
                            this.SoundCue = GameMain.soundbank.GetCue("PowerupPickedUp");
                            this.SoundCue.Play();
                        }
                    }
                    break;
                case 6:
                    if ((trigger.Style == 0))
                    {
                        if ((trigger.Triggered == false))
                        {
                            // Boss start: two chargers given 300, inBoss set, and a style-1
                            // trigger added at the same spot. The follow-up copies this trigger's
                            // threshold, so on sublevel 6 it keeps (-1, 5) instead of the (0, 0) a
                            // style-1 tile would get.
                            this.spriteManager.AddEnemy(new charger(this,new Vector2(trigger.Position.X - 500, trigger.Position.Y - 500),300, 1f));
                            this.spriteManager.AddEnemy(new charger(this, new Vector2(trigger.Position.X + 500, trigger.Position.Y - 500),300, 1f));
                            trigger.Triggered = true;
                            inBoss = true;
                            triggers.Add(new Trigger(this,trigger.Position,1,sublevelID,trigger.Threshold));
                        }
                    }
                    else
                    {
                        if ((trigger.Triggered == false))
                        {
                            if ((this.spriteManager.enemies.Count == 0))
                            {
                                trigger.Triggered = true;
                                foreach (LevelExit exit in spriteManager.exits)
                                {
                                    // Opens exits by setting open directly, where sublevel 2 calls
                                    // Open(); no sound plays here.
                                    exit.open = true;
                                }
                                if (this.Aranha != null)
                                {
                                    this.Aranha.emote.SetEmotion(0, 2, 40, 0);
                                }
                                if (this.Sandman != null)
                                {
                                    this.Sandman.emote.SetEmotion(0, 2, 40, 0);
                                }
                            }
                        }
                    }
                    break;
                case 20:
                    if (trigger.Style == 0)
                    {
                        if(trigger.Triggered == false)
                        {
                          // The eye boss is placed 300 px above the trigger and given 350 alone or
                          // 500 in multiplayer; two light switches go 1380 px left and 1575 px
                          // right, 500 px up, the second with true.
                          if (multiplayer == false)
                          {
                              spriteManager.AddEnemy(new EyeBoss(this, new Vector2(trigger.Position.X,trigger.Position.Y - 300), 350, 1f));
                          }
                          else
                          {
                              spriteManager.AddEnemy(new EyeBoss(this, new Vector2(trigger.Position.X, trigger.Position.Y - 300), 500, 1f));
                          }
                          spriteManager.AddLswitch(new LightSwitch(this, new Vector2(trigger.Position.X - 1380, trigger.Position.Y - 500),false));
                          spriteManager.AddLswitch(new LightSwitch(this, new Vector2(trigger.Position.X + 1575, trigger.Position.Y - 500),true));
                          trigger.Triggered = true;
                          inBoss = true;
                          triggers.Add(new Trigger(this, trigger.Position, 1, sublevelID, trigger.Threshold));
                        }
                      
                    }              
                    else
                    {
                        if ((trigger.Triggered == false))
                        {
                            if ((this.spriteManager.enemies.Count == 0))
                            {
                                trigger.Triggered = true;
                                foreach (LevelExit exit in spriteManager.exits)
                                {
                                    exit.open = true;
                                }
                                if (this.Aranha != null)
                                {
                                    this.Aranha.emote.SetEmotion(0, 2, 40, 0);
                                }
                                if (this.Sandman != null)
                                {
                                    this.Sandman.emote.SetEmotion(0, 2, 40, 0);
                                }
                            }
                        }
                    }
                    break;
             
                default:
                    break;
            }
        }

       

        /// <summary>
        /// Called when the player is killed.
        /// </summary>
        private void OnPlayerKilled(Enemy killedBy)
        {
            if (aranha != null)
            {
                aranha.OnKilled(killedBy);
            
            }
            else
            {
                sandman.OnKilled(killedBy);
               
            }
        }

        
        /// <summary>
        /// Called when the player reaches the level's exit.
        /// </summary>
        private void OnExitReached(Vector2 nextLevel, int opening)
        {
            // Records the result for the owner; the update loop keeps running, so this can be
            // reached on many updates (the sublevel 20 leave timer calls it every update once
            // expired), and each call rewrites the same fields.
            finished = true;
            destinationLevel = nextLevel;
            destinationOpening = opening;
            healths = new Vector2(0, 0);
            ghostly = 0;
            // ghostly is set only in multiplayer, and Aranha takes precedence when both are
            // ghosts.
            if (multiplayer == true)
            {
                if (aranha.ghost == true)
                {
                    ghostly = 1;
                }
                else if (sandman.ghost == true)
                {
                    ghostly = 2;
                }
            }
            if (aranha != null)
            {
                healths = new Vector2(aranha.HP, healths.Y);
            }
            if (sandman != null)
            {
                healths = new Vector2(healths.X, sandman.HP);
            }
        }


        /// <summary>
        /// Restores the player to the starting point to try the level again.
        /// </summary>
        public void StartNewLife()
        {
            // Each existing character returns to its own resetPoint.
            if (aranha != null)
            {
                aranha.Reset(this.aranha.resetPoint);

            }
            if (sandman != null)
            {
                sandman.Reset(this.sandman.resetPoint);
            }

        }

        /// <summary>
        /// Looks up this exit in Content/Levels/hallway.txt. Each row has dot-separated fields:
        /// level, sublevel, x, y, destination level, destination sublevel, map number, and 't' for
        /// horizontal. A row is abandoned once its level/sublevel or x/y is known to differ. E.g.
        /// '1.3.12.4.2.5.7.t' for level 1, sublevel 3, tile (12, 4) yields destination (2, 5), map
        /// 7, horizontal. With no matching row the exit gets (0, 0), map 0, not horizontal.
        /// </summary>
        public LevelExit ReadExit(int x, int y)
        {
            int numbers = 0;
            string exitPath = string.Format("Levels/hallway.txt");
            exitPath = Path.Combine(StorageContainer.TitleLocation, "Content/" + exitPath);
            int mapNumber = 0;
            bool isHorizontal = false;
            int curLevel = 0;
            int curSub = 0;
            int destLevel = 0;
            int destSub = 0;
            int curx = 0;
            int cury = 0;

            int height = 0;
            int width = 0;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(exitPath))
            {
                string line = reader.ReadLine();
                
                while (line != null)
                {
                    height++;
                    lines.Add(line);
                   
                    line = reader.ReadLine();
                }
            }
            // Rows are indexed up to the longest row's length, so a shorter row must be left, by a
            // mismatch or the end of the search, before its last character is passed.
            for (int q = 0; q < height; q++)
            {
                if (width < lines[q].Length)
                {
                    width = lines[q].Length;
                }
            }
            for (int q = 0; q < height; q++)
            {
              
                for (int w = 0; w < width; w++)
                {
                    // Each '.' moves to the next field, so two dots in a row leave a field empty;
                    // numbers is reset only when a row is abandoned, not at each new row.
                    if (lines[q][w] == '.')
                    {
                        //ignore
                        numbers++;
                    }
                    else
                    {
                        switch (numbers)
                        {
                            // Digits build a number as value * 10 + digit, and starting from 0
                            // simply stores the first digit. A non-digit character in a numeric
                            // field makes int.Parse throw.
                            case 0: if (curLevel == 0)
                                {
                                    curLevel = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    curLevel = curLevel * 10;
                                    curLevel += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 1: if (curSub == 0)
                                {
                                    curSub = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    curSub = curSub * 10;
                                    curSub += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            // The level/sublevel test runs on each character of the x field; a
                            // mismatch ends the row and clears the level fields.
                            case 2: if (curLevel != this.levelID || curSub != this.sublevelID)
                                {
                                    w = width;
                                    curLevel = 0;
                                    curSub = 0;
                                    numbers = 0;
                                }
                                else
                                {
                                    if (curx == 0)
                                    {
                                        curx = int.Parse(lines[q][w].ToString());
                                    }
                                    else
                                    {
                                        curx = curx * 10;
                                        curx += int.Parse(lines[q][w].ToString());
                                    }
                                }
                                break;
                            case 3: if (cury == 0)
                                {
                                    cury = int.Parse(lines[q][w].ToString());

                                }
                                else
                                {
                                    cury = cury * 10;
                                    cury += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 4:
                                // The position test runs on each destination-level character; a
                                // mismatch also clears x and y so the next row starts fresh.
                                if (curx != x || cury != y)
                                {
                                    w = width;
                                    curLevel = 0;
                                    curSub = 0;
                                    numbers = 0;
                                    curx = 0;
                                    cury = 0;
                                }
                                else
                                {
                                    if (destLevel == 0)
                                    {
                                        destLevel = int.Parse(lines[q][w].ToString());
                                    }
                                    else
                                    {
                                        destLevel = destLevel * 10;
                                        destLevel += int.Parse(lines[q][w].ToString());
                                    }
                                }
                                break;
                            case 5: if (destSub == 0)
                                {
                                    destSub = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    destSub = destSub * 10;
                                    destSub += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 6: if (mapNumber == 0)
                                {
                                    mapNumber = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    mapNumber = mapNumber * 10;
                                    mapNumber += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 7:
                                // Anything but 't' means not horizontal; this one-character field
                                // ends the whole search.
                                if (lines[q][w] == 't')
                                {
                                    isHorizontal = true;
                                }
                                else
                                {
                                    isHorizontal = false;
                                }
                                w = width;
                                q = height;
                                break;
                        }
                    }
                }

            }
           

            return new LevelExit(this, GetBounds(x, y).GetBottomCenter(), new Vector2(destLevel, destSub), mapNumber, isHorizontal) ;
        }
        /// <summary>
        /// Same row format as ReadExit, in Content/Sprites/powerups/pups.txt, with the power-up
        /// number in the fifth field. The search stops right after that field's first character, so
        /// a single digit is read: '2.7.30.5.14' gives 1. With no matching row the number stays -1.
        /// </summary>
        public PowerUp ReadPowerUp(int x,int y)
        {
            int numbers = 0;
            string exitPath = string.Format("Sprites/powerups/pups.txt");
            exitPath = Path.Combine(StorageContainer.TitleLocation, "Content/" + exitPath);
            int powerupNumber = -1;
            int curLevel = 0;
            int curSub = 0;
          
            int curx = 0;
            int cury = 0;

            int height = 0;
            int width = 0;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(exitPath))
            {
                string line = reader.ReadLine();

                while (line != null)
                {
                    height++;
                    lines.Add(line);

                    line = reader.ReadLine();
                }
            }
            for (int q = 0; q < height; q++)
            {
                if (width < lines[q].Length)
                {
                    width = lines[q].Length;
                }
            }
            for (int q = 0; q < height; q++)
            {

                for (int w = 0; w < width; w++)
                {
                    if (lines[q][w] == '.')
                    {
                        //ignore
                        numbers++;
                    }
                    else
                    {
                        switch (numbers)
                        {
                            case 0:
                                if (curLevel == 0)
                                {
                                    curLevel = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    curLevel = curLevel * 10;
                                    curLevel += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 1:
                                if (curSub == 0)
                                {
                                    curSub = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    curSub = curSub * 10;
                                    curSub += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 2:
                                if (curLevel != this.levelID || curSub != this.sublevelID)
                                {
                                    w = width;
                                    curLevel = 0;
                                    curSub = 0;
                                    numbers = 0;
                                }
                                else
                                {
                                    if (curx == 0)
                                    {
                                        curx = int.Parse(lines[q][w].ToString());

                                    }
                                    else
                                    {
                                        curx = curx * 10;
                                        curx += int.Parse(lines[q][w].ToString());
                                    }
                                }
                                break;
                                case 3:
                                if (cury == 0)
                                {
                                    cury = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    cury = cury * 10;
                                    cury += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 4:
                                if (curx != x || cury != y)
                                {
                                    w = width;
                                    curLevel = 0;
                                    curSub = 0;
                                    numbers = 0;
                                  
                                    curx = 0;
                                    cury = 0;
                                }
                                else
                                {
                                    if (powerupNumber == -1)
                                    {
                                        powerupNumber = int.Parse(lines[q][w].ToString());
                                    }
                                    else
                                    {
                                        powerupNumber = powerupNumber * 10;
                                        powerupNumber += int.Parse(lines[q][w].ToString());
                                    }
                                    w = width;
                                    q = height;
                                }
                                break;
                        }
                    }
                }

            }


            return new PowerUp(this, GetBounds(x, y).GetBottomCenter(), powerupNumber);
        }

        /// <summary>
        /// Same row format in Content/Sprites/fluff/fluffs.txt: level, sublevel, x, y, the fluff
        /// number (any number of digits), then 't' for a pausing fluff, which ends the search. No
        /// match leaves -1 and false.
        /// </summary>
        public Fluff ReadFluff(int x, int y)
        {
            int numbers = 0;
            string exitPath = string.Format("Sprites/fluff/fluffs.txt");
            exitPath = Path.Combine(StorageContainer.TitleLocation, "Content/" + exitPath);
            int fluffNumber = -1;
            int curLevel = 0;
            int curSub = 0;

            int curx = 0;
            int cury = 0;

            int height = 0;
            int width = 0;
            bool isPause = false;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(exitPath))
            {
                string line = reader.ReadLine();

                while (line != null)
                {
                    height++;
                    lines.Add(line);

                    line = reader.ReadLine();
                }
            }
            for (int q = 0; q < height; q++)
            {
                if (width < lines[q].Length)
                {
                    width = lines[q].Length;
                }
            }
            for (int q = 0; q < height; q++)
            {

                for (int w = 0; w < width; w++)
                {
                    if (lines[q][w] == '.')
                    {
                        //ignore
                        numbers++;
                    }
                    else
                    {
                        switch (numbers)
                        {
                            case 0:
                                if (curLevel == 0)
                                {
                                    curLevel = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    curLevel = curLevel * 10;
                                    curLevel += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 1:
                                if (curSub == 0)
                                {
                                    curSub = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    curSub = curSub * 10;
                                    curSub += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 2:
                                if (curLevel != this.levelID || curSub != this.sublevelID)
                                {
                                    w = width;
                                    curLevel = 0;
                                    curSub = 0;
                                    numbers = 0;
                                }
                                else
                                {
                                    if (curx == 0)
                                    {
                                        curx = int.Parse(lines[q][w].ToString());
                                    }
                                    else
                                    {
                                        curx = curx * 10;
                                        curx += int.Parse(lines[q][w].ToString());
                                    }
                                }
                                break;
                            case 3:
                                if (cury == 0)
                                {
                                    cury = int.Parse(lines[q][w].ToString());
                                }
                                else
                                {
                                    cury = cury * 10;
                                    cury += int.Parse(lines[q][w].ToString());
                                }
                                break;
                            case 4:
                                if (curx != x || cury != y)
                                {
                                    w = width;
                                    curLevel = 0;
                                    curSub = 0;
                                    numbers = 0;

                                    curx = 0;
                                    cury = 0;
                                }
                                else
                                {
                                    if (fluffNumber == -1)
                                    {
                                        fluffNumber = int.Parse(lines[q][w].ToString());
                                    }
                                    else
                                    {
                                        fluffNumber = fluffNumber * 10;
                                        fluffNumber += int.Parse(lines[q][w].ToString());
                                    }
                                }
                                break;
                            case 5: if (lines[q][w] == 't')
                                {
                                    isPause = true;
                                }
                                else
                                {
                                    isPause = false;
                                }
                                w = width;
                                q = height;
                                break;
                        }
                    }
                }

            }


            return new Fluff(this, GetBounds(x, y).GetBottomCenter(), fluffNumber, isPause);
        }
        #region Draw

        /// <summary>
        /// Draw everything in the level from background to foreground.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Camera work happens here rather than in Update, so it advances once per Draw.
            // Outside boss fights the camera follows the characters, and two non-ghost players
            // more than 800 px apart horizontally or 600 px vertically set the zoom target to 0.5,
            // else 0.8.
            if (inBoss == false)
            {
                ScrollCamera(spriteBatch.GraphicsDevice.Viewport);
                if (aranha != null && sandman != null)
                {
                    this.destinationscalar = .8f;
                    if (this.aranha.ghost != true && this.sandman.ghost != true)
                    {
                        if (Math.Abs(this.aranha.Position.X - this.sandman.Position.X) > 800 || (Math.Abs(this.aranha.Position.Y - this.sandman.Position.Y) > 600))
                        {
                            this.destinationscalar = .5f;
                        }
                    }
                }
            }
            else
            {
                if (sublevelID != 20)
                {
                    // Boss framing off sublevel 20: X walks toward 4480 in 10 px steps and snaps
                    // once inside 4470..4490 (4485 becomes 4475, then 4480); Y only decreases, by
                    // 10 per call, while above 686; zoom aims at 0.6.
                    if (cameraXPosition > 4480)
                    {
                        cameraXPosition -= 10;
                    }
                    else if (cameraXPosition < 4490 && cameraXPosition > 4470)
                    {
                        cameraXPosition = 4480;
                    }
                    else if (cameraXPosition < 4480)
                    {
                        cameraXPosition += 10;
                    }
                    this.destinationscalar = .6f;
                    if (this.cameraYPosition > 686)
                    {
                        this.cameraYPosition -= 10;
                    }
                }
                else
                {
                    // On sublevel 20 the camera keeps following with the widened boss margins,
                    // then its Y is pulled down by 10 per call while above 4634.
                    ScrollCamera(spriteBatch.GraphicsDevice.Viewport);
                    this.destinationscalar = .6f;
                    if (this.cameraYPosition > 4634)
                    {
                        this.cameraYPosition -= 10;
                    }
                }
                    
            }

            if (shake == true)
            {
                shaketimer--;
                if (shaketimer < 1)
                {
                    shake = false;
                }
                // Next(10) gives 0..9, so each offset is -5..4; this draws from the level's seeded
                // random, shared with its other users.
                cameraYshake = random.Next(10) -5;
                cameraXshake = random.Next(10) - 5;
            }


            // Zoom eases 0.01 per Draw and stops within 0.01 of the target; each step shifts
            // cameraYadd 10 px the other way. Going from 0.8 to 0.5 takes about 30 calls.
            if (Math.Abs(this.currentscalar - this.destinationscalar) > .01f)
            {
                if (this.currentscalar > this.destinationscalar)
                {
                    this.currentscalar -= .01f;
                    this.cameraYadd += 10;
                }
                else if (this.currentscalar < this.destinationscalar)
                {
                    this.currentscalar += .01f;
                    this.cameraYadd -= 10;
                }
            }

            // True unless single-player with player1 none. A pushing character moves the offsets 5
            // px per call (Down lowers ypush, Up raises it, Left raises xpush, Right lowers it);
            // when neither character pushes, each block relaxes the offsets 5 px toward 0, so in
            // two-player they relax 10 px per call and 150 returns to 0 in 15 calls. Both offsets
            // are clamped to -150..150.
            if (this.multiplayer == true || player1 == playerSelect.aranha || player1 == playerSelect.sandman)
            {
                if (aranha != null)
                {
                    if (this.aranha.push != cameraPushing.None)
                    {
                        if (this.aranha.push == cameraPushing.Down)
                        {
                            this.ypush -= 5;
                        }
                        else if (this.aranha.push == cameraPushing.Left)
                        {
                            this.xpush += 5;
                        }
                        else if (this.aranha.push == cameraPushing.Right)
                        {
                            this.xpush -= 5;
                        }
                        else if (this.aranha.push == cameraPushing.Up)
                        {
                            this.ypush += 5;
                        }
                    }
                    else if (this.sandman != null)
                    {
                        if (this.sandman.push == cameraPushing.None)
                        {
                            if (this.ypush > 0)
                            {
                                this.ypush -= 5;
                            }
                            else if (ypush < 0)
                            {
                                this.ypush += 5;
                            }

                            if (this.xpush > 0)
                            {
                                this.xpush -= 5;
                            }
                            else if (xpush < 0)
                            {
                                this.xpush += 5;
                            }
                        }
                    }
                    else if (this.sandman == null)
                    {
                        if (this.ypush > 0)
                        {
                            this.ypush -= 5;
                        }
                        else if (ypush < 0)
                        {
                            this.ypush += 5;
                        }

                        if (this.xpush > 0)
                        {
                            this.xpush -= 5;
                        }
                        else if (xpush < 0)
                        {
                            this.xpush += 5;
                        }
                    }
                    if (ypush > 150)
                    {
                        ypush = 150;
                    }
                    if (ypush < -150)
                    {
                        ypush = -150;
                    }
                    if (xpush > 150)
                    {
                        xpush = 150;
                    }
                    if (xpush < -150)
                    {
                        xpush = -150;
                    }
                }
                if (sandman != null)
                {
                    // Sandman's block mirrors Aranha's; when both push, their steps add up, with a
                    // clamp after each block.
                    if (this.sandman.push != cameraPushing.None)
                    {
                        if (this.sandman.push == cameraPushing.Down)
                        {
                            this.ypush -= 5;
                        }
                        else if (this.sandman.push == cameraPushing.Left)
                        {
                            this.xpush += 5;
                        }
                        else if (this.sandman.push == cameraPushing.Right)
                        {
                            this.xpush -= 5;
                        }
                        else if (this.sandman.push == cameraPushing.Up)
                        {
                            this.ypush += 5;
                        }
                    }
                    else if (this.aranha != null)
                    {
                        if (this.aranha.push == cameraPushing.None)
                        {
                            if (this.ypush > 0)
                            {
                                this.ypush -= 5;
                            }
                            else if (ypush < 0)
                            {
                                this.ypush += 5;
                            }

                            if (this.xpush > 0)
                            {
                                this.xpush -= 5;
                            }
                            else if (xpush < 0)
                            {
                                this.xpush += 5;
                            }
                        }
                    }    else if (this.aranha == null)
                    {
                        if (this.ypush > 0)
                        {
                            this.ypush -= 5;
                        }
                        else if (ypush < 0)
                        {
                            this.ypush += 5;
                        }

                        if (this.xpush > 0)
                        {
                            this.xpush -= 5;
                        }
                        else if (xpush < 0)
                        {
                            this.xpush += 5;
                        }
                    }
                    if (ypush > 150)
                    {
                        ypush = 150;
                    }
                    if (ypush < -150)
                    {
                        ypush = -150;
                    }
                    if (xpush > 150)
                    {
                        xpush = 150;
                    }
                    if (xpush < -150)
                    {
                        xpush = -150;
                    }
                }
            }
            // Translation is applied before the scale, so the world shrinks about the screen's
            // top-left corner and the offsets are scaled with it; cameraYadd and the extra 100
            // shift the world down on screen.
            Matrix temp = Matrix.CreateTranslation((cameraXshake + xpush - cameraXPosition), (cameraYshake + cameraYadd + ypush - cameraYPosition) + 100, 0.0f);
            temp *= Matrix.CreateScale(currentscalar);

            // Parallax layers go in their own default batch, so shake, push and zoom do not affect
            // them; they get cameraXPosition and the negated cameraYPosition.
            spriteBatch.Begin();
            for (int i = 0; i <= EntityLayer; ++i)
                layers[i].Draw(spriteBatch, cameraXPosition, -cameraYPosition);
            spriteBatch.End();
                // The world batch sorts by each sprite's depth value, so the depths set in
                // LoadTile and the portal's 0.95 and 0.56 decide layering rather than draw order.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.FrontToBack, SaveStateMode.None, temp);

                if (this.portalback != null)
                {
                    if (this.portalfront != null)
                    {
                        // The front portal fades with portalFade, and both portal sprites draw at
                        // 1.5 scale.
                        this.portalfront.Draw(gameTime, spriteBatch, this.portalfront.Position, SpriteEffects.None, new Color(255, 255, 255, this.portalFade), .95f, 1.5f);
                    }
                    this.portalback.Draw(gameTime, spriteBatch, this.portalback.Position, SpriteEffects.None, Color.White, .56f, 1.5f);
                }

                 DrawTiles(gameTime, spriteBatch);



            foreach (Gem gem in gems)
            {
                gem.Draw(gameTime, spriteBatch);
            }
            
            
            spriteManager.Draw(gameTime,spriteBatch);
           

                    spriteBatch.End();

                    spriteBatch.Begin();
                    // A black band in screen space covers the top of the view while the camera is
                    // above 450: at cameraYPosition 300 it is 150 px tall.
                    if (cameraYPosition < 450)
                    {
                        spriteBatch.Draw(LM.rule, new Rectangle(0, 0, spriteBatch.GraphicsDevice.Viewport.Width, 450 - (int)cameraYPosition), Color.Black);

                    }
                    // Sublevel 20 darkness: half-black (alpha 127) until a light switch is on or
                    // the boss's HP is 0 or less, and fully transparent when the boss is gone but
                    // the switches exist. Before the switches are spawned the room stays dark.
                    if (this.sublevelID == 20)
                    {
                        if (spriteManager.lSwitch1 != null)
                        {
                            
                            if (spriteManager.boss == null)
                            {
                                spriteBatch.Draw(LM.rule, new Rectangle(0, 0, spriteBatch.GraphicsDevice.Viewport.Width, (int)cameraYPosition + spriteBatch.GraphicsDevice.Viewport.Height), new Color(0, 0, 0, 0));

                            }
                            else
                            {
                                if (spriteManager.lSwitch1.on == true || spriteManager.lSwitch2.on == true || spriteManager.boss.HP <= 0)
                                {
                                    spriteBatch.Draw(LM.rule, new Rectangle(0, 0, spriteBatch.GraphicsDevice.Viewport.Width, (int)cameraYPosition + spriteBatch.GraphicsDevice.Viewport.Height), new Color(0, 0, 0, 0));
                                }
                                else
                                {
                                    spriteBatch.Draw(LM.rule, new Rectangle(0, 0, spriteBatch.GraphicsDevice.Viewport.Width, (int)cameraYPosition + spriteBatch.GraphicsDevice.Viewport.Height), new Color(0, 0, 0, 127));
                                }
                            }
                        }
                        else
                        {
                            spriteBatch.Draw(LM.rule, new Rectangle(0, 0, spriteBatch.GraphicsDevice.Viewport.Width, (int)cameraYPosition + spriteBatch.GraphicsDevice.Viewport.Height), new Color(0, 0, 0, 127));
                        }
                    }
                    spriteBatch.End();
                
        }

        /// <summary>
        /// Draws each tile in the level.
        /// </summary>
        private void DrawTiles(GameTime gametime, SpriteBatch spriteBatch)
        {
            // Calculate the visible range of tiles.

            int left = (int)Math.Floor(cameraXPosition / Tile.Width);
            // Visible cell range from the unscaled camera, widened by 6 columns left, 35 right, 15
            // rows up and 7 down, then clamped to the grid; cells outside it are neither drawn nor
            // animated.
            int right = left + spriteBatch.GraphicsDevice.Viewport.Width / Tile.Width;
            int top = (int)Math.Floor(cameraYPosition / Tile.Height);
            int bottom = top + spriteBatch.GraphicsDevice.Viewport.Height / Tile.Height;
           
            left = Math.Max(left - 6, 0);
            right =Math.Min(right + 35, Width);
            top = Math.Max(top - 15, 0);
            bottom = Math.Min(bottom + 7, Height);
                
        

            // For each tile position
            for (int y = top; y < bottom; ++y)
            {
                for (int x = left; x < right; ++x)
                {
                   
                        // Cells with an animation go to the per-cell Draw overload; others draw
                        // their texture, if any, at the texture's own size at the cell's top-left,
                        // with the cell's depth.
                        if (this.tiles[x,y].Animation != null)
                        {
                            
                                Draw(gametime, spriteBatch, new Vector2(x, y) * Tile.Size, SpriteEffects.None, x, y);
                        }
                        else
                        {
                            Texture2D texture = tiles[x, y].Texture;
                            if (texture != null)
                            {
                                Vector2 position = new Vector2(x, y) * Tile.Size;
                                if (tiles[x, y].Collision != TileCollision.Passable)
                                {
                                    spriteBatch.Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, tiles[x, y].Depth);
                                }
                                else
                                {
                                    spriteBatch.Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, tiles[x, y].Depth);
                                }
                            }
                        }

                   
                   

                 
                }
            }
        }

        #endregion

        /// <summary>
        /// Advances this cell's frame timer by the elapsed time, so animated cells outside the
        /// drawn range stay paused. Frames come from a horizontal strip whose frame width equals
        /// the texture height, or height + 16 for 48-pixel-high strips: frame 2 of a 48-high strip
        /// uses source x 128, width 64. Drawn at depth 0.5 whatever the cell's own depth.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, int x, int y)
        {
            if (tiles[x, y].Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            tiles[x, y].time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Several frames may pass in one call; looping animations wrap, others stop on the
            // last frame.
            while (tiles[x, y].time > tiles[x, y].Animation.FrameTime)
            {
                tiles[x, y].time -= tiles[x, y].Animation.FrameTime;

                // Advance the frame index; looping or clamping as appropriate.
                if (tiles[x, y].Animation.IsLooping)
                {
                    tiles[x, y].frameIndex = (tiles[x, y].frameIndex + 1) % tiles[x, y].Animation.FrameCount;
                }
                else
                {
                    tiles[x, y].frameIndex = Math.Min(tiles[x, y].frameIndex + 1, tiles[x, y].Animation.FrameCount - 1);
                }
            }
            if(tiles[x, y].Animation.Texture.Height == 48)
            {
                tileoffset = 16;
            }
            Rectangle source = new Rectangle(tiles[x, y].frameIndex * (tiles[x, y].Animation.Texture.Height + tileoffset), 0, tiles[x, y].Animation.Texture.Height + tileoffset, tiles[x, y].Animation.Texture.Height);
            tileoffset = 0;
                spriteBatch.Draw(tiles[x,y].Animation.Texture, position, source, Color.White,0.0f, Vector2.Zero, 1.0f, spriteEffects, 0.5f);
           
            

        }

        //Uses the focal point to determine how far the map should be translated to show the
        //entire area necessary to envelope the player's characters.
        private void ScrollCamera(Viewport viewport)
        {
            // Moves the camera only as far as needed to bring the focus point back inside a dead
            // zone, with no easing. Normally the zone spans cameraX + marginMod + W/2 to + 3W/4;
            // with W = 1280, camera 0 and marginMod 0, a focus at 1100 lies past 960 and moves the
            // camera 140 px right. The sublevel 20 boss fight widens it to 2W/5..6W/5 and moves
            // the bottom edge to the full height.
            float viewWidth = viewport.Width;
            float marginWidth;
            float marginRight;
            float marginHeight;
            if (sublevelID == 20 && inBoss == true)
            {
                marginWidth = this.marginMod + this.cameraXPosition + viewport.Width * 2 / 5;
                marginRight = this.marginMod + this.cameraXPosition + viewport.Width * 6 / 5;
                marginHeight = this.cameraYPosition + viewport.Height;
            
            }
            else
            {
                marginWidth = this.marginMod + this.cameraXPosition + viewport.Width / 2;
                marginRight = this.marginMod + this.cameraXPosition + viewport.Width * 3 / 4;
                marginHeight = this.cameraYPosition + viewport.Height * 3 / 5;
            }
            float viewHeight = viewport.Height;
            
            float verticalMargin;
            // The top edge sits 2/5 of the view height below the camera's top outside boss fights
            // and 2/5 above it during them.
            if (inBoss == false)
            {
                verticalMargin = this.cameraYPosition + viewport.Height * 2 / 5;
            }
            else
            {
                verticalMargin = this.cameraYPosition - viewport.Height * 2/ 5;
            }
            
            // Calculate how far to scroll when the player is near the edges of the screen/
            float cameraMovementX = 0.0f;
            float cameraMovementY = 0.0f;
            // A lone Sandman, or one whose partner is a ghost, is followed by his position, using
            // half the frame height for the bottom edge; this branch also resets marginMod. Aranha
            // is followed the same way in the next branch, which leaves marginMod as it is.
            if (this.aranha == null || this.aranha.ghost == true)
            {
                this.marginMod = 0;
                if (this.middlepos > 0)
                {
                    middlepos--;
                }
                if (this.sandman.Position.X < marginWidth)
                    cameraMovementX = this.sandman.Position.X - marginWidth;
                else if (this.sandman.Position.X > marginRight)
                    cameraMovementX = this.sandman.Position.X - marginRight;
                if (this.sandman.Position.Y < verticalMargin)
                {
                    cameraMovementY = this.sandman.Position.Y - verticalMargin;
                }
                else if (this.sandman.Position.Y + this.sandman.Animation.FrameHeight / 2 > marginHeight)
                {
                    cameraMovementY = this.sandman.Position.Y + this.Sandman.Animation.FrameHeight / 2 - marginHeight;

                }
            }
            else if (this.sandman == null || this.sandman.ghost == true)
            {
                if (this.middlepos > 0)
                {
                    middlepos--;
                }
                if (this.aranha.Position.X < marginWidth)
                    cameraMovementX = this.aranha.Position.X - marginWidth;
                else if (this.aranha.Position.X > marginRight)
                    cameraMovementX = this.aranha.Position.X - marginRight;
                if (this.aranha.Position.Y < verticalMargin)
                {
                    cameraMovementY = this.aranha.Position.Y - verticalMargin;
                }
                else if (this.aranha.Position.Y + this.Aranha.Animation.FrameHeight / 2 > marginHeight)
                {
                    cameraMovementY = this.aranha.Position.Y + this.Aranha.Animation.FrameHeight / 2 - marginHeight;

                }
            }
            else
            {
                // Two non-ghost players: marginMod rises by 10 while they are over 1000 px apart
                // (up to 410) and falls by 10 while under; exactly 1000 leaves it alone. The focus
                // is the midpoint of their X, then of their Y, without the half-height offset.
                if (Math.Abs(this.aranha.Position.X - this.sandman.Position.X) > 1000)
                {
                    if (this.marginMod <= 400)
                    {
                        this.marginMod += 10;
                    }
                }
                else if (this.marginMod > 0)
                {
                    if (Math.Abs(this.aranha.Position.X - this.sandman.Position.X) < 1000)
                    {
                        this.marginMod -= 10;
                    }
                }
                this.middlepos = (Math.Abs(this.aranha.Position.X + this.sandman.Position.X) / 2);
                if (middlepos < marginWidth)
                {
                    cameraMovementX = middlepos - marginWidth;
                }
                else if (middlepos > marginRight)
                {
                    cameraMovementX = middlepos - marginRight;
                }
                middlepos = (Math.Abs(this.aranha.Position.Y + this.sandman.Position.Y) / 2);
                if (middlepos < verticalMargin)
                {
                    cameraMovementY = middlepos - verticalMargin;
                }
                else if (middlepos > marginHeight)
                {
                    cameraMovementY = middlepos - marginHeight;
                }
            }
            // Update the cameraPosition.
            float maxCameraPositionX = Tile.Width * Width - viewport.Width;
            float maxCameraPositionY = Tile.Height * Height - viewport.Height;
            cameraXPosition = MathHelper.Clamp(this.cameraXPosition + cameraMovementX, 0.0f, maxCameraPositionX);
            cameraYPosition = MathHelper.Clamp(this.cameraYPosition + cameraMovementY, 0.0f, maxCameraPositionY);
        }

        #endregion
    }
}
