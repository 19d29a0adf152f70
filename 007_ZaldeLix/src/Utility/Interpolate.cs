/*
 * Reshapes a progress value t with one of the easing curves named by Interpolation, then blends
 * float, Vector2, Vector3 or Quaternion endpoints by the reshaped value. Every typed Get first
 * calls the float Get(t, interpolation, range). That method clamps t to [0, 1] under
 * Range.Clamped, which the overloads without a range use, dispatches on the enum, and returns the
 * eased value. The matching Lerp helper then blends the endpoints by that value. Each curve is a
 * stateless static function, and every InOut variant joins its EaseIn curve on the first half of t
 * to its EaseOut curve on the second half.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class Interpolate
    {
        /// <summary>
        /// Base of the power in the logistic curve, e rounded to float precision.
        /// </summary>
        private const float E = 2.7182817f;
        private const float HALF = 0.5f;
        private const float ONE = 1f;
        private const float TWO = 2f;
        /// <summary>
        /// Quarter turn in radians, so the sine curves cover a quarter wave as t runs over [0, 1].
        /// </summary>
        private const float HALF_PI = Mathf.PI * 0.5f;
        private const float TWO_PI = Mathf.PI * 2f;
        /// <summary>
        /// Logistic maps t in [0, 1] onto the sigmoid input range [-6, 6].
        /// </summary>
        private const float LOGISTIC_RANGE = 6f;
        private const float BACK_VALUE = 1.70158f;
        /// <summary>
        /// Period of the elastic sine measured in t: the sine argument is scaled by TWO_PI /
        /// ELASTIC_P, so one full oscillation spans 0.3 of progress.
        /// </summary>
        private const float ELASTIC_P = 0.3f;
        /// <summary>
        /// A quarter of ELASTIC_P, shifting the sine by a quarter wave so ElasticEaseOut gives 0 at
        /// t = 0 and ElasticEaseIn gives 1 at t = 1.
        /// </summary>
        private const float ELASTIC_S = 0.075f;
        /// <summary>
        /// Segment boundaries of BounceEaseOut in t, about 0.364, 0.727 and 0.909; the last segment
        /// runs on to 1.
        /// </summary>
        private const float BOUNCE_LIMIT_0 = 1f / 2.75f;
        private const float BOUNCE_LIMIT_1 = 2f / 2.75f;
        private const float BOUNCE_LIMIT_2 = 2.5f / 2.75f;
        private const float BOUNCE_PRIMARY = 7.5625f; // 2.75^2.
        /// <summary>
        /// Midpoints of the second to fourth bounce segments, where each parabola bottoms out.
        /// </summary>
        private const float BOUNCE_SECONDARY_1 = 1.5f / 2.75f;
        private const float BOUNCE_SECONDARY_2 = 2.25f / 2.75f;
        private const float BOUNCE_SECONDARY_3 = 2.625f / 2.75f;
        /// <summary>
        /// Lowest values of the second to fourth segments. Each parabola rises back to exactly 1 at
        /// both segment ends, so the dips are 0.25, 0.0625 and 0.015625 deep, each a quarter of the
        /// last.
        /// </summary>
        private const float BOUNCE_TERTIARY_1 = 0.75f;
        private const float BOUNCE_TERTIARY_2 = 0.9375f;
        private const float BOUNCE_TERTIARY_3 = 0.984375f;

        /// <summary>
        /// Clamped forces t into [0, 1] before easing; Any passes t through so the curves can
        /// extrapolate, e.g. QuadraticEaseIn(1.5) gives 2.25.
        /// </summary>
        public enum Range
        {
            Clamped = 0,
            Any = 1
        }

        #region Quaternion

        /// <summary>
        /// The eased value goes to Quaternion.Lerp, which clamps t to [0, 1], so overshooting
        /// curves such as Back or Elastic cannot carry a rotation past either endpoint.
        /// </summary>
        public static Quaternion Get(Quaternion from, Quaternion to, float t, Interpolation interpolation, Range range)
        {
            t = Get(t, interpolation, range);
            return Lerp(from, to, t);
        }

        public static Quaternion Get(Quaternion from, Quaternion to, float t, Interpolation interpolation)
        {
            t = Get(t, interpolation);
            return Lerp(from, to, t);
        }

        #endregion

        #region Vector3

        /// <summary>
        /// Unlike the quaternion path, the vector Lerp is unclamped: from (0, 0, 0) to (10, 0, 0)
        /// with an eased value of 1.1 gives (11, 0, 0).
        /// </summary>
        public static Vector3 Get(Vector3 from, Vector3 to, float t, Interpolation interpolation, Range range)
        {
            t = Get(t, interpolation, range);
            return Lerp(from, to, t);
        }

        public static Vector3 Get(Vector3 from, Vector3 to, float t, Interpolation interpolation)
        {
            t = Get(t, interpolation);
            return Lerp(from, to, t);
        }

        #endregion

        #region Vector2

        public static Vector2 Get(Vector2 from, Vector2 to, float t, Interpolation interpolation, Range range)
        {
            t = Get(t, interpolation, range);
            return Lerp(from, to, t);
        }

        public static Vector2 Get(Vector2 from, Vector2 to, float t, Interpolation interpolation)
        {
            t = Get(t, interpolation);
            return Lerp(from, to, t);
        }

        #endregion

        #region float

        public static float Get(float from, float to, float t, Interpolation interpolation, Range range)
        {
            t = Get(t, interpolation, range);
            return Lerp(from, to, t);
        }

        public static float Get(float from, float to, float t, Interpolation interpolation)
        {
            t = Get(t, interpolation);
            return Lerp(from, to, t);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float Get(float t, Interpolation interpolation)
        {
            return Get(t, interpolation, Range.Clamped);
        }

        /// <param name="t">[0, 1] if range is Clamped, otherwise any value.</param>
        public static float Get(float t, Interpolation interpolation, Range range)
        {
            // With Range.Any an out-of-range t reaches the curve unchanged; Logistic still pins it
            // to 0 or 1, while the polynomial curves extrapolate.
            if (range == Range.Clamped)
                t = Mathf.Clamp01(t);

            switch (interpolation)
            {
                case Interpolation.Linear:
                    return Linear(t);
                case Interpolation.Logistic:
                    return Logistic(t);
                case Interpolation.SineEaseIn:
                    return SineEaseIn(t);
                case Interpolation.SineEaseOut:
                    return SineEaseOut(t);
                case Interpolation.SineEaseInOut:
                    return SineEaseInOut(t);
                case Interpolation.QuadraticEaseIn:
                    return QuadraticEaseIn(t);
                case Interpolation.QuadraticEaseOut:
                    return QuadraticEaseOut(t);
                case Interpolation.QuadraticEaseInOut:
                    return QuadraticEaseInOut(t);
                case Interpolation.CubicEaseIn:
                    return CubicEaseIn(t);
                case Interpolation.CubicEaseOut:
                    return CubicEaseOut(t);
                case Interpolation.CubicEaseInOut:
                    return CubicEaseInOut(t);
                case Interpolation.QuarticEaseIn:
                    return QuarticEaseIn(t);
                case Interpolation.QuarticEaseOut:
                    return QuarticEaseOut(t);
                case Interpolation.QuarticEaseInOut:
                    return QuarticEaseInOut(t);
                case Interpolation.QuinticEaseIn:
                    return QuinticEaseIn(t);
                case Interpolation.QuinticEaseOut:
                    return QuinticEaseOut(t);
                case Interpolation.QuinticEaseInOut:
                    return QuinticEaseInOut(t);
                case Interpolation.ExpoEaseIn:
                    return ExpoEaseIn(t);
                case Interpolation.ExpoEaseOut:
                    return ExpoEaseOut(t);
                case Interpolation.ExpoEaseInOut:
                    return ExpoEaseInOut(t);
                case Interpolation.CircularEaseIn:
                    return CircularEaseIn(t);
                case Interpolation.CircularEaseOut:
                    return CircularEaseOut(t);
                case Interpolation.CircularEaseInOut:
                    return CircularEaseInOut(t);
                case Interpolation.BackEaseIn:
                    return BackEaseIn(t);
                case Interpolation.BackEaseOut:
                    return BackEaseOut(t);
                case Interpolation.BackEaseInOut:
                    return BackEaseInOut(t);
                case Interpolation.ElasticEaseIn:
                    return ElasticEaseIn(t);
                case Interpolation.ElasticEaseOut:
                    return ElasticEaseOut(t);
                case Interpolation.ElasticEaseInOut:
                    return ElasticEaseInOut(t);
                case Interpolation.BounceEaseIn:
                    return BounceEaseIn(t);
                case Interpolation.BounceEaseOut:
                    return BounceEaseOut(t);
                case Interpolation.BounceEaseInOut:
                    return BounceEaseInOut(t);
                default:
                    // Reached by an Interpolation value with no case here, such as an integer cast
                    // to the enum; it logs and eases linearly rather than throwing.
                    Debug.LogWarningFormat("Interpolation: {0} is unhandled. Defaulting to linear.", interpolation);
                    return Linear(t);
            }
        }

        #endregion

        #region Helpers

        public static float Lerp(float from, float to, float t)
        {
            // Unclamped: from 0 to 10 at t = 1.5 gives 15, and at t = -0.5 gives -5.
            return from + ((to - from) * t);
        }

        public static Quaternion Lerp(Quaternion from, Quaternion to, float t)
        {
            return Quaternion.Lerp(from, to, t);
        }

        public static Vector2 Lerp(Vector2 from, Vector2 to, float t)
        {
            // Componentwise form of the float Lerp, also unclamped, so overshoot in the eased t
            // carries through to the vector.
            return new Vector2(from.x + ((to.x - from.x) * t), from.y + ((to.y - from.y) * t));
        }

        public static Vector3 Lerp(Vector3 from, Vector3 to, float t)
        {
            return new Vector3(from.x + ((to.x - from.x) * t), from.y + ((to.y - from.y) * t), from.z + ((to.z - from.z) * t));
        }

        #endregion

        #region Linear

        public static float Linear(float t)
        {
            return t;
        }

        #endregion

        #region Logistic

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float Logistic(float t)
        {
            // Pins the ends to exactly 0 and 1, which also catches out-of-range t under Range.Any.
            // Just inside the ends the sigmoid gives about 0.0025 and 0.9975.
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            // Mathf.Lerp maps t onto [-6, 6]: t = 0.5 gives 0 and a sigmoid of 0.5, while t = 0.75
            // gives 3 and about 0.953.
            return NoRangeLogistic(Mathf.Lerp(-LOGISTIC_RANGE, LOGISTIC_RANGE, t));
        }

        /// <param name="t">[min, max]</param>
        /// <returns>[0, 1]</returns>
        private static float NoRangeLogistic(float t)
        {
            // Sigmoid 1 / (1 + e^-x) for any input x; x = 0 gives 0.5.
            return 1f / (1f + Mathf.Pow(E, -t));
        }

        #endregion

        #region Sine

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float SineEaseIn(float t)
        {
            // Example: t = 0.5 gives 1 - cos(π/4), about 0.293.
            return 1f - Mathf.Cos(t * HALF_PI);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float SineEaseOut(float t)
        {
            // Example: t = 0.5 gives sin(π/4), about 0.707.
            return Mathf.Sin(t * HALF_PI);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float SineEaseInOut(float t)
        {
            // Doubling t splits the range. For t in [0, 0.5] the ease-in runs on [0, 1] and is
            // scaled into [0, 0.5]; for t in (0.5, 1] the ease-out runs on t - 1 and is mapped
            // into [0.5, 1]. At t = 0.5 both halves give 0.5, so the joined curve is continuous,
            // and every other InOut function here follows this pattern.
            t *= 2f;

            if (t > 1f)
                return SineEaseOut(t - 1f) * HALF + HALF;
            else
                return SineEaseIn(t) * HALF;
        }

        #endregion

        #region Quadratic

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuadraticEaseIn(float t)
        {
            // Example: t = 0.5 gives 0.25.
            return t * t;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuadraticEaseOut(float t)
        {
            // Computes 1 - (1 - t)^2, the ease-in mirrored about both axes; t = 0.5 gives 0.75.
            float lhs = ONE;
            float rhs = (1f - t);
            t = rhs;

            return lhs - (rhs * t);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuadraticEaseInOut(float t)
        {
            // Example: t = 0.75 doubles to 1.5, so the out branch gives 0.75 * 0.5 + 0.5 = 0.875.
            t *= 2f;

            if (t > 1f)
                return QuadraticEaseOut(t - 1f) * HALF + HALF;
            else
                return QuadraticEaseIn(t) * HALF;
        }

        #endregion

        #region Cubic

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float CubicEaseIn(float t)
        {
            // Example: t = 0.5 gives 0.125.
            return t * t * t;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float CubicEaseOut(float t)
        {
            // Computes 1 - (1 - t)^3, the cube built from rhs times t times t once t holds rhs; t
            // = 0.5 gives 0.875.
            float lhs = ONE;
            float rhs = (1f - t);
            t = rhs;

            return lhs - (rhs * t * t);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float CubicEaseInOut(float t)
        {
            t *= 2f;

            if (t > 1f)
                return CubicEaseOut(t - 1f) * HALF + HALF;
            else
                return CubicEaseIn(t) * HALF;
        }

        #endregion

        #region Quartic

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuarticEaseIn(float t)
        {
            // Example: t = 0.5 gives 0.0625.
            return t * t * t * t;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuarticEaseOut(float t)
        {
            // Computes 1 - (1 - t)^4; t = 0.5 gives 0.9375.
            float lhs = ONE;
            float rhs = (1f - t);
            t = rhs;

            return lhs - (rhs * t * t * t);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuarticEaseInOut(float t)
        {
            t *= 2f;

            if (t > 1f)
                return QuarticEaseOut(t - 1f) * HALF + HALF;
            else
                return QuarticEaseIn(t) * HALF;
        }

        #endregion

        #region Quintic

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuinticEaseIn(float t)
        {
            // Example: t = 0.5 gives 0.03125.
            return t * t * t * t * t;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuinticEaseOut(float t)
        {
            // Computes 1 - (1 - t)^5; t = 0.5 gives 0.96875.
            float lhs = ONE;
            float rhs = (1f - t);
            t = rhs;

            return lhs - (rhs * t * t * t * t);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float QuinticEaseInOut(float t)
        {
            t *= 2f;

            if (t > 1f)
                return QuinticEaseOut(t - 1f) * HALF + HALF;
            else
                return QuinticEaseIn(t) * HALF;
        }

        #endregion

        #region Exponential

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float ExpoEaseIn(float t)
        {
            // The formula alone gives 2^-10, about 0.00098, at t = 0, so zero is special-cased to
            // start at exactly 0; t = 0.5 gives 2^-5 = 0.03125.
            if (t != 0)
                return Mathf.Pow(TWO, 10 * (t - ONE));
            else
                return 0;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float ExpoEaseOut(float t)
        {
            // Mirror case: at t = 1 the formula would give 1 - 2^-10, about 0.99902, so exactly 1
            // is returned instead.
            if (t != 1)
                return ONE - Mathf.Pow(TWO, -10 * t);
            else
                return 1;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float ExpoEaseInOut(float t)
        {
            // t += t doubles t, as the other InOut curves do with t *= 2.
            t += t;

            if (t > 1f)
                return ExpoEaseOut(t - 1f) * HALF + HALF;
            else
                return ExpoEaseIn(t) * HALF;
        }

        #endregion

        #region Circular

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float CircularEaseIn(float t)
        {
            // Computes 1 - sqrt(1 - t^2), a quarter circle; t = 0.5 gives about 0.134. The
            // argument of the root stays non-negative only for t in [-1, 1].
            return 1f - Mathf.Sqrt(1f - (t * t));
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float CircularEaseOut(float t)
        {
            float lhs = ONE;
            // Computes sqrt(1 - (t - 1)^2); t = 0.5 gives about 0.866.
            float rhs = t - ONE;
            t = rhs;

            return Mathf.Sqrt(lhs - (rhs * t));
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float CircularEaseInOut(float t)
        {
            t *= 2f;

            if (t > 1f)
                return CircularEaseOut(t - 1f) * HALF + HALF;
            else
                return CircularEaseIn(t) * HALF;
        }

        #endregion

        #region Back

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float BackEaseIn(float t)
        {
            // With s = BACK_VALUE this is t^2 * ((s + 1) t - s). It stays negative while t < s /
            // (s + 1), about 0.63, so the value first dips below 0 (t = 0.5 gives about -0.088)
            // before reaching 1 at t = 1.
            return t * t * ((BACK_VALUE + ONE) * t - BACK_VALUE);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float BackEaseOut(float t)
        {
            // With u = t - 1 the result is u^2 ((s + 1) u + s) + 1, the mirror of BackEaseIn,
            // which rises above 1 before settling; t = 0.5 gives about 1.088.
            float lhs = t - ONE;
            t = lhs;

            return lhs * t * ((BACK_VALUE + ONE) * t + BACK_VALUE) + ONE;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float BackEaseInOut(float t)
        {
            t *= 2f;

            if (t > 1f)
                return BackEaseOut(t - 1f) * HALF + HALF;
            else
                return BackEaseIn(t) * HALF;
        }

        #endregion

        #region Elastic

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float ElasticEaseIn(float t)
        {
            // At t = 1 the quarter-wave shift already puts the sine at -1, so the formula gives 1
            // up to float rounding; the check returns the exact value.
            if (t == 1)
                return 1;

            float a = TWO;
            float b = 10f;
            float c = t - 1f;
            t = c;

            // An amplitude of 2^(10(t - 1)) that grows toward 1 multiplies a sine of period
            // ELASTIC_P, so the output swings around 0 with growing size; t = 0.85 gives about
            // -0.354.
            return -Mathf.Pow(a, b * c) * Mathf.Sin((t - ELASTIC_S) * TWO_PI / ELASTIC_P);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float ElasticEaseOut(float t)
        {
            // Without this check t = 1 would give about 1.0005, because the decayed amplitude
            // 2^-10 still multiplies a sine of 0.5.
            if (t == 1)
                return 1;

            // A decaying amplitude 2^(-10t) swings around 1. At t = 0 the result is 0, and at t =
            // 0.15 the sine peaks for about 1.354, well above 1.
            return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - ELASTIC_S) * TWO_PI / ELASTIC_P) + 1f;
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float ElasticEaseInOut(float t)
        {
            t *= 2f;

            if (t > 1f)
                return ElasticEaseOut(t - 1f) * HALF + HALF;
            else
                return ElasticEaseIn(t) * HALF;
        }

        #endregion

        #region Bounce

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float BounceEaseIn(float t)
        {
            // Mirror of BounceEaseOut, so the small bounces come first and the large rise last; t
            // = 0 gives 1 - BounceEaseOut(1) = 0.
            return 1f - BounceEaseOut(1f - t);
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float BounceEaseOut(float t)
        {
            // First segment: a single parabola rising from 0 at t = 0 to exactly 1 at the first
            // boundary.
            if (t < BOUNCE_LIMIT_0)
            {
                return BOUNCE_PRIMARY * t * t;
            }
            else if (t < BOUNCE_LIMIT_1)
            {
                // Each later segment is the same parabola shifted to its midpoint and raised to
                // its minimum. At the midpoint t ≈ 0.5455 the result is 0.75, and at t = 1/2.75
                // the term 7.5625 * (0.5/2.75)^2 = 0.25 brings it back to 1.
                float a = BOUNCE_PRIMARY;
                float b = t - BOUNCE_SECONDARY_1;
                t = b;

                return a * b * t + BOUNCE_TERTIARY_1;
            }
            else if (t < BOUNCE_LIMIT_2)
            {
                float a = BOUNCE_PRIMARY;
                float b = t - BOUNCE_SECONDARY_2;
                t = b;

                return a * b * t + BOUNCE_TERTIARY_2;
            }
            else
            {
                // Example: t = 1 gives 7.5625 * (0.125/2.75)^2 + 0.984375 = 1, so the curve ends
                // at exactly 1.
                float a = BOUNCE_PRIMARY;
                float b = t - BOUNCE_SECONDARY_3;
                t = b;

                return a * b * t + BOUNCE_TERTIARY_3;
            }
        }

        /// <param name="t">[0, 1]</param>
        /// <returns>[0, 1]</returns>
        public static float BounceEaseInOut(float t)
        {
            t *= 2f;

            if (t > 1f)
                return BounceEaseOut(t - 1f) * HALF + HALF;
            else
                return BounceEaseIn(t) * HALF;
        }

        #endregion
    }
}
