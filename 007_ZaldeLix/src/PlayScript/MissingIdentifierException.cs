/*
 * Exception raised by Environment when an identifier has no group of members at all, before any
 * overload is considered.
 */
namespace ZaldeLix.PlayScript
{
    public class MissingIdentifierException : EnvironmentException
    {
        public MissingIdentifierException(string identifier, Environment environment) 
            : base(GetMessage(identifier), environment)
        {
        }

        private static string GetMessage(string identifier)
        {
            return string.Format("Environment does not contain identifier '{0}'", identifier);
        }
    }
}
