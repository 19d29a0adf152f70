/*
 * Wraps a reflected property as a parameterless environment member. Reading it calls the
 * property's getter on the stored target and wraps the value.
 */
namespace ZaldeLix.PlayScript
{
    using System;
    using System.Reflection;

    public class EnvironmentPropertyInfoMember : EnvironmentMemberInfoMember
    {
        public override MemberInfo MemberInfo
        {
            get
            {
                return PropertyInfo;
            }
        }

        /// <summary>
        /// Null means no parameters, so only empty argument lists match this member.
        /// </summary>
        public override PlayScriptParameterList Parameters
        {
            get
            {
                return null;
            }
        }

        protected override Type InternalReturnType
        {
            get
            {
                return PropertyInfo.PropertyType;
            }
        }

        public PropertyInfo PropertyInfo { get; private set; }

        public EnvironmentPropertyInfoMember(string name, string origin, string description, PropertyInfo propertyInfo, object target)
            : base(name, origin, description, propertyInfo.GetGetMethod().IsStatic ? null : target)
        {
            PropertyInfo = propertyInfo;
        }

        public override PlayScriptValue Invoke(PlayScriptParameterValueList parameters)
        {
            // Properties take no arguments, so a call with any argument is rejected.
            if (PlayScriptParameterList.GetParameterCount(parameters) != 0)
            {
                throw new ArgumentException("Expected zero arguments for PropertyInfo");
            }

            // The null index array reads a plain, non-indexed property.
            return new PlayScriptValue(PropertyInfo.GetValue(Target, null));
        }
    }
}
