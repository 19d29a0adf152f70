/*
 * Holds every live object of a level and runs their per-frame interplay for up to two player
 * characters, aranha and sandman. Level loading fills the lists and single slots through the Add
 * and Set methods. The seven particle systems must be created through the AddXXPS methods before
 * the first Update or Draw, because both call them with no null check. Update moves characters,
 * resolves hits, pickups, checkpoints and exits, and removes dead objects only after each loop
 * ends. It also raises make/where flags that it hands to the particle systems at its very end,
 * then clears them. Draw renders players, enemies, scenery and particles in a fixed order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Figment1.Levels;
using Figment1.Particles;
using Figment1.Sprites;
using Microsoft.Xna.Framework.Audio;

namespace Figment1.Sprites
{
    /// <summary>
    /// Central store for one level's sprites. Chargers sit both in the enemies list and in the
    /// charger1/charger2 slots, while Chase and EyeBoss live only in their own fields, so each gets
    /// its own block in Update rather than the generic enemy loop.
    /// </summary>
    class SpriteManager
    {

        //lists of spites
        List<Hazard> hazards = new List<Hazard>();
        /// <summary>
        /// Enemies handled by the per-enemy loops in Update. AddEnemy puts every charger and every
        /// type other than Chase and EyeBoss here. Entries are removed only through the deadEnemy
        /// step, one per Update call.
        /// </summary>
        public List<Enemy> enemies = new List<Enemy>();
        /// <summary>
        /// Moving platforms get both characters in their Update, and they also stop acid
        /// projectiles that touch them.
        /// </summary>
        public List<MovingPlatform> platforms = new List<MovingPlatform>();
        public List<StopTile> stops = new List<StopTile>();
        public List<Ball> balls = new List<Ball>();
        public List<Door> doors = new List<Door>();
        public List<Prop> props = new List<Prop>();
        /// <summary>
        /// Toys include the ones Update itself adds when a Bully, charger, Wasp, Dog or Dragonfly
        /// dies. A toy is removed once its dead flag is set, with an enemy-death particle burst 40
        /// units above it.
        /// </summary>
        public List<Toy> toys = new List<Toy>();
        /// <summary>
        /// Bumpers push any character, enemy or puzzle key that overlaps them, each frame the
        /// overlap lasts.
        /// </summary>
        public List<Bumper> bumpers = new List<Bumper>();
        /// <summary>
        /// Powerups are collected on ground contact by a non-ghost character. All styles except 2
        /// are taken out of this list when collected.
        /// </summary>
        public List<PowerUp> powerups = new List<PowerUp>();
        public List<Fluff> fluffs = new List<Fluff>();
        /// <summary>
        /// Hand wheels are drawn here, and their killcircle sets a non-ghost character's HP to 0 on
        /// overlap.
        /// </summary>
        public List<HandWheel> wheels = new List<HandWheel>();
        /// <summary>
        /// Level exits. A style 3 powerup opens every exit whose nextLevel.Y is non-zero, and a
        /// character leaves through an open exit when it stands on the ground inside it with doorUp
        /// set and wasUp clear.
        /// </summary>
        public List<LevelExit> exits = new List<LevelExit>();
        /// <summary>
        /// Checkpoints restore health and record the respawn data for both characters when either
        /// one touches them.
        /// </summary>
        public List<Checkpoint> checkpoints = new List<Checkpoint>();

        /// <summary>
        /// Acid pools. Each pool's projectiles hurt characters and are halted by moving platforms.
        /// </summary>
        public List<Acid> acids = new List<Acid>();

        /// <summary>
        /// Holds the most recently started sound cue. Each hit asks the sound bank for a fresh cue
        /// and plays it, so the field can be overwritten several times in one frame.
        /// </summary>
        private Cue CombatCue;

        /// <summary>
        /// Either character may be null when its player is not in the level. Update takes its first
        /// branch when aranha is set. Its else branch dereferences sandman without a check, so at
        /// least one of the two must be set.
        /// </summary>
        Aranha aranha = null;
        Sandman sandman = null;
        /// <summary>
        /// Set true by AddDoor and set false when a broken door is removed.
        /// </summary>
        public bool hasdoor = false;
        public PuzzleManager puzzlemanager;
        /// <summary>
        /// The EyeBoss runs its own block in Update. It becomes null when the boss dies, and
        /// toyBoss takes its place.
        /// </summary>
        public EyeBoss boss = null;
        /// <summary>
        /// Scratch references used to call type-specific members after an is-check. They are
        /// overwritten freely in both Update and Draw and hold nothing that is read across frames.
        /// </summary>
        EyeBoss tempBoss;
        /// <summary>
        /// Created when the boss dies. It is cleared once it passes left of the middle of a bed
        /// prop.
        /// </summary>
        public deadBossToy toyBoss;
        /// <summary>
        /// Each of these deferred-removal holders stores at most one object, which is removed after
        /// its loop ends, since changing a List while a foreach walks it throws. Only the last dead
        /// object found in a pass is kept, so one object of each kind is removed per Update call.
        /// </summary>
        Enemy deadEnemy;
        Door deadDoor;
        Hazard deadHazard;
        Toy deadToy;
        Dog tempDog;
        Bully tempBully;
        charger tempCharger;
        /// <summary>
        /// AddEnemy fills charger1 first and charger2 second. Update uses these slots for charge
        /// contact damage and for the charger-to-charger bump.
        /// </summary>
        public charger charger1 = null;
        public charger charger2 = null;
        /// <summary>
        /// AddLswitch fills lSwitch1 first and then lSwitch2. The boss block in Update reads both
        /// without a null check whenever a boss exists, so a boss level must register two switches.
        /// </summary>
        public LightSwitch lSwitch1 = null;
        public LightSwitch lSwitch2 = null;
        /// <summary>
        /// The Chase is updated separately and sets a character's HP to 0 on contact, unless the
        /// partner is already readyToLeave.
        /// </summary>
        public Chase chase = null;
        Wasp tempWasp;
        Dragonfly tempDragonfly;
        PowerUp deadPowerUp;

        /// <summary>
        /// Records which character each controller drives. Both start as playerSelect.none. Update
        /// compares them with aranha and sandman to decide whether a character gets pix1 or pix2.
        /// </summary>
        playerSelect player1;
        playerSelect player2;

        //particle system for combat
        public CombatParticleSystem CPS;
        /// <summary>
        /// Each particle system is built by its AddXXPS method and drawn by Draw. Update hands each
        /// one the matching make flag and position once per frame.
        /// </summary>
        public EnemyDeathParticleSystem EDPS;
        public PowerUpPickUpParticleSystem PUPS;
        public DragonFlyParticleSystem DFPS;
        public BlockProjParticleSystem BPPS;
        public BossDeathParticleSystem BDPS;
        /// <summary>
        /// DDPS reuses the boss-death particle type for breaking doors, with its own count and
        /// texture from AddDDPS.
        /// </summary>
        public BossDeathParticleSystem DDPS;

        //bool deciding whether to generate combat particles
        public bool makeBDPS = false;
        /// <summary>
        /// One-shot requests. Code in Update (or outside code, since the fields are public) sets a
        /// flag and its position. The end of Update passes the flag to the matching system and
        /// clears it, so each system gets at most one request per frame, at the last position
        /// written.
        /// </summary>
        public bool makeDDPS = false;
        public bool makeBPPS = false;
        public bool makePUPS = false;
        public bool makeCPS = false;
        public bool makeEDPS = false;
        public bool makeDFPS = false;

        //their respective locations
        public Vector2 whereBDPS = Vector2.Zero;
        /// <summary>
        /// Every where field is overwritten by each new event, so when two hits land in one frame
        /// the burst goes to the second hit's spot.
        /// </summary>
        public Vector2 whereDDPS = Vector2.Zero;
        public Vector2 whereBPPS = Vector2.Zero;
        public Vector2 offsetBPPS = Vector2.Zero;
        /// <summary>
        /// wherePUPS and offsetPUPS both go to PUPS.Update. They are computed from the collected
        /// powerup's position and frame size.
        /// </summary>
        public Vector2 wherePUPS = Vector2.Zero;
        public Vector2 offsetPUPS = Vector2.Zero;
        public Vector2 whereCPS = Vector2.Zero;
        public Vector2 whereEDPS = Vector2.Zero;
        public Vector2 whereDFPS = Vector2.Zero;
        public Vector2 offsetDFPS = Vector2.Zero;

        /// <summary>
        /// Controller index for each player. It is passed straight to the character's own Update so
        /// that character reads the matching pad.
        /// </summary>
        public PlayerIndex pix1;
        public PlayerIndex pix2;

        /// <summary>
        /// Starts with a fresh PuzzleManager and no players selected. Every list starts empty and
        /// the particle systems stay null until the AddXXPS calls.
        /// </summary>
        public SpriteManager()
        {
            puzzlemanager = new PuzzleManager();
            player1 = playerSelect.none;
            player2 = playerSelect.none;
        }

        /// <summary>
        /// Each AddXXPS method replaces any earlier system of that kind and passes num and texture
        /// straight to the constructor. All seven must be called before Update or Draw, which use
        /// them without null checks.
        /// </summary>
        public void AddCPS(int num, Texture2D texture)
        {
            CPS = new CombatParticleSystem(num, texture);
        }

        public void AddBPPS(int num, Texture2D texture)
        {
            BPPS = new BlockProjParticleSystem(num, texture);
        }

        public void AddDFPS(int num, Texture2D texture)
        {
            DFPS = new DragonFlyParticleSystem(num, texture);
        }

        public void AddEDPS(int num, Texture2D texture)
        {
            EDPS = new EnemyDeathParticleSystem(num, texture);
        }

        public void AddBDPS(int num, Texture2D texture)
        {
            BDPS = new BossDeathParticleSystem(num, texture);
        }

        public void AddDDPS(int num, Texture2D texture)
        {
            DDPS = new BossDeathParticleSystem(num, texture);
        }

        public void AddPUPS(int num, Texture2D texture)
        {
            PUPS = new PowerUpPickUpParticleSystem(num, texture);
        }

        /// <summary>
        /// The stored playerSelect and PlayerIndex decide which character and controller Update
        /// pairs. setP2 mirrors this for the second player.
        /// </summary>
        public void setP1(playerSelect p1, PlayerIndex pix1)
        {
            player1 = p1;
            this.pix1 = pix1;
        }

        public void setP2(playerSelect p2, PlayerIndex pix2)
        {
            player2 = p2;
            this.pix2 = pix2;
        }

        /// <summary>
        /// Also called from Update to drop a toy at the spot where a Bully, charger, Wasp, Dog or
        /// Dragonfly died.
        /// </summary>
        public void AddToy(Toy toy)
        {
            toys.Add(toy);
        }

        public void AddAcid(Acid acid)
        {
            acids.Add(acid);
        }

        public void AddBall(Ball ball)
        {
            balls.Add(ball);
        }

        /// <summary>
        /// Hazards are kept privately and only drawn. Update does nothing with them.
        /// </summary>
        public void AddHazard(Hazard hazard)
        {
            hazards.Add(hazard);
        }

        public void AddWheel(HandWheel hw)
        {
            wheels.Add(hw);
        }

        /// <summary>
        /// Two-slot registration. The first switch goes to lSwitch1, and the second and any later
        /// ones overwrite lSwitch2.
        /// </summary>
        public void AddLswitch(LightSwitch light)
        {
            if (lSwitch1 == null)
            {
                lSwitch1 = light;
            }
            else
            {
                lSwitch2 = light;
            }
        }

        public void Addpowerup(PowerUp pup, bool multi)
        {
            powerups.Add(pup);
        }

        public void AddBumper(Bumper bumper)
        {
            bumpers.Add(bumper);
        }

        public void AddProp(Prop prop)
        {
            props.Add(prop);
        }

        /// <summary>
        /// Marks the level as having a door before storing it. A broken door sets hasdoor back to
        /// false in Update.
        /// </summary>
        public void AddDoor(Door door)
        {
            hasdoor = true;
            doors.Add(door);
        }

        /// <summary>
        /// Sorts a new enemy by runtime type. A charger goes into a free charger slot and also into
        /// enemies. A Chase or EyeBoss is stored only in its own field, replacing any earlier one.
        /// Every other type goes into enemies. For example, adding Dog, charger, charger, EyeBoss
        /// gives enemies {Dog, charger, charger}, charger1 and charger2 set, and boss set.
        /// </summary>
        public void AddEnemy(Enemy enemy)
        {
            if (enemy is charger)
            {
                // A third charger overwrites charger2 in the slot but still joins enemies, so only
                // the two slotted chargers deal charge contact damage.
                if (charger1 == null)
                {
                    charger1 = (charger)enemy;
                }
                else
                {
                    charger2 = (charger)enemy;
                }

                enemies.Add(enemy);
            }
            else if (enemy is Chase)
            {
                chase = (Chase)enemy;
            }
            else if (enemy is EyeBoss)
            {
                boss = (EyeBoss)enemy;
            }
            else
            {
                enemies.Add(enemy);
            }
        }

        public void AddCheckpoint(Checkpoint checkpoint)
        {
            checkpoints.Add(checkpoint);
        }

        public void AddMovingPlatform(MovingPlatform platform)
        {
            platforms.Add(platform);
        }

        public void AddStopTile(StopTile stop)
        {
            stops.Add(stop);
        }

        public void AddFluff(Fluff fluff)
        {
            fluffs.Add(fluff);
        }

        public void AddExit(LevelExit exit)
        {
            exits.Add(exit);
        }

        /// <summary>
        /// Assigning a character here decides which Update branch runs. A non-null aranha selects
        /// the first branch, and otherwise sandman alone is processed.
        /// </summary>
        public void SetAranha(Aranha aranha)
        {
            this.aranha = aranha;
        }

        public void SetSandman(Sandman sandman)
        {
            this.sandman = sandman;
        }

        /// <summary>
        /// Runs one frame in this order: characters, checkpoints and all enemy combat; dead-enemy
        /// removal; enemy projectiles hitting players; doors; puzzles and switches; the boss; the
        /// chase; charger contact; then scenery, toys, bumpers, powerups, exits and acid. Particle
        /// systems come last, so every flag raised earlier in the frame is consumed in this same
        /// call.
        /// </summary>
        public void Update(GameTime gametime)
        {
            // The first branch handles aranha plus an optional sandman. The else branch below
            // assumes sandman is set and handles him alone.
            if (aranha != null)
            {
                // aranha is driven by whichever pad selected it. If neither player picked aranha,
                // none of these calls run and aranha is not moved this frame.
                if (player1 == playerSelect.aranha)
                {
                    // The ghost projectiles are advanced before aranha.Update. They are passed
                    // aranha's current Y, which the projectile manager uses in its own update.
                    aranha.ghostProjMan.Update(gametime, aranha.Position.Y);
                    if (aranha.flying)
                    {
                        aranha.Fly();
                    }
                    aranha.Update(gametime, pix1);
                }
                else if (player2 == playerSelect.aranha)
                {
                    aranha.ghostProjMan.Update(gametime, aranha.Position.Y);
                    if (aranha.flying)
                    {
                        aranha.Fly();
                    }
                    aranha.Update(gametime, pix2);
                }

                //getting sand man's position
                if (player1 == playerSelect.sandman)
                {
                    // Relies on sandman being set whenever a player selected it. aranha's pull is
                    // copied into sandman.pull, and nothing in this method clears it.
                    if (aranha.pull)
                    {
                        sandman.pull = true;
                    }

                    // A ghost with teleport set jumps to its partner's position. teleport is
                    // cleared first, so the jump happens on one frame only. This exchange runs
                    // only when sandman is player one.
                    if (aranha.ghost && aranha.teleport)
                    {
                        aranha.teleport = false;
                        aranha.Position = sandman.Position;
                    }
                    if (sandman.ghost && sandman.teleport)
                    {
                        sandman.teleport = false;
                        sandman.Position = aranha.Position;
                    }

                    // Fly runs before sandman.Update, and both projectile managers are advanced
                    // after it with the position it produced.
                    if (sandman.flying)
                    {
                        sandman.Fly();
                    }

                    sandman.Update(gametime, pix1);
                    sandman.ghostProjMan.Update(gametime, sandman.Position.Y);
                    sandman.projMan.Update(gametime, sandman.Position.Y);
                    
                }
                else if (player2 == playerSelect.sandman)
                {
                    // This is the player-two route for sandman, with the same pull hand-off and
                    // update order but no ghost teleport exchange.
                    if (aranha.pull)
                    {
                        sandman.pull = true;
                    }

                    if (sandman.flying)
                    {
                        sandman.Fly();
                    }

                    sandman.Update(gametime, pix2);
                    sandman.ghostProjMan.Update(gametime, sandman.Position.Y);
                    sandman.projMan.Update(gametime, sandman.Position.Y);
                    
                }

                // Any wheel's killcircle touching a non-ghost character sets that character's HP
                // to 0. A ghost passes through unharmed, and sandman is checked only when present.
                foreach (HandWheel w in wheels)
                {
                    if (!aranha.ghost && w.killcircle.Intersects(aranha.BoundingRectangle))
                    {
                        aranha.HP = 0;
                    }

                    if (sandman != null && !sandman.ghost && w.killcircle.Intersects(sandman.BoundingRectangle))
                    {
                        sandman.HP = 0;
                    }
                }

                // Touching a checkpoint revives and re-anchors both characters together, so the
                // pair always share one respawn point. The aranha-touch and sandman-touch blocks
                // each write the same data to the partner.
                foreach (Checkpoint c in checkpoints)
                {
                    if (aranha != null)
                    {
                        Rectangle aranhaRectangle = aranha.BoundingRectangle;
                        if (aranhaRectangle.Intersects(c.BoundingRectangle))
                        {
                            // Health is refilled on every frame of contact, not just the first,
                            // and CPPSmake is set each of those frames too.
                            aranha.HP = aranha.maxHP;
                            aranha.CPPSmake = true;
                            aranha.resetPoint = c.Position;
                            // The reset level is stored as a Vector2 of level and sublevel ids.
                            // For example, a checkpoint in level 2, sublevel 3 gives (2, 3).
                            aranha.resetLevel = new Vector2((float)c.level.levelID, (float)c.level.sublevelID);
                            aranha.resetNumber = c.number;

                            // collide latches the checkpoint. On and collide are set once on first
                            // contact and are never reset in this method.
                            if (!c.collide)
                            {
                                c.On = true;
                                c.collide = true;
                            }

                            // A ghost touching a checkpoint returns to normal. GDPSmake and
                            // GDPSwhere ask the character to emit its ghost-revival particles
                            // where it stands.
                            if (aranha.ghost)
                            {
                                aranha.ghost = false;
                                aranha.GDPSmake = true;
                                aranha.GDPSwhere = aranha.Position;
                            }

                            // Here sandman gets the same reset point, level and number. When
                            // sandman touches the checkpoint instead, aranha's are copied as well.
                            if (sandman != null)
                            {
                                sandman.HP = sandman.maxHP;
                                sandman.CPPSmake = true;
                                sandman.resetPoint = c.Position;
                                sandman.resetLevel = new Vector2((float)c.level.levelID, (float)c.level.sublevelID);
                                sandman.resetNumber = c.number;

                                if (sandman.ghost)
                                {
                                    sandman.GDPSmake = true;
                                    sandman.GDPSwhere = sandman.Position;
                                    sandman.HP = sandman.maxHP;
                                    sandman.CPPSmake = true;
                                    sandman.ghost = false;
                                }
                            }
                        }
                    }

                    // The mirror case, for when sandman reaches the checkpoint. The block runs
                    // even if aranha touched the same checkpoint this frame, which simply rewrites
                    // identical values.
                    if (sandman != null)
                    {
                        Rectangle sandmanRectangle = sandman.BoundingRectangle;
                        if (sandmanRectangle.Intersects(c.BoundingRectangle))
                        {
                            sandman.HP = sandman.maxHP;
                            sandman.CPPSmake = true;
                            sandman.resetPoint = c.Position;
                            sandman.resetLevel = new Vector2((float)c.level.levelID, (float)c.level.sublevelID);
                            sandman.resetNumber = c.number;

                            if (!c.collide)
                            {
                                c.On = true;
                                c.collide = true;
                            }

                            if (sandman.ghost)
                            {
                                sandman.GDPSmake = true;
                                sandman.GDPSwhere = sandman.Position;
                                sandman.ghost = false;
                            }

                            if (aranha != null)
                            {
                                aranha.HP = aranha.maxHP;
                                aranha.CPPSmake = true;
                                aranha.resetPoint = c.Position;
                                aranha.resetLevel = new Vector2((float)c.level.levelID, (float)c.level.sublevelID);
                                aranha.resetNumber = c.number;

                                // A ghosted aranha is revived by sandman's touch as well, at
                                // aranha's own position.
                                if (aranha.ghost)
                                {
                                    aranha.GDPSmake = true;
                                    aranha.GDPSwhere = aranha.Position;
                                    aranha.HP = aranha.maxHP;
                                    aranha.ghost = false;
                                }
                            }

                        }
                    }
                }

                //updating enemies
                foreach (Enemy e in enemies)
                {
                    //attack projectile updations
                    if (e.attproj != null)
                    {
                        // An enemy's attack projectile is tested against aranha first. A ghost
                        // aranha is skipped, so the projectile stays alive for the sandman check
                        // below.
                        if (!aranha.ghost)
                        {
                            Rectangle aranhaRectangle = aranha.BoundingRectangle;
                            // Attack projectiles are centred boxes: Position minus size up to
                            // Position plus size. For example, Position (100, 50) and size (10, 8)
                            // give Rectangle(90, 42, 20, 16). Casting to int truncates.
                            if (aranhaRectangle.Intersects(new Rectangle((int)(e.attproj.Position.X - e.attproj.size.X),
                                    (int)(e.attproj.Position.Y - e.attproj.size.Y), (int)(e.attproj.size.X * 2), (int)(2 * e.attproj.size.Y))))
                            {
                                // Only the sound and particles depend on aranha being vulnerable.
                                // takeDamage is called either way and the projectile is consumed
                                // either way. Burst example: Position (100, 50) and size (10, 8)
                                // give whereCPS (105, 54).
                                if (aranha.invulnTimer <= 0 && !aranha.invince)
                                {
                                    // play FX_COMBAT_CONTACT
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(e.attproj.Position.X + e.attproj.size.X / 2,
                                        e.attproj.Position.Y + e.attproj.size.Y / 2);
                                }
                                aranha.takeDamage(e.attproj, false);
                                e.attproj = null;
                            }
                        }

                        // The enemy projectile is only tested against sandman if aranha did not
                        // already consume it, so one projectile hurts at most one character.
                        if (e.attproj != null && sandman != null)
                        {
                            if (!sandman.ghost)
                            {
                                Rectangle sandmanRectangle = sandman.BoundingRectangle;
                                if (sandmanRectangle.Intersects(new Rectangle((int)(e.attproj.Position.X - e.attproj.size.X),
                                    (int)(e.attproj.Position.Y - e.attproj.size.Y), (int)(e.attproj.size.X * 2), (int)(2 * e.attproj.size.Y))))
                                {

                                    // For sandman, damage itself is gated on not being
                                    // invulnerable, invincible or dashing. The projectile is still
                                    // removed on any contact, so a dash absorbs the hit.
                                    if (sandman.invulnTimer <= 0 && !sandman.invince && !sandman.dash)
                                    {
                                        // play FX_COMBAT_CONTACT
                                        makeCPS = true;
                                        whereCPS = new Vector2(e.attproj.Position.X + e.attproj.size.X / 2,
                                        e.attproj.Position.Y + e.attproj.size.Y / 2);
                                        sandman.takeDamage(e.attproj, false);
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                    }
                                    e.attproj = null;
                                }


                            }
                        }
                    }

                    // halt == 3 marks a projectile as spent. Setting it on the first contact keeps
                    // one ghost projectile from damaging a second enemy later in the loop.
                    foreach (Projectiles a in aranha.ghostProjMan.projectiles)
                    {
                        if (a.halt != 3)
                        {
                            Rectangle aRectangle = a.BoundingRectangle;
                            if (aRectangle.Intersects(e.BoundingRectangle))
                            {
                                a.halt = 3;
                                // Chargers halt ghost projectiles but take no damage from them.
                                if (!(e is charger))
                                {
                                    a.combat = true;
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(a.Position.X + a.Animation.FrameWidth / 2,
                                        a.Position.Y + a.Animation.FrameHeight / 2);
                                    e.takeDamage(a.attproj);
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                }
                            }
                        }
                    }

                    // Assist projectiles are tested only while both the left and the right one
                    // exist. Each side is checked separately, so one enemy can be damaged by both
                    // in the same frame.
                    if (aranha.assistProjL != null && aranha.assistProjR != null)
                    {
                        Rectangle eRectangle = e.BoundingRectangle;
                        if (eRectangle.Intersects(new Rectangle((int)(aranha.assistProjR.Position.X - aranha.assistProjR.size.X),
                                (int)(aranha.assistProjR.Position.Y - aranha.assistProjR.size.Y), (int)(aranha.assistProjR.size.X * 2),
                                (int)(2 * aranha.assistProjR.size.Y))))
                        {
                            //make combat particles
                            makeCPS = true;
                            whereCPS = new Vector2(aranha.assistProjR.Position.X + aranha.assistProjR.size.X / 2,
                                aranha.assistProjR.Position.Y + aranha.assistProjR.size.Y / 2);
                            e.takeDamage(aranha.assistProjR);
                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                            CombatCue.Play();
                        }
                        eRectangle = e.BoundingRectangle;
                        if (eRectangle.Intersects(new Rectangle((int)(aranha.assistProjL.Position.X - aranha.assistProjL.size.X),
                                            (int)(aranha.assistProjL.Position.Y - aranha.assistProjL.size.Y), (int)(aranha.assistProjL.size.X * 2),
                                            (int)(2 * aranha.assistProjL.size.Y))))
                        {
                            //make combat particles
                            makeCPS = true;
                            whereCPS = new Vector2(aranha.assistProjL.Position.X + aranha.assistProjL.size.X / 2,
                                aranha.assistProjL.Position.Y + aranha.assistProjL.size.Y / 2);
                            e.takeDamage(aranha.assistProjL);
                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                            CombatCue.Play();
                        }
                    }

                    // aranha's melee swing does up to three things to this enemy: it cancels the
                    // enemy's attack projectile, blocks Wasp or Bully bullets, and damages the
                    // enemy. The swing box is built the same centred way as the enemy
                    // projectile's.
                    if (aranha.attackProj != null)
                    {
                        // Parry: a swing overlapping the enemy's attack projectile deletes that
                        // projectile, with no damage or effects for either side.
                        if (e.attproj != null)
                        {
                            Rectangle rect = new Rectangle((int)(e.attproj.Position.X - e.attproj.size.X),
                                        (int)(e.attproj.Position.Y - e.attproj.size.Y), (int)(e.attproj.size.X * 2), (int)(2 * e.attproj.size.Y));
                            if (rect.Intersects(new Rectangle((int)(aranha.attackProj.Position.X - aranha.attackProj.size.X),
                                (int)(aranha.attackProj.Position.Y - aranha.attackProj.size.Y), (int)(aranha.attackProj.size.X * 2),
                                (int)(2 * aranha.attackProj.size.Y))))
                            {
                                e.attproj = null;
                            }
                        }

                        // Blocked Wasp bullets are halted and flagged combat, and a BPPS burst is
                        // centred at the swing. The swing itself is not consumed, so it can block
                        // several bullets.
                        if (e is Wasp)
                        {
                            tempWasp = (Wasp)e;
                            foreach (Projectiles p in tempWasp.projMan.projectiles)
                            {
                                if (p.BoundingRectangle.Intersects(new Rectangle((int)(aranha.attackProj.Position.X - aranha.attackProj.size.X),
                                (int)(aranha.attackProj.Position.Y - aranha.attackProj.size.Y), (int)(aranha.attackProj.size.X * 2),
                                (int)(2 * aranha.attackProj.size.Y))))
                                {
                                    //make combat particles
                                    makeBPPS = true;
                                    whereBPPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                                        aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                                    p.halt = 3;
                                    p.combat = true;
                                }
                            }
                        }

                        if (e is Bully)
                        {
                            tempBully = (Bully)e;
                            foreach (Projectiles p in tempBully.projMan.projectiles)
                            {
                                if (p.BoundingRectangle.Intersects(new Rectangle((int)(aranha.attackProj.Position.X - aranha.attackProj.size.X),
                                (int)(aranha.attackProj.Position.Y - aranha.attackProj.size.Y), (int)(aranha.attackProj.size.X * 2),
                                (int)(2 * aranha.attackProj.size.Y))))
                                {
                                    //make combat particles
                                    makeBPPS = true;
                                    whereBPPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                                        aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                                    p.halt = 3;
                                    p.combat = true;
                                }
                            }
                        }
                       
                        // A swing that lands is set to null after the damage, so it cannot hit
                        // another enemy in the same frame. The exceptions below leave it alive.
                        Rectangle eRectangle = e.BoundingRectangle;
                        if (eRectangle.Intersects(new Rectangle((int)(aranha.attackProj.Position.X - aranha.attackProj.size.X),
                                (int)(aranha.attackProj.Position.Y - aranha.attackProj.size.Y), (int)(aranha.attackProj.size.X * 2),
                                (int)(2 * aranha.attackProj.size.Y))))
                        {
                            // A running charger is immune, and the swing then stays alive.
                            // Otherwise the charger takes only the damage number through
                            // JustTakeDamage, with no knockback data.
                            if (e is charger)
                            {
                                tempCharger = (charger)e;
                                if (tempCharger.Animation != tempCharger.runAnimation)
                                {
                                    aranha.vibetimer = 100;
                                    aranha.vibration = new Vector2(.9f, .9f);
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                                        aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                                    //play CombatContact cue
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    tempCharger.JustTakeDamage(aranha.attackProj.damage);
                                    aranha.attackProj = null;
                                }
                            }
                            else if (e is EyeBoss)
                            {
                                tempBoss = (EyeBoss)e;
                                // The EyeBoss can only be hurt while currentAI is 0, which is the
                                // state the switch collision in the boss block below puts it in.
                                if (tempBoss.currentAI == 0)
                                {
                                    aranha.vibetimer = 100;
                                    aranha.vibration = new Vector2(.9f, .9f);
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                                        aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                                    //play CombatContact cue
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    tempBoss.JustTakeDamage(aranha.attackProj.damage);
                                    aranha.attackProj = null;
                                }
                            }
                            else
                            {
                                // Every other enemy type gets the whole attack projectile, so
                                // takeDamage can use its force, angle and stun values.
                                aranha.vibetimer = 100;
                                aranha.vibration = new Vector2(.9f, .9f);
                                //make combat particles
                                makeCPS = true;
                                whereCPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                                    aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                                e.takeDamage(aranha.attackProj);
                                //play CombatContact cue
                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                CombatCue.Play();
                                aranha.attackProj = null;
                                
                            }
                        }
                    }

                    // sandman's attacks against this enemy come next: ghost projectiles, air
                    // spikes, assist projectiles and the melee swing.
                    if (sandman != null)
                    {
                        foreach (Projectiles p in sandman.ghostProjMan.projectiles)
                        {
                            if (p.halt != 3)
                            {
                                Rectangle pRectangle = p.BoundingRectangle;
                                if (pRectangle.Intersects(e.BoundingRectangle))
                                {
                                    p.combat = true;
                                    p.halt = 3;
                                    if (!(e is charger))
                                    {
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                            p.Position.Y + p.Animation.FrameHeight / 2);
                                        e.takeDamage(p.attproj);
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                    }
                                }
                            }
                        }

                        // The air spikes in projMan are halted and flagged combat on their first
                        // contact. Damage is taken from sandman's stored spike stats rather than
                        // from the projectile.
                        foreach (Projectiles p in sandman.projMan.projectiles)
                        {
                            if (p.halt != 3)
                            {
                                Rectangle pRectangle = p.BoundingRectangle;
                                if (pRectangle.Intersects(e.BoundingRectangle))
                                {
                                    p.halt = 3;
                                    p.combat = true;
                                    // A positive X velocity selects the right spike stats. Zero or
                                    // negative velocity takes the else branch.
                                    if (p.Velocity.X > 0)
                                    {
                                        if (e is charger)
                                        {
                                            tempCharger = (charger)e;
                                            if (tempCharger.Animation != tempCharger.runAnimation)
                                            {
                                                //make combat particles
                                                makeCPS = true;
                                                whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                    p.Position.Y + p.Animation.FrameHeight / 2);
                                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                                CombatCue.Play();
                                                tempCharger.JustTakeDamage(sandman.rightairspike.damage);
                                            }
                                        }
                                        else if (e is EyeBoss)
                                        {
                                            tempBoss = (EyeBoss)e;
                                            if (tempBoss.currentAI == 0)
                                            {
                                                //make combat particles
                                                makeCPS = true;
                                                whereCPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                                                    aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                                CombatCue.Play();
                                                tempBoss.JustTakeDamage(sandman.rightairspike.damage);
                                            }
                                        }
                                        else
                                        {
                                            //make combat particles
                                            makeCPS = true;
                                            whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                p.Position.Y + p.Animation.FrameHeight / 2);
                                            // For ordinary enemies a fresh AttackProjectile is
                                            // built from the right spike's speed, size, angle,
                                            // force, stun time and damage, so the knockback
                                            // follows that spike's direction.
                                            e.takeDamage(new AttackProjectile(Vector2.Zero, sandman.level, sandman.rightairspike.speed, sandman.rightairspike.size, sandman.rightairspike.angle, sandman.rightairspike.force, sandman.rightairspike.stunTime, 0, sandman.rightairspike.damage));
                                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                            CombatCue.Play();
                                        }
                                    }
                                    else
                                    {
                                        // The leftward case. Chargers and the EyeBoss are passed
                                        // rightairspike.damage here, and ordinary enemies get a
                                        // projectile built from leftairspike.
                                        if (e is charger)
                                        {
                                            tempCharger = (charger)e;
                                            if (tempCharger.Animation != tempCharger.runAnimation)
                                            {
                                                //make combat particles
                                                makeCPS = true;
                                                whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                    p.Position.Y + p.Animation.FrameHeight / 2);
                                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                                CombatCue.Play();
                                                tempCharger.JustTakeDamage(sandman.rightairspike.damage);
                                            }
                                        }
                                        else if (e is EyeBoss)
                                        {
                                            tempBoss = (EyeBoss)e;
                                            if (tempBoss.currentAI == 0)
                                            {
                                                //make combat particles
                                                makeCPS = true;
                                                whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                    p.Position.Y + p.Animation.FrameHeight / 2);
                                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                                CombatCue.Play();
                                                tempBoss.JustTakeDamage(sandman.rightairspike.damage);
                                            }
                                        }
                                        else
                                        {
                                            //make combat particles
                                            makeCPS = true;
                                            whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                p.Position.Y + p.Animation.FrameHeight / 2);
                                            e.takeDamage(new AttackProjectile(Vector2.Zero, sandman.level, sandman.leftairspike.speed, sandman.leftairspike.size, sandman.leftairspike.angle, sandman.leftairspike.force, sandman.leftairspike.stunTime, 0, sandman.leftairspike.damage));
                                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                            CombatCue.Play();
                                        }
                                    }
                                }
                            }
                        }

                        // A second pass over the ghost projectiles. Projectiles halted in the
                        // first pass fail the halt check, but this pass sets combat on every one
                        // of them before testing.
                        foreach (Projectiles p in sandman.ghostProjMan.projectiles)
                        {
                            p.combat = true;
                            if (p.halt != 3)
                            {
                                Rectangle pRectangle = p.BoundingRectangle;
                                if (pRectangle.Intersects(e.BoundingRectangle))
                                {
                                    p.halt = 3;
                                    if (!(e is charger))
                                    {
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                            p.Position.Y + p.Animation.FrameHeight / 2);
                                        e.takeDamage(p.attproj);
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                    }
                                }
                            }
                        }
                        // sandman's assist pair works like aranha's: both must exist, and each
                        // side damages on its own overlap.
                        if (sandman.assistProjL != null && sandman.assistProjR != null)
                        {
                            Rectangle eRectangle = e.BoundingRectangle;
                            if (eRectangle.Intersects(new Rectangle((int)(sandman.assistProjR.Position.X - sandman.assistProjR.size.X),
                                    (int)(sandman.assistProjR.Position.Y - sandman.assistProjR.size.Y), (int)(sandman.assistProjR.size.X * 2),
                                    (int)(2 * sandman.assistProjR.size.Y))))
                            {
                                //make combat particles
                                makeCPS = true;
                                whereCPS = new Vector2(sandman.assistProjR.Position.X + sandman.assistProjR.size.X / 2,
                                    sandman.assistProjR.Position.Y + sandman.assistProjR.size.Y / 2);
                                e.takeDamage(sandman.assistProjR);
                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                CombatCue.Play();
                            }
                            eRectangle = e.BoundingRectangle;
                            if (eRectangle.Intersects(new Rectangle((int)(sandman.assistProjL.Position.X - sandman.assistProjL.size.X),
                                                (int)(sandman.assistProjL.Position.Y - sandman.assistProjL.size.Y), (int)(sandman.assistProjL.size.X * 2),
                                                (int)(2 * sandman.assistProjL.size.Y))))
                            {
                                //make combat particles
                                makeCPS = true;
                                whereCPS = new Vector2(sandman.assistProjL.Position.X + sandman.assistProjL.size.X / 2,
                                    sandman.assistProjL.Position.Y + sandman.assistProjL.size.Y / 2);
                                e.takeDamage(sandman.assistProjL);
                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                CombatCue.Play();
                            }
                        }

                        // sandman's melee swing follows the same rules as aranha's: it parries the
                        // enemy projectile, blocks Wasp and Bully bullets, and is consumed only by
                        // a hit that lands.
                        if (sandman.attackProj != null)
                        {
                            if (e.attproj != null)
                            {
                                Rectangle rect = new Rectangle((int)(e.attproj.Position.X - e.attproj.size.X),
                                            (int)(e.attproj.Position.Y - e.attproj.size.Y), (int)(e.attproj.size.X * 2), (int)(2 * e.attproj.size.Y));
                                if (rect.Intersects(new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                    (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                    (int)(2 * sandman.attackProj.size.Y))))
                                {
                                    e.attproj = null;
                                }
                            }

                            if (e is Wasp)
                            {
                                tempWasp = (Wasp)e;

                                foreach (Projectiles p in tempWasp.projMan.projectiles)
                                {
                                    if (new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                    (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                    (int)(2 * sandman.attackProj.size.Y)).Intersects(p.BoundingRectangle))
                                    {
                                        //make combat particles
                                        makeBPPS = true;
                                        whereBPPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                            sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                        p.halt = 3;
                                        p.combat = true;
                                    }
                                }
                            }
                            if (e is Bully)
                            {
                                tempBully = (Bully)e;

                                foreach (Projectiles p in tempBully.projMan.projectiles)
                                {
                                    if (new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                    (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                    (int)(2 * sandman.attackProj.size.Y)).Intersects(p.BoundingRectangle))
                                    {
                                        //make combat particles
                                        makeBPPS = true;
                                        whereBPPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                            sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                        p.halt = 3;
                                        p.combat = true;
                                    }
                                }
                            }
                            Rectangle eRectangle = e.BoundingRectangle;
                            if (eRectangle.Intersects(new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                (int)(2 * sandman.attackProj.size.Y))))
                            {
                                // Running chargers and an EyeBoss outside state 0 leave the swing
                                // alive. Every other hit sets a 100-tick vibration and clears the
                                // swing.
                                if (e is charger)
                                {
                                    tempCharger = (charger)e;
                                    if (tempCharger.Animation != tempCharger.runAnimation)
                                    {
                                        sandman.vibetimer = 100;
                                        sandman.vibration = new Vector2(.9f, .9f);
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                            sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                        tempCharger.JustTakeDamage(sandman.attackProj.damage);
                                        sandman.attackProj = null;
                                    }
                                }
                                else if (e is EyeBoss)
                                {
                                    tempBoss = (EyeBoss)e;
                                    if (tempBoss.currentAI == 0)
                                    {
                                        sandman.vibetimer = 100;
                                        sandman.vibration = new Vector2(.9f, .9f);
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                            sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                        tempBoss.JustTakeDamage(sandman.attackProj.damage);
                                        sandman.attackProj = null;
                                    }
                                }
                                else
                                {
                                    sandman.vibetimer = 100;
                                    sandman.vibration = new Vector2(.9f, .9f);
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                        sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                    e.takeDamage(sandman.attackProj);
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    sandman.attackProj = null;
                                }
                            }
                        }
                    }

                    // Each subclass has its own Update signature, so the enemy is cast and handed
                    // both characters. sandman is passed explicitly as null when absent.
                    if (e is Dog)
                    {
                        tempDog = (Dog)e;
                        if (sandman != null)
                        {
                            tempDog.Update(gametime, aranha, sandman);
                        }
                        else
                        {
                            tempDog.Update(gametime, aranha, null);
                        }
                    }
                    else if (e is charger)
                    {
                        tempCharger = (charger)e;
                        if (sandman != null)
                        {
                            tempCharger.Update(gametime, aranha, sandman);
                        }
                        else
                        {
                            tempCharger.Update(gametime, aranha, null);
                        }
                    }
                    else if (e is Bully)
                    {
                        tempBully = (Bully)e;
                        if (sandman != null)
                        {
                            tempBully.Update(gametime, aranha, sandman);
                        }
                        else
                        {
                            tempBully.Update(gametime, aranha, null);
                        }
                    }
                    else if (e is Dragonfly)
                    {
                        tempDragonfly = (Dragonfly)e;
                        if (sandman != null)
                        {
                            tempDragonfly.Update(gametime, aranha, sandman);
                        }
                        else
                        {
                            tempDragonfly.Update(gametime, aranha, null);
                        }
                    }
                    else if (e is Wasp)
                    {
                        tempWasp = (Wasp)e;
                        if (sandman != null)
                        {
                            tempWasp.Update(gametime, aranha, sandman);
                        }
                        else
                        {
                            tempWasp.Update(gametime, aranha, null);
                        }
                    }
                    else
                    {
                        // Any other enemy type receives only aranha's position as its target, even
                        // when sandman is present.
                        e.Update(gametime, aranha.Position.X, aranha.Position.Y);
                    }
                    // Deaths are recorded here and removed after the loop. Removing inside the
                    // foreach would break the enumeration.
                    if (e.isDead)
                    {
                        deadEnemy = e;
                    }
                }
            }
            else
            {
                // The solo-sandman branch, which runs when aranha is null. sandman is always
                // driven by pix1 here, whatever setP1/setP2 selected.
                if (sandman.flying)
                {
                    sandman.Fly();
                }
                sandman.Update(gametime, pix1);
                sandman.ghostProjMan.Update(gametime, sandman.Position.Y);
                sandman.projMan.Update(gametime, sandman.Position.Y);

                // The same wheel kill rule as above, applied to sandman only.
                foreach (HandWheel w in wheels)
                {
                    if (!sandman.ghost && w.killcircle.Intersects(sandman.BoundingRectangle))
                    {
                        sandman.HP = 0;
                    }
                }

                // Solo checkpoint handling. A ghost sandman is revived here without the GDPS
                // particle request used in the two-player branch.
                foreach (Checkpoint c in checkpoints)
                {
                    if (sandman.BoundingRectangle.Intersects(c.BoundingRectangle))
                    {
                        sandman.HP = sandman.maxHP;
                        sandman.CPPSmake = true;
                        sandman.resetPoint = c.Position;
                        sandman.resetLevel = new Vector2((float)c.level.levelID, (float)c.level.sublevelID);
                        sandman.resetNumber = c.number;

                        if (!c.collide)
                        {
                            c.On = true;
                            c.collide = true;
                        }

                        if (sandman.ghost)
                        {
                            sandman.ghost = false;
                        }
                    }
                }

                //updating enemies
                foreach (Enemy e in enemies)
                {
                    //attack projectile updations
                    if (e.attproj != null)
                    {
                        // Unlike the two-player branch, the enemy projectile is removed only when
                        // damage actually applies, so it keeps flying through a ghost, dashing or
                        // invulnerable sandman.
                        Rectangle sandmanRectangle = sandman.BoundingRectangle;
                        if (sandmanRectangle.Intersects(new Rectangle((int)(e.attproj.Position.X - e.attproj.size.X),
                                (int)(e.attproj.Position.Y - e.attproj.size.Y), (int)(e.attproj.size.X * 2), (int)(2 * e.attproj.size.Y))))
                        {

                            if (!sandman.ghost && sandman.invulnTimer <= 0 && !sandman.invince && !sandman.dash)
                            {
                                // play FX_COMBAT_CONTACT
                                //make combat particles
                                makeCPS = true;
                                whereCPS = new Vector2(e.attproj.Position.X + e.attproj.size.X / 2,
                                    e.attproj.Position.Y + e.attproj.size.Y / 2);
                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                CombatCue.Play();
                                sandman.takeDamage(e.attproj, false);
                                e.attproj = null;
                            }
                        }
                    }
                }

                // This loop runs projectile-outer, enemy-inner. Once a projectile is halted on one
                // enemy, the halt check makes it skip every enemy after that one.
                foreach (Projectiles s in sandman.ghostProjMan.projectiles)
                {
                    s.combat = true;
                    foreach (Enemy en in enemies)
                    {
                        if (s.halt != 3)
                        {
                            Rectangle pRectangle = s.BoundingRectangle;
                            if (pRectangle.Intersects(en.BoundingRectangle))
                            {
                                s.halt = 3;
                                if (!(en is charger))
                                {
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(s.Position.X + s.Animation.FrameWidth / 2,
                                        s.Position.Y + s.Animation.FrameHeight / 2);
                                    en.takeDamage(s.attproj);
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    s.combat = true;
                                }
                            }
                        }
                    }
                }

                // The air-spike rules match the two-player branch: the velocity sign chooses the
                // stats, a running charger is immune, and the EyeBoss is hurt only in state 0.
                foreach (Projectiles p in sandman.projMan.projectiles)
                {
                    foreach (Enemy en in enemies)
                    {
                        if (p.halt != 3)
                        {
                            Rectangle pRectangle = p.BoundingRectangle;
                            if (pRectangle.Intersects(en.BoundingRectangle))
                            {
                                p.combat = true;
                                p.halt = 3;
                                if (p.Velocity.X > 0)
                                {
                                    if (en is charger)
                                    {
                                        tempCharger = (charger)en;
                                        if (tempCharger.Animation != tempCharger.runAnimation)
                                        {
                                            //make combat particles
                                            makeCPS = true;
                                            whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                p.Position.Y + p.Animation.FrameHeight / 2);
                                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                            CombatCue.Play();
                                            tempCharger.JustTakeDamage(sandman.rightairspike.damage);
                                        }
                                    }
                                    else if (en is EyeBoss)
                                    {
                                        tempBoss = (EyeBoss)en;
                                        if (tempBoss.currentAI == 0)
                                        {
                                            //make combat particles
                                            makeCPS = true;
                                            whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                p.Position.Y + p.Animation.FrameHeight / 2);
                                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                            CombatCue.Play();
                                            tempBoss.JustTakeDamage(sandman.rightairspike.damage);
                                        }
                                    }
                                    else
                                    {
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                            p.Position.Y + p.Animation.FrameHeight / 2);
                                        en.takeDamage(new AttackProjectile(Vector2.Zero, sandman.level, sandman.rightairspike.speed, sandman.rightairspike.size, sandman.rightairspike.angle, sandman.rightairspike.force, sandman.rightairspike.stunTime, 0, sandman.rightairspike.damage));
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                    }
                                }
                                else
                                {
                                    if (en is charger)
                                    {
                                        tempCharger = (charger)en;
                                        if (tempCharger.Animation != tempCharger.runAnimation)
                                        {
                                            //make combat particles
                                            makeCPS = true;
                                            whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                p.Position.Y + p.Animation.FrameHeight / 2);
                                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                            CombatCue.Play();
                                            tempCharger.JustTakeDamage(sandman.rightairspike.damage);
                                        }
                                    }
                                    else if (en is EyeBoss)
                                    {
                                        tempBoss = (EyeBoss)en;
                                        if (tempBoss.currentAI == 0)
                                        {
                                            //make combat particles
                                            makeCPS = true;
                                            whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                                p.Position.Y + p.Animation.FrameHeight / 2);
                                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                            CombatCue.Play();
                                            tempBoss.JustTakeDamage(sandman.rightairspike.damage);
                                        }
                                    }
                                    else
                                    {
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                            p.Position.Y + p.Animation.FrameHeight / 2);
                                        en.takeDamage(new AttackProjectile(Vector2.Zero, sandman.level, sandman.leftairspike.speed, sandman.leftairspike.size, sandman.leftairspike.angle, sandman.leftairspike.force, sandman.leftairspike.stunTime, 0, sandman.leftairspike.damage));
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                    }
                                }
                            }
                        }
                    }
                }

                // A third pass over enemies, for the melee swing and the per-type Update. Because
                // Update comes after all of this enemy's hit checks, damage dealt this frame is
                // already in place when the enemy updates.
                foreach (Enemy en in enemies)
                {
                    if (sandman.attackProj != null)
                    {
                        if (en.attproj != null)
                        {
                            Rectangle rect = new Rectangle((int)(en.attproj.Position.X - en.attproj.size.X),
                                        (int)(en.attproj.Position.Y - en.attproj.size.Y), (int)(en.attproj.size.X * 2), (int)(2 * en.attproj.size.Y));
                            if (rect.Intersects(new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                (int)(2 * sandman.attackProj.size.Y))))
                            {
                                en.attproj = null;
                            }
                        }

                        if (en is Wasp)
                        {
                            tempWasp = (Wasp)en;

                            foreach (Projectiles p in tempWasp.projMan.projectiles)
                            {
                                if (new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                (int)(2 * sandman.attackProj.size.Y)).Intersects(p.BoundingRectangle))
                                {
                                    //make combat particles
                                    makeBPPS = true;
                                    whereBPPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                        sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                    p.halt = 3;
                                    p.combat = true;
                                }
                            }
                        }
                        if (en is Bully)
                        {
                            tempBully = (Bully)en;

                            foreach (Projectiles p in tempBully.projMan.projectiles)
                            {
                                if (new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                (int)(2 * sandman.attackProj.size.Y)).Intersects(p.BoundingRectangle))
                                {
                                    //make combat particles
                                    makeBPPS = true;
                                    whereBPPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                        sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                    p.halt = 3;
                                    p.combat = true;
                                }
                            }
                        }
                        
                        Rectangle eRectangle = en.BoundingRectangle;
                        if (eRectangle.Intersects(new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                            (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                            (int)(2 * sandman.attackProj.size.Y))))
                        {
                            if (en is charger)
                            {
                                tempCharger = (charger)en;
                                if (tempCharger.Animation != tempCharger.runAnimation)
                                {
                                    sandman.vibetimer = 100;
                                    sandman.vibration = new Vector2(.9f, .9f);
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                        sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    tempCharger.JustTakeDamage(sandman.attackProj.damage);
                                    sandman.attackProj = null;
                                }
                            }
                            else if (en is EyeBoss)
                            {
                                tempBoss = (EyeBoss)en;
                                // In this branch an EyeBoss hit in state 0 leaves
                                // sandman.attackProj set.
                                if (tempBoss.currentAI == 0)
                                {
                                    sandman.vibetimer = 100;
                                    sandman.vibration = new Vector2(.9f, .9f);
                                    //make combat particles
                                    makeCPS = true;
                                    whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                        sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    tempBoss.JustTakeDamage(sandman.attackProj.damage);
                                }
                            }
                            else
                            {
                                sandman.vibetimer = 100;
                                sandman.vibration = new Vector2(.9f, .9f);
                                //make combat particles
                                makeCPS = true;
                                whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                    sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                                en.takeDamage(sandman.attackProj);
                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                CombatCue.Play();
                                sandman.attackProj = null;
                            }
                        }
                    }

                    // With no aranha, each typed enemy gets null in the aranha slot and sandman as
                    // its only target.
                    if (en is Dog)
                    {
                        tempDog = (Dog)en;
                        tempDog.Update(gametime, null, sandman);
                    }
                    else if (en is charger)
                    {
                        tempCharger = (charger)en;
                        tempCharger.Update(gametime, null, sandman);

                    }
                    else if (en is Bully)
                    {
                        tempBully = (Bully)en;
                        tempBully.Update(gametime, null, sandman);
                    }
                    else if (en is Dragonfly)
                    {
                        tempDragonfly = (Dragonfly)en;
                        tempDragonfly.Update(gametime, null, sandman);
                    }
                    else if (en is Wasp)
                    {
                        tempWasp = (Wasp)en;
                        tempWasp.Update(gametime, null, sandman);
                    }
                    else
                    {
                        // Generic enemies chase sandman's position in this branch.
                        en.Update(gametime, sandman.Position.X, sandman.Position.Y);
                    }

                    if (en.isDead)
                    {
                        deadEnemy = en;
                    }
                }

            }

            // Handles the one enemy recorded as dead. It starts an enemy-death burst at the
            // enemy's position and drops a toy there for the five toy-leaving types before
            // removing the enemy.
            if (deadEnemy != null)
            {
                whereEDPS = new Vector2(deadEnemy.Position.X, deadEnemy.Position.Y);
                makeEDPS = true;
                // The string picks the toy's look. Enemy types not listed here leave no toy.
                if (deadEnemy is Bully)
                {
                    AddToy(new Toy(deadEnemy.level, deadEnemy.Position, "bullytoy"));
                }
                if (deadEnemy is charger)
                {
                    AddToy(new Toy(deadEnemy.level, deadEnemy.Position, "chargertoy"));
                }
                if (deadEnemy is Wasp)
                {
                    AddToy(new Toy(deadEnemy.level, deadEnemy.Position, "wasptoy"));
                }
                if (deadEnemy is Dog)
                {
                    AddToy(new Toy(deadEnemy.level, deadEnemy.Position, "dogtoy"));
                }
                if (deadEnemy is Dragonfly)
                {
                    AddToy(new Toy(deadEnemy.level, deadEnemy.Position, "dflytoy"));
                }

                // Removal happens here, outside every enemy loop. Clearing deadEnemy keeps the
                // same object from being processed again on the next call.
                enemies.Remove(deadEnemy);
                deadEnemy = null;
            }

            // A second enemy pass, after removal, for flying motion and for enemy-owned hazards
            // that hurt characters.
            foreach (Enemy en in enemies)
            {
                if (en.flying)
                {
                    en.Fly();
                }
                if (en is Dragonfly)
                {
                    tempDragonfly = (Dragonfly)en;
                    // While a Dragonfly is invincible, touching it hurts a character. A character
                    // to its right, by position, takes invinceProjLeft and any other takes
                    // invinceProjRight. Ghost and invulnerability state are not checked before the
                    // call.
                    if (tempDragonfly.invincible)
                    {
                        if (aranha != null)
                        {
                            if (aranha.BoundingRectangle.Intersects(tempDragonfly.BoundingRectangle))
                            {
                                if (aranha.Position.X > tempDragonfly.Position.X)
                                {
                                    aranha.takeDamage(tempDragonfly.invinceProjLeft, false);
                                }
                                else
                                {
                                    aranha.takeDamage(tempDragonfly.invinceProjRight, false);
                                }
                            }
                        }
                        if (sandman != null)
                        {
                            if (sandman.BoundingRectangle.Intersects(tempDragonfly.BoundingRectangle))
                            {
                                if (sandman.Position.X > tempDragonfly.Position.X)
                                {
                                    sandman.takeDamage(tempDragonfly.invinceProjLeft, false);
                                }
                                else
                                {
                                    sandman.takeDamage(tempDragonfly.invinceProjRight, false);
                                }
                            }
                        }
                    }
                }
                // Bully bullets hitting aranha are always halted, even when she is invulnerable.
                // Only the sound and particles are skipped, and takeDamage is called either way.
                if (en is Bully)
                {
                    tempBully = (Bully)en;
                    foreach (Projectiles p in tempBully.projMan.projectiles)
                    {
                        if (aranha != null)
                        {
                            if (p.halt != 3 && !aranha.ghost)
                            {
                                if (p.BoundingRectangle.Intersects(aranha.BoundingRectangle))
                                {
                                    p.halt = 3;
                                    if (aranha.invulnTimer <= 0 && !aranha.invince)
                                    {
                                        p.combat = true;
                                        whereCPS = new Vector2(p.Position.X, p.Position.Y - p.Animation.FrameHeight / 2);
                                        // try playing cue FX_COMBAT_CONTACT
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                        makeCPS = true;
                                    }
                                    aranha.takeDamage(p.attproj, false);
                                }
                            }
                        }

                        if (sandman != null)
                        {
                            if (p.BoundingRectangle.Intersects(sandman.BoundingRectangle))
                            {
                                // For sandman, the bullet is halted only when damage applies, so
                                // it passes through a ghost, dashing or invulnerable sandman.
                                if (!sandman.ghost && sandman.invulnTimer <= 0 && !sandman.invince && !sandman.dash)
                                {
                                    p.halt = 3;
                                    p.combat = true;
                                    whereCPS = new Vector2(p.Position.X, p.Position.Y - p.Animation.FrameHeight / 2);
                                    makeCPS = true;
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                    sandman.takeDamage(p.attproj, false);
                                }
                            }
                        }
                    }
                }
                else if (en is Wasp)
                {
                    tempWasp = (Wasp)en;
                    foreach (Projectiles p in tempWasp.projMan.projectiles)
                    {
                        // Wasp bullets are tested only against a vulnerable, non-ghost character.
                        // Otherwise the bullet keeps flying and stays live for later frames.
                        if (aranha != null && !aranha.invince)
                        {
                            if (aranha.invulnTimer <= 0 && p.halt != 3 && !aranha.ghost)
                            {
                                if (p.BoundingRectangle.Intersects(aranha.BoundingRectangle))
                                {
                                    p.halt = 3;
                                    p.combat = true;
                                    whereCPS = new Vector2(p.Position.X, p.Position.Y - p.Animation.FrameHeight / 2);
                                    makeCPS = true;
                                    aranha.takeDamage(p.attproj, false);
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                }
                            }
                        }
                        if (sandman != null && !sandman.ghost && !sandman.invince && p.halt != 3)
                        {
                            if (sandman.invulnTimer <= 0 && !sandman.dash)
                            {
                                if (p.BoundingRectangle.Intersects(sandman.BoundingRectangle))
                                {
                                    p.halt = 3;
                                    p.combat = true;
                                    whereCPS = new Vector2(p.Position.X, p.Position.Y - p.Animation.FrameHeight / 2);
                                    makeCPS = true;
                                    sandman.takeDamage(p.attproj, false);
                                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                    CombatCue.Play();
                                }
                            }
                        }
                    }
                }
            }

            //door updations
            foreach (Door d in doors)
            {
                // Only melee swings break doors. A swing that hits a door is consumed, so the same
                // frame's swing cannot also hit another door or the boss below.
                if (aranha != null)
                {
                    if (aranha.attackProj != null)
                    {
                        if (d.BoundingRectangle.Intersects(new Rectangle((int)(aranha.attackProj.Position.X - aranha.attackProj.size.X),
                                (int)(aranha.attackProj.Position.Y - aranha.attackProj.size.Y), (int)(aranha.attackProj.size.X * 2),
                                (int)(2 * aranha.attackProj.size.Y))))
                        {
                            aranha.vibetimer = 100;
                            aranha.vibration = new Vector2(.9f, .9f);
                            //make combat particles
                            makeCPS = true;
                            whereCPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                                aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                            // The swing's damage is applied to the door, with the same false flag
                            // used for ordinary enemy hits.
                            d.takeDamage(aranha.attackProj, false);
                            aranha.attackProj = null;
                        }
                    }
                }
                if (sandman != null)
                {
                    if (sandman.attackProj != null)
                    {
                        if (d.BoundingRectangle.Intersects(new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                            (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                            (int)(2 * sandman.attackProj.size.Y))))
                        {
                            sandman.vibetimer = 100;
                            sandman.vibration = new Vector2(.9f, .9f);
                            //make combat particles
                            makeCPS = true;
                            whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                            d.takeDamage(sandman.attackProj, false);
                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                            CombatCue.Play();
                            sandman.attackProj = null;
                        }
                    }
                }
                // The door updates after its hit checks, and its isDead is read right after so a
                // breaking door is removed this frame.
                d.Update(gametime);
                if (d.isDead)
                {
                    deadDoor = d;
                }
            }

            //removing dead doors
            if (deadDoor != null)
            {
                // A broken door triggers the door-debris particles at its position and the
                // wall-break sound, and is removed from the list after the loop.
                makeDDPS = true;
                whereDDPS = new Vector2(deadDoor.Position.X, deadDoor.Position.Y);
                doors.Remove(deadDoor);
                // try playing cue FX_BROKEN_WALL_02
                CombatCue = GameMain.soundbank.GetCue("BrokenWall2");
                CombatCue.Play();
                deadDoor = null;
                hasdoor = false;
            }

            //update puzzle elements that aranha is interacting with
            puzzlemanager.Update(aranha, sandman, gametime);
            // The switches update every frame whether or not a boss exists. Their on and dead
            // flags are changed by the boss block below.
            if (lSwitch1 != null)
            {
                lSwitch1.Update(gametime);
            }
            if (lSwitch2 != null)
            {
                lSwitch2.Update(gametime);
            }

            if (boss != null)
            {
                // The boss updates before its hit checks, so hits are tested against its new
                // position and AI state.
                boss.Update(gametime, aranha, sandman);

                //damaging the boss
                if (aranha != null)
                {
                    if (aranha.attackProj != null && boss.BoundingRectangle.Intersects(new Rectangle((int)(aranha.attackProj.Position.X - aranha.attackProj.size.X),
                                (int)(aranha.attackProj.Position.Y - aranha.attackProj.size.Y), (int)(aranha.attackProj.size.X * 2),
                                (int)(2 * aranha.attackProj.size.Y))))
                    {
                        tempBoss = boss;
                        // Melee damage counts only while currentAI is 0. A swing that lands is
                        // consumed, and a swing outside state 0 is left alive.
                        if (tempBoss.currentAI == 0)
                        {
                            aranha.vibetimer = 100;
                            aranha.vibration = new Vector2(.9f, .9f);
                            //make combat particles
                            makeCPS = true;
                            whereCPS = new Vector2(aranha.attackProj.Position.X + aranha.attackProj.size.X / 2,
                            aranha.attackProj.Position.Y + aranha.attackProj.size.Y / 2);
                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                            CombatCue.Play();
                            tempBoss.JustTakeDamage(aranha.attackProj.damage);
                            aranha.attackProj = null;
                        }
                    }
                }

                // Sandman's swing counts as a hit only in state 0 and when it overlaps the boss.
                if (sandman != null)
                {
                    if (sandman.attackProj != null && boss.BoundingRectangle.Intersects(new Rectangle((int)(sandman.attackProj.Position.X - sandman.attackProj.size.X),
                                (int)(sandman.attackProj.Position.Y - sandman.attackProj.size.Y), (int)(sandman.attackProj.size.X * 2),
                                (int)(2 * sandman.attackProj.size.Y))))
                    {
                        tempBoss = boss;
                        if (tempBoss.currentAI == 0)
                        {
                            sandman.vibetimer = 100;
                            sandman.vibration = new Vector2(.9f, .9f);
                            //make combat particles
                            makeCPS = true;
                            whereCPS = new Vector2(sandman.attackProj.Position.X + sandman.attackProj.size.X / 2,
                                sandman.attackProj.Position.Y + sandman.attackProj.size.Y / 2);
                            CombatCue = GameMain.soundbank.GetCue("CombatContact");
                            CombatCue.Play();
                            tempBoss.JustTakeDamage(sandman.attackProj.damage);
                            sandman.attackProj = null;
                        }
                    }

                    // Air spikes are halted on contact with the boss even outside state 0. Both
                    // directions deal rightairspike.damage.
                    foreach (Projectiles p in sandman.projMan.projectiles)
                    {
                        if (p.halt != 3)
                        {
                            Rectangle pRectangle = p.BoundingRectangle;
                            if (pRectangle.Intersects(boss.BoundingRectangle))
                            {
                                p.halt = 3;
                                p.combat = true;
                                if (p.Velocity.X > 0)
                                {
                                    tempBoss = boss;
                                    if (tempBoss.currentAI == 0)
                                    {
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                            p.Position.Y + p.Animation.FrameHeight / 2);
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                        tempBoss.JustTakeDamage(sandman.rightairspike.damage);
                                    }
                                }
                                else
                                {
                                    tempBoss = boss;
                                    if (tempBoss.currentAI == 0)
                                    {
                                        //make combat particles
                                        makeCPS = true;
                                        whereCPS = new Vector2(p.Position.X + p.Animation.FrameWidth / 2,
                                            p.Position.Y + p.Animation.FrameHeight / 2);
                                        CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                        CombatCue.Play();
                                        tempBoss.JustTakeDamage(sandman.rightairspike.damage);
                                    }
                                }
                            }
                        }
                    }
                }


                //update break blocks based on current ai
                if (lSwitch1.collidebox.Intersects(boss.BoundingRectangle) && boss.currentAI == 4 && !lSwitch1.dead)
                {
                    // The boss is in state 4 and has rammed a live switch. This breaks the blocks,
                    // turns the switch on, re-arms the other switch and stuns the boss. Both
                    // switches are used here without null checks.
                    boss.BossCue = GameMain.soundbank.GetCue("BlocksBreaking");
                    boss.BossCue.Play();
                    CombatCue = GameMain.soundbank.GetCue("BuzzLoop");
                    CombatCue.Play();
                    lSwitch1.on = true;
                    lSwitch2.dead = false;
                    lSwitch2.on = false;
                    // State 0 is the vulnerable state that the hit checks above look for.
                    // stuntime, force, angle and fallheight set up the knocked-back flight, which
                    // starts from the boss's current height.
                    boss.currentAI = 0;
                    boss.stuntime = 100;
                    boss.flying = true;
                    boss.flyforcevelocity = 0;
                    boss.angle = 1.1f;
                    boss.force = 10;
                    boss.fallheight = (int)boss.Position.Y;
                    // Switch one sends the boss flying with flyright true and switch two with
                    // flyright false, so each impact throws it the opposite way and re-arms the
                    // other switch for the next charge.
                    boss.flyright = true;
                }
                if (lSwitch2.collidebox.Intersects(boss.BoundingRectangle) && boss.currentAI == 4 && !lSwitch2.dead)
                {
                    boss.BossCue = GameMain.soundbank.GetCue("BlocksBreaking");
                    boss.BossCue.Play();
                    // try playing cue FX_COMBAT_CONTACT
                    CombatCue = GameMain.soundbank.GetCue("CombatContact");
                    CombatCue.Play();
                    lSwitch2.on = true;
                    lSwitch1.dead = false;
                    lSwitch1.on = false;
                    boss.currentAI = 0;
                    boss.stuntime = 100;
                    boss.flying = true;
                    boss.flyforcevelocity = 0;
                    boss.angle = 1.1f;
                    boss.force = 10;
                    boss.fallheight = (int)boss.Position.Y;
                    boss.flyright = false;
                }

                //see if the boss has hit you
                if (boss.currentAI > 0)
                {
                    // Any non-zero state above 0 makes body contact harmful. Damage comes from
                    // boss.bossattproj, with no ghost or invulnerability check at this call.
                    if (aranha != null)
                    {
                        if (boss.BoundingRectangle.Intersects(aranha.BoundingRectangle))
                        {
                            aranha.takeDamage(boss.bossattproj, false);
                        }
                    }
                    if (sandman != null)
                    {
                        if (boss.BoundingRectangle.Intersects(sandman.BoundingRectangle))
                        {
                            sandman.takeDamage(boss.bossattproj, false);
                        }
                    }
                }





                //kill the boss when you beat him
                if (boss.isDead)
                {
                    // On death, a boss-death burst starts above the boss and a deadBossToy is left
                    // at its position. boss is then nulled, so this block and Draw skip it from
                    // the next frame on.
                    makeBDPS = true;
                    // The burst rises by half the daze frame width. For example, Position (600,
                    // 400) and a frame width of 128 give (600, 336).
                    whereBDPS = new Vector2(boss.Position.X, boss.Position.Y - boss.dazeAnimation.FrameWidth / 2);
                    CombatCue = GameMain.soundbank.GetCue("BrokenWall2");
                    CombatCue.Play();
                    toyBoss = new deadBossToy(boss.level, boss.Position);
                    boss = null;
                }
            }

            //updating the chase
            if (chase != null)
            {
                // Contact with the chase sets HP to 0. It is harmless for a character already
                // readyToLeave, and also harmless when the partner exists and is readyToLeave.
                chase.Update(gametime, aranha, sandman);
                if (aranha != null)
                {
                    if (!aranha.readyToLeave)
                    {
                        if (chase.BoundingRectangle.Intersects(aranha.BoundingRectangle))
                        {
                            if (sandman == null)
                            {
                                aranha.HP = 0;
                            }
                            else if (!sandman.readyToLeave)
                            {
                                aranha.HP = 0;
                            }
                        }
                    }
                }
                if (sandman != null)
                {
                    if (!sandman.readyToLeave)
                    {
                        if (chase.BoundingRectangle.Intersects(sandman.BoundingRectangle))
                        {
                            if (aranha == null)
                            {
                                sandman.HP = 0;
                            }
                            else if (!aranha.readyToLeave)
                            {
                                sandman.HP = 0;
                            }
                        }
                    }
                }
            }

            //updating the charger
            if (charger1 != null)
            {
                // A charger hurts characters only while its run animation plays and its
                // attackRectangle overlaps them. Its facing picks the left or right attack stats
                // and a -1 or +1 in the projectile's third argument.
                if (aranha != null)
                {
                    if (charger1.Animation == charger1.runAnimation)
                    {
                        //hurting aranha when charging nearby
                        if (charger1.attackRectangle.Intersects(aranha.BoundingRectangle))
                        {
                            if (charger1.direction == FaceDirection.Left)
                            {
                                // aranha is spared while invincible, already at 0 HP, in the air
                                // dodge animation or on invulnerability timer. A hit also starts a
                                // 100-tick vibration and the thud cue.
                                if (!aranha.invince && aranha.HP > 0 && aranha.Animation != aranha.dodgeAirAnimation && aranha.invulnTimer <= 0)
                                {
                                    aranha.takeDamage(new AttackProjectile(Vector2.Zero, charger1.level, -1, Vector2.Zero, charger1.leftAttack.angle,
                                    charger1.leftAttack.force, charger1.leftAttack.stunTime, 0, charger1.leftAttack.damage), false);
                                    aranha.vibetimer = 100;
                                    aranha.vibration = new Vector2(.9f, .9f);
                                    //play ChargerThud cue
                                    charger1.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                    charger1.chargerCue.Play();
                                }

                            }
                            else
                            {
                                if (!aranha.invince && aranha.HP > 0 && aranha.Animation != aranha.dodgeAirAnimation && aranha.invulnTimer <= 0)
                                {
                                    aranha.takeDamage(new AttackProjectile(Vector2.Zero, charger1.level, 1, Vector2.Zero, charger1.rightAttack.angle,
                                    charger1.rightAttack.force, charger1.rightAttack.stunTime, 0, charger1.rightAttack.damage), false);
                                    aranha.vibetimer = 100;
                                    aranha.vibration = new Vector2(.9f, .9f);
                                    //play cue char thud
                                    charger1.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                    charger1.chargerCue.Play();
                                }

                            }

                        }
                    }
                }

                // sandman is spared while dashing, in the dash animation, invincible, invulnerable
                // or at 0 HP.
                if (sandman != null)
                {
                    if (charger1.Animation == charger1.runAnimation)
                    {
                        if (!sandman.dash)
                        {
                            //hurting sandman when charging nearby
                            if (charger1.attackRectangle.Intersects(sandman.BoundingRectangle))
                            {
                                if (charger1.direction == FaceDirection.Left)
                                {
                                    if (!sandman.invince && sandman.HP > 0 && sandman.Animation != sandman.dashAnimation && sandman.invulnTimer <= 0)
                                    {
                                        sandman.takeDamage(new AttackProjectile(Vector2.Zero, charger1.level, -1, Vector2.Zero, charger1.leftAttack.angle,
                                        charger1.leftAttack.force, charger1.leftAttack.stunTime, 0, charger1.leftAttack.damage), false);
                                        sandman.vibetimer = 100;
                                        sandman.vibration = new Vector2(.9f, .9f);
                                        //play CharThud cue
                                        charger1.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                        charger1.chargerCue.Play();
                                    }

                                }
                                else
                                {
                                    if (!sandman.invince && sandman.HP > 0 && sandman.Animation != sandman.dashAnimation && sandman.invulnTimer <= 0)
                                    {
                                        sandman.takeDamage(new AttackProjectile(Vector2.Zero, charger1.level, 1, Vector2.Zero, charger1.rightAttack.angle,
                                        charger1.rightAttack.force, charger1.rightAttack.stunTime, 0, charger1.rightAttack.damage), false);
                                        sandman.vibetimer = 100;
                                        sandman.vibration = new Vector2(.9f, .9f);
                                        //play CharThud cue
                                        charger1.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                        charger1.chargerCue.Play();
                                    }

                                }

                            }
                        }
                    }
                }
            }

            // charger2 follows exactly the same contact rules as charger1.
            if (charger2 != null)
            {
                if (aranha != null)
                {
                    if (charger2.Animation == charger2.runAnimation)
                    {
                        //hurting aranha when charging nearby
                        if (charger2.attackRectangle.Intersects(aranha.BoundingRectangle))
                        {
                            if (charger2.direction == FaceDirection.Left)
                            {
                                if (!aranha.invince && aranha.HP > 0 && aranha.Animation != aranha.dodgeAirAnimation && aranha.invulnTimer <= 0)
                                {
                                    aranha.takeDamage(new AttackProjectile(Vector2.Zero, charger2.level, -1, Vector2.Zero, charger2.leftAttack.angle,
                                    charger2.leftAttack.force, charger2.leftAttack.stunTime, 0, charger2.leftAttack.damage), false);
                                    aranha.vibetimer = 100;
                                    aranha.vibration = new Vector2(.9f, .9f);
                                    //play char thud cue
                                    charger2.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                    charger2.chargerCue.Play();
                                }

                            }
                            else
                            {
                                if (!aranha.invince && aranha.HP > 0 && aranha.Animation != aranha.dodgeAirAnimation && aranha.invulnTimer <= 0)
                                {
                                    aranha.takeDamage(new AttackProjectile(Vector2.Zero, charger2.level, 1, Vector2.Zero, charger2.rightAttack.angle,
                                    charger2.rightAttack.force, charger2.rightAttack.stunTime, 0, charger2.rightAttack.damage), false);
                                    aranha.vibetimer = 100;
                                    aranha.vibration = new Vector2(.9f, .9f);
                                    //play char thud cue
                                    charger2.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                    charger2.chargerCue.Play();
                                }

                            }

                        }
                    }
                }

                if (sandman != null)
                {
                    if (charger2.Animation == charger2.runAnimation)
                    {
                        if (!sandman.dash)
                        {
                            //hurting sandman when charging nearby
                            if (charger2.attackRectangle.Intersects(sandman.BoundingRectangle))
                            {
                                if (charger2.direction == FaceDirection.Left)
                                {
                                    if (!sandman.invince && sandman.HP > 0 && sandman.Animation != sandman.dashAnimation && sandman.invulnTimer <= 0)
                                    {
                                        sandman.takeDamage(new AttackProjectile(Vector2.Zero, charger2.level, -1, Vector2.Zero, charger2.leftAttack.angle,
                                        charger2.leftAttack.force, charger2.leftAttack.stunTime, 0, charger2.leftAttack.damage), false);
                                        sandman.vibetimer = 100;
                                        sandman.vibration = new Vector2(.9f, .9f);
                                        //play CharThud cue
                                        charger2.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                        charger2.chargerCue.Play();
                                    }

                                }
                                else
                                {
                                    if (!sandman.invince && sandman.HP > 0 && sandman.Animation != sandman.dashAnimation && sandman.invulnTimer <= 0)
                                    {
                                        sandman.takeDamage(new AttackProjectile(Vector2.Zero, charger2.level, 1, Vector2.Zero, charger2.rightAttack.angle,
                                        charger2.rightAttack.force, charger2.rightAttack.stunTime, 0, charger2.rightAttack.damage), false);
                                        sandman.vibetimer = 100;
                                        sandman.vibration = new Vector2(.9f, .9f);
                                        //play CharThud cue
                                        charger2.chargerCue = GameMain.soundbank.GetCue("ChargerThud");
                                        charger2.chargerCue.Play();
                                    }

                                }

                            }
                        }
                    }
                }
            }

            // When two running chargers meet and neither is already bumping, both are turned away
            // from each other and flagged bump, and both characters' controllers vibrate. The bump
            // flags stop the collision from repeating.
            if (charger1 != null)
            {
                if (charger2 != null)
                {
                    if (charger1.attackRectangle.Intersects(charger2.BoundingRectangle) && charger1.Animation == charger1.runAnimation
                        && charger2.Animation == charger2.runAnimation && !charger1.bump && !charger2.bump)
                    {
                        // The charger further left faces Left and the other faces Right. For
                        // example, charger1 at X 200 and charger2 at X 260 give charger1 Left and
                        // charger2 Right.
                        if (charger1.Position.X < charger2.Position.X)
                        {
                            charger1.direction = FaceDirection.Left;
                            charger2.direction = FaceDirection.Right;
                        }
                        else
                        {
                            charger1.direction = FaceDirection.Right;
                            charger2.direction = FaceDirection.Left;

                        }

                        charger1.bump = true;
                        charger2.bump = true;
                        if (aranha != null)
                        {
                            aranha.vibetimer = 100;
                            aranha.vibration = new Vector2(.9f, .9f);
                        }
                        if (sandman != null)
                        {
                            sandman.vibetimer = 100;
                            sandman.vibration = new Vector2(.9f, .9f);
                        }
                    }
                }
            }


            //updating fluffs
            foreach (Fluff f in fluffs)
            {
                f.Update(gametime);
            }

            //updating checkpoints
            foreach (Checkpoint c in checkpoints)
            {
                c.Update(gametime);
            }

            //updating moving platforms
            foreach (MovingPlatform m in platforms)
            {
                // Platforms get both characters, either of which may be null.
                m.Update(gametime, aranha, sandman);
            }

            // The dead boss toy keeps animating until the bed-prop check below clears it.
            if (toyBoss != null)
            {
                toyBoss.Update(gametime);
            }

            //updating toys
            foreach (Toy t in toys)
            {
                // As with enemies, a dead toy is only recorded here and is removed after the loop,
                // one per frame.
                t.Update(gametime);
                if (t.dead)
                {
                    deadToy = t;
                }
            }

            if (deadToy != null)
            {
                // The removal burst is placed 40 units above the toy's position.
                whereEDPS = new Vector2(deadToy.Position.X, deadToy.Position.Y - 40);
                makeEDPS = true;
                toys.Remove(deadToy);
                deadToy = null;
            }

            //updating bumpers
            foreach (Bumper b in bumpers)
            {
                // A bumper launches any overlapping character in its facing direction, through
                // ApplyPhysics with 45 and 2000 and a sign of +1 when right is set, otherwise -1.
                if (aranha != null)
                {
                    if (aranha.BoundingRectangle.Intersects(b.BoundingRectangle))
                    {
                        b.PlayAnimation(b.bounceAnimation);
                        if (aranha.right)
                        {
                            aranha.ApplyPhysics(45, 2000, 1, gametime);
                        }
                        else
                        {
                            aranha.ApplyPhysics(45, 2000, -1, gametime);
                        }
                    }
                }

                if (sandman != null)
                {
                    if (sandman.BoundingRectangle.Intersects(b.BoundingRectangle))
                    {
                        b.PlayAnimation(b.bounceAnimation);
                        if (sandman.right)
                        {
                            sandman.ApplyPhysics(45, 2000, 1, gametime);
                        }
                        else
                        {
                            sandman.ApplyPhysics(45, 2000, -1, gametime);
                        }
                    }
                }

                foreach (Enemy e in enemies)
                {
                    if (b.BoundingRectangle.Intersects(e.BoundingRectangle))
                    {
                        b.PlayAnimation(b.bounceAnimation);
                        // Enemies are launched along their FaceDirection. Left gives -1 and every
                        // other facing gives +1.
                        if (e.direction == FaceDirection.Left)
                        {
                            e.ApplyPhysics(45, 2000, -1, gametime);
                        }
                        else
                        {
                            e.ApplyPhysics(45, 2000, 1, gametime);
                        }
                    }
                }

                foreach (PuzzleKey k in puzzlemanager.keys)
                {
                    if (b.BoundingRectangle.Intersects(k.BoundingRectangle))
                    {
                        b.PlayAnimation(b.bounceAnimation);
                        // Puzzle keys are launched by the sign of their horizontal speed. Zero
                        // speed counts as leftward.
                        if (k.hSpeed() > 0)
                        {
                            k.ApplyPhysics(45, 2000, 1, gametime);
                        }
                        else
                        {
                            k.ApplyPhysics(45, 2000, -1, gametime);
                        }
                    }
                }

                // The bumper updates after every push check, so its bounce animation starts the
                // same frame.
                b.Update(gametime);
            }

            //updating powerups
            foreach (PowerUp p in powerups)
            {
                // Powerups are collected only by a non-ghost character standing on the ground. A
                // jump through a powerup does nothing.
                if (aranha != null)
                {
                    if (!aranha.ghost)
                    {
                        if (aranha.IsOnGround)
                        {
                            Rectangle aranhaRectangle = aranha.BoundingRectangle;
                            if (aranhaRectangle.Intersects(p.BoundingRectangle))
                            {
                                // style picks the effect: 0 invincible, 1 heal, 2 superbounce, 3
                                // nightlight, 4 honey. Any other value applies nothing but is
                                // still marked for removal.
                                if (p.style == 0)
                                {
                                    aranha.invincible();
                                }
                                if (p.style == 1)
                                {
                                    aranha.heal();
                                }
                                if (p.style == 2)
                                {
                                    aranha.superbounce();
                                }
                                if (p.style == 3)
                                {
                                    // The nightlight affects both characters with the same
                                    // emotion, and it opens every exit whose nextLevel.Y is
                                    // non-zero.
                                    aranha.nightlight();
                                    aranha.emote.SetEmotion(0, 2, 40, 0);
                                    if (sandman != null)
                                    {
                                        sandman.emote.SetEmotion(0, 2, 40, 0);
                                        sandman.nightlight();
                                    }
                                    foreach (LevelExit l in exits)
                                    {
                                        if (l.nextLevel.Y != 0)
                                        {
                                            l.open = true;
                                        }
                                    }
                                }
                                if (p.style == 4)
                                {
                                    aranha.honey();
                                }
                                // Style 2 stays in the level for reuse. aranha stops it and plays
                                // its animation, while sandman's touch only applies the effect.
                                if (p.style != 2)
                                {
                                    deadPowerUp = p;
                                }
                                else
                                {
                                    p.stop();
                                    p.PlayAnimation(p.playAnimation);
                                }
                            }
                        }
                    }
                }
                if (sandman != null)
                {
                    if (!sandman.ghost)
                    {
                        if (sandman.IsOnGround)
                        {
                            Rectangle sandmanRectangle = sandman.BoundingRectangle;
                            if (sandmanRectangle.Intersects(p.BoundingRectangle))
                            {
                                if (p.style == 0)
                                {
                                    sandman.invincible();
                                }
                                if (p.style == 1)
                                {
                                    sandman.heal();
                                }
                                if (p.style == 2)
                                {
                                    sandman.superbounce();
                                }
                                if (p.style == 3)
                                {
                                    sandman.nightlight();
                                    sandman.emote.SetEmotion(0, 2, 40, 0);
                                    foreach (LevelExit l in exits)
                                    {
                                        if (l.nextLevel.Y != 0)
                                        {
                                            l.open = true;
                                        }
                                    }
                                    if (aranha != null)
                                    {
                                        aranha.nightlight();
                                        aranha.emote.SetEmotion(0, 2, 40, 0);
                                    }
                                }
                                if (p.style == 4)
                                {
                                    sandman.honey();
                                }
                                // If both characters collect the same powerup in one frame, both
                                // effects apply and deadPowerUp ends up holding this one.
                                if (p.style != 2)
                                {
                                    deadPowerUp = p;
                                }
                            }
                        }
                    }
                }
                // Powerups update after pickup, including one marked for removal, since it leaves
                // the list only after the loop.
                p.Update(gametime);
            }

            // Removes the one collected powerup and requests the pickup burst.
            if (deadPowerUp != null)
            {
                // try setting PUPS booleans
                makePUPS = true;
                // The burst position is left of the powerup by FrameHeight/8 and one frame height
                // above it, with the offset set to half the frame. For example, Position (300,
                // 200) and a 64×64 frame give where (292, 136) and offset (32, 32).
                wherePUPS = new Vector2(deadPowerUp.Position.X - deadPowerUp.Animation.FrameHeight / 8, deadPowerUp.Position.Y - deadPowerUp.Animation.FrameHeight);
                offsetPUPS = new Vector2(deadPowerUp.Animation.FrameWidth / 2, deadPowerUp.Animation.FrameHeight / 2);
                powerups.Remove(deadPowerUp);
                deadPowerUp = null;
            }

            //updating balls
            foreach (Ball b in balls)
            {
                b.Update(gametime);
            }

            //updating props
            foreach (Prop p in props)
            {
                // Props update each frame. A bed prop ends the boss toy once it passes the bed's
                // horizontal middle.
                p.Update(gametime);
                if (p.isBed)
                {
                    // The trigger fires when the toy's X falls below the bed's left edge plus half
                    // its frame width. For example, a bed at X 400 with width 200 gives 500, so a
                    // toy at X 480 triggers ChangeAni and is cleared.
                    if (toyBoss != null && p.Position.X + p.Animation.FrameWidth / 2 > toyBoss.Position.X)
                    {
                        p.ChangeAni();
                        toyBoss = null;
                    }
                }
            }

            //updating exits
            foreach (LevelExit l in exits)
            {
                // Leaving needs all of these: overlap, on the ground, an open exit, and doorUp set
                // with wasUp clear, which makes a held input act once.
                if (aranha != null)
                {
                    if (aranha.BoundingRectangle.Intersects(l.BoundingRectangle) && aranha.IsOnGround && l.open)
                    {
                        if (aranha.doorUp && !aranha.wasUp)
                        {
                            aranha.GoToLevel(l.nextLevel, l.opening);
                        }
                    }
                }

                if (sandman != null)
                {
                    if (sandman.BoundingRectangle.Intersects(l.BoundingRectangle) && sandman.IsOnGround && l.open)
                    {
                        if (sandman.doorUp && !sandman.wasUp)
                        {
                            sandman.GoToLevel(l.nextLevel, l.opening);
                        }
                    }
                }
                l.Update(gametime);
            }

            //update acid pools
            foreach (Acid a in acids)
            {
                // Acid projectiles that touch a platform are halted and record a splash at the
                // projectile's position. Only the last splash per pool per frame is kept in
                // spsWhere.
                foreach (Projectiles p in a.projMan.projectiles)
                {
                    foreach (MovingPlatform m in platforms)
                    {
                        if (m.BoundingRectangle.Intersects(p.BoundingRectangle))
                        {
                            p.halt = 3;
                            a.spsMake = true;
                            a.spsWhere = p.Position;
                        }
                    }
                    if (aranha != null)
                    {
                        // Acid damage ignores ghost state and the projectile's halt value, and
                        // passes true as takeDamage's second argument, unlike the false used for
                        // enemy hits.
                        if (aranha.invulnTimer <= 0 && !aranha.invince)
                        {
                            if (aranha.BoundingRectangle.Intersects(p.BoundingRectangle))
                            {
                                //play CombatContact cue
                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                CombatCue.Play();
                                aranha.takeDamage(p.attproj, true);
                            }
                        }
                    }
                    if (sandman != null)
                    {
                        if (sandman.invulnTimer <= 0 && !sandman.invince)
                        {
                            if (sandman.BoundingRectangle.Intersects(p.BoundingRectangle))
                            {
                                //play CombatContact cue
                                CombatCue = GameMain.soundbank.GetCue("CombatContact");
                                CombatCue.Play();
                                sandman.takeDamage(p.attproj, true);
                            }
                        }
                    }
                }

                // The pool updates after its projectiles are tested, so it sees this frame's halts
                // and splash request.
                a.Update(gametime);
            }

            //updating all the particle systems
            // update things before making them false
            CPS.Update(gametime, makeCPS, whereCPS);
            // Each flag is cleared right after its system reads it, making it a single-frame
            // trigger. Left set, it would be passed as true again on the next frame.
            makeCPS = false;
            EDPS.Update(gametime, makeEDPS, whereEDPS);
            makeEDPS = false;
            // PUPS and DFPS also take an offset, which is passed along with the position.
            PUPS.Update(gametime, makePUPS, wherePUPS, offsetPUPS);
            makePUPS = false;
            DFPS.Update(gametime, makeDFPS, whereDFPS, offsetDFPS);
            makeDFPS = false;
            BPPS.Update(gametime, makeBPPS, whereBPPS);
            makeBPPS = false;
            BDPS.Update(gametime, makeBDPS, whereBDPS);
            makeBDPS = false;
            DDPS.Update(gametime, makeDDPS, whereDDPS);
            makeDDPS = false;


        }

        //draws the game level on screen
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            //avoid infinite soft lock of dying by pushing other player down
            if (aranha != null)
            {
                // Draw also enforces a rule: when both characters are solid and one falls more
                // than 900 units below the other, its HP is set to 0. A ghost on either side
                // suspends the check.
                if (sandman != null)
                {
                    if (!sandman.ghost && !aranha.ghost)
                    {
                        // For example, aranha at Y 1500 and sandman at Y 500: 1500 > 1400, so
                        // aranha's HP becomes 0.
                        if (aranha.Position.Y > sandman.Position.Y + 900)
                        {
                            aranha.HP = 0;
                        }
                        if (sandman.Position.Y > aranha.Position.Y + 900)
                        {
                            sandman.HP = 0;
                        }
                    }
                }

                // Characters are drawn first, before enemies and scenery, in this fixed call
                // order.
                aranha.Draw(gameTime, spriteBatch);
            }

            if (sandman != null)
            {
                sandman.Draw(gameTime, spriteBatch);
            }

            // Typed enemies also draw their own extras. Bully and Wasp draw their bullets, and Dog
            // and Bully draw their EPS particles only while myscale is exactly 1.
            foreach (Enemy e in enemies)
            {
                if (e is Dog)
                {
                    tempDog = (Dog)e;
                    tempDog.Draw(gameTime, spriteBatch);
                    if (tempDog.myscale == 1)
                    {
                        tempDog.EPS.Draw(spriteBatch, gameTime);
                    }
                }
                else if (e is charger)
                {
                    tempCharger = (charger)e;
                    tempCharger.Draw(gameTime, spriteBatch);
                }
                else if (e is Bully)
                {
                    tempBully = (Bully)e;
                    tempBully.Draw(gameTime, spriteBatch);
                    tempBully.projMan.Draw(gameTime, spriteBatch);
                    if (tempBully.myscale == 1)
                    {
                        tempBully.EPS.Draw(spriteBatch, gameTime);
                    }
                }
                else if (e is Wasp)
                {
                    tempWasp = (Wasp)e;
                    tempWasp.Draw(gameTime, spriteBatch);
                    tempWasp.projMan.Draw(gameTime, spriteBatch);
                }
                else if (e is Dragonfly)
                {
                    tempDragonfly = (Dragonfly)e;
                    tempDragonfly.Draw(gameTime, spriteBatch);
                }
                else
                {
                    e.Draw(gameTime, spriteBatch);
                }
            }

            //draw moving platforms
            foreach (MovingPlatform m in platforms)
            {
                m.Draw(gameTime, spriteBatch);
            }

            //draw electricity to bottom layer
            foreach (Hazard h in hazards)
            {
                // Hazards are only ever drawn. Update never touches them.
                h.Draw(gameTime, spriteBatch);
            }

            //draw bumpers
            foreach (Bumper b in bumpers)
            {
                b.Draw(gameTime, spriteBatch);
            }

            //draw balls
            foreach (Ball b in balls)
            {
                b.Draw(gameTime, spriteBatch);
            }

            //draw props
            foreach (Prop p in props)
            {
                p.Draw(gameTime, spriteBatch);
            }

            // The dead boss toy is drawn between the death and its removal by the bed prop.
            if (toyBoss != null)
            {
                toyBoss.Draw(gameTime, spriteBatch);
            }

            foreach (Fluff f in fluffs)
            {
                f.Draw(gameTime, spriteBatch);
            }

            //doors
            foreach (Door d in doors)
            {
                d.Draw(gameTime, spriteBatch);
            }

            //exits
            foreach (LevelExit l in exits)
            {
                l.Draw(gameTime, spriteBatch);
            }

            //hand wheels
            foreach (HandWheel hw in wheels)
            {
                hw.Draw(gameTime, spriteBatch);
            }

            //powerups
            foreach (PowerUp p in powerups)
            {
                p.Draw(gameTime, spriteBatch);
            }

            //checkpoints
            foreach (Checkpoint c in checkpoints)
            {
                c.Draw(gameTime, spriteBatch);
            }

            //toys
            foreach (Toy t in toys)
            {
                t.Draw(gameTime, spriteBatch);
            }

            if (chase != null)
            {
                chase.Draw(gameTime, spriteBatch);
            }

            foreach (Acid a in acids)
            {
                a.Draw(gameTime, spriteBatch);
            }

            // The boss always draws its BDPS. Its EPS is drawn only while currentAI is negative.
            if (boss != null)
            {
                boss.Draw(gameTime, spriteBatch);
                boss.BDPS.Draw(spriteBatch, gameTime);

                if (boss.currentAI < 0)
                {
                    boss.EPS.Draw(spriteBatch, gameTime);
                }
            }

            // Switches are drawn whenever registered, with or without a boss.
            if (lSwitch1 != null)
            {
                lSwitch1.Draw(gameTime, spriteBatch);
            }
            if (lSwitch2 != null)
            {
                lSwitch2.Draw(gameTime, spriteBatch);
            }

            // Puzzle elements are drawn after every sprite list and before the particle systems.
            puzzlemanager.Draw(gameTime, spriteBatch);

            //draw particle system
            CPS.Draw(spriteBatch, gameTime);
            // The particle systems draw last, in the same order Update advanced them. Like CPS
            // they are called without null checks, so all seven must exist.
            EDPS.Draw(spriteBatch, gameTime);
            PUPS.Draw(spriteBatch, gameTime);
            DFPS.Draw(spriteBatch, gameTime);
            BPPS.Draw(spriteBatch, gameTime);
            BDPS.Draw(spriteBatch, gameTime);
            DDPS.Draw(spriteBatch, gameTime);
        }

    }
}
