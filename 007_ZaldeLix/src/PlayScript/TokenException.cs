/*
 * Base exception for errors tied to a token, so a caller can report where in the source the
 * problem starts.
 */
namespace ZaldeLix.PlayScript
{
    using ZaldeLix.PlayScript.Tokenizing;
    using System;

    public class TokenException : Exception
    {
        public Token Token { get; private set; }

        public int StartIndex
        {
            get
            {
                // Reads the stored token's start position.
                return Token.StartIndex;
            }
        }

        public TokenException(Token token, string message) : base(message)
        {
            Token = token;
        }
    }
}
