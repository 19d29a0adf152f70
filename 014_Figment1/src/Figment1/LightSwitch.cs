/*
 * A switch sprite that draws a button animation, a light bulb and a circuit texture, all loaded
 * from the level's LM assets. Construction stores the level and position, then LoadContent picks
 * the starting animation and lays out the collision box and draw positions. A dead switch gets a
 * horizontally flipped, mirrored layout. Update counts down only while on is true, and on is never
 * set true in this class. Draw picks the animation and bulb texture from the dead and on flags
 * each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class LightSwitch : Sprite
    {
        
        protected Animation offAnimation;
        protected Animation onAnimation;
        public Animation deadAnimation;
        public bool on;
        public bool flip;
        public bool dead;
        public Texture2D circuitry;
        public Texture2D light;
        public Texture2D onlight;
        public Texture2D offlight;
        public Vector2 bulbposition;
        public Vector2 circuitposition;
        public Rectangle collidebox;
        public Animation myAnimation;
        public Vector2 drawPosition;


        /// <summary>
        /// Counts Update calls, not seconds: a switch left on goes dead after 200 calls, and the
        /// timer is then reset to 200.
        /// </summary>
        public int onTimer = 200;

        /// <summary>
        /// Constructs a new LightSwitch.
        /// </summary>
        public LightSwitch()
        {

        }

        public LightSwitch(Level level, Vector2 position, bool dead)
        {
            // Level must be set before LoadContent runs, because LoadContent reads the level's LM
            // assets.
            this.Level = level;
            Position = new Vector2(position.X, position.Y);
            GravityAcceleration = 0.0f;
            this.dead = dead;
            LoadContent();
        }

        public void LoadContent()
        {
            offAnimation = level.LM.unpushedButton;
            onAnimation = level.LM.pushedButton;
            // Dead and on share the pushed-button animation, so in Draw they differ only in the
            // bulb: off when dead, lit when on.
            deadAnimation = level.LM.pushedButton;


            if (dead)
            {
                myAnimation = deadAnimation;
            }
            else
            {
                myAnimation = offAnimation;
            }


            PlayAnimation(myAnimation);
            int collidewidth = 0;
            int collidex = 0;
            int collideheight = 0;
            int collidey = 0;
            onlight = level.LM.onlightbulb;
            offlight = level.LM.offlightbulb;
            light = offlight;
            circuitry = level.LM.circuit;
            if (dead)
            {
                // The collision box starts at Position, is a quarter of a frame wide and a full
                // frame tall; a 128-pixel frame gives a 32-pixel-wide box.
                collidewidth = myAnimation.FrameWidth / 4;
                collidex = (int)Position.X;
                collideheight = (myAnimation.FrameHeight);
                collidey = (int)(Position.Y);
                flip = true;
                // This is the mirror of the other branch: the circuit sits 40 pixels past the
                // box's right edge and the bulb 245 pixels to the left, 300 and 400 pixels above.
                circuitposition = new Vector2(Position.X + 40 + collidewidth, Position.Y-300);
                bulbposition = new Vector2(Position.X-245, Position.Y - 400);
                drawPosition = new Vector2(Position.X+6 - (onAnimation.FrameWidth / 3), (Position.Y + myAnimation.FrameHeight));
                
            }
            else
            {
                collidewidth = myAnimation.FrameWidth / 4;
                collidex = (int)Position.X;
                collideheight = (myAnimation.FrameHeight);
                collidey = (int)(Position.Y);
                flip = false;
                // The circuit ends 40 pixels short of Position on the left, and the bulb sits 400
                // pixels straight above.
                circuitposition = new Vector2(Position.X - collidewidth - 40, Position.Y - 300);
                bulbposition = new Vector2(Position.X, Position.Y - 400);
                drawPosition = new Vector2(Position.X + (onAnimation.FrameWidth/2), (Position.Y + onAnimation.FrameHeight)); 
            }
            collidebox = new Rectangle(collidex, collidey, collidewidth, collideheight); 
        }


        public void Update(GameTime gameTime)
        {
            if (on)
            {
                onTimer--;
                // Starting from 200 with on true, the 200th call brings the timer to 0, which is
                // below 1, so the switch turns dead.
                if (onTimer < 1)
                {
                    onTimer = 200;
                    on = false;
                    dead = true;
                }
            }
            

        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {

            // Dead is checked first, so a dead switch shows as dead even if on is still true.
            if (dead)
            {
                myAnimation = deadAnimation;
                light = offlight;
            }
            else if (on)
            {
                myAnimation = onAnimation;
                light = onlight;
            }
            else
            {
                myAnimation = offAnimation;
                light = offlight;
            }

            if (flip==false)
            {

                PlayAnimation(myAnimation);
                Draw(gameTime, spriteBatch, drawPosition, SpriteEffects.None);
                // The bulb and circuitry use layer depths 0.01 and 0.99, so their order only
                // matters when the batch sorts by depth.
                spriteBatch.Draw(light, bulbposition, null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.01f);
                spriteBatch.Draw(circuitry, circuitposition, null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.99f);

            }
            else
            {
                PlayAnimation(myAnimation);
                Draw(gameTime, spriteBatch, drawPosition, SpriteEffects.FlipHorizontally);
                spriteBatch.Draw(light, bulbposition, null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.01f);
                spriteBatch.Draw(circuitry, circuitposition, null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.99f);

            }

        }

    }
}
