/*
 * Builds and works with tree nodes for bitwise XOR, which sits between OR and AND in precedence:
 * its operands are AND expressions, and XOR expressions are in turn the operands of OR. A node
 * whose right operand is null simply stands for its left operand. The parser recurses on the
 * right, so "a ^ b ^ c" nests as a ^ (b ^ c). Both sides of an actual XOR must type as Int, and
 * only such constant pairs are folded into literals.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    public class BitwiseXorExpression : ASTNode
    {
        /// <summary>
        /// Typed as ASTNode so Reduce can replace the parsed AND node with its reduced form or a
        /// literal.
        /// </summary>
        public ASTNode BitwiseAndExpression { get; private set; }
        /// <summary>
        /// Null when no "^" followed. Otherwise it holds the rest of the chain as another XOR node.
        /// </summary>
        public ASTNode SecondaryBitwiseXorExpression { get; private set; }
        public Token Operator { get; private set; }

        /// <summary>
        /// Empty for a pass-through node; otherwise the enum name of the operator token type.
        /// </summary>
        public override string OperationString
        {
            get
            {
                if (SecondaryBitwiseXorExpression == null)
                {
                    return string.Empty;
                }
                return Operator.Type.ToString();
            }
        }

        public BitwiseXorExpression(ASTNode bitwiseAndExpression, ASTNode secondaryBitwiseXorExpression, Token @operator)
        {
            this.BitwiseAndExpression = bitwiseAndExpression;
            this.SecondaryBitwiseXorExpression = secondaryBitwiseXorExpression;
            this.Operator = @operator;
        }

        /// <summary>
        /// The left operand is evaluated before the right. The result passes through unchanged when
        /// there is no right side.
        /// </summary>
        public override PlayScriptValue Evaluate(Environment environment)
        {
            PlayScriptValue bitwiseAndExpression = BitwiseAndExpression.Evaluate(environment);
            if (SecondaryBitwiseXorExpression == null)
            {
                return bitwiseAndExpression;
            }
            return PlayScriptValue.Xor(bitwiseAndExpression, SecondaryBitwiseXorExpression.Evaluate(environment));
        }

        /// <summary>
        /// A binary node reports its "^" token's position; a pass-through node reports its
        /// operand's.
        /// </summary>
        public override int GetIndex()
        {
            if (SecondaryBitwiseXorExpression == null)
            {
                return BitwiseAndExpression.GetIndex();
            }
            return Operator.StartIndex;
        }

        /// <summary>
        /// Folding requires both sides to be constant and to type as Int when typed with a null
        /// environment. When both sides type as Int, 6 ^ 3 folds to 5. Other constant pairs stay as
        /// nodes.
        /// </summary>
        public override bool GetIsConstant()
        {
            bool op1IsConstant = BitwiseAndExpression.GetIsConstant();
            if (SecondaryBitwiseXorExpression == null)
            {
                return op1IsConstant;
            }
            return op1IsConstant
                   && SecondaryBitwiseXorExpression.GetIsConstant()
                   && BitwiseAndExpression.GetType(null) == PlayScriptValueType.Int
                   && SecondaryBitwiseXorExpression.GetType(null) == PlayScriptValueType.Int;
        }

        /// <summary>
        /// Any non-Int operand throws, with the left side checked before the right is typed. A
        /// valid XOR is Int.
        /// </summary>
        public override PlayScriptValueType GetType(Environment environment)
        {
            PlayScriptValueType bitwiseAndExpressionType = BitwiseAndExpression.GetType(environment);
            if (SecondaryBitwiseXorExpression == null)
            {
                return bitwiseAndExpressionType;
            }
            if (bitwiseAndExpressionType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("left operand", this, bitwiseAndExpressionType, PlayScriptValueType.Int);
            }

            PlayScriptValueType secondaryBitwiseXorExpressionType = SecondaryBitwiseXorExpression.GetType(environment);
            if (secondaryBitwiseXorExpressionType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("right operand", this, secondaryBitwiseXorExpressionType, PlayScriptValueType.Int);
            }

            return PlayScriptValueType.Int;
        }

        /// <summary>
        /// Emits a fixed " ^ " between the operands, without parentheses.
        /// </summary>
        public override string PrettyPrint()
        {
            if (SecondaryBitwiseXorExpression == null)
            {
                return BitwiseAndExpression.PrettyPrint();
            }
            return string.Format("{0} ^ {1}",
                BitwiseAndExpression.PrettyPrint(),
                SecondaryBitwiseXorExpression.PrettyPrint());
        }

        /// <summary>
        /// Folds to a literal when possible. Otherwise the children are reduced in place, and a
        /// pass-through node collapses to its reduced child.
        /// </summary>
        public override ASTNode Reduce()
        {
            if (GetIsConstant())
            {
                return new SimpleLiteral(Evaluate(null));
            }
            BitwiseAndExpression = BitwiseAndExpression.Reduce();
            if (SecondaryBitwiseXorExpression == null)
            {
                return BitwiseAndExpression;
            }
            SecondaryBitwiseXorExpression = SecondaryBitwiseXorExpression.Reduce();
            return this;
        }

        /// <summary>
        /// Returns false only when the leading AND expression fails. A right side after "^" is
        /// parsed with Parse, so it is mandatory.
        /// </summary>
        public static bool TryParse(TokenStream tokens, out BitwiseXorExpression bitwiseXorExpression)
        {
            bitwiseXorExpression = null;

            BitwiseAndExpression bitwiseAndExpression;
            if (!ZaldeLix.PlayScript.Parsing.Grammar.BitwiseAndExpression.TryParse(tokens, out bitwiseAndExpression))
            {
                return false;
            }

            BitwiseXorExpression secondaryBitwiseXorExpression = null;
            Token @operator = default(Token);
            // The right operand comes from a recursive Parse call, which is what nests the chain
            // to the right.
            if (tokens.IsCurrent(TokenType.Xor))
            {
                @operator = tokens.Accept();
                secondaryBitwiseXorExpression = Parse(tokens);
            }

            bitwiseXorExpression = new BitwiseXorExpression(bitwiseAndExpression, secondaryBitwiseXorExpression, @operator);
            return true;

        }

        /// <summary>
        /// Same steps as TryParse, but the first operand is required too.
        /// </summary>
        public static BitwiseXorExpression Parse(TokenStream tokens)
        {
            BitwiseAndExpression bitwiseAndExpression = ZaldeLix.PlayScript.Parsing.Grammar.BitwiseAndExpression.Parse(tokens);
            BitwiseXorExpression secondaryBitwiseXorExpression = null;
            Token @operator = default(Token);
            if (tokens.IsCurrent(TokenType.Xor))
            {
                @operator = tokens.Accept();
                secondaryBitwiseXorExpression = Parse(tokens);
            }
            return new BitwiseXorExpression(bitwiseAndExpression, secondaryBitwiseXorExpression, @operator);
        }

        /// <summary>
        /// The second child is null for a pass-through node.
        /// </summary>
        public override string GetGraphwiz(Environment environment=null, int indent=0)
        {
            return this.GetGraphwiz(environment, indent, new[] { BitwiseAndExpression, SecondaryBitwiseXorExpression });
        }
    }
}
