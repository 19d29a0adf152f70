/*
 * Builds and works with tree nodes for bitwise AND, whose operands are equality expressions, so
 * equality binds tighter than "&". A node with no right operand passes everything through to its
 * left operand. Chains are parsed right-recursively: the right operand is itself a
 * BitwiseAndExpression, so "a & b & c" nests as a & (b & c). Both operands of an actual AND must
 * type as Int, and constant folding is limited to operands that type as Int.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    public class BitwiseAndExpression : ASTNode
    {
        /// <summary>
        /// Typed as ASTNode so that Reduce can replace the parsed EqualityExpression with a reduced
        /// node or a literal.
        /// </summary>
        public ASTNode EqualityExpression { get; private set; }
        /// <summary>
        /// Null when no "&amp;" followed the left operand. Otherwise it holds the rest of the chain
        /// to the right.
        /// </summary>
        public ASTNode SecondaryBitwiseAndExpression { get; private set; }
        public Token Operator { get; private set; }

        /// <summary>
        /// Empty for a pass-through node; otherwise the enum name of the operator token type.
        /// </summary>
        public override string OperationString
        {
            get
            {
                if (SecondaryBitwiseAndExpression == null)
                {
                    return string.Empty;
                }
                return Operator.Type.ToString();
            }
        }

        public BitwiseAndExpression(ASTNode equalityExpression, ASTNode secondaryBitwiseAndExpression, Token @operator)
        {
            this.EqualityExpression = equalityExpression;
            this.SecondaryBitwiseAndExpression = secondaryBitwiseAndExpression;
            this.Operator = @operator;
        }

        /// <summary>
        /// The left operand is evaluated first, and the result is a plain pass-through when there
        /// is no right operand.
        /// </summary>
        public override PlayScriptValue Evaluate(Environment environment)
        {
            PlayScriptValue equalityExpression = EqualityExpression.Evaluate(environment);
            if (SecondaryBitwiseAndExpression == null)
            {
                return equalityExpression;
            }
            return PlayScriptValue.BitwiseAnd(equalityExpression, SecondaryBitwiseAndExpression.Evaluate(environment));
        }

        /// <summary>
        /// A binary node reports the position of its "&amp;" token rather than that of its left
        /// operand.
        /// </summary>
        public override int GetIndex()
        {
            if (SecondaryBitwiseAndExpression == null)
            {
                return EqualityExpression.GetIndex();
            }
            return Operator.StartIndex;
        }

        /// <summary>
        /// Beyond both sides being constant, both must type as Int with a null environment.
        /// Constant operands that fail this are not folded into a literal, and Reduce descends into
        /// them instead. When both sides type as Int, 6 &amp; 3 folds to 2.
        /// </summary>
        public override bool GetIsConstant()
        {
            bool op1IsConstant = EqualityExpression.GetIsConstant();
            if (SecondaryBitwiseAndExpression == null)
            {
                return op1IsConstant;
            }
            return op1IsConstant
                   && SecondaryBitwiseAndExpression.GetIsConstant()
                   && EqualityExpression.GetType(null) == PlayScriptValueType.Int
                   && SecondaryBitwiseAndExpression.GetType(null) == PlayScriptValueType.Int;
        }

        /// <summary>
        /// Rejects any non-Int operand, checking the left side before typing the right. A valid AND
        /// is always Int.
        /// </summary>
        public override PlayScriptValueType GetType(Environment environment)
        {
            PlayScriptValueType equalityExpressionType = EqualityExpression.GetType(environment);
            if (SecondaryBitwiseAndExpression == null)
            {
                return equalityExpressionType;
            }

            if (equalityExpressionType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("left operand", this, equalityExpressionType, PlayScriptValueType.Int);
            }

            PlayScriptValueType secondaryBitwiseAndExpressionType = SecondaryBitwiseAndExpression.GetType(environment);
            if (secondaryBitwiseAndExpressionType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("right operand", this, secondaryBitwiseAndExpressionType, PlayScriptValueType.Int);
            }

            return PlayScriptValueType.Int;
        }

        /// <summary>
        /// Prints a fixed " &amp; " separator rather than the token text, and adds no parentheses.
        /// </summary>
        public override string PrettyPrint()
        {
            if (SecondaryBitwiseAndExpression == null)
            {
                return EqualityExpression.PrettyPrint();
            }
            return string.Format("{0} & {1}",
                EqualityExpression.PrettyPrint(),
                SecondaryBitwiseAndExpression.PrettyPrint());
        }

        /// <summary>
        /// Either folds the whole node into a literal, or reduces the children in place, returning
        /// the reduced left child when there is no right operand.
        /// </summary>
        public override ASTNode Reduce()
        {
            if (GetIsConstant())
            {
                return new SimpleLiteral(Evaluate(null));
            }
            EqualityExpression = EqualityExpression.Reduce();
            if (SecondaryBitwiseAndExpression == null)
            {
                return EqualityExpression;
            }
            SecondaryBitwiseAndExpression = SecondaryBitwiseAndExpression.Reduce();
            return this;
        }

        /// <summary>
        /// Returns false only if the first equality expression fails. A right operand after "&amp;"
        /// is read with Parse and is therefore required.
        /// </summary>
        public static bool TryParse(TokenStream tokens, out BitwiseAndExpression bitwiseAndExpression)
        {
            bitwiseAndExpression = null;

            EqualityExpression equalityExpression;
            if (!ZaldeLix.PlayScript.Parsing.Grammar.EqualityExpression.TryParse(tokens, out equalityExpression))
            {
                return false;
            }

            BitwiseAndExpression secondaryBitwiseAndExpression = null;
            Token @operator = default(Token);
            // Recursing into Parse here, instead of looping, is what makes the chain nest to the
            // right.
            if (tokens.IsCurrent(TokenType.BitwiseAnd))
            {
                @operator = tokens.Accept();
                secondaryBitwiseAndExpression = Parse(tokens);
            }

            bitwiseAndExpression = new BitwiseAndExpression(equalityExpression, secondaryBitwiseAndExpression, @operator);
            return true;

        }

        /// <summary>
        /// Same shape as TryParse, but every operand is required.
        /// </summary>
        public static BitwiseAndExpression Parse(TokenStream tokens)
        {
            EqualityExpression equalityExpression = ZaldeLix.PlayScript.Parsing.Grammar.EqualityExpression.Parse(tokens);
            BitwiseAndExpression secondaryBitwiseAndExpression = null;
            Token @operator = default(Token);
            if (tokens.IsCurrent(TokenType.BitwiseAnd))
            {
                @operator = tokens.Accept();
                secondaryBitwiseAndExpression = Parse(tokens);
            }
            return new BitwiseAndExpression(equalityExpression, secondaryBitwiseAndExpression, @operator);
        }

        /// <summary>
        /// The child list holds a null second entry for a pass-through node.
        /// </summary>
        public override string GetGraphwiz(Environment environment=null, int indent=0)
        {
            return this.GetGraphwiz(environment, indent, new[] { EqualityExpression, SecondaryBitwiseAndExpression });
        }
    }
}
