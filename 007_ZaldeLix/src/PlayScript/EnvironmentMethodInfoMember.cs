/*
 * Wraps a reflected method as an environment member. The constructor turns its CLR parameter types
 * into PlayScript types for overload matching. Invoke copies the argument values into a
 * per-instance array and calls the method through reflection, wrapping the result.
 */
namespace ZaldeLix.PlayScript
{
    using System.Reflection;

    public class EnvironmentMethodInfoMember : EnvironmentMemberInfoMember
    {
        /// <summary>
        /// Built once in the constructor; null when the method has no parameters, so Count is then
        /// 0.
        /// </summary>
        private PlayScriptParameterTypeList parameters;
        /// <summary>
        /// Allocated on first use and reused by every Invoke of this member.
        /// </summary>
        private object[] parameterBuffer;

        public override MemberInfo MemberInfo
        {
            get
            {
                return MethodInfo;
            }
        }

        public override PlayScriptParameterList Parameters
        {
            get
            {
                return parameters;
            }
        }

        protected override System.Type InternalReturnType
        {
            get
            {
                return MethodInfo.ReturnType;
            }
        }

        public MethodInfo MethodInfo { get; private set; }

        /// <summary>
        /// Sized from Parameters, so a two-parameter method gets a two-slot array the first time it
        /// is invoked.
        /// </summary>
        private object[] ParameterBuffer
        {
            get
            {
                if (parameterBuffer == null)
                {
                    parameterBuffer = new object[PlayScriptParameterList.GetParameterCount(Parameters)];
                }

                return parameterBuffer;
            }
        }

        public EnvironmentMethodInfoMember(string name, string origin, string description, MethodInfo methodInfo, object target)
            : base(name, origin, description, methodInfo.IsStatic ? null : target)
        {
            MethodInfo = methodInfo;
            parameters = new PlayScriptParameterTypeList(GetTypes(methodInfo.GetParameters()));
        }

        /// <summary>
        /// Returns null rather than an empty array for a parameterless method.
        /// </summary>
        private static PlayScriptValueType[] GetTypes(ParameterInfo[] parameters)
        {
            PlayScriptValueType[] types = null;

            if (parameters != null && parameters.Length > 0)
            {
                types = new PlayScriptValueType[parameters.Length];

                for (int i = 0; i < types.Length; i++)
                {
                    types[i] = GetType(parameters[i]);
                }
            }

            return types;
        }

        private static PlayScriptValueType GetType(ParameterInfo parameter)
        {
            return PlayScriptValueTypeUtility.GetAssignerType(parameter.ParameterType);
        }

        public override PlayScriptValue Invoke(PlayScriptParameterValueList parameters)
        {
            // The returned array is the shared buffer, filled for this call.
            return new PlayScriptValue(MethodInfo.Invoke(Target, GetParameterValues(parameters)));
        }

        private object[] GetParameterValues(PlayScriptParameterValueList parameters)
        {
            // Copies each argument's underlying Value by position; a null argument list copies
            // nothing.
            for (int i = 0; i < PlayScriptParameterList.GetParameterCount(parameters); i++)
            {
                ParameterBuffer[i] = parameters[i].Value;
            }

            return ParameterBuffer;
        }
    }
}
