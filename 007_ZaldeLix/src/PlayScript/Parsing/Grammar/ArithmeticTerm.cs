/*
 * Builds and works with tree nodes for the multiplicative operators: a node holds a left operand,
 * an optional right operand and the operator token between them. When the right operand is null,
 * the node behaves as its left operand for every member. The parse loops read factors and
 * operators left to right, folding each finished pair into a new left operand so chains nest to
 * the left. Evaluation, type checking, constant folding, printing and graph output all branch on
 * whether a right operand is present. Type rules depend on the operator: division types as Float,
 * integer division as Int, and multiplication also allows a scalar and a vector together.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    /// <summary>
    /// One precedence level for *, /, % and integer division. Operators at this level group to
    /// the left, so "a / b / c" nests as (a / b) / c.
    /// </summary>
    public class ArithmeticTerm : ASTNode
    {
        /// <summary>
        /// Left operand. After a chain such as "a * b % c" is parsed, this holds a nested
        /// ArithmeticTerm for "a * b" rather than a plain factor, because the parse loop folds
        /// earlier pairs into it.
        /// </summary>
        public ASTNode SignedFactor { get; private set; }
        /// <summary>
        /// Right operand, or null when the term is a single factor. Each member tests this null to
        /// choose between passing through to the left operand and acting as a binary operation.
        /// </summary>
        public ASTNode SecondaryArithmeticTerm { get; private set; }
        /// <summary>
        /// Holds default(Token) when no operator was read, so it is only read when the right
        /// operand is non-null.
        /// </summary>
        public Token Operator { get; private set; }

        /// <summary>
        /// Empty for a single factor; otherwise the token type's enum name, such as Multiplication.
        /// PrettyPrint uses the token's text instead.
        /// </summary>
        public override string OperationString
        {
            get
            {
                if (SecondaryArithmeticTerm == null)
                {
                    return string.Empty;
                }
                return Operator.Type.ToString();
            }
        }

        public ArithmeticTerm(ASTNode signedFactor, ASTNode secondaryArithmeticTerm, Token @operator)
        {
            this.SignedFactor = signedFactor;
            this.SecondaryArithmeticTerm = secondaryArithmeticTerm;
            this.Operator = @operator;
        }

        /// <summary>
        /// The left operand is evaluated before the right one, so any effects of evaluation happen
        /// in source order.
        /// </summary>
        public override PlayScriptValue Evaluate(Environment environment)
        {
            PlayScriptValue signedFactor = SignedFactor.Evaluate(environment);
            if (SecondaryArithmeticTerm == null)
            {
                return signedFactor;
            }
            return Operate(signedFactor, SecondaryArithmeticTerm.Evaluate(environment));
        }

        /// <summary>
        /// The parse loops only store the four operator types accepted here. The default branch is
        /// reached only by a node built directly with some other token.
        /// </summary>
        private PlayScriptValue Operate(PlayScriptValue a, PlayScriptValue b)
        {
            switch (Operator.Type)
            {
                case TokenType.Multiplication:
                    return PlayScriptValue.Multiply(a, b);
                case TokenType.Division:
                    return PlayScriptValue.Divide(a, b);
                case TokenType.Modulo:
                    return PlayScriptValue.Modulo(a, b);
                case TokenType.IntegerDivision:
                    return PlayScriptValue.IntegerDivide(a, b);
                default:
                    throw new UnknownOperatorException(Operator, "ArithmeticTerm");
            }
        }

        /// <summary>
        /// For a binary term this reports the operator's start position rather than the left
        /// operand's, so a position points at the operation itself.
        /// </summary>
        public override int GetIndex()
        {
            if (SecondaryArithmeticTerm == null)
            {
                return SignedFactor.GetIndex();
            }
            return Operator.StartIndex;
        }

        /// <summary>
        /// A binary term is constant only when both operands are constant. No type check is made
        /// here, unlike the bitwise nodes.
        /// </summary>
        public override bool GetIsConstant()
        {
            bool op1IsConstant = SignedFactor.GetIsConstant();
            if (SecondaryArithmeticTerm == null)
            {
                return op1IsConstant;
            }
            return op1IsConstant && SecondaryArithmeticTerm.GetIsConstant();
        }

        /// <summary>
        /// Gives the static result type without evaluating anything. For example, an Int divided by
        /// an Int types as Float under Division but as Int under IntegerDivision.
        /// </summary>
        public override PlayScriptValueType GetType(Environment environment)
        {
            PlayScriptValueType signedFactorType = SignedFactor.GetType(environment);
            if (SecondaryArithmeticTerm == null)
            {
                return signedFactorType;
            }

            switch (Operator.Type)
            {
                case TokenType.Multiplication:
                    return GetTypeMultiplication(environment, signedFactorType);
                case TokenType.Division:
                    return GetTypeDivision(environment, signedFactorType);
                case TokenType.Modulo:
                    return GetTypeModulo(environment, signedFactorType);
                case TokenType.IntegerDivision:
                    return GetTypeIntegerDivision(environment, signedFactorType);
                default:
                    throw new UnknownOperatorException(Operator, GetType().Name);
            }


        }

        /// <summary>
        /// Both operands must be scalar. The result is Int whatever the operand types, so the right
        /// operand's type is fetched only for the check.
        /// </summary>
        public PlayScriptValueType GetTypeIntegerDivision(Environment environment, PlayScriptValueType signedFactorType)
        {
            PlayScriptValueType secondaryArithmeticTermType;
            AssertScalars(environment, signedFactorType, out secondaryArithmeticTermType);
            return PlayScriptValueType.Int;
        }

        /// <summary>
        /// Both operands must be scalar, and the result is Float even when both are Int.
        /// </summary>
        public PlayScriptValueType GetTypeDivision(Environment environment, PlayScriptValueType signedFactorType)
        {
            PlayScriptValueType secondaryArithmeticTermType;
            AssertScalars(environment, signedFactorType, out secondaryArithmeticTermType);
            return PlayScriptValueType.Float;
        }

        /// <summary>
        /// Both operands must be scalar, and the result type comes from Combine on the two operand
        /// types.
        /// </summary>
        public PlayScriptValueType GetTypeModulo(Environment environment, PlayScriptValueType signedFactorType)
        {
            PlayScriptValueType secondaryArithmeticTermType;
            AssertScalars(environment, signedFactorType, out secondaryArithmeticTermType);
            return signedFactorType.Combine(secondaryArithmeticTermType);
        }

        /// <summary>
        /// Checks the left type first and fetches the right operand's type only if the left one
        /// passes, so a bad left operand is reported before the right is typed. The right type is
        /// returned through the out parameter so callers need not compute it again.
        /// </summary>
        public void AssertScalars(Environment environment, PlayScriptValueType signedFactorType, out PlayScriptValueType secondaryArithmeticTermType)
        {
            if (!signedFactorType.IsScalar())
            {
                throw new UnexpectedTypeException("left operand", this, signedFactorType, "scalar");
            }

            secondaryArithmeticTermType = SecondaryArithmeticTerm.GetType(environment);
            if (!secondaryArithmeticTermType.IsScalar())
            {
                throw new UnexpectedTypeException("right operand", this, secondaryArithmeticTermType, "scalar");
            }
        }

        /// <summary>
        /// Scalar times scalar gives the combined type. Scalar times vector gives the vector's
        /// type, so Float times Vector3 types as Vector3. Vector times scalar keeps the vector
        /// type. Vector times vector is rejected as a bad right operand, and any other left type is
        /// rejected as a bad left operand. The right type is computed before the left is checked.
        /// </summary>
        public PlayScriptValueType GetTypeMultiplication(Environment environment, PlayScriptValueType signedFactorType)
        {
            PlayScriptValueType secondaryArithmeticTermType = SecondaryArithmeticTerm.GetType(environment);

            switch (signedFactorType)
            {
                case PlayScriptValueType.Int:
                case PlayScriptValueType.Float:
                    if (secondaryArithmeticTermType.IsScalar()) { return signedFactorType.Combine(secondaryArithmeticTermType); }
                    if (secondaryArithmeticTermType.IsVector()) { return secondaryArithmeticTermType; }
                    throw new UnexpectedTypeException("right operand", this, secondaryArithmeticTermType, "scalar or vector");

                case PlayScriptValueType.Vector2:
                case PlayScriptValueType.Vector3:
                case PlayScriptValueType.Vector4:
                    if (!secondaryArithmeticTermType.IsScalar()) { throw new UnexpectedTypeException("right operand", this, secondaryArithmeticTermType, "scalar"); }
                    return signedFactorType;
                default:
                    throw new UnexpectedTypeException("left operand", this, signedFactorType, "scalar or vector");
            }
        }

        /// <summary>
        /// Adds no parentheses of its own. A left-nested chain prints flat, as in "a / b / c".
        /// </summary>
        public override string PrettyPrint()
        {
            if (SecondaryArithmeticTerm == null)
            {
                return SignedFactor.PrettyPrint();
            }
            return string.Format("{0} {1} {2}",
                SignedFactor.PrettyPrint(),
                Operator.Value,
                SecondaryArithmeticTerm.PrettyPrint());
        }

        /// <summary>
        /// A constant node is replaced by a literal from Evaluate(null), so constant subtrees must
        /// evaluate without an environment. Otherwise the children are reduced in place and a
        /// single-factor wrapper returns its reduced child, dropping this node from the tree.
        /// </summary>
        public override ASTNode Reduce()
        {
            if (GetIsConstant())
            {
                return new SimpleLiteral(Evaluate(null));
            }
            SignedFactor = SignedFactor.Reduce();
            if (SecondaryArithmeticTerm == null)
            {
                return SignedFactor;
            }
            SecondaryArithmeticTerm = SecondaryArithmeticTerm.Reduce();
            return this;
        }

        /// <summary>
        /// Returns false only when the first factor cannot be parsed. Once an operator has been
        /// accepted, the right factor is read with Parse, so TryParse never reports failure past
        /// that point.
        /// </summary>
        public static bool TryParse(TokenStream tokens, out ArithmeticTerm arithmeticTerm)
        {
            arithmeticTerm = null;

            SignedFactor signedFactor;
            if (!ZaldeLix.PlayScript.Parsing.Grammar.SignedFactor.TryParse(tokens, out signedFactor))
            {
                return false;
            }

            ASTNode left = signedFactor;
            ASTNode secondaryArithmeticTerm = null;
            Token @operator = default(Token);
            while (
                tokens.IsCurrent(TokenType.Multiplication)
                || tokens.IsCurrent(TokenType.Division)
                || tokens.IsCurrent(TokenType.Modulo)
                || tokens.IsCurrent(TokenType.IntegerDivision))
            {
                // Before reading the next operator, the previous pair is folded into the left
                // operand. For "a / b / c", the first pass stores "/" and b. The second pass folds
                // (a / b) into left, then reads "/" and c. The node built after the loop is
                // therefore ((a / b) / c).
                if (secondaryArithmeticTerm != null) { left = new ArithmeticTerm(left, secondaryArithmeticTerm, @operator); }
                @operator = tokens.Accept();
                secondaryArithmeticTerm = ZaldeLix.PlayScript.Parsing.Grammar.SignedFactor.Parse(tokens);
            }

            // With no operator in the input, the right operand stays null and the operator stays
            // default, giving the pass-through form.
            arithmeticTerm = new ArithmeticTerm(left, secondaryArithmeticTerm, @operator);
            return true;

        }

        /// <summary>
        /// Uses the same folding loop as TryParse, but the first factor is also read with Parse, so
        /// it is required.
        /// </summary>
        public static ArithmeticTerm Parse(TokenStream tokens)
        {
            ASTNode signedFactor = ZaldeLix.PlayScript.Parsing.Grammar.SignedFactor.Parse(tokens);
            ASTNode secondaryArithmeticTerm = null;
            Token @operator = default(Token);
            while (
                tokens.IsCurrent(TokenType.Multiplication)
                || tokens.IsCurrent(TokenType.Division)
                || tokens.IsCurrent(TokenType.Modulo)
                || tokens.IsCurrent(TokenType.IntegerDivision))
            {
                if (secondaryArithmeticTerm != null) { signedFactor = new ArithmeticTerm(signedFactor, secondaryArithmeticTerm, @operator); }
                @operator = tokens.Accept();
                secondaryArithmeticTerm = ZaldeLix.PlayScript.Parsing.Grammar.SignedFactor.Parse(tokens);
            }
            return new ArithmeticTerm(signedFactor, secondaryArithmeticTerm, @operator);
        }

        /// <summary>
        /// The child array holds a null right operand when the term is a single factor.
        /// </summary>
        public override string GetGraphwiz(Environment environment=null, int indent=0)
        {
            return this.GetGraphwiz(environment, indent, new[] {SignedFactor, SecondaryArithmeticTerm});
        }
    }
}
