using System.Collections.Generic;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    /// <summary>
    /// Wrapper for tokens with some parsing utilities.
    /// </summary>
    public class TokenStream
    {
        /// <summary>
        /// The enumerator for the token stream.
        /// </summary>
        private IEnumerator<Token> Tokens { get; set; }

        /// <summary>
        /// Whether there are any tokens remaining in the stream.
        /// </summary>
        public bool HasToken { get; private set; }

        /// <summary>
        /// The current token in the stream.
        /// </summary>
        public Token? Current
        {
            // Once the stream is exhausted this yields null rather than the enumerator's stale
            // Current, so callers can test HasValue instead of tracking the end themselves.
            get { return HasToken ? Tokens.Current as Token? : null; }
        }

        /// <summary>
        /// Constructor, sets the enumerator and advances to the first token.
        /// </summary>
        public TokenStream(IEnumerable<Token> tokens)
        {
            Tokens = tokens.GetEnumerator();
            // HasToken is set to true before the first MoveNext because MoveNext returns early
            // when HasToken is false; without this the stream would report empty even with tokens.
            HasToken = true;
            // Priming the enumerator here means Current is the first token right after
            // construction, and an empty sequence leaves HasToken false.
            MoveNext();
        }

        /// <summary>
        /// Move forward to the next token or reach the end of the stream.
        /// </summary>
        public bool MoveNext()
        {
            // After the end is reached the underlying enumerator is never advanced again, so
            // repeated calls keep returning false.
            if(!HasToken) return false;
            return HasToken = Tokens.MoveNext();
        }

        /// <summary>
        /// Return whether the current token exists and is of the given type.
        /// </summary>
        public bool IsCurrent(TokenType type)
        {
            return Current.HasValue && Current.Value.Type == type;
        }

        /// <summary>
        /// Returns the current token and moves to the next.
        /// </summary>
        public Token Accept()
        {
            // Guards Current.Value below, which would throw on a null Current once the stream is
            // exhausted.
            if(!HasToken) throw new UnexpectedEndOfStreamException();
            var token = Current.Value;
            MoveNext();
            return token;
        }

        /// <summary>
        /// Returns the current token if it's of the given type, then moves to the next.
        /// </summary>
        public Token Accept(TokenType type)
        {
            if(!HasToken) throw new UnexpectedEndOfStreamException(type);
            var token = Current.Value;
            // On a type mismatch the stream is not advanced, so the offending token stays current.
            if(token.Type != type) throw new UnexpectedTokenException(type, token);
            MoveNext();
            return token;
        }
    }
}
