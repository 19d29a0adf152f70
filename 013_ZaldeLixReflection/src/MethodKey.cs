using System;

namespace ZaldeLix.Reflection
{
    /// <summary>
    /// Equality compares the precomputed hash and the name, so two keys whose types differ but
    /// whose hashes collide compare equal.
    /// </summary>
    public struct MethodKey
        : IEquatable<MethodKey>
    {
        public readonly string name;
        public readonly int    hashCode;

        public MethodKey(string methodName, Type declaringType, Type delegateType)
        {
            name     =  methodName;
            // Only the name's length, not its text, goes into the hash. Overflow wraps in the
            // default unchecked context.
            hashCode =  17 + methodName.Length;
            hashCode *= 92821 + declaringType.GetHashCode();
            hashCode *= 17 + delegateType.GetHashCode();
        }

        public bool Equals(MethodKey other)
        {
            return hashCode == other.hashCode && name.Equals(other.name);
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
