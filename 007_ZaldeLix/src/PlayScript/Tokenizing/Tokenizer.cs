/*
 * Splits source text into tokens lazily. GetTokens yields one token per call to TryGetToken, which
 * skips white space and picks a scanner by the first character. Operators of one or two characters
 * share two helpers that look one character ahead. Any character not listed as an operator start
 * is read as a number, identifier or keyword. Every token carries the start position of its text,
 * and errors are thrown as tokenizer exceptions with the offending position.
 */
using System.Collections.Generic;
using System.Text;

namespace ZaldeLix.PlayScript.Tokenizing {
public static class Tokenizer {
    /// <summary>
    /// Because this is an iterator, nothing is scanned until the result is enumerated, and
    /// exceptions appear during enumeration rather than at the call. Trailing white space ends the
    /// sequence without producing a token.
    /// </summary>
    public static IEnumerable<Token> GetTokens(string input)
    {
        int index = 0;
        while (index < input.Length && TryGetToken(input, ref index, out Token token))
        {
            yield return token;
        }
    }

    static bool TryGetToken(string input, ref int index, out Token token)
    {
        // White space is judged by char.IsWhiteSpace, so tabs and line breaks separate tokens the
        // same way spaces do.
        while (index < input.Length && IsWhiteSpaceCharacter(input[index]))
        {
            ++index;
        }

        if (index >= input.Length)
        {
            token = default(Token);
            return false;
        }

        // In the single-character cases, the post-increment passes the token's own start position
        // to Token.Create and then moves index past that character.
        switch (input[index])
        {
            case '!':
                token = GetNotOrNotEquals(input, ref index);
                return true;
            case '%':
                token = Token.Create(TokenType.Modulo, input.Substring(index, 1), index++);
                return true;
            case '&':
                token = GetBitwiseAndOrLogicalAnd(input, ref index);
                return true;
            case '(':
                token = Token.Create(TokenType.OpenParenthesis, input.Substring(index, 1), index++);
                return true;
            case ')':
                token = Token.Create(TokenType.CloseParenthesis, input.Substring(index, 1), index++);
                return true;
            case '*':
                token = Token.Create(TokenType.Multiplication, input.Substring(index, 1), index++);
                return true;
            case '+':
                token = Token.Create(TokenType.Plus, input.Substring(index, 1), index++);
                return true;
            case ',':
                token = Token.Create(TokenType.Comma, input.Substring(index, 1), index++);
                return true;
            case '-':
                token = Token.Create(TokenType.Minus, input.Substring(index, 1), index++);
                return true;
            case '.':
                token = Token.Create(TokenType.Dot, input.Substring(index, 1), index++);
                return true;
            case '/':
                token = GetDivideOrIntegerDivide(input, ref index);
                return true;
            case ':':
                token = Token.Create(TokenType.ElseTernaryOperator, input.Substring(index, 1), index++);
                return true;
            case '<':
                token = GetLessThanOrLessThanEqualsOrBitShiftLeft(input, ref index);
                return true;
            case '=':
                token = GetEquals(input, ref index);
                return true;
            case '>':
                token = GetGreaterThanOrGreaterThanEqualsOrBitShiftRight(input, ref index);
                return true;
            case '?':
                token = Token.Create(TokenType.ThenTernaryOperator, input.Substring(index, 1), index++);
                return true;
            case '^':
                token = Token.Create(TokenType.Xor, input.Substring(index, 1), index++);
                return true;
            case '|':
                token = GetBitwiseOrOrLogicalOr(input, ref index);
                return true;
            // Any other character, including stray symbols, goes to the number or identifier
            // scanner, which throws for characters it cannot start with.
            default:
                token = GetIntOrFloatOrIdentifierOrKeyword(input, ref index);
                return true;
        }
    }

    static Token GetNotOrNotEquals(string input, ref int index)
    {
        return GetOneOrTwoCharacterToken(input, ref index, '!', '=', TokenType.Not, TokenType.NotEquals);
    }

    static Token GetBitwiseAndOrLogicalAnd(string input, ref int index)
    {
        return GetOneOrTwoCharacterToken(input, ref index, '&', '&', TokenType.BitwiseAnd, TokenType.LogicalAnd);
    }

    static Token GetDivideOrIntegerDivide(string input, ref int index)
    {
        return GetOneOrTwoCharacterToken(input, ref index, '/', '/', TokenType.Division, TokenType.IntegerDivision);
    }

