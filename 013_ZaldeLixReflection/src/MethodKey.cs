using System;

namespace ZaldeLix.Reflection
{
    /// <summary>
    /// Equality compares the precomputed hash, the name and both types, so two keys whose types
    /// differ never compare equal, even when their hashes collide.
    /// </summary>
    public struct MethodKey
        : IEquatable<MethodKey>
    {
        public readonly string name;
        public readonly int    hashCode;
        private readonly Type  declaringType;
        private readonly Type  delegateType;

        public MethodKey(string methodName, Type declaringType, Type delegateType)
        {
            name     =  methodName;
            // Only the name's length, not its text, goes into the hash. Overflow wraps in the
            // default unchecked context.
            hashCode =  17 + methodName.Length;
            hashCode *= 92821 + declaringType.GetHashCode();
            hashCode *= 17 + delegateType.GetHashCode();
            this.declaringType = declaringType;
            this.delegateType  = delegateType;
        }

        public bool Equals(MethodKey other)
        {
            return hashCode == other.hashCode && name.Equals(other.name)
                && declaringType == other.declaringType && delegateType == other.delegateType;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override string ToString()
        {
            return $"{name} ({hashCode})";
        }
    }
}
