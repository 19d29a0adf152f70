/*
 * Parses, type-checks and evaluates a chain of additions and subtractions over terms. The left
 * side holds everything built so far and the right side holds a single term. A lone term is still
 * wrapped in a node whose right side is null; every method checks for that null first and then
 * forwards to the term. Reduce later removes such wrappers or folds fully constant chains into a
 * literal.
 */
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar {
    /// <summary>
    /// Addition and subtraction level. The chain nests to the left, so "a - b - c" is built as
    /// (a - b) - c.
    /// </summary>
    public class ArithmeticExpression : ASTNode {
        public ASTNode ArithmeticTerm { get; private set; }
        public ASTNode SecondaryArithmeticExpression { get; private set; }
        public Token Operator { get; private set; }

        /// <summary>
        /// Empty for a pass-through node, so its DOT label shows no operator; the default Operator
        /// is never read in that case.
        /// </summary>
        public override string OperationString {
            get {
                if (SecondaryArithmeticExpression == null) {
                    return string.Empty;
                }
                return Operator.Type.ToString();
            }
        }

        public ArithmeticExpression(ASTNode arithmeticTerm, ASTNode secondaryArithmeticExpression, Token @operator)
        {
            this.ArithmeticTerm = arithmeticTerm;
            this.SecondaryArithmeticExpression = secondaryArithmeticExpression;
            this.Operator = @operator;
        }

        /// <summary>
        /// Left is evaluated before right, so 8 - 3 - 2 computes 8 - 3 = 5 first and then 5 - 2 =
        /// 3, not 8 - 1 = 7.
        /// </summary>
        public override PlayScriptValue Evaluate(Environment environment)
        {
            var first = this.ArithmeticTerm.Evaluate(environment);
            if (this.SecondaryArithmeticExpression == null)
            {
                return first;
            }

            var second = this.SecondaryArithmeticExpression.Evaluate(environment);
            return this.Operate(first, second);
        }

        PlayScriptValue Operate(PlayScriptValue first, PlayScriptValue second)
        {
            switch (this.Operator.Type)
            {
                case TokenType.Plus:
                    return PlayScriptValue.Plus(first, second);
                case TokenType.Minus:
                    return PlayScriptValue.Minus(first, second);
                // The parse loops only accept Plus or Minus, so this branch is reached only by
                // nodes built directly through the public constructor with another operator.
                default:
                    throw new UnknownOperatorException(this.Operator, "ArithmeticExpression");
            }
        }

        /// <summary>
        /// For a binary node the index is the operator's position, so in a - b - c the outer node
        /// reports the second minus.
        /// </summary>
        public override int GetIndex()
        {
            if (this.SecondaryArithmeticExpression == null)
            {
                return this.ArithmeticTerm.GetIndex();
            }
            return this.Operator.StartIndex;
        }

        public override bool GetIsConstant()
        {
            var isConstant = this.ArithmeticTerm.GetIsConstant();
            if (this.SecondaryArithmeticExpression == null)
            {
                return isConstant;
            }
            return isConstant && this.SecondaryArithmeticExpression.GetIsConstant();
        }

        public override PlayScriptValueType GetType(Environment environment)
        {
            var type = this.ArithmeticTerm.GetType(environment);
            if (this.SecondaryArithmeticExpression == null)
            {
                return type;
            }

            // A Bool left side is rejected before the right side is typed at all, so this error
            // comes first even if the right side would also fail.
            if (type == PlayScriptValueType.Bool)
            {
                throw new UnexpectedTypeException("left operand", this, type, "scalar or vector");
            }

            var rightType = this.SecondaryArithmeticExpression.GetType(environment);
            var combined = PlayScriptValueTypeUtility.Combine(type, rightType);
            // A None result from Combine is treated as an incompatible pair, and the message names
            // the right type against the left type it had to match.
            if (combined == PlayScriptValueType.None)
            {
                throw new UnexpectedTypeException("right operand", this, rightType, type);
            }

            return combined;
        }

        public override string PrettyPrint()
        {
            if (this.SecondaryArithmeticExpression == null)
            {
                return this.ArithmeticTerm.PrettyPrint();
            }

            return string.Format("{0} {1} {2}", this.ArithmeticTerm.PrettyPrint(), this.Operator.Value, this.SecondaryArithmeticExpression.PrettyPrint());
        }

        public override ASTNode Reduce()
        {
            // A fully constant chain is evaluated once with a null environment and replaced by a
            // literal, so constant operands must evaluate without an environment.
            if (this.GetIsConstant())
            {
                return new SimpleLiteral(Evaluate(null));
            }

            this.ArithmeticTerm = this.ArithmeticTerm.Reduce();

            // A pass-through node returns its reduced term, removing the wrapper from the tree.
            if (this.SecondaryArithmeticExpression == null)
            {
                return this.ArithmeticTerm;
            }

            this.SecondaryArithmeticExpression = this.SecondaryArithmeticExpression.Reduce();
            return this;
        }

        public static bool TryParse(TokenStream tokens, out ArithmeticExpression arithmeticExpression)
        {
            arithmeticExpression = null;
            ArithmeticTerm arithmeticTerm;
            if (!ZaldeLix.PlayScript.Parsing.Grammar.ArithmeticTerm.TryParse(tokens, out arithmeticTerm))
            {
                return false;
            }
            ASTNode left = arithmeticTerm;
            ASTNode secondaryArithmeticExpression = null;
            Token @operator = default(Token);
            // The right side must be present; "a +" throws instead of returning false. Each
            // further operator takes the node built so far as its left operand.
            while (tokens.IsCurrent(TokenType.Plus) || tokens.IsCurrent(TokenType.Minus))
            {
                if (secondaryArithmeticExpression != null) { left = new ArithmeticExpression(left, secondaryArithmeticExpression, @operator); }
                @operator = tokens.Accept();
                secondaryArithmeticExpression = ZaldeLix.PlayScript.Parsing.Grammar.ArithmeticTerm.Parse(tokens);
            }
            arithmeticExpression = new ArithmeticExpression(left, secondaryArithmeticExpression, @operator);
            return true;
        }

        /// <summary>
        /// Uses the same loop as TryParse, but a failing first term is not reported as false here,
        /// because ArithmeticTerm.Parse is called directly.
        /// </summary>
        public static ArithmeticExpression Parse(TokenStream tokens)
        {
            ASTNode term = ZaldeLix.PlayScript.Parsing.Grammar.ArithmeticTerm.Parse(tokens);
            ASTNode secondaryArithmeticExpression = null;
            Token @operator = default(Token);
            while (tokens.IsCurrent(TokenType.Plus) || tokens.IsCurrent(TokenType.Minus))
            {
                if (secondaryArithmeticExpression != null) { term = new ArithmeticExpression(term, secondaryArithmeticExpression, @operator); }
                @operator = tokens.Accept();
                secondaryArithmeticExpression = ZaldeLix.PlayScript.Parsing.Grammar.ArithmeticTerm.Parse(tokens);
            }
            return new ArithmeticExpression(term, secondaryArithmeticExpression, @operator);
        }

        public override string GetGraphwiz(Environment environment, int indent) {
            return GetGraphwiz (environment, indent, ArithmeticTerm, SecondaryArithmeticExpression);
        }
    }
}
