/*
 * Anything exposing an IInterpolateeCollection of the values it interpolates.
 */
namespace ZaldeLix.Interpolation
{
    public interface IInterpolatable
    {
        IInterpolateeCollection Interpolatees { get; }
    }
}
