/*
 * Easing curves that remap a progress value, usually 0 to 1, into shaped progress, selected by an
 * Interpolation enum through the Get extension methods. Get clamps the input by default, and each
 * curve then computes its result directly. The InOut variants double t and join an In half, scaled
 * into 0 to 0.5, with an Out half shifted into 0.5 to 1. Only the input is clamped: back and
 * elastic curves can still return values below 0 or above 1.
 */
using System;
using UnityEngine;

namespace Brivono.Launcher {

  static class Interpolate
  {
    public static float Get(this Interpolation interpolation, float t)
    {
      return interpolation.Get(Range.Clamped, t);
    }

    public enum Range
    {
      Clamped,
      Any
    }

    public static float Get(this Interpolation interpolation, Range range, float t)
    {
      // Range.Any skips clamping so callers can extrapolate past the ends. There, curves such as
      // CircularEaseIn return NaN from a negative square root.
      if (range == Range.Clamped) {
        t = Mathf.Clamp01(t);
      }
      switch (interpolation) {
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
        // Unknown enum values log a warning and fall back to a straight line rather than throwing.
        Debug.LogWarningFormat("Interpolation: {0} is unhandled. Defaulting to linear.", interpolation);
        return Linear(t);
      }
    }
    public static float Linear(float t)
    {
      return t;
    }

    public static float Logistic(float t)
    {
      // The endpoints are pinned because the sigmoid over -6 to 6 only reaches about 0.0025 and
      // 0.9975.
      if (t <= 0f)
          return 0f;
      else if (t >= 1f)
          return 1f;

      // Spreads t over -6 to 6 so the S-curve is centred: t 0.5 maps to 0, giving 0.5.
      return NoRangeLogistic(Mathf.Lerp(-6f, 6f, t));
    }

    static float NoRangeLogistic(float t)
    {
      return 1f / (1f + Mathf.Pow(2.7182817f, -t));
    }

    public static float SineEaseIn(float t)
    {
      // At t 1 the cosine argument is a quarter turn, so cos is 0 and the result is 1.
      return -Mathf.Cos(t * 1.5707964f) + 1.0f;
    }

    public static float SineEaseOut(float t)
    {
      return Mathf.Sin(t * 1.5707964f);
    }

    public static float SineEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return SineEaseOut(t - 1) * 0.5f + 0.5f;

      return SineEaseIn(t) * 0.5f;
    }

    public static float QuadraticEaseIn(float t)
    {
      return t * t;
    }

    public static float QuadraticEaseOut(float t)
    {
      // The assignment inside the expression makes this 1 - (1 - t)², so t 0.5 gives 0.75. The
      // cubic, quartic and quintic versions follow the same pattern.
      return -(t = 1f - t) * t + 1f;
    }

    public static float QuadraticEaseInOut(float t)
    {
      // Example: t 0.75 doubles to 1.5, so the Out branch runs with 0.5, giving 0.75 × 0.5 + 0.5 =
      // 0.875.
      t = t * 2.0f;
      if (t > 1)
          return QuadraticEaseOut(t - 1) * 0.5f + 0.5f;

      return QuadraticEaseIn(t) * 0.5f;
    }

    public static float CubicEaseIn(float t)
    {
      return t * t * t;
    }

    public static float CubicEaseOut(float t)
    {
      return -(t = 1f - t) * t * t + 1f;
    }

    public static float CubicEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return CubicEaseOut(t - 1) * 0.5f + 0.5f;

