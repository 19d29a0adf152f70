/*
 * Exposes a reflected field as a parameterless environment member. Its value type comes from the
 * field's declared type, and reading it returns the field's current value wrapped in a
 * PlayScriptValue.
 */
namespace ZaldeLix.PlayScript
{
    using System;
    using System.Reflection;

    public class EnvironmentFieldInfoMember : EnvironmentMemberInfoMember
    {
        public override MemberInfo MemberInfo
        {
            get
            {
                return FieldInfo;
            }
        }

        /// <summary>
        /// Null means no parameters, so GetDistance matches this member only against an empty or
        /// null argument list.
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
                return FieldInfo.FieldType;
            }
        }

        public FieldInfo FieldInfo { get; private set; }

        public EnvironmentFieldInfoMember(string name, string origin, string description, FieldInfo fieldInfo, object target)
            : base(name, origin, description, fieldInfo.IsStatic ? null : target)
        {
            FieldInfo = fieldInfo;
        }

        public override PlayScriptValue Invoke(PlayScriptParameterValueList parameters)
        {
            // Fields take no arguments, so a call with any argument is rejected before the read.
            if (PlayScriptParameterList.GetParameterCount(parameters) != 0)
            {
                throw new ArgumentException("Expected zero arguments for FieldInfo");
            }

            return new PlayScriptValue(FieldInfo.GetValue(Target));
        }
    }
}
