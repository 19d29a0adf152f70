using Microsoft.Xna.Framework.Graphics;

namespace Figment1.Sprites
{
    /// <summary>
    /// Strip of frames laid out side by side in one texture.
    /// </summary>
    class Animation
    {
        // All frames in the animation arranged horizontally.
        Texture2D texture;
        bool flip;

        // Duration of time to show each frame.
        float frameTime;

        // When the end of the animation is reached, should it
        // continue playing from the beginning?
        bool isLooping;

        bool isAttack;

        public Texture2D Texture
        {
            get { return texture; }
        }
        public bool Flip
        {
            get { return flip; }
        }

        public float FrameTime
        {
            get { return frameTime; }
        }

        public bool IsLooping
        {
            get { return isLooping; }
        }

        // Gets the duration of the animation.
        public float PlayLength
        {
            // Result in milliseconds, since FrameTime is in seconds.
            get { return FrameCount * FrameTime * 1000f; }
        }

        // Gets the number of frames in the animation.
        public int FrameCount
        {
            // Integer division, so any leftover width that does not fill a whole frame is dropped.
            get { return Texture.Width / FrameWidth; }
        }

        // Gets the width of a frame in the animation.
        public int FrameWidth
        {
            get
            {
                // Some textures are matched by their height to a fixed frame width. Any other
                // height is treated as square frames, width equal to height. A new strip with one
                // of these heights takes that width.
                if (Texture.Height == 467)
                {
                    return 290;
                }
                else if (Texture.Height == 128)
                    return 576;
                else if (Texture.Height == 50)
                    return 64;
                else if (Texture.Height == 87)
                    return 64;
                else if (Texture.Height == 634)
                    return 547;
                else if (Texture.Height == 98)
                    return 131;
                else
                    return Texture.Height;
            }
        }

        // Gets the height of a frame in the animation.


        public int FrameHeight
        {
            get { return Texture.Height; }
        }
        public bool IsAttack
        {
            get { return isAttack; }
        }

        public Animation(Texture2D texture, float frameTime, bool isLooping)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            // flip keeps its default of false.
            this.isLooping = isLooping;
            this.isAttack = false;
        }

        public Animation(Texture2D texture, float frameTime, bool isLooping, bool isAttack)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            this.isAttack = isAttack;
        }
        public Animation(Texture2D texture, float frameTime, bool isLooping, bool isAttack, bool flip)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            this.isAttack = isAttack;
            this.flip = flip;
        }
    }
}
