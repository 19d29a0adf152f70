/*
 * Moves a Vector2 toward a target either with Unity's SmoothDamp or at a constant speed, and adds
 * small vector helpers. The Clock overloads take their step from updateMode.GetDeltaTime() and
 * forward to the float overloads. SmoothDamp passes smoothTime through MathUtility.Safe and falls
 * back to MoveTowards when it is zero or negative.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class Vector2Utility
    {
        public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, Clock updateMode)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, updateMode.GetDeltaTime());
        }


        public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = MathUtility.Safe(smoothTime);
            // With a smoothTime of zero or below, the value instead moves at maxSpeed per second
            // toward target; e.g. maxSpeed 2 and deltaTime 0.5 step at most 1 unit.
            if (smoothTime > 0f)
            {
                return Vector2.SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
            }
            else
            {
                return MoveTowards(current, target, maxSpeed, deltaTime);
            }
        }


        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float speed, Clock updateMode)
        {
            return MoveTowards(current, target, speed, updateMode.GetDeltaTime());
        }


        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float speed, float deltaTime)
        {
            return Vector2.MoveTowards(current, target, speed * deltaTime);
        }

        public static Vector2 InverseScale(Vector2 a, Vector2 b)
        {
            // Divides a by b per component, and a zero component of b becomes infinity through
            // MathUtility.Inverse; e.g. a = (4, 6) and b = (2, 0) give (2, infinity).
            return Vector2.Scale(a, Inverse(b));
        }

        public static Vector2 Inverse(Vector2 a)
        {
            return new Vector2(MathUtility.Inverse(a.x), MathUtility.Inverse(a.y));
        }

        /// <summary>
        /// Copies of the Vector2 constants, readable through this class.
        /// </summary>
        public static readonly Vector2 down = Vector2.down;
        public static readonly Vector2 left = Vector2.left;
        public static readonly Vector2 one = Vector2.one;
        public static readonly Vector2 right = Vector2.right;
        public static readonly Vector2 up = Vector2.up;
        public static readonly Vector2 zero = Vector2.zero;

        public static float SquaredDistance(Vector2 a, Vector2 b)
        {
            return (b - a).sqrMagnitude;
        }

        /// <summary>
        /// Convert a unit vector in a square space into the corresponding 
        /// point in a circle space. (assumes radius of 1)
        /// </summary>
        public static Vector2 ConvertSquareToCircle(Vector2 input)
        {
            // Each axis is shrunk by the other axis: the square corner (1, 1) becomes about
            // (0.707, 0.707), length 1, while (1, 0) stays (1, 0).
            float x = input.x * Mathf.Sqrt((1 - ((0.5f) * (input.y * input.y))));
            float y = input.y * Mathf.Sqrt((1 - ((0.5f) * (input.x * input.x))));
            return new Vector2(x, y);
        }
    }
}
