/*
 * Decorative scenery sprite whose look is picked by an integer style. The constructor sets
 * position and gravity, then LoadContent maps the style to a preloaded texture from the level's
 * LM, or for one style to an animation, and sizes the local bounds from it. Update lets a fluff
 * with gravity fall under the base Sprite physics until it touches ground, after which gravity
 * stays off. Draw picks a layer depth from the style group. LoadContent must run before Update or
 * Draw, because both rely on the texture, animation and bounds it sets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Sprites;

namespace Figment1
{
    class Fluff : Sprite
    {

        protected Animation animation;
        protected Texture2D texture;
        public Vector2 newOrigin;
        protected SoundEffect collectedSound;
        public int style;

        protected Animation idleAnimation;

        public Color Color;
        protected String name;

        public Fluff()
        {

        }

        public Fluff(Level level, Vector2 position, int style, bool gravity)
        {
            Level = level;
            // The given position is raised by 96 pixels before anything else uses it, so a spawn
            // point at (200, 500) places the fluff at (200, 404).
            Position = new Vector2(position.X, position.Y - 96);
            this.style = style;
            MaxJumpSpeed = -1000.0f;
            // A fluff built without gravity has zero GravityAcceleration, which is also the value
            // Update and Draw test, so Update never applies physics to it.
            if (gravity == false)
            {
                GravityAcceleration = 0.0f;
            }
            // Content is loaded last because LoadContent reads style and the level, both assigned
            // above.
            LoadContent();
        }//end fuff constructor

        public void LoadContent()
        {
            // Each style takes a texture already held by the level's LM. Style 13 is the one case
            // that sets animation instead of texture, and a style outside 0 to 24 leaves both
            // unset.
            switch (style)
            {
                case 0: //wallfluff
                    texture = level.LM.wallfluff1;
                    break;
                case 1: //wallfluff
                    texture = level.LM.wallfluff2;
                    break;
                case 2: //wallfluff
                    texture = level.LM.wallfluff3;
                    break;
                case 3: //wallfluff
                    texture = level.LM.wallfluff4;
                    break;
                case 4: //wallfluffDesign
                    texture = level.LM.wallfluffdesign1;
                    break;
                case 5: //wallfluffDesign
                    texture = level.LM.wallfluffdesign2;
                    break;
                case 6: //wallfluffDesign
                    texture = level.LM.wallfluffdesign3;
                    break;
                case 7: //wallfluffDesign
                    texture = level.LM.wallfluffdesign4;
                    break;
                case 8: //books
                    texture = level.LM.books1;
                    break;
                case 9: //bushes
                    texture = level.LM.bushes;
                    break;
                case 10: //bushes
                    texture = level.LM.bushes2;
                    break;
                case 11: //clock
                    texture = level.LM.clock;
                    break;
                case 12: //eyeflower
                    texture = level.LM.eyeflower;
                    break;
                case 13: //treefilm
                    animation = level.LM.largetreefilm;
                    break;
                case 14: //moonflower
                    texture = level.LM.moonflower;
                    break;
                case 15: //starflower
                    texture = level.LM.starflower;
                    break;
                case 16: //tree1
                    texture = level.LM.tree1;
                    break;
                case 17: //tree2
                    texture = level.LM.treeeye;
                    break;
                case 18: //treeeyesmall
                    texture = level.LM.treeeyesmall;
                    break;
                case 19: //treesmall nterior
                    texture = level.LM.treesmall;
                    break;
                case 20: //pillow1
                    texture = level.LM.pillow1;
                    break;
                case 21: //pillow2
                    texture = level.LM.pillow2;
                    break;
                case 22: //star castle
                    texture = level.LM.castle;
                    break;
                case 23: //tree large trigger
                    texture = level.LM.treelarge;
                    break;
                case 24: //ltrigger
                    texture = level.LM.ltrigger;
                    break;
            }
            //this is where you assign the idle animation

            idleAnimation = new Animation(texture, 0.15f, true);

            newOrigin = new Vector2(0, 0);
            
            //an animated fluff is bounded by its animation frame, otherwise by its texture
            if (animation != null)
            {
                // The animated style is started here so the base Sprite draw has a current frame,
                // and its bounds use the size of one frame rather than the whole strip.
                PlayAnimation(animation);
                int width = animation.FrameWidth;
                int x = 0;
                int height = animation.FrameHeight;
                int y = 0;
                localBounds = new Rectangle(x, y, width, height);
            } else {
                // Texture styles use the full texture size, anchored at the sprite's top-left
                // corner (0, 0).
                int width = texture.Width;
                int x = 0;
                int height = texture.Height;
                int y = 0;
                localBounds = new Rectangle(x, y, width, height);
            }

        }//end LoadContent

        /// <summary>
        /// Applies gravity to the fluff until it lands on the ground
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // Gravity also acts as an on/off switch: once it is zero, physics is not applied
            // again, so a landed or weightless fluff stays where it is.
            if (GravityAcceleration != 0)
            {
                ApplyPhysics(gameTime);
                if (IsOnGround == true)
                {
                    // On landing, the vertical base velocity is cleared and gravity is zeroed,
                    // which ends the fall for good. Horizontal speed set through SetSpeed is left
                    // as it is.
                    SetVSpeed(0);
                    GravityAcceleration = 0;
                }
            }

        }//end of update()

        /// <summary>
        /// SetSpeed and SetVSpeed each replace one component of BaseVelocity and keep the other.
        /// </summary>
        public void SetSpeed(int speed)
        {
            BaseVelocity = new Vector2(speed, BaseVelocity.Y);
        }
        public void SetVSpeed(int speed)
        {
            BaseVelocity = new Vector2(BaseVelocity.X, speed);
        }

        /// <summary>
        /// sprite draw function to draw the fluff at its position with a depth based on its style
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="spriteBatch"></param>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Styles are checked in this order: bushes and the first pillow at 0.398, trees 16 to
            // 19 at 0.397, wall fluff 0 to 7 at 0.299, the animated style at 0.59999, and every
            // other texture style at 0.399. Style 13 is in none of the listed groups, so it
            // reaches the animation branch.
            if ((style == 9) || (style == 10) || (style == 20))
            {
                spriteBatch.Draw(texture, Position, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.398f);
            } else if (style == 16 || style == 17 || style == 18 || style == 19)
            {
                spriteBatch.Draw(texture, Position, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.397f);
            }
            else if (style >= 0 && style <= 7)
            {
                spriteBatch.Draw(texture, Position, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.299f);
            }
            else if (animation != null)
            {
                // Both branches pass the same position and depth, so the gravity state does not
                // change how the fluff is drawn.
                if (GravityAcceleration == 0)
                {
                    Draw(gameTime, spriteBatch, new Vector2(Position.X, Position.Y), SpriteEffects.None, Color.White, 0.59999f);
                }
                else
                {
                    Draw(gameTime, spriteBatch, new Vector2(Position.X, Position.Y), SpriteEffects.None, Color.White, 0.59999f);
                }//end if gravity
            } else
            {
                if (GravityAcceleration == 0)
                {
                    // Texture styles are drawn at unit scale with no rotation and a zero origin,
                    // so Position is the top-left corner of the texture.
                    spriteBatch.Draw(texture, Position, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None,0.399f);
                }
                else
                {
                    spriteBatch.Draw(texture, Position, null, Color.White, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.399f);
                }//end if gravity
            }

        }
    }
}
