/*
 * Shared base for on-screen actors: it plays sprite-sheet animations, integrates velocity under
 * gravity and drag, resolves overlap against the level's tile grid and moving platforms, and
 * tracks health and damage. In a typical frame, movement or velocity is set, then ApplyPhysics
 * runs HandleCollisions and applies any halt code, and then one of the Draw overloads draws the
 * sprite and also advances its animation clock. The previousBottom value written at the end of
 * HandleCollisions is what the next landing test compares against. BoundingRectangle is recomputed
 * from Position on every read, so collision code always sees the latest position. Type checks on
 * Fluff, MovingPlatform, Projectiles and charger switch behaviour for those subclasses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using System.Diagnostics;

namespace Figment1.Sprites
{
    /// <summary>
    /// The speed, gravity and jump limits are protected fields that subclasses can retune; only the
    /// two drag factors are fixed constants.
    /// </summary>
    class Sprite
    {
        // Constants for controlling horizontal movement
        private const float GroundDragFactor = 0.85f;
        /// <summary>
        /// Drag applies per physics step, not per second. At 60 steps a second, 0.99 keeps about
        /// 55% of horizontal speed after one second, while 0.85 keeps almost none.
        /// </summary>
        private const float AirDragFactor = 0.99f;

        /// <summary>
        /// When set, projectile damage is halved in takeDamage(AttackProjectile, bool). Melee hits
        /// through takeDamage(Attack, ...) ignore it.
        /// </summary>
        public bool shielded = false;

        /// <summary>
        /// Draw adds this to the texture height to get the frame width and resets it to 0
        /// afterwards. The listed texture heights overwrite it; any other height uses whatever
        /// value it currently holds, normally 0.
        /// </summary>
        public int animationOffset = 0;

        /// <summary>
        /// Set by platformMatch. While true, HandleCollisions keeps IsOnGround set and resolves
        /// blocked movement relative to myPlatform rather than the tile.
        /// </summary>
        public bool isOnPlatform = false;
        /// <summary>
        /// HandleCollisions reads this when isOnPlatform is true and an impassable tile blocks
        /// sideways, so it must be set whenever isOnPlatform is.
        /// </summary>
        public MovingPlatform myPlatform;
        public Level level;

        protected Level Level
        {
            get { return level; }
            set { level = value; }
        }

        /// <summary>
        /// Position at the start of the latest physics step. It is used to detect axes that did not
        /// move and to undo movement for the halt codes.
        /// </summary>
        private Vector2 previousPosition;
        /// <summary>
        /// Extra velocity added in ApplyPhysics after drag and clamping, and set through
        /// velocityMatch. The sum is written back into velocity, so the next step's drag and clamp
        /// start from it.
        /// </summary>
        protected Vector2 BaseVelocity = Vector2.Zero;
        /// <summary>
        /// -1 is the default. Any accepted hit clamps HP at 0 or more, so a sprite still at -1 that
        /// is hit ends at 0.
        /// </summary>
        public int maxHP = -1;
        public int HP = -1;
        protected int knockBackAngle = 25;
        protected int knockBackSpeed = 750;
        /// <summary>
        /// On grounded melee hits the current velocity is divided by this. The default of 1 leaves
        /// velocity unchanged and 2 halves it.
        /// </summary>
        protected float weight = 1;

        public Vector2 PreviousPosition
        {
            get { return previousPosition; }
            set { previousPosition = value; }
        }


        private bool isJumping;
        private bool wasJumping;

        public Emoticon emote;
        /// <summary>
        /// Offset and size of the collision box relative to the frame's top-left corner.
        /// BoundingRectangle adds X and Y to the top-left it derives from Position and Origin.
        /// </summary>
        protected Rectangle localBounds = new Rectangle();
        /// <summary>
        /// Starts empty. hit() tests it as-is against the target rectangle, so both must be in the
        /// same coordinate space.
        /// </summary>
        protected Rectangle currentHitBox = Rectangle.Empty;

        protected bool IsJumping
        {
            get { return isJumping; }
            set { isJumping = value; }
        }
        protected bool WasJumping
        {
            get { return wasJumping; }
            set { wasJumping = value; }
        }
        public bool isDying = false;
        public bool isDead = false;

        protected float maxInvulnTime;
        /// <summary>
        /// Damage is accepted only while this is 0 or below, and each accepted hit resets it to
        /// maxInvulnTime. Nothing in this class counts it down.
        /// </summary>
        public float invulnTimer = 0f;
        /// <summary>
        /// Read on the attacker: a melee hit lands when the attacker has this set or the target has
        /// canTakeDamage set.
        /// </summary>
        public bool isNewAttack = false;
        /// <summary>
        /// Cleared after every accepted hit. update() also combines it with the ground flag to
        /// freeze horizontal input.
        /// </summary>
        public bool canTakeDamage = false;
        public bool isAttacking = false;

        public Attack currentAttack = null;
        protected int currentAnimationHitFrame;

        /// <summary>
        /// Position marks the bottom-centre of the frame via Origin, so top-left = rounded
        /// (Position - Origin) plus the localBounds offset. Example: Position (320, 480), a 64x96
        /// frame and localBounds (16, 8, 32, 88) give Origin (32, 96), top-left (288, 384) + (16,
        /// 8) = (304, 392), and size 32x88.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                int left;
                int top;
                // Fluff supplies its own origin in place of the animation-based one.
                if (this is Fluff)
                {
                    left = (int)Math.Round(Position.X - ((Fluff)this).newOrigin.X) + localBounds.X;
                    top = (int)Math.Round(Position.Y - ((Fluff)this).newOrigin.Y) + localBounds.Y;
                }
                else
                {
                    left = (int)Math.Round(Position.X - Origin.X) + localBounds.X;
                    top = (int)Math.Round(Position.Y - Origin.Y) + localBounds.Y;
                }

                // Moving platforms collide with only the upper half of their box.
                if (this is MovingPlatform)
                {
                    return new Rectangle(left, top, localBounds.Width, localBounds.Height / 2);
                }
                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }


        /// <summary>
        /// Horizontal speed limit in pixels per second. It is applied after drag but before
        /// BaseVelocity is added.
        /// </summary>
        protected float MaxMoveSpeed = 550.0f;
        /// <summary>
        /// Added to vertical speed per second, which is about 58.3 per step at 1/60 s.
        /// platformMatch sets it to 0.
        /// </summary>
        protected float GravityAcceleration = 3500.0f;
        protected float MaxFallSpeed = 1000.0f;
        /// <summary>
        /// Lower clamp for vertical speed. It is negative because positive Y is down, so this caps
        /// upward speed at 3000.
        /// </summary>
        protected float MaxJumpSpeed = -3000.0f;

        private Animation animation;
        public Animation Animation
        {
            get { return animation; }
        }

        private int frameIndex;
        public int FrameIndex
        {
            get { return frameIndex; }
        }

        /// <summary>
        /// Seconds accumulated toward the next frame change. PlayAnimation resets it.
        /// </summary>
        private float time;

        private Vector2 position;
        /// <summary>
        /// Bottom-centre of one frame, taken from the current Animation, so reading it before any
        /// animation is played throws.
        /// </summary>
        public Vector2 Origin
        {
            get
            {
                return new Vector2(
                    Animation.FrameWidth / 2.0f, Animation.FrameHeight
                );
            }
        }

        public Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        private Vector2 velocity;
        public Vector2 Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                velocity = value;
            }
        }

        /// <summary>
        /// Horizontal input factor, multiplied by MoveAcceleration each step. update() zeroes it
        /// while the sprite is airborne and not damageable.
        /// </summary>
        protected float movement;
        /// <summary>
        /// Post-collision override read at the end of both physics methods: 1 freezes X, 2 freezes
        /// Y and grounds the sprite, 3 restores the whole previous position, and 4 only grounds it.
        /// Other values do nothing. HandleCollisions sets 3 for projectiles, and nothing in this
        /// class clears it.
        /// </summary>
        public int halt = 0;

        /// <summary>
        /// Bottom of the bounds after the last HandleCollisions pass. A tile or platform counts as
        /// landed on only if this was at or above its top, so contact from below or the side never
        /// grounds the sprite.
        /// </summary>
        protected int previousBottom;
        private bool isOnGround;
        public bool IsOnGround
        {
            get { return isOnGround; }
            protected set { isOnGround = value; }
        }

        /// <summary>
        /// Defaults to 0, so movement has no effect until a subclass sets this.
        /// </summary>
        protected float MoveAcceleration;

        /// <summary>
        /// Players get ground drag even in the air, so they lose sideways speed faster than other
        /// airborne sprites.
        /// </summary>
        public bool isPlayer = false;

        /// <summary>
        /// Compares by reference. Passing the Animation object that is already playing keeps its
        /// frame and timer; any other object restarts at frame 0.
        /// </summary>
        public void PlayAnimation(Animation animation)
        {
            // If this animation is already running, do not restart it.
            if (Animation == animation)
                return;


            this.animation = animation;

            // Start at the first frame
            frameIndex = 0;
            time = 0.0f;
        }

        /// <summary>
        /// Each Draw overload adds the elapsed game time to this sprite's animation clock before
        /// drawing, so drawing the same sprite more than once per frame speeds up its animation.
        /// This overload draws untinted at layer depth 0.5.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // A loop rather than a single check, so one long frame can skip several animation
            // frames. Example: FrameTime 0.1 with 0.25 s accumulated advances two frames and
            // leaves 0.05.
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; looping or clamping as appropriate.
                if (Animation.IsLooping)
                {
                    // Looping wraps around, so frame 5 of 6 goes to 0. Non-looping animations stop
                    // on the last frame and stay there.
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }
            // Frames sit left to right in one row and are square (width equals texture height)
            // unless the height matches one of these values, whose offset widens or narrows each
            // frame.
            if (this.Animation.Texture.Height == 467)
            {
                animationOffset = -177;
            }
            if (this.Animation.Texture.Height == 128)
            {
                animationOffset = 448;
            }
            if (this.Animation.Texture.Height == 87)
            {
                animationOffset = -23;
            }
            if (this.Animation.Texture.Height == 634)
            {
                animationOffset = -87;
            }
            if (this.Animation.Texture.Height == 98)
            {
                animationOffset = 33;
            }
            // Example: a texture 98 high gets offset 33, so frames are 131 wide and frame 2 starts
            // at x = 262.
            Rectangle source = new Rectangle(FrameIndex * (Animation.Texture.Height + animationOffset), 0, Animation.Texture.Height + animationOffset, Animation.Texture.Height);
            // Cleared so an offset chosen for this texture does not carry into a later Draw whose
            // texture height is not listed.
            animationOffset = 0;
            spriteBatch.Draw(Animation.Texture, position, source, Color.White, 0, Origin, 1.0f, spriteEffects, .5f);
        }

        /// <summary>
        /// Works like the first overload but takes a caller-chosen layer depth and lists one extra
        /// texture height. It also guards looping animations with zero frames, which would
        /// otherwise throw on the integer modulo by zero.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, float depth)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; looping or clamping as appropriate.
                if (Animation.IsLooping)
                {
                    if (Animation.FrameCount != 0)
                    {
                        frameIndex = (frameIndex + 1) % Animation.FrameCount;
                    }
                    else
                        frameIndex = 0;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }
            if (this.Animation.Texture.Height == 50)
            {
                animationOffset = 15;
            }
            if (this.Animation.Texture.Height == 467)
            {
                animationOffset = -177;
            }
            if (this.Animation.Texture.Height == 87)
            {
                animationOffset = -23;
            }
            if (this.Animation.Texture.Height == 128)
            {
                animationOffset = 448;
            }
            if (this.Animation.Texture.Height == 634)
            {
                animationOffset = -87;
            }
            if (this.Animation.Texture.Height == 98)
            {
                animationOffset = 33;
            }
            Rectangle source = new Rectangle(FrameIndex * (Animation.Texture.Height + animationOffset), 0, Animation.Texture.Height + animationOffset, Animation.Texture.Height);
            animationOffset = 0;
            spriteBatch.Draw(Animation.Texture, position, source, Color.White, 0, Origin, 1.0f, spriteEffects, depth);
        }

        /// <summary>
        /// Tinted variant whose layer depth depends on the sprite's type.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, Color color)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; looping or clamping as appropriate.
                if (Animation.IsLooping)
                {
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }
            if (this.Animation.Texture.Height == 467)
            {
                animationOffset = -177;
            }
            if (this.Animation.Texture.Height == 87)
            {
                animationOffset = -23;
            }
            if (this.Animation.Texture.Height == 634)
            {
                animationOffset = -87;
            }
            if (this.Animation.Texture.Height == 128)
            {
                animationOffset = 448;
            }
            if (this.Animation.Texture.Height == 98)
            {
                animationOffset = 33;
            }
            Rectangle source = new Rectangle(FrameIndex * (Animation.Texture.Height + animationOffset), 0, Animation.Texture.Height + animationOffset, Animation.Texture.Height);
            animationOffset = 0;
            // charger instances draw at layer 0.63 and every other sprite at 0.5.
            if (!(this is charger))
                spriteBatch.Draw(Animation.Texture, position, source, color, 0, Origin, 1.0f, spriteEffects, .5f);
            else
                spriteBatch.Draw(Animation.Texture, position, source, color, 0, Origin, 1.0f, spriteEffects, .63f);
        }

        /// <summary>
        /// Tinted variant with a caller-chosen layer depth.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, Color color, float depth)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; looping or clamping as appropriate.
                if (Animation.IsLooping)
                {
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }
            if (this.Animation.Texture.Height == 467)
            {
                animationOffset = -177;
            }
            if (this.Animation.Texture.Height == 128)
            {
                animationOffset = 448;
            }
            if (this.Animation.Texture.Height == 87)
            {
                animationOffset = -23;
            }
            if (this.Animation.Texture.Height == 634)
            {
                animationOffset = -87;
            }
            if (this.Animation.Texture.Height == 98)
            {
                animationOffset = 33;
            }
            Rectangle source = new Rectangle(FrameIndex * (Animation.Texture.Height + animationOffset), 0, Animation.Texture.Height + animationOffset, Animation.Texture.Height);
            animationOffset = 0;
            spriteBatch.Draw(Animation.Texture, position, source, color, 0, Origin, 1.0f, spriteEffects, depth);
        }

        /// <summary>
        /// Adds a uniform scale. Origin is in unscaled frame pixels, so scaling happens around the
        /// frame's bottom-centre.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, Color color, float depth, float scale)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; looping or clamping as appropriate.
                if (Animation.IsLooping)
                {
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }
            if (this.Animation.Texture.Height == 467)
            {
                animationOffset = -177;
            }
            if (this.Animation.Texture.Height == 87)
            {
                animationOffset = -23;
            }
            if (this.Animation.Texture.Height == 634)
            {
                animationOffset = -87;
            }
            if (this.Animation.Texture.Height == 128)
            {
                animationOffset = 448;
            }
            if (this.Animation.Texture.Height == 98)
            {
                animationOffset = 33;
            }
            Rectangle source = new Rectangle(FrameIndex * (Animation.Texture.Height + animationOffset), 0, Animation.Texture.Height + animationOffset, Animation.Texture.Height);
            animationOffset = 0;
            spriteBatch.Draw(Animation.Texture, position, source, color, 0, Origin, scale, spriteEffects, depth);
        }

        /// <summary>
        /// One physics step: input and gravity update velocity, drag and the speed clamp limit it,
        /// and BaseVelocity is added. Position then moves by velocity times elapsed and is rounded
        /// to whole pixels, tile collisions push it back, and halt applies last.
        /// </summary>
        public virtual void ApplyPhysics(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            previousPosition = Position;

            // Base velocity is a combination of horizontal movement control and
            // acceleration downward due to gravity.
            velocity.X += movement * MoveAcceleration * elapsed;
            // Example at 1/60 s: a sprite falling at 990 gains about 58 from gravity, and the
            // result is clamped to MaxFallSpeed, 1000.
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, MaxJumpSpeed, MaxFallSpeed);

            // Grounded sprites and players use 0.85 drag, other airborne sprites use 0.99, and
            // airborne projectiles keep their full horizontal speed.
            if (IsOnGround)
                velocity.X *= GroundDragFactor;
            else if (isPlayer)
                velocity.X *= GroundDragFactor;
            else if (!(this is Projectiles))
                velocity.X *= AirDragFactor;

            // The clamp comes before BaseVelocity is added, so a sprite riding a moving object can
            // exceed MaxMoveSpeed.
            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            if (BaseVelocity != Vector2.Zero) //Maintains velocity of moving object added during physics step to prevent prior momentum loss
            {
                velocity = new Vector2(velocity.X + BaseVelocity.X, velocity.Y + BaseVelocity.Y);

                /* in X a new vector is made because its easier than making sure the floats are not temp local variables, which cannot be passed by reference */
            }

            // Apply velocity.        
            Position += velocity * elapsed;
            // Rounding keeps positions on whole pixels. A speed under half a pixel per step (under
            // 30 px/s at 60 steps a second) therefore moves nothing, and the checks below then
            // zero that axis's velocity.
            Position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));

            // Must run after the move and before the zero-velocity checks, since it changes
            // Position and those checks compare against previousPosition.
            HandleCollisions();

            // If the collision stopped us from moving, reset the velocity to zero.
            if (Position.X == previousPosition.X)
                velocity.X = 0;

            // Zeroes Y velocity when a landing or ceiling push put the sprite back on its previous
            // row.
            if (Position.Y == previousPosition.Y)
                velocity.Y = 0;

            // Runs after collision, so it overrides the collision response. It writes the backing
            // fields directly.
            switch (halt)
            {
                case 0:
                    break;
                case 1:
                    velocity.X = 0;
                    position.X = previousPosition.X;
                    break;
                case 2:
                    velocity.Y = 0;
                    position.Y = previousPosition.Y;
                    isOnGround = true;
                    break;
                case 3:
                    velocity = Vector2.Zero;
                    position = previousPosition;
                    break;
                case 4:
                    isOnGround = true;
                    break;
            }
        }



        /// <summary>
        /// Variant for sprites that ignore the tile grid. It has no drag, makes no collision call,
        /// and uses a fixed -3000 upward limit in place of MaxJumpSpeed. Without collisions, an
        /// axis's velocity is zeroed only when its step rounds back to the same pixel.
        /// </summary>
        public virtual void ApplyPhysicsNoTiles(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            previousPosition = Position;

            // Base velocity is a combination of horizontal movement control and
            // acceleration downward due to gravity.
            velocity.X += movement * MoveAcceleration * elapsed;
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, -3000, MaxFallSpeed);

            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            if (BaseVelocity != Vector2.Zero) //Maintains velocity of moving object added during physics step to prevent prior momentum loss
            {
                velocity = new Vector2(velocity.X + BaseVelocity.X, velocity.Y + BaseVelocity.Y);

                /* in X a new vector is made because its easier than making sure the floats are not temp local variables, which cannot be passed by reference */
            }

            // Apply velocity.        
            Position += velocity * elapsed;
            Position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));

            // If the collision stopped us from moving, reset the velocity to zero.
            if (Position.X == previousPosition.X)
                velocity.X = 0;

            if (Position.Y == previousPosition.Y)
                velocity.Y = 0;

            switch (halt)
            {
                case 0:
                    break;
                case 1:
                    velocity.X = 0;
                    position.X = previousPosition.X;
                    break;
                case 2:
                    velocity.Y = 0;
                    position.Y = previousPosition.Y;
                    isOnGround = true;
                    break;
                case 3:
                    velocity = Vector2.Zero;
                    position = previousPosition;
                    break;
                case 4:
                    isOnGround = true;
                    break;
            }
        }


        /// <summary>
        /// Replaces velocity with a launch vector and then runs one normal step; direction sets the
        /// horizontal sign. Example with angle 25, speed 750, direction 1, on the ground with
        /// movement 0: velocity starts at (680, -317), gravity adds about 58 to Y at 1/60 s, drag
        /// brings X to 578, and the clamp cuts X to 550.
        /// </summary>
        public virtual void ApplyPhysics(float angle, int speed, int direction, GameTime gameTime)
        {
            Velocity = new Vector2((float)(Math.Cos(MathHelper.ToRadians(angle)) * direction * speed), // Angles are in degrees. Must convert to radians.
                                                (float)(Math.Sin(MathHelper.ToRadians(angle)) * -speed)); // Negative because positive y is down.
            ApplyPhysics(gameTime);
        }

        /// <summary>
        /// 1 mirrors X, 2 mirrors Y and 3 mirrors both. 0 and any unlisted code leave velocity
        /// unchanged.
        /// </summary>
        public void reverseVelocity(int direction)
        {
            switch (direction)
            {
                case 0:
                    break;
                case 1:// reverse X velocity
                    velocity.X = -velocity.X;
                    break;
                case 2:// reverse Y velocity
                    velocity.Y = -velocity.Y;
                    break;
                case 3:// reverse XY velocity
                    velocity = new Vector2(-velocity.X, -velocity.Y);
                    break;
            }
        }

        /// <summary>
        /// Public entry to the same collision pass that ApplyPhysics runs, for callers that move
        /// the sprite themselves.
        /// </summary>
        public void HandleTileCollisions()
        {
            HandleCollisions();
        }


        /// <summary>
        /// Tiles are 64 wide and 48 high. Example: bounds with Left 130, Right 200, Top 100 and
        /// Bottom 196 scan columns 2 to 3 and rows 2 to 4. The -1 after Ceiling stops an edge lying
        /// exactly on a tile boundary (Right 192) from pulling in the next column.
        /// </summary>
        private void HandleCollisions()
        {
            
            // bounds is refreshed after every push so later tiles test the corrected box, but the
            // scanned tile range stays fixed from this starting box. IsOnGround is cleared first
            // unless the sprite is on a moving platform, and only a landing below sets it again.
            Rectangle bounds = BoundingRectangle;

            // Get the player's bounding rectangle and find neighboring tiles.
            int leftTile = (int)Math.Floor(bounds.Left / 64f);
            int rightTile = (int)Math.Ceiling(bounds.Right / 64f) - 1;
            int topTile = (int)Math.Floor(bounds.Top / 48f);
            int bottomTile = (int)Math.Ceiling(bounds.Bottom / 48f) - 1;

            // Reset flag to search for ground collision.
            if (!isOnPlatform)
                IsOnGround = false;

            // For each potentially colliding tile,
            for (int y = topTile; y <= bottomTile; ++y)
            {
                for (int x = leftTile; x <= rightTile; ++x)
                {
                    // If this tile is collidable,
                    TileCollision collision = Level.GetCollision(x, y);
                    // A deadly tile kills only when it lies in the four lowest scanned rows, and
                    // it is then skipped without any push. In sublevel 20 once bossdone is set,
                    // deadly tiles fall through to the resolution below; as they are neither
                    // Impassable nor Platform, they push only vertically and only a grounded
                    // sprite.
                    if (collision == TileCollision.Deadly)
                        if (level.sublevelID != 20 || !level.bossdone)
                        {
                            // Example: with rows 2 to 6 scanned, rows 3 to 6 kill, while a deadly
                            // tile touched only by row 2 does not.
                            if (y > bottomTile - 4 && y <= bottomTile)
                                HP = 0;
                            continue;
                        }
                    if (collision != TileCollision.Passable)
                    {
                        // Determine collision depth (with direction) and magnitude.
                        Rectangle tileBounds = Level.GetBounds(x, y);
                        Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                        if (depth != Vector2.Zero)
                        {
                            // The axis with the smaller overlap is resolved. Platform tiles always
                            // take the vertical branch, so they can only be stood on.
                            float absDepthX = Math.Abs(depth.X);
                            float absDepthY = Math.Abs(depth.Y);


                            // Resolve the collision along the shallow axis.
                            if (absDepthY < absDepthX || collision == TileCollision.Platform)
                            {
                                // If we crossed the top of a tile, we are on the ground.
                                if (previousBottom <= tileBounds.Top)
                                {
                                    // Projectiles are stopped rather than grounded; halt 3
                                    // restores their pre-step position after this pass.
                                    if (this is Projectiles)
                                    {
                                        halt = 3;
                                    }
                                    else
                                        IsOnGround = true;
                                }

                                // Ignore platforms, unless we are on the ground.
                                if (collision == TileCollision.Impassable || IsOnGround)
                                {
                                    // Platforms block only a grounded sprite, so jumping up
                                    // through one from below passes. A sprite on a moving platform
                                    // is pushed by depth.X instead of depth.Y.
                                    if (this is Projectiles)
                                    {
                                        halt = 3;
                                    }
                                    // Resolve the collision along the Y axis.
                                    if (isOnPlatform)
                                        Position = new Vector2(Position.X + depth.X, Position.Y);
                                    else
                                        Position = new Vector2(Position.X, Position.Y + depth.Y);

                                    // Perform further collisions with the new bounds.
                                    bounds = BoundingRectangle;
                                }
                            }
                            else if (collision == TileCollision.Impassable) // Ignore platforms.
                            {
                                // Sideways blocking normally pushes out by depth.X. A sprite
                                // riding a moving platform is instead moved back by the platform's
                                // last step, undoing the carry applied in platformMatch.
                                if (this is Projectiles)
                                {
                                    halt = 3;
                                }
                                // Resolve the collision along the X axis.
                                if (isOnPlatform)
                                    position.X += (myPlatform.previousPosition.X - myPlatform.position.X);
                                else
                                    Position =  new Vector2(Position.X + depth.X, Position.Y);

                                // Perform further collisions with the new bounds.
                                bounds = BoundingRectangle;
                            }
                        }
                    }
                }
            }

            // Save the new bounds bottom.
            previousBottom = bounds.Bottom;
        }

        /// <summary>
        /// Resolves overlap with one moving platform using the same shallow-axis rule as tiles and
        /// the platform's own collision type. It neither clears IsOnGround nor updates
        /// previousBottom, so landing is judged against the bottom saved by the most recent
        /// HandleCollisions pass.
        /// </summary>
        public void HandleMovingPlatform(MovingPlatform platform)
        {
            TileCollision collision = platform.collision;

            if (collision != TileCollision.Passable)
            {
                // Determine collision depth (with direction) and magnitude.
                Rectangle platformBounds = platform.BoundingRectangle;
                Vector2 depth = RectangleExtensions.GetIntersectionDepth(BoundingRectangle, platformBounds);
                if (depth != Vector2.Zero)
                {
                    float absDepthX = Math.Abs(depth.X);
                    float absDepthY = Math.Abs(depth.Y);

                    // Resolve the collision along the shallow axis.
                    if (absDepthY < absDepthX || collision == TileCollision.Platform)
                    {
                        // If we crossed the top of a tile, we are on the ground.
                        if (previousBottom <= platformBounds.Top)
                            IsOnGround = true;

                        // Ignore platforms, unless we are on the ground.
                        if (collision == TileCollision.Impassable || IsOnGround)
                            Position = new Vector2(Position.X, Position.Y + depth.Y);
                    }
                    else if (collision == TileCollision.Impassable) // Ignore platforms.
                    {
                        // Resolve the collision along the X axis.
                        Position = new Vector2(Position.X + depth.X, Position.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Snaps Position.Y, the frame's bottom edge, to 10 pixels below the platform's top so the
        /// boxes overlap, and zeroes gravity. It then carries the sprite by the platform's last
        /// displacement along that platform's axis of travel. GravityAcceleration stays 0
        /// afterwards, since nothing in this class restores it.
        /// </summary>
        public void platformMatch(MovingPlatform platform)
        {
                isOnPlatform = true;
                isOnGround = true;
                position.Y = platform.BoundingRectangle.Top + 10;
                GravityAcceleration = 0;
                if (platform.direction == MoveDirection.Left || platform.direction == MoveDirection.Right)
                    //Only move if on Moving Platform
                    position.X += (platform.position.X - platform.previousPosition.X);
                if (platform.direction == MoveDirection.Up || platform.direction == MoveDirection.Down)
                    //Only move if on Vertical Moving Platform
                    position.Y += (platform.position.Y - platform.previousPosition.Y);
                myPlatform = platform;
        }

        /// <summary>
        /// Stored as BaseVelocity and added on every later ApplyPhysics or ApplyPhysicsNoTiles step
        /// until it is set back to zero.
        /// </summary>
        public void velocityMatch(Vector2 newVelocity)
        {
            BaseVelocity = newVelocity;
        }

        /// <summary>
        /// Melee damage path. It needs an expired invulnerability timer plus either a fresh attack
        /// from the attacker or canTakeDamage on this sprite; otherwise nothing changes.
        /// </summary>
        public virtual void takeDamage(Attack hit, int side, Sprite Attacker)
        {
            // side must be -1, 0 or 1. Larger magnitudes throw before any state changes.
            if (Math.Abs(side) > 1)
                throw new InvalidOperationException("Cannot input side value greater than |1|.");

            if (invulnTimer <= 0)
            {
                if (Attacker.isNewAttack || canTakeDamage)
                {
                    // A grounded target keeps its velocity divided by weight, while an airborne
                    // one ends the hit with zero velocity.
                    if (IsOnGround)
                        velocity /= weight;
                    else
                        velocity = new Vector2(0, -500);
                    // Clamped at 0: HP 3 hit for 5 becomes 0, not -2.
                    HP = Math.Max(HP - hit.damage, 0);
                    invulnTimer = maxInvulnTime;
                    canTakeDamage = false;
                    if (!IsOnGround)
                    {
                        velocity = Vector2.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Projectile damage path. bypass ignores the invulnerability timer, and canTakeDamage is
        /// not consulted here.
        /// </summary>
        public virtual void takeDamage(AttackProjectile attproj, bool bypass)
        {
            if (invulnTimer <= 0 || bypass)
            {
                if (shielded)
                {
                    // Integer division, so damage 5 becomes 2 and damage 1 becomes 0.
                    HP = Math.Max(HP - attproj.damage / 2, 0);
                }
                else
                    HP = Math.Max(HP - attproj.damage, 0);
                invulnTimer = maxInvulnTime;
                canTakeDamage = false;
            }
        }

        /// <summary>
        /// Tests a copy of currentHitBox against the target, so it reports whatever box a subclass
        /// last stored there.
        /// </summary>
        public virtual bool hit(Rectangle targetRectangle)
        {
            Rectangle attackHitBox = new Rectangle(currentHitBox.Location.X, currentHitBox.Location.Y, currentHitBox.Width, currentHitBox.Height);

            return attackHitBox.Intersects(targetRectangle);
        }

        /// <summary>
        /// Stops horizontal input while the sprite is airborne and not accepting damage; grounded
        /// sprites keep their input.
        /// </summary>
        public virtual void update()
        {
            if (!canTakeDamage && !isOnGround)
                this.movement = 0;
        }
    }
}
