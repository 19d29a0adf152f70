// Stand-in for Microsoft.Xna.Framework.Net (XNA networking): only the namespace is used.
namespace Microsoft.Xna.Framework.Net
{
    internal static class NetNamespace { }
}
