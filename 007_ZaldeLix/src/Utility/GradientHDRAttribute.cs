/*
 * Inspector property attribute with no data of its own.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
    public class GradientHDRAttribute : PropertyAttribute
    {
        public GradientHDRAttribute() { }
    }
}
