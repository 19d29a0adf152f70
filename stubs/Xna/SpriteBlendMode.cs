// Stand-in for XNA 3.1's SpriteBlendMode, SaveStateMode and SpriteBatch.Begin overloads, handed on to MonoGame's Begin.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public enum SaveStateMode { None, SaveState }

    public static class SpriteBatchXna31Extensions
    {
        static BlendState ToBlendState(SpriteBlendMode mode)
        {
            switch (mode)
            {
                case SpriteBlendMode.Additive: return BlendState.Additive;
                case SpriteBlendMode.None: return BlendState.Opaque;
                default: return BlendState.NonPremultiplied; // XNA 3.1 alpha blending was not premultiplied
            }
        }

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, ToBlendState(blendMode));
        }

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            // stateMode is ignored here; in XNA 3.1, SaveStateMode.SaveState made End restore the
            // device state that Begin changed.
            spriteBatch.Begin(sortMode, ToBlendState(blendMode), null, null, null, null, transformMatrix);
        }
    }
}
