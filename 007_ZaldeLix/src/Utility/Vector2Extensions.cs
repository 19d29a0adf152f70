using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class Vector2Extensions
    {
        /// <summary>
        /// Returns a vector with the X and Y axis switched.
        /// </summary>
        public static Vector2 yx(this Vector2 vector)
        {
            return new Vector2(vector.y, vector.x);
        }

        /// <summary>
        /// Returns a vector identical to this vector besides a value added to the X axis.
        /// </summary>
        public static Vector2 AddX(this Vector2 vector, float value)
        {
            return new Vector2(vector.x + value, vector.y);
        }

        /// <summary>
        /// Returns a vector identical to this vector besides a value added to the Y axis.
        /// </summary>
        public static Vector2 AddY(this Vector2 vector, float value)
        {
            return new Vector2(vector.x, vector.y + value);
        }

        /// <summary>
        /// Creates a vector  identical to this vector besides replacing the X axis value.
        /// </summary>
        public static Vector2 ReplaceX(this Vector2 vector, float x)
        {
            return new Vector2(x, vector.y);
        }

        /// <summary>
        /// Creates a vector identical to this vector besides replacing the Y axis value.
        /// </summary>
        public static Vector2 ReplaceY(this Vector2 vector, float y)
        {
            return new Vector2(vector.x, y);
        }

        /// <summary>
        /// Returns the minimum component of the vector.
        /// </summary>
        public static float MinComponent(this Vector2 vector)
        {
            return Mathf.Min(vector.x, vector.y);
        }


        /// <summary>
        /// Returns the maximum component of the vector.
        /// </summary>
        public static float MaxComponent(this Vector2 vector)
        {
            return Mathf.Max(vector.x, vector.y);
        }

        /// <summary>
        /// Returns a random number between this vector's X and Y values.
        /// </summary>
        public static float RandomInbetween(this Vector2 vector)
        {
            return Random.Range(vector.x, vector.y);
        }
    }
}
