/*
 * Parses and evaluates prefix unary minus and logical not over a dot-syntax function invocation. A
 * prefix token makes Parse call itself, so "- -x" nests two SignedFactor nodes; without one the
 * node just wraps FunctionInvocationDotSyntax. Operator is a nullable Token, and every member
 * branches on HasValue to decide whether the node does anything beyond its factor.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class SignedFactor : ASTNode
	{
		public SignedFactor (ASTNode factor, Token? @operator)
		{
			Factor = factor;
			Operator = @operator;
		}

		public override PlayScriptValue Evaluate (Environment environment)
		{
			var factor = Factor.Evaluate (environment);

			return !Operator.HasValue ? factor : Operate (factor);
		}

		PlayScriptValue Operate (PlayScriptValue value)
		{
			switch (Operator.Value.Type)
			{
			case TokenType.Minus:
				return PlayScriptValue.Minus (value);
			case TokenType.Not:
				return PlayScriptValue.Not (value);
			default:
				throw new UnknownOperatorException (Operator.Value, GetType ().Name);
			}
		}

		public override int GetIndex ()
		{
			// For "-x" the index is the "-" token's start, so a prefixed factor is located at its
			// operator.
			return Operator.HasValue
				? Operator.Value.StartIndex
				: Factor.GetIndex ();
		}

		public override bool GetIsConstant ()
		{
			return Factor.GetIsConstant ();
		}

		public override PlayScriptValueType GetType (Environment environment)
		{
			var type = Factor.GetType (environment);

			if (!Operator.HasValue)
			{
				return type;
			}

			// Minus accepts a scalar or a vector and keeps the operand type, so negating a Vector3
			// yields a Vector3; Not requires exactly Bool. Both return the factor's type
			// unchanged.
			switch (Operator.Value.Type)
			{
			case TokenType.Minus:
				if (!PlayScriptValueTypeUtility.IsScalar (type) && !PlayScriptValueTypeUtility.IsVector (type))
				{
					throw new UnexpectedTypeException ("factor", this, type, "scalar or vector");
				}
				return type;
			case TokenType.Not:
				if (type != PlayScriptValueType.Bool)
				{
					throw new UnexpectedTypeException ("factor", this, type, PlayScriptValueType.Bool);
				}
				return type;
			default:
				throw new UnknownOperatorException (Operator.Value, GetType ().Name);
			}
		}

		public override string PrettyPrint ()
		{
			// Operator text and factor are joined with no space, e.g. "-x".
			return Operator.HasValue
				? string.Format ("{0}{1}", Operator.Value.Value, Factor.PrettyPrint ())
				: Factor.PrettyPrint ();
		}

		public override ASTNode Reduce ()
		{
			// Constancy comes from the factor alone, since the operator adds no dependency; a
			// constant operand is folded with a null environment.
			if (GetIsConstant ())
			{
				return new SimpleLiteral (Evaluate (null));
			}

			Factor = Factor.Reduce ();

			// Without an operator the wrapper is dropped and the reduced factor takes its place.
			return Operator.HasValue
				? this
				: Factor;
		}

		public static bool TryParse (TokenStream tokens, out SignedFactor signedFactor)
		{
			signedFactor = null;
			var factor = default(SignedFactor);
			var @operator = default(Token?);

			// After a prefix token is accepted the rest is read with Parse, so TryParse returns
			// false only when there is no prefix and FunctionInvocationDotSyntax.TryParse also
			// fails.
			if (tokens.IsCurrent (TokenType.Minus) || tokens.IsCurrent (TokenType.Not))
			{
				@operator = tokens.Accept ();
				factor = Parse (tokens);
				signedFactor = new SignedFactor (factor, @operator);

				return true;
			}
			else
			{
				FunctionInvocationDotSyntax funcInvocation;

				if (FunctionInvocationDotSyntax.TryParse (tokens, out funcInvocation))
				{
					signedFactor = new SignedFactor (funcInvocation, null);

					return true;
				}
			}

			return false;
		}

		public static SignedFactor Parse (TokenStream tokens)
		{
			var @operator = default(Token?);

			if (tokens.IsCurrent (TokenType.Minus) || tokens.IsCurrent (TokenType.Not))
			{
				@operator = tokens.Accept ();

				return new SignedFactor (Parse (tokens), @operator);
			}

			return new SignedFactor (FunctionInvocationDotSyntax.Parse (tokens), null);
		}

		public override string GetGraphwiz (Environment environment, int indent)
		{
			return GetGraphwiz (environment, indent, new ASTNode[] { Factor });
		}

		public ASTNode Factor { get; private set; }
		public Token? Operator { get; private set; }

		public override string OperationString
		{
			get
			{
				if (!Operator.HasValue)
				{
					return string.Empty;
				}

				// Gives the enum name, e.g. "Minus", not the token text that PrettyPrint uses.
				return Operator.Value.Type.ToString ();
			}
		}
	}
}
