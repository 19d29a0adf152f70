/*
 * Exposes a fixed set of scalar constants and float and int functions, each tagged with an
 * EnvironmentMember attribute that carries a path of the form Math/Scalar/Name and a description
 * string. Every method passes its arguments straight to UnityEngine.Mathf and returns the result,
 * so behaviour on NaN, infinity or out-of-range input is whatever Mathf does. Abs, Clamp, Log, Max
 * and Min each have overloads that register the same path with different parameter types. Ceil,
 * Floor and Round call Mathf's int-returning variants and widen the int back to the declared float
 * return type. The class holds no state apart from the Epsilon field.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ZaldeLix.PlayScript.Libraries
{
    public static class Math
    {
        [EnvironmentMember("Math/Scalar/PI",
            "Ratio of a circle's circumference to its diameter")]
        public const float PI = (float)System.Math.PI;

        [EnvironmentMember("Math/Scalar/Infinity",
            "A positive infinity constant (floating point math only)")]
        public const float Infinity = float.PositiveInfinity;

        [EnvironmentMember("Math/Scalar/NegativeInfinity",
            "A negative infinity constant (floating point math only)")]
        public const float NegativeInfinity = float.NegativeInfinity;

        [EnvironmentMember("Math/Scalar/Deg2Rad", "A degrees to radians conversion constant")]
        public const float Deg2Rad = (float)(System.Math.PI / 180.0);

        [EnvironmentMember("Math/Scalar/Rad2Deg", "A radians to degrees conversion constant")]
        public const float Rad2Deg = (float)(180.0 / System.Math.PI);

        [EnvironmentMember("Math/Scalar/Abs", "Absolute value of f (always positive)")]
        public static float Abs(float value)
        {
            return Mathf.Abs(value);
        }

        [EnvironmentMember("Math/Scalar/Abs", "Absolute value of f (always positive)")]
        public static float Abs(int value)
        {
            // Mathf.Abs(int) returns an int, which is widened to float here, so Abs(-3) yields 3f;
            // ints larger in magnitude than 2^24 may not convert exactly.
            return Mathf.Abs(value);
        }

        [EnvironmentMember("Math/Scalar/Acos", "Returns the arc-cosine of f - the angle in radians whose cosine is f")]
        public static float Acos(float value)
        {
            // Input outside -1..1 has no arc-cosine and yields NaN.
            return Mathf.Acos(value);
        }

        [EnvironmentMember("Math/Scalar/Approximately", "Compares two floating point values and returns true if they are similar")]
        public static bool Approximately(float a, float b)
        {
            return Mathf.Approximately(a, b);
        }

        [EnvironmentMember("Math/Scalar/Asin", "Returns the arc-sine of f - the angle in radians whose sine is f")]
        public static float Asin(float f)
        {
            return Mathf.Asin(f);
        }

        [EnvironmentMember("Math/Scalar/Atan", "Returns the arc-tangent of f - the angle in radians whose tangent is f")]
        public static float Atan(float f)
        {
            return Mathf.Atan(f);
        }

        [EnvironmentMember("Math/Scalar/Atan2", "Returns the angle in radians whose Tan is y/x")]
        public static float Atan2(float y, float x)
        {
            // y comes first, and the result spans -π..π by quadrant; Atan2(1, -1) is 3π/4, about
            // 2.356, whereas Atan(-1) alone gives -π/4.
            return Mathf.Atan2(y, x);
        }

        [EnvironmentMember("Math/Scalar/Ceil", "Returns the smallest integer greater to or equal to f")]
        public static float Ceil(float f)
        {
            // CeilToInt returns an int that is widened to the float return, so Ceil(2.1) is 3 and
            // Ceil(-2.1) is -2.
            return Mathf.CeilToInt(f);
        }

        [EnvironmentMember("Math/Scalar/Clamp", "Clamps a value between a minimum float and maximum float value")]
        public static float Clamp(float value, float min, float max)
        {
            return Mathf.Clamp(value, min, max);
        }

        [EnvironmentMember("Math/Scalar/Clamp", "Clamps value between min and max and returns int")]
        public static int Clamp(int value, int min, int max)
        {
            return Mathf.Clamp(value, min, max);
        }

        [EnvironmentMember("Math/Scalar/Clamp01", "Clamps value between 0 and 1 and returns value")]
        public static float Clamp01(float value)
        {
            return Mathf.Clamp01(value);
        }

        [EnvironmentMember("Math/Scalar/ClosestPowerOfTwo", "Returns the closest power of two number")]
        public static int ClosestPowerOfTwo(int value)
        {
            // Rounds to the nearer power of two in either direction: ClosestPowerOfTwo(19) is 16
            // and ClosestPowerOfTwo(7) is 8.
            return Mathf.ClosestPowerOfTwo(value);
        }

        [EnvironmentMember("Math/Scalar/Cos", "Returns the cosine of angle f")]
        public static float Cos(float f)
        {
            return Mathf.Cos(f);
        }

        [EnvironmentMember("Math/Scalar/DeltaAngle", "Calculates the shortest difference between two given angles")]
        public static float DeltaAngle(float current, float target)
        {
            // Angles are in degrees and the result lies in -180..180, so DeltaAngle(350, 10) is
            // 20, not -340.
            return Mathf.DeltaAngle(current, target);
        }

        [EnvironmentMember("Math/Scalar/Exp", "Returns e raised to the specified power")]
        public static float Exp(float power)
        {
            return Mathf.Exp(power);
        }

        [EnvironmentMember("Math/Scalar/Floor", "Returns the largest integer smaller to or equal to f")]
        public static float Floor(float f)
        {
            // Rounds toward negative infinity and widens the int to float, so Floor(-1.5) is -2.
            return Mathf.FloorToInt(f);
        }

        [EnvironmentMember("Math/Scalar/Gamma", "Returns gamma corrected value")]
        public static float Gamma(float value, float absmax, float gamma)
        {
            return Mathf.Gamma(value, absmax, gamma);
        }

        [EnvironmentMember("Math/Scalar/GammaToLinearSpace", "Converts a value in gamma color space to linear space")]
        public static float GammaToLinearSpace(float value)
        {
            return Mathf.GammaToLinearSpace(value);
        }

        [EnvironmentMember("Math/Scalar/InverseLerp", "Calculates the ratio between A and B of spot between them")]
        public static float InverseLerp(float a, float b, float value)
        {
            // InverseLerp(10, 20, 15) is 0.5; the result is clamped to 0..1 and is 0 when a equals
            // b.
            return Mathf.InverseLerp(a, b, value);
        }

        [EnvironmentMember("Math/Scalar/IsPowerOfTwo", "Returns true if value is power of two")]
        public static bool IsPowerOfTwo(int value)
        {
            return Mathf.IsPowerOfTwo(value);
        }

        [EnvironmentMember("Math/Scalar/Lerp", "Linearly interpolates between a and b by t")]
        public static float Lerp(float a, float b, float t)
        {
            // t is clamped to 0..1, so Lerp(0, 10, 1.5) is 10, whereas LerpUnclamped with the same
            // arguments gives 15.
            return Mathf.Lerp(a, b, t);
        }

        [EnvironmentMember("Math/Scalar/LerpAngle", "Same as Lerp but makes sure the values interpolate correctly when they wrap")]
        public static float LerpAngle(float a, float b, float t)
        {
            // Works in degrees across the wrap: LerpAngle(350, 10, 0.5) travels the 20 degree gap
            // and gives 360 rather than 180.
            return Mathf.LerpAngle(a, b, t);
        }

        [EnvironmentMember("Math/Scalar/LerpUnclamped", "Same as Lerp but t is not clamped")]
        public static float LerpUnclamped(float a, float b, float t)
        {
            return Mathf.LerpUnclamped(a, b, t);
        }

        [EnvironmentMember("Math/Scalar/LinearToGammaSpace", "Converts a value in linear color space to gamma space")]
        public static float LinearToGammaSpace(float value)
        {
            return Mathf.LinearToGammaSpace(value);
        }

        [EnvironmentMember("Math/Scalar/Log", "Returns logarithm of a with base p")]
        public static float Log(float f, float p)
        {
            // The second argument is the base, so Log(8, 2) is 3.
            return Mathf.Log(f, p);
        }

        [EnvironmentMember("Math/Scalar/Log", "Returns the natural (base e) logarithm of a")]
        public static float Log(float f)
        {
            return Mathf.Log(f);
        }

        [EnvironmentMember("Math/Scalar/Log10", "Returns base 10 logarithm of f")]
        public static float Log10(float f)
        {
            return Mathf.Log10(f);
        }

        [EnvironmentMember("Math/Scalar/Max", "Returns the largest of two or more values")]
        public static int Max(int a, int b)
        {
            return Mathf.Max(a, b);
        }

        [EnvironmentMember("Math/Scalar/Max", "Returns the largest of two or more floating point values")]
        public static float Max(float a, float b)
        {
            return Mathf.Max(a, b);
        }

        [EnvironmentMember("Math/Scalar/Min", "Returns the smallest of two or more values (int)")]
        public static int Min(int a, int b)
        {
            return Mathf.Min(a, b);
        }

        [EnvironmentMember("Math/Scalar/Min", "Returns the smallest of two or more values")]
        public static float Min(float a, float b)
        {
            return Mathf.Min(a, b);
        }

        [EnvironmentMember("Math/Scalar/MoveTowards", "Moves a value current towards target")]
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            // Steps by at most maxDelta without overshooting: MoveTowards(0, 10, 3) is 3 and
            // MoveTowards(9, 10, 3) is 10.
            return Mathf.MoveTowards(current, target, maxDelta);
        }

        [EnvironmentMember("Math/Scalar/MoveTowardsAngle", "Same as MoveTowards but makes sure the values interpolate correctly when they wrap")]
        public static float MoveTowardsAngle(float current, float target, float maxDelta)
        {
            return Mathf.MoveTowardsAngle(current, target, maxDelta);
        }

        [EnvironmentMember("Math/Scalar/NextPowerOfTwo", "Returns the next power of two number")]
        public static int NextPowerOfTwo(int value)
        {
            // A value that is already a power of two is returned as is, so NextPowerOfTwo(7) and
            // NextPowerOfTwo(8) both give 8.
            return Mathf.NextPowerOfTwo(value);
        }

        [EnvironmentMember("Math/Scalar/PerlinNoise", "Generates 2D Perlin noise")]
        public static float PerlinNoise(float x, float y)
        {
            return Mathf.PerlinNoise(x, y);
        }

        [EnvironmentMember("Math/Scalar/PingPong", "PingPongs the value t, so that it is never larger than length and never smaller than 0")]
        public static float PingPong(float t, float length)
        {
            // t rises to length and then falls back, so PingPong(4, 3) is 2.
            return Mathf.PingPong(t, length);
        }

        [EnvironmentMember("Math/Scalar/Pow", "Returns f raised to power p")]
        public static float Pow(float f, float p)
        {
            return Mathf.Pow(f, p);
        }

        [EnvironmentMember("Math/Scalar/Repeat", "Loops the value t")]
        public static float Repeat(float t, float length)
        {
            // The wrap uses floor, so Repeat(7, 3) is 1 and Repeat(-1, 3) is 2.
            return Mathf.Repeat(t, length);
        }

        [EnvironmentMember("Math/Scalar/Round", "Returns f rounded to the nearest integer")]
        public static float Round(float f)
        {
            // RoundToInt rounds halves to the even integer, so Round(2.5) is 2 and Round(3.5) is
            // 4; the int is then widened to float.
            return Mathf.RoundToInt(f);
        }

        [EnvironmentMember("Math/Scalar/Sign", "Returns the sign of f")]
        public static float Sign(float f)
        {
            // Returns 1 for zero as well as for positive values, and -1 only for negatives.
            return Mathf.Sign(f);
        }

        [EnvironmentMember("Math/Scalar/Sin", "Returns the sine of angle f")]
        public static float Sin(float f)
        {
            return Mathf.Sin(f);
        }

        [EnvironmentMember("Math/Scalar/SmoothStep", "Interpolates between min and max with smoothing at the limits")]
        public static float SmoothStep(float from, float to, float t)
        {
            // t is clamped to 0..1 and eased so the rate of change is zero at both ends; at t =
            // 0.5 the result is midway between from and to.
            return Mathf.SmoothStep(from, to, t);
        }

        [EnvironmentMember("Math/Scalar/Sqrt", "Returns ")]
        public static float Sqrt(float f)
        {
            return Mathf.Sqrt(f);
        }

        [EnvironmentMember("Math/Scalar/Tan", "Returns the tangent of angle f")]
        public static float Tan(float f)
        {
            return Mathf.Tan(f);
        }

        [EnvironmentMember("Math/Scalar/Epsilon", "A small value you can use to check for floating point overflow")]
        public static float Epsilon = Mathf.Epsilon;
    }
}
