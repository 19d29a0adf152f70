/*
 * Immutable record of one token: its type, its text and its start index. It can only be built
 * through Create because the constructor is private, and default(Token) has a null Value.
 */
using System;

namespace ZaldeLix.PlayScript.Tokenizing
{
    public struct Token
    {
        public string Value { get; private set; }
        public TokenType Type { get; private set; }


        public int StartIndex { get; private set; }


        Token(TokenType type, string value, int startIndex)
        {
            Type = type;
            Value = value;
            StartIndex = startIndex;
        }

        public static Token Create(TokenType type, string value, int startIndex)
        {
            return new Token(type, value, startIndex);
        }

        /// <summary>
        /// デバッグ用
        /// </summary>
        public override string ToString()
        {
            return Type.ToString();
        }


    }
}
