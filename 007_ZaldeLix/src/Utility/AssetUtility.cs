/*
 * Turns a path into an absolute one with forward slashes; a relative path is resolved against the
 * process's current directory.
 */
using System.IO;

namespace ZaldeLix.Utility
{
    public static class AssetUtility
    {
        public static string AssetPathToFullPath(string assetPath)
        {
            return FixPathSeparator(Path.GetFullPath(assetPath));
        }

        public static string FixPathSeparator(string path)
        {
            return path.Replace('\\', '/');
        }
    }
}
