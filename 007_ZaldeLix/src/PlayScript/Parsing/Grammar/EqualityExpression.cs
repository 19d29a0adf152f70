/*
 * Builds and works with tree nodes for "==" and "!=" over relational expressions. A node without a
 * right operand passes everything through to its left operand. Parsing recurses on the right, so
 * "a == b != c" nests as a == (b != c), and the inner comparison yields Bool, which the outer left
 * operand must then be compatible with. Type checking allows any pair whose Combine result is not
 * None, and an actual comparison always types as Bool. Constant folding requires both sides to
 * have exactly the same type.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    public class EqualityExpression : ASTNode
    {
        /// <summary>
        /// Typed as ASTNode so Reduce can replace the parsed relational node with its reduced form
        /// or a literal.
        /// </summary>
        public ASTNode RelationalExpression { get; private set; }
        /// <summary>
        /// Null when no equality operator followed. Otherwise it holds the rest of the chain as
        /// another EqualityExpression.
        /// </summary>
        public ASTNode SecondaryEqualityExpression { get; private set; }
        /// <summary>
        /// Either an Equals or a NotEquals token, or default(Token) when there is no right operand.
        /// </summary>
        public Token Operator { get; private set; }

        /// <summary>
        /// Empty for a pass-through node; otherwise Equals or NotEquals as the enum name.
        /// </summary>
        public override string OperationString
        {
            get
            {
                if (SecondaryEqualityExpression == null)
                {
                    return string.Empty;
                }
                return Operator.Type.ToString();
            }
        }

        public EqualityExpression(ASTNode relationalExpression, ASTNode secondaryEqualityExpression, Token @operator)
        {
            this.RelationalExpression = relationalExpression;
            this.SecondaryEqualityExpression = secondaryEqualityExpression;
            this.Operator = @operator;
        }

        /// <summary>
        /// The left side is evaluated before the right, and the two values are then compared by
        /// Operate.
        /// </summary>
        public override PlayScriptValue Evaluate(Environment environment)
        {
            PlayScriptValue relationalExpression = RelationalExpression.Evaluate(environment);
            if (SecondaryEqualityExpression == null)
            {
                return relationalExpression;
            }
            return Operate(relationalExpression, SecondaryEqualityExpression.Evaluate(environment));
        }

        /// <summary>
        /// Maps the token to the matching comparison on PlayScriptValue. The parser only stores
        /// Equals or NotEquals, so the default branch needs a node built directly with another
        /// token.
        /// </summary>
        private PlayScriptValue Operate(PlayScriptValue a, PlayScriptValue b)
        {
            switch (Operator.Type)
            {
                case TokenType.Equals:
                    return PlayScriptValue.Equals(a, b);
                case TokenType.NotEquals:
                    return PlayScriptValue.NotEquals(a, b);
                default:
                    throw new UnknownOperatorException(Operator, "EqualityExpression");
            }
        }

        /// <summary>
        /// A binary node reports its operator's position; a pass-through node reports its
        /// operand's.
        /// </summary>
        public override int GetIndex()
        {
            if (SecondaryEqualityExpression == null)
            {
                return RelationalExpression.GetIndex();
            }
            return Operator.StartIndex;
        }

        /// <summary>
        /// Folding needs both sides constant and their types, taken with a null environment,
        /// exactly equal. This is stricter than GetType, which accepts any pair whose Combine is
        /// not None, so some well-typed constant comparisons are not folded.
        /// </summary>
        public override bool GetIsConstant()
        {
            bool op1IsConstant = RelationalExpression.GetIsConstant();
            if (SecondaryEqualityExpression == null)
            {
                return op1IsConstant;
            }
            return op1IsConstant
                   && SecondaryEqualityExpression.GetIsConstant()
                   && RelationalExpression.GetType(null) == SecondaryEqualityExpression.GetType(null);
        }

        /// <summary>
        /// A pair whose Combine gives None is reported as a bad right operand, with the left type
        /// as the expected one. Any accepted pair yields Bool, whatever the operand types.
        /// </summary>
        public override PlayScriptValueType GetType(Environment environment)
        {
            PlayScriptValueType relationalExpressionType = RelationalExpression.GetType(environment);
            if (SecondaryEqualityExpression == null)
            {
                return relationalExpressionType;
            }
            PlayScriptValueType secondaryEqualityExpressionType = SecondaryEqualityExpression.GetType(environment);
            if (relationalExpressionType.Combine(secondaryEqualityExpressionType) == PlayScriptValueType.None)
            {
                throw new UnexpectedTypeException("right operand", this, secondaryEqualityExpressionType, relationalExpressionType);
            }
            return PlayScriptValueType.Bool;
        }

        /// <summary>
        /// Prints the operator's own token text between the operands, without parentheses.
        /// </summary>
        public override string PrettyPrint()
        {
            if (SecondaryEqualityExpression == null)
            {
                return RelationalExpression.PrettyPrint();
            }
            return string.Format("{0} {1} {2}",
                RelationalExpression.PrettyPrint(),
                Operator.Value,
                SecondaryEqualityExpression.PrettyPrint());
        }

        /// <summary>
        /// A foldable node becomes a literal through Evaluate(null). Otherwise the children are
        /// reduced in place, and a pass-through node is replaced by its reduced child.
        /// </summary>
        public override ASTNode Reduce()
        {
            if (GetIsConstant())
            {
                return new SimpleLiteral(Evaluate(null));
            }
            RelationalExpression = RelationalExpression.Reduce();
            if (SecondaryEqualityExpression == null)
            {
                return RelationalExpression;
            }
            SecondaryEqualityExpression = SecondaryEqualityExpression.Reduce();
            return this;
        }

        /// <summary>
        /// Fails only when the leading relational expression fails. After an equality operator is
        /// accepted, the right side is read with Parse and is required.
        /// </summary>
        public static bool TryParse(TokenStream tokens, out EqualityExpression equalityExpression)
        {
            equalityExpression = null;

            RelationalExpression relationalExpression;
            if (!ZaldeLix.PlayScript.Parsing.Grammar.RelationalExpression.TryParse(tokens, out relationalExpression))
            {
                return false;
            }

            EqualityExpression secondaryEqualityExpression = null;
            Token @operator = default(Token);
            // Only one operator is consumed here; any further "==" or "!=" is handled by the
            // recursive Parse call, giving right nesting.
            if (
                tokens.IsCurrent(TokenType.Equals)
                || tokens.IsCurrent(TokenType.NotEquals))
            {
                @operator = tokens.Accept();
                secondaryEqualityExpression = Parse(tokens);
            }

            equalityExpression = new EqualityExpression(relationalExpression, secondaryEqualityExpression, @operator);
            return true;

        }

        /// <summary>
        /// Same logic as TryParse, with the first operand required as well.
        /// </summary>
        public static EqualityExpression Parse(TokenStream tokens)
        {
            RelationalExpression relationalExpression = ZaldeLix.PlayScript.Parsing.Grammar.RelationalExpression.Parse(tokens);
            EqualityExpression secondaryEqualityExpression = null;
            Token @operator = default(Token);
            if (
                tokens.IsCurrent(TokenType.Equals)
                || tokens.IsCurrent(TokenType.NotEquals))
            {
                @operator = tokens.Accept();
                secondaryEqualityExpression = Parse(tokens);
            }
            return new EqualityExpression(relationalExpression, secondaryEqualityExpression, @operator);
        }

        /// <summary>
        /// The second child is null when there is no comparison.
        /// </summary>
        public override string GetGraphwiz(Environment environment=null, int indent=0)
        {
            return this.GetGraphwiz(environment, indent, new[] { RelationalExpression, SecondaryEqualityExpression });
        }
    }
}
