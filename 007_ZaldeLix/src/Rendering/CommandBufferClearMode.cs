/*
 * Which buffers to clear: none, depth, color or both.
 */
namespace ZaldeLix.Rendering
{
    public enum CommandBufferClearMode
    {
        None,
        Depth,
        Color,
        DepthAndColor,
    }
}
