using System.Runtime.CompilerServices;

namespace Unsafe
{
    /// <summary>
    /// Casting struct.
    /// </summary>
    internal static class Caster
    {
        /// <summary>
        /// Casts the one struct type to the other.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="target">The struct to cast.</param>
        /// <returns>Casted struct.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe TResult CastUnsafe<TSource, TResult>(TSource target)
        {
            // The bytes of the local copy of target are read back as TResult with no value
            // conversion, and taking its address needs no pinning because unmanaged parameters
            // never move.
            return *(TResult*)(&target);
        }
    }
}
