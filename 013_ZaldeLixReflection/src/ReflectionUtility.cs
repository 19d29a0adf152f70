using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Unsafe;

namespace ZaldeLix.Reflection
{
    /// <summary>
    /// A fast, extendable, and accurate reflection utility using raw <see cref="Delegate"/> instances and <see cref="DynamicMethod"/> emitting.
    /// </summary>
    public static class ReflectionUtility
    {
        /// <summary>
        /// Cached <see cref="RawDelegate{TReturn,TParam1,TParam2,TParam3,TParam4}"/> to speed up the reflection process.
        /// </summary>
        internal static Dictionary<MethodKey, Delegate> CachedDelegates { get; private set; }

        /// <summary>
        /// Cached <see cref="MethodDefinition"/> to speed up the reflection process. It should only be looked up and not executed.
        /// </summary>
        internal static Dictionary<MethodKey, MethodDefinition> CachedMethodDefinitions { get; private set; }

        internal static HashSet<Assembly> LoadedAssemblies { get; private set; }

        /// <summary>
        /// Every assembly already loaded in the AppDomain is scanned here, so supplied delegates
        /// are available before the first lookup. Assemblies loaded later must be registered with
        /// CacheCompiledDelegates.
        /// </summary>
        static ReflectionUtility()
        {
            LoadedAssemblies = new HashSet<Assembly>();
            CachedDelegates = new Dictionary<MethodKey, Delegate>();
            CachedMethodDefinitions = new Dictionary<MethodKey, MethodDefinition>();

            //It is recommended to do this for the current AppDomain since it really needs to access various member types
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            CacheCompiledDelegates(assemblies);
        }

        /// <summary>
        /// This provides a short acronym of a type. Useful if the type is resolved to be weird names like KnownAs`2
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string PrettyPrintType(this Type type)
        {
            StringBuilder builder = new StringBuilder();

            var typeName = type.Name;
            if (!type.IsGenericType)
                return typeName;
            int arityIndex = typeName.IndexOf('`');
            builder.Append(arityIndex < 0 ? typeName : typeName.Substring(0, arityIndex));
            builder.Append("<");
            builder.Append(string.Join(", ", type.GetGenericArguments().Select(PrettyPrintType).ToArray()));
            builder.Append(">");
            return builder.ToString();
        }

        /// <summary>
        /// Obtains and registers delegates annotated using the <see cref="DelegateLinkerAttribute"/> for use in the reflection library.
        /// </summary>
        /// <param name="assemblies">The assemblies that contain the attributed delegates</param>
        public static void CacheCompiledDelegates(params Assembly[] assemblies)
        {
            DelegateFinder delegateFinder = new DelegateFinder(assemblies);
            lock (CachedDelegates)
            {
                LoadedAssemblies.UnionWith(assemblies);

                foreach (var d in delegateFinder.GetDelegates())
                {
                    CachedDelegates[d.Key] = d.Value;
                }
            }
        }

        /// <summary>
        /// The first dotted segment is taken as the assembly name, so "Foo.Bar" resolves as
        /// "Foo.Bar,Foo". The split never returns an empty array, so the null branch is never
        /// taken.
        /// </summary>
        public static Type GetType(string qualifiedName)
        {
            string[] split = qualifiedName.Split('.');
            return split.Length == 0 ? null : GetType(qualifiedName, split[0]);
        }

        public static Type GetType(string qualifiedName, string assembly)
        {
            return Type.GetType(qualifiedName + "," + assembly);
        }

        /// <summary>
        /// Determines if one type is castable to another
        /// </summary>
        /// <param name="from">Origin</param>
        /// <param name="to">Destination</param>
        /// <returns></returns>
        public static bool IsCastableTo(this Type from, Type to)
        {
            // Plain assignability wins first. After that, any op_Implicit or op_Explicit operator
            // on either side with compatible types counts, and a cast defined on a base of the
            // origin is also accepted.
            if (to.IsAssignableFrom(from))
                return true;

            //If the origin doesn't define a cast, and the destination neither...
            if (!IsCastDefined(to, m => m.GetParameters()[0].ParameterType, f => from, false))
                //Check if inheriting classes define casts
                if (!IsCastDefined(from, f => to, m => m.ReturnType, true))
                    return false;
            return true;
        }

        /// <summary>
        /// Unsafely specializes one type to another type using the Unsafe package.
        /// </summary>
        /// <typeparam name="TSource">Source type</typeparam>
        /// <typeparam name="TResult">Target type</typeparam>
        /// <param name="target">Instance of the source type</param>
        /// <returns>An instance of the specialized target type</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TResult SpecializeTypeUnsafe<TSource, TResult>(TSource target)
        {
            return Caster.CastUnsafe<TSource, TResult>(target);
        }

        /// <summary>
        /// Returns all <see cref="MethodInfo"/> annotated with the given <see cref="TAttribute"/> inside of the specified <see cref="Assembly"/>.
        /// </summary>
        public static IEnumerable<MethodInfo> GetMethodsWithAttribute<TAttribute>(Assembly assembly,
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public) where TAttribute : Attribute
        {
            return assembly.GetTypes()
                .SelectMany(t => t.GetMethods(flags).Where(m => m.GetCustomAttributes(typeof(TAttribute), false).Any()));
        }

