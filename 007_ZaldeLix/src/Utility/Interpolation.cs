/*
 * Lists easing curves by family, each with in, out and in-out forms apart from Linear and
 * Logistic, and ends with alias names. Each alias shares its target's value, so a switch cannot
 * list both names. ToString on a shared value need not return the name that was written.
 */
namespace ZaldeLix.Utility
{
    /// <summary>
    /// Easing curves that Interpolate.Get maps a progress value through.
    /// </summary>
    public enum Interpolation
    {
        /// <summary>
        /// Values count up from 0 in declaration order, so inserting a member changes the value of
        /// every later one.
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

        // Shorter names some callers use for the curves above.
        EaseInOut = SineEaseInOut,
        /// <summary>
        /// Example: EaseOut == SineEaseOut is true, because both hold the same underlying number.
        /// </summary>
        EaseOut = SineEaseOut,
        EaseInBack = BackEaseIn,
        FastSlow = QuadraticEaseOut,
        ExponentialIn = ExpoEaseIn
    }
}
