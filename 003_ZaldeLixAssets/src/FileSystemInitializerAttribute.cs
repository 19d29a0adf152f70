/*
 * Marker attribute with no members; it carries no data beyond its presence.
 */
using System;

namespace ZaldeLix.Assets
{
    public class FileSystemInitializerAttribute : Attribute
    {
    }
}
