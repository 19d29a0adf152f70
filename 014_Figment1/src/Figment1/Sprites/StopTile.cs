/*
 * Places a stationary sprite at a given position with one idle animation and a narrow, tall
 * collision box.
 */
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Figment1.Particles;


namespace Figment1.Sprites
{
    class StopTile : Sprite
    {
        Animation idleAnimation;

        public StopTile(Level level, Vector2 position, Texture2D texture)
        {
            this.Level = level;
            this.Position = position;

            LoadContent(texture);
        }

        public void LoadContent(Texture2D texture)
        {
            // The box is 10 wide and 80 tall, offset (64, 48) within the sprite's local frame. The
            // collision area is therefore a thin strip inside the image, not the whole texture.
            int collWidth = 10;
            int bWidth = 64;
            int collHeight = 80;
            int bHeight = 48;
            idleAnimation = new Animation(texture, 0.15f, true);

            localBounds = new
                          Rectangle(bWidth,
                                    bHeight,
                                    collWidth,
                                    collHeight);

            PlayAnimation(idleAnimation);
        }
    }
}
