using System;

namespace ZaldeLix.Reflection
{
    public static partial class Conversion
    {
        /// <summary>
        /// Marks a static one-parameter method of Conversion as a hand-written conversion from its
        /// parameter type to its return type.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        private sealed class ConversionMethod : Attribute
        {
        }
    }
}
