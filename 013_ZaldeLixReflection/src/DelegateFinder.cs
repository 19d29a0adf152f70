/*
 * Binds precompiled public static methods marked with DelegateLinkerAttribute to delegates keyed
 * by MethodKey. The constructor only defines a deferred query over the given assemblies, so each
 * enumeration of GetDelegates rescans them. Each attribute on a method yields its own key/delegate
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZaldeLix.Reflection
{
    /// <summary>
    /// Finds delegates annotated using <see cref="DelegateLinkerAttribute"/> for use in <see cref="ReflectionUtility"/>
    /// </summary>
    internal sealed class DelegateFinder
    {
        readonly IEnumerable<MethodInfo> _cachedMethods;

        public DelegateFinder(params Assembly[] assemblies)
        {
            _cachedMethods = from a in assemblies
                from m in ReflectionUtility.GetMethodsWithAttribute<DelegateLinkerAttribute>(a,
                    BindingFlags.Static | BindingFlags.Public)
                select m;
        }

        public IEnumerable<KeyValuePair<MethodKey, Delegate>> GetDelegates()
        {
            foreach (var f in _cachedMethods)
                foreach (var att in f.GetCustomAttributes<DelegateLinkerAttribute>(false))
                    yield return GetDelegate(f, att);
        }

        KeyValuePair<MethodKey, Delegate> GetDelegate(MethodInfo mInfo)
        {
            // Only the first attribute is used; a method without one is rejected with
            // ArgumentException.
            DelegateLinkerAttribute att = mInfo.GetCustomAttributes<DelegateLinkerAttribute>(false).FirstOrDefault();
            if (att == null)
                throw new ArgumentException("The MethodInfo does not have the expected Attribute");

            return GetDelegate(mInfo, att);
        }

        KeyValuePair<MethodKey, Delegate> GetDelegate(MethodInfo mInfo, DelegateLinkerAttribute att)
        {
            // The key uses the same three values ReflectionUtility uses when it requests a
            // delegate, so a linked method answers that request without any IL being emitted.
            MethodKey methodKey = new MethodKey(att.MethodName, att.DeclaringType, att.RawDelegateType);
            // CreateDelegate throws when the method's signature does not fit RawDelegateType.
            var d = Delegate.CreateDelegate(att.RawDelegateType, mInfo);
            return new KeyValuePair<MethodKey, Delegate>(methodKey, d);
        }
    }

    /// <summary>
    /// Annotates methods for Reflection utility and prevents the need for runtime emitting of delegates (which is slow every first run).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class DelegateLinkerAttribute : Attribute
    {
        /// <summary>
        /// Constructor parameter types in order: member name, declaring type, delegate type.
        /// </summary>
        public static Type[] ConstructorSignature = new Type[]
        {
            typeof(string),
            typeof(Type),
            typeof(Type)
        };

        public DelegateLinkerAttribute(string methodName, Type declaringType, Type rawDelegateType)
        {
            MethodName = methodName;
            DeclaringType = declaringType;
            RawDelegateType = rawDelegateType;
        }

        public string MethodName { get; }
        public Type RawDelegateType { get; }
        public Type DeclaringType { get; }
    }
}
