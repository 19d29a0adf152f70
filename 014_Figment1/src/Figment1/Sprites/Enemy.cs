/*
 * Base enemy sprite that handles being knocked into the air, a simple walk toward the player, and
 * drawing with a per-subclass scale and tint. takeDamage branches on the runtime subclass to
 * decide whether a hit deals damage, stuns and launches the enemy. It fills angle, force, flyright
 * and fallheight, which Fly then reads on each call to move the sprite along a knockback arc until
 * it lands. Update switches on currentAI, where 0 is a stunned state that only applies physics and
 * counts stuntime down. Draw picks layer depth, flipping and the idle animation from the subclass
 * and from the level's player and exit state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Figment1.Sprites;

namespace Figment1.Sprites
{
    class Enemy : Sprite 
    {
        /// <summary>
        /// A size variant read by Draw: for Dog, 1 and 2 select scale 1.25 and 1.5, and for Bully,
        /// 1 selects a fixed custom tint.
        /// </summary>
        public int myscale;
        /// <summary>
        /// When set, Draw skips the body, but the emote and the charger branch are still drawn.
        /// </summary>
        public bool noDraw;
        public EnemyStyle style;
        const float MaxWaitTime = 0.5f;
        /// <summary>
        /// Jump tuning read by DoJump: jumpTime is capped at MaxJumpTime seconds, and
        /// JumpControlPower sets how fast the launch velocity fades over that time.
        /// </summary>
        const float MaxJumpTime = 0.35f;
        const float JumpLaunchVelocity = -4000.0f;
        const float JumpControlPower = 0.14f;
        /// <summary>
        /// AI state: Update treats 0 as stunned, Wasp uses 1 for patrolling and 2 for attacking,
        /// and takeDamage moves most enemies from 1 to 2.
        /// </summary>
        public int currentAI;
        public int previousAI;

        public Animation runAnimation;
        protected Animation idleAnimation;
        protected Animation attackAnimation;
        protected Animation hurtAnimation;
        public FaceDirection direction = FaceDirection.Left;

        public int aggro;
        protected bool idle;
        float jumpTime;

        protected Enemy()
            : base()
        {
        }

        /// <summary>
        /// Draw scale, taken from the constructor and overwritten in Draw for EyeBoss and Dog.
        /// </summary>
        private float scale = 1f;
        public Color tinting = Color.White;
        public Rectangle attackHitBox;
        /// <summary>
        /// Stun time left: Update lowers it by elapsed seconds while currentAI is 0, and Fly lowers
        /// it by 1 per call.
        /// </summary>
        public float stuntime;


        /// <summary>
        /// Speed and acceleration are set before LoadContent, and HP only after it; inscale becomes
        /// the draw scale.
        /// </summary>
        public Enemy(Level level, Vector2 position, string spriteSet, int maxHP, float weight, float inscale)
        {
            scale = inscale;
            flyforcevelocity = 0;
            noDraw = false;
            this.Level = level;
            Position = position;
            MaxMoveSpeed = 128.0f;
            MoveAcceleration = 14000.0f;
            LoadContent();

            this.maxHP = maxHP;
            HP = this.maxHP;
            this.weight = weight;
            stuntime = 0;
            flying = false;
        }

        public void LoadContent()
        {
            PlayAnimation(idleAnimation);
            stuntime = 0f;
        }
        public AttackProjectile attproj;
        /// <summary>
        /// Knockback state written by takeDamage and read by Fly: angle and force give the launch
        /// vector, flyright gives its horizontal side, flyforcevelocity is a downward term that
        /// grows by one on each Fly call, and fallheight is the Y limit used to cap each step of
        /// descent.
        /// </summary>
        public bool flying;
        public float angle;
        public bool flyright;
        public int force;
        public int flyforcevelocity;
        public int fallheight;

        public void takeDamage(AttackProjectile attackproj)
        {
            // Any hit moves an enemy from AI 1 to AI 2, except for Dragonfly, Bully, EyeBoss and
            // charger, which keep their AI state.
            if ((!(this is Dragonfly) && !(this is Bully) && !(this is EyeBoss) && !(this is charger)) && currentAI == 1)
            {
                currentAI = 2;
            }
            if (this is Bully)
            {
                // Bully ignores hits while its spawn or hatIdle animation is playing; otherwise it
                // takes the damage, keeps the longer of its current stun and the new one, and is
                // launched.
                if (this.Animation != (this as Bully).spawn && this.Animation != (this as Bully).hatIdle)
                {
                    flyforcevelocity = 0;
                    stuntime = Math.Max(attackproj.stunTime, stuntime);
                    base.takeDamage(attackproj, false);
                    flying = true;
                    this.angle = attackproj.angle;
                    this.force = attackproj.force;
                    IsOnGround = false;
                    fallheight = (int)Position.Y;
                    // The launch side follows the sign of the projectile's speed: positive sends
                    // the enemy right, and zero or negative sends it left.
                    if (attackproj.speed > 0)
                    {
                        flyright = true;
                    }
                    else
                    {
                        flyright = false;
                    }
                }
            }
            else if (this is charger)
            {
                // A charger is launched but takes no damage and gets no stun through this method.
                flyforcevelocity = 0;
                flying = true;
                this.angle = attackproj.angle;
                this.force = attackproj.force;
                IsOnGround = false;
                fallheight = (int)Position.Y;
                if (attackproj.speed > 0)
                {
                    flyright = true;
                }
                else
                {
                    flyright = false;
                }
            }
            else if (this is Dragonfly)
            {
                // A Dragonfly takes nothing at all while it is invincible.
                if (!(this as Dragonfly).invincible)
                {
                    flyforcevelocity = 0;
                    stuntime = Math.Max(attackproj.stunTime, stuntime);
                    base.takeDamage(attackproj, false);
                    flying = true;
                    this.angle = attackproj.angle;
                    this.force = attackproj.force;
                    IsOnGround = false;
                    fallheight = (int)Position.Y;
                    if (attackproj.speed > 0)
                    {
                        flyright = true;
                    }
                    else
                    {
                        flyright = false;
                    }
                }
            }
            else if (this is EyeBoss)
            {
                // An EyeBoss is knocked back only while its currentAI is 0, and it takes no damage
                // here.
                if (currentAI == 0)
                {
                    flyforcevelocity = 0;
                    flying = true;
                    this.angle = attackproj.angle;
                    this.force = attackproj.force;
                    IsOnGround = false;
                    fallheight = (int)Position.Y;
                    if (attackproj.speed > 0)
                    {
                        flyright = true;
                    }
                    else
                    {
                        flyright = false;
                    }
                }
            }
            else
            {
                // Every other enemy always takes the damage, the stun and the launch.
                flyforcevelocity = 0;
                stuntime = Math.Max(attackproj.stunTime, stuntime);
                base.takeDamage(attackproj, false);
                flying = true;
                this.angle = attackproj.angle;
                this.force = attackproj.force;
                IsOnGround = false;
                fallheight = (int)Position.Y;
                if (attackproj.speed > 0)
                {
                    flyright = true;
                }
                else
                {
                    flyright = false;
                }
            }
        }

        public void Update(GameTime gameTime, float playerx, float playery)
        {

            // HP at or below zero marks the enemy dead and skips movement for this call.
            if (HP <= 0)
            {
                this.isDead = true;
            }
            else if (currentAI == 0)
            {
                // While stunned the enemy gets no horizontal input, but physics still runs;
                // stuntime drops by the elapsed seconds and is clamped at zero.
                movement = 0.0f;

                base.ApplyPhysics(gameTime);
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                stuntime -= elapsed;
                if (stuntime <= 0)
                {
                    stuntime = 0;
                }
            }
            else
            {
                // adjustx is the bounds edge on the facing side, using last call's direction
                // because direction is only updated below. Since tileX subtracts direction and the
                // check adds it back, the tile tested is floor(adjustx / Tile.Width). For example,
                // if Tile.Width were 40, then X 100 with a half width of 10 facing +1 gives
                // adjustx 110 and tests column 2.
                float adjustx = Position.X +
                    ((localBounds.Width / 2) * (int)direction);
                int tileX = (int)Math.Floor(adjustx / Tile.Width) - (int)direction;
                int tileY = (int)Math.Floor(Position.Y / Tile.Height);

                // The enemy faces the player's side, and movement then takes direction's signed
                // value as the walk input.
                if (Position.X < playerx)
                {
                    direction = FaceDirection.Right;
                }
                else
                {
                    direction = FaceDirection.Left;
                }

                movement = (int)direction;

                // The enemy stays put when that tile is passable, when the player is within 30
                // pixels horizontally, or when the player is over 500 pixels away on either axis;
                // idle also makes Draw show the idle animation.
                if (Level.GetCollision(tileX + (int)direction, tileY) == TileCollision.Passable)
                {
                    idle = true;
                    movement = 0.0f;
                }
                else if (Math.Abs(playerx - Position.X) < 30 || Math.Abs(playerx - Position.X) > 500 ||
                    Math.Abs(playery - Position.Y) > 500)
                {
                    idle = true;
                    movement = 0.0f;
                }
                else
                {
                    idle = false;
                }

                base.ApplyPhysics(gameTime);
            }
        }

        /// <summary>
        /// One step of knockback motion: X moves by force*sin(angle) toward flyright's side, and Y
        /// by flyforcevelocity - force*cos(angle), both truncated to whole pixels. For example,
        /// force 10, angle 0.5 and flyforcevelocity 3, flying right, take (100,200) to (104,194).
        /// </summary>
        public void Fly()
        {
            // charger and EyeBoss keep flying until they touch the ground, and stuntime is not
            // used for them here.
            if ((this is charger || this is EyeBoss))
            {
                this.PreviousPosition = Position;
                if (flyright)
                {
                    Position =

                        new Vector2((int)(this.Position.X +
                        (force * Math.Sin(angle))), (int)(flyforcevelocity +
                        this.Position.Y - (force * Math.Cos(angle))));
                }
                else
                {
                    Position =

                        new Vector2((int)(this.Position.X -
                        (force * Math.Sin(angle))), (int)(flyforcevelocity +
                        this.Position.Y - (force * Math.Cos(angle))));
                }
                // Y may not pass fallheight + 1 in one step. A deeper position snaps back to
                // fallheight, which then grows by 48, so the allowed depth moves down 48 pixels
                // per snap.
                if (this.Position.Y > (1 + fallheight))
                {
                    Position = new Vector2(Position.X, fallheight);
                    fallheight += 48;
                }

                HandleTileCollisions();
                // If X ends where it started, as after a blocked step or a step of under one
                // pixel, the horizontal side flips.
                if (this.PreviousPosition.X == this.Position.X)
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
                if (IsOnGround)
                {
                    this.flying = false;
                    flyforcevelocity = 0;
                }
                // This is added on every call, even right after a landing reset, so the arc is
                // pulled steadily downward.
                flyforcevelocity += 1;
            }
            else
            {
                // Other enemies count stuntime down by one per call; once it runs out, Dragonfly
                // and Wasp stop flying at once, while the rest must also be on the ground.
                this.stuntime--;
                if (stuntime <= 0)
                {
                    if (this is Dragonfly || this is Wasp)
                    {
                        this.flying = false;
                        flyforcevelocity = 0;
                    }
                    else if (IsOnGround)
                    {
                        this.flying = false;
                        flyforcevelocity = 0;
                    }
                }

                this.PreviousPosition = Position;
                if (flyright)
                {
                    Position =

                        new Vector2((int)(this.Position.X +
                        (force * Math.Sin(angle))), (int)(flyforcevelocity +
                        this.Position.Y - (force * Math.Cos(angle))));
                    
                }
                else
                {
                    Position =

                        new Vector2((int)(this.Position.X -
                        (force * Math.Sin(angle))), (int)(flyforcevelocity +
                        this.Position.Y - (force * Math.Cos(angle))));
                }
                if (this.Position.Y > (1 + fallheight))
                {
                    Position = new Vector2(Position.X, fallheight);
                    fallheight += 48;
                }

                HandleTileCollisions();
                if (this.PreviousPosition.X == this.Position.X)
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
                // Landing clears force, so later steps lose the launch push while flying can
                // continue until the stun ends.
                if (IsOnGround)
                {
                    flyforcevelocity = 0;
                    force = 0;
                }
                flyforcevelocity += 1;
            }
        }

        

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Per-subclass scale and tint are set first because the draw calls below read them.
            if (this is EyeBoss)
            {
                scale = 1.4f;
            }
            if (this is Dog)
            {
                if (myscale == 1)
                {
                    scale = 1.25f;
                }
                if (myscale == 2)
                {
                    scale = 1.5f;
                }
            }
            if (this is Dragonfly)
            {
                if ((this as Dragonfly).invincible)
                {
                    tinting = Color.Gold;
                }
                else
                {
                    tinting = Color.White;
                }
            }
            if (this is Bully)
            {
                if (myscale == 1)
                {
                    tinting = new Color(150, 70, 100, 255);
                }
            }
            // The emote draws before the body, even for charger and for noDraw enemies.
            if (emote != null)
            {
                emote.Draw(gameTime, spriteBatch);
            }
            if (this is charger)
            {
                // A charger flips when direction is negative and draws without tint or scale at
                // depth 0.6, while other enemies flip when direction is positive.
                SpriteEffects flip =
                    direction < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                Draw(gameTime, spriteBatch, Position, flip, 0.6f);
            }
            else if (!noDraw)
            {
                // The tracked player is Aranha when the level has one, and Sandman otherwise; the
                // idle animation plays when that player is dead, the exit is reached or the enemy
                // is idle.
                if (this.Level.Aranha != null)
                {
                    if (this.Level.Aranha.IsAlive == false || this.Level.ReachedExit || idle)
                    {
                        PlayAnimation(idleAnimation);
                    }
                }
                else
                {
                    if (this.Level.Sandman.IsAlive == false || this.Level.ReachedExit || idle)
                    {
                        PlayAnimation(idleAnimation);
                    }
                }
                SpriteEffects flip =
                    direction > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

                // Dragonfly and Chase draw at layer depth 0.99, and every other enemy at 0.63.
                if (this is Dragonfly || this is Chase)
                {
                    Draw(gameTime, spriteBatch, Position, flip, tinting, 0.99f, scale);
                }
                else
                {
                    Draw(gameTime, spriteBatch, Position, flip, tinting, .63f, scale);
                }
                if (this is Bully)
                {
                    // A grounded Bully also draws the level's bats texture at Position minus half
                    // the frame width and the full frame height, at depth 0.62.
                    if (IsOnGround)
                    {
                        spriteBatch.Draw(level.LM.bats, new Vector2(
                            Position.X - Animation.FrameWidth / 2,
                            Position.Y - Animation.FrameHeight),
                            null,//rec
                            Color.White,
                            0,//rotation
                            Vector2.Zero,//origin
                            1,//scale
                            SpriteEffects.None,
                            0.62f);//layerdepth
                    }
                }
            }
        }
        /// <summary>
        /// Variable-height jump: jumpTime counts only from a jump begun on the ground or already
        /// under way, and within MaxJumpTime the velocity is JumpLaunchVelocity * (1 - (jumpTime /
        /// MaxJumpTime)^0.14). For example, at 0.0175 s the ratio is 0.05, 0.05^0.14 is about 0.66,
        /// and the velocity is about -1370; at 0.35 s it reaches 0. Past the limit, or when not
        /// jumping, jumpTime resets and velocityY passes through unchanged.
        /// </summary>
        private float DoJump(float velocityY, GameTime gameTime)
        {

            if (IsJumping)
            {
                if ((!WasJumping &&
                    IsOnGround) || jumpTime > 0.0f)
                {
                    jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (0.0f < jumpTime && jumpTime <= MaxJumpTime)
                {

                    velocityY = JumpLaunchVelocity *
                        (1.0f - (float)Math.Pow(jumpTime /
                        MaxJumpTime, JumpControlPower));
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
            // This is stored so the next call can tell a new jump from one still being held.
            WasJumping = IsJumping;

            return velocityY;
        }
    }
}
