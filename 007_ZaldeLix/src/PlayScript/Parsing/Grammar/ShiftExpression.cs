/*
 * Parses, types, prints and evaluates the bit-shift level of PlayScript expressions. Parsing reads
 * one ArithmeticExpression, then wraps the tree built so far as the left operand for each << or >>
 * token, giving a left-leaning tree. A node without a right operand is a pass-through: every
 * method defers to its left operand, and Reduce removes the wrapper. With a right operand, both
 * sides must type as Int. Reduce folds a fully constant Int node into a SimpleLiteral; otherwise
 * it reduces the children in place.
 */
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    /// <summary>
    /// The &lt;&lt; and &gt;&gt; level, between the relational and the additive ones. Chains group
    /// to the left: a &lt;&lt; b &lt;&lt; c is (a &lt;&lt; b) &lt;&lt; c.
    /// </summary>
    public class ShiftExpression : ASTNode
    {
        /// <summary>
        /// An ArithmeticExpression on the innermost node; on later links, the ShiftExpression built
        /// so far.
        /// </summary>
        public ASTNode PrimaryExpression { get; private set; }
        /// <summary>
        /// Null marks a pass-through node that holds only the left operand.
        /// </summary>
        public ASTNode SecondaryArithmeticExpression { get; private set; }
        /// <summary>
        /// default(Token) on pass-through nodes, so it is read only when a right operand exists.
        /// </summary>
        public Token Operator { get; private set; }

        public override string OperationString
        {
            get
            {
                // Checked first because a pass-through node's Operator is default(Token) and would
                // report a meaningless type.
                if (SecondaryArithmeticExpression == null)
                {
                    return string.Empty;
                }
                return Operator.Type.ToString();
            }
        }

        public ShiftExpression(ASTNode primaryExpression, ASTNode secondaryArithmeticExpression, Token @operator)
        {
            this.PrimaryExpression = primaryExpression;
            this.SecondaryArithmeticExpression = secondaryArithmeticExpression;
            this.Operator = @operator;
        }

        public override PlayScriptValue Evaluate(Environment environment)
        {
            // The left side is evaluated before the right, and the right only when it exists.
            PlayScriptValue first = PrimaryExpression.Evaluate(environment);
            if (SecondaryArithmeticExpression == null)
            {
                return first;
            }
            PlayScriptValue second = SecondaryArithmeticExpression.Evaluate(environment);
            switch (Operator.Type)
            {
                case TokenType.BitshiftLeft:
                    return PlayScriptValue.BitShiftLeft(first, second);
                case TokenType.BitshiftRight:
                    return PlayScriptValue.BitShiftRight(first, second);
                // ParseRest builds nodes only for the two shift tokens, so this is reached only by
                // a node constructed with another token.
                default:
                    throw new UnknownOperatorException(Operator, "ShiftExpression");
            }
        }

        public override int GetIndex()
        {
            if (SecondaryArithmeticExpression == null)
            {
                // A real shift reports the operator's start; a pass-through defers to its operand.
                return PrimaryExpression.GetIndex();
            }
            return Operator.StartIndex;
        }

        /// <summary>
        /// Like the bitwise levels, folds only Int operands, so GetType reports a type error
        /// instead of Reduce throwing.
        /// </summary>
        public override bool GetIsConstant()
        {
            // The && chain asks for operand types only once both sides are constant, and does so
            // with a null environment.
            bool op1IsConstant = PrimaryExpression.GetIsConstant();
            if (SecondaryArithmeticExpression == null)
            {
                return op1IsConstant;
            }
            return op1IsConstant
                   && SecondaryArithmeticExpression.GetIsConstant()
                   && PrimaryExpression.GetType(null) == PlayScriptValueType.Int
                   && SecondaryArithmeticExpression.GetType(null) == PlayScriptValueType.Int;
        }

        public override PlayScriptValueType GetType(Environment environment)
        {
            PlayScriptValueType primaryType = PrimaryExpression.GetType(environment);
            if (SecondaryArithmeticExpression == null)
            {
                return primaryType;
            }
            // The left operand is checked before the right is typed, so when both are wrong only
            // the left error is thrown.
            if (primaryType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("left operand", this, primaryType, PlayScriptValueType.Int);
            }
            PlayScriptValueType secondaryType = SecondaryArithmeticExpression.GetType(environment);
            if (secondaryType != PlayScriptValueType.Int)
            {
                throw new UnexpectedTypeException("right operand", this, secondaryType, PlayScriptValueType.Int);
            }
            return PlayScriptValueType.Int;
        }

        public override string PrettyPrint()
        {
            if (SecondaryArithmeticExpression == null)
            {
                return PrimaryExpression.PrettyPrint();
            }
            // No parentheses are added; the tree for (a << b) << c prints as "a << b << c", which
            // parses back to the same grouping.
            return string.Format("{0} {1} {2}", PrimaryExpression.PrettyPrint(), Operator.Value, SecondaryArithmeticExpression.PrettyPrint());
        }

        public override ASTNode Reduce()
        {
            if (GetIsConstant())
            {
                // The whole subtree is replaced by one literal holding the evaluated result, with
                // no environment.
                return new SimpleLiteral(Evaluate(null));
            }
            // The children are replaced in place, so this node is changed and not copied.
            PrimaryExpression = PrimaryExpression.Reduce();
            if (SecondaryArithmeticExpression == null)
            {
                // Returning the child drops the pass-through wrapper from the tree.
                return PrimaryExpression;
            }
            SecondaryArithmeticExpression = SecondaryArithmeticExpression.Reduce();
            return this;
        }

        public static bool TryParse(TokenStream tokens, out ShiftExpression shiftExpression)
        {
            shiftExpression = null;
            ArithmeticExpression arithmeticExpression;
            // Only the first operand is tried; right operands in ParseRest come from
            // ArithmeticExpression.Parse, not TryParse.
            if (!ArithmeticExpression.TryParse(tokens, out arithmeticExpression))
            {
                return false;
            }
            // Succeeds even with no shift operator; the result is then a pass-through node.
            shiftExpression = ParseRest(tokens, arithmeticExpression);
            return true;
        }

        public static ShiftExpression Parse(TokenStream tokens)
        {
            return ParseRest(tokens, ArithmeticExpression.Parse(tokens));
        }

        /// <summary>
        /// Each further operator wraps the tree built so far as its left operand.
        /// </summary>
        static ShiftExpression ParseRest(TokenStream tokens, ArithmeticExpression first)
        {
            // The pass-through wrapper gives the loop a ShiftExpression to wrap from the first
            // iteration.
            ShiftExpression shiftExpression = new ShiftExpression(first, null, default(Token));
            while (tokens.IsCurrent(TokenType.BitshiftLeft) || tokens.IsCurrent(TokenType.BitshiftRight))
            {
                Token @operator = tokens.Accept();
                // Example: for a << b >> c, the first pass builds S1 = (wrapper(a), b, <<) and the
                // second builds S2 = (S1, c, >>).
                shiftExpression = new ShiftExpression(shiftExpression, ArithmeticExpression.Parse(tokens), @operator);
            }
            return shiftExpression;
        }

        public override string GetGraphwiz(Environment environment, int indent)
        {
            // Gives both operands to the shared helper; the right one is null on pass-through
            // nodes.
            return GetGraphwiz(environment, indent, PrimaryExpression, SecondaryArithmeticExpression);
        }
    }
}
