/*
 * Exception for a token of the wrong type; the message names the expected type and the type
 * actually found.
 */
namespace ZaldeLix.PlayScript
{
    using ZaldeLix.PlayScript.Tokenizing;

    public class UnexpectedTokenException : TokenException
    {
        public TokenType Expected { get; private set; }

        public UnexpectedTokenException(TokenType expected, Token token)
            : this(expected.ToString(), token)
        {
        }

        public UnexpectedTokenException(string expected, Token token)
            : base(token, GetMessage(expected, token))
        {
        }

        private static string GetMessage(string expected, Token token)
        {
            return string.Format("Expected token-type '{0}' got '{1}'", expected, token.Type);
        }
    }
}