    static Token GetBitwiseOrOrLogicalOr(string input, ref int index)
    {
        return GetOneOrTwoCharacterToken(input, ref index, '|', '|', TokenType.BitwiseOr, TokenType.LogicalOr);
    }

    /// <summary>
    /// Only == is accepted: a lone = followed by another character, or = at the end of input,
    /// throws, because no single-character token is defined for it here.
    /// </summary>
    static Token GetEquals(string input, ref int index)
    {
        if (index >= input.Length)
        {
            throw new UnexpectedEndOfInputException("=", index);
        }

        if (input[index] != '=')
        {
            throw new UnexpectedCharacterException("=", input[index], index);
        }

        if (index + 1 >= input.Length)
        {
            throw new UnexpectedEndOfInputException("=", index + 1);
        }

        if (input[index + 1] != '=')
        {
            throw new UnexpectedCharacterException("=", input[index + 1], index + 1);
        }

        var token = Token.Create(TokenType.Equals, input.Substring(index, 2), index);
        index += 2;
        return token;
    }

    /// <summary>
    /// A following = yields GreatherThanOrEquals, a following &gt; yields BitshiftRight, and
    /// anything else, or the end of input, gives a single GreaterThan of length 1.
    /// </summary>
    static Token GetGreaterThanOrGreaterThanEqualsOrBitShiftRight(string input, ref int index)
    {
        return GetOneOrTwoTwoChoiceCharacterToken(input, ref index, '>', '=', '>', TokenType.GreaterThan, TokenType.GreatherThanOrEquals, TokenType.BitshiftRight);
    }

    static Token GetLessThanOrLessThanEqualsOrBitShiftLeft(string input, ref int index)
    {
        return GetOneOrTwoTwoChoiceCharacterToken(input, ref index, '<', '=', '<', TokenType.LessThan, TokenType.LessThanOrEquals, TokenType.BitshiftLeft);
    }

    static Token GetIntOrFloatOrIdentifierOrKeyword(string input, ref int index)
    {
        if (index >= input.Length)
        {
            throw new UnexpectedEndOfInputException("digit or identifier-start", index);
        }

        char c = input[index];
        if (IsDigitCharacter(c))
        {
            return GetIntOrFloat(input, ref index);
        }
        if (IsIdentifierCharacterStart(c))
        {
            return GetIdentifierOrKeyword(input, ref index);
        }
        throw new UnexpectedCharacterException("digit or identifier-start", c, index);
    }

    /// <summary>
    /// Reads digits with char.IsDigit, which also accepts decimal digits from other scripts. A
    /// number never includes a sign, since + and - are their own tokens.
    /// </summary>
    static Token GetIntOrFloat(string input, ref int index)
    {
        if (index >= input.Length)
        {
            throw new UnexpectedEndOfInputException("digit", index);
        }

        if (!IsDigitCharacter(input[index]))
        {
            throw new UnexpectedCharacterException("digit", input[index], index);
        }

        var stringBuilder = new StringBuilder();
        stringBuilder.Append(input[index]);
        int currentLength = 1;
        while (index + currentLength < input.Length && IsDigitCharacter(input[index + currentLength]))
        {
            // Integer value.
            stringBuilder.Append(input[index + currentLength]);
            ++currentLength;
        }

        // A fraction is taken only when the dot is followed by a digit. For example, 12.5 gives
        // one FloatLiteral; 12.x gives IntLiteral 12, Dot and Identifier x; and 3. gives
        // IntLiteral 3 and then Dot.
        if (index + currentLength < input.Length && input[index + currentLength] == '.' && index + currentLength + 1 < input.Length && IsDigitCharacter(input[index + currentLength + 1]))
        {
            // Float value.
            stringBuilder.Append(input[index + currentLength]);
            ++currentLength;

            // The digit already checked after the dot is appended before the loop, so a float
            // always has at least one fractional digit.
            stringBuilder.Append(input[index + currentLength]);
            ++currentLength;

            while (index + currentLength < input.Length && IsDigitCharacter(input[index + currentLength]))
            {
                stringBuilder.Append(input[index + currentLength]);
                ++currentLength;
            }

            var floatToken = Token.Create(TokenType.FloatLiteral, stringBuilder.ToString(), index);
            index += currentLength;
            return floatToken;
        }

        var token = Token.Create(TokenType.IntLiteral, stringBuilder.ToString(), index);
        index += currentLength;
        return token;
    }

