/*
 * Base for named, typed, callable entries of an Environment. Subclasses supply the return type,
 * the parameter types and the invocation. This class supplies identity (equality and hashing on
 * name, return type and parameter types), overload distance and a readable signature. Environment
 * keeps members in HashSets keyed on this identity and picks overloads through GetDistance.
 */
namespace ZaldeLix.PlayScript
{
    using System;
    using System.Text;

    /// <summary>
    /// Represents a member of an <see cref="Environment"/>. The usage of the member dictates implementation.
    /// </summary>
    public abstract class EnvironmentMember : IEnvironmentMember, IEquatable<IEnvironmentMember>
    {
        /// <summary>
        /// Key under which Environment groups this member; overloads share a name.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Free text saying where the member came from, such as the type or namespace it was added
        /// from.
        /// </summary>
        public string Origin { get; private set; }
        public virtual string Description { get; private set; }
        public abstract PlayScriptValueType ReturnType { get; }
        /// <summary>
        /// Counts a null parameter list as zero parameters.
        /// </summary>
        public int ParameterCount { get { return GetParameterCount(Parameters); } }
        public abstract PlayScriptParameterList Parameters { get; }
        public abstract PlayScriptValue Invoke(PlayScriptParameterValueList parameters);

        protected EnvironmentMember(string name, string origin, string description)
        {
            Name = name;
            Origin = origin;
            Description = description;
        }

        protected static int GetParameterCount(PlayScriptParameterList list)
        {
            return list == null ? 0 : list.Count;
        }

        /// <summary>
        /// Origin and Description are ignored, so two members with the same name, return type and
        /// parameter types are equal. An Environment group, being a HashSet, keeps only one of
        /// them.
        /// </summary>
        public virtual bool Equals(IEnvironmentMember other)
        {
            return other != null &&
                Name == other.Name &&
                ReturnType == other.ReturnType &&
                PlayScriptParameterList.Equals(Parameters, other.Parameters);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IEnvironmentMember);
        }

        /// <summary>
        /// Null means the arguments cannot be passed to this member; otherwise it is the number of
        /// converted positions, and 0 is an exact match.
        /// </summary>
        public int? GetDistance(PlayScriptParameterList assigner)
        {
            return PlayScriptParameterList.GetDistance(Parameters, assigner);
        }

        /// <summary>
        /// Returns null when the name differs, before any type is compared.
        /// </summary>
        public int? GetDistance(string name, PlayScriptParameterList parameters)
        {
            if (Name != name)
            {
                return null;
            }

            return GetDistance(parameters);
        }

        /// <summary>
        /// Combines the same three parts that Equals compares; parameters are skipped when null.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -2020497186;
            hashCode = hashCode * -1521134295 + Name.GetHashCode();
            hashCode = hashCode * -1521134295 + ReturnType.GetHashCode();
            if (Parameters != null)
            {
                hashCode = hashCode * -1521134295 + Parameters.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// A member "f" with parameter types A and B and return type R prints "f(A, B) : R"; with
        /// no parameters it prints "f : R".
        /// </summary>
        public override string ToString()
        {
            string parameterNames = string.Empty;
            string parameterString = GetParameterString(Parameters);

            if (!string.IsNullOrEmpty(parameterString))
            {
                parameterNames = string.Format("({0})", parameterString);
            }

            return string.Format("{0}{1} : {2}", Name, parameterNames, ReturnType);
        }

        private static string GetParameterString(PlayScriptParameterList parameterList)
        {
            var count = PlayScriptParameterList.GetParameterCount(parameterList);

            if (count < 1)
            {
                return string.Empty;
            }
            else if (count == 1)
            {
                return parameterList.GetType(0).ToString();
            }

            StringBuilder sb = new StringBuilder(parameterList.GetType(0).ToString());

            for (int i = 1; i < count; i++)
            {
                sb.Append(", ");
                sb.Append(parameterList.GetType(i).ToString());
            }

            return sb.ToString();
        }
    }
}
