/*
 * Attribute that holds a VariableAccess value, set once in its constructor and read through
 * Access.
 */
using System;

namespace ZaldeLix.Utility
{
    public class VariableAccessAttribute : Attribute
    {
        public VariableAccess Access { get; private set; }

        public VariableAccessAttribute(VariableAccess access)
        {
            Access = access;
        }
    }
}
