/*
 * Thrown by AST.Parse when tokens remain after a complete expression; the message names only the
 * type of the first leftover token, not its text or position.
 */
using ZaldeLix.PlayScript.Tokenizing;
using System;

namespace ZaldeLix.PlayScript.Parsing {
    public class ExpectedEndOfStreamException : Exception {
        public ExpectedEndOfStreamException(Token unexpectedToken) : base(GetMessage(unexpectedToken))
        {

        }

        static string GetMessage(Token unexpectedToken)
        {
            return string.Format("Expected end of stream. Got token-type: '{0}'", unexpectedToken.Type);
        }
    }
}