       #region Inline Reflection

        /// <summary>
        /// Retrieves a field or property value
        /// </summary>
        /// <typeparam name="TReturn">Non-boxed return type</typeparam>
        /// <param name="target">Target instance to obtain the value from</param>
        /// <param name="name">Member name</param>
        /// <returns>The value from the target instance and member</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TReturn GetValue<TReturn>(this object target, string name)
        {
            return GetValueInternal<TReturn>(GetDeclaringType(target), name, target);
        }

        /// <summary>
        /// Sets a value to a target using a field or property
        /// </summary>
        /// <typeparam name="TValue">Non-boxed assignment value type</typeparam>
        /// <param name="target">Target instance to access the field or property from</param>
        /// <param name="name">Member name</param>
        /// <param name="value">Assignment value</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetValue<TValue>(this object target, string name, TValue value)
        {
            SetValueInternal(GetDeclaringType(target), name, value, target);
        }

        /// <summary>
        /// Invokes a method from the target instance
        /// </summary>
        /// <param name="target">Instance to invoke</param>
        /// <param name="methodName">Method name</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void InvokeVoid(this object target, string methodName)
        {
            InvokeInternal<Empty, Empty, Empty, Empty, Empty>(GetDeclaringType(target),
                methodName, target);
        }

        #endregion

