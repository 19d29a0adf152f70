/*
 * Access flags and call-opcode choices used to describe members and emit their IL.
 */
namespace ZaldeLix.Reflection
{
    internal partial class MethodDefinition : ReflectionDefinition
    {
        #region Enums

        /// <summary>
        /// Values combine with OR, e.g. Protected | Internal = 3 is ProtectedInternal.
        /// </summary>
        public enum AccessLevel
        {
            Public = 0,
            Internal = 1,
            Protected = 2,
            Private = 4,
            ProtectedInternal = Protected | Internal,
            ProtectedPrivate = Protected | Private
        }

        public enum Call
        {
            /// <summary>
            /// <see cref="OpCodes.Call"/>
            /// </summary>
            Direct,

            /// <summary>
            /// <see cref="OpCodes.Callvirt"/>
            /// </summary>
            Virtual
        }
        #endregion
    }
}
