/*
 * Compiles one field access or method call into a DynamicMethod whose delegate takes (object
 * instance, TParam1..TParam4) and returns TReturn, as given by RawDelegateType. The constructor
 * records the member, its kind and the delegate type, and the metadata properties derive the name,
 * access level and call kind from them. Build emits the IL once through BuildIL and keeps the
 * DynamicMethod, then creates a new delegate from it on each call. ToString renders the same
 * metadata as a signature-like string.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace ZaldeLix.Reflection
{
    internal partial class MethodDefinition : ReflectionDefinition
    {
        #region Constructors

        /// <summary>
        /// memberType decides how memberInfo is read: Method expects a MethodInfo, while Getter and
        /// Setter expect a FieldInfo, because the access properties cast with as and use the result
        /// unchecked.
        /// </summary>
        public MethodDefinition(MemberType memberType, MemberInfo memberInfo, Type rawDelegateType) 
        {
            this.MemberType = memberType;
            this.MemberInfo = memberInfo;
            this.RawDelegateType = rawDelegateType;
        }

        #endregion

        #region Type Metadata

        protected ILGenerator ILGenerator { get; set; }
        protected DynamicMethod DynamicMethod { get; set; }
        public MemberInfo MemberInfo { get; }
        public MemberType MemberType { get; }
        public Type RawDelegateType { get; }

        #endregion

        #region Method Metadata
        public string Name
        {
            get { return MemberInfo.Name; }
        }

        public string MangledName
        {
            // Example: a Getter for field count in Ns.Foo gives "Getter__Ns.Foo_count", and
            // replacing the dots yields "Getter__Ns_Foo_count".
            get { return $"{this.MemberType.ToString()}__{DeclaringType}_{MemberInfo.Name}".Replace(".", "_"); }
        }

        public MethodInfo MethodInfo
        {
            get { return MemberInfo as MethodInfo; }
        }

        public FieldInfo FieldInfo
        {
            get { return MemberInfo as FieldInfo; }
        }

        public Type DeclaringType
        {
            get { return MemberInfo.DeclaringType; }
        }

        public Type ReturnType
        {
            get
            {
                // TReturn is the first generic argument, e.g. RawDelegate<int, string, Empty,
                // Empty, Empty> gives int.
                return RawDelegateType.GetGenericArguments().First();
            }
        }

        public bool IsInternal
        {
            get
            {
                switch (MemberType)
                {
                    case MemberType.Method:
                        return MethodInfo.IsAssembly;
                    default:
                        return FieldInfo.IsAssembly;
                }
            }
        }

        public bool IsProtected
        {
            get
            {
                switch (MemberType)
                {
                    case MemberType.Method:
                        return MethodInfo.IsFamily;
                    default:
                        return FieldInfo.IsFamily;
                }
            }
        }
        /// <summary>
        /// Starts at Public (0) and ORs in a flag for each check: private adds Private (4),
        /// protected adds Protected (2), assembly adds ProtectedInternal (3). A private field
        /// therefore yields 4.
        /// </summary>
        public AccessLevel AccessModifier
        {
            get
            {
                AccessLevel access = AccessLevel.Public;

                access = IsPrivate ? access | AccessLevel.Private : access;
                access = IsProtected ? access | AccessLevel.Protected : access;
                access = IsInternal ? access | AccessLevel.ProtectedInternal : access;

                return access;
            }
        }

        /// <summary>
        /// Example: RawDelegate&lt;int, string, Empty, Empty, Empty&gt; gives (object, string,
        /// Empty, Empty, Empty). All four parameter slots are present even when unused.
        /// </summary>
        public Type[] DelegateSignature
        {
            get
            {
                Type[] initialInstanceParameter = new Type[]
                {
                    typeof(object)
                };

                return
                    initialInstanceParameter
                        .Concat(RawDelegateType.GetGenericArguments().Skip(1))
                        .ToArray();
            }
        }
        public bool IsPrivate
        {
            get
            {
                switch (MemberType)
                {
                    case MemberType.Method:
                        return MethodInfo.IsPrivate;
                    default:
                        return FieldInfo.IsPrivate;
                }
            }
        }

        public bool IsStatic
        {
            get
            {
                switch (MemberType)
                {
                    case MemberType.Method:
                        return MethodInfo.IsStatic;
                    default:
                        return FieldInfo.IsStatic;
                }
            }
        }

        public bool IsFinal
        {
            get { return MethodInfo != null && MethodInfo.IsFinal; }
        }

        public Call CallingType
        {
            // A direct call is used whenever no virtual dispatch applies (final, static or
            // value-type members); otherwise callvirt is used.
            get { return IsFinal || IsStatic || DeclaringType.IsValueType ? Call.Direct : Call.Virtual; }
        }
        #endregion

        #region Builder

        public Delegate Build()
        {
            if (DynamicMethod == null)
            {
                // Owner DeclaringType with skipVisibility true lets the IL reach that type's
                // non-public fields and methods.
                DynamicMethod = new DynamicMethod(MangledName, ReturnType, DelegateSignature, DeclaringType, true);
                ILGenerator = DynamicMethod.GetILGenerator();
                BuildIL();
            }

            return DynamicMethod.CreateDelegate(RawDelegateType);
        }

        protected void BuildIL()
        {
            //Load instance
            if (!IsStatic)
            {
                // Argument 0 is the object instance; static members never load it, so a null
                // instance works for them.
                ILGenerator.Emit(OpCodes.Ldarg_0);
            }
            
            //Unbox value type instance
            if (!IsStatic && DeclaringType.IsValueType)
            {
                // unbox yields a managed pointer into the boxed value, so field writes and method
                // calls act on that boxed instance.
                ILGenerator.Emit(OpCodes.Unbox, DeclaringType);
            }

            Type returnType;
            //Method invocation
            if (MemberType == MemberType.Method)
            {
                //Load parameters
                for (int i = 0; i < MethodInfo.GetParameters().Length; i++)
                {
                    // Argument i+1 feeds parameter i, and the count comes from the method itself,
                    // so trailing Empty slots are never loaded; e.g. a one-parameter method loads
                    // only argument 1.
                    ILGenerator.Emit(OpCodes.Ldarg, (short)(i + 1));
                }

                //Call method
                switch (CallingType)
                {
                    case Call.Direct:
                        ILGenerator.Emit(OpCodes.Call, MethodInfo);
                        break;
                    case Call.Virtual:
                        ILGenerator.Emit(OpCodes.Callvirt, MethodInfo);
                        break;
                }

                //Remember return type
                returnType = MethodInfo.ReturnType;
            }
            //Field get and set
            else
            {
                switch (MemberType)
                {
                    case MemberType.Getter:
                        ILGenerator.Emit(IsStatic ? OpCodes.Ldsfld : OpCodes.Ldfld, FieldInfo);
                        break;
                    case MemberType.Setter:
                        // The value to store is TParam1, which is argument 1.
                        ILGenerator.Emit(OpCodes.Ldarg_1);
                        ILGenerator.Emit(IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, FieldInfo);
                        break;
                }

                //Remember return type
                returnType = FieldInfo.FieldType;
            }

            //If void, load nothing, return an empty value
            if (ReturnType == typeof(Empty))
            {
                //Load local
                var loc = ILGenerator.DeclareLocal(typeof(Empty));
                // Setters and void methods leave nothing on the stack, so a default Empty local is
                // loaded as the return value.
                ILGenerator.Emit(OpCodes.Ldloc, loc);
            }
            //Otherwise apply an implicit conversion to the delegate's return type if one exists
            else if (Conversion.CanConvert(returnType, ReturnType))
            {
                var conversionMethod = Conversion.GetImplicitConversionMethod(returnType, ReturnType);
                if (conversionMethod != null)
                {
                    ILGenerator.Emit(OpCodes.Call, conversionMethod);
                }
            }

            //Return
            ILGenerator.Emit(OpCodes.Ret);
        }
        #endregion

        #region Overrides

        public override string ToString()
        {
            string staticString = IsStatic ? " static " : " ";
            string memberTypeString = MemberType == MemberType.Method ? "" : $"[{MemberType}]";
            // A space is inserted before each capital, so "ProtectedInternal" becomes "protected
            // internal".
            string accessModifierString = System.Text.RegularExpressions.Regex.Replace(AccessModifier.ToString(), "([A-Z])", " $1").Trim().ToLower();
            string returnTypeString = ReturnType == typeof(Empty) ? "void" : ReflectionUtility.PrettyPrintType(ReturnType);
            string methodName = ReflectionUtility.PrettyPrintType(DeclaringType) + "." + Name;
            // Parameters come from TParam1..TParam4 with Empty slots dropped; e.g.
            // RawDelegate<Empty, string, Empty, Empty, Empty> lists "String".
            string parameterString =
                string.Join(", ",
                    RawDelegateType.GetGenericArguments()
                        .Skip(1)
                        .Where(t => t != typeof(Empty))
                        .Select(t => ReflectionUtility.PrettyPrintType(t))
                        .ToArray());
            parameterString = MemberType == MemberType.Method ? $"({parameterString})" : parameterString;
            // Example: a private static int field count on Foo, read as a Getter, renders as
            // "private static Int32 Foo.count[Getter]".
            return $"{accessModifierString}{staticString}{returnTypeString} {methodName}{parameterString}{memberTypeString}";
        }

        #endregion
    }
}