        /// <summary>
        /// Obtains a <see cref="Delegate"/> with respect to the member's parameters or return type.
        /// </summary>
        static RawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4> GetRawDelegate
            <TReturn, TParam1, TParam2, TParam3, TParam4>
            (MethodKey methodKey, Type declaringType, MemberType memberType)
        {
            Delegate rawDelegate;

            lock (CachedDelegates)
            {
            //Delegate hasn't been created yet, time to build one
            if (!CachedDelegates.TryGetValue(methodKey, out rawDelegate))
            {
                /*
                 First and foremost, it is important to target the member (method or field).
                 There are plenty of ways to target such a member, and a strict condition check allows
                 for reliability and sanity. Here are various ways to target a member:

                 Complete: Find a member that is castable to the return and parameter types
                 Partial:  Find a member that takes in at least those parameters, but it may take more; grab the very first one we find
                 Individual: Reconstruct each and every parameter in the method or member and find a match

                 To complicate methods more, because C# does not support type casting by default, you cannot cast a method
                 to a raw delegate; it will make it only more generic by accessing a base type or an interface and not
                 a specific derived type or an explicit interface definition.

                 In this case, we are stuck with the individual looping technique below:
                 */

                MethodInfo methodInfo = GetMethodInfo<TReturn, TParam1, TParam2, TParam3, TParam4>(declaringType, methodKey.name, memberType);
                
                //If declaringType has method X with return type Y and parameters P
                if (methodInfo != null &&
                    (methodInfo.ReturnType.IsCastableTo(typeof (TReturn)) ||
                     (methodInfo.ReturnType == typeof (void) && typeof (TReturn) == typeof (Empty))))
                {
                    rawDelegate = CreateRawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>(methodInfo, MemberType.Method,
                        methodKey);
                    CachedDelegates[methodKey] = rawDelegate;
                }
                else
                {
                    //The member is a field
                    FieldInfo fInfo = declaringType.GetField(methodKey.name,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);

                    if (fInfo != null)
                    {
                        rawDelegate = CreateRawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>(fInfo, memberType, methodKey);
                        CachedDelegates[methodKey] = rawDelegate;
                    }
                }
            }
            }

            //Yield result if found
            if (rawDelegate != null)
            {
                // If a cached delegate has a different RawDelegate type under the same key, this
                // returns null rather than throwing.
                return rawDelegate as RawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>;
            }

            throw new MemberAccessException("Failed to find member " + methodKey.name + " in " + declaringType.Name);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static TReturn GetValueInternal<TReturn>(Type declaringType, string member, object instance = null)
        {
            var getter =
                GetRawDelegate<TReturn, Empty, Empty, Empty, Empty>(
                    new MethodKey(member, declaringType, typeof (RawDelegate<TReturn, Empty, Empty, Empty, Empty>)),
                    declaringType, MemberType.Getter);

            // Unused parameter slots are filled with default Empty values so one five-argument
            // delegate shape serves getters, setters and methods.
            return getter.Invoke(instance, default(Empty), default(Empty), default(Empty), default(Empty));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SetValueInternal<TParam1>(Type declaringType, string member, TParam1 value,
            object instance = null)
        {
            var method =
                GetRawDelegate<Empty, TParam1, Empty, Empty, Empty>(
                    new MethodKey(member, declaringType, typeof (RawDelegate<Empty, TParam1, Empty, Empty, Empty>)),
                    declaringType, MemberType.Setter);

            method.Invoke(instance, value, default(Empty), default(Empty), default(Empty));
        }

        /// <summary>
        /// Grabs the appropriate method with respect to the <see cref="MemberType"/> specified
        /// </summary>
        private static MethodInfo GetMethodInfo<TReturn, TParam1, TParam2, TParam3, TParam4>(Type declaringType, string name, MemberType memberType)
        {
            switch (memberType)
            {
                case MemberType.Method:
                    return GetMethodInfo<TReturn, TParam1, TParam2, TParam3, TParam4>(declaringType, name);
                case MemberType.Getter:
                case MemberType.Setter:
                    return GetPropertyMethodInfo(declaringType, name, memberType);

            }
            return null;
        }

        /// <summary>
        /// Each non-Empty type parameter becomes one required parameter, counted from TParam1
        /// onward. The first method with the same name and arity whose parameter types are castable
        /// is taken, in the order reflection returns them.
        /// </summary>
        private static MethodInfo GetMethodInfo<TReturn, TParam1, TParam2, TParam3, TParam4>(Type declaringType, string name)
        {
            /*
                Determine all parameters for a method call's scope. We need the exact
                generic arguments to emit the rigid Delegate (which is used for Linq expression reflection)
            */
            List<Type> parameterTypes = new List<Type>();
            if (typeof (TParam1) != typeof (Empty))
            {
                parameterTypes.Add(typeof (TParam1));
            }
            if (typeof (TParam2) != typeof (Empty))
            {
                parameterTypes.Add(typeof (TParam2));
            }
            if (typeof (TParam3) != typeof (Empty))
            {
                parameterTypes.Add(typeof (TParam3));
            }
            if (typeof (TParam4) != typeof (Empty))
            {
                parameterTypes.Add(typeof (TParam4));
            }

            //Target method within scope of declaring Type
            //Account for methods with various return types or parameters

            //Accounts for base and derived types
            foreach (MethodInfo method in declaringType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                if (method.Name != name)
                    continue;

                //Compare number of parameters
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != parameterTypes.Count)
                {
                    continue;
                }

                //Compare individual parameters
                bool methodFound = true;
                for (int j = 0; j < parameters.Length; j++)
                {
                    ParameterInfo parameter = parameters[j];

                    //If not castable, break and resume with more method signatures
                    if (!parameter.ParameterType.IsCastableTo(parameterTypes[j]))
                    {
                        methodFound = false;
                        break;
                    }
                }

                if (methodFound)
                {
                    return method;
                }
            }


            //Try find a method with reduced scope (cannot be flattened/foreach). It could be something like a derived member
            return declaringType.GetMethod(name,
                   BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy,
                   Type.DefaultBinder, parameterTypes.ToArray(), null);
        }

        private static MethodInfo GetPropertyMethodInfo(Type declaringType, string name, MemberType memberType)
        {
            PropertyInfo property = declaringType.GetProperty(name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.FlattenHierarchy);
            if (property != null)
            {
                MethodInfo accessor;
                // Non-public accessors are included.
                if (memberType == MemberType.Getter)
                    accessor = property.GetGetMethod(true);
                else
                    accessor = property.GetSetMethod(true);
                return accessor;
            }
            return null;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Type GetDeclaringType(object instance)
        {
            //The instance is actually represents a type
            var target = instance as Type;

            if (target != null)
                return target;
            if (instance != null)
                return instance.GetType();
            throw new ArgumentException("Instance is null. Cannot infer type!");
            
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static TReturn InvokeInternal<TReturn, TParam1, TParam2, TParam3, TParam4>(Type declaringType, string name, object instance,
            TParam1 param1 = default(TParam1), TParam2 param2 = default(TParam2), TParam3 param3 = default(TParam3),
            TParam4 param4 = default(TParam4)
            )
        {
            var method = GetRawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>(
                new MethodKey(name, declaringType, typeof (RawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>)),
                declaringType, MemberType.Method);

            return method.Invoke(instance, param1, param2, param3, param4);
        }

        private static bool IsCastDefined(Type type, Func<MethodInfo, Type> baseType,
            Func<MethodInfo, Type> derivedType, bool lookInBase)
        {
            // DeclaredOnly restricts the search to operators on the type itself. FlattenHierarchy
            // also finds public static operators inherited from base types.
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public |
                                 (lookInBase ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly);

            return
                type.GetMethods(flags)
                    .Any(m =>
                        ((m.Name == "op_Implicit") || (m.Name == "op_Explicit")) &&
                        (baseType(m)).IsAssignableFrom(derivedType(m))
                    );
        }

        /// <summary>
        /// The definition is cached under the key before the IL is built, even if building then
        /// fails.
        /// </summary>
        private static RawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4> CreateRawDelegate
            <TReturn, TParam1, TParam2, TParam3, TParam4>(MemberInfo memberInfo, MemberType memberType, MethodKey methodKey)
        {
            //Only construct method definition for cache
            Type rawDelegateType = typeof(RawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>);
            var dynamicMethodDefinition = new MethodDefinition(memberType, memberInfo, rawDelegateType);
            CachedMethodDefinitions[methodKey] = dynamicMethodDefinition;

            var rawDelegate = dynamicMethodDefinition.Build();
            return rawDelegate as RawDelegate<TReturn, TParam1, TParam2, TParam3, TParam4>;
        }
    }
}
