/*
 * Parses and evaluates Vector2, Vector3 and Vector4 constructor literals into UnityEngine vector
 * values. The keyword token fixes the arity: TryParse and Parse read that many comma-separated
 * Expressions between parentheses, and the unused component slots Z and W stay null while the
 * unused comma tokens stay default. Each member switches on VectorType.Type and touches only the
 * components that arity has, which is why null Z and W are harmless. Reduce folds a vector whose
 * parts are all constant into a SimpleLiteral holding the vector value.
 */
using ZaldeLix.PlayScript.Tokenizing;
using UnityEngine;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class VectorLiteral : ASTNode
	{
		public VectorLiteral (
			ASTNode x,
			ASTNode y,
			ASTNode z,
			ASTNode w,
			Token vectorType,
			Token openParenthesis,
			Token closeParenthesis,
			Token firstComma,
			Token secondComma,
			Token thirdComma)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
			VectorType = vectorType;
			OpenParenthesis = openParenthesis;
			CloseParenthesis = closeParenthesis;
			FirstComma = firstComma;
			SecondComma = secondComma;
			ThirdComma = thirdComma;
		}

		/// <summary>
		/// Each component is evaluated and read as SingleValue, then passed to the Unity vector
		/// constructor; C# evaluates arguments left to right, so x is evaluated before y, z and w.
		/// </summary>
		public override PlayScriptValue Evaluate (Environment environment)
		{
			switch (VectorType.Type)
			{
			case TokenType.Vector2:
				return new PlayScriptValue (new Vector2 (X.Evaluate (environment).SingleValue, Y.Evaluate (environment).SingleValue));
			case TokenType.Vector3:
				return new PlayScriptValue (new Vector3 (X.Evaluate (environment).SingleValue, Y.Evaluate (environment).SingleValue, Z.Evaluate (environment).SingleValue));
			case TokenType.Vector4:
				return new PlayScriptValue (new Vector4 (X.Evaluate (environment).SingleValue, Y.Evaluate (environment).SingleValue, Z.Evaluate (environment).SingleValue, W.Evaluate (environment).SingleValue));
			default:
				// The parsers only create nodes with a vector keyword, so this is reached only by
				// a node constructed directly with another token.
				throw new UnknownOperatorException (VectorType, GetType ().Name);
			}
		}

		public override int GetIndex ()
		{
			// Position is the keyword start, e.g. the "Vector2" in "Vector2(a, b)".
			return VectorType.StartIndex;
		}

		public override bool GetIsConstant ()
		{
			// Only the components present for the arity are checked; Vector2 never reads Z or W,
			// which are null for it.
			switch (VectorType.Type)
			{
			case TokenType.Vector2:
				return X.GetIsConstant () && Y.GetIsConstant ();
			case TokenType.Vector3:
				return X.GetIsConstant () && Y.GetIsConstant () && Z.GetIsConstant ();
			case TokenType.Vector4:
				return X.GetIsConstant () && Y.GetIsConstant () && Z.GetIsConstant () && W.GetIsConstant ();
			default:
				throw new UnknownOperatorException (VectorType, GetType ().Name);
			}
		}

		/// <summary>
		/// The type comes from the keyword alone, without looking at the component types.
		/// </summary>
		public override PlayScriptValueType GetType (Environment environment)
		{
			switch (VectorType.Type)
			{
			case TokenType.Vector2:
				return PlayScriptValueType.Vector2;
			case TokenType.Vector3:
				return PlayScriptValueType.Vector3;
			case TokenType.Vector4:
				return PlayScriptValueType.Vector4;
			default:
				throw new UnknownOperatorException (VectorType, GetType ().Name);
			}
		}

		public override string PrettyPrint ()
		{
			// Keyword text followed by the bracketed components, e.g. components printing "a" and
			// "b" under Vector2 give "Vector2(a, b)".
			return string.Format ("{0}({1})", VectorType.Value, GetArguments ());
		}

		string GetArguments ()
		{
			switch (VectorType.Type)
			{
			case TokenType.Vector2:
				return string.Format ("{0}, {1}", X.PrettyPrint (), Y.PrettyPrint ());
			case TokenType.Vector3:
				return string.Format ("{0}, {1}, {2}", X.PrettyPrint (), Y.PrettyPrint (), Z.PrettyPrint ());
			case TokenType.Vector4:
				return string.Format ("{0}, {1}, {2}, {3}", X.PrettyPrint (), Y.PrettyPrint (), Z.PrettyPrint (), W.PrettyPrint ());
			default:
				throw new UnknownOperatorException (VectorType, GetType ().Name);
			}
		}

		public override ASTNode Reduce ()
		{
			// Folding uses a null environment, and the result is a SimpleLiteral holding the whole
			// vector, printed through its ToValueString.
			if (GetIsConstant ())
			{
				return new SimpleLiteral (Evaluate (null));
			}

			// The null checks skip the missing components of shorter vectors; present ones are
			// reduced and replaced in place.
			if (X != null)
			{
				X = X.Reduce ();
			}

			if (Y != null)
			{
				Y = Y.Reduce ();
			}

			if (Z != null)
			{
				Z = Z.Reduce ();
			}

			if (W != null)
			{
				W = W.Reduce ();
			}

			return this;
		}

		public static bool TryParse (TokenStream tokens, out VectorLiteral vectorLiteral)
		{
			vectorLiteral = null;

			// An exhausted stream is detected through Current.HasValue and returns false, the same
			// as a non-vector token.
			if (!tokens.Current.HasValue)
			{
				return false;
			}

			var vectorType = default (Token);
			var openParenthesis = default (Token);
			var closeParenthesis = default (Token);
			// Z and W start null and are assigned only for Vector3 and Vector4; x and y are
			// assigned in each vector branch before use.
			Expression x, y, z = null, w = null;
			var firstComma = default (Token);
			var secondComma = default (Token);
			var thirdComma = default(Token);

			var current = tokens.Current.Value;

			switch (current.Type)
			{
			// Trace for "Vector2(a, b)": the keyword, "(", a, "," and b are consumed here, then
			// the shared code after the switch takes ")". Commas are positional: FirstComma
			// separates X and Y, SecondComma Y and Z, ThirdComma Z and W.
			case TokenType.Vector2:
				vectorType = tokens.Accept ();
				openParenthesis = tokens.Accept (TokenType.OpenParenthesis);
				x = Expression.Parse (tokens);
				firstComma = tokens.Accept (TokenType.Comma);
				y = Expression.Parse (tokens);
				break;
			case TokenType.Vector3:
				vectorType = tokens.Accept ();
				openParenthesis = tokens.Accept (TokenType.OpenParenthesis);
				x = Expression.Parse (tokens);
				firstComma = tokens.Accept (TokenType.Comma);
				y = Expression.Parse (tokens);
				secondComma = tokens.Accept (TokenType.Comma);
				z = Expression.Parse (tokens);
				break;
			case TokenType.Vector4:
				vectorType = tokens.Accept ();
				openParenthesis = tokens.Accept (TokenType.OpenParenthesis);
				x = Expression.Parse (tokens);
				firstComma = tokens.Accept (TokenType.Comma);
				y = Expression.Parse (tokens);
				secondComma = tokens.Accept (TokenType.Comma);
				z = Expression.Parse (tokens);
				thirdComma = tokens.Accept (TokenType.Comma);
				w = Expression.Parse (tokens);
				break;
			// Only a non-vector token leads to false; once a keyword is taken, the rest is read
			// with Accept and Expression.Parse, so the method does not back out.
			default:
				return false;
			}

			// The closing parenthesis is shared by all three arities and read after the last
			// component.
			closeParenthesis = tokens.Accept (TokenType.CloseParenthesis);
			vectorLiteral = new VectorLiteral (
				x,
				y,
				z,
				w,
				vectorType,
				openParenthesis,
				closeParenthesis,
				firstComma,
				secondComma,
				thirdComma);

			return true;
		}

		public static VectorLiteral Parse (TokenStream tokens)
		{
			// Same grammar as TryParse, but a missing token or a non-vector token throws instead
			// of returning false.
			if (!tokens.Current.HasValue)
			{
				throw new UnexpectedEndOfStreamException ("VECTOR");
			}

			var vectorType = default(Token);
			var openParenthesis = default(Token);
			var closeParenthesis = default(Token);
			Expression x, y, z = null, w = null;
			var firstComma = default(Token);
			var secondComma = default(Token);
			var thirdComma = default(Token);

			var current = tokens.Current.Value;

			switch (current.Type)
			{
			case TokenType.Vector2:
				vectorType = tokens.Accept ();
				openParenthesis = tokens.Accept (TokenType.OpenParenthesis);
				x = Expression.Parse (tokens);
				firstComma = tokens.Accept (TokenType.Comma);
				y = Expression.Parse (tokens);
				break;
			case TokenType.Vector3:
				vectorType = tokens.Accept ();
				openParenthesis = tokens.Accept (TokenType.OpenParenthesis);
				x = Expression.Parse (tokens);
				firstComma = tokens.Accept (TokenType.Comma);
				y = Expression.Parse (tokens);
				secondComma = tokens.Accept (TokenType.Comma);
				z = Expression.Parse (tokens);
				break;
			case TokenType.Vector4:
				vectorType = tokens.Accept ();
				openParenthesis = tokens.Accept (TokenType.OpenParenthesis);
				x = Expression.Parse (tokens);
				firstComma = tokens.Accept (TokenType.Comma);
				y = Expression.Parse (tokens);
				secondComma = tokens.Accept (TokenType.Comma);
				z = Expression.Parse (tokens);
				thirdComma = tokens.Accept (TokenType.Comma);
				w = Expression.Parse (tokens);
				break;
			default:
				throw new UnexpectedTokenException ("VECTOR", current);
			}

			closeParenthesis = tokens.Accept (TokenType.CloseParenthesis);

			return new VectorLiteral (
				x,
				y,
				z,
				w,
				vectorType,
				openParenthesis,
				closeParenthesis,
				firstComma,
				secondComma,
				thirdComma);
		}

		public override string GetGraphwiz (Environment environment, int indent)
		{
			// For shorter vectors the null Z and W are passed along in the child array.
			return GetGraphwiz (environment, indent, new ASTNode[] { X, Y, Z, W });
		}

		public ASTNode X { get; private set; }
		public ASTNode Y { get; private set; }
		public ASTNode Z { get; private set; }
		public ASTNode W { get; private set; }
		public Token VectorType { get; private set; }
		public Token OpenParenthesis { get; private set; }
		public Token CloseParenthesis { get; private set; }
		public Token FirstComma { get; private set; }
		public Token SecondComma { get; private set; }
		public Token ThirdComma { get; private set; }

		public override string OperationString
		{
			// The enum name of the keyword type, e.g. "Vector3".
			get { return VectorType.Type.ToString (); }
		}
	}
}
