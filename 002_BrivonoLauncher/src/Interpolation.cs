/*
 * Declares the Interpolation enum, a flat list of named curve choices with no behaviour attached;
 * members are numbered from 0 in declaration order.
 */
using UnityEngine;

namespace Brivono.Launcher {
  enum Interpolation {
    /// <summary>
    /// Linear is member 0, so it is the value of any unset Interpolation field, and reordering
    /// members shifts every stored integer.
    /// </summary>
    Linear,
    Logistic,
    SineEaseIn,
    SineEaseOut,
    SineEaseInOut,
    QuadraticEaseIn,
    QuadraticEaseOut,
    QuadraticEaseInOut,
    CubicEaseIn,
    CubicEaseOut,
    CubicEaseInOut,
    QuarticEaseIn,
    QuarticEaseOut,
    QuarticEaseInOut,
    QuinticEaseIn,
    QuinticEaseOut,
    QuinticEaseInOut,
    ExpoEaseIn,
    ExpoEaseOut,
    ExpoEaseInOut,
    CircularEaseIn,
    CircularEaseOut,
    CircularEaseInOut,
    BackEaseIn,
    BackEaseOut,
    BackEaseInOut,
    ElasticEaseIn,
    ElasticEaseOut,
    ElasticEaseInOut,
    BounceEaseIn,
    BounceEaseOut,
    BounceEaseInOut,
  }
}
