/*
 * Exception raised by Environment when an identifier exists but none of its members accepts the
 * given argument types; the message lists those types.
 */
namespace ZaldeLix.PlayScript
{
    public class MissingOverloadException : EnvironmentException
    {
        public MissingOverloadException(string identifier, PlayScriptParameterList parameters, Environment environment)
            : base(GetMessage(identifier, GetParameterTypesString(parameters)), environment)
        {
        }

        private static string GetMessage(string identifier, string parameterTypeString)
        {
            return string.Format("Missing overload for {0}({1})", identifier, parameterTypeString);
        }
    }
}