    /// <summary>
    /// Identifiers start with a letter or underscore and continue with those or digits. The whole
    /// word is then matched exactly, so true and false become BooleanLiteral and Vector2 to Vector4
    /// get their own token types, while True or vector3 stay identifiers.
    /// </summary>
    static Token GetIdentifierOrKeyword(string input, ref int index)
    {
        if (index >= input.Length)
        {
            throw new UnexpectedEndOfInputException("identifier-start", index);
        }

        if (!IsIdentifierCharacterStart(input[index]))
        {
            throw new UnexpectedCharacterException("identifier-start", input[index], index);
        }

        var stringBuilder = new StringBuilder();
        stringBuilder.Append(input[index]);
        int currentLength = 1;
        while (index + currentLength < input.Length && IsIdentifierCharacter(input[index + currentLength]))
        {
            stringBuilder.Append(input[index + currentLength]);
            ++currentLength;
        }
        string data = stringBuilder.ToString();

        TokenType type;
        switch (data)
        {
            case "true":
            case "false":
                type = TokenType.BooleanLiteral;
                break;
            case "Vector2":
                type = TokenType.Vector2;
                break;
            case "Vector3":
                type = TokenType.Vector3;
                break;
            case "Vector4":
                type = TokenType.Vector4;
                break;
            default:
                type = TokenType.Identifier;
                break;
        }

        // The token records the start position, and index is moved past the word only after the
        // token is created.
        var token = Token.Create(type, data, index);
        index += currentLength;
        return token;
    }

    /// <summary>
    /// Consumes first, and also second when it follows directly. For example, &amp;&amp; forms
    /// LogicalAnd, while &amp; followed by anything else, or at the end of input, is BitwiseAnd
    /// with length 1.
    /// </summary>
    static Token GetOneOrTwoCharacterToken(string input, ref int index, char first, char second, TokenType oneCharacterToken, TokenType twoCharacterToken)
    {
        // These checks matter only for direct calls; when called from TryGetToken, the current
        // character is already first.
        if (index >= input.Length)
        {
            throw new UnexpectedEndOfInputException(first.ToString(), index);
        }

        if (input[index] != first)
        {
            throw new UnexpectedCharacterException(first.ToString(), input[index], index);
        }

        Token token;
        int length = 1;
        if (index + 1 < input.Length && input[index + 1] == second)
        {
            token = Token.Create(twoCharacterToken, input.Substring(index, 2), index);
            ++length;
        }
        else
        {
            token = Token.Create(oneCharacterToken, input.Substring(index, 1), index);
        }

        index += length;
        return token;
    }

    /// <summary>
    /// Same lookahead with two possible second characters. secondA is tested before secondB, and
    /// the nullable token records whether either one matched.
    /// </summary>
    static Token GetOneOrTwoTwoChoiceCharacterToken(string input, ref int index, char first, char secondA, char secondB, TokenType oneCharacterToken, TokenType twoCharacterTokenA, TokenType twoCharacterTokenB)
    {
        if (index >= input.Length)
        {
            throw new UnexpectedEndOfInputException(first.ToString(), index);
        }

        if (input[index] != first)
        {
            throw new UnexpectedCharacterException(first.ToString(), input[index], index);
        }

        int length = 1;
        Token? token = null;
        if (index + 1 < input.Length)
        {
            char c = input[index + 1];
            if (c == secondA)
            {
                token = Token.Create(twoCharacterTokenA, input.Substring(index, 2), index);
                ++length;
            }
            else if (c == secondB)
            {
                token = Token.Create(twoCharacterTokenB, input.Substring(index, 2), index);
                ++length;
            }
        }

        if (!token.HasValue)
        {
            token = Token.Create(oneCharacterToken, input.Substring(index, 1), index);
        }

        index += length;
        return token.Value;
    }

    static bool IsIdentifierCharacter(char c)
    {
        return IsDigitCharacter(c) || IsIdentifierCharacterStart(c);
    }

    static bool IsIdentifierCharacterStart(char c)
    {
        return c == '_' || IsLetterCharacter(c);
    }

    /// <summary>
    /// Letters are limited to ASCII a to z and A to Z, unlike digits, which use char.IsDigit.
    /// </summary>
    static bool IsLetterCharacter(char c)
    {
        return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
    }

    static bool IsDigitCharacter(char c)
    {
        return char.IsDigit(c);
    }

    static bool IsWhiteSpaceCharacter(char c)
    {
        return char.IsWhiteSpace(c);
    }
}
}
