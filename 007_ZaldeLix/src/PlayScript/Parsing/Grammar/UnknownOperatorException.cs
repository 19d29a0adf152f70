using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    /// <summary>
    /// Thrown when an unknown operator is encountered on an expression.
    /// </summary>
    public class UnknownOperatorException : TokenException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="token">The token containing the unknown operator.</param>
        /// <param name="grammarConstruct">A printable name of the construct being parsed when the exception happened.</param>
        public UnknownOperatorException(Token token, string grammarConstruct)
            : base(token, GetMessage(token.Value, grammarConstruct))
        {
        }

        /// <summary>
        /// The operator text comes from the token's Value, so the message shows the operator
        /// exactly as written in the script.
        /// </summary>
        private static string GetMessage(string @operator, string grammarConstruct)
        {
            // For example, operator "%%" in construct "expression" gives "Unknown operator '%%'
            // for expression".
            return string.Format("Unknown operator '{0}' for {1}", @operator, grammarConstruct);
        }
    }
}
