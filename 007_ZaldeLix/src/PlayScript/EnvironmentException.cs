/*
 * Base exception for lookup failures in an Environment. It keeps the Environment that raised the
 * error so callers can inspect its members, and it gives subclasses a shared formatter for
 * argument-type lists.
 */
namespace ZaldeLix.PlayScript
{
    using System;
    using System.Text;

    public class EnvironmentException : Exception
    {
        public Environment Environment { get; private set; }

        public EnvironmentException(string message, Environment environment)
            : base(message)
        {
            Environment = environment;
        }

        /// <summary>
        /// Joins the parameter types with ", ", so types A and B give "A, B". Returns an empty
        /// string for a null or empty list, which makes messages read "f()".
        /// </summary>
        public static string GetParameterTypesString(PlayScriptParameterList parameters)
        {
            if (parameters == null || parameters.Count < 1)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(parameters.GetType(0).ToString());

            for (int i = 1; i < parameters.Count; i++)
            {
                sb.Append(", ");
                sb.Append(parameters.GetType(i));
            }

            return sb.ToString();
        }
    }
}
