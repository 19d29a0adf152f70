/*
 * Small helpers for vectors: 2D rotation, largest component, swizzles that reorder or drop
 * components, per-axis replacement and addition, and component-wise reciprocal and division.
 * Vectors are structs passed by value, so each method returns a new vector and leaves its argument
 * untouched.
 */
using System.Linq;
using UnityEngine;

public static class VectorExtensions
{
    /// <summary>
    /// Counterclockwise for positive degrees in a y-up frame: (1, 0) rotated by 90 gives about (0,
    /// 1).
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
     
        float tx = v.x;
        float ty = v.y;
        // tx and ty keep the original components, since v.x is overwritten before v.y is computed.
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }

    public static float Largest(this Vector3 vector)
    {
        // Starts from x and compares y and z, so (−1, −5, −3) gives −1.
        var result = vector[0];
        for (var i = 1; i < 3; i++)
        {
            result = Mathf.Max(result, vector[i]);
        }

        return result;
    }
    
    /// <summary>
    /// Swizzle names list source components in output order, e.g. (1, 2, 3).zxy() gives (3, 1, 2);
    /// xy on a Vector2 and xyz return the input as is.
    /// </summary>
    public static Vector2 xy(this Vector2 vector)
    {
        return vector;
    }

    public static Vector2 yx(this Vector2 vector)
    {
        return new Vector2(vector.y, vector.x);
    }

    /// <summary>
    /// Replace variants copy the vector with one axis set to the given value.
    /// </summary>
    public static Vector2 ReplaceX(this Vector2 vector, float x)
    {
        return new Vector2(x, vector.y);
    }

    public static Vector2 ReplaceY(this Vector2 vector, float y)
    {
        return new Vector2(vector.x, y);
    }
    
    public static Vector2 xy(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }

    public static Vector2 yx(this Vector3 vector)
    {
        return new Vector2(vector.y, vector.x);
    }

    public static Vector2 xz(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.z);
    }

    public static Vector2 zx(this Vector3 vector)
    {
        return new Vector2(vector.z, vector.x);
    }

    public static Vector2 yz(this Vector3 vector)
    {
        return new Vector2(vector.y, vector.z);
    }

    public static Vector2 zy(this Vector3 vector)
    {
        return new Vector2(vector.z, vector.y);
    }

    public static Vector3 xyz(this Vector3 vector)
    {
        return vector;
    }

    public static Vector3 xzy(this Vector3 vector)
    {
        return new Vector3(vector.x, vector.z, vector.y);
    }

    public static Vector3 yxz(this Vector3 vector)
    {
        return new Vector3(vector.y, vector.x, vector.z);
    }

    public static Vector3 yzx(this Vector3 vector)
    {
        return new Vector3(vector.y, vector.z, vector.x);
    }

    public static Vector3 zxy(this Vector3 vector)
    {
        return new Vector3(vector.z, vector.x, vector.y);
    }

    public static Vector3 zyx(this Vector3 vector)
    {
        return new Vector3(vector.z, vector.y, vector.x);
    }

    public static Vector3 ReplaceX(this Vector3 vector, float x)
    {
        return new Vector3(x, vector.y, vector.z);
    }

    public static Vector3 ReplaceY(this Vector3 vector, float y)
    {
        return new Vector3(vector.x, y, vector.z);
    }

    public static Vector3 ReplaceZ(this Vector3 vector, float z)
    {
        return new Vector3(vector.x, vector.y, z);
    }

    /// <summary>
    /// Add variants shift one axis by the given amount, e.g. (1, 2, 3).AddY(5) gives (1, 7, 3).
    /// </summary>
    public static Vector3 AddX(this Vector3 vector, float x)
    {
        return new Vector3(vector.x + x, vector.y, vector.z);
    }

    public static Vector3 AddY(this Vector3 vector, float y)
    {
        return new Vector3(vector.x, vector.y + y, vector.z);
    }

    public static Vector3 AddZ(this Vector3 vector, float z)
    {
        return new Vector3(vector.x, vector.y, vector.z + z);
    }

    public static Vector3 Inverse(this Vector3 vector)
    {
        // A zero component gives infinity by float division, e.g. (2, 0, 4) gives (0.5, +∞, 0.25).
        return new Vector3(1 / vector.x, 1 / vector.y, 1 / vector.z);
    }

    public static Vector3 InverseScale(this Vector3 vector, Vector3 scale)
    {
        // Divides component-wise by scale: (6, 4, 2) with scale (2, 4, 8) gives (3, 1, 0.25).
        return Vector3.Scale(vector, scale.Inverse());
    }
}
