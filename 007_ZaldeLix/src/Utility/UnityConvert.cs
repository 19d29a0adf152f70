/*
 * Converts quaternions and rects to and from Vector4 component by component, so that each pair of
 * methods round-trips.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class UnityConvert
    {
        public static Quaternion ToQuaternion(Vector4 value)
        {
            return new Quaternion(value.x, value.y, value.z, value.w);
        }

        public static Vector4 ToVector4(this Quaternion value)
        {
            return new Vector4(value.x, value.y, value.z, value.w);
        }

        public static Rect ToRect(Vector4 value)
        {
            return new Rect(value.x, value.y, value.z, value.w);
        }

        public static Vector4 ToVector4(this Rect rect)
        {
            // The Vector4 holds (xMin, yMin, width, height), in the same order that ToRect passes
            // to the Rect constructor.
            return new Vector4(rect.xMin, rect.yMin, rect.width, rect.height);
        }
    }
}
