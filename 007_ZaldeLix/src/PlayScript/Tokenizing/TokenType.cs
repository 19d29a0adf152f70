/*
 * Kinds of PlayScript tokens. The operators run from ternary through logical, bitwise, equality,
 * relational, shift, additive and multiplicative to Not. Values are implicit from Empty = 0, so
 * inserting a member renumbers every later one.
 */
namespace ZaldeLix.PlayScript.Tokenizing
{
    public enum TokenType
    {
        Empty,
        ThenTernaryOperator,
        ElseTernaryOperator,
        LogicalOr,
        LogicalAnd,
        BitwiseOr,
        Xor,
        BitwiseAnd,
        Equals,
        NotEquals,
        LessThan,
        LessThanOrEquals,
        GreaterThan,
        GreatherThanOrEquals,
        BitshiftLeft,
        BitshiftRight,
        Plus,
        Minus,
        Multiplication,
        Division,
        Modulo,
        IntegerDivision,
        Not,
        Dot, 
        Comma,
        OpenParenthesis,
        CloseParenthesis,
        Identifier,
        IntLiteral,
        FloatLiteral,
        BooleanLiteral,
        Vector2,
        Vector3,
        Vector4,
    }
}
