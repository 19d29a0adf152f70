/*
 * Draws one parallax background layer by tiling its texture in a 2×2 block, offset according to
 * the camera position. ScrollRate and YScrollRate scale how far the layer moves relative to the
 * camera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1
{
    class Layer
    {
        public Texture2D Texture { get; private set; }
        public float ScrollRate { get; private set; }
        public float YScrollRate { get; private set; }

        public Layer(ContentManager content, Texture2D texture, float scrollRate, float YScrollRate)
        {
            Texture = texture;
            this.YScrollRate = YScrollRate;
            ScrollRate = scrollRate;
        }
        public void Draw(SpriteBatch spriteBatch, float cameraXPosition, float cameraYPosition)
        {
            int segWidth = Texture.Width;
            int segHeight = Texture.Height;
            float xCamPos = cameraXPosition * ScrollRate;
            // Keeps only the fractional tile position, so xCamPos falls in (-width, 0]. For
            // example, width 800, camera X 1000 and rate 0.5 give 500; the offset is 0 and xCamPos
            // is -500, so tiles draw at -500 and 300.
            int xOffset = (int)Math.Floor(xCamPos / segWidth);
            xCamPos = ((xCamPos / segWidth) - xOffset) * -segWidth;
            float yCamPos = cameraYPosition * -YScrollRate;
            int yOffset = (int)Math.Floor(yCamPos / segHeight);
            int height = spriteBatch.GraphicsDevice.Viewport.Height - 450;
            // Subtracting one shifts the layer up by a full step. The step is the viewport height
            // minus 450, not the texture height, so for a 720-pixel viewport the vertical step is
            // 270.
            yCamPos = ((yCamPos / segHeight) - (yOffset + 1)) * (height);


            spriteBatch.Draw(Texture, new Vector2(xCamPos, yCamPos), Color.White);
            spriteBatch.Draw(Texture, new Vector2(xCamPos + segWidth, yCamPos), Color.White);
            spriteBatch.Draw(Texture, new Vector2(xCamPos, yCamPos + segHeight), Color.White);
            spriteBatch.Draw(Texture, new Vector2(xCamPos + segWidth, yCamPos + segHeight), Color.White);
        }
    }
}
