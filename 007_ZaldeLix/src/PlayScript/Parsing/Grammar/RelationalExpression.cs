/*
 * Builds and evaluates one optional comparison between two shift-level operands, such as "a < b".
 * TryParse and Parse read one ShiftExpression, then at most one of the four comparison tokens
 * followed by a second ShiftExpression; with no operator the node only wraps the left side.
 * Evaluate, GetType, PrettyPrint, GetIndex and Reduce all branch on whether
 * SecondaryArithmeticExpression is null, which is the marker for "no comparison". Reduce folds a
 * fully constant comparison into a SimpleLiteral and otherwise drops the wrapper when there is no
 * right side.
 */
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class RelationalExpression : ASTNode
	{
		/// <summary>
		/// The parsers pass either an operator with a right operand, or a default Token with null;
		/// Token is a value type, so Operator is never null and the "no comparison" test has to be
		/// made on the right operand instead.
		/// </summary>
		public RelationalExpression (ASTNode primaryArithmeticExpression, ASTNode secondaryArithmeticExpression, Token @operator)
		{
			PrimaryArithmeticExpression = primaryArithmeticExpression;
			SecondaryArithmeticExpression = secondaryArithmeticExpression;
			Operator = @operator;
		}

		public override PlayScriptValue Evaluate (Environment environment)
		{
			var primaryArithmeticExpression = PrimaryArithmeticExpression.Evaluate (environment);

			// Without a right operand the left value passes through unchanged, so a lone "x"
			// evaluates to x's own value rather than to a bool.
			return SecondaryArithmeticExpression != null
				? Operate (
				primaryArithmeticExpression,
				SecondaryArithmeticExpression.Evaluate (environment))
				: primaryArithmeticExpression;
		}

		PlayScriptValue Operate (PlayScriptValue a, PlayScriptValue b)
		{
			switch (Operator.Type)
			{
			case TokenType.LessThan:
				return PlayScriptValue.LessThan (a, b);
			case TokenType.LessThanOrEquals:
				return PlayScriptValue.LessThanEquals (a, b);
			case TokenType.GreaterThan:
				return PlayScriptValue.GreaterThan (a, b);
			case TokenType.GreatherThanOrEquals:
				return PlayScriptValue.GreaterThanEquals (a, b);
			// The parsers only build nodes with one of the four cases above, and Operate runs only
			// when a right operand exists, so this is reached only by a node constructed directly
			// with another token.
			default:
				throw new UnknownOperatorException (Operator, nameof (RelationalExpression));
			}
		}

		public override int GetIndex ()
		{
			// With a comparison the reported position is the operator's start, e.g. the "<=" in "a
			// <= b"; otherwise it is the left operand's own index.
			return SecondaryArithmeticExpression == null
				? PrimaryArithmeticExpression.GetIndex ()
				: Operator.StartIndex;
		}

		public override bool GetIsConstant ()
		{
			var primary = PrimaryArithmeticExpression.GetIsConstant ();

			return SecondaryArithmeticExpression == null
				? primary
				: primary && SecondaryArithmeticExpression.GetIsConstant ();
		}

		public override PlayScriptValueType GetType (Environment environment)
		{
			var primaryType = PrimaryArithmeticExpression.GetType (environment);

			if (SecondaryArithmeticExpression == null)
			{
				return primaryType;
			}

			// Both sides must be scalar, and the left is checked before the right type is even
			// computed, so the left error is the one raised when both are wrong; the result is
			// Bool whatever the scalar types, e.g. an int compared with a float.
			if (!PlayScriptValueTypeUtility.IsScalar (primaryType))
			{
				throw new UnexpectedTypeException ("left operand", this, primaryType, "scalar");
			}

			var secondaryType = SecondaryArithmeticExpression.GetType (environment);

			if (!PlayScriptValueTypeUtility.IsScalar (secondaryType))
			{
				throw new UnexpectedTypeException ("right operand", this, secondaryType, "scalar");
			}

			return PlayScriptValueType.Bool;
		}

		public override string PrettyPrint ()
		{
			return SecondaryArithmeticExpression == null
				? PrimaryArithmeticExpression.PrettyPrint ()
				: string.Format (
				"{0} {1} {2}",
				PrimaryArithmeticExpression.PrettyPrint (),
				Operator.Value,
				SecondaryArithmeticExpression.PrettyPrint ());
		}

		public override ASTNode Reduce ()
		{
			// The constant check runs before any child is reduced, and Evaluate receives a null
			// environment, so this path relies on constant subtrees never reading the environment.
			if (GetIsConstant ())
			{
				return new SimpleLiteral (Evaluate (null));
			}

			// Children are replaced in place, so the node is changed as well as returned.
			PrimaryArithmeticExpression = PrimaryArithmeticExpression.Reduce ();

			// A lone operand collapses to its reduced self, removing this wrapper from the tree.
			if (SecondaryArithmeticExpression == null)
			{
				return PrimaryArithmeticExpression;
			}

			SecondaryArithmeticExpression = SecondaryArithmeticExpression.Reduce ();

			return this;
		}

		public static bool TryParse (TokenStream tokens, out RelationalExpression relationalExpression)
		{
			relationalExpression = null;
			ShiftExpression primaryArithmeticExpression;

			if (!ShiftExpression.TryParse (tokens, out primaryArithmeticExpression))
			{
				return false;
			}

			var secondaryArithmeticExpression = default(ShiftExpression);
			var @operator = default(Token);

			// Only one operator is taken, so in "a < b < c" the second "<" is left in the stream
			// for the caller.
			if (tokens.IsCurrent (TokenType.LessThan)
			    || tokens.IsCurrent (TokenType.LessThanOrEquals)
			    || tokens.IsCurrent (TokenType.GreaterThan)
			    || tokens.IsCurrent (TokenType.GreatherThanOrEquals))
			{
				@operator = tokens.Accept ();
				// Once an operator has been consumed the right side is read with Parse rather than
				// TryParse, so a missing right operand never shows up as a false return.
				secondaryArithmeticExpression = ShiftExpression.Parse (tokens);
			}

			relationalExpression = new RelationalExpression (
				primaryArithmeticExpression,
				secondaryArithmeticExpression,
				@operator);

			return true;
		}

		/// <summary>
		/// Same grammar as TryParse, but the left side is read with ShiftExpression.Parse, so there
		/// is no false path at all.
		/// </summary>
		public static RelationalExpression Parse (TokenStream tokens)
		{
			var primaryArithmeticExpression = ShiftExpression.Parse (tokens);
			var secondaryArithmeticExpression = default(ShiftExpression);
			var @operator = default(Token);

			if (tokens.IsCurrent (TokenType.LessThan)
			    || tokens.IsCurrent (TokenType.LessThanOrEquals)
			    || tokens.IsCurrent (TokenType.GreaterThan)
			    || tokens.IsCurrent (TokenType.GreatherThanOrEquals))
			{
				@operator = tokens.Accept ();
				secondaryArithmeticExpression = ShiftExpression.Parse (tokens);
			}

			return new RelationalExpression (
				primaryArithmeticExpression,
				secondaryArithmeticExpression,
				@operator);
		}

		public override string GetGraphwiz (Environment environment, int indent)
		{
			return GetGraphwiz (environment, indent, new ASTNode[] { PrimaryArithmeticExpression, SecondaryArithmeticExpression });
		}

		public ASTNode PrimaryArithmeticExpression { get; private set; }
		public ASTNode SecondaryArithmeticExpression { get; private set; }
		public Token Operator { get; private set; }

		public override string OperationString
		{
			get
			{
			    // Uses the token's own text, e.g. "<=", and an empty string when there is no
			    // comparison.
			    return SecondaryArithmeticExpression == null
			        ? string.Empty
			        : Operator.Value;
			}
		}
	}
}
