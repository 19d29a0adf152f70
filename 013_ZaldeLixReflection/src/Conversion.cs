/*
 * Converts values between types through conversion methods found by reflection, and caches each
 * lookup. A dictionary keyed by (origin, destination) is built on first use and seeded with this
 * class's own one-parameter static methods marked ConversionMethod. Pairs not found there are
 * resolved by searching op_Implicit on the destination type, then on the origin type. The result
 * is stored even when it is null, so later lookups of the same pair skip reflection. Convert and
 * CanConvert both go through GetImplicitConversionCaller, while GetImplicitConversionMethod is
 * also called directly when IL is emitted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZaldeLix.Reflection
{
    public static partial class Conversion
    {
        /// <summary>
        /// One-element parameter-type array shared by every op_Implicit lookup; it is created on
        /// first use and overwritten just before each search.
        /// </summary>
        static Type[] TypeBuffer
        {
            get
            {
                if (TYPE_BUFFER == null)
                    TYPE_BUFFER = new Type[1];
                return TYPE_BUFFER;
            }
        }
        static Type[] TYPE_BUFFER;

        /// <summary>
        /// Seeded with the attributed conversion methods before any implicit-operator entry is
        /// added, so an attributed method wins over an op_Implicit for the same pair. A null value
        /// means the pair was searched and has no conversion.
        /// </summary>
        static Dictionary<TypeMapping, SingleParameterFunctionCaller?> MappingToCaller
        {
            get
            {
                if (MAPPING_TO_CALLER == null)
                {
                    MAPPING_TO_CALLER = new Dictionary<TypeMapping, SingleParameterFunctionCaller?>();
                    AddClassConversionMethods(MAPPING_TO_CALLER);
                }
                return MAPPING_TO_CALLER;
            }
        }

        private static Dictionary<TypeMapping, SingleParameterFunctionCaller?> MAPPING_TO_CALLER;

        private static void AddClassConversionMethods(Dictionary<TypeMapping, SingleParameterFunctionCaller?> mappingToCaller)
        {
            MethodInfo[] methods = typeof(Conversion).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
            foreach (MethodInfo m in methods)
            {
                object[] attributes = m.GetCustomAttributes(typeof(ConversionMethod), true);
                foreach (var attribute in attributes)
                {
                    if (attribute is ConversionMethod)
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        // Only single-parameter, non-void methods qualify, keyed as (parameter
                        // type, return type); e.g. a method taking string and returning int
                        // registers (string, int).
                        if (ps.Length == 1 && m.ReturnType != typeof(void))
                        {
                            TypeMapping typeMapping = new TypeMapping(ps[0].ParameterType, m.ReturnType);
                            // When two methods map the same pair, the first one returned by
                            // GetMethods is kept and later ones are skipped instead of making Add
                            // throw.
                            if (!mappingToCaller.ContainsKey(typeMapping))
                            {
                                mappingToCaller.Add(typeMapping, new SingleParameterFunctionCaller(m));
                            }
                        }
                    }
                }
            }
        }

        public static bool CanConvert(Type origin, Type destination)
        {
            // Identical types count as convertible without touching the cache.
            if (origin == destination)
            {
                return true;
            }
            var caller = GetImplicitConversionCaller(origin, destination);
            return caller != null;
        }

        public static T Convert<T>(object value)
        {
            // A null value, or one already of type T, is cast directly; otherwise the lookup uses
            // the value's runtime type, not the static type.
            if (value == null || value is T)
            {
                return (T) value;
            }

            var convCaller = GetImplicitConversionCaller(value.GetType(), typeof(T));
            if (convCaller == null)
            {
                // Reached when neither an attributed method nor an op_Implicit maps the runtime
                // type exactly to T.
                throw new InvalidCastException("Can not convert value");
            }

            return (T) convCaller.Value.InvokeStatic(value);
        }

        private static SingleParameterFunctionCaller? GetImplicitConversionCaller(Type origin, Type destination)
        {
            SingleParameterFunctionCaller? value;
            TypeMapping key = new TypeMapping(origin, destination);
            // Reading MappingToCaller first guarantees that MAPPING_TO_CALLER exists before the
            // field is used directly below; a miss is stored even when null, so a failed pair is
            // searched only once.
            if (!MappingToCaller.TryGetValue(key, out value))
            {
                value = CreateImplicitConversionCaller(origin, destination);
                MAPPING_TO_CALLER.Add(key, value);
            }
            return value;
        }

        private static SingleParameterFunctionCaller? CreateImplicitConversionCaller(Type origin, Type destination)
        {
            MethodInfo possibleConvertMethod = GetImplicitConversionMethod(origin, destination);
            if (possibleConvertMethod != null)
            {
                return new SingleParameterFunctionCaller(possibleConvertMethod);
            }
            return null;
        }

        /// <summary>
        /// The destination type's operators are tried before the origin type's, and a candidate
        /// counts only if it returns exactly destinationType. Null comes back when neither type
        /// declares such an operator.
        /// </summary>
        public static MethodInfo GetImplicitConversionMethod(Type originType, Type destinationType)
        {
            TypeBuffer[0] = originType;
            MethodInfo destinationTypeOperator = FindImplicitOperator(destinationType, originType, destinationType);

            if (destinationTypeOperator != null && destinationTypeOperator.ReturnType == destinationType)
            {
                return destinationTypeOperator;
            }
            // The buffer is shared state, so it is set again right before the second search reads
            // it.
            TypeBuffer[0] = originType;
            MethodInfo originTypeOperator = FindImplicitOperator(originType, originType, destinationType);

            if (originTypeOperator != null && originTypeOperator.ReturnType == destinationType)
            {
                return originTypeOperator;
            }
            return null;
        }

        /// <summary>
        /// GetMethod by name and parameter types throws AmbiguousMatchException when several
        /// op_Implicit overloads take the same parameter and differ only in return type. The
        /// fallback scans the public statics for the exact origin parameter and destination return;
        /// originType and destinationType matter only there.
        /// </summary>
        private static MethodInfo FindImplicitOperator(Type declaringType, Type originType, Type destinationType)
        {
            try
            {
                return declaringType.GetMethod("op_Implicit", TypeBuffer);
            }
            catch (AmbiguousMatchException)
            {
                foreach (MethodInfo m in declaringType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "op_Implicit" || m.ReturnType != destinationType)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType == originType)
                        return m;
                }
                return null;
            }
        }

        private struct TypeMapping : IEquatable<TypeMapping>
        {
            public Type Origin { get; }

            public Type Destination { get; }

            public TypeMapping(Type origin, Type destination)
            {
                Origin = origin;
                Destination = destination;
            }

            public override int GetHashCode()
            {
                // XOR makes swapped pairs collide, e.g. (int, string) and (string, int); Equals
                // compares both types in order, so they remain distinct entries.
                return Origin.GetHashCode() ^ Destination.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (!(obj is TypeMapping))
                    return false;
                return Equals((TypeMapping) obj);
            }

            public bool Equals(TypeMapping other)
            {
                return Origin == other.Origin && Destination == other.Destination;
            }
        }

        /// <summary>
        /// Wraps a MethodInfo together with a one-slot argument array that is created on the first
        /// call.
        /// </summary>
        private struct SingleParameterFunctionCaller
        {
            private MethodInfo Function
            {
                get { return function; }
            }

            private readonly MethodInfo function;

            public SingleParameterFunctionCaller(MethodInfo function)
            {
                this.function = function;
                parameterArray = null;
            }


            private object[] ParameterArray
            {
                get
                {
                    if (parameterArray == null)
                        parameterArray = new object[1];
                    return parameterArray;
                }
            }

            private object[] parameterArray;

            public object InvokeStatic(object parameter)
            {
                // A null target means the wrapped method must be static, as conversion operators
                // are.
                return Invoke(null, parameter);
            }

            public object Invoke(object obj, object parameter)
            {
                ParameterArray[0] = parameter;
                return Function.Invoke(obj, ParameterArray);
            }
        }
    }
}