      return CubicEaseIn(t) * 0.5f;
    }

    public static float QuarticEaseIn(float t)
    {
      return t * t * t * t;
    }

    public static float QuarticEaseOut(float t)
    {
      return -(t = 1f - t) * t * t * t + 1f;
    }

    public static float QuarticEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return QuarticEaseOut(t - 1) * 0.5f + 0.5f;

      return QuarticEaseIn(t) * 0.5f;
    }

    public static float QuinticEaseIn(float t)
    {
      return t * t * t * t * t;
    }

    public static float QuinticEaseOut(float t)
    {
      return -(t = 1f - t) * t * t * t * t + 1f;
    }

    public static float QuinticEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return QuinticEaseOut(t - 1) * 0.5f + 0.5f;

      return QuinticEaseIn(t) * 0.5f;
    }

    public static float ExpoEaseIn(float t)
    {
      // Zero is special-cased because 2^(10(t-1)) at t 0 is 2^-10, about 0.001, not 0.
      return (t != 0.0) ? Mathf.Pow(2.0f, 10.0f * (t - 1.0f)) : 0.0f;
    }

    public static float ExpoEaseOut(float t)
    {
      // Likewise, 1 - 2^(-10t) at t 1 is about 0.999, so 1 is returned exactly.
      return (t != 1.0) ? (-Mathf.Pow(2.0f, -10.0f * t) + 1.0f) : 1.0f;
    }

    public static float ExpoEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return ExpoEaseOut(t - 1) * 0.5f + 0.5f;

      return ExpoEaseIn(t) * 0.5f;
    }

    public static float CircularEaseIn(float t)
    {
      // Quarter-circle curve: t 0.5 gives 1 - √0.75 ≈ 0.134.
      return -Mathf.Sqrt(1.0f - t * t) + 1.0f;
    }

    public static float CircularEaseOut(float t)
    {
      return Mathf.Sqrt(-(t = t - 1.0f) * t + 1.0f);
    }

    public static float CircularEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return CircularEaseOut(t - 1) * 0.5f + 0.5f;

      return CircularEaseIn(t) * 0.5f;
    }

    public static float BackEaseIn(float t)
    {
      // Dips below zero before rising: t 0.5 gives 0.25 × (1.35079 - 1.70158) ≈ -0.088.
      return t * t * (2.70158f * t - 1.70158f);
    }

    public static float BackEaseOut(float t)
    {
      // Mirrors BackEaseIn and overshoots above 1: t 0.5 gives about 1.088.
      return (t = t - 1.0f) * t * (2.70158f * t + 1.70158f) + 1.0f;
    }

    public static float BackEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return BackEaseOut(t - 1) * 0.5f + 0.5f;

      return BackEaseIn(t) * 0.5f;
    }

    public static float ElasticEaseIn(float t)
    {
      if (t == 1)
          return 1;

      // t is shifted to t - 1 inside the call. The exponential envelope grows toward t 1, while
      // the sine advances a full turn every 0.3 of t.
      return -Mathf.Pow(2.0f, 10.0f * (t -= 1.0f)) * Mathf.Sin((t - 0.075f) * 6.2831855f / 0.3f);
    }

    public static float ElasticEaseOut(float t)
    {
      if (t == 1)
          return 1;

      // At t 0 the sine argument is a quarter turn backwards, so sin is -1 and the result is 0.
      // The envelope then decays and the oscillation settles on 1.
      return Mathf.Pow(2.0f, -10.0f * t) * Mathf.Sin((t - 0.075f) * 6.2831855f / 0.3f) + 1.0f;
    }

    public static float ElasticEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1)
          return ElasticEaseOut(t - 1) * 0.5f + 0.5f;

      return ElasticEaseIn(t) * 0.5f;
    }

    public static float BounceEaseIn(float t)
    {
      // Mirrors BounceEaseOut, so the bounces happen at the start instead of the end.
      return 1 - BounceEaseOut(1 - t);
    }

    public static float BounceEaseOut(float t)
    {
      // Four parabolic arcs with equal curvature. The first rises from 0 to 1 at t ≈ 0.364. Each
      // later arc starts and ends at 1 and dips only to 0.75, 0.9375 and 0.984375 in turn.
      if (t < 0.36363637f)
          return 7.5625f * t * t;
      if (t < 0.72727275f)
          return 7.5625f * (t -= 0.54545456f) * t + 0.75f;
      if (t < 0.90909094f)
          return 7.5625f * (t -= 0.8181818f) * t + 0.9375f;

      return 7.5625f * (t -= 0.95454544f) * t + 0.984375f;
    }

    public static float BounceEaseInOut(float t)
    {
      t = t * 2.0f;
      if (t > 1.0f)
          return BounceEaseOut(t - 1) * 0.5f + 0.5f;

      return BounceEaseIn(t) * 0.5f;
    }
  }
}
