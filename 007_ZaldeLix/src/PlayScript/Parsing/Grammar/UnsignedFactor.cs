/*
 * Parses and represents a primary operand: a parenthesized Expression, a simple literal, a vector
 * literal or a function invocation, tried in that order. The chosen node is kept in Value and
 * nearly every member forwards to it; a value in OpenParenthesis is what marks the bracketed form.
 * Evaluation, type and constancy are exactly those of Value, so brackets only affect position,
 * printing and reduction.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class UnsignedFactor : ASTNode
	{
		/// <summary>
		/// CloseParenthesis is a plain Token and holds a default value when no brackets were
		/// parsed.
		/// </summary>
		public UnsignedFactor (ASTNode value, Token? openParenthesis, Token closeParenthesis)
		{
			Value = value;
			OpenParenthesis = openParenthesis;
			CloseParenthesis = closeParenthesis;
		}

		public override PlayScriptValue Evaluate (Environment environment)
		{
			return Value.Evaluate (environment);
		}

		public override int GetIndex ()
		{
			// For "(a + b)" the index is the start of "(".
			return OpenParenthesis.HasValue
				? OpenParenthesis.Value.StartIndex
				: Value.GetIndex ();
		}

		public override bool GetIsConstant ()
		{
			return Value.GetIsConstant ();
		}

		public override PlayScriptValueType GetType (Environment environment)
		{
			return Value.GetType (environment);
		}

		public override string PrettyPrint ()
		{
			return OpenParenthesis.HasValue
				? string.Format ("({0})", Value.PrettyPrint ())
				: Value.PrettyPrint ();
		}

		public override ASTNode Reduce ()
		{
			// Constant folding is left to Value.Reduce; this node does no folding of its own.
			Value = Value.Reduce ();

			// A bracketed node survives reduction so PrettyPrint still shows the brackets, even
			// when its inner expression has folded to a literal; an unbracketed one is replaced by
			// its content.
			return OpenParenthesis.HasValue
				? this
				: Value;
		}

		public static bool TryParse (TokenStream tokens, out UnsignedFactor unsignedFactor)
		{
			unsignedFactor = null;
			var openParenthesis = default(Token?);
			var closeParenthesis = default(Token);

		    // An open parenthesis commits to the bracketed form: the inner Expression and the
		    // closing parenthesis are read with Parse and Accept, so this branch never returns
		    // false.
		    if (tokens.IsCurrent (TokenType.OpenParenthesis))
			{
				openParenthesis = tokens.Accept ();
                var expression = Expression.Parse (tokens);
				
				closeParenthesis = tokens.Accept (TokenType.CloseParenthesis);
				unsignedFactor = new UnsignedFactor (expression, openParenthesis, closeParenthesis);

				return true;
			}

		    SimpleLiteral literal;

		    if (SimpleLiteral.TryParse (tokens, out literal))
			{
				unsignedFactor = new UnsignedFactor (literal, openParenthesis, closeParenthesis);

				return true;
			}

		    VectorLiteral vector;

		    if (VectorLiteral.TryParse (tokens, out vector))
		    {
				unsignedFactor = new UnsignedFactor(vector, openParenthesis, closeParenthesis);

				return true;
		    }
		    
            FunctionInvocation funcInvocation;

            // Function invocation is the last alternative; TryParse returns false only when none
            // of the four forms starts at the current token.
            if (FunctionInvocation.TryParse (tokens, out funcInvocation))
			{
                unsignedFactor = new UnsignedFactor (funcInvocation, openParenthesis, closeParenthesis);

				return true;
			}

		    return false;
		}

        public static UnsignedFactor Parse (TokenStream tokens)
		{
			var openParenthesis = default(Token?);
			var closeParenthesis = default(Token);

            if (tokens.IsCurrent (TokenType.OpenParenthesis))
			{
				openParenthesis = tokens.Accept ();
                var expression = Expression.Parse (tokens);
				closeParenthesis = tokens.Accept (TokenType.CloseParenthesis);

                return new UnsignedFactor (expression, openParenthesis, closeParenthesis);
			}

            if (SimpleLiteral.TryParse (tokens, out var literal))
			{
				return new UnsignedFactor (literal, openParenthesis, closeParenthesis);
			}

            if (VectorLiteral.TryParse(tokens, out var vector))
            {
                return new UnsignedFactor(vector, openParenthesis, closeParenthesis);
            }
		    
            // Parse falls back to FunctionInvocation.Parse, so the error for an unrecognised token
            // comes from that parser.
            return new UnsignedFactor (FunctionInvocation.Parse (tokens), openParenthesis, closeParenthesis);
		}

		public override string GetGraphwiz (Environment environment, int indent)
		{
			return GetGraphwiz (environment, indent, new ASTNode[] { Value });
		}

		public ASTNode Value { get; private set; }
		public Token? OpenParenthesis { get; private set; }
		public Token CloseParenthesis { get; private set; }

		public override string OperationString
		{
			get
			{
				return OpenParenthesis.HasValue
					? "(EXPRESSION)"
					: string.Empty;
			}
		}
	}
}
