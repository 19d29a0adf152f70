/*
 * Tokenizer errors: the base exception keeps the zero-based position in Index, and two subclasses
 * build the message. One names what was expected and the character found; the other names what was
 * expected when input ran out.
 */
using System;

namespace ZaldeLix.PlayScript.Tokenizing {
public class TokenizerException : Exception {
    public int Index { get; private set; }
    public TokenizerException(string message, int index) : base(message)
    {
        Index = index;
    }
}

public class UnexpectedCharacterException : TokenizerException {
    public UnexpectedCharacterException(string expected, char actual, int index) : base(GetMessage(expected, actual), index)
    {

    }

    static string GetMessage(string expected, char actual)
    {
        // For example, expecting digit and finding x gives "Expected digit got x".
        return string.Format("Expected {0} got {1}", expected, actual);
    }
}

public class UnexpectedEndOfInputException : TokenizerException {
    public UnexpectedEndOfInputException(string expected, int index) : base(GetMessage(expected), index)
    {

    }

    static string GetMessage(string expected)
    {
        return string.Format("Unexpected end of input. Expected {0}", expected);
    }
}
}
