// Stand-in for Microsoft.Xna.Framework.Storage (XNA 3.1 StorageContainer): TitleLocation is the folder the game runs from.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public static class StorageContainer
    {
        public static string TitleLocation { get { return AppContext.BaseDirectory; } }
    }
}
