/*
 * Builds and works with tree nodes for bitwise OR, the loosest of the three bitwise levels: its
 * operands are XOR expressions, which in turn contain AND expressions. A node with no right
 * operand stands for its left operand alone. Parsing recurses on the right, so "a | b | c" becomes
 * a | (b | c), with the right operand being another BitwiseOrExpression. Type checking accepts
 * only Int on both sides of an actual OR, and the same Int requirement limits constant folding.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    public class BitwiseOrExpression : ASTNode
    {
        /// <summary>
        /// Typed as ASTNode so Reduce can swap the parsed XOR node for its reduced form or a
        /// literal.
        /// </summary>
        public ASTNode BitwiseXorExpression { get; private set; }
        /// <summary>
        /// Null when the input had no "|" after the left operand. Otherwise it holds the remainder
        /// of the chain.
        /// </summary>
        public ASTNode SecondaryBitwiseOrExpression { get; private set; }
        public Token Operator { get; private set; }

        /// <summary>
        /// Empty for a pass-through node; otherwise the operator token type's enum name.
        /// </summary>
        public override string OperationString
        {
            get
            {
                if (SecondaryBitwiseOrExpression == null)
                {
                    return string.Empty;
                }
                return Operator.Type.ToString();
            }
        }

        public BitwiseOrExpression(ASTNode bitwiseXorExpression, ASTNode secondaryBitwiseOrExpression, Token @operator)
        {
            this.BitwiseXorExpression = bitwiseXorExpression;
            this.SecondaryBitwiseOrExpression = secondaryBitwiseOrExpression;
            this.Operator = @operator;
        }

        /// <summary>
        /// Evaluates the left side first. The OR is applied only when a right side exists.
        /// </summary>
        public override PlayScriptValue Evaluate(Environment environment)
        {
            PlayScriptValue bitwiseXorExpression = BitwiseXorExpression.Evaluate(environment);
            if (SecondaryBitwiseOrExpression == null)
            {
                return bitwiseXorExpression;
            }
            return PlayScriptValue.BitwiseOr(bitwiseXorExpression, SecondaryBitwiseOrExpression.Evaluate(environment));
        }

        /// <summary>
        /// A binary node points at its "|" token; a pass-through node reports its operand's
        /// position.
        /// </summary>
        public override int GetIndex()
        {
            if (SecondaryBitwiseOrExpression == null)
            {
                return BitwiseXorExpression.GetIndex();
            }
            return Operator.StartIndex;
        }

        /// <summary>
        /// Both sides must be constant and must type as Int with no environment. Only then does
        /// Reduce fold the node. When both sides type as Int, 5 | 2 folds to 7.
        /// </summary>
        public override bool GetIsConstant()
        {
            bool op1IsConstant = BitwiseXorExpression.GetIsConstant();
            if (SecondaryBitwiseOrExpression == null)
            {
                return op1IsConstant;
            }
            return op1IsConstant
                   && SecondaryBitwiseOrExpression.GetIsConstant()
                   && BitwiseXorExpression.GetType(null) == PlayScriptValueType.Int
                   && SecondaryBitwiseOrExpression.GetType(null) == PlayScriptValueType.Int;
        }

        /// <summary>
        /// The left operand's type is checked before the right one is computed, and any non-Int
        /// operand throws. A valid OR is Int.
        /// </summary>
        public override PlayScriptValueType GetType(Environment environment)
        {
            PlayScriptValueType bitwiseXorExpressionType = BitwiseXorExpression.GetType(environment);
            if (SecondaryBitwiseOrExpression == null)
            {
                return bitwiseXorExpressionType;
            }

            if (bitwiseXorExpressionType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("left operand", this, bitwiseXorExpressionType, PlayScriptValueType.Int);
            }

            PlayScriptValueType secondaryBitwiseOrExpressionType = SecondaryBitwiseOrExpression.GetType(environment);
            if (secondaryBitwiseOrExpressionType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("right operand", this, secondaryBitwiseOrExpressionType, PlayScriptValueType.Int);
            }

            return PlayScriptValueType.Int;
        }

        /// <summary>
        /// Uses a fixed " | " separator and adds no grouping parentheses.
        /// </summary>
        public override string PrettyPrint()
        {
            if (SecondaryBitwiseOrExpression == null)
            {
                return BitwiseXorExpression.PrettyPrint();
            }
            return string.Format("{0} | {1}",
                BitwiseXorExpression.PrettyPrint(),
                SecondaryBitwiseOrExpression.PrettyPrint());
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
            BitwiseXorExpression = BitwiseXorExpression.Reduce();
            if (SecondaryBitwiseOrExpression == null)
            {
                return BitwiseXorExpression;
            }
            SecondaryBitwiseOrExpression = SecondaryBitwiseOrExpression.Reduce();
            return this;
        }

        /// <summary>
        /// Fails only when the leading XOR expression fails. After "|" is accepted, the right side
        /// is read with Parse and must be present.
        /// </summary>
        public static bool TryParse(TokenStream tokens, out BitwiseOrExpression bitwiseOrExpression)
        {
            bitwiseOrExpression = null;

            BitwiseXorExpression bitwiseXorExpression;
            if (!ZaldeLix.PlayScript.Parsing.Grammar.BitwiseXorExpression.TryParse(tokens, out bitwiseXorExpression))
            {
                return false;
            }

            BitwiseOrExpression secondaryBitwiseOrExpression = null;
            Token @operator = default(Token);
            // The recursive Parse call on the right side produces the right-nested shape.
            if (tokens.IsCurrent(TokenType.BitwiseOr))
            {
                @operator = tokens.Accept();
                secondaryBitwiseOrExpression = Parse(tokens);
            }

            bitwiseOrExpression = new BitwiseOrExpression(bitwiseXorExpression, secondaryBitwiseOrExpression, @operator);
            return true;

        }

        /// <summary>
        /// Like TryParse, except the first operand is required as well.
        /// </summary>
        public static BitwiseOrExpression Parse(TokenStream tokens)
        {
            BitwiseXorExpression bitwiseXorExpression = ZaldeLix.PlayScript.Parsing.Grammar.BitwiseXorExpression.Parse(tokens);
            BitwiseOrExpression secondaryBitwiseOrExpression = null;
            Token @operator = default(Token);
            if (tokens.IsCurrent(TokenType.BitwiseOr))
            {
                @operator = tokens.Accept();
                secondaryBitwiseOrExpression = Parse(tokens);
            }
            return new BitwiseOrExpression(bitwiseXorExpression, secondaryBitwiseOrExpression, @operator);
        }

        /// <summary>
        /// Passes both operands as children, the second being null for a pass-through node.
        /// </summary>
        public override string GetGraphwiz(Environment environment=null, int indent=0)
        {
            return this.GetGraphwiz(environment, indent, new[] { BitwiseXorExpression, SecondaryBitwiseOrExpression });
        }
    }
}
