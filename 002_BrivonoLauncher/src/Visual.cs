/*
 * Wraps displayable media: either a texture, or a video player together with its texture. The
 * Texture2D constructor keeps a mipmapped copy and destroys the texture it was given, so callers
 * must not use that texture afterwards.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Brivono.Launcher
{
    internal class Visual : System.IDisposable
    {
        public Texture Texture { get; private set; }
        public VideoPlayer Video { get; private set; }
        
        /// <summary>
        /// A video counts as content only once its player has produced a texture.
        /// </summary>
        public bool HasContent => Texture != null || (Video != null && Video.texture != null);

        public void Play(bool state)
        {
            if (Video == null) return;
            if (state)
                Video.Play();
            else
                Video.Pause();
        }

        public Visual(VideoPlayer video, Texture texture)
        {
            Video = video;
            Texture = texture;
        }

        public Visual(Texture2D texture)
        {
            var textureCopy = new Texture2D(texture.width, texture.height);
            textureCopy.SetPixels(texture.GetPixels());
            textureCopy.Apply(true);
            textureCopy.mipMapBias = -0.50f; //sharpen mip maps
            Texture = textureCopy;
            Object.Destroy(texture);
        }
        
        public void Dispose()
        {
            // Only the video player is destroyed; the Texture reference stays set.
            Object.Destroy(Video);
            Video = null;
        }
    }
}
