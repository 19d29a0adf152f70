/*
 * Interpolates, smooths and measures rectangles by converting them to Vector4 with UnityConvert,
 * working on all four components together, and converting back.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class RectUtility
	{
        //Not using Rect.zero, since that has caused some headaches in the past.
        public static readonly Rect ZERO = new Rect(0, 0, 0, 0);

        public static Rect Lerp(Rect a, Rect b, float t)
        {
            // LerpUnclamped lets t outside 0 to 1 extrapolate past a or b instead of stopping at
            // them.
            return UnityConvert.ToRect(Vector4.LerpUnclamped(UnityConvert.ToVector4(a), UnityConvert.ToVector4(b), t));
        }

        public static Rect SmoothDamp(Rect current, Rect target, ref Vector4 currentVelocity, float smoothTime, float maxSpeed, Clock updateMode)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, updateMode.GetDeltaTime());
        }
        public static Rect SmoothDamp(Rect current, Rect target, ref Vector4 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            return UnityConvert.ToRect(Vector4Utility.SmoothDamp(UnityConvert.ToVector4(current), UnityConvert.ToVector4(target), ref currentVelocity, smoothTime, maxSpeed, deltaTime));
        }

        public static float Distance(Rect a, Rect b)
        {
            // The distance is the Euclidean length over all four converted components at once.
            return Vector4.Distance(UnityConvert.ToVector4(a), UnityConvert.ToVector4(b));
        }
    } 
}
