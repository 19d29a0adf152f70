/*
 * Exception thrown by Environment's overload matching when several members of one identifier tie
 * for the lowest parameter distance; the message lists the identifier and the argument types.
 */
namespace ZaldeLix.PlayScript
{
    public class AmbiguityException : EnvironmentException
    {
        public AmbiguityException(string identifier, PlayScriptParameterList parameters, Environment environment) 
            : base(GetMessage(identifier, GetParameterTypesString(parameters)), environment)
        {
        }

        private static string GetMessage(string identifier, string parameterTypeString)
        {
            return string.Format("Abiguity detected for {0}({1})", identifier, parameterTypeString);
        }
    }
}
