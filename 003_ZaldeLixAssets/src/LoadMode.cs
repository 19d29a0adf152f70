/*
 * Two load modes: blocking the caller, or running asynchronously.
 */
namespace ZaldeLix.Assets
{
    public enum LoadMode
    {
        Blocking,
        Async
    }
}
