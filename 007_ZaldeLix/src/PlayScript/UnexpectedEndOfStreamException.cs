/*
 * Exception for running out of tokens while a specific token type is still expected; the message
 * names that type.
 */
namespace ZaldeLix.PlayScript
{
    using ZaldeLix.PlayScript.Tokenizing;
    using System;

    public class UnexpectedEndOfStreamException : Exception
    {
        /// <summary>
        /// Used when no particular type is expected; "TOKEN" is put in the message in place of a
        /// type name.
        /// </summary>
        public UnexpectedEndOfStreamException()
            : base(GetMessage("TOKEN"))
        {
        }

        public UnexpectedEndOfStreamException(TokenType expectedTokenType)
            : this(expectedTokenType.ToString())
        {
        }

        public UnexpectedEndOfStreamException(string expectedTokenType)
            : base(GetMessage(expectedTokenType))
        {
        }

        private static string GetMessage(string expectedTokenType)
        {
            return string.Format("Unexpected end of stream. Expected token-type '{0}'", expectedTokenType);
        }
    }
}
