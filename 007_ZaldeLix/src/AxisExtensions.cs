/*
 * Maps an Axis value to a direction vector and to a Unity Space, with two boolean helpers built on
 * GetSpace. The local and world forms of an axis share one vector, so a caller that needs to
 * transform the vector asks GetSpace separately.
 */
using UnityEngine;
using ZaldeLix.Utility;

namespace ZaldeLix
{
    public static class AxisExtensions
    {
        public static Vector3 GetVector(this Axis axis)
        {
            // Each local/world pair falls through to one shared vector from Vector3Utility. Any
            // value outside the six listed cases yields the zero vector.
            switch (axis)
            {
                case Axis.LocalXAxis:
                case Axis.WorldXAxis:
                    return Vector3Utility.right;
                case Axis.LocalYAxis:
                case Axis.WorldYAxis:
                    return Vector3Utility.up;
                case Axis.LocalZAxis:
                case Axis.WorldZAxis:
                    return Vector3Utility.forward;
            }
            return Vector3Utility.zero;
        }

        public static bool IsSelfSpace(this Axis axis)
        {
            return GetSpace(axis) == Space.Self;
        }

        public static bool IsWorldSpace(this Axis axis)
        {
            return GetSpace(axis) == Space.World;
        }

        public static Space GetSpace(this Axis axis)
        {
            switch (axis)
            {
                case Axis.LocalXAxis:
                case Axis.LocalYAxis:
                case Axis.LocalZAxis:
                    return Space.Self;
                case Axis.WorldXAxis:
                case Axis.WorldYAxis:
                case Axis.WorldZAxis:
                    return Space.World;
            }
            // This value matches no Space member, so for an unlisted axis both IsSelfSpace and
            // IsWorldSpace return false.
            return (Space)(-1);
        }
    }
}
