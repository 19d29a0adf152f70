/*
 * Environment member built from reflection metadata. The factory picks the field, method or
 * property subclass by member kind. The base stores the instance to invoke on and turns the
 * subclass's CLR return type into a PlayScript value type.
 */
namespace ZaldeLix.PlayScript
{
    using System;
    using System.Reflection;

    public abstract class EnvironmentMemberInfoMember : EnvironmentMember
    {
        public abstract MemberInfo MemberInfo { get; }
        public MemberTypes MemberType { get { return MemberInfo.MemberType; } }

        protected abstract Type InternalReturnType { get; }

        public override PlayScriptValueType ReturnType
        {
            get
            {
                // Maps the CLR type through PlayScriptValueTypeUtility.GetAssignerType each time
                // it is read.
                return PlayScriptValueTypeUtility.GetAssignerType(InternalReturnType);
            }
        }

        /// <summary>
        /// Null for static members; subclass constructors clear it when the reflected member is
        /// static.
        /// </summary>
        protected object Target { get; private set; }

        protected EnvironmentMemberInfoMember(string name, string origin, string description, object target)
            : base(name, origin, description)
        {
            Target = target;
        }

        /// <summary>
        /// The only way these members are created in the shown code: Environment and
        /// EnvironmentNamespace both go through here.
        /// </summary>
        public static EnvironmentMemberInfoMember Create(string name, string origin, string description, MemberInfo memberInfo, object target)
        {
            switch (memberInfo.MemberType)
            {
                case MemberTypes.Field:
                    return new EnvironmentFieldInfoMember(name, origin, description, (FieldInfo)memberInfo, target);
                case MemberTypes.Method:
                    return new EnvironmentMethodInfoMember(name, origin, description, (MethodInfo)memberInfo, target);
                case MemberTypes.Property:
                    return new EnvironmentPropertyInfoMember(name, origin, description, (PropertyInfo)memberInfo, target);
                default:
                    // Any other member kind, such as an event or constructor, is rejected.
                    throw new NotSupportedException(string.Format("Member Type {0} is not supported", memberInfo.MemberType));
            }
        }
    }
}
